/*
 * Holds an axis-aligned rectangle as X, Y, Width and Height. Left, Top, Right and Bottom are
 * computed from those four fields, and Top is the smaller Y. Each shape query that takes an IShape
 * checks the runtime type and hands off to a typed overload. Those overloads do their work through
 * the derived corners Point1 to Point4 and edges Edge1 to Edge4, or by calling into the other
 * shape. Two constructors read a Rect back from XML or from a tree node, and each accepts three
 * layouts. Conversion members link the struct to System.Drawing rectangles and IntRect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixmeno.Serialization;
using Ixmeno.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Geometry.Dim2 {
	[AutoSerializable]
	public struct Rect : IBoundedShape, IShape, IEquatable<Rect>, IComparable, IComparable<Rect> {

		#region Constructors and Overrides

		public Rect(double X, double Y, double Width, double Height) {
			this.X=X;
			this.Y=Y;
			this.Width=Width;
			this.Height=Height;
		}
		public Rect(Vector loc, Vector size) {
			X=loc.X;
			Y=loc.Y;
			Width=size.X;
			Height=size.Y;
		}
		public Rect(RectangleF r) {
			X=r.X;
			Y=r.Y;
			Width=r.Width;
			Height=r.Height;
		}

		/// <summary>
		/// Tries three layouts in turn: X/Y/Width/Height, then Left/Right/Top/Bottom, then
		/// Location/Size. Any exception moves on to the next layout, and only the third failure
		/// becomes an XmlReadException.
		/// </summary>
		public Rect(Serializer s,System.Xml.XmlNode node,ProgressTracker progressTracker) {
			try {
				X=s.XmlDeserialize<double>(node, "X");
				Y=s.XmlDeserialize<double>(node, "Y");
				Width=s.XmlDeserialize<double>(node, "Width");
				Height=s.XmlDeserialize<double>(node, "Height");
			} catch {
				// Fields are zeroed before the edge setters run for two reasons. The first attempt
				// may have assigned some of them, and the Left and Top setters read Right and
				// Bottom, so a struct constructor needs every field assigned before those setters
				// are used.
				X=Y=Width=Height=0;
				try {
					Left=s.XmlDeserialize<double>(node, "Left");
					Right=s.XmlDeserialize<double>(node, "Right");
					Top=s.XmlDeserialize<double>(node, "Top");
					Bottom=s.XmlDeserialize<double>(node, "Bottom");
				} catch {
					try {
						Location=s.XmlDeserialize<Vector>(node, "Location");
						Size=s.XmlDeserialize<Vector>(node, "Size");
					} catch {
						throw new XmlReadException("Cannot read Rect from XmlNode \""+node.Name+"\".");
					}
				}
			}
		}

		/// <summary>
		/// A Group is matched by which keys are all present, using the same three layouts as the
		/// XML constructor. A List is read by position as X, Y, Width, Height. Any other node kind
		/// throws DeserializeException.
		/// </summary>
		public Rect(Serializer s,INode node,ProgressTracker progressTracker) {
			if(node is Group) {
				Group g=node as Group;
				if(g.Contains("X")&&g.Contains("Y")&&g.Contains("Width")&&g.Contains("Height")) {
					X=s.TreeDeserialize<double>(g["X"]);
					Y=s.TreeDeserialize<double>(g["Y"]);
					Width=s.TreeDeserialize<double>(g["Width"]);
					Height=s.TreeDeserialize<double>(g["Height"]);
				} else if(g.Contains("Left")&&g.Contains("Right")&&g.Contains("Top")&&g.Contains("Bottom")) {
					X=Y=Width=Height=0;
					Left=s.TreeDeserialize<double>(g["Left"]);
					Right=s.TreeDeserialize<double>(g["Right"]);
					Top=s.TreeDeserialize<double>(g["Top"]);
					Bottom=s.TreeDeserialize<double>(g["Bottom"]);
				} else if(g.Contains("Location")&&g.Contains("Size")) {
					X=Y=Width=Height=0;
					Location=s.TreeDeserialize<Vector>(g["Location"]);
					Size=s.TreeDeserialize<Vector>(g["Size"]);
				} else {
					throw new DeserializeException("Unable to read a Rect from node at path \""+node.FullPath+"\".");
				}
			} else if(node is List) {
				List l=node as List;
				X=s.TreeDeserialize<double>(l[0]);
				Y=s.TreeDeserialize<double>(l[1]);
				Width=s.TreeDeserialize<double>(l[2]);
				Height=s.TreeDeserialize<double>(l[3]);
			} else {
				throw new DeserializeException("Unable to read a Rect from node at path \""+node.FullPath+"\".");
			}
		}

		#endregion // Constructors and Overrides

		/// <summary>
		/// These four fields are the only stored state. Every edge, corner and size property is
		/// computed from them on each access.
		/// </summary>
		[Serial]
		public double X;
		[Serial]
		public double Y;
		[Serial]
		public double Width;
		[Serial]
		public double Height;

		public override bool Equals(object obj) {
			return obj is Rect&&Equals((Rect)obj);
		}

		/// <summary>
		/// Exact double comparison, so a rect with any NaN field is not equal to itself.
		/// </summary>
		public bool Equals(Rect r) {
			return X==r.X&&Y==r.Y&&Width==r.Width&&Height==r.Height;
		}

		/// <summary>
		/// Unboxes directly, so a non-Rect argument throws InvalidCastException and null throws
		/// NullReferenceException.
		/// </summary>
		int IComparable.CompareTo(object obj) {
			return CompareTo((Rect)obj);
		}

		/// <summary>
		/// Lexicographic order on X, then Y, then Width, then Height. For example, (1,5,0,0) sorts
		/// before (2,0,0,0) because X decides first.
		/// </summary>
		public int CompareTo(Rect r) {
			return X>r.X ? 1 :
				X<r.X ? -1 :
				Y>r.Y ? 1 :
				Y<r.Y ? -1 :
				Width>r.Width ? 1 :
				Width<r.Width ? -1 :
				Height>r.Height ? 1 :
				Height<r.Height ? -1 : 0;
		}

		/// <summary>
		/// XOR of the four field hashes, so rects that are equal under Equals always hash alike.
		/// </summary>
		public override int GetHashCode() {
			return X.GetHashCode()^Y.GetHashCode()^Width.GetHashCode()^Height.GetHashCode();
		}
		
		/// <summary>
		/// True only for exactly (0,0,0,0). A zero-size rect at any other location is not empty, so
		/// use IsPoint for that case.
		/// </summary>
		public bool IsEmpty { get { return Equals(Empty); } }

		public static readonly Rect Empty=new Rect(0, 0, 0, 0);

		public static readonly Rect Full=new Rect(0, 0, double.MaxValue, double.MaxValue);

		public static readonly Rect Infinite=new Rect(0, 0, double.PositiveInfinity, double.PositiveInfinity);

		/// <summary>
		/// The int casts truncate toward zero, so 1.7 becomes 1 and -1.7 becomes -1.
		/// </summary>
		public Rectangle ToRectangle() {
			return new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
		}

		public RectangleF ToRectangleF() {
			return new RectangleF((float)X, (float)Y, (float)Width, (float)Height);
		}

		public IntRect ToIntRect() {
			return new IntRect((int)X, (int)Y, (int)Width, (int)Height);
		}

		/// <summary>
		/// The setters run in the order written on a zeroed struct. Left and Top move X and Y, then
		/// Right and Bottom fix Width and Height against them. For example, (2,3,7,9) gives X=2,
		/// Y=3, Width=5, Height=6.
		/// </summary>
		public static Rect FromLTRB(double left, double top, double right, double bottom) {
			return new Rect() {
				Left=left, Top=top, Right=right, Bottom=bottom
			};
		}

		/// <summary>
		/// A single point gives a zero-size rect at that point. An empty array gives
		/// X=Y=double.MaxValue, and Width and Height become negative infinity because MinValue
		/// minus MaxValue overflows.
		/// </summary>
		public static Rect BoundPoints(params Vector[] points) {
			double minx=double.MaxValue,
				maxx=double.MinValue,
				miny=double.MaxValue,
				maxy=double.MinValue;
			foreach(Vector v in points) {
				if(v.X<minx)
					minx=v.X;
				if(v.X>maxx)
					maxx=v.X;
				if(v.Y<miny)
					miny=v.Y;
				if(v.Y>maxy)
					maxy=v.Y;
			}
			return Rect.FromLTRB(minx, miny, maxx, maxy);
		}

		public override string ToString() {
			return "{X="+X+",Y="+Y+",Width="+Width+",Height="+Height+"}";
		}

		/// <summary>
		/// Circle, Polygon and the other shape types get their own overloads. Any other IShape
		/// returns false instead of throwing.
		/// </summary>
		public bool Contains(IShape s) {
			if(s is Vector)
				return Contains((Vector)s);
			if(s is Segment)
				return Contains((Segment)s);
			if(s is Circle)
				return Contains((Circle)s);
			if(s is Rect)
				return Contains((Rect)s);
			if(s is Polygon)
				return Contains(s as Polygon);
			return false;
		}

		/// <summary>
		/// Half-open test: Left and Top are inclusive, Right and Bottom are exclusive. With
		/// (0,0,10,10), the point (0,0) is inside and (10,5) is not.
		/// </summary>
		public bool Contains(Vector p) {
			return p.X>=Left&&p.X<Right&&p.Y>=Top&&p.Y<Bottom;
		}

		public bool Contains(double X,double Y) {
			return X>=Left&&X<Right&&Y>=Top&&Y<Bottom;
		}

		/// <summary>
		/// Closed test on all four sides, unlike the point test, so a rect always contains itself.
		/// </summary>
		public bool Contains(Rect r) {
			return r.Left>=Left&&r.Right<=Right&&r.Top>=Top&&r.Bottom<=Bottom;
		}

		public bool Contains(Segment segment) {
			return Contains(segment.Point1)&&Contains(segment.Point2);
		}

		/// <summary>
		/// The circle's horizontal and vertical extents must fit within the same half-open bounds
		/// used for points.
		/// </summary>
		public bool Contains(Circle circle) {
			return circle.Center.X-circle.Radius>=Left&&
				circle.Center.X+circle.Radius<Right&&
				circle.Center.Y-circle.Radius>=Top&&
				circle.Center.Y+circle.Radius<Bottom;
		}

		public bool Contains(Polygon poly) {
			foreach(Vector p in poly.Points)
				if(!Contains(p))
					return false;
			return true;
		}

		/// <summary>
		/// A Vector counts as intersecting only when Contains accepts it, so a point on the Right
		/// or Bottom edge does not intersect.
		/// </summary>
		public bool IntersectsWith(IShape s) {
			if(s is Vector)
				return Contains((Vector)s);
			if(s is Segment)
				return IntersectsWith((Segment)s);
			if(s is Ray)
				return IntersectsWith((Ray)s);
			if(s is Line)
				return IntersectsWith((Line)s);
			if(s is Circle)
				return IntersectsWith((Circle)s);
			if(s is Rect)
				return IntersectsWith((Rect)s);
			if(s is Polygon)
				return IntersectsWith(s as Polygon);
			return false;
		}

		/// <summary>
		/// Closed overlap test, so rects that only touch along an edge or at a corner count as
		/// intersecting. For example, (0,0,10,10) and (10,0,5,5) intersect.
		/// </summary>
		public bool IntersectsWith(Rect rect) {
			return !(Right<rect.Left||
						Left>rect.Right||
						Bottom<rect.Top||
						Top>rect.Bottom);
		}

		/// <summary>
		/// An endpoint inside the rect or a crossing of any edge is a cheap pretest. When it
		/// passes, the final answer still comes from the infinite-line test.
		/// </summary>
		public bool IntersectsWith(Segment segment) {
			if(Contains(segment.Point1)||Contains(segment.Point2)||
				segment.IntersectsWith(Edge1)||segment.IntersectsWith(Edge2)||
				segment.IntersectsWith(Edge3)||segment.IntersectsWith(Edge4))
				return IntersectsWith(segment.Line);
			return false;
		}

		/// <summary>
		/// Same scheme as the segment test. Only the ray's start point is tested for containment,
		/// because Point2 is not an end of the ray.
		/// </summary>
		public bool IntersectsWith(Ray ray) {
			if(Contains(ray.Point1)||
				ray.IntersectsWith(Edge1)||ray.IntersectsWith(Edge2)||
				ray.IntersectsWith(Edge3)||ray.IntersectsWith(Edge4))
				return IntersectsWith(ray.Line);
			return false;
		}

		/// <summary>
		/// The line meets the rect exactly when it crosses at least one of the four edge segments.
		/// </summary>
		public bool IntersectsWith(Line line) {
			return line.IntersectsWith(Edge1)||line.IntersectsWith(Edge2)||
				line.IntersectsWith(Edge3)||line.IntersectsWith(Edge4);
		}

		public bool IntersectsWith(Circle circle) {
			return Contains(circle)||circle.Contains(this)||circle.IntersectsWith(Edge1)||circle.IntersectsWith(Edge2)||
				circle.IntersectsWith(Edge3)||circle.IntersectsWith(Edge4);
		}

		public bool IntersectsWith(Polygon poly) {
			return poly.IntersectsWith(this);
		}

		/// <summary>
		/// Circle and Polygon are not handled here and throw NotSupportedException, unlike Contains
		/// and IntersectsWith. A contained Vector is returned as the same object that was passed
		/// in.
		/// </summary>
		public IShape FindIntersection(IShape s) {
			if(s is Vector)
				return Contains((Vector)s) ? s : null;
			if(s is Segment)
				return FindIntersection((Segment)s);
			if(s is Ray)
				return FindIntersection((Ray)s);
			if(s is Line)
				return FindIntersection((Line)s);
			if(s is Rect)
				return FindIntersection((Rect)s);
			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// Takes the larger Left/Top and the smaller Right/Bottom of the two rects. Touching rects
		/// give a zero-width or zero-height result, and null comes back only when the two are
		/// strictly apart.
		/// </summary>
		public Rect? FindIntersection(Rect rect) {
			Rect? r=new Rect() {
				Left=Left>=rect.Left?Left:rect.Left,
				Right=Right<=rect.Right?Right:rect.Right,
				Top=Top>=rect.Top?Top:rect.Top,
				Bottom=Bottom<=rect.Bottom?Bottom:rect.Bottom
			};
			return (r. Value.Left>r. Value.Right||r. Value.Top>r. Value.Bottom)?(Rect?)null:r;
		}

		/// <summary>
		/// First clips the segment's infinite line to the rect, producing a chord. When exactly one
		/// end of the segment is inside, that end is paired with whichever chord end lies on the
		/// segment side. The first chord end is chosen if it is within the segment's length of both
		/// segment ends, and the other chord end is chosen otherwise.
		/// </summary>
		public Segment? FindIntersection(Segment segment) {
			Segment? s=FindIntersection(segment.Line);
			if(s.HasValue) {
				if(Contains(segment.Point1)) {
					if(Contains(segment.Point2)) { // both ends inside
						return segment;
					} else {
						double len=segment.LengthSquared;
						if(segment.Point1.DistanceSquaredTo(s.Value.Point1)<=len&&segment.Point2.DistanceSquaredTo(s.Value.Point1)<=len) {
							return new Segment(segment.Point1, s.Value.Point1);
						} else {
							return new Segment(segment.Point1, s.Value.Point2);
						}
					}
				} else if(Contains(segment.Point2)) {
					double len=segment.LengthSquared;
					if(segment.Point1.DistanceSquaredTo(s.Value.Point1)<=len&&segment.Point2.DistanceSquaredTo(s.Value.Point1)<=len) {
						return new Segment(segment.Point2, s.Value.Point1);
					} else {
						return new Segment(segment.Point2, s.Value.Point2);
					}
				} else if(segment.IntersectsWith(Edge1)||segment.IntersectsWith(Edge2)||
					segment.IntersectsWith(Edge3)||segment.IntersectsWith(Edge4)) {
					return s;
				}
			}
			return null;
		}

		public Segment? FindIntersection(Ray ray) {
			Segment? s=FindIntersection(ray.Line);
			if(s.HasValue) {
				if(Contains(ray.Point1)) {
					// The ray starts inside the rect, so it leaves through the chord end nearer
					// its direction point Point2.
					double dist1=ray.Point2.DistanceSquaredTo(s.Value.Point1), dist2=ray.Point2.DistanceSquaredTo(s.Value.Point2);
					if(dist1<dist2) {
						return new Segment(ray.Point1, s.Value.Point1);
					} else {
						return new Segment(ray.Point1, s.Value.Point2);
					}
				} else if(ray.IntersectsWith(Edge1)||ray.IntersectsWith(Edge2)||
					ray.IntersectsWith(Edge3)||ray.IntersectsWith(Edge4)) {
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// A vertical line is clipped by the top and bottom edges (Edge1 and Edge4), and a
		/// horizontal line by the left and right edges (Edge2 and Edge3). Any other line tries edge
		/// pairs in the order top, left, right, bottom, and the first edge hit becomes the chord's
		/// start.
		/// </summary>
		public Segment? FindIntersection(Line line) {
			Vector? e;
			if(line.IsVertical) {
				e=line.FindIntersection(Edge1);
				if(e.HasValue) {
					return new Segment(e.Value, line.FindIntersection(Edge4).Value);
				}
				return null;
			} else if(line.IsHorizontal) {
				e=line.FindIntersection(Edge2);
				if(e.HasValue) {
					return new Segment(e.Value, line.FindIntersection(Edge3).Value);
				}
				return null;
			} else {
				e=line.FindIntersection(Edge1);
				if(e.HasValue) {
					Vector? f=line.FindIntersection(Edge2);
					if(f.HasValue) {
						return new Segment(e.Value, f.Value);
					}
					f=line.FindIntersection(Edge3);
					if(f.HasValue) {
						return new Segment(e.Value, f.Value);
					}
					return new Segment(e.Value, line.FindIntersection(Edge4).Value);
				}
				e=line.FindIntersection(Edge2);
				if(e.HasValue) {
					Vector? f=line.FindIntersection(Edge3);
					if(f.HasValue) {
						return new Segment(e.Value, f.Value);
					}
					return new Segment(e.Value, line.FindIntersection(Edge4).Value);
				}

				e=line.FindIntersection(Edge3);
				if(e.HasValue) {
					return new Segment(e.Value, line.FindIntersection(Edge4).Value);
				}
				return null;
			}
		}

		public double DistanceTo(IShape s) {
			if(s is Vector)
				return DistanceTo((Vector)s);
			if(s is Segment)
				return DistanceTo((Segment)s);
			if(s is Ray)
				return DistanceTo((Ray)s);
			if(s is Line)
				return DistanceTo((Line)s);
			if(s is Circle)
				return DistanceTo((Circle)s);
			if(s is Rect)
				return DistanceTo((Rect)s);
			if(s is Polygon)
				return DistanceTo(s as Polygon);
			throw new NotSupportedException("DistanceTo type not supported.");
		}

		public double DistanceSquaredTo(IShape s) {
			if(s is Vector)
				return DistanceSquaredTo((Vector)s);
			if(s is Segment)
				return DistanceSquaredTo((Segment)s);
			if(s is Ray)
				return DistanceSquaredTo((Ray)s);
			if(s is Line)
				return DistanceSquaredTo((Line)s);
			if(s is Circle)
				return DistanceSquaredTo((Circle)s);
			if(s is Rect)
				return DistanceSquaredTo((Rect)s);
			if(s is Polygon)
				return DistanceSquaredTo(s as Polygon);
			throw new NotSupportedException("DistanceToSquared type not supported.");
		}

		/// <summary>
		/// Sorts the point into one of nine regions around the rect. Corner regions measure to the
		/// nearest corner, side regions measure straight across, and the inside gives 0. With
		/// (0,0,10,10), the point (-3,-4) is 5 from Point1 and (15,5) is 5 from the right side.
		/// </summary>
		public double DistanceTo(Vector point) {
			if(point.X<Left) {
				if(point.Y<Top) {
					return point.DistanceTo(Point1);
				} else if(point.Y<Bottom) {
					return Left-point.X;
				} else {
					return point.DistanceTo(Point3);
				}
			} else if(point.X<Right) {
				if(point.Y<Top) {
					return Top-point.Y;
				} else if(point.Y<Bottom) {
					return 0;
				} else {
					return point.Y-Bottom;
				}
			} else {
				if(point.Y<Top) {
					return point.DistanceTo(Point2);
				} else if(point.Y<Bottom) {
					return point.X-Right;
				} else {
					return point.DistanceTo(Point4);
				}
			}
		}

		/// <summary>
		/// Same region choice as DistanceTo(Vector), but squares the side distances and skips the
		/// square root.
		/// </summary>
		public double DistanceSquaredTo(Vector point) {
			if(point.X<Left) {
				if(point.Y<Top) {
					return point.DistanceSquaredTo(Point1);
				} else if(point.Y<Bottom) {
					return (Left-point.X)*(Left-point.X);
				} else {
					return point.DistanceSquaredTo(Point3);
				}
			} else if(point.X<Right) {
				if(point.Y<Top) {
					return (Top-point.Y)*(Top-point.Y);
				} else if(point.Y<Bottom) {
					return 0;
				} else {
					return (point.Y-Bottom)*(point.Y-Bottom);
				}
			} else {
				if(point.Y<Top) {
					return point.DistanceSquaredTo(Point2);
				} else if(point.Y<Bottom) {
					return (point.X-Right)*(point.X-Right);
				} else {
					return point.DistanceSquaredTo(Point4);
				}
			}
		}

		/// <summary>
		/// Returns 0 when either end is inside. Otherwise it takes the minimum of the segment's
		/// distances to the four edges, and a segment that crosses the rect reaches 0 through an
		/// edge.
		/// </summary>
		public double DistanceTo(Segment seg) {
			if(Contains(seg.Point1)||Contains(seg.Point2)) {
				return 0;
			}
			return Math.Min(Math.Min(seg.DistanceTo(Edge1), seg.DistanceTo(Edge2)), Math.Min(seg.DistanceTo(Edge3), seg.DistanceTo(Edge4)));
		}

		public double DistanceSquaredTo(Segment seg) {
			if(Contains(seg.Point1)||Contains(seg.Point2)) {
				return 0;
			}
			return Math.Min(Math.Min(seg.DistanceSquaredTo(Edge1), seg.DistanceSquaredTo(Edge2)),
				Math.Min(seg.DistanceSquaredTo(Edge3), seg.DistanceSquaredTo(Edge4)));
		}

		public double DistanceTo(Ray ray) {
			if(Contains(ray.Point1)||Contains(ray.Point2)) {
				return 0;
			}
			return Math.Min(Math.Min(ray.DistanceTo(Edge1), ray.DistanceTo(Edge2)), Math.Min(ray.DistanceTo(Edge3), ray.DistanceTo(Edge4)));
		}

		public double DistanceSquaredTo(Ray ray) {
			if(Contains(ray.Point1)||Contains(ray.Point2)) {
				return 0;
			}
			return Math.Min(Math.Min(ray.DistanceSquaredTo(Edge1), ray.DistanceSquaredTo(Edge2)), Math.Min(ray.DistanceSquaredTo(Edge3), ray.DistanceSquaredTo(Edge4)));
		}

		/// <summary>
		/// A line that misses a rect is nearest to the rect at one of its corners, so the four
		/// corner distances are enough.
		/// </summary>
		public double DistanceTo(Line line) {
			if(IntersectsWith(line)) {
				return 0;
			}
			return Math.Min(Math.Min(line.DistanceTo(Point1), line.DistanceTo(Point2)), Math.Min(line.DistanceTo(Point3), line.DistanceTo(Point4)));
		}

		public double DistanceSquaredTo(Line line) {
			if(IntersectsWith(line)) {
				return 0;
			}
			return Math.Min(Math.Min(line.DistanceSquaredTo(Point1), line.DistanceSquaredTo(Point2)), Math.Min(line.DistanceSquaredTo(Point3), line.DistanceSquaredTo(Point4)));
		}

		/// <summary>
		/// Clamped at 0, so a circle that overlaps the rect or encloses it gives 0.
		/// </summary>
		public double DistanceTo(Circle circle) {
			return Math.Max(DistanceTo(circle.Center)-circle.Radius, 0);
		}

		/// <summary>
		/// Squares the clamped distance, so overlapping shapes still give 0.
		/// </summary>
		public double DistanceSquaredTo(Circle circle) {
			double a=DistanceTo(circle);
			return a*a;
		}

		/// <summary>
		/// The first test places rect to the left of this rect, beside it, or to the right, and the
		/// second test places it above, level with it, or below. Corner cases measure corner to
		/// corner and side cases measure across the gap. For example, with this=(0,0,10,10) and
		/// rect=(20,20,5,5), rect falls in the lower-right case, and the distance from (20,20) to
		/// (10,10) is about 14.14.
		/// </summary>
		public double DistanceTo(Rect rect) {
			if(rect.Right<Left) {
				if(rect.Bottom<Top) {
					return rect.Point4.DistanceTo(Point1);
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return Left-rect.Right;
				} else {
					return rect.Point2.DistanceTo(Point3);
				}
			} else if(rect.Left<Right||rect.Right<Right) {
				if(rect.Bottom<Top) {
					return Top-rect.Bottom;
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return 0;
				} else {
					return rect.Top-Bottom;
				}
			} else {
				if(rect.Bottom<Top) {
					return rect.Point3.DistanceTo(Point2);
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return rect.Left-Right;
				} else {
					return rect.Point1.DistanceTo(Point4);
				}
			}
		}

		/// <summary>
		/// Uses the same case selection as DistanceTo(Rect) and returns the squared gaps.
		/// </summary>
		public double DistanceSquaredTo(Rect rect) {
			if(rect.Right<Left) {
				if(rect.Bottom<Top) {
					return rect.Point4.DistanceSquaredTo(Point1);
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return (Left-rect.Right)*(Left-rect.Right);
				} else {
					return rect.Point2.DistanceSquaredTo(Point3);
				}
			} else if(rect.Left<Right||rect.Right<Right) {
				if(rect.Bottom<Top) {
					return (Top-rect.Bottom)*(Top-rect.Bottom);
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return 0;
				} else {
					return (rect.Top-Bottom)*(rect.Top-Bottom);
				}
			} else {
				if(rect.Bottom<Top) {
					return rect.Point3.DistanceSquaredTo(Point2);
				} else if(rect.Top<Bottom||rect.Bottom<Bottom) {
					return (rect.Left-Right)*(rect.Left-Right);
				} else {
					return rect.Point1.DistanceSquaredTo(Point4);
				}
			}
		}

		public double DistanceTo(Polygon poly) {
			return poly.DistanceTo(this);
		}

		public double DistanceSquaredTo(Polygon poly) {
			return poly.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Moves each side outward by the given amount, so the size grows by twice the amount, and
		/// negative amounts shrink the rect. For example, (10,10,4,4).Inflate(1,2) gives (9,8,6,8).
		/// </summary>
		public Rect Inflate(double X,double Y) {
			return new Rect(this.X-X, this.Y-Y, Width+X*2, Height+Y*2);
		}

		public Rect Inflate(Vector s) {
			return Inflate(s.X, s.Y);
		}

		/// <summary>
		/// Smallest rect covering both. There is no special case for empty rects, so a union with
		/// Empty also stretches to include (0,0).
		/// </summary>
		public Rect Union(Rect rect) {
			return new Rect() {
				Left=Left<=rect.Left?Left:rect.Left,
				Right=Right>=rect.Right?Right:rect.Right,
				Top=Top<=rect.Top?Top:rect.Top,
				Bottom=Bottom>=rect.Bottom?Bottom:rect.Bottom
			};
		}

		/// <summary>
		/// Vector is a struct, so the method changes a copy and never the caller's value. The clamp
		/// range is closed, so Right and Bottom are reachable here even though Contains excludes
		/// them.
		/// </summary>
		public Vector ClampPoint(Vector point) {
			if(point.X<Left) {
				point.X=Left;
			} else if(point.X>Right) {
				point.X=Right;
			}
			if(point.Y<Top) {
				point.Y=Top;
			} else if(point.Y>Bottom) {
				point.Y=Bottom;
			}
			return point;
		}

		/// <summary>
		/// The corners are listed around the perimeter (top-left, top-right, bottom-right,
		/// bottom-left), not in numeric order.
		/// </summary>
		public Polygon ToPolygon() {
			return new Polygon(new Vector[] {
				Point1, Point2, Point4, Point3
			});
		}

		/// <summary>
		/// Width is computed from the old Right before X moves, so setting Left keeps Right fixed.
		/// Swapping these two lines would shift the whole rect instead.
		/// </summary>
		public double Left {
			set {
				Width=Right-value;
				X=value;
			}
			get {
				return X;
			}
		}
		/// <summary>
		/// Keeps X and changes only Width. A value below Left gives a negative Width.
		/// </summary>
		public double Right {
			set {
				Width=value-X;
			}
			get {
				return X+Width;
			}
		}
		/// <summary>
		/// Same order rule as Left: Height is computed from the old Bottom before Y changes, so
		/// Bottom stays fixed.
		/// </summary>
		public double Top {
			set {
				Height=Bottom-value;
				Y=value;
			}
			get {
				return Y;
			}
		}
		public double Bottom {
			set {
				Height=value-Y;
			}
			get {
				return Y+Height;
			}
		}
		public Vector Location {
			set {
				X=value.X;
				Y=value.Y;
			}
			get {
				return new Vector(X, Y);
			}
		}
		public Vector Size {
			set {
				Width=value.X;
				Height=value.Y;
			}
			get {
				return new Vector(Width, Height);
			}
		}
		/// <summary>
		/// Setting Center moves the rect and keeps its size.
		/// </summary>
		public Vector Center {
			set {
				X=value.X-(Width/2);
				Y=value.Y-(Height/2);
			}
			get {
				return new Vector(X+(Width/2), Y+(Height/2));
			}
		}
		public double Area {
			get {
				return Width*Height;
			}
		}
		public double Perimeter {
			get {
				return Width*2+Height*2;
			}
		}
		public bool IsPositive {
			get {
				return Width>0&&Height>0;
			}
		}
		/// <summary>
		/// Point1 to Point4 are top-left, top-right, bottom-left and bottom-right, in that order.
		/// </summary>
		public Vector Point1 {
			get {
				return new Vector(Left, Top);
			}
		}
		public Vector Point2 {
			get {
				return new Vector(Right, Top);
			}
		}
		public Vector Point3 {
			get {
				return new Vector(Left, Bottom);
			}
		}
		public Vector Point4 {
			get {
				return new Vector(Right, Bottom);
			}
		}
		/// <summary>
		/// Edge1 is the top edge, Edge2 the left, Edge3 the right and Edge4 the bottom. The
		/// edge-pair choices in FindIntersection(Line) depend on this mapping.
		/// </summary>
		public Segment Edge1 {
			get {
				return new Segment(Point1, Point2);
			}
		}
		public Segment Edge2 {
			get {
				return new Segment(Point3, Point1);
			}
		}
		public Segment Edge3 {
			get {
				return new Segment(Point2, Point4);
			}
		}
		public Segment Edge4 {
			get {
				return new Segment(Point4, Point3);
			}
		}
		/// <summary>
		/// The radius is the center-to-corner distance, so all four corners lie on the circle.
		/// </summary>
		public Circle BoundingCircle {
			get {
				return new Circle(Center, Center.DistanceTo(Point1));
			}
		}

		/// <summary>
		/// Also true for a point, because either zero dimension is enough.
		/// </summary>
		public bool IsLineSegment { get { return Width==0||Height==0; } }
		public bool IsPoint { get { return Width==0&&Height==0; } }

		Rect IBoundedShape.BoundingRect {
			get { return this; }
		}

		public static bool operator ==(Rect a,Rect b) {
			return a.Equals(b);
		}

		public static bool operator !=(Rect a,Rect b) {
			return !a.Equals(b);
		}
		public static explicit operator Rectangle(Rect r) { return r.ToRectangle(); }
		public static implicit operator RectangleF(Rect r) { return r.ToRectangleF(); }
		/// <summary>
		/// Goes through the RectangleF constructor by way of System.Drawing's implicit
		/// Rectangle-to-RectangleF conversion.
		/// </summary>
		public static implicit operator Rect(Rectangle r) { return new Rect(r); }
		public static implicit operator Rect(RectangleF r) { return new Rect(r); }
		public static implicit operator Rect(IntRect r) { return r.ToRectF(); }
		/// <summary>
		/// Explicit because ToIntRect truncates each field toward zero.
		/// </summary>
		public static explicit operator IntRect(Rect r) { return r.ToIntRect(); }
	}
}
