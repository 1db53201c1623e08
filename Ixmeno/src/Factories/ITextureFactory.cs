using System.Drawing;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Factories
{
	/// <summary>
	/// Creates textures, and reads and writes them for the serializer.
	/// </summary>
	public interface ITextureFactory : IGenericSerializer, IGenericDeserializer, ITreeDeserializer, IXmlDeserializer
	{
		Texture Create(string filename);
		Texture Create(string filename, IntColor colorKey, bool processAlpha, bool compressed);
		Texture Create(Size size);
		Texture Create(Size size, bool compressed);
		Texture Create(Bitmap bmp);
		Texture Create(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed);
	}
}
