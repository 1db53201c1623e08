using System;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A 2-dimensional vector of floating-point numbers, used for texture coordinates.
	/// </summary>
	[AutoSerializable]
	public struct Vec2 : IEquatable<Vec2>
	{
		/// <summary>
		/// The vector's X coordinate.
		/// </summary>
		[Serial]
		public float X;
		/// <summary>
		/// The vector's Y coordinate.
		/// </summary>
		[Serial]
		public float Y;

		/// <summary>
		/// Creates a new 2-dimensional vector.
		/// </summary>
		public Vec2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public override bool Equals(object obj) { return obj is Vec2 && Equals((Vec2)obj); }
		public bool Equals(Vec2 vec) { return X == vec.X && Y == vec.Y; }
		public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
		public static bool operator ==(Vec2 v1, Vec2 v2) { return v1.Equals(v2); }
		public static bool operator !=(Vec2 v1, Vec2 v2) { return !v1.Equals(v2); }

		/// <summary>
		/// Converts the given double-precision vector; doubles are narrowed to float.
		/// </summary>
		public static implicit operator Vec2(Vector vec)
		{
			return new Vec2((float)vec.X, (float)vec.Y);
		}
	}
}
