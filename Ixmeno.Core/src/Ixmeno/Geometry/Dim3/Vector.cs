using System;
using System.Drawing;
using Ixmeno.TreeData;
using Ixmeno.Serialization;
using Dim2 = Ixmeno.Geometry.Dim2;

namespace Ixmeno.Geometry.Dim3
{
    //===================================================================================
    // Vector class
    //===================================================================================
    [AutoSerializable]
    public struct Vector : IShape, IEquatable<Vector>, IComparable, IComparable<Vector>
    {
        //-----------------------------------------------------------------------------------
        // Vector properties
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// X value (or axis), Serializable.
        /// </summary>
        [Serial]
        public double X;

        /// <summary>
        /// Y value (or axis), Serializable.
        /// </summary>
        [Serial]
        public double Y;

        /// <summary>
        /// Z value (or axis), Serializable.
        /// </summary>
        [Serial]
        public double Z;

        /// <summary>
        /// An empty Vector (all values 0).
        /// </summary>
        public static readonly Vector Empty = default(Vector);

        //-----------------------------------------------------------------------------------
        // Vector constructor/destructor
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Constructor for a Vector. Represents a direction in 3D space and a magnitude to that 
        /// direction or a position in 3D space.
        /// </summary>
        /// <param name="x">position or direction along the x axis in 3D space</param>
        /// <param name="y">position or direction along the y axis in 3D space</param>
        /// <param name="z">position or direction along the z axis in 3D space</param>
        /// <returns>Vector</returns>
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Constructor for a Vector. Represents a direction in 3D space and a magnitude to that 
        /// direction or a position in 3D space.
        /// </summary>
        /// <param name="array">of 3 integers. The array listed first to last is defined as x,y,z</param>
        /// <returns>Vector</returns>
        public Vector(int[] array)
        {
            // The array must hold at least three elements. Any beyond the third are ignored, and a
            // shorter or null array throws.
            X = (double)array[0];
            Y = (double)array[1];
            Z = (double)array[2];
        }

        //-----------------------------------------------------------------------------------
        // Constructor for Converting/Casting
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Constructor for a Vector. Represents a direction in 3D space and a magnitude to that 
        /// direction or a position in 3D space.
        /// </summary>
        /// <param name="v">position or direction in 2D space</param>
        /// <param name="Z">position or direction along the z axis in 3D space</param>
        /// <returns>Vector</returns>
        public Vector(Dim2.Vector v, double Z)
        {
            // X and Y come unchanged from the 2D vector; Z is given separately because a 2D vector
            // has none.
            X = v.X;
            Y = v.Y;
            this.Z = Z;
        }

        /// <summary>
        /// Constructor for a Vector. Represents a direction in 3D space and a magnitude to that 
        /// direction or a position in 3D space.
        /// </summary>
        /// <param name="p">point in 2D space</param>
        /// <param name="Z">position or direction along the z axis in 3D space</param>
        /// <returns>Vector</returns>
        public Vector(PointF p, double Z)
        {
            // Widening float to double is exact, so the values are kept exactly as the PointF
            // holds them.
            X = (double)p.X;
            Y = (double)p.Y;
            this.Z = Z;
        }

        /// <summary>
        /// Constructor for a Vector. Represents a direction in 3D space and a magnitude to that 
        /// direction or a position in 3D space.
        /// </summary>
        /// <param name="s">size in 2D space</param>
        /// <param name="Z">position or direction along the z axis in 3D space</param>
        /// <returns>Vector</returns>
        public Vector(SizeF s, double Z)
        {
            // Width maps to X and Height to Y, so a size becomes a 3D extent with the given depth.
            X = (double)s.Width;
            Y = (double)s.Height;
            this.Z = Z;
        }

