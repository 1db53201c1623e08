/*
 * Lets TreeData nodes be written into and read from a tree as themselves. Any type that implements
 * TreeData.INode qualifies, not just one exact type.
 */
using System;

namespace Ixmeno.Serialization.Custom {
	// TreeNode
	public class CSD_TreeNode : ITreeSerializer, ITreeDeserializer {
		public static readonly CSD_TreeNode Instance = new CSD_TreeNode();
		private CSD_TreeNode() {}

		public bool CanSerialize(Serializer s, Type type) {
			return typeof(TreeData.INode).IsAssignableFrom(type);
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			// Replaces the target node within its parent's LocalChildren by the defining text of
			// obj, so the target node must have a parent.
			node.Parent.LocalChildren.Replace(node, (obj as TreeData.INode).GetDefiningText());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return typeof(TreeData.INode).IsAssignableFrom(type);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			// Hands back the node itself, not a copy, so changes to the result affect the source
			// tree.
			return node;
		}
	}
}
