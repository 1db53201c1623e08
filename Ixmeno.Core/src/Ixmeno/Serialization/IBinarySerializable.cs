using System;
using System.IO;

namespace Ixmeno.Serialization {
	/// <summary>
	/// Represents a class which can do its own serialization to a BinaryWriter.
	/// </summary>
	public interface IBinarySerializable {
		/// <summary>
		/// Serializes an object of this type to a BinaryWriter.
		/// </summary>
		/// <param name="s">The serializer which is handling serialization.</param>
		/// <param name="stream">The BinaryWriter in which the object will be serialized.</param>
		/// <param name="progressTracker">The Progress object for tracking I-O.</param>
		void Serialize(Serializer s, BinaryWriter stream, ProgressTracker progressTracker);
	}
}
