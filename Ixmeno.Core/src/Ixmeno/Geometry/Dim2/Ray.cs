/*
 * Models a 2D ray that starts at Point1 and runs without end through Point2, and answers
 * containment, intersection, distance and closest-point queries against other shapes. Each IShape
 * overload checks the runtime type in a fixed order and forwards to a typed overload; the pairs
 * this type does not compute itself (line, circle, rect, polygon) are forwarded to the other
 * shape's method with this ray as argument. Segment and ray intersections share one parametric
 * line-crossing calculation, and distances to points go through FindClosestPoint. Equality and
 * hashing use Point1 plus the direction angle, while ordering uses both stored points.
 */
namespace Ixmeno.Geometry.Dim2 {
    
    
    /// <summary>
    /// Represents an infinite ray.
    /// </summary>
    [Ixmeno.Serialization.AutoSerializable()]
    public struct Ray : IShape, System.IEquatable<Ray>, System.IComparable, System.IComparable<Ray> {
        
        /// <summary>
        /// Start of the ray, where FindClosestPoint clamps and where the containment test begins.
        /// </summary>
        [Ixmeno.Serialization.Serial()]
        public Vector Point1;
        
        /// <summary>
        /// Any second point on the ray; only its direction from Point1 matters to Equals and
        /// GetHashCode, but its distance from Point1 also sets the scale of ub in the intersection
        /// calculations.
        /// </summary>
        [Ixmeno.Serialization.Serial()]
        public Vector Point2;
        
        /// <summary>
        /// A ray with empty point, causing this.IsValid==false.
        /// </summary>
        public static readonly Ray Empty = new Ray();
        
        /// <summary>
        /// Stores both points as given without checking them; equal points give a ray whose IsValid
        /// is false.
        /// </summary>
        public Ray(Vector point1, Vector point2) {
            this.Point1 = point1;
            this.Point2 = point2;
        }
        
