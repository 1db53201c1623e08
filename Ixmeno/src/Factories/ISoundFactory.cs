using Ixmeno.Audio;
using Ixmeno.Serialization;

namespace Ixmeno.Factories
{
	/// <summary>
	/// Represents a sound factory, which also reads and writes sounds as their file paths.
	/// </summary>
	public interface ISoundFactory : IGenericSerializer, IGenericDeserializer
	{
		/// <summary>
		/// Creates a sound from a file.
		/// </summary>
		Sound Create(string filename);
	}
}
