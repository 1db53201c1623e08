namespace Ixmeno.Graphics
{
	/// <summary>
	/// An object that can draw itself to a display.
	/// </summary>
	public interface IRenderable
	{
		/// <summary>
		/// Draws the object to the given display.
		/// </summary>
		void Draw(Display dis);
	}
}
