// Stand-in for the Physics2DDotNet engine (plain): shapes as outlines in body space, and the
// tracing of a bitmap's solid pixels into an outline.
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace Physics2DDotNet.Shapes
{
	/// <summary>A body's shape: its outline (it may be concave) in the body's own frame, which the engine collides.</summary>
	public interface IShape
	{
		Vector2D[] Vertexes { get; }
	}

	public class CircleShape : IShape
	{
		/// <summary>The circle as a polygon of vertexCount points.</summary>
		public Vector2D[] Vertexes { get; }

		public CircleShape(float radius, int vertexCount)
		{
			Vertexes = new Vector2D[vertexCount];
			for (int i = 0; i < vertexCount; i++)
			{
				double a = 2 * Math.PI * i / vertexCount;
				Vertexes[i] = new Vector2D((float)(radius * Math.Cos(a)), (float)(radius * Math.Sin(a)));
			}
		}
	}

	public class PolygonShape : IShape
	{
		public Vector2D[] Vertexes { get; }

		private PolygonShape(Vector2D[] vertexes)
		{
			Vertexes = vertexes;
		}

		/// <summary>gridSpacing sets a collision grid; this engine tests the outline itself and has none.</summary>
		public static PolygonShape FromIxmeno(Ixmeno.Geometry.Dim2.Polygon polygon, float gridSpacing)
		{
			return new PolygonShape(polygon.Points.Select(p => (Vector2D)p).ToArray());
		}
	}

	public static class VertexHelper
	{
		/// <summary>
		/// The outline of the first solid region met row by row (mask[x,y] true = solid), in pixel
		/// corner coordinates, one vertex per turn, running along the top edge first. An empty mask
		/// gives no vertices.
		/// </summary>
		public static Vector2D[] CreateFromBitmap(bool[,] mask)
		{
			int w = mask.GetLength(0), h = mask.GetLength(1), sx = -1, sy = 0;
			for (int y = 0; y < h && sx < 0; y++)
				for (int x = 0; x < w && sx < 0; x++)
					if (mask[x, y]) { sx = x; sy = y; }
			List<Vector2D> ret = new List<Vector2D>();
			if (sx < 0) return ret.ToArray();
			Func<int, int, bool> solid = (x, y) => x >= 0 && y >= 0 && x < w && y < h && mask[x, y];
			// Walk the pixel edges from corner to corner with solid pixels on the right (y down).
			int cx = sx, cy = sy, dx = 1, dy = 0;
			ret.Add(new Vector2D(cx, cy));
			do
			{
				int rx = -dy, ry = dx;
				bool right = solid((2 * cx + dx + rx - 1) / 2, (2 * cy + dy + ry - 1) / 2);
				bool left = solid((2 * cx + dx - rx - 1) / 2, (2 * cy + dy - ry - 1) / 2);
				int ndx = dx, ndy = dy;
				if (!right) { ndx = rx; ndy = ry; }
				else if (left) { ndx = -rx; ndy = -ry; }
				if ((ndx != dx || ndy != dy) && (cx != sx || cy != sy)) ret.Add(new Vector2D(cx, cy));
				dx = ndx;
				dy = ndy;
				cx += dx;
				cy += dy;
			} while (cx != sx || cy != sy);
			return ret.ToArray();
		}

		/// <summary>Drops vertices whose removal changes the area by less than areaTolerance, keeping at least 3.</summary>
		public static Vector2D[] Reduce(Vector2D[] vertexes, float areaTolerance)
		{
			List<Vector2D> list = new List<Vector2D>(vertexes);
			bool removed = true;
			while (removed)
			{
				removed = false;
				for (int i = 0; i < list.Count && list.Count > 3; )
				{
					Vector2D a = list[(i + list.Count - 1) % list.Count], b = list[i], c = list[(i + 1) % list.Count];
					if (Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y)) / 2 < areaTolerance)
					{
						list.RemoveAt(i);
						removed = true;
					}
					else i++;
				}
			}
			return list.ToArray();
		}
	}
}
