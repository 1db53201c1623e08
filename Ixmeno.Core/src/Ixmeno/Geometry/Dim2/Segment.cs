using System;
using System.Drawing;
using Ixmeno.TreeData;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry.Dim2
{
    //===================================================================================
    // Segment class
    //===================================================================================
    [AutoSerializable]
    public struct Segment : IBoundedShape, IShape, IEquatable<Segment>, IComparable, IComparable<Segment>
    {
        //-----------------------------------------------------------------------------------
        // Segment properties
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// First point of this line segment, Serializable.
        /// </summary>
        [Serial]
        public Vector Point1;

        /// <summary>
        /// Second point of this line segment, Serializable.
        /// </summary>
        [Serial]
        public Vector Point2;

        /// <summary>
        /// An empty Segment.
        /// </summary>
        public static readonly Segment Empty = default(Segment);

        //-----------------------------------------------------------------------------------
        // Segment constructor/destructor
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// A line drawn between two points in a 2D plane.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns>Line segment drawn between the points.</returns>
        public Segment(Vector point1, Vector point2)
        {
            // No ordering is imposed on the points; Equals treats both orders as the same segment.
            Point1 = point1;
            Point2 = point2;
        }

        //-----------------------------------------------------------------------------------
        // Derived properties
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Line running through both points of this segment.
        /// </summary>
        public Line Line
        {
            // Unbounded line through both points; Contains(Vector) uses it for the on-the-line
            // test.
            get { return new Line(Point1, Point2); }
        }

        /// <summary>
        /// Length of this segment.
        /// </summary>
        public double Length
        {
            // Example: (0, 0) to (3, 4) gives 5.
            get { return Point1.DistanceTo(Point2); }
        }

        /// <summary>
        /// Squared length of this segment.
        /// </summary>
        public double LengthSquared
        {
            // Example: (0, 0) to (3, 4) gives 25. Contains(Vector) uses this form to avoid square
            // roots.
            get { return Point1.DistanceSquaredTo(Point2); }
        }

        /// <summary>
        /// True if this segment equals the empty segment.
        /// </summary>
        public bool IsEmpty
        {
            // True only when both points sit at the origin. A zero-length segment anywhere else is
            // IsPoint but not IsEmpty.
            get { return Equals(Empty); }
        }

        /// <summary>
        /// True if both points of this segment are the same.
        /// </summary>
        public bool IsPoint
        {
            // Exact comparison, so points that differ only by rounding still make a non-point
            // segment.
            get { return Point1.Equals(Point2); }
        }

        /// <summary>
        /// Middle point of this segment.
        /// </summary>
        public Vector Center
        {
            // Example: (0, 0) and (4, 2) give (2, 1).
            get { return (Point1 + Point2) / 2; }
        }

        /// <summary>
        /// Smallest rectangle containing this segment.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                // Sorted per axis, so Left <= Right and Top <= Bottom whatever the point order,
                // and Top takes the smaller Y. Example: (5, 1) to (2, 4) gives Left 2, Right 5,
                // Top 1, Bottom 4. A vertical or horizontal segment gives zero width or height.
                Rect rect = default(Rect);
                if (Point1.X <= Point2.X)
                {
                    rect.Left = Point1.X;
                    rect.Right = Point2.X;
                }
                else
                {
                    rect.Left = Point2.X;
                    rect.Right = Point1.X;
                }
                if (Point1.Y <= Point2.Y)
                {
                    rect.Top = Point1.Y;
                    rect.Bottom = Point2.Y;
                }
                else
                {
                    rect.Top = Point2.Y;
                    rect.Bottom = Point1.Y;
                }
                return rect;
            }
        }

        /// <summary>
        /// Smallest circle containing this segment.
        /// </summary>
        public Circle BoundingCircle
        {
            // Both endpoints lie on the circle: the center is the midpoint and the radius is half
            // the length. Example: (0, 0) to (6, 8) gives center (3, 4) and radius 5.
            get { return new Circle(Center, Length / 2); }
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
            // Only another Segment can be equal; null or any other type gives false.
            return (obj is Segment) && Equals((Segment)obj);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="seg">LineSeg to compare.</param>
        /// <returns>True if the specified Object is equal to the current Object; otherwise, false.</returns>
        public bool Equals(Segment seg)
        {
            // We can switch their order and they are the same (from A->B or B->A)
            return (Point1 == seg.Point1 && Point2 == seg.Point2) ||
                   (Point1 == seg.Point2 && Point2 == seg.Point1);
        }

        // This is necessary to "override" the default accepted function by QuickSort
        int IComparable.CompareTo(object obj)
        {
            // Unboxes the argument, so null or a non-Segment object throws.
            return CompareTo((Segment)obj);
        }

        /// <summary>
        /// Determines the ordering of the current Object and a specified Object.
        /// </summary>
        /// <param name="seg">LineSeg to compare.</param>
        /// <returns>1 if the Line is greater than this Line, -1 if the line is less than this Line, 0 otherwise.</returns>
        public int CompareTo(Segment seg)
        {
            // Orders by Point1 first and looks at Point2 only on a tie.
            int cmp1 = Point1.CompareTo(seg.Point1);
            if (cmp1 != 0) return cmp1;
            return Point2.CompareTo(seg.Point2);
        }

        /// <summary>
        /// Returns a hashcode for the current Object.
        /// </summary>
        /// <returns>Hashcode for the current Object.</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so a segment and its reverse hash the same. Equals requires this
            // because it ignores point order.
            return (Point1.GetHashCode() ^ Point2.GetHashCode());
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
            // Types other than a point or a segment are never contained; they give false rather
            // than throwing.
            if (s is Vector)
                return Contains((Vector)s);
            if (s is Segment)
                return Contains((Segment)s);
            return false;
        }

        /// <summary>
        /// Defines if the current line contains a specific Vector.
        /// </summary>
        /// <param name="point">Vector to test.</param>
        /// <returns>True if current contains the Vector, false otherwise.</returns>
        public bool Contains(Vector point)
        {
            // A point on the line lies between the endpoints exactly when it is within the
            // segment's length of both ends; squared values avoid square roots. Example: segment
            // (0, 0) to (4, 0) has length² 16. Point (1, 0) gives 1 and 9, so it is inside. Point
            // (5, 0) gives 25 from Point1, so it is outside although it is on the line.
            double length = LengthSquared;
            return Line.Contains(point) && Point1.DistanceSquaredTo(point) <= length && Point2.DistanceSquaredTo(point) <= length;
        }

        /// <summary>
        /// Defines if the current line contains a specific line segment.
        /// </summary>
        /// <param name="seg">Line segment to test.</param>
        /// <returns>True if current contains the LineSeg, false otherwise.</returns>
        public bool Contains(Segment seg)
        {
            // With both endpoints on this segment, every point between them lies on it as well.
            return (Contains(seg.Point1) && Contains(seg.Point2));
        }

        /// <summary>
        /// Defines if the current Object intersects with a specific IShape.
        /// </summary>
        /// <param name="s">IShape to test.</param>
        /// <returns>True if current intersects with IShape, false otherwise.</returns>
        public bool IntersectsWith(IShape s)
        {
            // Unlisted shape types give false here, whereas FindIntersection and DistanceTo throw
            // NotSupportedException for types they do not handle.
            if (s is Vector)
                return Contains((Vector)s);
            if (s is Segment)
                return IntersectsWith((Segment)s);
            if (s is Ray)
                return IntersectsWith((Ray)s);
            if (s is Line)
                return IntersectsWith((Line)s);
            if (s is Circle)
                return IntersectsWith((Circle)s);
            if (s is Rect)
                return IntersectsWith((Rect)s);
            if (s is Polygon)
                return IntersectsWith((Polygon)s);
            return false;
        }

        /// <summary>
        /// Defines if the current line intersects with a specific line segment.
        /// </summary>
        /// <param name="segment">Line segment to test.</param>
        /// <returns>True if current intersects with LineSeg, false otherwise.</returns>
        public bool IntersectsWith(Segment segment)
        {
            // Assign each line segment's properties to double variables
            Vector pA = segment.Point1;
            // A and B belong to the argument segment and C and D to this one. The parameter a
            // below runs along A to B, and b runs along C to D.
            Vector pB = segment.Point2;
            Vector pC = Point1;
            Vector pD = Point2;
            // Example: argument (0, 0) to (2, 2) against this (0, 2) to (2, 0). The denominator is
            // (-2)(2) - (2)(2) = -8 and ua = ub = -4, so a = b = 0.5 and the segments cross at
            // their midpoints.
            double xA = pA.X, xB = pB.X, xC = pC.X, xD = pD.X;
            double yA = pA.Y, yB = pB.Y, yC = pC.Y, yD = pD.Y;

            // Get the demonominator of the two line equations (yD - yC) * (xB - xA) - (xD - xC) * (yB - yA);
            double denominator = ((yD - yC) * (xB - xA)) - ((xD - xC) * (yB - yA));

            // Calculate the numerator of the two line equations
            double ua = ((xD - xC) * (yA - yC)) - ((yD - yC) * (xA - xC));
            // Both numerators share the denominator, which is zero for parallel and collinear
            // lines alike. A zero-length segment on either side also gives zero, so all these
            // cases are handled before dividing.
            double ub = ((xB - xA) * (yA - yC)) - ((yB - yA) * (xA - xC));

            // Make sure the lines are NOT parallel with the demonominator (if the denominator is 0, then they are parallel)
            // Both numerators are zero only when the segments lie on one line.
            if (denominator == 0)
                return ua == 0 && ub == 0 && (InBox(pA, pC, pD) || InBox(pB, pC, pD) || InBox(pC, pA, pB));

            // Find the parameters for the intersecting point
            double a = ua / denominator;
            // The range checks are inclusive, so segments that only touch at an endpoint count as
            // intersecting.
            double b = ub / denominator;

            // Return false if the lines only interesect out of the bounds of the segmentA
            return a >= 0 && a <= 1 && b >= 0 && b <= 1;
        }

        /// <summary>
        /// Defines if the current line intersects with a specific ray.
        /// </summary>
        /// <param name="ray">Ray to test.</param>
        /// <returns>True if current intersects with Line, false otherwise.</returns>
        public bool IntersectsWith(Ray ray)
        {
            // Ray and Line run this test themselves. Their code must not hand a Segment back here,
            // or the calls would recurse without end.
            return ray.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current line intersects with a specific line or ray.
        /// </summary>
        /// <param name="line">Line or Ray to test.</param>
        /// <returns>True if current intersects with Line, false otherwise.</returns>
        public bool IntersectsWith(Line line)
        {
            return line.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current line intersects with a specific Circle.
        /// </summary>
        /// <param name="circle">Circle to test.</param>
        /// <returns>True if current intersects with Circle, false otherwise.</returns>
        public bool IntersectsWith(Circle circle)
        {
            return circle.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current line intersects with a specific Rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to test.</param>
        /// <returns>True if current intersects with Rectangle, false otherwise.</returns>
        public bool IntersectsWith(Rect rect)
        {
            return rect.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current line intersects with a specific Polygon.
        /// </summary>
        /// <param name="poly">Polygon to test.</param>
        /// <returns>True if current intersects with Polygon, false otherwise.</returns>
        public bool IntersectsWith(Polygon poly)
        {
            return poly.IntersectsWith(this);
        }

        /// <summary>
        /// Defines if the current Object contects with a specific IShape.
        /// </summary>
        /// <param name="s">IShape to test.</param>
        /// <returns>Intersecting IShape, or null if not IntersectsWith.</returns>
        public IShape FindIntersection(IShape s)
        {
            // The cast picks the IShape overload, which sends a point to Contains. On success the
            // input reference itself is returned.
            if (s is Vector)
                return IntersectsWith(s) ? s : null;
            // A nullable result with no value boxes to null, so each branch returns null when
            // there is no intersection.
            if (s is Segment)
                return FindIntersection((Segment)s);
            if (s is Ray)
                return FindIntersection((Ray)s);
            if (s is Line)
                return FindIntersection((Line)s);
            if (s is Circle)
                return FindIntersection((Circle)s);
            if (s is Rect)
                return FindIntersection((Rect)s);
            // Any type not listed, Polygon included, throws NotSupportedException.
            throw new NotSupportedException("Intersection type not supported.");
        }

        /// <summary>
        /// Finds the intersection of the current line segment and a line segment given.
        /// This function GENERATES Vector's.
        /// </summary>
        /// <param name="segment">Line segment to find intersection with.</param>
        /// <returns>Line segment of intersection, or null if no intersection.</returns>
        public Vector? FindIntersection(Segment segment)
        {
            // Speed up calculations by assigning the corners of the line segments
            // to variables instead of calculating it each time
            Vector pA = segment.Point1;
            // Same setup as IntersectsWith(Segment): A and B are the argument segment, C and D
            // this one.
            Vector pB = segment.Point2;
            Vector pC = Point1;
            Vector pD = Point2;

            // Assign each line segment's properties to double variables
            double xA = pA.X, xB = pB.X, xC = pC.X, xD = pD.X;
            double yA = pA.Y, yB = pB.Y, yC = pC.Y, yD = pD.Y;

            // Get the demonominator of the two line equations (yD - yC) * (xB - xA) - (xD - xC) * (yB - yA);
            double denominator = ((yD - yC) * (xB - xA)) - ((xD - xC) * (yB - yA));

            // Calculate the numerator of the two line equations
            double ua = ((xD - xC) * (yA - yC)) - ((yD - yC) * (xA - xC));
            double ub = ((xB - xA) * (yA - yC)) - ((yB - yA) * (xA - xC));

            // Make sure the lines are NOT parallel with the demonominator (if the denominator is 0, then they are parallel)
            if (denominator == 0)
            {
                if (ua != 0 || ub != 0)
                    return null;
                if (InBox(pA, pC, pD)) return pA;
                if (InBox(pB, pC, pD)) return pB;
                if (InBox(pC, pA, pB)) return pC;
                return null;
            }

            // Find the parameters for the intersecting point
            double a = ua / denominator;
            // a runs along the argument segment, so the point is built from A and B; C + b * (D -
            // C) gives the same point. Example: (0, 0) to (2, 2) against (0, 2) to (2, 0) gives a
            // = 0.5 and the point (1, 1).
            double b = ub / denominator;

            // Return null if the lines only interesect out of the bounds of the segmentA
            if (a >= 0 && a <= 1 && b >= 0 && b <= 1)
                return pA + a * (pB - pA);
            // Parallel and non-crossing cases end with null; this overload only ever returns a
            // single point, even for overlapping collinear segments.
            return null;
        }

        // True if p lies within the axis-aligned box spanned by q1 and q2.
        private static bool InBox(Vector p, Vector q1, Vector q2)
        {
            return p.X >= Math.Min(q1.X, q2.X) && p.X <= Math.Max(q1.X, q2.X) &&
                   p.Y >= Math.Min(q1.Y, q2.Y) && p.Y <= Math.Max(q1.Y, q2.Y);
        }

        /// <summary>
        /// Finds the intersection of the current line segment and a ray given.
        /// This function GENERATES Vector's.
        /// </summary>
        /// <param name="ray">Ray to find intersection with.</param>
        /// <returns>Line segment of intersection, or null if no intersection.</returns>
        public Vector? FindIntersection(Ray ray)
        {
            return ray.FindIntersection(this);
        }

        /// <summary>
        /// Finds the intersection of the current line segment and a line given.
        /// This function GENERATES Vector's.
        /// </summary>
        /// <param name="line">Line to find intersection.</param>
        /// <returns>Line segment of intersection, or null if no intersection.</returns>
        public Vector? FindIntersection(Line line)
        {
            return line.FindIntersection(this);
        }

        /// <summary>
        /// Finds the intersection of the current line segment and a circle given.
        /// This function GENERATES Segment's.
        /// </summary>
        /// <param name="circle">Circle to find intersection with.</param>
        /// <returns>Line segment of intersection, or null if no intersection.</returns>
        public Segment? FindIntersection(Circle circle)
        {
            // A circle or rectangle can cut a piece out of the segment, so unlike the
            // point-returning overloads the result is a Segment.
            return circle.FindIntersection(this);
        }

        /// <summary>
        /// Finds the intersection of the current line segment and a rectangle given.
        /// This function GENERATES Segment's.
        /// </summary>
        /// <param name="rect">Rectangle to find intersection with.</param>
        /// <returns>Line segment of intersection, or null if no intersection.</returns>
        public Segment? FindIntersection(Rect rect)
        {
            return rect.FindIntersection(this);
        }

        //-----------------------------------------------------------------------------------
        // DistanceTo
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Calculates the distance to a specified IShape.
        /// </summary>
        /// <param name="s">Shape to get distance to.</param>
        /// <returns>Distance to point.</returns>
        public double DistanceTo(IShape s)
        {
            // Each branch unboxes to the exact overload; any type not listed throws
            // NotSupportedException.
            if (s is Vector)
                return DistanceTo((Vector)s);
            if (s is Segment)
                return DistanceTo((Segment)s);
            if (s is Ray)
                return DistanceTo((Ray)s);
            if (s is Line)
                return DistanceTo((Line)s);
            if (s is Circle)
                return DistanceTo((Circle)s);
            if (s is Rect)
                return DistanceTo((Rect)s);
            if (s is Polygon)
                return DistanceTo(s as Polygon);
            throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        /// Calculates the (squared) distance to a specified IShape.
        /// </summary>
        /// <param name="s">Shape to get (squared) distance to.</param>
        /// <returns>(Squared) distance to point.</returns>
        public double DistanceSquaredTo(IShape s)
        {
            if (s is Vector)
                return DistanceSquaredTo((Vector)s);
            if (s is Segment)
                return DistanceSquaredTo((Segment)s);
            if (s is Ray)
                return DistanceSquaredTo((Ray)s);
            if (s is Line)
                return DistanceSquaredTo((Line)s);
            if (s is Circle)
                return DistanceSquaredTo((Circle)s);
            if (s is Rect)
                return DistanceSquaredTo((Rect)s);
            if (s is Polygon)
                return DistanceSquaredTo(s as Polygon);
            throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        /// Calculates the distance from the current line segemnt to a specified point.
        /// </summary>
        /// <param name="point">Point to find distance to.</param>
        /// <returns>Distance to specified point.</returns>
        public double DistanceTo(Vector point)
        {
            // Measured to the nearest point on the segment, so a point beyond either end is
            // measured to that end.
            return point.DistanceTo(FindClosestPoint(point));
        }

        /// <summary>
        /// Calculates the (squared) distance from the current line segemnt to a specified point.
        /// </summary>
        /// <param name="point">Point to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified point.</returns>
        public double DistanceSquaredTo(Vector point)
        {
            // Squared form of the same distance, measured to the clamped closest point.
            return point.DistanceSquaredTo(FindClosestPoint(point));
        }

        /// <summary>
        /// Calculates the smallest distance from the current line segment to a specified Line segment.
        /// </summary>
        /// <param name="seg">Line to find distance to.</param>
        /// <returns>Distance to specified Line.</returns>
        public double DistanceTo(Segment seg)
        {
            // An intersection makes the distance 0 at once. Otherwise, for two segments that do
            // not cross, the closest pair always includes an endpoint of one of them. The four
            // endpoint-to-segment distances therefore cover every case.
            if (IntersectsWith(seg))
                return 0;
            return Math.Min(Math.Min(Point1.DistanceTo(seg), Point2.DistanceTo(seg)),
                            Math.Min(seg.Point1.DistanceTo(this), seg.Point2.DistanceTo(this)));
        }

        /// <summary>
        /// Calculates the smallest (squared) distance from the current line segment to a specified Line segment.
        /// </summary>
        /// <param name="seg">Line to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Line.</returns>
        public double DistanceSquaredTo(Segment seg)
        {
            // Same reasoning as DistanceTo(Segment), on squared values. Squaring keeps the order
            // of non-negative numbers, so the smallest square belongs to the smallest distance.
            if (IntersectsWith(seg))
                return 0;
            return Math.Min(Math.Min(Point1.DistanceSquaredTo(seg), Point2.DistanceSquaredTo(seg)),
                            Math.Min(seg.Point1.DistanceSquaredTo(this), seg.Point2.DistanceSquaredTo(this)));
        }

        /// <summary>
        /// Calculates the smallest distance from the current line segment to a specified Ray.
        /// </summary>
        /// <param name="ray">Line to find distance to.</param>
        /// <returns>Distance to specified Line.</returns>
        public double DistanceTo(Ray ray)
        {
            // A ray has only one endpoint, so three candidates suffice: each end of the segment to
            // the ray, and the ray origin to the segment.
            if (IntersectsWith(ray))
                return 0;
            return Math.Min(Math.Min(Point1.DistanceTo(ray), Point2.DistanceTo(ray)), ray.Point1.DistanceTo(this));
        }

        /// <summary>
        /// Calculates the smallest (squared) distance from the current line segment to a specified Ray.
        /// </summary>
        /// <param name="ray">Line to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Line.</returns>
        public double DistanceSquaredTo(Ray ray)
        {
            if (IntersectsWith(ray))
                return 0;
            return Math.Min(Math.Min(Point1.DistanceSquaredTo(ray), Point2.DistanceSquaredTo(ray)), 
                            ray.Point1.DistanceSquaredTo(this));
        }

        /// <summary>
        /// Calculates the smallest distance from the current line segemnt to a specified Line.
        /// </summary>
        /// <param name="line">Line to find distance to.</param>
        /// <returns>Distance to specified Line.</returns>
        public double DistanceTo(Line line)
        {
            return line.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the smallest (squared) distance from the current line segment to a specified Line.
        /// </summary>
        /// <param name="line">Line to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Line.</returns>
        public double DistanceSquaredTo(Line line)
        {
            return line.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Calculates the smallest distance from the current line segemnt to a specified Circle.
        /// </summary>
        /// <param name="circle">Circle to find distance to.</param>
        /// <returns>Distance to specified Circle.</returns>
        public double DistanceTo(Circle circle)
        {
            // Circle, Rect and Polygon compute these distances themselves. None of them may call
            // back into the Segment overload, or the pair would recurse.
            return circle.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the smallest (squared) distance from the current line segment to a specified Circle.
        /// </summary>
        /// <param name="circle">Circle to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Circle.</returns>
        public double DistanceSquaredTo(Circle circle)
        {
            return circle.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Calculates the distance from the current line segemnt to a specified Rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to find distance to.</param>
        /// <returns>Distance to specified Rectangle.</returns>
        public double DistanceTo(Rect rect)
        {
            return rect.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the (squared) distance from the current line segment to a specified Rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Rectangle.</returns>
        public double DistanceSquaredTo(Rect rect)
        {
            return rect.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Calculates the distance from the current line segemnt to a specified Polygon.
        /// </summary>
        /// <param name="poly">Polygon to find distance to.</param>
        /// <returns>Distance to specified Polygon.</returns>
        public double DistanceTo(Polygon poly)
        {
            return poly.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the (squared) distance from the current line segment to a specified Polygon.
        /// </summary>
        /// <param name="poly">Polygon to find (squared) distance to.</param>
        /// <returns>(Squared) distance to specified Polygon.</returns>
        public double DistanceSquaredTo(Polygon poly)
        {
            return poly.DistanceSquaredTo(this);
        }

        //-----------------------------------------------------------------------------------
        // FindClosestPoint
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Calculates the closest point on this line to a specified point.
        /// </summary>
        /// <param name="point">Point to get nearest point on line to.</param>
        /// <returns>Closest point on this line to a specified point.</returns>
        public Vector FindClosestPoint(Vector point)
        {
            // Projects the point onto the segment's line, then clamps the result to the endpoints.
            Vector a = Point1;
            Vector b = Point2;
            Vector c = point;

            // Use local variables to speed up math
            double x1 = a.X;
            double x2 = b.X;
            double x3 = c.X;
            double y1 = a.Y;
            double y2 = b.Y;
            double y3 = c.Y;

            // Use dot product
            double dotprod = ((x3 - x1) * (x2 - x1)) + ((y3 - y1) * (y2 - y1));
            // A zero-length segment is caught below before this value is used as a divisor.
            double rLengthSquared = (b - a).MagnitudeSquared;

            // If the segment has no length, both end points are the same
            if (rLengthSquared == 0)
                return a;

            // Get projection of the point given on the line and the location of the projected point (ya, yb)
            double r = dotprod / rLengthSquared;

            // Return the front or back of the line depending on the location of "r"
            if (r <= 0)
                return a;
            // r is the fraction along Point1 to Point2; values outside 0..1 clamp to the nearer
            // end. Example: segment (0, 0) to (4, 0) and point (1, 3) give dot 4, length² 16, r =
            // 0.25 and the result (1, 0). Point (-2, 5) gives r = -0.5 and returns Point1.
            if (r >= 1)
                return b;

            // Otherwise this is where we want the point
            return a + r * (b - a);
        }

        //-----------------------------------------------------------------------------------
        // Converting and other functions
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Converts a Segment to a Polygon with 2 points.
        /// </summary>
        /// <returns>Polygon representing the Segment.</returns>
        public Polygon ToPolygon()
        {
            // The polygon has only two vertices, so it encloses no area.
            return new Polygon(new Vector[] { Point1, Point2 });
        }

        //-----------------------------------------------------------------------------------
        // Operators
        //-----------------------------------------------------------------------------------
        public static bool operator ==(Segment ls1, Segment ls2)
        {
            // Order-independent like Equals, so (A, B) == (B, A).
            return ls1.Equals(ls2);
        }

        public static bool operator !=(Segment ls1, Segment ls2)
        {
            return !ls1.Equals(ls2);
        }
    }
}
