namespace Ixmeno.Graphics
{
	/// <summary>
	/// How a texture is filtered when it is scaled. The other names are aliases of the two
	/// filters a display offers.
	/// </summary>
	public enum TextureMode
	{
		/// <summary>Nearest-pixel sampling.</summary>
		Point = 0,
		Pointy = Point,
		/// <summary>Linear filtering.</summary>
		Smooth = 1,
		Normal = Smooth,
		Stretch = Smooth,
		Heavy = Smooth,
	}
}
