using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixmeno.Geometry.Containers.Dim2;

namespace Ixmeno.Geometry.Dim2
{
    /// <summary>
    ///     An area in two-dimensional space whose boundary is determined by a sequence of lines.
    /// </summary>
    [Serialization.AutoSerializable]
    [Serialization.DeserializeOnce]
    public class Polygon : IBoundedShape, Serialization.IAutoDeserializable, IEquatable<Polygon>, IComparable, IComparable<Polygon>
    {
        /// <summary>
        ///     A polygon that contains no points.
        /// </summary>
        public static readonly Polygon Empty = new Polygon();

        /// <summary>
        /// Vertices in boundary order; consecutive points, and the last back to the first, form the
        /// edges, so the order matters for edges, area, centroid and equality.
        /// </summary>
        [Serialization.Serial]
        [Serialization.Alias("")]
        private Vector[] points;

        /// <summary>
        /// Built lazily from points by getEdges and never rebuilt, so points must not change after
        /// the first edge query.
        /// </summary>
        private Segment[] edges;
        /// <summary>
        /// Lazily built spatial index over the edges, used by the ray-crossing test in
        /// Contains(Vector) and by the Find methods; like edges it is never invalidated.
        /// </summary>
        private Containers.IContainer<object, Segment> edgeContainer;

        //Caching cached values:
        private double? cachedArea = null;
        /// <summary>
        /// The caches are filled on first read and copied or transformed by Translate, Scale and
        /// RotateAround so the new polygon can skip recomputation.
        /// </summary>
        private double? cachedMOI = null;
        private double? cachedPerimeter = null;
        private Vector? cachedCenter = null, cachedCentroid = null;
        private Rect? cachedBoundingRect = null;
        private Circle? cachedBoundingCircle = null, cachedCentroidalBoundingCircle = null;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="points">
        ///     A description of the boundary of the region represeneted by this shape.
        /// </param>
        public Polygon(params Vector[] points)
        {
            // The array is copied, so later changes to the caller's array do not reach this
            // polygon; null gives a polygon with no vertices.
            prepare(points);
        }

        #region Serializing
        /// <summary>
        /// The serializer writes straight into points, so this runs the same copy and null handling
        /// as the constructor.
        /// </summary>
        void Serialization.IAutoDeserializable.AfterAutoDeserialize(Serialization.Serializer s)
        {
            prepare(this.points);
        }
        #endregion

        #region Overriden properties
        /// <summary>
        ///     Shapes are considered equivalent iff they have equal sets of vertices.
        /// </summary>
        /// <param name="obj">
        ///     An object.
        /// </param>
        /// <returns>
        ///     True if this object and obj have the same type and their sets of vertices are equal, false otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The cast is needed because the exact-type overload also handles null and the
            // same-instance shortcut.
            return obj is Polygon && Equals((Polygon)obj);
        }

        /// <summary>
        ///     Shapes are considered equivalent iff they have equal sets of vertices.
        /// </summary>
        /// <param name="p">
        ///     A shape.
        /// </param>
        /// <returns>
        ///     True if the sets of vertices of this shape and s are equal, false otherwise.
        /// </returns>
        public bool Equals(Polygon p)
        {
            // Same instance is equal without walking the vertices.
            if (ReferenceEquals(this, p)) return true;
            if (ReferenceEquals(p, null)) return false;

            Vector[] pts0, pts1;

            pts0 = points;
            pts1 = p.points;
            // Vertex order counts: the same points starting at a different vertex compare unequal
            // even though they outline the same region.
            if (pts0.Length != pts1.Length) return false;

            for (int i = 0; i < pts0.Length; i++)
            {
                // Uses the Vector equality operator, so this is exact floating-point equality, not
                // within a tolerance.
                if (pts0[i] != pts1[i]) return false;
            }

            return true;
        }

        /// <summary>
        ///     Compares this polygon to another object.
        /// </summary>
        /// <param name="obj">
        ///     An object to compare to this one for sorting purposes. The object must be a polygon.
        /// </param>
        /// <returns>
        ///     <para>Zero if the objects are sortably identical,</para>
        ///     <para>a negative number if this object is sortable before the object,</para>
        ///     <para>or a positive number if the object is sortable before this one.</para>
        /// </returns>
        int IComparable.CompareTo(object obj)
        {
            // The cast throws when obj is not a polygon, and a null obj reaches CompareTo(Polygon)
            // as null.
            return CompareTo((Polygon)obj);
        }

        /// <summary>
        ///     Compares this polygon to another.
        /// </summary>
        /// <param name="p">
        ///     A polygon to compare to this one for sorting purposes.
        /// </param>
        /// <returns>
        ///     Zero if the polygons are sortably identical, a negative number if this polygon is sortable before the object,
        ///     or a positive number if the object is sortable before this one.
        /// </returns>
        public int CompareTo(Polygon p)
        {
            // Dereferences p without a null check below, so p must not be null.
            if (ReferenceEquals(this, p)) return 0;

            Vector[] pts0, pts1;
            int cmp;

            pts0 = points;
            pts1 = p.points;
            // Orders first by vertex count, then vertex by vertex in sequence, giving an order
            // consistent with Equals.
            if (pts0.Length > pts1.Length) return 1;
            if (pts0.Length < pts1.Length) return -1;

            for (int i = 0; i < pts0.Length; i++)
            {
                cmp = pts0[i].CompareTo(pts1[i]);
                if (cmp != 0) return cmp;
            }

            return 0;
        }

