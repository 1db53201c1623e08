using System;
using System.IO;

namespace Ixmeno.Serialization {
	/// <summary>
	/// Represents a class which is capable of deserializing an object from a BinaryReader.
	/// </summary>
	public interface IBinaryDeserializer {
		/// <summary>
		/// Determines whether or not this object can deserialize the given type.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="type">The type to test.</param>
		/// <returns>Whether this object can deserialize the given type.</returns>
		bool CanDeserialize(Serializer s, Type type);
		/// <summary>
		/// Deserializes an object from the BinaryReader.
		/// This function is only called if the type can be deserialized by the given serializer.
		/// </summary>
		/// <param name="s">The serializer which is handling deserialization.</param>
		/// <param name="stream">The BinaryReader from which to read.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		/// <returns>The deserialized object.</returns>
		object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker);
	}
}
