using System;
using System.Linq;
using Ixmeno.Serialization;
using Ixmeno.Xml;

namespace Ixmeno.Geometry.Dim2
{
	/// <summary>
	/// Represents a circle, given by an floating-point origin and radius.
	/// </summary>
	[AutoSerializable]
	public struct Circle : IBoundedShape, IComparable, IComparable<Circle>, IEquatable<Circle>
	{
        /// <summary>
        /// The empty Circle
        /// </summary>
        public static readonly Circle Empty = new Circle();

		/// <summary>
		/// Gets or sets the location of the center of the Circle.
		/// </summary>
		[Serial]
		public Vector Center;

		/// <summary>
		/// Gets or sets the radius of the Circle.
		/// </summary>
		[Serial]
		public double Radius;

		/// <summary>
		/// Initializes a new instance of the Circle structure with the specified location and radius.
		/// </summary>
		/// <param name="location">The location of the newly-created Circle.</param>
		/// <param name="radius">The radius of the newly-created Circle.</param>
		public Circle(Vector location, double radius)
		{
			this.Center = location;
			this.Radius = radius;
		}

		/// <summary>
		/// Initializes a new instance of the Circle structure with the specified location and radius.
		/// </summary>
		/// <param name="x">The x-component of the location of the newly-created Circle.</param>
		/// <param name="y">The y-component of the location of the newly-created Circle.</param>
		/// <param name="radius">The radius of the newly-created Circle.</param>
		public Circle(double x, double y, double radius)
		{
			this.Center = new Vector(x, y);
			this.Radius = radius;
		}

        /// <summary>
        /// Gets a value indicating whether the Circle Is empty (Circle.Empty).
        /// </summary>
        public bool IsEmpty
        {
            // Empty is the default Circle: default Center and Radius 0. Any circle equal to it in
            // both fields counts as empty, so a zero-radius circle elsewhere does not.
            get { return Equals(Empty); }
        }

        /// <summary>
        /// Gets the area of the Circle.
        /// </summary>			
        public double Area
        {
            get
            {
                return Math.PI * Radius * Radius;
            }
        }

        /// <summary>
        /// Gets the perimeter of the Circle.
        /// </summary>
        public double Perimeter
        {
            get
            {
                return Math.PI * 2d * Radius;
            }
        }

        /// <summary>
        /// Gets whether or not the Circle degenerates into a point (Radius == 0).
        /// </summary>
        public bool IsPoint
        {
            get
            {
                // Exact comparison, so a radius of 1e-12 is not a point.
                return Radius == 0;
            }
        }

		/// <summary>
		/// Tests whether object equals this Circle.
		/// </summary>
		/// <param name="obj">The object to compare with this Circle.</param>
		/// <returns>True if obj is equal to this Circle, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			return (obj is Circle) && Equals((Circle)obj);
		}

		/// <summary>
		/// Tests whether object equals this Circle.
		/// </summary>
		/// <param name="c">The Circle (c) to compare with this Circle.</param>
		/// <returns>True if c is equal to this Circle, false otherwise.</returns>
		public bool Equals(Circle c)
		{
			// Exact floating-point comparison of both fields, with no tolerance. A NaN radius
			// never equals itself.
			return this.Center == c.Center && this.Radius == c.Radius;
		}

		int IComparable.CompareTo(object obj)
		{
			// A non-Circle argument throws InvalidCastException, and null throws
			// NullReferenceException on unboxing.
			return CompareTo((Circle)obj);
		}

		public int CompareTo(Circle c)
		{
			int t;
			// Orders by center first. Radius only breaks ties between equal centers.
			if ((t = this.Center.CompareTo(c.Center)) != 0)
				return t;
			else if (this.Radius > c.Radius) return 1;
			else if (this.Radius < c.Radius) return -1;
			else return 0;
		}

