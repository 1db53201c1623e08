/*
 * Declares a predicate comparing two shapes, used by container operations.
 */
namespace Ixmeno.Geometry.Containers {
	public delegate bool ShapeRelationTester(IShape shape1, IShape shape2);
}
