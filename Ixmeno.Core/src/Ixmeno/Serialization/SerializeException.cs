using System;

namespace Ixmeno.Serialization
{
	/// <summary>
	/// Thrown when an object cannot be serialized.
	/// </summary>
	public class SerializeException : ApplicationException
	{
		public SerializeException(string message) : base(message) { }
		public SerializeException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Thrown when an object cannot be deserialized.
	/// </summary>
	public class DeserializeException : ApplicationException
	{
		public DeserializeException(string message) : base(message) { }
		public DeserializeException(string message, Exception innerException) : base(message, innerException) { }
	}
}