		/// <summary>
		/// Compute the hash code for this Circle.
		/// </summary>
		/// <returns>This Circle's hash code.</returns>
		public override int GetHashCode()
		{
            // Combines the same two fields that Equals compares, so equal circles hash equally.
            return Center.GetHashCode() ^ Radius.GetHashCode();
		}

        #region Methods - Contains

        /// <summary>
        /// Determines whether the Circle contains the specified shape
        /// </summary>
        /// <param name="s">The shape to test</param>
        /// <returns>True if the Circle contains the specified shape, false otherwise</returns>
        public bool Contains(IShape s)
        {
            // Shapes not listed here, such as Ray and Line, return false rather than throwing.
            if (s is Vector) return Contains((Vector)s);
            else if (s is Segment) return Contains((Segment)s);
            else if (s is Circle) return Contains((Circle)s);
            else if (s is Rect) return Contains((Rect)s);
            else if (s is Polygon) return Contains(s as Polygon);
            else return false;
        }

        /// <summary>
        /// Determines whether the Circle contains the specified point
        /// </summary>
        /// <param name="vec">The point to test</param>
        /// <returns>True if the Circle contains the specified point, false otherwise</returns>
        public bool Contains(Vector vec)
        {
            // Squared distances avoid a square root. The boundary counts as inside: center (0,0),
            // radius 5 contains (3,4) because 25 <= 25.
            return Center.DistanceSquaredTo(vec) <= Radius * Radius;
        }        

        /// <summary>
        /// Determines whether the Circle contains the specified segment
        /// </summary>
        /// <param name="segment">The segment to test</param>
        /// <returns>True if the Circle contains the specified segment, false otherwise</returns>
        public bool Contains(Segment segment)
        {
            // A circle is convex, so it contains a segment whenever it contains both endpoints.
            return Contains(segment.Point1) && Contains(segment.Point2);
        }

        /// <summary>
        /// Determines whether the Circle contains the specified circle
        /// </summary>
        /// <param name="circle">The circle to test</param>
        /// <returns>True if the Circle contains the specified circle, false otherwise</returns>
        public bool Contains(Circle circle)
        {
            // The radius check must come first, because squaring (Radius - circle.Radius) loses
            // its sign. For example, R 5 and r 2 with centers 3 apart gives 9 <= 9, so it is
            // contained (touching inside).
            return circle.Radius <= Radius && Center.DistanceSquaredTo(circle.Center) <= (Radius - circle.Radius) * (Radius - circle.Radius);
        }

        /// <summary>
        /// Determines whether the Circle contains the specified Rect
        /// </summary>
        /// <param name="rect">The Rect to test</param>
        /// <returns>True if the Circle contains the specified Rect, false otherwise</returns>
        public bool Contains(Rect rect)
        {
            // Convexity again: all four corners inside means the whole Rect is inside.
            return Contains(rect.Point1) && Contains(rect.Point2) && Contains(rect.Point3) && Contains(rect.Point4);
        }

        /// <summary>
        /// Determines whether the Circle contains the specified polygon
        /// </summary>
        /// <param name="poly">The polygon to test</param>
        /// <returns>True if the Circle contains the specified polygon, false otherwise</returns>
        public bool Contains(Polygon poly)
        {
            // Every vertex inside implies the polygon is inside. A polygon with no points yields
            // true.
            foreach (var v in poly.Points)
            {
                if (!Contains(v)) return false;
            }

            return true;
        }

        #endregion

        #region Methods - IntersectsWith

