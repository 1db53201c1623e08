using System;
using System.Xml;

using Ixmeno.TreeData;

namespace Ixmeno.Serialization {
	/// <summary>
	/// Represents a class which can do its own serialization to a SerialWriter.
	/// </summary>
	public interface IGenericSerializable {
		/// <summary>
		/// Serializes an object of this type to a SerialWriter.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="stream">The SerialWriter in which this object will be serialized.</param>
		/// <param name="progressTracker">The Progress object for tracking file I/O.</param>
		void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which can do its own serialization to a tree node.
	/// </summary>
	public interface ITreeSerializable {
		/// <summary>
		/// Serializes an object of this type by using a tree node.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="node">The node to which this object will be serialized.</param>
		/// <param name="progressTracker">The Progress object for tracking file I/O.</param>
		void Serialize(Serializer s, INode node, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which can do its own serialization to XML format.
	/// </summary>
	public interface IXmlSerializable {
		/// <summary>
		/// Serializes an object of this type by using an XmlNode.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="node">The node in which to place this object's XML data.</param>
		/// <param name="progressTracker">The Progress object for tracking file I/O.</param>
		void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker);
	}
}
