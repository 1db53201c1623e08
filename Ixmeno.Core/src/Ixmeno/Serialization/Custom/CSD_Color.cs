/*
 * Converts System.Drawing.Color for the binary, XML and tree forms. Binary always stores the
 * 32-bit ARGB value. The text forms store a named color as its name and any other color as
 * separate A, R, G and B integers. Reading also accepts a single integer ARGB value, and three
 * channels without alpha, which then defaults to 255 (opaque).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_Color : ISerializer, IDeserializer {

        public static readonly CSD_Color Instance = new CSD_Color();

        private CSD_Color() { }

        #region ISerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            return type == typeof(Color);
        }

        public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker) {
            stream.Write(((Color)obj).ToArgb());
        }

        public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker) {
            Color c = (Color)obj;
            // Old content is cleared so that a color name and channel elements never end up mixed
            // in one node.
            node.RemoveAll();

            // IsNamedColor is true for colors obtained by name, such as Color.Red, and false for
            // an equal value built with FromArgb, which is written as channels.
            if(c.IsNamedColor) {
                node.InnerXml = c.Name;
                return;
            }

            // The byte channels are cast to int so they go through the int serializer and are read
            // back as int.
            s.XmlSerialize(node, "A", (int)c.A);
            s.XmlSerialize(node, "R", (int)c.R);
            s.XmlSerialize(node, "G", (int)c.G);
            s.XmlSerialize(node, "B", (int)c.B);
        }

        public void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker) {
            Color c = (Color)obj;

            if(c.IsNamedColor) {
                Field.Replace(node, c.Name);
                return;
            }

            Group g = Group.Replace(node, new string[] { "A", "R", "G", "B" });

            s.TreeSerialize(g, "A", (int)c.A);
            s.TreeSerialize(g, "R", (int)c.R);
            s.TreeSerialize(g, "G", (int)c.G);
            s.TreeSerialize(g, "B", (int)c.B);
        }

        #endregion

        #region IDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type == typeof(Color);
        }

        public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker) {
            return Color.FromArgb(stream.ReadInt32());
        }

        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker) {
            // FromName gives an ARGB of 0 for an unknown name, so a nonzero result means the text
            // was a known color name.
            Color c = Color.FromName(node.InnerXml);
            if(c.ToArgb() != 0) return c;

            // A single child is the plain-text case: text that is not a color name is read as an
            // integer ARGB value, for example -16777216 for opaque black.
            if(node.ChildNodes.Count == 1) {
                int colorval = (int)s.XmlDeserialize(node, typeof(int));
                return Color.FromArgb(colorval);
            }

            // Three or four children are channel elements found by name. Without an A element, the
            // color is opaque.
            if(node.ChildNodes.Count == 3 || node.ChildNodes.Count == 4) {
                int a;
                if(node.ChildNodes.Count == 4)
                    a = (int)s.XmlDeserialize(node, "A", typeof(int));
                else
                    a = 255;

                int r = (int)s.XmlDeserialize(node, "R", typeof(int));
                int g = (int)s.XmlDeserialize(node, "G", typeof(int));
                int b = (int)s.XmlDeserialize(node, "B", typeof(int));

                return Color.FromArgb(a, r, g, b);
            }

            throw new DeserializeException("Unable to read color from node \"" + node.Name + "\".");
        }

        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
            if(node is Field) {
                Field f = node as Field;

                Color c = Color.FromName(f.Value);
                if(c.ToArgb() != 0) return c;

                // A Field that is not a known name is read as an integer ARGB value.
                int colorval = (int)s.TreeDeserialize(node, typeof(int));
                return Color.FromArgb(colorval);
            } else if(node is List) {
                List l = node as List;

                // List entries are taken by position: A, R, G, B for four entries and R, G, B for
                // three. FromArgb(r, g, b) makes the three-entry color opaque.
                if(l.Count == 4) {
                    int a = (int)s.TreeDeserialize(l[0], typeof(int));
                    int r = (int)s.TreeDeserialize(l[1], typeof(int));
                    int g = (int)s.TreeDeserialize(l[2], typeof(int));
                    int b = (int)s.TreeDeserialize(l[3], typeof(int));

                    return Color.FromArgb(a, r, g, b);
                } else if(l.Count == 3) {
                    int r = (int)s.TreeDeserialize(l[0], typeof(int));
                    int g = (int)s.TreeDeserialize(l[1], typeof(int));
                    int b = (int)s.TreeDeserialize(l[2], typeof(int));

                    return Color.FromArgb(r, g, b);
                }
                throw new DeserializeException("Unable to read color from node at path \"" + node.FullPath + "\".");
            } else if(node is Group) {
                // In a Group, channels are found by name, and A is optional with a default of 255.
                Group g = node as Group;

                int a;
                if(g.Contains("A"))
                    a = (int)s.TreeDeserialize(g["A"], typeof(int));
                else
                    a = 255;

                int r = (int)s.TreeDeserialize(g["R"], typeof(int));
                int gr = (int)s.TreeDeserialize(g["G"], typeof(int));
                int b = (int)s.TreeDeserialize(g["B"], typeof(int));

                return Color.FromArgb(a, r, gr, b);
            }
            throw new DeserializeException("Unable to read color from node at path \"" + node.FullPath + "\".");
        }

        #endregion
    }
}
