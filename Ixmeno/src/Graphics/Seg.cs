/*
 * Represents a pair of vertices as two public fields, with value equality over both fields and
 * both fields marked for serialization. Equality depends on order: Seg(a, b) is not equal to
 * Seg(b, a), yet the two get the same hash code because XOR is symmetric.
 */
using System;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
    [AutoSerializable]
    public struct Seg : IEquatable<Seg>
    {
        public Seg(Vert v1, Vert v2)
        {
            this.V1 = v1;
            this.V2 = v2;
        }
        [Serial]
        public Vert V1;
        [Serial]
        public Vert V2;
        public override bool Equals(object obj)
        {
            return (obj is Seg) && Equals((Seg)obj);
        }
        public bool Equals(Seg seg)
        {
            return this.V1 == seg.V1 && this.V2 == seg.V2;
        }
        public override int GetHashCode()
        {
            return V1.GetHashCode() ^ V2.GetHashCode();
        }
        public static bool operator ==(Seg seg1, Seg seg2)
        {
            return seg1.Equals(seg2);
        }
        public static bool operator !=(Seg seg1, Seg seg2)
        {
            return !seg1.Equals(seg2);
        }
    }
}
