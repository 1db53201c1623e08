/*
 * Two IFormatter implementations that fill in whitespace tokens and punctuation flags for each
 * kind of tree node; the caller passes ref parameters and body arrays, and the formatter
 * overwrites them. NormalFormatter builds newlines and tab indentation from each node's FileDepth,
 * asks for commas after listed lists, groups, fields and dummies, and asks for semicolons after
 * grouped references, fields and dummies. NoneFormatter sets every insignificant token to an empty
 * string and every flag to false, giving compact output. Neither class holds fields, so the shared
 * Normal and None instances can serve any number of calls.
 */
using System.Collections.Generic;


namespace Ixmeno.TreeData
{
    public static class Formatters
    {
        public class NormalFormatter : IFormatter
        {
            #region IFormatter Members

            /// <summary>
            /// The root file gets no leading whitespace.
            /// </summary>
            public void Format(TreeFile node, ref Token insignificant1)
            {
                insignificant1 = "";
            }

            /// <summary>
            /// For a non-empty list the token is a newline plus one tab more than the node's own
            /// indentation: a node at FileDepth 3 gets makeTabs "\t\t", so the token is "\n\t\t\t".
            /// An empty list gets an empty token.
            /// </summary>
            public void Format(ListEx node, ref bool colon, ref Token insignificant1)
            {
                string tabs = makeTabs(node);
                colon = false;
                if (node.Count > 0)
                {
                    insignificant1 = "\n\t" + tabs;
                }
                else
                {
                    insignificant1 = "";
                }
            }

            /// <summary>
            /// Both tokens are emptied; the comma flag is not assigned here, so it keeps whatever
            /// value the caller passed in.
            /// </summary>
            public void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma)
            {
                insignificant1 = "";
                insignificant2 = "";
            }

            /// <summary>
            /// Listed lists, groups, fields and dummies all follow this pattern: no extra
            /// whitespace, and the comma flag is set to true.
            /// </summary>
            public void Format(ListedList node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = true;
            }

            public void Format(ListedGroup node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = true;
            }

            public void Format(ListedField node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = true;
            }

            public void Format(ListedDummy node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = true;
            }

            /// <summary>
            /// Fills one slot per gap in the list body. Each slot but the last becomes a newline
            /// plus the indentation of the child at the same index; the last slot drops back to the
            /// list's own indentation. Example: a list at FileDepth 2 with three slots and children
            /// at depth 3 gives "\n\t\t", "\n\t\t", "\n\t". LocalChildren must hold at least Length
            /// - 1 entries, or indexing throws. An empty array is left alone: the loop bound is -1
            /// and the guard skips the last slot.
            /// </summary>
            public void Format(List node, Token[] bodyInsignificants)
            {
                string tabs = makeTabs(node);
                for (int i = 0; i < bodyInsignificants.Length - 1; i++)
                {
                    bodyInsignificants[i] = "\n" + makeTabs(node.LocalChildren[i]);
                }
                if (bodyInsignificants.Length > 0)
                {
                    bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
                }
            }

            public void Format(InheritenceReference node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            /// <summary>
            /// Indentation comes from the parent, not from the inheritance list itself. With
            /// entries, the items are separated by single spaces. The closing slot is a newline
            /// plus the parent's indentation when the parent is grouped, and a space otherwise.
            /// With no entries, the leading token is empty unless the parent is grouped and has
            /// content.
            /// </summary>
            public void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants)
            {
                string tabs = makeTabs(node.Parent);
                if (node.Count > 0)
                {
                    insignificant1 = " ";
                    for (int i = 0; i < bodyInsignificants.Length - 1; i++)
                    {
                        bodyInsignificants[i] = " ";
                    }
                    if (bodyInsignificants.Length > 0)
                    {
                        // Example: a parent at FileDepth 3 that implements IGroupedNode makes the
                        // last slot "\n\t\t"; any other parent makes it " ".
                        if (node.Parent is IGroupedNode)
                        {
                            bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
                        }
                        else
                        {
                            bodyInsignificants[bodyInsignificants.Length - 1] = " ";
                        }
                    }
                }
                else
                {
                    if (node.Parent is IGroupedNode)
                    {
                        // An empty Group or List parent keeps the empty inheritance list tight
                        // with an empty token. A grouped parent that is a non-empty Group or List,
                        // or that is neither type, gets a newline plus its indentation instead.
                        if ((node.Parent is Group && ((Group)node.Parent).Count == 0) ||
                            (node.Parent is List && ((List)node.Parent).Count == 0))
                        {
                            insignificant1 = "";
                        }
                        else
                        {
                            insignificant1 = "\n" + tabs;
                        }
                    }
                    else
                    {
                        insignificant1 = "";
                    }
                }
            }

            /// <summary>
            /// Same rule as the ListEx overload: a newline plus one tab deeper than the node's
            /// indentation when the group has members, otherwise empty.
            /// </summary>
            public void Format(GroupEx node, ref bool colon, ref Token insignificant1)
            {
                string tabs = makeTabs(node);
                colon = false;
                if (node.Count > 0)
                {
                    insignificant1 = "\n\t" + tabs;
                }
                else
                {
                    insignificant1 = "";
                }
            }

