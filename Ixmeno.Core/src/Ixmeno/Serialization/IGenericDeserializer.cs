using System;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization {
	#region deserialization
	/// <summary>
	/// Represents a class which is capable of deserializing an object from a SerialReader.
	/// </summary>
	public interface IGenericDeserializer {
		/// <summary>
		/// Determines whether this object can deserialize the given Type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether this object can deserialize the given type.</returns>
		bool CanDeserialize(Serializer s, Type type);
		/// <summary>
		/// Deserializes an object from the SerialReader.
		/// This function is only called if the type can be deserialized by the given serializer.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="stream">The SerialReader from which to read.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		/// <returns>The deserialized object.</returns>
		object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which is capable of deserializing an object from a node in a tree file.
	/// </summary>
	public interface ITreeDeserializer {
		/// <summary>
		/// Determines whether this object can deserialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether this object can deserialize the given type.</returns>
		bool CanDeserialize(Serializer s, Type type);
		/// <summary>
		/// Deserializes an object from the given node.
		/// This function is only called if this node can be deserialized by this deserializer.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="node">The node from which this object will be deserialized.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		/// <returns>The deserialized object.</returns>
		object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which is capable of deserializing an object from an XmlNode.
	/// </summary>
	public interface IXmlDeserializer {
		/// <summary>
		/// Determines whether this object can deserialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether or not this object can deserialize the given type.</returns>
		bool CanDeserialize(Serializer s, Type type);
		/// <summary>
		/// Deserializes an object from the given XmlNode.
		/// This function is only called if the type can be deserialized by the given serializer.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="node">The node from which to read.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		/// <returns>The deserialized object.</returns>
		object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker);
	}
	#endregion
	#region serialization
	/// <summary>
	/// Represents a class which is capable of serializing an object to a SerialWriter.
	/// </summary>
	public interface IGenericSerializer {
		/// <summary>
		/// Determines whether or not this object can serialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether or not this object can serialize the given type.</returns>
		bool CanSerialize(Serializer s, Type type);
		/// <summary>
		/// Serializes the given object to the SerialWriter.
		/// This function is only called if the type can be serialized by the given serializer.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="stream">The SerialWriter in which this object will be serialized.</param>
		/// <param name="obj">The object to serialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which is capable of serializing an object by using nodes in a tree.
	/// </summary>
	public interface ITreeSerializer {
		/// <summary>
		/// Determines whether or not this object can serialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether or not this object can serialize the given type.</returns>
		bool CanSerialize(Serializer s, Type type);
		/// <summary>
		/// Serializes the given object by appending nodes/setting attributes to the given node.
		/// This function is only called if the type can be serialized by the given object.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="node">The node to which the objectwill be serialized.</param>
		/// <param name="obj">The object to serialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Represents a class which is capable of serializing an object by creating and adding to an XmlNode.
	/// </summary>
	public interface IXmlSerializer {
		/// <summary>
		/// Determines whether or not this object can serialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether or not this object can serialize the given type.</returns>
		bool CanSerialize(Serializer s, Type type);
		/// <summary>
		/// Serializes the given object via an XmlNode.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="node">
		/// The node where XML elements will be added in order to serialize this object.
		/// Whomever implements this function MUST add a child node to this node which will contain the XML data of this object.
		/// </param>
		/// <param name="obj">The object to serialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker);
	}
	#endregion
}