        /// <summary>
        /// Determines whether the Circle intersects with the specified shape
        /// </summary>
        /// <param name="s">The shape to test</param>
        /// <returns>True if the Circle intersects with the specified shape, false otherwise</returns>
        public bool IntersectsWith(IShape s)
        {
            // A point intersects exactly when it is contained.
            if (s is Vector) return Contains((Vector)s);
            else if (s is Segment) return IntersectsWith((Segment)s);
            else if (s is Ray) return IntersectsWith((Ray)s);
            else if (s is Line) return IntersectsWith((Line)s);
            else if (s is Circle) return IntersectsWith((Circle)s);
            else if (s is Rect) return IntersectsWith((Rect)s);
            else if (s is Polygon) return IntersectsWith(s as Polygon);
            else return false;
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified segment
        /// </summary>
        /// <param name="segment">The segment to test</param>
        /// <returns>True if the Circle intersects with the specified segment, false otherwise</returns>
        public bool IntersectsWith(Segment segment)
        {
            // DistanceTo clamps at 0, so <= 0 holds exactly when the segment comes within Radius
            // of the center.
            return DistanceTo(segment) <= 0 && IntersectsWith(segment.Line);
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified ray
        /// </summary>
        /// <param name="ray">The ray to test</param>
        /// <returns>True if the Circle intersects with the specified ray, false otherwise</returns>
        public bool IntersectsWith(Ray ray)
        {
            return DistanceTo(ray) <= 0 && IntersectsWith(ray.Line);
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified line
        /// </summary>
        /// <param name="line">The line to test</param>
        /// <returns>True if the Circle intersects with the specified line, false otherwise</returns>
        public bool IntersectsWith(Line line)
        {
            Vector v1 = line.Point1;
            Vector v2 = line.Point2;
            Vector c = Center;
            double r = Radius;

            // Substituting P = v1 + u(v2 - v1) into |P - c|² = r² gives A·u² + B·u + C = 0. A real
            // root exists when the discriminant D >= 0. Line through (0,0),(1,0) with center
            // (0,3), r 2: A 1, B 0, C 5, D -20, so there is no hit.
            double A = (v2.X - v1.X) * (v2.X - v1.X) + (v2.Y - v1.Y) * (v2.Y - v1.Y);
            double B = 2 * ((v2.X - v1.X) * (v1.X - c.X) + (v2.Y - v1.Y) * (v1.Y - c.Y));
            // C equals |v1 - c|² - r², expanded term by term.
            double C = c.X * c.X + c.Y * c.Y + v1.X * v1.X + v1.Y * v1.Y - 2 * (c.X * v1.X + c.Y * v1.Y) - r * r;

            double D = B * B - 4 * A * C;

            return D >= 0;
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified circle
        /// </summary>
        /// <param name="circle">The circle to test</param>
        /// <returns>True if the Circle intersects with the specified circle, false otherwise</returns>
        public bool IntersectsWith(Circle circle)
        {
            // Touching circles (distance equal to the sum of radii) count as intersecting.
            return Center.DistanceSquaredTo(circle.Center) <= (Radius + circle.Radius) * (Radius + circle.Radius);
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified Rect
        /// </summary>
        /// <param name="rect">The Rect to test</param>
        /// <returns>True if the Circle intersects with the specified Rect, false otherwise</returns>
        public bool IntersectsWith(Rect rect)
        {
            return rect.IntersectsWith(this);
        }

        /// <summary>
        /// Determines whether the Circle intersects with the specified polygon
        /// </summary>
        /// <param name="poly">The polygon to test</param>
        /// <returns>True if the Circle intersects with the specified polygon, false otherwise</returns>
        public bool IntersectsWith(Polygon poly)
        {
            return poly.IntersectsWith(this);
        }

        #endregion

        #region Methods - FindIntersection

        /// <summary>
        /// Finds the intersection between the Circle and the specified shape
        /// </summary>
        /// <param name="s">The shape to test</param>
        /// <returns>The shape of the intersection</returns>
        public IShape FindIntersection(IShape s)
        {
            // Circle, Rect, Polygon and any other shape throw NotSupportedException.
            if (s is Vector) return Contains((Vector)s) ? s : null;
            else if (s is Segment) return FindIntersection((Segment)s);
            else if (s is Ray) return FindIntersection((Ray)s);
            else if (s is Line) return FindIntersection((Line)s);
            else throw new NotSupportedException("Intersection type not supported.");
        }

        /// <summary>
        /// Finds the intersection between the Circle and the specified segment
        /// </summary>
        /// <param name="segment">The segment to test</param>
        /// <returns>The shape of the intersection</returns>
        public Segment? FindIntersection(Segment segment)
        {
            if (DistanceTo(segment) <= 0)
            {
                Segment? xsec = FindIntersection(segment.Line);
                if (!xsec.HasValue) return null;
                // With an endpoint inside, the result runs from that endpoint to the crossing that
                // lies on the segment. A point on the line is on the segment when it is within the
                // segment's length of both endpoints, compared as squared lengths.
                if (Contains(segment.Point1))
                {
                    double lenSq = segment.LengthSquared;
                    if (segment.Point1.DistanceSquaredTo(xsec.Value.Point1) <= lenSq && segment.Point2.DistanceSquaredTo(xsec.Value.Point1) <= lenSq)
                        return new Segment(segment.Point1, xsec.Value.Point1);
                    else
                        return new Segment(segment.Point1, xsec.Value.Point2);
                }
                else if (Contains(segment.Point2))
                {
                    double lenSq = segment.LengthSquared;
                    if (segment.Point1.DistanceSquaredTo(xsec.Value.Point1) <= lenSq && segment.Point2.DistanceSquaredTo(xsec.Value.Point1) <= lenSq)
                        return new Segment(segment.Point2, xsec.Value.Point1);
                    else
                        return new Segment(segment.Point2, xsec.Value.Point2);
                }
                else return xsec;
            }
            else return null;
        }

        /// <summary>
        /// Finds the intersection between the Circle and the specified ray
        /// </summary>
        /// <param name="ray">The ray to test</param>
        /// <returns>The shape of the intersection</returns>
        public Segment? FindIntersection(Ray ray)
        {
            if (DistanceTo(ray) <= 0)
            {
                Segment? xsec = FindIntersection(ray.Line);
                if (!xsec.HasValue) return null;
                if (Contains(ray.Point1))
                {
                    double lenSq = ray.Point1.DistanceSquaredTo(ray.Point2);
                    double toPoint2 = xsec.Value.Point1.DistanceSquaredTo(ray.Point2);
                    if (toPoint2 <= lenSq || toPoint2 <= xsec.Value.Point1.DistanceSquaredTo(ray.Point1))
                        return new Segment(ray.Point1, xsec.Value.Point1);
                    else
                        return new Segment(ray.Point2, xsec.Value.Point2);
                }
                else return xsec;
            }
            else return null;
        }

        /// <summary>
        /// Finds the intersection between the Circle and the specified line
        /// </summary>
        /// <param name="line">The line to test</param>
        /// <returns>The shape of the intersection</returns>
        public Segment? FindIntersection(Line line)
        {
            Vector v1 = line.Point1;
            Vector v2 = line.Point2;
            Vector c = Center;
            double r = Radius;

            double A = (v2.X - v1.X) * (v2.X - v1.X) + (v2.Y - v1.Y) * (v2.Y - v1.Y);
            double B = 2 * ((v2.X - v1.X) * (v1.X - c.X) + (v2.Y - v1.Y) * (v1.Y - c.Y));
            double C = c.X * c.X + c.Y * c.Y + v1.X * v1.X + v1.Y * v1.Y - 2 * (c.X * v1.X + c.Y * v1.Y) - r * r;

            double D = B * B - 4 * A * C;
            if (D < 0)
            {
                return null;
            }
            else if (D == 0) //tangent intersect
            {
                // Only an exact zero takes this path. Near-tangent lines get two nearly equal
                // points from the general case.
                double u = -B / (2 * A);
                var vxsec = v1 + u * (v2 - v1);
                return new Segment(vxsec, vxsec);
            }

            // u is the parameter along the line: 0 at Point1, 1 at Point2. Roots may fall outside
            // [0,1]. Line (0,0),(1,0) with center (0,0), r 2: D 16, u1 2, u2 -2, giving (2,0) and
            // (-2,0).
            double u1 = (-B + Math.Sqrt(D)) / (2 * A);
            double u2 = (-B - Math.Sqrt(D)) / (2 * A);
            var vxsec1 = v1 + u1 * (v2 - v1);
            var vxsec2 = v1 + u2 * (v2 - v1);

            return new Segment(vxsec1, vxsec2);
        }

        #endregion

        #region Methods - DistanceTo

        /// <summary>
        /// Determines the distance from the Circle to the specified shape
        /// </summary>
        /// <param name="s">The shape to test</param>
        /// <returns>The distance from the Circle to the shape</returns>
        public double DistanceTo(IShape s)
        {
            if (s is Vector) return DistanceTo((Vector)s);
            else if (s is Segment) return DistanceTo((Segment)s);
            else if (s is Ray) return DistanceTo((Ray)s);
            else if (s is Line) return DistanceTo((Line)s);
            else if (s is Circle) return DistanceTo((Circle)s);
            else if (s is Rect) return DistanceTo((Rect)s);
            else if (s is Polygon) return DistanceTo(s as Polygon);
            else throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified shape
        /// </summary>
        /// <param name="s">The shape to test</param>
        /// <returns>The squared distance from the Circle to the shape</returns>
        public double DistanceSquaredTo(IShape s)
        {
            if (s is Vector) return DistanceSquaredTo((Vector)s);
            else if (s is Segment) return DistanceSquaredTo((Segment)s);
            else if (s is Ray) return DistanceSquaredTo((Ray)s);
            else if (s is Line) return DistanceSquaredTo((Line)s);
            else if (s is Circle) return DistanceSquaredTo((Circle)s);
            else if (s is Rect) return DistanceSquaredTo((Rect)s);
            else if (s is Polygon) return DistanceSquaredTo(s as Polygon);
            else throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified point
        /// </summary>
        /// <param name="point">The point to test</param>
        /// <returns>The distance from the Circle to the point</returns>
        public double DistanceTo(Vector point)
        {
            // Distance to the edge, clamped so points inside give 0. Center (0,0), r 2: the point
            // (5,0) gives 3, and (1,0) gives 0.
            return Math.Max(Center.DistanceTo(point) - Radius, 0);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified point
        /// </summary>
        /// <param name="point">The point to test</param>
        /// <returns>The squared distance from the Circle to the point</returns>
        public double DistanceSquaredTo(Vector point)
        {
            // Squares the clamped distance rather than the center distance, so points inside still
            // give 0.
            double t = DistanceTo(point);
            return t * t;
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified segment
        /// </summary>
        /// <param name="seg">The segment to test</param>
        /// <returns>The distance from the Circle to the segment</returns>
        public double DistanceTo(Segment seg)
        {
            return Math.Max(Center.DistanceTo(seg) - Radius, 0);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified segment
        /// </summary>
        /// <param name="seg">The segment to test</param>
        /// <returns>The squared distance from the Circle to the segment</returns>
        public double DistanceSquaredTo(Segment seg)
        {
            double t = DistanceTo(seg);
            return t * t;
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified ray
        /// </summary>
        /// <param name="ray">The ray to test</param>
        /// <returns>The distance from the Circle to the ray</returns>
        public double DistanceTo(Ray ray)
        {
            return Math.Max(Center.DistanceTo(ray) - Radius, 0);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified ray
        /// </summary>
        /// <param name="ray">The ray to test</param>
        /// <returns>The squared distance from the Circle to the ray</returns>
        public double DistanceSquaredTo(Ray ray)
        {
            double t = DistanceTo(ray);
            return t * t;
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified line
        /// </summary>
        /// <param name="line">The line to test</param>
        /// <returns>The distance from the Circle to the line</returns>
        public double DistanceTo(Line line)
        {
            return Math.Max(Center.DistanceTo(line) - Radius, 0);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified line
        /// </summary>
        /// <param name="line">The line to test</param>
        /// <returns>The squared distance from the Circle to the line</returns>
        public double DistanceSquaredTo(Line line)
        {
            double t = DistanceTo(line);
            return t * t;
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified circle
        /// </summary>
        /// <param name="circle">The circle to test</param>
        /// <returns>The distance from the Circle to the circle</returns>
        public double DistanceTo(Circle circle)
        {
            // The gap between the edges, 0 when the circles overlap. Centers 10 apart with radii 3
            // and 4 give 3.
            return Math.Max(Center.DistanceTo(circle.Center) - Radius - circle.Radius, 0);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified circle
        /// </summary>
        /// <param name="circle">The circle to test</param>
        /// <returns>The squared distance from the Circle to the circle</returns>
        public double DistanceSquaredTo(Circle circle)
        {
            double t = DistanceTo(circle);
            return t * t;
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified Rect
        /// </summary>
        /// <param name="rect">The Rect to test</param>
        /// <returns>The distance from the Circle to the Rect</returns>
        public double DistanceTo(Rect rect)
        {
            return rect.DistanceTo(this);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified Rect
        /// </summary>
        /// <param name="rect">The Rect to test</param>
        /// <returns>The squared distance from the Circle to the Rect</returns>
        public double DistanceSquaredTo(Rect rect)
        {
            return rect.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Determines the distance from the Circle to the specified polygon
        /// </summary>
        /// <param name="poly">The polygon to test</param>
        /// <returns>The distance from the Circle to the polygon</returns>
        public double DistanceTo(Polygon poly)
        {
            return poly.DistanceTo(this);
        }

        /// <summary>
        /// Determines the squared distance from the Circle to the specified polygon
        /// </summary>
        /// <param name="poly">The polygon to test</param>
        /// <returns>The squared distance from the Circle to the polygon</returns>
        public double DistanceSquaredTo(Polygon poly)
        {
            return poly.DistanceSquaredTo(this);
        }

        #endregion

        #region Methods - Misc

        /// <summary>
        /// Computes the point at a specified direction from the perspective of the center of the circle
        /// </summary>
        /// <param name="d">The angle of direction</param>
        /// <returns>The point found</returns>
        public Vector FindPointAtDirection(Angle d)
        {
            return this.Center + Vector.FromAngle(d) * this.Radius;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bounding rectangle around the Circle
        /// </summary>
		public Rect BoundingRect
        {
            get
            {
				// Axis-aligned square centered on Center with side 2·Radius. Radius 3 gives a 6×6
				// Rect.
				return new Rect { Center = this.Center, Width = Radius * 2, Height = Radius * 2 };
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates the smallest possible bounding Circle for a set of points
        /// </summary>
        /// <param name="points">The points to bound</param>
        /// <returns>The bounding circle</returns>
        public static Circle BoundPoints(params Vector[] points)
        {
            // The radius reaches the point farthest from this center, so every point ends up
            // inside or on the circle.
            Vector center = Vector.CenterOf(points);
            double maxD = 0;
            foreach (Vector p in points)
            {
                var distSq = center.DistanceSquaredTo(p);
                if (distSq > maxD)
                    maxD = distSq;
            }

            // Comparisons used squared distances; the square root is taken once here.
            var rad = Math.Sqrt(maxD);
            return new Circle(center, rad);
        }

        #endregion

        #region Operators

        /// <summary>
		/// Determines whether the given circles are equivalent.
        /// </summary>
        public static bool operator ==(Circle c1, Circle c2)
        {
            // Uses the same exact field comparison as Equals.
            return c1.Equals(c2);
        }

        /// <summary>
		/// Determines whether the given circles are not equivalent.
        /// </summary>
        public static bool operator !=(Circle c1, Circle c2)
        {
            return !c1.Equals(c2);
        }

        #endregion
    }
}
