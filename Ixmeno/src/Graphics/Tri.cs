using System;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A triangle with three ordered vertices. Laid out as exactly three Verts, since devices
	/// read it through pointers.
	/// </summary>
	[AutoSerializable]
	public struct Tri : IEquatable<Tri>
	{
		public Tri(Vert v1, Vert v2, Vert v3)
		{
			this.V1 = v1;
			this.V2 = v2;
			this.V3 = v3;
		}
		[Serial]
		public Vert V1;
		[Serial]
		public Vert V2;
		[Serial]
		public Vert V3;
		public override bool Equals(object obj)
		{
			return (obj is Tri) && Equals((Tri)obj);
		}
		public bool Equals(Tri tri)
		{
			return this.V1 == tri.V1 && this.V2 == tri.V2 && this.V3 == tri.V3;
		}
		public override int GetHashCode()
		{
			return V1.GetHashCode() ^ V2.GetHashCode() ^ V3.GetHashCode();
		}
		public static bool operator ==(Tri tri1, Tri tri2)
		{
			return tri1.Equals(tri2);
		}
		public static bool operator !=(Tri tri1, Tri tri2)
		{
			return !tri1.Equals(tri2);
		}
	}
}
