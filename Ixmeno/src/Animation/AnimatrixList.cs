/*
 * Holds an ordered list of Animatrix items, combines them into one transform matrix for a given
 * time, and reads or writes the list in binary, XML or tree form. The binary form stores each
 * item's runtime Type before its body, so any Animatrix subclass can be read back. The XML and
 * tree forms map exactly nine concrete subclasses to fixed names, and throw on any other type when
 * writing or reading. Every form keeps item order, which matters because Compute combines the
 * matrices in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Serialization;
using System.Xml;
using System.IO;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.TreeData;

namespace Ixmeno.Animation
{
    [DeserializeOnce]
    public class AnimatrixList : List<Animatrix>, IBinarySerializable, IXmlSerializable, ITreeSerializable
    {
        public AnimatrixList() : base()
        {
        }
        public AnimatrixList(IEnumerable<Animatrix> animatrices) : base(animatrices)
        {
        }
        public AnimatrixList(int capacity):base(capacity)
        {
        }
        /// <summary>
        /// Binary reader. It expects an Int32 count followed by that many (Type, body) pairs, the
        /// layout that IBinarySerializable.Serialize writes. A count of zero or a negative count
        /// leaves the list empty.
        /// </summary>
        public AnimatrixList(Serializer s, BinaryReader stream, ProgressTracker progressTracker) : this()
        {
            int count = stream.ReadInt32();
            for (int a = 0; a < count; a++)
            {
                Type animatrixType = (Type)s.BinaryDeserialize(stream, typeof(Type));
                // Rejects any Type not derived from Animatrix before that type is used to read a
                // body. Animatrix itself also fails IsSubclassOf, so only strict subclasses are
                // accepted.
                if (!animatrixType.IsSubclassOf(typeof(Animatrix)))
                    throw new DeserializeException("The specified type is not an Animatrix.");
                // The body is read as the concrete type found in the step above, so each
                // subclass's own layout is used.
                Animatrix newAnimatrix = (Animatrix)s.BinaryDeserialize(stream, animatrixType);
                Add(newAnimatrix);
            }
        }
        /// <summary>
        /// XML reader. Each child node's name picks the subclass; for example, an element named
        /// "RotationXZ" is read as RotationXZAnimatrix. Any other name throws. ChildNodes also
        /// contains text and comment nodes, whose names are "#text" and "#comment", so those nodes
        /// throw as well.
        /// </summary>
        public AnimatrixList(Serializer s, XmlNode node, ProgressTracker progressTracker)
            : this()
        {
            // The names are compared case-sensitively with ==, and they must match the element
            // names that IXmlSerializable.Serialize writes.
            foreach (XmlNode child in node.ChildNodes)
                if (child.Name == "ScalingX")
                    Add((ScalingXAnimatrix)s.XmlDeserialize(child, typeof(ScalingXAnimatrix)));
                else if (child.Name == "ScalingY")
                    Add((ScalingYAnimatrix)s.XmlDeserialize(child, typeof(ScalingYAnimatrix)));
                else if (child.Name == "ScalingZ")
                    Add((ScalingZAnimatrix)s.XmlDeserialize(child, typeof(ScalingZAnimatrix)));
                else if (child.Name == "RotationXY")
                    Add((RotationXYAnimatrix)s.XmlDeserialize(child, typeof(RotationXYAnimatrix)));
                else if (child.Name == "RotationXZ")
                    Add((RotationXZAnimatrix)s.XmlDeserialize(child, typeof(RotationXZAnimatrix)));
                else if (child.Name == "RotationYZ")
                    Add((RotationYZAnimatrix)s.XmlDeserialize(child, typeof(RotationYZAnimatrix)));
                else if (child.Name == "TranslationX")
                    Add((TranslationXAnimatrix)s.XmlDeserialize(child, typeof(TranslationXAnimatrix)));
                else if (child.Name == "TranslationY")
                    Add((TranslationYAnimatrix)s.XmlDeserialize(child, typeof(TranslationYAnimatrix)));
                else if (child.Name == "TranslationZ")
                    Add((TranslationZAnimatrix)s.XmlDeserialize(child, typeof(TranslationZAnimatrix)));
                else
                    throw new DeserializeException("Unable to parse Animatrix type from node \"" + child.Name + "\".");
        }
        /// <summary>
        /// Tree reader. The node must be a List, and each child needs a "Type" string plus a
        /// "Value" entry, the same layout that ITreeSerializable.Serialize writes. A non-List node
        /// throws, with the node's path in the message.
        /// </summary>
        public AnimatrixList(Serializer s, INode node, ProgressTracker progressTracker) : this()
        {
            if (node is List)
            {
                List list = (List)node;
                foreach (Node child in list)
                {
                    // "Type" must be read first, because its string decides which class "Value" is
                    // read as.
                    string type = (string)s.TreeDeserialize(child, "Type", typeof(string));
                    switch (type)
                    {
                        case "ScalingX": Add((ScalingXAnimatrix)s.TreeDeserialize(child, "Value", typeof(ScalingXAnimatrix))); break;
                        case "ScalingY": Add((ScalingYAnimatrix)s.TreeDeserialize(child, "Value", typeof(ScalingYAnimatrix))); break;
                        case "ScalingZ": Add((ScalingZAnimatrix)s.TreeDeserialize(child, "Value", typeof(ScalingZAnimatrix))); break;
                        case "RotationXY": Add((RotationXYAnimatrix)s.TreeDeserialize(child, "Value", typeof(RotationXYAnimatrix))); break;
                        case "RotationXZ": Add((RotationXZAnimatrix)s.TreeDeserialize(child, "Value", typeof(RotationXZAnimatrix))); break;
                        case "RotationYZ": Add((RotationYZAnimatrix)s.TreeDeserialize(child, "Value", typeof(RotationYZAnimatrix))); break;
                        case "TranslationX": Add((TranslationXAnimatrix)s.TreeDeserialize(child, "Value", typeof(TranslationXAnimatrix))); break;
                        case "TranslationY": Add((TranslationYAnimatrix)s.TreeDeserialize(child, "Value", typeof(TranslationYAnimatrix))); break;
                        case "TranslationZ": Add((TranslationZAnimatrix)s.TreeDeserialize(child, "Value", typeof(TranslationZAnimatrix))); break;
                        // A null type string also reaches this default, because a switch on a null
                        // string matches no case label.
                        default: throw new DeserializeException("Unknown Animatrix type \"" + type + "\" specified by node at path \"" + child.FullPath + "\".");
                    }
                }
            }
            else
                throw new DeserializeException("Cannot read AnimatrixList from non-List node at path \"" + node.FullPath + "\".");
        }
        /// <summary>
        /// Starts from Identity and applies AddTransform to each item's matrix for this time, in
        /// list order. Example: with [ScalingX, TranslationX] the result is
        /// Identity.AddTransform(scale).AddTransform(translate). An empty list returns Identity.
        /// </summary>
        public Matrix Compute(int time)
        {
            Matrix result = Matrix.Identity;
            foreach (Animatrix animatrix in this)
                result = result.AddTransform(animatrix.ComputeMatrix(time));
            return result;
        }

        /// <summary>
        /// Writes the current Count, then each item's runtime Type followed by its body. The binary
        /// constructor reads this layout back, and it relies on the Type to choose the subclass.
        /// </summary>
        void IBinarySerializable.Serialize(Serializer s, BinaryWriter stream, ProgressTracker progressTracker)
        {
            stream.Write(this.Count);
            foreach (Animatrix animatrix in this)
            {
                s.BinarySerialize(stream, animatrix.GetType());
                s.BinarySerialize(stream, animatrix);
            }
        }
        void IXmlSerializable.Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker)
        {
            // RemoveAll clears the node's existing children and attributes, so writing into a
            // reused node leaves no old items that would be read back alongside the new ones.
            node.RemoveAll();
            XmlNode child;
            foreach (Animatrix animatrix in this)
            {
                // An `is` test also matches derived types, so a class derived from one of these
                // nine is written under its base class's name and is read back as that base class.
                if (animatrix is ScalingXAnimatrix)
                    child = node.OwnerDocument.CreateElement("ScalingX");
                else if (animatrix is ScalingYAnimatrix)
                    child = node.OwnerDocument.CreateElement("ScalingY");
                else if (animatrix is ScalingZAnimatrix)
                    child = node.OwnerDocument.CreateElement("ScalingZ");
                else if (animatrix is RotationXYAnimatrix)
                    child = node.OwnerDocument.CreateElement("RotationXY");
                else if (animatrix is RotationXZAnimatrix)
                    child = node.OwnerDocument.CreateElement("RotationXZ");
                else if (animatrix is RotationYZAnimatrix)
                    child = node.OwnerDocument.CreateElement("RotationYZ");
                else if (animatrix is TranslationXAnimatrix)
                    child = node.OwnerDocument.CreateElement("TranslationX");
                else if (animatrix is TranslationYAnimatrix)
                    child = node.OwnerDocument.CreateElement("TranslationY");
                else if (animatrix is TranslationZAnimatrix)
                    child = node.OwnerDocument.CreateElement("TranslationZ");
                else
                    throw new SerializeException("Unable to write node for Animatrix type \"" + animatrix.GetType().FullName + "\".");
                node.AppendChild(child);
                s.XmlSerialize(child, animatrix);
            }
        }
        void ITreeSerializable.Serialize(Serializer s, INode node, ProgressTracker progressTracker)
        {
            List list = List.Replace(node, 0, null);
            Group group;
            string type;
            foreach (Animatrix animatrix in this)
            {
                group = list.LocalChildren.Add("{}")[0] as Group;
                if (animatrix is ScalingXAnimatrix)
                    type = "ScalingX";
                else if (animatrix is ScalingYAnimatrix)
                    type = "ScalingY";
                else if (animatrix is ScalingZAnimatrix)
                    type = "ScalingZ";
                else if (animatrix is RotationXYAnimatrix)
                    type = "RotationXY";
                else if (animatrix is RotationXZAnimatrix)
                    type = "RotationXZ";
                else if (animatrix is RotationYZAnimatrix)
                    type = "RotationYZ";
                else if (animatrix is TranslationXAnimatrix)
                    type = "TranslationX";
                else if (animatrix is TranslationYAnimatrix)
                    type = "TranslationY";
                else if (animatrix is TranslationZAnimatrix)
                    type = "TranslationZ";
                else
                    throw new SerializeException("Unable to write node for Animatrix type \"" + animatrix.GetType().Name + "\".");
                // "Type" is written before "Value" to match the tree reader, which needs the type
                // name before it can read the value.
                s.TreeSerialize(group, "Type", type);
                s.TreeSerialize(group, "Value", animatrix);
            }
        }
    }
}
