/*
 * Group node inside a List that also owns the whitespace and optional comma after it. After the
 * base group is parsed, the constructor reads up to two more tokens: an optional insignificant
 * one, then a possible comma. If no comma follows, both tokens go back through out1 and out2 and
 * the node stores empty tokens. Output methods append the stored whitespace and comma after the
 * base text, and Format lets a formatter rewrite both.
 */
using System.IO;

namespace Ixmeno.TreeData
{
    public class ListedGroup : GroupEx, IListedNodeEx
    {
        private List parent;
        private Token insignificant1, comma;

        internal ListedGroup(List parent, Token colon, InheritenceList inheritenceList, Token beginBrace, Tokenizer tok, out Token out1, out Token out2)
            : base(parent, colon, inheritenceList, beginBrace, tok)
        {
            this.parent = parent;
            Token postWhitespaceOrComma = tok.Read();
            Token preWhitespace;
            if (postWhitespaceOrComma.IsInsignificant)
            {
                preWhitespace = postWhitespaceOrComma;
                postWhitespaceOrComma = tok.Read();
            }
            else
            {
                // With no preceding whitespace, an empty token is kept so the output methods
                // append nothing.
                preWhitespace = (Token)"";
            }

            // If we have found a comma
            if ((string)postWhitespaceOrComma == ",")
            {
                out1 = null; out2 = null;
                insignificant1 = preWhitespace;
                comma = postWhitespaceOrComma;
            }
            // If we have not found a comma
            else
            {
                // The tokenizer has already moved past these tokens, so the caller gets them back
                // and must process them itself.
                out1 = preWhitespace; out2 = postWhitespaceOrComma;
                insignificant1 = comma = (Token)"";
            }
        }

        public override string GetDefiningText()
        {
            return base.GetDefiningText() + ((string)insignificant1) + ((string)comma);
        }
        public override string GetSignificantText()
        {
            // Significant text leaves out the whitespace but keeps the comma.
            return base.GetSignificantText() + ((string)comma);
        }
        public override void WriteTo(TextWriter stream)
        {
            base.WriteTo(stream);
            stream.Write((string)insignificant1);
            stream.Write((string)comma);
        }
        public override void Format(IFormatter formatter)
        {
            base.Format(formatter);
            bool hasTerminatingComma = "," == (string)comma;
            // The formatter may replace the whitespace token and change whether a comma is
            // present. The comma token is then rebuilt from the flag.
            formatter.Format(this, ref insignificant1, ref hasTerminatingComma);
            if (hasTerminatingComma)
                comma = (Token)",";
            else
                comma = (Token)"";
        }

        public List Parent
        {
            get { return parent; }
        }
        bool IListedNodeEx.HasTerminatingComma
        {
            get
            {
                return (string)comma == ",";
            }
            set
            {
                comma = (Token)(value ? "," : "");
            }
        }
        internal override void setParent(Parent parent)
        {
            base.setParent(parent);
            // The base parent is set first. The cast throws InvalidCastException if the new parent
            // is not a List.
            this.parent = (List)parent;
        }
    }
}
