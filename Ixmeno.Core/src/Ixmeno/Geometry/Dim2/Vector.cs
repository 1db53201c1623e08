/*
 * Represents a mutable 2D point or direction with double X and Y, and can be read back from tree
 * serializer nodes. It serves both as a plain vector (arithmetic, dot and cross products,
 * rotation, projection) and as a point-like shape. Shape queries are dispatched on the other
 * shape's runtime type and mostly handed to that shape's own method, with this point as the
 * argument, so the distance and intersection logic lives in those types. Equality, ordering and
 * the operators all reduce to component comparisons. Direction angles are measured from +Y toward
 * +X, matching FromAngle.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
namespace Ixmeno.Geometry.Dim2
{
	#region Serialization
	[AutoSerializable]
	public struct Vector : IBoundedShape, IEquatable<Vector>, IComparable, IComparable<Vector>
	{
		/// <summary>
		/// Empty is the default value, so it is also (0,0) and equal to Origin; FindClosestPoint
		/// and FindFarthestPoint return it for an empty list.
		/// </summary>
		public static readonly Vector Empty = new Vector();
		public static readonly Vector Origin = new Vector(0.0d, 0.0d);
		
		[Serial]
		public double X;
		[Serial]
		public double Y;
		
		#region Constructors
		public Vector(double x, double y)
		{
			X = x;
			Y = y;
		}
		/// <summary>
		/// Reads only the first two elements, converted to double; a shorter array throws
		/// IndexOutOfRangeException and any further elements are ignored.
		/// </summary>
		public Vector(int[] array)
		{
			this.X = (double)array[0];
			this.Y = (double)array[1];
			
		}
		public Vector(PointF p)
		{
			X = p.X;
			Y = p.Y;
		}
		public Vector(SizeF s)
		{
			X = s.Width;
			Y = s.Height;
		}
		/// <summary>
		/// Accepts either a group with named children "X" and "Y" or a list whose first two items
		/// are X then Y; any other node kind throws DeserializeException naming the node's path.
		/// </summary>
		public Vector(Serializer s, INode node, ProgressTracker progressTracker)
		{
			if (node is Group)
			{
				Group g = node as Group;
				X = s.TreeDeserialize<double>(g["X"]);
				Y = s.TreeDeserialize<double>(g["Y"]);
			}
			else if (node is List)
			{
				List l = node as List;
				X = s.TreeDeserialize<double>(l[0]);
				Y = s.TreeDeserialize<double>(l[1]);
			}
			else
			{
				throw new DeserializeException("Unable to deserialize a Vector from the node at path \"" + node.FullPath + "\".");
			}
		}
		#endregion
		#region Comparison
		public override bool Equals(object obj)
		{
			if (obj is Vector)
			{
				return this.Equals((Vector)obj);
			}
			// A 2D vector can compare equal to a 3D vector: this is converted to the 3D type and
			// the 3D comparison decides.
			if (obj is Ixmeno.Geometry.Dim3.Vector)
			{
				return ((Ixmeno.Geometry.Dim3.Vector)obj).Equals((Ixmeno.Geometry.Dim3.Vector)this);
			}
			return false;
		}
		public bool Equals(Vector v)
		{
			return this.X == v.X && this.Y == v.Y;
		}
		/// <summary>
		/// A non-Vector argument fails the cast with InvalidCastException, and null fails unboxing
		/// with NullReferenceException.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return this.CompareTo((Vector)obj);
		}
		/// <summary>
		/// Orders by X first and uses Y only to break ties, so (1,5) precedes (2,0) and (1,2)
		/// precedes (1,5). Every comparison with NaN is false, so a NaN component falls through to
		/// 0.
		/// </summary>
		public int CompareTo(Vector v)
		{
			if (X > v.X)
			{
				return 1;
			}
			if (X < v.X)
			{
				return -1;
			}
			if (Y > v.Y)
			{
				return 1;
			}
			if (Y < v.Y)
			{
				return -1;
			}
			return 0;
		}
		public override int GetHashCode()
		{
			// Equal vectors have equal components and therefore equal hashes, which keeps this
			// consistent with Equals.
			return X.GetHashCode() ^ Y.GetHashCode();
		}
		#endregion
		#region Shared/Similar Functionality
		//IShape interface
		public bool Contains(IShape s)
		{
			// A point contains only a point equal to itself; every other shape gives false.
			if (s is Vector)
			{
				return this.Equals((Vector)s);
			}
			else
			{
				return false;
			}
		}
		public bool IntersectsWith(IShape s)
		{
			if (s is Vector)
			{
				return this.Equals((Vector)s);
			}
			else
			{
				// Hands the test to the other shape with this point as the argument, so each shape
				// type owns its point-intersection logic.
				return s.IntersectsWith(this);
			}
		}
		public IShape FindIntersection(IShape s)
		{
			if (s is Vector)
			{
				// The argument is compared through Equals(object); on a match the intersection is
				// the point itself, boxed as an IShape.
				if (!this.Equals(s))
				{
					return null;
				}
				else
				{
					return this;
				}
			}
			else
			{
				return s.FindIntersection(this);
			}
		}
		
		public Vector Normalize()
		{
			// Divides each component by the length, so (3,4) becomes (0.6,0.8); the zero vector
			// gives 0/0, which makes both components NaN.
			return this / this.Magnitude;
		}
		public Vector Negate()
		{
			return new Vector(-X, -Y);
		}
		public Vector Perp()
		{
			// Gives a quarter turn from +X toward +Y: (1,0) becomes (0,1), and (0,1) becomes
			// (-1,0).
			return new Vector(-Y, X);
		}
		/// <summary>
		/// Returns a copy of this vector,
		/// rotated a certain angle around the origin.
		/// </summary>
		/// <param name="rot">
		/// The amount to rotate by, in radians.
		/// </param>
		/// <returns>
		/// A copy of this vector, rotated about the origin.
		/// </returns>
		public Vector Rotate(Angle rot)
		{
			return this.RotateAround(Origin, rot);
		}
		public Vector RotateAround(Vector point, Angle rot)
		{
			return this.RotateAround(point.X, point.Y, rot);
		}
		public Vector RotateAround(double x, double y, Angle rot)
		{
			// Shifts into coordinates centred on the pivot, applies the standard rotation matrix,
			// then shifts back. Rotating (1,0) by pi/2 about the origin gives (0,1), a turn from
			// +X toward +Y, which lowers the angle DirectionTo reports from pi/2 to 0.
			double newX = X - x;
			double newY = Y - y;
			
			double cosAngle = Math.Cos((double)rot);
			double sinAngle = Math.Sin((double)rot);
			
			return new Vector(
				(newX * cosAngle - newY * sinAngle) + x,
				(newX * sinAngle + newY * cosAngle) + y);
		}
		
		//General distance functions
		public double DistanceTo(IShape s)
		{
			// Dispatches on the runtime type of s to the typed overloads below; null or any
			// unlisted shape type reaches the NotSupportedException.
			if (s is Vector)
			{
				return this.DistanceTo((Vector)s);
			}
			if (s is Segment)
			{
				return this.DistanceTo((Segment)s);
			}
			if (s is Ray)
			{
				return this.DistanceTo((Ray)s);
			}
			if (s is Line)
			{
				return this.DistanceTo((Line)s);
			}
			if (s is Circle)
			{
				return this.DistanceTo((Circle)s);
			}
			if (s is Rect)
			{
				return this.DistanceTo((Rect)s);
			}
			if (s is Polygon)
			{
				return this.DistanceTo((Polygon)s);
			}
			throw new NotSupportedException("DistanceTo type not supported.");
		}
		public double DistanceSquaredTo(IShape s)
		{
			// Uses the same dispatch as DistanceTo, so a new shape type needs a branch in both
			// methods.
			if (s is Vector)
			{
				return this.DistanceSquaredTo((Vector)s);
			}
			if (s is Segment)
			{
				return this.DistanceSquaredTo((Segment)s);
			}
			if (s is Ray)
			{
				return this.DistanceSquaredTo((Ray)s);
			}
			if (s is Line)
			{
				return this.DistanceSquaredTo((Line)s);
			}
			if (s is Circle)
			{
				return this.DistanceSquaredTo((Circle)s);
			}
			if (s is Rect)
			{
				return this.DistanceSquaredTo((Rect)s);
			}
			if (s is Polygon)
			{
				return this.DistanceSquaredTo((Polygon)s);
			}
			throw new NotSupportedException("DistanceToSquared type not supported.");
		}
		
		//Specific distance functions
		/// <summary>
		/// Calculates the distance from this point to another.
		/// </summary>
		/// <param name="point">
		/// The other point.
		/// </param>
		/// <returns>
		/// The distance between the two points.
		/// </returns>
		public double DistanceTo(Vector point)
		{
			return (this - point).Magnitude;
		}
		/// <summary>
		/// Finds the squared distance from this point to another.
		/// This is faster and should be used for comparison.
		/// </summary>
		/// <param name="point">
		/// The other point.
		/// </param>
		/// <returns>
		/// The distance between the two points, squared.
		/// </returns>
		public double DistanceSquaredTo(Vector point)
		{
			return (this - point).MagnitudeSquared;
		}
		/// <summary>
		/// Each typed overload defers to the other shape's method with this point, so the
		/// computation lives in that shape's type.
		/// </summary>
		public double DistanceTo(Segment seg)
		{
			return seg.DistanceTo(this);
		}
		public double DistanceSquaredTo(Segment seg)
		{
			return seg.DistanceSquaredTo(this);
		}
		public double DistanceTo(Ray ray)
		{
			return ray.DistanceTo(this);
		}
		public double DistanceSquaredTo(Ray ray)
		{
			return ray.DistanceSquaredTo(this);
		}
		public double DistanceTo(Line line)
		{
			return line.DistanceTo(this);
		}
		public double DistanceSquaredTo(Line line)
		{
			return line.DistanceSquaredTo(this);
		}
		public double DistanceTo(Circle circle)
		{
			return circle.DistanceTo(this);
		}
		public double DistanceSquaredTo(Circle circle)
		{
			return circle.DistanceSquaredTo(this);
		}
		public double DistanceTo(Rect rect)
		{
			return rect.DistanceTo(this);
		}
		public double DistanceSquaredTo(Rect rect)
		{
			return rect.DistanceSquaredTo(this);
		}
		public double DistanceTo(Polygon poly)
		{
			return poly.DistanceTo(this);
		}
		public double DistanceSquaredTo(Polygon poly)
		{
			return poly.DistanceSquaredTo(this);
		}
		
		/// <summary>
		/// Returns radians with 0 pointing along +Y and pi/2 along +X. Results lie in (-pi/2,
		/// 3pi/2]: from the origin, (1,1) gives pi/4, (1,-1) gives 3pi/4, (-1,-1) gives 5pi/4 and
		/// (-1,1) gives -pi/4.
		/// </summary>
		public Angle DirectionTo(Vector point)
		{
			// The axis-aligned cases are handled first, which keeps the divisions below from
			// having a zero denominator; an identical point falls into this branch and yields 0.
			if (X == point.X)
			{
				if (Y <= point.Y)
				{
					return (Angle)0.0d;
				}
				else
				{
					return (Angle)(Math.PI);
				}
			}

			if (Y == point.Y)
			{
				if (X < point.X)
				{
					return (Angle)(Math.PI / 2.0d);
				}
				else
				{
					return (Angle)((3.0d * Math.PI) / 2.0d);
				}
			}

			// Each quadrant takes atan of a positive horizontal-over-vertical ratio, then reflects
			// it or offsets it by pi into that quadrant's range.
			if (point.X > X
			    && point.Y > Y)
			{
				return (Angle)Math.Atan(((point.X - X) / (point.Y - Y)));
			}
			else if (point.X > X
			         && point.Y < Y)
			{
				return (Angle)(-Math.Atan(((point.X - X) / (Y - point.Y))) + Math.PI);
			}
			else if (point.X < X
			         && point.Y < Y)
			{
				return (Angle)(Math.Atan(((X - point.X) / (Y - point.Y))) + Math.PI);
			}
			else
			{
				return (Angle)(-Math.Atan(((X - point.X) / (point.Y - Y))));
			}
		}
		/// <summary>
		/// Finds the closest point
		/// in the given list of points
		/// to this point.
		/// </summary>
		/// <param name="points">
		/// The list of points to search.
		/// </param>
		/// <returns>
		/// The closest point in points.
		/// </returns>
		public Vector FindClosestPoint(params Vector[] points)
		{
			//Save on sqrt calculations
			//by using squared distances
			double minDist = Double.MaxValue;
			Vector minPoint = Empty;
			foreach (Vector p in points)
			{
				double tempDist = this.DistanceSquaredTo(p);
				// The strict comparison means the first of several equally close points wins.
				if (tempDist < minDist)
				{
					minDist = tempDist;
					minPoint = p;
				}
			}
			return minPoint;
		}
		public Vector FindFarthestPoint(params Vector[] points)
		{
			//Save on sqrt calculations
			//by using squared distances
			double maxDist = Double.MinValue;
			// Double.MinValue is the most negative double, so the first point always replaces the
			// start value; ties keep the earliest point.
			Vector maxPoint = Empty;
			foreach (Vector p in points)
			{
				double tempDist = this.DistanceSquaredTo(p);
				if (tempDist > maxDist)
				{
					maxDist = tempDist;
					maxPoint = p;
				}
			}
			return maxPoint;
		}
		
		//Misc
		/// <summary>
		/// Moves this point toward another
		/// by specifying a fixed distance.
		/// </summary>
		/// <param name="v">
		/// The other point.
		/// </param>
		/// <param name="distance">
		/// The distance to travel.
		/// </param>
		/// <returns></returns>
		public Vector TranslateToward(Vector v, double distance)
		{
			// Returning early avoids normalizing v - this, which gives NaN components when v
			// equals this point. Otherwise the point moves exactly that distance along the unit
			// direction; a negative distance moves away from v, and a distance past v overshoots
			// it.
			if (distance == 0)
			{
				return this;
			}
			else
			{
				return this + (v - this).Normalize() * distance;
			}
		}
		/// <summary>
		/// Projects this vector onto another.
		/// </summary>
		/// <param name="v">
		/// The vector to project this one onto.
		/// </param>
		/// <returns>
		/// The projection of this Point onto Point v.
		/// </returns>
		public Vector ProjectOnto(Vector v)
		{
			// Scales v by (v·this)/|v|². Projecting (2,3) onto (1,0) gives 2/1 = 2, so the result
			// is (2,0). A zero v divides by zero.
			double top = DotProduct(v, this);
			double bottom = v.MagnitudeSquared;
			return (top / bottom) * v;

		}
		#endregion
		#region Conversion
		public double[] ToArray()
		{
			// The array has four slots: X, Y, 0 at index 2 and 1 at index 3.
			double[] arr = new double[4];
			arr[0] = this.X;
			arr[1] = this.Y;
			arr[3] = 1;
			return arr;
		}
		public Polygon ToPolygon()
		{
			return new Polygon(this);
		}
		#endregion
		#region ToString
		public override string ToString()
		{
			return "{X=" + X + ",Y=" + Y + "}";
		}
		#endregion
		#region Indexer
		/// <summary>
		/// Index 0 is X and index 1 is Y; any other index throws in both get and set.
		/// </summary>
		public double this[int index]
		{
			get
			{
				switch(index)
				{
					case 0: return X;
					case 1: return Y;
					default: throw new ArgumentOutOfRangeException("Vector index out of range: " + index);
				}
			}
			set
			{
				switch(index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					default: throw new ArgumentOutOfRangeException("Vector index out of range: " + index);
				}
			}
		}
		#endregion
		#region Properties
		public double Magnitude
		{
			get
			{
				return Math.Sqrt(X * X + Y * Y);
			}
		}
		public double MagnitudeSquared
		{
			get
			{
				// Skips the square root; comparing squared distances gives the same order for less
				// work.
				return X * X + Y * Y;
			}
		}
		Rect IBoundedShape.BoundingRect
		{
			get
			{
				// The bounding rectangle of a point has zero width and height at the point itself.
				return new Rect(X, Y, 0.0d, 0.0d);
			}
		}
		public Angle DirectionFromOrigin
		{
			get
			{
				return Origin.DirectionTo(this);
			}
		}
		public Angle DirectionToOrigin
		{
			get
			{
				return this.DirectionTo(Origin);
			}
		}
		#endregion
		#region Static methods
		public static Vector FromAngle(Angle a)
		{
			// Inverts DirectionTo's convention with sin for X and cos for Y, so angle 0 yields
			// (0,1) and pi/2 yields (1,0), both of unit length.
			return new Vector() { X = Math.Sin((double)a), Y = Math.Cos((double)a) };
		}
		public static Vector Sum(Vector v1, Vector v2)
		{
			return new Vector() { X = v1.X + v2.X, Y = v1.Y + v2.Y };
		}
		public static Vector Difference(Vector v1, Vector v2)
		{
			// Computed as v1 + (-v2).
			return Vector.Sum(v1, v2.Negate());
		}
		public static double DotProduct(Vector v1, Vector v2)
		{
			return v1.X * v2.X + v1.Y * v2.Y;
		}
		public static double CrossProduct(Vector v1, Vector v2)
		{
			// Gives the z component of the 3D cross product, positive when v2 lies
			// counterclockwise of v1 in the x-y plane: (1,0)×(0,1) = 1.
			return v1.X * v2.Y - v2.X * v1.Y;
		}
		public static Vector ComponentMultiply(Vector v1, Vector v2)
		{
			return new Vector(v1.X * v2.X, v1.Y * v2.Y);
		}
		/// <summary>
		/// Finds the exact center
		/// of a given list of points
		/// by calculating the bounding rectangle.
		/// </summary>
		/// <param name="points">
		/// The points.
		/// </param>
		/// <returns>
		/// The exact center of the points.
		/// </returns>
		public static Vector CenterOf(params Vector[] points)
		{
			// Takes the centre of the rectangle Rect.BoundPoints builds around the points instead
			// of averaging them, so only the extreme coordinates matter.
			return Rect.BoundPoints(points).Center;
		}
		#endregion
		#region Operators
		//Comparison
		public static bool operator ==(Vector v1, Vector v2)
		{
			// Equality is exact component equality, so tiny rounding differences make two vectors
			// unequal.
			return v1.Equals(v2);
		}
		public static bool operator !=(Vector v1, Vector v2)
		{
			return !v1.Equals(v2);
		}
		//Vector operators
		public static Vector operator +(Vector v1, Vector v2)
		{
			return Vector.Sum(v1, v2);
		}
		public static Vector operator -(Vector v1, Vector v2)
		{
			return Vector.Difference(v1, v2);
		}
		public static Vector operator -(Vector v)
		{
			return v.Negate();
		}
		//Double operators
		public static Vector operator *(Vector v, double f)
		{
			return new Vector(v.X * f, v.Y * f);
		}
		public static Vector operator *(double f, Vector v)
		{
			return new Vector(f * v.X, f * v.Y);
		}
		public static Vector operator /(Vector v, double f)
		{
			return new Vector(v.X / f, v.Y / f);
		}
		public static Vector operator /(double f, Vector v)
		{
			// Divides the scalar by each component, so 2 / (4,0.5) = (0.5,4); a zero component
			// gives an infinity, or NaN when the scalar is also 0.
			return new Vector(f / v.X, f / v.Y);
		}
		//Special conversions
		public static implicit operator Vector(PointF p)
		{
			return new Vector(p);
		}
		/// <summary>
		/// Point and Size reach the PointF and SizeF constructors through System.Drawing's implicit
		/// conversions.
		/// </summary>
		public static implicit operator Vector(Point p)
		{
			return new Vector(p);
		}
		public static implicit operator Vector(SizeF s)
		{
			return new Vector(s);
		}
		public static implicit operator Vector(Size s)
		{
			return new Vector(s);
		}
		public static implicit operator PointF(Vector v)
		{
			// Narrowing to float can lose precision, even though this conversion is implicit.
			return new PointF((float)v.X, (float)v.Y);
		}
		public static explicit operator Point(Vector v)
		{
			// Casting to int truncates toward zero, so (2.7,-2.7) becomes (2,-2).
			return new Point((int)v.X, (int)v.Y);
		}
		public static implicit operator SizeF(Vector v)
		{
			return new SizeF((float)v.X, (float)v.Y);
		}
		public static explicit operator Size(Vector v)
		{
			return new Size((int)v.X, (int)v.Y);
		}
		#endregion
		
	}
	#endregion
}