            /// <summary>
            /// A grouped reference gets single spaces in its first two tokens and nothing in the
            /// last two, and it asks for a trailing semicolon.
            /// </summary>
            public void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref Token insignificant4, ref bool semicolon)
            {
                insignificant1 = " ";
                insignificant2 = " ";
                insignificant3 = "";
                insignificant4 = "";
                semicolon = true;
            }

            /// <summary>
            /// Nested grouped lists and groups get empty tokens, including equals, and no
            /// semicolon.
            /// </summary>
            public void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = "";
                equals = "";
                insignificant2 = "";
                insignificant3 = "";
                semicolon = false;
            }

            public void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = "";
                equals = "";
                insignificant2 = "";
                insignificant3 = "";
                semicolon = false;
            }

            /// <summary>
            /// A grouped field uses the same spacing as a grouped reference, but with three tokens.
            /// </summary>
            public void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = " ";
                insignificant2 = " ";
                insignificant3 = "";
                semicolon = true;
            }

            /// <summary>
            /// A grouped dummy gets no whitespace but still takes a semicolon.
            /// </summary>
            public void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon)
            {
                insignificant1 = "";
                semicolon = true;
            }

            /// <summary>
            /// Group bodies use the same slot rule as List bodies: each slot but the last takes its
            /// child's indentation, and the last takes the group's own indentation.
            /// </summary>
            public void Format(Group node, Token[] bodyInsignificants)
            {
                string tabs = makeTabs(node);
                for (int i = 0; i < bodyInsignificants.Length - 1; i++)
                {
                    bodyInsignificants[i] = "\n" + makeTabs(node.LocalChildren[i]);
                }
                if (bodyInsignificants.Length > 0)
                {
                    bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
                }
            }

            #endregion

            /// <summary>
            /// Returns FileDepth - 1 tab characters, so depth 1 gives an empty string and depth 4
            /// gives three tabs. A depth of 0 or below also gives an empty string, because the loop
            /// never runs.
            /// </summary>
            private string makeTabs(INode node)
            {
                string str = "";
                for (int i = 0; i < node.FileDepth - 1; i++)
                {
                    str += "\t";
                }
                return str;
            }
        }
        /// <summary>
        /// Every overload clears its tokens and flags, so nodes are written with no whitespace or
        /// separators.
        /// </summary>
        public class NoneFormatter : IFormatter
        {
            #region IFormatter Members

            public void Format(TreeFile node, ref Token insignificant1)
            {
                insignificant1 = "";
            }

            public void Format(ListEx node, ref bool colon, ref Token insignificant1)
            {
                colon = false;
                insignificant1 = "";
            }

            public void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma)
            {
                insignificant1 = "";
                insignificant2 = "";
                comma = false;
            }

            public void Format(ListedList node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            public void Format(ListedGroup node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            public void Format(ListedField node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            public void Format(ListedDummy node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            /// <summary>
            /// Clears every slot, including the last one. It never reads the node's children, so
            /// the array length is not tied to LocalChildren the way it is in NormalFormatter.
            /// </summary>
            public void Format(List node, Token[] bodyInsignificants)
            {
                for (int i = 0; i < bodyInsignificants.Length; i++)
                {
                    bodyInsignificants[i] = "";
                }
            }

            public void Format(InheritenceReference node, ref Token insignificant1, ref bool comma)
            {
                insignificant1 = "";
                comma = false;
            }

            public void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants)
            {
                insignificant1 = "";
                for (int i = 0; i < bodyInsignificants.Length; i++)
                {
                    bodyInsignificants[i] = "";
                }
            }

            public void Format(GroupEx node, ref bool colon, ref Token insignificant1)
            {
                colon = false;
                insignificant1 = "";
            }

            public void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref Token insignificant4, ref bool semicolon)
            {
                insignificant1 = "";
                insignificant2 = "";
                insignificant3 = "";
                insignificant4 = "";
                semicolon = false;
            }

            public void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = "";
                insignificant2 = "";
                insignificant3 = "";
                semicolon = false;
            }

            public void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = "";
                insignificant2 = "";
                insignificant3 = "";
                semicolon = false;
            }

            public void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
            {
                insignificant1 = "";
                insignificant2 = "";
                insignificant3 = "";
                semicolon = false;
            }

            public void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon)
            {
                insignificant1 = "";
                semicolon = false;
            }

            public void Format(Group node, Token[] bodyInsignificants)
            {
                for (int i = 0; i < bodyInsignificants.Length; i++)
                {
                    bodyInsignificants[i] = "";
                }
            }

            #endregion
        }

        /// <summary>
        /// Shared instances; with no fields in either class, one object of each can be used for
        /// every tree.
        /// </summary>
        public static readonly NormalFormatter Normal = new NormalFormatter();
        public static readonly NoneFormatter None = new NoneFormatter();
    }
}
