using System;

namespace Ixmeno.Serialization.Custom {
	/// <summary>
	/// Writes a Type as its assembly-qualified name, which Type.GetType reads back. Any Type is
	/// accepted, since the type of a Type object is System.RuntimeType.
	/// </summary>
	public class CSD_Type : IGenericSerializer, IGenericDeserializer {
		private CSD_Type() { }
		public static readonly CSD_Type Instance = new CSD_Type();

		public bool CanSerialize(Serializer s, Type type) { return typeof(Type).IsAssignableFrom(type); }

		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			s.GenericSerialize(stream, ((Type) obj).AssemblyQualifiedName, false, false, progressTracker);
		}

		public bool CanDeserialize(Serializer s, Type type) { return type == typeof(Type); }

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
			return Type.GetType((string) s.GenericDeserialize(stream, typeof(string)), true);
		}
	}
}
