using System;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;
using DVec3 = Ixmeno.Geometry.Dim3.Vector;

namespace Ixmeno.Graphics
{
    /// <summary>
    /// A 3-dimensional vector of floating-point numbers.
    /// </summary>
    [AutoSerializable]
    public struct Vec3 : IEquatable<Vec3>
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
        /// The vector's Z coordinate.
        /// </summary>
        [Serial]
        public float Z;
        
        /// <summary>
        /// Creates a new 3-dimensional vector.
        /// </summary>
        /// <param name="x">The vector's X coordinate.</param>
        /// <param name="y">The vector's Y coordinate.</param>
        /// <param name="z">The vector's Z coordinate.</param>
        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        
        /// <summary>
        /// Determines whether the given object is equal to this vector.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Also accepts a 2D Vector (Z taken as 0) and a double-precision vector, both narrowed
            // to float first, so values that are equal after rounding compare equal.
            if (obj is Vec3)
                return Equals((Vec3)obj);
            if (obj is Vector)
                return Equals((Vec3)(Vector)obj);
            if (obj is DVec3)
                return Equals((Vec3)(DVec3)obj);
            // Equality is exact per float, so a NaN coordinate never equals itself.
            return false;
        }

        /// <summary>
        /// Determines whether the given vector is equal to this one by comparing per-element.
        /// </summary>
        public bool Equals(Vec3 vec) { return X == vec.X && Y == vec.Y && Z == vec.Z; }
        
        /// <summary>
        /// Gets the vector's hash code.
        /// </summary>
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }

        /// <summary>
        /// Determines whether the given vectors are exactly equal.
        /// </summary>
        public static bool operator ==(Vec3 v1, Vec3 v2) { return v1.Equals(v2); }

        /// <summary>
        /// Determines whether the given vectors are not exactly equal.
        /// </summary>
        public static bool operator !=(Vec3 v1, Vec3 v2) { return !v1.Equals(v2); }
        
        /// <summary>
        /// Converts the given 3-dimensional vector to a 2-dimensional one.
        /// </summary>
        public static explicit operator Vector(Vec3 vec)
        {
            // Explicit because Z is discarded.
            return new Vector(vec.X, vec.Y);
        }

        /// <summary>
        /// Converts the given 2-dimensional vector to a 3-dimensional one.
        /// </summary>
        public static implicit operator Vec3(Vector vec)
        {
            // Z becomes 0; doubles are narrowed to float.
            return new Vec3((float)vec.X, (float)vec.Y, 0);
        }

        /// <summary>
        /// Converts the given vector to a double-precision floating-point 3-dimensional vector.
        /// </summary>
        public static implicit operator DVec3(Vec3 vec)
        {
            // Widening, so no precision is lost.
            return new DVec3(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Converts the given vector to a single-precision floating-point 3-dimensional vector.
        /// </summary>
        public static implicit operator Vec3(DVec3 vec)
        {
            // Implicit even though it narrows: precision is lost, and values beyond float range
            // become infinity.
            return new Vec3((float)vec.X, (float)vec.Y, (float)vec.Z);
        }
    }
}
