namespace Ixmeno.Graphics
{
	using System;

	using Ixmeno.Geometry;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Serialization;

	/// <summary>
	/// An object containing the definition of a quad drawn using the display.
	/// </summary>
	[AutoSerializable]
	public struct Quad : IEquatable<Quad>
	{
		/// <summary>
		/// The first vertex in the quad.
		/// </summary>
		[Serial]
		public Vert V1;

		/// <summary>
		/// The second vertex in the quad.
		/// </summary>
		[Serial]
		public Vert V2;

		/// <summary>
		/// The third vertex in the quad.
		/// </summary>
		[Serial]
		public Vert V3;
		
		/// <summary>
		/// The fourth vertex in the quad.
		/// </summary>
		[Serial]
		public Vert V4;

		/// <summary>
		/// Creates a new blank quad.
		/// </summary>
		/// <param name="v1">The first vertex.</param>
		/// <param name="v2">The second vertex.</param>
		/// <param name="v3">The third vertex.</param>
		/// <param name="v4">The fourth vertex.</param>
		public Quad(Vert v1, Vert v2, Vert v3, Vert v4)
		{
			this.V1 = v1;
			this.V2 = v2;
			this.V3 = v3;
			this.V4 = v4;
		}

		/// <summary>
		/// Creates a simple quad.
		/// </summary>
		/// <param name="rect">The rect that the quad belongs to, on the display.</param>
		/// <param name="col">The color of this quad.</param>
		/// <param name="sourceRect">The rect on the texture to use.</param>
		public Quad(Rect rect, IntColor col, Rect sourceRect) : this(rect, 0, 0, 0, (Angle)0, new Vector(0.5, 0.5), col, sourceRect){}

		/// <summary>
		/// Creates a new quad.
		/// </summary>
		/// <param name="rect">The rect describing this quad.</param>
		/// <param name="depth">The depth of this quad.</param>
		/// <param name="xBend">The amount to displace the top by on the x-axis.</param>
		/// <param name="yBend">The amount to displace the left by on the y-axis.</param>
		/// <param name="rot">The rotation to apply on the quad.</param>
		/// <param name="rotCenter">The center of rotation, relative to the quad.</param>
		/// <param name="col">The color of this quad.</param>
		/// <param name="sourceRect">The rect on the texture to use.</param>
		public Quad(Rect rect, float depth, double xBend, double yBend, Angle rot, Vector rotCenter, IntColor col, Rect sourceRect)
		{
			// V1 is the top-left corner, V2 top-right, V3 bottom-left and V4 bottom-right; each
			// corner is rotated about the same center before being stored.
			Vector corner;
			// The center is a fraction of the rect, so (0.5, 0.5) on a rect at (10, 20) sized 40
			// by 60 gives the point (30, 50).
			Vector center = new Vector(
					rect.Left + rect.Width * rotCenter.X,
					rect.Top + rect.Height * rotCenter.Y);
					
			// The top-left corner takes both bends; later corners take only the bend along their
			// own edge.
			corner.X = rect.Left + xBend;
			corner.Y = rect.Top + yBend;
			corner = corner.RotateAround(center, rot);
			V1.Pos.X = (float)corner.X;
			V1.Pos.Y = (float)corner.Y;
			V1.Pos.Z = depth;
			V1.Norm = Vert.FlatNormal;
			V1.Col = col;
			V1.Tex.X = (float)sourceRect.Left;
			V1.Tex.Y = (float)sourceRect.Top;

			// Only the top edge shifts on x, so the top-right corner gets xBend but no yBend.
			corner.X = rect.Right + xBend;
			corner.Y = rect.Top;
			corner = corner.RotateAround(center, rot);
			V2.Pos.X = (float)corner.X;
			V2.Pos.Y = (float)corner.Y;
			V2.Pos.Z = depth;
			V2.Norm = Vert.FlatNormal;
			V2.Col = col;
			V2.Tex.X = (float)sourceRect.Right;
			// Texture coordinates are shared between corners so the source rect maps unrotated
			// onto the quad.
			V2.Tex.Y = V1.Tex.Y;

			// Only the left edge shifts on y, so the bottom-left corner gets yBend but no xBend.
			corner.X = rect.Left;
			corner.Y = rect.Bottom + yBend;
			corner = corner.RotateAround(center, rot);
			V3.Pos.X = (float)corner.X;
			V3.Pos.Y = (float)corner.Y;
			V3.Pos.Z = depth;
			V3.Norm = Vert.FlatNormal;
			V3.Col = col;
			V3.Tex.X = V1.Tex.X;
			V3.Tex.Y = (float)sourceRect.Bottom;

			// The bottom-right corner is never bent, only rotated.
			corner.X = rect.Right;
			corner.Y = rect.Bottom;
			corner = corner.RotateAround(center, rot);
			V4.Pos.X = (float)corner.X;
			V4.Pos.Y = (float)corner.Y;
			V4.Pos.Z = depth;
			V4.Norm = Vert.FlatNormal;
			V4.Col = col;
			V4.Tex.X = V2.Tex.X;
			V4.Tex.Y = V3.Tex.Y;
		}

		/// <summary>
		/// Compares one quad with another.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if the object is equal to this one, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			return obj is Quad ? this.Equals((Quad)obj) : false;
		}
		/// <summary>
		/// Compares one quad with another.
		/// </summary>
		/// <param name="quad">The quad to compare.</param>
		/// <returns>True if all vertices are equal, otherwise false.</returns>
		public bool Equals(Quad quad)
		{
			return (this.V1 == quad.V1 && this.V2 == quad.V2 && this.V3 == quad.V3 && this.V4 == quad.V4);
		}

		/// <summary>
		/// Gets a hash code for this quad.
		/// </summary>
		/// <returns>A hash code.</returns>
		public override int GetHashCode()
		{
			// XOR lets two identical vertices cancel out, so quads that repeat a vertex can share
			// a hash code; equality stays exact.
			return this.V1.GetHashCode() ^ this.V2.GetHashCode() ^ this.V3.GetHashCode() ^ this.V4.GetHashCode();
		}

		/// <summary>
		/// Compares one quad with another.
		/// </summary>
		/// <param name="quad1">The first quad.</param>
		/// <param name="quad2">The second quad.</param>
		/// <returns>Whether the two quads are equal in all fields.</returns>
		public static bool operator ==(Quad quad1, Quad quad2)
		{
			return quad1.Equals(quad2);
		}

		/// <summary>
		/// Compares one quad with another.
		/// </summary>
		/// <param name="quad1">The first quad.</param>
		/// <param name="quad2">The second quad.</param>
		/// <returns>The opposite of ==.</returns>
		public static bool operator !=(Quad quad1, Quad quad2)
		{
			return !quad1.Equals(quad2);
		}
	}
}
