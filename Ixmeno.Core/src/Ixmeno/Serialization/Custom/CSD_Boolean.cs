/*
 * Converts bool values for the binary, XML and tree forms. Binary uses BinaryWriter's one-byte
 * bool, and text uses bool.ToString, which writes True or False.
 */
using System;
using System.IO;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_Boolean : ISerializer, IDeserializer {

        public static readonly CSD_Boolean Instance = new CSD_Boolean();

        private CSD_Boolean() { }

        #region ISerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            return type == typeof(bool);
        }

        public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker) {
            stream.Write((bool)obj);
        }

        public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker) {
            node.InnerXml = ((bool)obj).ToString();
        }

        public void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker) {
            Field.Replace(node, ((bool)obj).ToString());
        }

        #endregion

        #region IDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type == typeof(bool);
        }

        public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker) {
            return stream.ReadBoolean();
        }

        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker) {
            return parse(node.InnerXml);
        }

        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
            if(node is Field)
                return parse((node as Field).Value);
            // Any node that is not a Field is rejected.
            throw new DeserializeException("Cannot read bool from non-Field node at path \"" + node.FullPath + "\".");
        }

        /// <summary>
        /// Reading is more lenient than writing. The text is lowercased, and true, yes, 1 and y, or
        /// false, no, 0 and n, are accepted, so True, YES and Y all parse as true. Surrounding
        /// spaces are not removed, so " true" fails, and the error message shows the lowercased
        /// text.
        /// </summary>
        private static bool parse(string str) {
            str = str.ToLower();
            if(str == "true" || str == "yes" || str == "1" || str == "y") return true;
            if(str == "false" || str == "no" || str == "0" || str == "n") return false;

            throw new DeserializeException("Unable to parse boolean from string \"" + str + "\".");
        }

        #endregion
    }
}
