// Stand-in for the Physics2DDotNet engine's AdvanceMath library (plain):
// the 2D vector the engine works in, convertible to and from Ixmeno's Vector.
using IxVector = Ixmeno.Geometry.Dim2.Vector;

namespace AdvanceMath
{
	public struct Vector2D
	{
		public float X;
		public float Y;

		public Vector2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2D operator +(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X + b.X, a.Y + b.Y);
		}
		// Both conversions are implicit, so a mixed sum needs its own operator to stay unambiguous.
		public static Vector2D operator +(Vector2D a, IxVector b)
		{
			return new Vector2D(a.X + (float)b.X, a.Y + (float)b.Y);
		}
		public static bool operator ==(Vector2D a, Vector2D b)
		{
			return a.X == b.X && a.Y == b.Y;
		}
		public static bool operator !=(Vector2D a, Vector2D b)
		{
			return !(a == b);
		}

		public static implicit operator Vector2D(IxVector v)
		{
			return new Vector2D((float)v.X, (float)v.Y);
		}
		public static implicit operator IxVector(Vector2D v)
		{
			return new IxVector(v.X, v.Y);
		}
	}
}
