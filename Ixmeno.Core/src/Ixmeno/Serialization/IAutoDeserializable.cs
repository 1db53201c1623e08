/*
 * Declares a single hook that receives the Serializer handling the object.
 */
namespace Ixmeno.Serialization {
	public interface IAutoDeserializable {
		void AfterAutoDeserialize(Serializer s);
	}
}
