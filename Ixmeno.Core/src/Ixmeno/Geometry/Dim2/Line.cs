using System;
using System.Diagnostics.Contracts;
using System.Linq;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry.Dim2
{
    /// <summary>
    /// Represents a 2-dimensional, infinite line.
    /// </summary>
    public struct Line : IShape, IEquatable<Line>, IComparable, IComparable<Line>
    {
        /// <summary>
        /// Represents an empty line at 0, 0.
        /// </summary>
        public static readonly Line Empty = new Line(new Vector(0, 0), new Vector(0, 0));
        /// <summary>
        /// Represents an empty, horizontal line.
        /// </summary>
        public static readonly Line EmptyHorizontal = new Line(new Vector(0, 0), new Vector(1, 0));
        /// <summary>
        /// Represents an empty, vertical line.
        /// </summary>
        public static readonly Line EmptyVertical = new Line(new Vector(0, 0), new Vector(0, 1));

        /// <summary>
        /// This line's first point.
        /// </summary>
        [Serial]
        public Vector Point1;

        /// <summary>
        /// This line's second point.
        /// </summary>
        [Serial]
        public Vector Point2;

        /// <summary>
        /// Creates a line with the specified points.
        /// </summary>
        [Pure]
        public Line(Vector point1, Vector point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        /// <summary>
        /// Gets the m value of the line in the equation y=mx+b.
        /// </summary>
        public double ExplM
        {
            [Pure]
            get
            {
                // ImplB is zero for a vertical line, so the division yields an infinity, or NaN
                // when the two points coincide, instead of throwing.
                return ImplA / -ImplB;
            }
        }

        /// <summary>
        /// Gets the b value of the line in the equation y=mx+b.
        /// </summary>
        public double ExplB
        {
            [Pure]
            get
            {
                // Shares ExplM's divisor, so a vertical line gives an infinity here, or NaN when
                // ImplC is also zero.
                return ImplC / -ImplB;
            }
        }

        /// <summary>
        /// Gets the a value of the line in the equation Ax + By + C = 0.
        /// </summary>
        public double ImplA
        {
            [Pure]
            get
            {
                return Point1.Y - Point2.Y;
            }
        }

        /// <summary>
        /// Gets the b value of the line in the equation Ax + By + C = 0.
        /// </summary>
        public double ImplB
        {
            [Pure]
            get
            {
                return Point2.X - Point1.X;
            }
        }

        /// <summary>
        /// Gets the c value of the line in the equation Ax + By + C = 0.
        /// </summary>
        public double ImplC
        {
            [Pure]
            get
            {
                return Point1.X * Point2.Y - Point2.X * Point1.Y;
            }
        }

        #region Equality and Comparison

        /// <summary>
        /// Determines equality of the specified object and this line.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Pure]
        public override bool Equals(Object obj)
        {
            // The type test keeps the unboxing cast from throwing; null and other types give
            // false.
            return obj is Line && Equals((Line)obj);
        }

        /// <summary>
        /// Determines equality of the specified line to this line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public bool Equals(Line line)
        {
            if (ReferenceEquals(this, line))
            {
                return true;
            }

            if (IsVertical || line.IsVertical)
            {
                // Vertical lines have no finite slope or intercept, so they are compared by x.
                return IsVertical && line.IsVertical && Point1.X == line.Point1.X;
            }

            // Equality compares the derived slope and intercept, not the stored points, so two
            // lines built from different point pairs on the same line compare equal.
            return ExplB == line.ExplB && ExplM == line.ExplM;
        }

        /// <summary>
        /// Compares this line's location to the object's.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Pure]
        int IComparable.CompareTo(object obj)
        {
            // The unboxing cast throws for a null argument or for an object that is not a Line.
            return CompareTo((Line)obj);
        }

        /// <summary>
        /// Compares this line's location to the other's.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public int CompareTo(Line line)
        {
            // Orders by intercept first and uses slope only to break ties.
            if (ExplB > line.ExplB)
            {
                return 1;
            }

            if (ExplB < line.ExplB)
            {
                return -1;
            }

            if (ExplM > line.ExplM)
            {
                return 1;
            }

            if (ExplM < line.ExplM)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Gets the hash code of this line.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public override int GetHashCode()
        {
            // Hashes the same two values Equals compares. If Equals changes, this must change with
            // it so that equal lines keep hashing alike.
            if (IsVertical)
            {
                return Point1.X.GetHashCode();
            }

            return ExplB.GetHashCode() ^ ExplM.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Solves this line equation for y.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [Pure]
        public double SolveY(double x)
        {
            double a = ImplA;
            double b = ImplB;
            double c = ImplC;

            // Divides by ImplB, so a vertical line yields an infinity or NaN rather than an
            // exception.
            return a / -b * x + c / -b;
        }

        /// <summary>
        /// Solves this line equation for x.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        [Pure]
        public double SolveX(double y)
        {
            double a = ImplA;
            double b = ImplB;
            double c = ImplC;

            // Divides by ImplA, so a horizontal line yields an infinity or NaN rather than an
            // exception.
            return b / -a * y + c / -a;
        }

        #region Contains

        /// <summary>
        /// Determines whether this line contains the specified shape.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Pure]
        public bool Contains(IShape s)
        {
            if (s is Vector)
            {
                return Contains((Vector)s);
            }

            if (s is Segment)
            {
                return Contains((Segment)s);
            }

            if (s is Ray)
            {
                return Contains((Ray)s);
            }

            if (s is Line)
            {
                // A line contains another only when Equals holds, that is, when both have the same
                // slope and intercept.
                return Equals((Line)s);
            }

            return false;
        }

        /// <summary>
        /// Determines whether this line contains the specified point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        [Pure]
        public bool Contains(Vector point)
        {
            // The comparison is exact; no tolerance is applied to the computed distance.
            return DistanceTo(point) == 0;
        }

        /// <summary>
        /// Determines whether this line contains the specified segment.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        [Pure]
        public bool Contains(Segment segment)
        {
            // The line is infinite, so a segment is contained whenever its supporting line equals
            // this one, whatever its length or position.
            return Equals(segment.Line);
        }

        /// <summary>
        /// Determines whether this line contains the specified ray.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        [Pure]
        public bool Contains(Ray ray)
        {
            return Equals(ray.Line);
        }

        #endregion

        #region IntersectsWith

        /// <summary>
        /// Determines whether this line intersects with the specified shape.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(IShape s)
        {
            if (s is Vector)
            {
                return Contains((Vector)s);
            }

            if (s is Segment)
            {
                return IntersectsWith((Segment)s);
            }

            if (s is Ray)
            {
                return IntersectsWith((Ray)s);
            }

            if (s is Line)
            {
                return IntersectsWith((Line)s);
            }

            if (s is Circle)
            {
                return IntersectsWith((Circle)s);
            }

            if (s is Rect)
            {
                return IntersectsWith((Rect)s);
            }

            if (s is Polygon)
            {
                return IntersectsWith(s as Polygon);
            }

            return false;
        }

        /// <summary>
        /// Determines whether this line intersects with the specified segment.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Segment segment)
        {
            Vector A = segment.Point1;
            Vector B = segment.Point2;
            Vector C = Point1;
            Vector D = Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            // d is the cross product of this line's direction (D - C) and the segment's direction
            // (B - A). It is zero exactly when the two are parallel or either pair of points
            // coincides, and it is the divisor for ua below.
            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            if (d == 0)
            {
                return Contains(segment.Point1);
            }

            // ua is the position of the crossing along the segment: 0 at Point1 and 1 at Point2.
            // For this line through (0,0) and (0,1) and a segment from (-1,0) to (1,0): d = 2, n_a
            // = 1, ua = 0.5, the segment's midpoint.
            double n_a = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double ua = n_a / d;
            // Both ends are inclusive, so a segment that only touches the line at an endpoint
            // counts as intersecting.
            return ua >= 0 && ua <= 1;
        }

        /// <summary>
        /// Determines whether this line intersects with the specified ray.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Ray ray)
        {
            Vector A = ray.Point1;
            Vector B = ray.Point2;
            Vector C = Point1;
            Vector D = Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            if (d == 0)
            {
                return Contains(ray.Point1);
            }

            double n_a = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double ua = n_a / d;
            // Only the lower bound applies. ua >= 0 accepts every point from ray.Point1 onward in
            // the direction of ray.Point2, with no upper limit.
            return ua >= 0;
        }

        /// <summary>
        /// Determines whether this line intersects with the specified line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Line line)
        {
            Vector A = Point1;
            Vector B = Point2;
            Vector C = line.Point1;
            Vector D = line.Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            // Two infinite lines that are not parallel always meet, so neither the sign nor the
            // size of d matters, only whether it is zero.
            return d != 0 || Contains(line.Point1);
        }

        /// <summary>
        /// Determines whether this line intersects with the specified circle.
        /// </summary>
        /// <param name="circle"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Circle circle)
        {
            // Delegates to the circle, so both directions of the test share one implementation and
            // give the same answer.
            return circle.IntersectsWith(this);
        }

        /// <summary>
        /// Determines whether this line intersects with the specified rect.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Rect rect)
        {
            return rect.IntersectsWith(this);
        }

        /// <summary>
        /// Determines whether this line intersects with the specified poly.
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        [Pure]
        public bool IntersectsWith(Polygon poly)
        {
            return poly.IntersectsWith(this);
        }

        /// <summary>
        /// Determines whether this line is parallel with the specified line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public bool IsParallelTo(Line line)
        {
            Vector A = Point1;
            Vector B = Point2;
            Vector C = line.Point1;
            Vector D = line.Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            // d is zero when the directions are parallel, and also when either line has two equal
            // points, so a line without distinct points counts as parallel to everything.
            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            return d == 0;
        }

        #endregion

        #region FindIntersection

        /// <summary>
        /// Finds the first intersection between this line and the specified shape.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Pure]
        public IShape FindIntersection(IShape s)
        {
            if (s is Vector)
            {
                // The cast to IShape routes the call through IntersectsWith(IShape), which tests
                // containment of the point. The point itself is returned when it lies on the line.
                if (IntersectsWith(s))
                {
                    return s;
                }

                return null;
            }

            if (s is Segment)
            {
                // A null Vector? boxes to a null reference, so callers of this overload get null
                // when there is no intersection.
                return FindIntersection((Segment)s);
            }

            if (s is Ray)
            {
                return FindIntersection((Ray)s);
            }

            if (s is Line)
            {
                return FindIntersection((Line)s);
            }

            if (s is Circle)
            {
                return FindIntersection((Circle)s);
            }

            if (s is Rect)
            {
                return FindIntersection((Rect)s);
            }

            // Polygon, null and any other shape type not tested above reach this throw.
            throw new NotSupportedException("Intersection type not supported.");
        }

        /// <summary>
        /// Finds an intersection with the specified segment.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        [Pure]
        public Vector? FindIntersection(Segment segment)
        {
            Vector A = segment.Point1;
            Vector B = segment.Point2;
            Vector C = Point1;
            Vector D = Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            if (d == 0)
            {
                return null;
            }

            double n_a = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double ua = n_a / d;
            if (ua >= 0 && ua <= 1)
            {
                // Uses the same parameterization as IntersectsWith(Segment). The point is measured
                // from segment.Point1, so ua = 0.5 gives the midpoint.
                return A + ua * (B - A);
            }

            return null;
        }

        /// <summary>
        /// Finds an intersection with the specified ray.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        [Pure]
        public Vector? FindIntersection(Ray ray)
        {
            Vector A = ray.Point1;
            Vector B = ray.Point2;
            Vector C = Point1;
            Vector D = Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            if (d == 0)
            {
                return null;
            }

            double n_a = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double ua = n_a / d;

            if (ua >= 0)
            {
                // ua may exceed 1 here, since the ray continues past ray.Point2.
                return A + ua * (B - A);
            }

            return null;
        }

        /// <summary>
        /// Finds an intersection with the specified line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public Vector? FindIntersection(Line line)
        {
            Vector A = line.Point1;
            Vector B = line.Point2;
            Vector C = Point1;
            Vector D = Point2;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double x4 = D.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;
            double y4 = D.Y;

            double d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            if (d == 0)
            {
                return null;
            }

            // Here A and B come from the argument line, so ua is measured along that line rather
            // than along this one. The resulting point is the same either way.
            double n_a = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double ua = n_a / d;

            return A + ua * (B - A);
        }

        /// <summary>
        /// Finds an intersection with the specified circle.
        /// </summary>
        /// <param name="circle"></param>
        /// <returns></returns>
        [Pure]
        public Segment? FindIntersection(Circle circle)
        {
            return circle.FindIntersection(this);
        }

        /// <summary>
        /// Finds an intersection with the specified rect.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        [Pure]
        public Segment? FindIntersection(Rect rect)
        {
            return rect.FindIntersection(this);
        }

        #endregion

        #region DistanceTo

        /// <summary>
        /// Gets the shortest distance to the specified shape.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(IShape s)
        {
            if (s is Vector)
            {
                return DistanceTo((Vector)s);
            }

            if (s is Segment)
            {
                return DistanceTo((Segment)s);
            }

            if (s is Ray)
            {
                return DistanceTo((Ray)s);
            }

            if (s is Line)
            {
                return DistanceTo((Line)s);
            }

            if (s is Circle)
            {
                return DistanceTo((Circle)s);
            }

            if (s is Rect)
            {
                return DistanceTo((Rect)s);
            }

            if (s is Polygon)
            {
                return DistanceTo(s as Polygon);
            }

            // Reached by null and by any shape type not tested above.
            throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified shape.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(IShape s)
        {
            if (s is Vector)
            {
                return DistanceSquaredTo((Vector)s);
            }

            if (s is Segment)
            {
                return DistanceSquaredTo((Segment)s);
            }

            if (s is Ray)
            {
                return DistanceSquaredTo((Ray)s);
            }

            if (s is Line)
            {
                return DistanceSquaredTo((Line)s);
            }

            if (s is Circle)
            {
                return DistanceSquaredTo((Circle)s);
            }

            if (s is Rect)
            {
                return DistanceSquaredTo((Rect)s);
            }

            if (s is Polygon)
            {
                return DistanceSquaredTo(s as Polygon);
            }

            // Reached by null and by any shape type not tested above.
            throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        /// Gets the shortest distance to the specified point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Vector point)
        {
            // The distance is measured to the perpendicular foot from FindClosestPoint, so it
            // inherits that method's NaN result when Point1 equals Point2.
            return point.DistanceTo(FindClosestPoint(point));
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Vector point)
        {
            return point.DistanceSquaredTo(FindClosestPoint(point));
        }

        /// <summary>
        /// Gets the shortest distance to the specified segment.
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Segment seg)
        {
            if (IntersectsWith(seg))
            {
                return 0;
            }

            // A segment that does not cross the line lies entirely on one side, and its distance
            // to the line changes linearly along it, so the nearest point is one of its endpoints.
            return Math.Min(DistanceTo(seg.Point1), DistanceTo(seg.Point2));
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified segment.
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Segment seg)
        {
            if (IntersectsWith(seg))
            {
                return 0;
            }

            // Uses the same endpoint rule as DistanceTo(Segment). Squared distances keep the same
            // order, so Math.Min picks the same endpoint without a square root.
            return Math.Min(DistanceSquaredTo(seg.Point1), DistanceSquaredTo(seg.Point2));
        }

        /// <summary>
        /// Gets the shortest distance to the specified ray.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Ray ray)
        {
            if (IntersectsWith(ray))
            {
                return 0;
            }

            // A ray that does not cross the line either runs parallel to it or moves away from it,
            // so its start point is always at least as close as any other point on it.
            return DistanceTo(ray.Point1);
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified ray.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Ray ray)
        {
            if (IntersectsWith(ray))
            {
                return 0;
            }

            return DistanceSquaredTo(ray.Point1);
        }

        /// <summary>
        /// Gets the shortest distance to the specified line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Line line)
        {
            if (IntersectsWith(line))
            {
                return 0;
            }

            // Lines that do not intersect are parallel, so every point of the other line is the
            // same distance away and Point1 stands for all of them.
            return DistanceTo(line.Point1);
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Line line)
        {
            if (IntersectsWith(line))
            {
                return 0;
            }

            return DistanceSquaredTo(line.Point1);
        }

        /// <summary>
        /// Gets the shortest distance to the specified circle.
        /// </summary>
        /// <param name="circle"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Circle circle)
        {
            return circle.DistanceTo(this);
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified circle.
        /// </summary>
        /// <param name="circle"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Circle circle)
        {
            return circle.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Gets the shortest distance to the specified rect.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Rect rect)
        {
            return rect.DistanceTo(this);
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified rect.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Rect rect)
        {
            return rect.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Gets the shortest distance to the specified poly.
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceTo(Polygon poly)
        {
            return poly.DistanceTo(this);
        }

        /// <summary>
        /// Gets the shortest distance squared to the specified poly.
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        [Pure]
        public double DistanceSquaredTo(Polygon poly)
        {
            return poly.DistanceSquaredTo(this);
        }

        #endregion

        /// <summary>
        /// Finds the closest point on this line to the specified point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        [Pure]
        public Vector FindClosestPoint(Vector point)
        {
            Vector A = Point1;
            Vector B = Point2;
            Vector C = point;

            double x1 = A.X;
            double x2 = B.X;
            double x3 = C.X;
            double y1 = A.Y;
            double y2 = B.Y;
            double y3 = C.Y;

            // t1 is the dot product of (point - Point1) with the direction (Point2 - Point1), and
            // t2 is the direction's squared length, so t3 is the projection parameter. It is not
            // clamped because the line is infinite. With Point1 (0,0), Point2 (2,0) and point
            // (1,3): t1 = 2, t2 = 4, t3 = 0.5, giving (1,0).
            double t1 = (x3 - x1) * (x2 - x1) + (y3 - y1) * (y2 - y1);
            // When Point1 equals Point2, t1 and t2 are both zero and t3 is NaN, so the result has
            // NaN coordinates.
            double t2 = (B - A).MagnitudeSquared;
            double t3 = t1 / t2;

            return A + t3 * (B - A);
        }

        /// <summary>
        /// Normalizes this line.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public Line Normalize()
        {
            Vector diff = Point2 - Point1;
            // Keeps Point1 and places the second point one unit along the same direction, so the
            // line itself is unchanged and only the spacing of its points differs.
            Vector end = Point1 + diff.Normalize();
            return new Line(Point1, end);
        }

        /// <summary>
        /// Gets whether this is a valid line.
        /// </summary>
        public bool IsValid
        {
            [Pure]
            get
            {
                // Every slope, intercept, intersection and projection here needs two distinct
                // points. Empty fails this check, while EmptyHorizontal and EmptyVertical pass it.
                return Point1 != Point2;
            }
        }

        /// <summary>
        /// Gets whether this is a vertical line.
        /// </summary>
        public bool IsVertical
        {
            [Pure]
            get
            {
                // The comparison is exact. When it holds, ImplB is zero, so ExplM, ExplB and
                // SolveY divide by zero.
                return Point1.X == Point2.X;
            }
        }

        /// <summary>
        /// Gets whether this is a horizontal line.
        /// </summary>
        public bool IsHorizontal
        {
            [Pure]
            get
            {
                // The comparison is exact. When it holds, ImplA is zero, so SolveX divides by
                // zero.
                return Point1.Y == Point2.Y;
            }
        }

        /// <summary>
        /// Determines whether the two specified objects are equal.
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator ==(Line l1, Line l2)
        {
            // Uses Equals, so == compares slope and intercept rather than the stored points.
            return l1.Equals(l2);
        }

        /// <summary>
        /// Determines whether the two specified objects are NOT equal.
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator !=(Line l1, Line l2)
        {
            // Stays the exact negation of ==, so both operators follow the same equality rule.
            return !l1.Equals(l2);
        }
    }
}
