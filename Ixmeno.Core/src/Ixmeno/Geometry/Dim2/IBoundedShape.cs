/*
 * Declares an IShape that also exposes a Rect through BoundingRect.
 */
namespace Ixmeno.Geometry.Dim2 {
	public interface IBoundedShape : IShape {
		Rect BoundingRect { get; }
	}
}
