using System.Linq;
using AdvanceMath;
using Physics2DDotNet.Shapes;
using Ixmeno.Geometry.Dim2;

namespace Caves.Game.Textures
{
	/// <summary>
	/// A physics shape with the outline of an Ixmeno polygon, in the polygon's own coordinates. It
	/// holds no per-body state, so the bodies of every polyject with the same texture share one.
	/// </summary>
	class IxmenoPolygonShape : IShape
	{
		public Vector2D[] Vertexes { get; }

		public IxmenoPolygonShape(Polygon polygon)
		{
			Vertexes = polygon.Points.Select(p => (Vector2D)p).ToArray();
		}
	}
}
