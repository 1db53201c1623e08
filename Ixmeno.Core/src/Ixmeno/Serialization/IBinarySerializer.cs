using System;
using System.IO;

namespace Ixmeno.Serialization {
	/// <summary>
	/// Represents a class which is capable of serializing an object to a BinaryWriter.
	/// </summary>
	public interface IBinarySerializer {
		/// <summary>
		/// Determines whether this object can serialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether or not this object can serialize the given type.</returns>
		bool CanSerialize(Serializer s, Type type);
		/// <summary>
		/// Serializes the given object to the BinaryWriter.
		/// This function is only called if the type can be serialized by the given serializer.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="stream">The BinaryWriter in which the object will be serialized.</param>
		/// <param name="obj">The object to serialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker);
	}
}
