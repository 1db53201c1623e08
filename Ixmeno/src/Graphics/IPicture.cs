using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Something that can be drawn as a picture: a texture with its filter, mask color, size and
	/// source rectangle. Read from data as a Picture.
	/// </summary>
	[DeserializeAs(typeof(Picture))]
	public interface IPicture
	{
		/// <summary>
		/// The texture to be drawn, or null for none.
		/// </summary>
		Texture Texture { get; }

		/// <summary>
		/// How the texture should be filtered when it is scaled.
		/// </summary>
		TextureMode TextureMode { get; }

		/// <summary>
		/// The color to "mask" the picture's texture.
		/// </summary>
		IntColor Color { get; }

		/// <summary>
		/// The size to draw the texture on the display.
		/// </summary>
		Vector Size { get; }

		/// <summary>
		/// The portion of the texture to draw on the screen.
		/// </summary>
		Rect Source { get; }
	}
}