        /// <summary>
        /// Returns false for anything that is not a boxed Ray, including null.
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj is Ray)) {
                return this.Equals(((Ray)(obj)));
            }
            return false;
        }
        
        /// <summary>
        /// Two rays are equal when they share Point1 and their Direction angles compare equal as
        /// doubles, so (0,0)-(1,0) equals (0,0)-(5,0) even though Point2 differs.
        /// </summary>
        public bool Equals(Ray ray) {
            return ((this.Point1 == ray.Point1) 
                        && ((double)(this.Direction) == (double)(ray.Direction)));
        }
        
        /// <summary>
        /// The cast throws when obj is not a Ray.
        /// </summary>
        int System.IComparable.CompareTo(object obj) {
            return this.CompareTo(((Ray)(obj)));
        }
        
        /// <summary>
        /// Orders by Point1 first and falls back to Point2 only on a tie, so it compares the stored
        /// points rather than the directions.
        /// </summary>
        public int CompareTo(Ray ray) {
            int value = Point1.CompareTo(ray.Point1);
            if ((value != 0)) {
                return value;
            }
            return this.Point2.CompareTo(ray.Point2);
        }
        
        /// <summary>
        /// Hashes the same two values that Equals compares.
        /// </summary>
        public override int GetHashCode() {
            return (this.Point1.GetHashCode() ^ this.Direction.GetHashCode());
        }
        
        /// <summary>
        /// Only points, segments and rays are tested for lying inside the ray; every other shape
        /// type returns false.
        /// </summary>
        public bool Contains(IShape s) {
            if ((s is Vector)) {
                return this.Contains(((Vector)(s)));
            }
            else {
                if ((s is Segment)) {
                    return this.Contains(((Segment)(s)));
                }
                else {
                    if ((s is Ray)) {
                        return this.Contains(((Ray)(s)));
                    }
                    else {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Requires the point to pass the Line test, then keeps only the half starting at Point1:
        /// l1 &lt;= l admits points no farther from Point2 than Point1 is, and the second test
        /// admits points closer to Point2 than to Point1. With Point1=(0,0) and Point2=(1,0), (5,0)
        /// gives l1=16 &gt; l=1 but 16 &lt;= 25, so it is contained; (-0.5,0) gives l1=2.25,
        /// failing both l=1 and 0.25.
        /// </summary>
        public bool Contains(Vector point) {
            double l = Point1.DistanceSquaredTo(Point2);
            double l1 = point.DistanceSquaredTo(Point2);
            return (Line.Contains(point) 
                        && ((l1 <= l) 
                        || (l1 <= point.DistanceSquaredTo(Point1))));
        }
        /// <summary>
        /// A segment lies on the ray when both of its endpoints do, since the ray is convex.
        /// </summary>
        public bool Contains(Segment seg) {
            return (Contains(seg.Point1) && Contains(seg.Point2));
        }
        /// <summary>
        /// Both points must lie on this ray, and the other ray must not point backwards: a negative
        /// dot product of the two direction vectors means it would eventually run past Point1.
        /// </summary>
        public bool Contains(Ray ray) {
            return (Contains(ray.Point1) && Contains(ray.Point2)
                        && Vector.DotProduct(ray.Point2 - ray.Point1, Point2 - Point1) >= 0);
        }
        /// <summary>
        /// Points are tested with Contains; unknown shape types return false instead of throwing,
        /// unlike FindIntersection and DistanceTo.
        /// </summary>
        public bool IntersectsWith(IShape s) {
            if ((s is Vector)) {
                return Contains(((Vector)(s)));
            }
            else {
                if ((s is Segment)) {
                    return IntersectsWith(((Segment)(s)));
                }
                else {
                    if ((s is Ray)) {
                        return IntersectsWith(((Ray)(s)));
                    }
                    else {
                        if ((s is Line)) {
                            return IntersectsWith(((Line)(s)));
                        }
                        else {
                            if ((s is Circle)) {
                                return IntersectsWith(((Circle)(s)));
                            }
                            else {
                                if ((s is Rect)) {
                                    return IntersectsWith(((Rect)(s)));
                                }
                                else {
                                    if ((s is Polygon)) {
                                        return IntersectsWith(((Polygon)(s)));
                                    }
                                    else {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Solves the two lines A+ua(B-A) and C+ub(D-C) for their crossing; ua is the position
        /// along the segment and ub the position along this ray.
        /// </summary>
        public bool IntersectsWith(Segment seg) {
            Vector A = seg.Point1;
            Vector B = seg.Point2;
            Vector C = this.Point1;
            Vector D = this.Point2;
            
            double X1 = A.X;
            double X2 = B.X;
            double X3 = C.X;
            double X4 = D.X;
            double Y1 = A.Y;
            double Y2 = B.Y;
            double Y3 = C.Y;
            double Y4 = D.Y;
            
            // Zero when the lines are parallel or collinear, or when either pair of points
            // coincides; all these cases report no intersection, including collinear ones that
            // overlap.
            double denominator = (((Y4 - Y3) 
                        * (X2 - X1)) 
                        - ((X4 - X3) 
                        * (Y2 - Y1)));
            
            if ((denominator == 0)) {
                return false;
            }
            
            double ua = (((((X4 - X3) 
                        * (Y1 - Y3)) 
                        - ((Y4 - Y3) 
                        * (X1 - X3))) 
                        / denominator));
            
            double ub = ((((X2 - X1) 
                        * (Y1 - Y3)) 
                        - ((Y2 - Y1) 
                        * (X1 - X3))) 
                        / denominator);
            
            // The crossing must fall within the segment (0 <= ua <= 1) and on the ray's forward
            // side (ub >= 0). For segment (0,-1)-(0,1) and ray (-1,0)-(1,0) the denominator is -4
            // and ua = ub = 0.5, so they meet.
            return ((ua >= 0) 
                        && ((ua <= 1) 
                        && (ub >= 0)));
        }
        /// <summary>
        /// Same crossing calculation as the segment overload, with A and B now taken from the other
        /// ray.
        /// </summary>
        public bool IntersectsWith(Ray ray) {
            Vector A = ray.Point1;
            Vector B = ray.Point2;
            Vector C = this.Point1;
            Vector D = this.Point2;
            
            double X1 = A.X;
            double X2 = B.X;
            double X3 = C.X;
            double X4 = D.X;
            double Y1 = A.Y;
            double Y2 = B.Y;
            double Y3 = C.Y;
            double Y4 = D.Y;
            
            double denominator = (((Y4 - Y3) 
                        * (X2 - X1)) 
                        - ((X4 - X3) 
                        * (Y2 - Y1)));
            
            if ((denominator == 0)) {
                return false;
            }
            
            double ua = (((((X4 - X3) 
                        * (Y1 - Y3)) 
                        - ((Y4 - Y3) 
                        * (X1 - X3))) 
                        / denominator));
            
            double ub = ((((X2 - X1) 
                        * (Y1 - Y3)) 
                        - ((Y2 - Y1) 
                        * (X1 - X3))) 
                        / denominator);
            
            // Both parameters only need to be non-negative, since neither ray ends.
            return ((ua >= 0) 
                        && (ub >= 0));
        }
        /// <summary>
        /// Line, circle, rect and polygon tests are forwarded to the other shape with this ray as
        /// argument.
        /// </summary>
        public bool IntersectsWith(Line line) {
            return line.IntersectsWith(this);
        }
        public bool IntersectsWith(Circle circle) {
            return circle.IntersectsWith(this);
        }
        public bool IntersectsWith(Rect rect) {
            return rect.IntersectsWith(this);
        }
        public bool IntersectsWith(Polygon poly) {
            return poly.IntersectsWith(this);
        }
        /// <summary>
        /// Polygons and any other unlisted type throw NotSupportedException; a null Vector? or
        /// Segment? returned by a typed overload boxes to a null IShape.
        /// </summary>
        public IShape FindIntersection(IShape s) {
            if ((s is Vector)) {
                // A Vector argument binds to IntersectsWith(IShape), which calls Contains, so the
                // point itself is returned when the ray contains it.
                if ((this.IntersectsWith(((Vector)(s))) == false)) {
                    return null;
                }
                else {
                    return s;
                }
            }
            else {
                if ((s is Segment)) {
                    return this.FindIntersection(((Segment)(s)));
                }
                else {
                    if ((s is Ray)) {
                        return this.FindIntersection(((Ray)(s)));
                    }
                    else {
                        if ((s is Line)) {
                            return this.FindIntersection(((Line)(s)));
                        }
                        else {
                            if ((s is Circle)) {
                                return this.FindIntersection(((Circle)(s)));
                            }
                            else {
                                if ((s is Rect)) {
                                    return this.FindIntersection(((Rect)(s)));
                                }
                                else {
                                    throw new System.NotSupportedException("Intersection type not supported.");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same test as IntersectsWith(Segment), but returns the crossing point instead of a flag.
        /// </summary>
        public Vector? FindIntersection(Segment segment) {
            Vector A = segment.Point1;
            Vector B = segment.Point2;
            Vector C = this.Point1;
            Vector D = this.Point2;
            
            double X1 = A.X;
            double X2 = B.X;
            double X3 = C.X;
            double X4 = D.X;
            double Y1 = A.Y;
            double Y2 = B.Y;
            double Y3 = C.Y;
            double Y4 = D.Y;
            
            double denominator = (((Y4 - Y3) 
                        * (X2 - X1)) 
                        - ((X4 - X3) 
                        * (Y2 - Y1)));
            
            // Parallel, collinear and degenerate inputs return null, even where a collinear
            // segment overlaps the ray.
            if ((denominator == 0)) {
                return null;
            }
            
            double ua = (((((X4 - X3) 
                        * (Y1 - Y3)) 
                        - ((Y4 - Y3) 
                        * (X1 - X3))) 
                        / denominator));
            
            double ub = ((((X2 - X1) 
                        * (Y1 - Y3)) 
                        - ((Y2 - Y1) 
                        * (X1 - X3))) 
                        / denominator);
            
            if (((ua >= 0) 
                        && ((ua <= 1) 
                        && (ub >= 0)))) {
                // Evaluates the point along the segment; in the example under
                // IntersectsWith(Segment), (0,-1) + 0.5*(0,2) gives (0,0).
                return (A + (ua * (B - A)));
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// Same as the segment overload but without the ua &lt;= 1 bound, and the point is computed
        /// along the other ray.
        /// </summary>
        public Vector? FindIntersection(Ray ray) {
            Vector A = ray.Point1;
            Vector B = ray.Point2;
            Vector C = this.Point1;
            Vector D = this.Point2;
            
            double X1 = A.X;
            double X2 = B.X;
            double X3 = C.X;
            double X4 = D.X;
            double Y1 = A.Y;
            double Y2 = B.Y;
            double Y3 = C.Y;
            double Y4 = D.Y;
            
            double denominator = (((Y4 - Y3) 
                        * (X2 - X1)) 
                        - ((X4 - X3) 
                        * (Y2 - Y1)));
            
            if ((denominator == 0)) {
                return null;
            }
            
            double ua = (((((X4 - X3) 
                        * (Y1 - Y3)) 
                        - ((Y4 - Y3) 
                        * (X1 - X3))) 
                        / denominator));
            
            double ub = ((((X2 - X1) 
                        * (Y1 - Y3)) 
                        - ((Y2 - Y1) 
                        * (X1 - X3))) 
                        / denominator);
            
            if (((ua >= 0) 
                        && (ub >= 0))) {
                return (A + (ua * (B - A)));
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// These overloads forward to the other shape's FindIntersection with this ray.
        /// </summary>
        public Vector? FindIntersection(Line line) {
            return line.FindIntersection(this);
        }
        public Segment? FindIntersection(Circle circle) {
            return circle.FindIntersection(this);
        }
        public Segment? FindIntersection(Rect rect) {
            return rect.FindIntersection(this);
        }
        /// <summary>
        /// Dispatches on the runtime type like IntersectsWith(IShape), but throws
        /// NotSupportedException for unknown types.
        /// </summary>
        public double DistanceTo(IShape s) {
            if ((s is Vector)) {
                return this.DistanceTo(((Vector)(s)));
            }
            else {
                if ((s is Segment)) {
                    return this.DistanceTo(((Segment)(s)));
                }
                else {
                    if ((s is Ray)) {
                        return this.DistanceTo(((Ray)(s)));
                    }
                    else {
                        if ((s is Line)) {
                            return this.DistanceTo(((Line)(s)));
                        }
                        else {
                            if ((s is Circle)) {
                                return this.DistanceTo(((Circle)(s)));
                            }
                            else {
                                if ((s is Rect)) {
                                    return this.DistanceTo(((Rect)(s)));
                                }
                                else {
                                    if ((s is Polygon)) {
                                        return this.DistanceTo(((Polygon)(s)));
                                    }
                                    else {
                                        throw new System.NotSupportedException("DistanceTo type not supported.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same dispatch as DistanceTo(IShape), for squared distances.
        /// </summary>
        public double DistanceSquaredTo(IShape s) {
            if ((s is Vector)) {
                return this.DistanceSquaredTo(((Vector)(s)));
            }
            else {
                if ((s is Segment)) {
                    return this.DistanceSquaredTo(((Segment)(s)));
                }
                else {
                    if ((s is Ray)) {
                        return this.DistanceSquaredTo(((Ray)(s)));
                    }
                    else {
                        if ((s is Line)) {
                            return this.DistanceSquaredTo(((Line)(s)));
                        }
                        else {
                            if ((s is Circle)) {
                                return this.DistanceSquaredTo(((Circle)(s)));
                            }
                            else {
                                if ((s is Rect)) {
                                    return this.DistanceSquaredTo(((Rect)(s)));
                                }
                                else {
                                    if ((s is Polygon)) {
                                        return this.DistanceSquaredTo(((Polygon)(s)));
                                    }
                                    else {
                                        throw new System.NotSupportedException("DistanceSquaredTo type not supported.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Measures to the nearest point of the ray, found by FindClosestPoint.
        /// </summary>
        public double DistanceTo(Vector point) {
            return point.DistanceTo(this.FindClosestPoint(point));
        }
        public double DistanceSquaredTo(Vector point) {
            return point.DistanceSquaredTo(this.FindClosestPoint(point));
        }
        public double DistanceTo(Segment seg) {
            return seg.DistanceTo(this);
        }
        public double DistanceSquaredTo(Segment seg) {
            return seg.DistanceSquaredTo(this);
        }
        /// <summary>
        /// Crossing rays are 0 apart; otherwise takes the smaller of each start point's distance to
        /// the other ray, since for rays that do not meet, the closest pair of points includes at
        /// least one start point.
        /// </summary>
        public double DistanceTo(Ray ray) {
            if (this.IntersectsWith(ray)) {
                return 0;
            }
            else {
                return System.Math.Min(this.Point1.DistanceTo(ray), ray.Point1.DistanceTo(this));
            }
        }
        /// <summary>
        /// Squared form of DistanceTo(Ray), with the same zero shortcut.
        /// </summary>
        public double DistanceSquaredTo(Ray ray) {
            if (this.IntersectsWith(ray)) {
                return 0;
            }
            else {
                return System.Math.Min(this.Point1.DistanceSquaredTo(ray), ray.Point1.DistanceSquaredTo(this));
            }
        }
        public double DistanceTo(Line line) {
            return line.DistanceTo(this);
        }
        public double DistanceSquaredTo(Line line) {
            return line.DistanceSquaredTo(this);
        }
        public double DistanceTo(Circle circle) {
            return circle.DistanceTo(this);
        }
        public double DistanceSquaredTo(Circle circle) {
            return circle.DistanceSquaredTo(this);
        }
        public double DistanceTo(Rect rect) {
            return rect.DistanceTo(this);
        }
        public double DistanceSquaredTo(Rect rect) {
            return rect.DistanceSquaredTo(this);
        }
        public double DistanceTo(Polygon poly) {
            return poly.DistanceTo(this);
        }
        public double DistanceSquaredTo(Polygon poly) {
            return poly.DistanceSquaredTo(this);
        }
        /// <summary>
        /// Projects the point onto the ray's line: t is its position in units of Point2-Point1,
        /// measured from Point1. Zero or negative t clamps to Point1, and there is no upper clamp
        /// because the ray has no end. With Point1=(0,0) and Point2=(2,0), (3,4) gives t=6/4=1.5
        /// and returns (3,0); (-1,5) gives t=-0.5 and returns (0,0). Needs IsValid, since equal
        /// points make magnitudeSquared zero.
        /// </summary>
        public Vector FindClosestPoint(Vector point) {
            Vector point1 = Point1;
            Vector point2 = Point2;
            Vector point0 = point;
            double x1 = point1.X;
            double x2 = point2.X;
            double x0 = point0.X;
            
            double y1 = point1.Y;
            double y2 = point2.Y;
            double y0 = point0.Y;
            
            double dotProduct = (((x0 - x1) 
                        * (x2 - x1)) 
                        + ((y0 - y1) 
                        * (y2 - y1)));
            
            double magnitudeSquared = (point2 - point1).MagnitudeSquared;
            
            double t = dotProduct / magnitudeSquared;
            if (t <= 0) {
                return point1;
            }
            
            return (point1 + (t * (point2 - point1)));
        }
        
        /// <summary>
        /// Uses Equals, so it compares Point1 and direction rather than both points.
        /// </summary>
        public static bool operator ==(Ray r1, Ray r2) {
            return r1.Equals(r2);
        }
        
        public static bool operator !=(Ray r1, Ray r2) {
            return (r1.Equals(r2) == false);
        }
        
        /// <summary>
        /// Keeps Point1 and replaces Point2 with Point1 plus the normalized difference, so the
        /// start of the ray is unchanged.
        /// </summary>
        public Ray Normalize() {
            Vector diff = this.Point2 - this.Point1;
            Vector p2 = this.Point1 + diff.Normalize();
            
            return new Ray(this.Point1, p2);
        }

        /// <summary>
        /// Gets whether the ray is valid (i.e. whether Point1!=Point2).
        /// </summary>
        public bool IsValid {
            get {
                // Empty has two default points and so is invalid; the intersection denominators
                // and FindClosestPoint depend on this being true.
                return (Point1 != Point2);
            }
        }
        
        /// <summary>
        /// Gets the direction of the ray.
        /// </summary>
        public Angle Direction {
            get {
                // Angle from Point1 to Point2, used by Equals and GetHashCode.
                return Point1.DirectionTo(Point2);
            }
        }
        
        /// <summary>
        /// Gets the line with the same set of points as the ray.
        /// </summary>
        public Line Line {
            get {
                // Built from both points; Contains(Vector) uses it for the on-line test.
                return new Line(Point1, Point2);
            }
        }
        
        /// <summary>
        /// Gets whether the ray is vertical.
        /// </summary>
        public bool IsVertical {
            get {
                // Exact comparison, so coordinates that differ only by rounding count as not
                // vertical.
                return Point1.X == Point2.X;
            }
        }
        
        /// <summary>
        /// Gets whether the ray is horizontal.
        /// </summary>
        public bool IsHorizontal {
            get {
                // Exact comparison of Y, like IsVertical.
                return Point1.Y == Point2.Y;
            }
        }
    }
}
