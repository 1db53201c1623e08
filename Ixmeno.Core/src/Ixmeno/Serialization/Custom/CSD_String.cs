/*
 * Converts strings to and from the binary, XML and tree formats, keeping the same exact-type check
 * and shared-instance pattern as the numeric classes. The XML form passes text through the Misc
 * helpers on both write and read, while the tree form stores the string unchanged.
 */
using System;
using System.IO;
using System.Xml;

namespace Ixmeno.Serialization.Custom {
	// String
	public class CSD_String : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		private CSD_String() {}
		public static readonly CSD_String Instance = new CSD_String();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(string);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// BinaryWriter adds a 7-bit-encoded length prefix before the encoded bytes; ReadString
			// below depends on that prefix to know how much to read.
			stream.Write((string)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			// The text goes through Misc.FormatString with false before InnerText escapes markup.
			// The read path undoes this with Misc.DeformatString, so the two must stay paired.
			node.InnerText = Misc.FormatString((string)obj, false);
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, (string)obj);
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(string);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadString();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return Misc.DeformatString(node.InnerText);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			// Returns the field's stored value directly, without parsing.
			if (node is TreeData.Field)
				return (node as TreeData.Field).Value;
			else
				throw new DeserializeException("Cannot read string from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
