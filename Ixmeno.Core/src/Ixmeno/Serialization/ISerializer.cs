namespace Ixmeno.Serialization
{
	/// <summary>
	/// Combines the binary, XML and tree serializer interfaces; it has no members of its own.
	/// </summary>
	public interface ISerializer : IBinarySerializer, IXmlSerializer, ITreeSerializer { }
	public interface IDeserializer : IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer { }
	public interface ISerializerEx : ISerializer, IGenericSerializer { }
	public interface IDeserializerEx : IDeserializer, IGenericDeserializer { }
}
