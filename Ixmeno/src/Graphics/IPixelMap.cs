namespace Ixmeno.Graphics
{
	/// <summary>
	/// A map of pixels that can be read and written.
	/// </summary>
	public interface IPixelMap
	{
		/// <summary>
		/// Reads the pixel at the given position.
		/// </summary>
		IntColor Read(int x, int y);

		/// <summary>
		/// Writes the pixel at the given position.
		/// </summary>
		void Write(int x, int y, IntColor col);

		/// <summary>
		/// The size of the map in pixels.
		/// </summary>
		System.Drawing.Size Size { get; }

		/// <summary>
		/// Gets or sets the pixel at the given position.
		/// </summary>
		IntColor this[int x, int y] { get; set; }
	}
}
