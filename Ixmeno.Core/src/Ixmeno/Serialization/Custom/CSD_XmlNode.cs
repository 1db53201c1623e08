/*
 * Embeds an XmlNode in the output document by swapping it in for the target node, and reads one
 * back by returning the node found there. Matching is exact, so a Type such as XmlElement does not
 * match.
 */
using System;
using System.Xml;

namespace Ixmeno.Serialization.Custom {
	// XmlNode
	public class CSD_XmlNode : IXmlSerializer, IXmlDeserializer {
		public static readonly CSD_XmlNode Instance = new CSD_XmlNode();
		private CSD_XmlNode() {}

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(XmlNode);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			// A node from another document cannot be inserted directly, so ImportNode deep-copies
			// obj and its descendants into the target's document before ReplaceChild swaps it in
			// for the target node.
			node.ParentNode.ReplaceChild(node.OwnerDocument.ImportNode(obj as XmlNode, true), node);
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(XmlNode);
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return node;
		}
	}
}
