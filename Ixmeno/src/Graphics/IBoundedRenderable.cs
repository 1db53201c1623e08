using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A renderable object that knows the rectangle it draws into.
	/// </summary>
	public interface IBoundedRenderable : IRenderable
	{
		/// <summary>
		/// The rectangle on the screen that the object covers.
		/// </summary>
		Rect BoundingRect { get; }
	}
}
