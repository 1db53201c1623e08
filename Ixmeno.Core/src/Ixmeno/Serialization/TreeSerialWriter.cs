using Ixmeno.TreeData;

namespace Ixmeno.Serialization
{
	/// <summary>
	/// Writes serialized data below a tree node. Writing replaces nodes, so the node is found
	/// again by its path from the file root on every call.
	/// </summary>
	public class TreeSerialWriter : SerialWriter
	{
		private TreeFile root;
		private string fullPath;

		public TreeSerialWriter(TreeFile root, string fullPath)
		{
			this.root = root;
			this.fullPath = fullPath;
		}

		public override void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			s.TreeSerialize(root.FindAtPath(fullPath), path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
		{
			s.TreeDump(obj, root.FindAtPath(fullPath), path, progressTracker);
		}
	}
}
