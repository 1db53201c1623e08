/*
 * Adapts BinaryWriter and BinaryReader to the SerialWriter and SerialReader abstractions by
 * forwarding each call to the Serializer's binary methods. The path and id arguments, and on
 * reading forceNoOption, are dropped, so values come back purely by stream position and must be
 * read in the order they were written.
 */
using System;
using System.IO;
using System.Security.Permissions;

using Ixmeno.Collections;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization {
	public class BinarySerialWriter : SerialWriter {
		BinaryWriter stream;

		public BinarySerialWriter(BinaryWriter stream) {
			this.stream = stream;
		}
		public override void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			s.BinarySerialize(stream, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker) {
			s.BinaryDump(obj, stream, progressTracker);
		}
	}
	public class BinarySerialReader : SerialReader {
		BinaryReader stream;

		public BinarySerialReader(BinaryReader stream) {
			this.stream = stream;
		}

		public override object Read(Serializer s, string id, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return s.BinaryDeserialize(stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}
		/// <summary>
		/// Fill likewise drops the id and forceNoOption, filling from the current stream position.
		/// </summary>
		public override T Fill<T>(Serializer s, T target, string id, bool forceNoOption, ProgressTracker progressTracker) {
			return s.BinaryFill(target, stream, progressTracker);
		}
	}
}