        //-----------------------------------------------------------------------------------
        // Constructor for Deserialization
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Constructor for De-Serializing A Vector Object.
        /// </summary>
        /// <param name="s">Serializer being used.</param>
        /// <param name="node">Node to De-Serialize from.</param>
        public Vector(Serializer s, INode node, ProgressTracker progressTracker)
        {
            // Two node shapes are accepted: a Group keyed by the field names X, Y and Z, or a List
            // read by position 0, 1, 2. The throwing else branch is what lets this struct
            // constructor compile, since every path that returns must assign X, Y and Z.
            if (node is Group)
            {
                Group g = (node as Group);

                // Keys match the names of the [Serial] fields above.
                X = s.TreeDeserialize<double>(g["X"]);
                Y = s.TreeDeserialize<double>(g["Y"]);
                Z = s.TreeDeserialize<double>(g["Z"]);
            }
            else if (node is List)
            {
                List l = (node as List);

                // Position order is fixed as X, Y, Z; list items past index 2 are ignored.
                X = s.TreeDeserialize<double>(l[0]);
                Y = s.TreeDeserialize<double>(l[1]);
                Z = s.TreeDeserialize<double>(l[2]);
            }
            else
                throw new DeserializeException("Cannot deserialize a Vector from the node at path \"" + node.FullPath + "\".");
        }

        //-----------------------------------------------------------------------------------
        // Indexer & Magnitude
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets a value by index (0 = X, 1 = Y, 2 = Z).
        /// </summary>
        /// <param name="index">Index of the value.</param>
        /// <returns>Value at the index.</returns>
        public double this[int index]
        {
            get
            {
                // Only 0, 1 and 2 are valid, the same order the array constructor and the list
                // form of deserialization use.
                switch (index)
                {
                    case 0:
                        return X;
                    case 1:
                        return Y;
                    case 2:
                        return Z;
                    default:
                        throw new ArgumentOutOfRangeException("Vector index out of range: " + index);
                }
            }
            // Vector is a struct, so this setter changes only the variable it is called on.
            set
            {
                switch (index)
                {
                    case 0:
                        X = value;
                        break;
                    case 1:
                        Y = value;
                        break;
                    case 2:
                        Z = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Vector index out of range: " + index);
                }
            }
        }

