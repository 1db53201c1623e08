namespace Ixmeno.Graphics
{
	/// <summary>
	/// The amount of multisampling a display uses.
	/// </summary>
	public enum AntialiasMode
	{
		None = 0,
		X2,
		X4,
		X8,
	}
}
