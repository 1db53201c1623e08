/*
 * Adapts the SerialReader interface to one fixed tree node, handing each Read or Fill request,
 * with its flags and progress tracker, straight to the serializer's tree methods for that node.
 */
using System;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization
{
	/// <summary>
	/// Reads serialized data from a tree node; paths are relative to that node.
	/// </summary>
	public class TreeSerialReader : SerialReader
	{
		private INode node;

		public TreeSerialReader(INode node)
		{
			this.node = node;
		}

		public override object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.TreeDeserialize(node, path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public override T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			// TreeFill takes the target before the node, while TreeDeserialize takes the node
			// first.
			return s.TreeFill<T>(target, node, path, forceNoOption, progressTracker);
		}
	}
}