        /// <summary>
        ///     The hash code of this polygon.
        /// </summary>
        /// <returns>
        ///     The hash code of this polygon.
        /// </returns>
        public override int GetHashCode()
        {
            int code = 0;

            // XOR ignores order, so equal polygons hash alike; duplicate vertices cancel in pairs,
            // e.g. two identical points contribute zero.
            foreach (Vector p in points)
                code ^= p.GetHashCode();
            
            return code;
        }

        /// <summary>
        ///     Converts this polygon to a string.
        /// </summary>
        /// <returns>
        ///     A string that represents this polygon.
        /// </returns>
        public override string ToString()
        {
            StringBuilder rtn = new StringBuilder();
            bool first = true;

            rtn.Append("{");
            // Output looks like {p0,p1,p2}; an empty polygon prints {}.
            foreach (Vector p in points)
            {
                if (!first) rtn.Append(",");
                else first = false;
                
                rtn.Append(p.ToString());
            }
            rtn.Append("}");
            return rtn.ToString();
        }
        #endregion

        #region Topology
        /// <summary>
        ///     Tests to see if some shape is contained inside this one.
        ///     Supports points, line segments, lines, rays,
        ///     circles, rectangles, and polygons.
        /// </summary>
        /// <param name="s">
        ///     A shape aside from rays or lines.
        /// </param>
        /// <returns>
        ///     True if some shape is contianed in this one, false otherwise.
        /// </returns>
        public bool Contains(IShape s)
        {
            // Rays and lines fall through to false; they are unbounded, so a bounded polygon never
            // holds them.
            if (s is Vector) return Contains((Vector)s);
            if (s is Segment) return Contains((Segment)s);
            if (s is Circle) return Contains((Circle)s);
            if (s is Rect) return Contains((Rect)s);
            if (s is Polygon) return Contains(s as Polygon);
            return false;
        }

        /// <summary>
        ///     Tests to see if a point is contained inside this polygon.
        /// </summary>
        /// <param name="p">
        ///     A point in shape space.
        /// </param>
        /// <returns>
        ///     True if this polygon contains the point, false otherwise.
        /// </returns>
        public bool Contains(Vector p)
        {
            // Cheap box rejection before the ray cast through the edge index.
            if (!BoundingRect.Contains(p)) return false;

            // Casts a horizontal ray toward +X from p; an odd number of edge crossings means p
            // lies inside, e.g. one crossing for a point in a square.
            Ray r = new Ray(p, p + new Vector(1, 0));
            Containers.ShapeRelationTester intersects = (IShape shape1, IShape shape2) =>
            {
                // The edge index asks about its partition boxes as well; a box can be crossed only
                // if its right side is at or past the ray start and its vertical span covers the
                // ray's Y.
                if (shape1 is Rect)
                {
                    Rect bb = (Rect)shape1;
                    return r.Point1.X <= bb.Right && r.Point1.Y >= bb.Top && r.Point1.Y <= bb.Bottom;
                }

                Vector a, b;
                Segment seg = (Segment)shape1;
                a = seg.Point1;
                b = seg.Point2;
                
                // An endpoint exactly on the ray is nudged up, so a vertex shared by two edges
                // counts once for edges that straddle it and zero or two times for edges that
                // touch it from one side, keeping the parity right.
                if (a.Y == r.Point1.Y && a.X >= r.Point1.X) a.Y += 0.0001;
                if (b.Y == r.Point1.Y && b.X >= r.Point1.X) b.Y += 0.0001;

                return r.IntersectsWith(new Segment(a, b));
            };
            var lineIntersectees = getEdgeContainer().FindIntersectsWith(r, null, intersects, null);
            // With no vertices the count is zero, so nothing is contained.
            return lineIntersectees.Count % 2 == 1;
        }

