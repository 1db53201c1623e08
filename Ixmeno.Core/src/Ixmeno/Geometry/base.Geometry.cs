/*
 * Declares shape relations: containment, intersection, and plain or squared distance.
 */
namespace Ixmeno.Geometry {
	public interface IShape {
		bool Contains(IShape s);
		bool IntersectsWith(IShape s);
		IShape FindIntersection(IShape s);
		double DistanceTo(IShape s);
		double DistanceSquaredTo(IShape s);
	}
}