        /// <summary>
        /// Length of the Vector.
        /// </summary>
        public double Magnitude
        {
            // Example: (2, 3, 6) gives sqrt(4 + 9 + 36) = 7.
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <summary>
        /// Squared length of the Vector.
        /// </summary>
        public double MagnitudeSquared
        {
            // Same sum without the square root, so comparing squared lengths orders vectors by
            // length at lower cost. Example: (2, 3, 6) gives 49.
            get { return X * X + Y * Y + Z * Z; }
        }

        //-----------------------------------------------------------------------------------
        // Equals, CompareTo, & GetHashCode
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>True if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // A 2D vector goes through the implicit conversion below, which sets Z to 0. It
            // therefore equals this vector only when Z is exactly 0 and X and Y match. Any other
            // type, null included, is unequal.
            if (obj is Vector)
                return Equals((Vector)obj);
            if (obj is Dim2.Vector)
                return Equals((Dim2.Vector)obj);
            return false;
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="v">Vector3 to compare.</param>
        /// <returns>True if the specified Object is equal to the current Object; otherwise, false.</returns>
        public bool Equals(Vector v)
        {
            // Exact floating-point comparison with no tolerance: values that differ only by
            // rounding are unequal, and a vector holding NaN is not equal even to itself.
            return X == v.X && Y == v.Y && Z == v.Z;
        }

        // This is necessary to "override" the default accepted function by QuickSort
        int IComparable.CompareTo(object obj)
        {
            // Unboxes the argument, so null or a non-Vector object throws instead of returning an
            // ordering.
            return CompareTo((Vector)obj);
        }

        /// <summary>
        /// Determines the ordering of the current Object and a specified Object.
        /// </summary>
        /// <param name="v">Vector3 to compare.</param>
        /// <returns>1 if the Vector3 is greater than this Vector3, -1 if the Vector3 is less than this Vector3, 0 otherwise.</returns>
        public int CompareTo(Vector v)
        {
            // Lexicographic order: X decides first, then Y, then Z. Example: (1, 5, 0) is greater
            // than (1, 2, 9) because X ties and Y decides. A NaN component makes both tests at
            // that axis false, so the comparison moves on to the next axis.
            if (X > v.X) return 1;
            if (X < v.X) return -1;
            if (Y > v.Y) return 1;
            if (Y < v.Y) return -1;
            if (Z > v.Z) return 1;
            if (Z < v.Z) return -1;
            return 0;
        }

        /// <summary>
        /// Returns a hashcode for the current Object.
        /// </summary>
        /// <returns>Hashcode for the current Object.</returns>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        //-----------------------------------------------------------------------------------
        // Contains, IntersectsWith, & FindIntersection
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Defines if the current Object contains a specific IShape.
        /// </summary>
        /// <param name="s">IShape to test.</param>
        /// <returns>True if current contains the IShape, false otherwise.</returns>
        public bool Contains(IShape s)
        {
            // A point can contain only an identical point; every other shape type gives false.
            return s is Vector && Equals((Vector)s);
        }

        /// <summary>
        /// Defines if the current Object intersects with a specific IShape.
        /// </summary>
        /// <param name="s">IShape to test.</param>
        /// <returns>True if current intersects with IShape, false otherwise.</returns>
        public bool IntersectsWith(IShape s)
        {
            // Non-point shapes answer the question themselves with this point as the argument.
            // Their IntersectsWith must not hand a Vector back here, or the two calls would
            // recurse.
            if (s is Vector)
                return Equals((Vector)s);
            return s.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current Object contects with a specific IShape.
        /// </summary>
        /// <param name="s">IShape to test.</param>
        /// <returns>Intersecting IShape, or null if not IntersectsWith.</returns>
        public IShape FindIntersection(IShape s)
        {
            // On a match the result is this point boxed as an IShape; no match gives null.
            if (s is Vector)
                return Equals((Vector)s) ? (IShape)this : null;
            return s.FindIntersection(this);
        }

        /// <summary>
        /// Returns a normalized vector (of magnitude 1), in the same direction that this vector is in.
        /// </summary>
        /// <returns>Vector (of magnitude 1), in the same direction that this vector is in.</returns>
        public Vector Normalize()
        {
            // A zero vector has magnitude 0, so every component becomes 0/0 = NaN; callers must
            // pass a non-zero vector. Example: (0, 3, 4) has magnitude 5 and becomes (0, 0.6,
            // 0.8).
            double mag = Magnitude;
            return new Vector()
            {
                X = X / mag,
                Y = Y / mag,
                Z = Z / mag
            };
        }

        /// <summary>
        /// Returns a negated vector of this Vector.
        /// </summary>
        /// <returns>Vector</returns>
        public Vector Negate()
        {
            return new Vector()
            {
                X = -X,
                Y = -Y,
                Z = -Z
            };
        }

        /// <summary>
        /// Calculates the distance to a specified IShape.
        /// </summary>
        /// <param name="s">Shape to get distance to.</param>
        /// <returns>Distance to point.</returns>
        public double DistanceTo(IShape s)
        {
            // Only another point is supported. Any other shape throws NotSupportedException
            // instead of being handed to that shape.
            if (s is Vector)
                return DistanceTo((Vector)s);
            throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        /// Calculates the (squared) distance to a specified IShape.
        /// </summary>
        /// <param name="s">Shape to get (squared) distance to.</param>
        /// <returns>(Squared) distance to point.</returns>
        public double DistanceSquaredTo(IShape s)
        {
            // Same rule as DistanceTo: points only, anything else throws.
            if (s is Vector)
                return DistanceSquaredTo((Vector)s);
            throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        /// Calculates the distance from the current vector to a specified point.
        /// </summary>
        /// <param name="point">Vector to get distance to.</param>
        /// <returns>Distance to specified Vector.</returns>
        public double DistanceTo(Vector point)
        {
            // Example: from (1, 2, 2) to (0, 0, 0) the difference is (1, 2, 2), giving sqrt(9) =
            // 3.
            return (this - point).Magnitude;
        }

        /// <summary>
        /// Calculates the (squared) distance from the current vector to a specified point.
        /// </summary>
        /// <param name="point">Vector to get squared distance to.</param>
        /// <returns>(Squared) distance to specified Vector.</returns>
        public double DistanceSquaredTo(Vector point)
        {
            // Example: the same pair gives 9. Use this form when only comparing distances, to skip
            // the square root.
            return (this - point).MagnitudeSquared;
        }

        /// <summary>
        /// Translates (in a direction) this point toward the end point.
        /// </summary>
        /// <param name="v">Vector to translate toward.</param>
        /// <param name="distance">Distance to move toward the other Vector.</param>
        /// <returns>Initial vector translated toward the second Vector.</returns>
        public Vector TranslateToward(Vector v, double distance)
        {
            // Moves along the unit direction toward v, so distance is an absolute length, not a
            // fraction. It may exceed the gap and overshoot v, and a negative value moves away
            // from v. When v equals this point the direction is 0/0 and the result is NaN.
            // Example: (0, 0, 0) toward (10, 0, 0) by 3 gives (3, 0, 0).
            return this + ((v - this).Normalize() * distance);
        }

        /// <summary>
        /// Projects this vector onto the specified vector.
        /// </summary>
        /// <param name="v">Vector to project onto.</param>
        /// <returns>Projected vector (not normalized).</returns>
        public Vector ProjectOnto(Vector v)
        {
            // Scales v by (v·this)/|v|². Example: (2, 3, 0) onto (4, 0, 0) gives dot 8 and |v|²
            // 16, so the result is 0.5 * (4, 0, 0) = (2, 0, 0). A zero v gives 0/0 and yields NaN.
            double num = DotProduct(v, this);
            double denom = v.MagnitudeSquared;
            return (num / denom) * v;
        }

        /// <summary>
        /// Converts this point to array of doubles.
        /// </summary>
        /// <returns>double[]::{ x, y, z, 1 }</returns>
        public double[] ToArray()
        {
            // Four elements, not three: the trailing 1 gives the point the shape of a homogeneous
            // coordinate. Callers that want only X, Y and Z must ignore index 3.
            return new double[] { X, Y, Z, 1 };
        }

        /// <summary>
        /// Converts the current Object to a printable string.
        /// </summary>
        /// <returns>String version of the current Object.</returns>
        public override string ToString()
        {
            // Concatenating doubles formats them with the current culture, so the decimal
            // separator in this text depends on the machine's settings.
            return "{X=" + X + ",Y=" + Y + ",Z=" + Z + "}";
        }

        //-----------------------------------------------------------------------------------
        // Static math functions
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Adds two vectors.
        /// </summary>
        /// <param name="v1">First vector.</param>
        /// <param name="v2">Second vector.</param>
        /// <returns>Sum of the vectors.</returns>
        public static Vector Sum(Vector v1, Vector v2)
        {
            return new Vector()
            {
                X = v1.X + v2.X,
                Y = v1.Y + v2.Y,
                Z = v1.Z + v2.Z
            };
        }

        /// <summary>
        /// Subtracts the second vector from the first.
        /// </summary>
        /// <param name="v1">First vector.</param>
        /// <param name="v2">Second vector.</param>
        /// <returns>Difference of the vectors.</returns>
        public static Vector Difference(Vector v1, Vector v2)
        {
            // Subtraction is addition of the negated second vector: (5, 1, 0) - (2, 4, 0) = (3,
            // -3, 0).
            return Sum(v1, v2.Negate());
        }

        /// <summary>
        /// Calculates the cross product of two vectors.
        /// </summary>
        /// <param name="v1">First vector.</param>
        /// <param name="v2">Second vector.</param>
        /// <returns>Cross product of the vectors.</returns>
        public static Vector CrossProduct(Vector v1, Vector v2)
        {
            // Argument order matters: swapping v1 and v2 negates the result. Example: (1, 0, 0) ×
            // (0, 1, 0) = (0, 0, 1). Parallel vectors give the zero vector.
            return new Vector()
            {
                X = v1.Y * v2.Z - v2.Y * v1.Z,
                Y = v1.Z * v2.X - v2.Z * v1.X,
                Z = v1.X * v2.Y - v2.X * v1.Y
            };
        }

        /// <summary>
        /// Calculates the dot product of two vectors.
        /// </summary>
        /// <param name="v1">First vector.</param>
        /// <param name="v2">Second vector.</param>
        /// <returns>Dot product of the vectors.</returns>
        public static double DotProduct(Vector v1, Vector v2)
        {
            // Zero for perpendicular vectors, positive when they point the same general way.
            // Example: (1, 2, 3)·(4, -5, 6) = 4 - 10 + 18 = 12.
            return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        }

        /// <summary>
        /// Multiplies two vectors component by component.
        /// </summary>
        /// <param name="v1">First vector.</param>
        /// <param name="v2">Second vector.</param>
        /// <returns>Vector of the multiplied components.</returns>
        public static Vector ComponentMultiply(Vector v1, Vector v2)
        {
            // This, not the * operator, is the element-wise product. Example: (1, 2, 3) with (4,
            // 5, 6) gives (4, 10, 18).
            return new Vector(v1.X * v2.X, v1.Y * v2.Y, v1.Z * v2.Z);
        }

        //-----------------------------------------------------------------------------------
        // Operators
        //-----------------------------------------------------------------------------------
        public static bool operator ==(Vector v1, Vector v2)
        {
            // Uses the exact component comparison of Equals(Vector), with no tolerance.
            return v1.Equals(v2);
        }

        public static bool operator !=(Vector v1, Vector v2)
        {
            return !v1.Equals(v2);
        }

        public static Vector operator +(Vector v1, Vector v2)
        {
            return Sum(v1, v2);
        }

        public static Vector operator -(Vector v1, Vector v2)
        {
            return Difference(v1, v2);
        }

        public static Vector operator -(Vector v)
        {
            return v.Negate();
        }

        /// <summary>
        /// Vector * Vector is the cross product, not a component-wise product; use
        /// ComponentMultiply for that.
        /// </summary>
        public static Vector operator *(Vector v1, Vector v2)
        {
            return CrossProduct(v1, v2);
        }

        public static Vector operator *(Vector v, double f)
        {
            return new Vector(v.X * f, v.Y * f, v.Z * f);
        }

        /// <summary>
        /// The scalar may stand on either side; both orders give the same result.
        /// </summary>
        public static Vector operator *(double f, Vector v)
        {
            return new Vector(v.X * f, v.Y * f, v.Z * f);
        }

        /// <summary>
        /// Division by zero follows IEEE rules with no exception: non-zero components become
        /// infinities and zero components become NaN.
        /// </summary>
        public static Vector operator /(Vector v, double f)
        {
            return new Vector(v.X / f, v.Y / f, v.Z / f);
        }

        public static Vector operator /(double f, Vector v)
        {
            return new Vector(f / v.X, f / v.Y, f / v.Z);
        }

        /// <summary>
        /// Explicit because Z is discarded; the 2D result keeps only X and Y.
        /// </summary>
        public static explicit operator Dim2.Vector(Vector v)
        {
            return new Dim2.Vector(v.X, v.Y);
        }

        /// <summary>
        /// Implicit with Z = 0, so a 2D vector can be passed wherever a 3D Vector is expected.
        /// Equals(object) also relies on this conversion to compare against 2D vectors.
        /// </summary>
        public static implicit operator Vector(Dim2.Vector v)
        {
            return new Vector(v.X, v.Y, 0);
        }
    }
}