        /// <summary>
        ///     Tests to see if a line segment is contained inside this polygon.
        /// </summary>
        /// <param name="segment">
        ///     A line segment in shape space.
        /// </param>
        /// <returns>
        ///     True if this polygon contains the segment, false otherwise.
        /// </returns>
        public bool Contains(Segment segment)
        {
            if (!BoundingRect.Contains(segment)) return false;

            // Both ends inside is not enough for a concave polygon, so any crossing of the
            // boundary rejects the segment; one touching an edge is rejected too.
            if (Contains(segment.Point1) && Contains(segment.Point2))
            {
                foreach (Segment seg in getEdges())
                {
                    if (seg.IntersectsWith(segment)) return false;
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        ///     Tests to see if a circle is contained inside this polygon.
        /// </summary>
        /// <param name="circle">
        ///     A circle in shape space.
        /// </param>
        /// <returns>
        ///     True if this polygon contains the circle, false otherwise.
        /// </returns>
        public bool Contains(Circle circle)
        {
            if (!BoundingRect.Contains(circle)) return false;

            // Center inside plus no edge touching the circle means the whole circle lies inside.
            if (Contains(circle.Center))
            {
                foreach (Segment seg in getEdges())
                {
                    if (seg.IntersectsWith(circle)) return false;
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        ///     Tests to see if a rectangle is contained inside this polygon.
        /// </summary>
        /// <param name="rect">
        ///     A rectangle in shape space.
        /// </param>
        /// <returns>
        ///     True if this polygon contains the rectangle, false otherwise.
        /// </returns>
        public bool Contains(Rect rect)
        {
            if (!BoundingRect.Contains(rect)) return false;

            // All four corners inside and no edge crossing the rectangle; corners alone would miss
            // a concave notch.
            if (Contains(rect.Point1) && Contains(rect.Point2)
                && Contains(rect.Point3) && Contains(rect.Point4))
            {
                foreach (Segment seg in getEdges())
                {
                    if (seg.IntersectsWith(rect)) return false;
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        ///     Tests to see if another polygon is contained inside this one.
        /// </summary>
        /// <param name="poly">
        ///     Another polygon in shape space.
        /// </param>
        /// <returns>
        ///     True if this polygon contains the other one, false otherwise.
        /// </returns>
        public bool Contains(Polygon poly)
        {
            // Checking each edge of poly as a segment covers its whole boundary, which is enough
            // for a simple polygon.
            if (!BoundingRect.Contains(poly)) return false;

            foreach (Segment seg in poly.getEdges())
            {
                if (!Contains(seg)) return false;
            }
            return true;
        }

        /// <summary>
        ///     Tests to see if something intersects with this polygon.
        /// </summary>
        /// <param name="s">
        ///     A shape.
        /// </param>
        /// <returns>
        ///     True if some shape intersects this one, false otherwise.
        /// </returns>
        public bool IntersectsWith(IShape s)
        {
            // A point intersects exactly when it is contained.
            if (s is Vector) return Contains((Vector)s);
            if (s is Segment) return IntersectsWith((Segment)s);
            if (s is Ray) return IntersectsWith((Ray)s);
            if (s is Line) return IntersectsWith((Line)s);
            if (s is Circle) return IntersectsWith((Circle)s);
            if (s is Rect) return IntersectsWith((Rect)s);
            if (s is Polygon) return IntersectsWith(s as Polygon);
            return false;
        }

        /// <summary>
        ///     Tests to see if a line segment intersects with this polygon.
        /// </summary>
        /// <param name="segment">
        ///     A line segment.
        /// </param>
        /// <returns>
        ///     True if some shape intersects this one, false otherwise.
        /// </returns>
        public bool IntersectsWith(Segment segment)
        {
            // Bounding-circle rejection runs first; the two endpoint tests then catch a segment
            // lying wholly inside, which crosses no edge.
            if (!BoundingCircle.IntersectsWith(segment)) return false;

            if (Contains(segment.Point1)) return true;
            if (Contains(segment.Point2)) return true;

            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(segment)) return true;
            }
            return false;
        }

        /// <summary>
        ///     Tests to see if a ray intersects with this polygon.
        /// </summary>
        /// <param name="ray">
        ///     A ray.
        /// </param>
        /// <returns>
        ///     True if a ray intersects this polygon, false otherwise.
        /// </returns>
        public bool IntersectsWith(Ray ray)
        {
            if (!BoundingCircle.IntersectsWith(ray)) return false;

            // A ray starting inside may cross no edge only if the polygon were unbounded, but the
            // start test answers the common case without walking edges.
            if (Contains(ray.Point1)) return true;

            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(ray)) return true;
            }
            return false;
        }

        /// <summary>
        ///     Tests to see if a line intersects with this polygon.
        /// </summary>
        /// <param name="line">
        ///     A line.
        /// </param>
        /// <returns>
        ///     True if a line intersects this polygon, false otherwise.
        /// </returns>
        public bool IntersectsWith(Line line)
        {
            //If there's no intersection with the bounding circle, return
            //false early.
            if (!BoundingCircle.IntersectsWith(line)) return false;

            //Test all edges to see if they intersect with the given line.
            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(line)) return true;
            }
            return false;
        }

        /// <summary>
        ///     Tests to see if a circle intersects with this polygon.
        /// </summary>
        /// <param name="circle">
        ///     A circle.
        /// </param>
        /// <returns>
        ///     True if a circle intersects this polygon, false otherwise.
        /// </returns>
        public bool IntersectsWith(Circle circle)
        {
            if (!BoundingCircle.IntersectsWith(circle)) return false;

            // Covers full nesting either way, where no edge crosses the circle.
            if (Contains(circle) || circle.Contains(this)) return true;

            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(circle)) return true;
            }
            return false;
        }

        /// <summary>
        ///     Tests to see if a rectangle intersects with this polygon.
        /// </summary>
        /// <param name="rect">
        ///     A rectangle.
        /// </param>
        /// <returns>
        ///     True if a rectangle intersects this polygon, false otherwise.
        /// </returns>
        public bool IntersectsWith(Rect rect)
        {
            if (!BoundingRect.IntersectsWith(rect)) return false;

            // Covers full nesting either way, where no edge crosses the rectangle.
            if (Contains(rect) || rect.Contains(this)) return true;

            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(rect)) return true;
            }
            return false;
        }

        /// <summary>
        ///     Tests to see if another polygon intersects with this one.
        /// </summary>
        /// <param name="poly">
        ///     A polygon.
        /// </param>
        /// <returns>
        ///     True if another polygon intersects with this one, false otherwise.
        /// </returns>
        public bool IntersectsWith(Polygon poly)
        {
            if (!BoundingCircle.IntersectsWith(poly)) return false;

            // Covers nesting either way before checking boundary crossings edge by edge.
            if (Contains(poly) || poly.Contains(this)) return true;

            foreach (Segment seg in getEdges())
            {
                if (seg.IntersectsWith(poly)) return true;
            }
            return false;
        }

        /// <summary>
        /// Explicit implementation so the unsupported operation does not appear on the public
        /// surface.
        /// </summary>
        IShape IShape.FindIntersection(IShape s)
        {
            throw new NotSupportedException("Intersection type not supported.");
        }

        /// <summary>
        ///     The set of edges of this polygon that contain a point of a shape.
        /// </summary>
        /// <param name="pos">
        ///     A point in 2d space.
        /// </param>
        /// <returns>
        ///     The set of edges of this polygon that contain the point in shape space.
        /// </returns>
        public List<Segment> FindAt(IShape pos)
        {
            // Copies the container's results into a fresh list, so callers may modify it freely.
            return new List<Segment>(getEdgeContainer().FindAt(pos).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that contain a point of a shape.
        /// </summary>
        /// <param name="pos">
        ///     A point in 2d space.
        /// </param>
        /// <param name="contains">
        ///     A function to tell if a shape contains another one.
        /// </param>
        /// <param name="intersects">
        ///     A function to tell if a shape intersects another one.
        /// </param>
        /// <param name="equals">
        ///     A function to tell if a shape is equal to another one.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that contain the point in shape space,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindAt(IShape pos,
            Containers.ShapeRelationTester contains,
            Containers.ShapeRelationTester intersects,
            Containers.ShapeRelationTester equals)
        {
            // The three testers replace the container's default shape relations for this query.
            return new List<Segment>(getEdgeContainer().FindAt(pos, contains, intersects, equals).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that are a subset of a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that are a subset of a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindWithin(IShape area)
        {
            return new List<Segment>(getEdgeContainer().FindWithin(area).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that are a subset of a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <param name="contains">
        ///     A function to tell if a shape contains another one.
        /// </param>
        /// <param name="intersects">
        ///     A function to tell if a shape intersects another one.
        /// </param>
        /// <param name="equals">
        ///     A function to tell if a shape is equal to another one.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that are a subset of a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindWithin(IShape area,
            Containers.ShapeRelationTester contains,
            Containers.ShapeRelationTester intersects,
            Containers.ShapeRelationTester equals)
        {
            return new List<Segment>(getEdgeContainer().FindWithin(area, contains, intersects, equals).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that fully contain a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that fully contain a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindContains(IShape area)
        {
            return new List<Segment>(getEdgeContainer().FindContains(area).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that fully contain a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <param name="contains">
        ///     A function to tell if a shape contains another one.
        /// </param>
        /// <param name="intersects">
        ///     A function to tell if a shape intersects another one.
        /// </param>
        /// <param name="equals">
        ///     A function to tell if a shape is equal to another one.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that fully contain a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindContains(IShape area,
            Containers.ShapeRelationTester contains,
            Containers.ShapeRelationTester intersects,
            Containers.ShapeRelationTester equals)
        {
            return new List<Segment>(getEdgeContainer().FindContains(area, contains, intersects, equals).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that intersect with a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that intersect with a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindIntersectsWith(IShape area)
        {
            return new List<Segment>(getEdgeContainer().FindIntersectsWith(area).Positions);
        }

        /// <summary>
        ///     The set of edges of this polygon that intersect with a given shape.
        /// </summary>
        /// <param name="area">
        ///     A shape in 2d space.
        /// </param>
        /// <param name="contains">
        ///     A function to tell if a shape contains another one.
        /// </param>
        /// <param name="intersects">
        ///     A function to tell if a shape intersects another one.
        /// </param>
        /// <param name="equals">
        ///     A function to tell if a shape is equal to another one.
        /// </param>
        /// <returns>
        ///     <para>The set of edges of this polygon that intersect with a given shape,</para>
        ///     <para>or the empty set if none exists.</para>
        /// </returns>
        public List<Segment> FindIntersectsWith(IShape area,
            Containers.ShapeRelationTester contains,
            Containers.ShapeRelationTester intersects,
            Containers.ShapeRelationTester equals)
        {
            return new List<Segment>(getEdgeContainer().FindIntersectsWith(area, contains, intersects, equals).Positions);
        }

        /// <summary>
        ///     Gets the distance from this polygon to another shape.
        /// </summary>
        /// <param name="s">
        ///     A shape.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to another shape,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(IShape s)
        {
            if (s is Vector) return DistanceTo((Vector)s);
            if (s is Segment) return DistanceTo((Segment)s);
            if (s is Ray) return DistanceTo((Ray)s);
            if (s is Line) return DistanceTo((Line)s);
            if (s is Circle) return DistanceTo((Circle)s);
            if (s is Rect) return DistanceTo((Rect)s);
            if (s is Polygon) return DistanceTo(s as Polygon);

            // Unlike Contains and IntersectsWith, unknown shape types throw instead of returning a
            // default.
            throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to another shape.
        /// </summary>
        /// <param name="s">
        ///     A shape.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to another shape,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(IShape s)
        {
            if (s is Vector) return DistanceSquaredTo((Vector)s);
            if (s is Segment) return DistanceSquaredTo((Segment)s);
            if (s is Ray) return DistanceSquaredTo((Ray)s);
            if (s is Line) return DistanceSquaredTo((Line)s);
            if (s is Circle) return DistanceSquaredTo((Circle)s);
            if (s is Rect) return DistanceSquaredTo((Rect)s);
            if (s is Polygon) return DistanceSquaredTo(s as Polygon);

            // Same dispatch as DistanceTo; unknown shape types throw.
            throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        ///     Gets the distance from this polygon to a point.
        /// </summary>
        /// <param name="point">
        ///     A point.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a point,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Vector point)
        {
            // Inside counts as distance zero, so only outside points reach the edge scan.
            if (Contains(point)) return 0;
            // Starts at double.MaxValue, which a polygon without vertices returns unchanged.
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg in getEdges())
            {
                thisDist = seg.DistanceTo(point);
                // An exact zero cannot be beaten, so the scan stops early.
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a point.
        /// </summary>
        /// <param name="point">
        ///     A point.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a point,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Vector point)
        {
            if (Contains(point)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg in getEdges())
            {
                thisDist = seg.DistanceSquaredTo(point);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the distance from this polygon to a line segment.
        /// </summary>
        /// <param name="seg">
        ///     A segment.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a line segment,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Segment seg)
        {
            // Covers the case of a segment wholly inside, where every edge distance would be
            // positive.
            if (IntersectsWith(seg)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment line in getEdges())
            {
                thisDist = line.DistanceTo(seg);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a line segment.
        /// </summary>
        /// <param name="seg">
        ///     A segment.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a line segment,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Segment seg)
        {
            if (IntersectsWith(seg)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment line in getEdges())
            {
                thisDist = line.DistanceSquaredTo(seg);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the distance from this polygon to a ray.
        /// </summary>
        /// <param name="ray">
        ///     A ray.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a ray,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Ray ray)
        {
            if (IntersectsWith(ray)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment line in getEdges())
            {
                thisDist = line.DistanceTo(ray);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a ray.
        /// </summary>
        /// <param name="ray">
        ///     A ray.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a ray,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Ray ray)
        {
            if (IntersectsWith(ray)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment line in getEdges())
            {
                thisDist = line.DistanceSquaredTo(ray);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the distance from this polygon to a line.
        /// </summary>
        /// <param name="line">
        ///     A line.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a line,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Line line)
{
            // A line that misses the polygon is nearest at a vertex, so only the vertices are
            // scanned here instead of the edges.
            if (IntersectsWith(line)) return 0;
            double rtn = double.MaxValue, thisDist;

			foreach (Vector loc in points)
			{
				thisDist = loc.DistanceTo(line);
				if (thisDist == 0) return 0;
				else if (thisDist < rtn) rtn = thisDist;
			}

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a line.
        /// </summary>
        /// <param name="line">
        ///     A line.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a line,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Line line)
        {
            if (IntersectsWith(line)) return 0;
            double rtn = double.MaxValue, thisDist;

			foreach (Vector loc in points)
			{
				thisDist = loc.DistanceSquaredTo(line);
				if (thisDist == 0) return 0;
				else if (thisDist < rtn) rtn = thisDist;
			}

            return rtn;
        }

        /// <summary>
        ///     Gets the distance from this polygon to a circle.
        /// </summary>
        /// <param name="circle">
        ///     A circle.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a circle,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Circle circle)
        {
            // Distance to the center less the radius, clamped at zero once the circle reaches the
            // polygon; e.g. center 5 away with radius 2 gives 3.
            return Math.Max(DistanceTo(circle.Center) - circle.Radius, 0);
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a circle.
        /// </summary>
        /// <param name="circle">
        ///     A circle.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a circle,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Circle circle)
        {
            // Squares the plain distance, since subtracting the radius does not carry over to
            // squared values.
            double dist = DistanceTo(circle);
            return dist * dist;
        }

        /// <summary>
        ///     Gets the distance from this polygon to a rectangle.
        /// </summary>
        /// <param name="rect">
        ///     A rectangle.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to a rectangle,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Rect rect)
        {
            if (IntersectsWith(rect)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg in getEdges())
            {
                thisDist = seg.DistanceTo(rect);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to a rectangle.
        /// </summary>
        /// <param name="rect">
        ///     A rectangle.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to a rectangle,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Rect rect)
        {
            if (IntersectsWith(rect)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg in getEdges())
            {
                thisDist = seg.DistanceSquaredTo(rect);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the distance from this polygon to another one.
        /// </summary>
        /// <param name="poly">
        ///     A polygon.
        /// </param>
        /// <returns>
        ///     <para>The distance from this polygon to another one,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceTo(Polygon poly)
        {
            // Covers nesting either way, where the boundaries may be far apart but the shapes
            // overlap.
            if (IntersectsWith(poly)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg1 in getEdges())
            {
                thisDist = seg1.DistanceTo(poly);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }

        /// <summary>
        ///     Gets the squared distance from this polygon to another one.
        /// </summary>
        /// <param name="poly">
        ///     A polygon.
        /// </param>
        /// <returns>
        ///     <para>The squared distance from this polygon to another one,</para>
        ///     <para>or zero if they intersect.</para>
        /// </returns>
        public double DistanceSquaredTo(Polygon poly)
        {
            if (IntersectsWith(poly)) return 0;
            double rtn = double.MaxValue, thisDist;

            foreach (Segment seg in getEdges())
            {
                thisDist = seg.DistanceSquaredTo(poly);
                if (thisDist == 0) return 0;
                else if (thisDist < rtn) rtn = thisDist;
            }

            return rtn;
        }
        #endregion

        #region Cooridnate Transformations
        /// <summary>
        ///     Returns the translation of this polygon by the scalar in the direction of
        ///     a given translation vector.
        /// </summary>
        /// <param name="v">
        ///     A translation vector.
        /// </param>
        /// <returns>
        ///     The translation of this polygon in the direction of the given vector.
        /// </returns>
        public Polygon Translate(Vector v)
        {
            // Delegates to the scalar overload, which also holds the zero-offset shortcut.
            return Translate(v.X, v.Y);
        }

        /// <summary>
        ///     Returns the translation of this polygon by the x scalar in the x direction
        ///     and the y scalar in the y direction.
        /// </summary>
        /// <param name="x">
        ///     A scalar x component.
        /// </param>
        /// <param name="y">
        ///     A scalar y component.
        /// </param>
        /// <returns>
        ///     The translation of this polygon in the given scalar directions.
        /// </returns>
        public Polygon Translate(double x, double y)
        {
            // Returns the same instance for a zero offset, so callers cannot assume a new object.
            if (x == 0 && y == 0) return this;

            int pc = PointCount;
            // The clone only gives a correctly sized array; every slot is overwritten below.
            Vector[] newPts = points.Clone() as Vector[];

            int i;
            for (i = 0; i < pc; i++)
            {
                newPts[i] = new Vector(points[i].X + x, points[i].Y + y);
            }

            Polygon rtn = new Polygon(newPts);
            //Mostly the same cached values...
            rtn.cachedArea = this.cachedArea;
            rtn.cachedMOI = this.cachedMOI;
            rtn.cachedPerimeter = this.cachedPerimeter;
            //Many translated cached values...
            if (cachedCenter.HasValue) rtn.cachedCenter = cachedCenter.Value + new Vector(x, y);
            if (cachedCentroid.HasValue) rtn.cachedCentroid = cachedCentroid.Value + new Vector(x, y);
            // Positions shift by the offset while sizes and radii stay, e.g. moving by (2,3) moves
            // the box corner (0,0) to (2,3).
            if (cachedBoundingRect.HasValue) rtn.cachedBoundingRect = new Rect(cachedBoundingRect.Value.Location + new Vector(x, y), cachedBoundingRect.Value.Size);
            if (cachedBoundingCircle.HasValue) rtn.cachedBoundingCircle = new Circle(cachedBoundingCircle.Value.Center + new Vector(x, y), cachedBoundingCircle.Value.Radius);
            if (cachedCentroidalBoundingCircle.HasValue) rtn.cachedCentroidalBoundingCircle = new Circle(cachedCentroidalBoundingCircle.Value.Center + new Vector(x, y), cachedCentroidalBoundingCircle.Value.Radius);

            return rtn;
        }

        /// <summary>
        ///     Returns the scaling of this polygon by the scalar of a given scalar vector.
        /// </summary>
        /// <param name="v">
        ///     A scalar vector.
        /// </param>
        /// <returns>
        ///     The scaling of this polygon by the scalar of a given scalar vector.
        /// </returns>
        public Polygon Scale(Vector v)
        {
            return Scale(v.X, v.Y);
        }

        /// <summary>
        ///     Returns the scaling of this polygon by the given scalars.
        /// </summary>
        /// <param name="x">
        ///     A scalar x component.
        /// </param>
        /// <param name="y">
        ///     A scalar y component.
        /// </param>
        /// <returns>
        ///     The scaling of this polygon by the given scalars.
        /// </returns>
        public Polygon Scale(double x, double y)
        {
            // Returns the same instance for a unit scale.
            if (x == 1 && y == 1) return this;

            int pc = PointCount;
            Vector[] newPts = points.Clone() as Vector[];

            int i;
            for (i = 0; i < pc; i++)
            {
                newPts[i] = new Vector(points[i].X * x, points[i].Y * y);
            }

            Polygon rtn = new Polygon(newPts);
            // Area scales by x*y, e.g. 4 becomes 24 under scale (2,3); a negative factor flips the
            // sign, matching the flipped vertex order.
            if (cachedArea.HasValue) rtn.cachedArea = cachedArea.Value * x * y;
            // Scaling is about the origin, so the mean and the centroid scale component by
            // component; perimeter, moment and bounds are left to recompute.
            if (cachedCenter.HasValue) rtn.cachedCenter = Vector.ComponentMultiply(cachedCenter.Value, new Vector(x, y));
            if (cachedCentroid.HasValue) rtn.cachedCentroid = Vector.ComponentMultiply(cachedCentroid.Value, new Vector(x, y));
            return rtn;
        }

        /// <summary>
        ///     Returns the rotation of this polygon by a given angle
        ///     about the origin.
        /// </summary>
        /// <param name="rot">
        ///     An angle.
        /// </param>
        /// <returns>
        ///     The rotation of this polygon by the given angle about the origin.
        /// </returns>
        public Polygon Rotate(Angle rot)
        {
            return RotateAround(0, 0, rot);
        }

        /// <summary>
        ///     Returns the rotation of this polygon by the given angle
        ///     about a given point.
        /// </summary>
        /// <param name="point">
        ///     A point in 2d space.
        /// </param>
        /// <param name="rot">
        ///     An angle.
        /// </param>
        /// <returns>
        ///     The rotation of this polygon by the given angle about the given
        ///     point.
        /// </returns>
        public Polygon RotateAround(Vector point, Angle rot)
        {
            return RotateAround(point.X, point.Y, rot);
        }

        /// <summary>
        ///     Returns the rotation of this polygon by the given angle
        ///     about a given point.
        /// </summary>
        /// <param name="x">
        ///     The x-coordinate of the point in 2d space.
        /// </param>
        /// <param name="y">
        ///     The y-coordinate of the point in 2d space.
        /// </param>
        /// <param name="rot">
        ///     An angle.
        /// </param>
        /// <returns>
        ///     The rotation of this polygon by the given angle about the given
        ///     point.
        /// </returns>
        public Polygon RotateAround(double x, double y, Angle rot)
        {
            // Returns the same instance for a zero angle.
            if (rot == 0) return this;

            int pc = PointCount;
            Vector[] newPts = points.Clone() as Vector[];

            int i;
            for (i = 0; i < pc; i++)
            {
                newPts[i] = points[i].RotateAround(x, y, rot);
            }

            Polygon rtn = new Polygon(newPts);
            //Same values if rotation around same point
            rtn.cachedArea = this.cachedArea;
            rtn.cachedMOI = this.cachedMOI;
            rtn.cachedPerimeter = this.cachedPerimeter;
            // A pivot equal to the cached point leaves that point fixed; otherwise it is left to
            // recompute.
            if (cachedCenter.HasValue && cachedCenter.Value.X == x && cachedCenter.Value.Y == y)
                rtn.cachedCenter = this.cachedCenter;
            if (cachedCentroid.HasValue && cachedCentroid.Value.X == x && cachedCentroid.Value.Y == y)
                rtn.cachedCentroid = this.cachedCentroid;
            return rtn;
        }
        #endregion

        #region Properties
        /// <summary>
        ///     How many edges make up this polygon.
        /// </summary>
        public int EdgeCount { get { return PointCount; } }

        /// <summary>
        ///     An enumerable container to hold all of the edges that make up
        ///     this polygon.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Segment> Edges 
        {
            get
            {
                // A read-only wrapper over the cached edge array, so it shares the cache rather
                // than copying it.
                return Array.AsReadOnly(getEdges());
            }
        }

        /// <summary>
        ///     How many vertices make up this polygon.
        /// </summary>
        public int PointCount
        {
            get
            {
                return points.Length;
            }
        }

        /// <summary>
        ///     An enumerable container to hold all of the vertices of
        ///     this polygon.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Vector> Points 
        {
            get
            {
                // A read-only wrapper over the internal copy, so callers cannot change the
                // vertices through it.
                return Array.AsReadOnly(points);
            }
        }

        /// <summary>
        ///     Whether this polygon is an empty polygon.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Uses the vertex-wise equality, so any polygon with no vertices counts as empty,
                // not just the shared instance.
                return this == Empty;
            }
        }

        /// <summary>
        ///     The area of this polygon.
        /// </summary>
        public double Area
        {
            get
            {
                if (cachedArea.HasValue) return cachedArea.Value;

                double area = 0;
                // With no vertices the area stays zero and the modulo below is never reached.
                if (PointCount > 0)
                {
                    // Shoelace form x_j * (y_next - y_prev) summed over every vertex; positive for
                    // counterclockwise order in a Y-up frame, negative otherwise.
                    for(int i=1; i <= PointCount; ++i) {
            		    int j = i % PointCount,
            			k = (i+1) % PointCount;
            		    // E.g. unit square (0,0),(1,0),(1,1),(0,1) gives terms 1,1,0,0, so area
            		    // 2/2 = 1.
            		    area += (points[j].X * (points[k].Y - points[i - 1].Y));
                    }
                    area /= 2;
                }
                cachedArea = area;
                return area;
            }
        }

        /// <summary>
        ///     The moment of inertia of this polygon about its centroid
        ///     with a density of one.
        /// </summary>
        public double MomentOfInertia
        {
            get
            {
                if (cachedMOI.HasValue) return cachedMOI.Value;
                // Taken about the centroid, so Centroid is computed and cached first.
                cachedMOI = GetMOI(Centroid);
                return cachedMOI.Value;
            }
        }

        /// <summary>
        ///     Gets the moment of inertia around the point with unit mass.
        /// </summary>
        /// <param name="loc">
        ///     A point in space.
        /// </param>
        /// <returns>
        ///     The moment of inertia of this polygon around the given location.
        /// </returns>
        public double GetMOI(Vector loc)
        {
            double numerator = 0;
            double divisor = 0;
            // Sums per-triangle terms between loc and each edge, using the cross product as twice
            // the signed triangle area.
            for (int i = 0; i < PointCount; ++i)
            {
                int j = (i + 1) % PointCount;
                Vector u = points[i] - loc;
                Vector v = points[j] - loc;
                double xProductMag = Vector.CrossProduct(v, u);
                double xDotMag = v.MagnitudeSquared + Vector.DotProduct(v, u) + u.MagnitudeSquared;
                numerator += xProductMag * xDotMag;
                divisor += xProductMag;
            }

            // A polygon with no vertices or zero area gives a zero divisor here, producing NaN or
            // infinity.
            return numerator / (divisor * 6);
        }

        /// <summary>
        ///     The sum of the distances of all of the edges that make up
        ///     this polygon.
        /// </summary>
        public double Perimeter
        {
            get
            {
                if (cachedPerimeter.HasValue) return cachedPerimeter.Value;

                double ret = 0;
                // Includes the closing edge from the last point back to the first.
                foreach (Segment seg in getEdges())
                {
                    ret += seg.Length;
                }
                cachedPerimeter = ret;
                return ret;
            }
        }

        /// <summary>
        ///     Whether this polygon is a point.
        /// </summary>
        public bool IsPoint
        {
            get
            {
                return PointCount == 1;
            }
        }

        /// <summary>
        ///     Whether this polygon is a line segment.
        /// </summary>
        public bool IsLineSegment
        {
            get
            {
                // A single point also counts as a segment here.
                return IsPoint || PointCount == 2;
            }
        }

        /// <summary>
        ///    The center of mass of the point masses that this
        ///    polygon is made up of.
        /// </summary>
        public Vector Center
        {
            get
            {
                if (cachedCenter.HasValue) return cachedCenter.Value;
                // The plain mean of the vertices; for uneven vertex spacing it differs from
                // Centroid.
                cachedCenter = Vector.CenterOf(points);
                return cachedCenter.Value;
            }
        }

        /// <summary>
        ///     The center of mass that this
        ///     an object of this shape would have if
        ///     the shape had uniform density.
        /// </summary>
        public Vector Centroid
        {
            get
            {
                if (cachedCentroid.HasValue) return cachedCentroid.Value;

                Vector rtn = Vector.Empty;
                if (PointCount > 0)
                {
                    for (int i = 0; i < PointCount; ++i)
                    {
                        int j = (i + 1) % PointCount;
                        // Cross product of consecutive vertices, i.e. twice the signed area of the
                        // triangle with the origin.
                        double factor = points[i].X * points[j].Y - points[j].X * points[i].Y;
                        double vectorX = (points[i].X + points[j].X) * factor,
                            vectorY = (points[i].Y + points[j].Y) * factor;
                        rtn += new Vector(vectorX, vectorY);
                    }
                    // Divides by the signed Area, so vertex order cancels out; a zero-area polygon
                    // divides by zero here.
                    rtn /= (6 * Area);
                }

                cachedCentroid = rtn;
                return rtn;
            }
        }

        /// <summary>
        ///     The smallest rectangle that fits around this polygon.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                if (cachedBoundingRect.HasValue) return cachedBoundingRect.Value;

                // The box only bounds the vertices, which for straight edges also bounds the whole
                // shape.
                cachedBoundingRect = Rect.BoundPoints(points);
                return cachedBoundingRect.Value;
            }
        }

        /// <summary>
        ///     The smallest circle that fits around this polygon.
        /// </summary>
        public Circle BoundingCircle
        {
            get
            {
                if (cachedBoundingCircle.HasValue) return cachedBoundingCircle.Value;

                // Used as the cheaper first rejection in the IntersectsWith tests.
                cachedBoundingCircle = Circle.BoundPoints(points);
                return cachedBoundingCircle.Value;
            }
        }

        /// <summary>
        ///     The smallest circle centered at this polygon's centroid
        ///     that fits around this polygon.
        /// </summary>
        public Circle CentroidalBoundingCircle
        {
            get
            {
                if (cachedCentroidalBoundingCircle.HasValue) return cachedCentroidalBoundingCircle.Value;

                Vector centroid = this.Centroid;
                double maxDist = 0, currentDist;

                // Compares squared distances and takes one square root at the end.
                foreach (Vector v in points)
                {
                    currentDist = centroid.DistanceSquaredTo(v);
                    if (currentDist > maxDist) maxDist = currentDist;
                }
                maxDist = Math.Sqrt(maxDist);

                cachedCentroidalBoundingCircle = new Circle(centroid, maxDist);
                return cachedCentroidalBoundingCircle.Value;
            }
        }
        #endregion

        #region Private helper methods
        private void prepare(Vector[] points)
        {
            // Cloned so the polygon keeps its own array apart from the caller's.
            if (points != null) this.points = points.Clone() as Vector[];
            else this.points = new Vector[0];
        }

        private Segment[] getEdges()
        {
            if (edges == null)
            {
                int pointCount = PointCount;
                edges = new Segment[pointCount];
                if (pointCount > 0)
                {
                    // Edge i runs from point i to point i+1; the last closes the loop back to
                    // point 0, so a single point yields one zero-length edge.
                    for (int i = 0; i < pointCount - 1; i++)
                    {
                        edges[i] = new Segment(points[i], points[i + 1]);
                    }
                    edges[pointCount - 1] = new Segment(points[pointCount - 1], points[0]);
                }
            }
            return edges;
        }

        private Containers.IContainer<object, Segment> getEdgeContainer()
        {
            if (edgeContainer == null)
            {
                // Tree depth grows with log2 of the vertex count, e.g. 8 edges give depth 3; with
                // no vertices Math.Log yields negative infinity before the int cast.
                edgeContainer = new Containers.Dim2.BspTree<object, Segment>(
                    BoundingRect, (int)Math.Log((double)PointCount, 2));

                foreach (Segment seg in getEdges())
                {
                    edgeContainer.Add(null, seg);
                }
            }
            return edgeContainer;
        }
        #endregion

        #region Operators
        public static bool operator ==(Polygon p1, Polygon p2)
        {
            // Two nulls are equal; a null on the left only equals null.
            return ReferenceEquals(p1, null) ? ReferenceEquals(p2, null) : p1.Equals(p2);
        }
        public static bool operator !=(Polygon p1, Polygon p2)
        {
            return !(p1 == p2);
        }
        #endregion
    }
}
