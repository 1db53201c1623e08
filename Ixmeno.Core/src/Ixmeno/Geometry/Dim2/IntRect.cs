using System;
using System.Drawing;
using System.Xml;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using RectangleF = System.Drawing.RectangleF;

namespace Ixmeno.Geometry.Dim2
{
	/// <summary>A structure defining an axis aligned rectangle with integer size and location values.</summary>
	[AutoSerializable]
	public struct IntRect : IEquatable<IntRect>, IComparable, IComparable<IntRect>
	{
		/// <summary>A common instance of an empty rectangle.</summary>
		public static readonly IntRect Empty = new IntRect( 0, 0, 0, 0 );
		/// <summary>A common instance of the rect representing the whole cartesian coordinate field.</summary>
		public static readonly IntRect Full = new IntRect( 0, 0, int.MaxValue, int.MaxValue );

		/// <summary>The X position of the rectangle.</summary>
		[Serial] public int X;
		/// <summary>The Y position of the rectangle.</summary>
		[Serial] public int Y;
		/// <summary>The width of the rectangle.</summary>
		[Serial] public int Width;
		/// <summary>The height of the rectangle.</summary>
		[Serial] public int Height;

		/// <summary>Initializes a new instance of the <c>IntRect</c> structure with the specified parameters.</summary>
		/// <param name="X">The X position of the rectangle.</param>
		/// <param name="Y">The Y position of the rectangle.</param>
		/// <param name="Width">The width of the rectangle.</param>
		/// <param name="Height">The height of the rectangle.</param>
		public IntRect( int X, int Y, int Width, int Height )
		{
			this.X = X;
			this.Y = Y;
			this.Width = Width;
			this.Height = Height;
		}
		/// <summary>Initializes a new instance of the <c>IntRect</c> structure with the specified parameters.</summary>
		/// <param name="p">The location of the rectangle.</param>
		/// <param name="s">The size of the rectangle.</param>
		public IntRect( Point p, Size s )
		{
			X = p.X;
			Y = p.Y;
			Width = s.Width;
			Height = s.Height;
		}
		/// <summary>Initializes a new instance of the <c>IntRect</c> structure with the specified parameters.</summary>
		/// <param name="r">The Rectangle to convert.</param>
		public IntRect( Rectangle r )
		{
			X = r.X;
			Y = r.Y;
			Width = r.Width;
			Height = r.Height;
		}
		/// <summary>Initializes a new instance of the <c>IntRect</c> structure by deserializing the specified parameters.</summary>
		/// <param name="s">The serializer to work with.</param>
		/// <param name="node">The XmlNode to deserialize.</param>
		/// <param name="progressTracker">The object that tracks the progress of deserialization.</param>
		public IntRect( Serializer s, System.Xml.XmlNode node, ProgressTracker progressTracker )
		{
			// Tries three XML layouts in order. The first is X, Y, Width and Height, then Left,
			// Right, Top and Bottom, then Location and Size. Any exception in one layout moves on
			// to the next. An XmlReadException is thrown only when all three fail.
			try {
				X = (int) s.XmlDeserialize( node, "X", typeof( int ) );
				Y = (int) s.XmlDeserialize( node, "Y", typeof( int ) );
				Width = (int) s.XmlDeserialize( node, "Width", typeof( int ) );
				Height = (int) s.XmlDeserialize( node, "Height", typeof( int ) );
			} catch {
				// Every field must be assigned before property setters can be called on this
				// struct. Zeroing also drops values that a partly read first layout left behind.
				// The side setters below build Width and Height from these zeros.
				X = 0; Y = 0; Width = 0; Height = 0;
				try {
					// Each side setter keeps the opposite side fixed, so the four reads give the
					// right rectangle in either order. Starting from zero, Left 10 gives X 10 and
					// Width -10, and then Right 30 gives Width 20.
					Left = (int) s.XmlDeserialize( node, "Left", typeof( int ) );
					Right = (int) s.XmlDeserialize( node, "Right", typeof( int ) );
					Top = (int) s.XmlDeserialize( node, "Top", typeof( int ) );
					Bottom = (int) s.XmlDeserialize( node, "Bottom", typeof( int ) );
				} catch {
					try {
						Location = (Point) s.XmlDeserialize( node, "Location", typeof( Point ) );
						Size = (Size) s.XmlDeserialize( node, "Size", typeof( Size ) );
					} catch {
						throw new Xml.XmlReadException( "Cannot read IntRect from XmlNode \""+node.Name+"\"." );
					}
				}
			}
		}
		/// <summary>
		/// Picks the layout by which keys the Group holds rather than by catching failures. The
		/// order matches the XML reader: X, Y, Width and Height first, then the four sides, then
		/// Location and Size. A List is read by position as X, Y, Width, Height. Any other node, or
		/// a Group matching no layout, throws a DeserializeException with the node's path.
		/// </summary>
		public IntRect( Serializer s, INode node, ProgressTracker progressTracker )
		{
			if( node is Group ) {
				Group g = node as Group;
				if( g.Contains( "X" ) && g.Contains( "Y" ) && g.Contains( "Width" ) && g.Contains( "Height" ) ) {
					X = (int) s.TreeDeserialize( g["X"], typeof( int ) );
					Y = (int) s.TreeDeserialize( g["Y"], typeof( int ) );
					Width = (int) s.TreeDeserialize( g["Width"], typeof( int ) );
					Height = (int) s.TreeDeserialize( g["Height"], typeof( int ) );
				} else if( g.Contains( "Left" ) && g.Contains( "Right" ) && g.Contains( "Top" ) && g.Contains( "Bottom" ) ) {
					// Zeroed for the same reason as in the XML reader. The fields must be assigned
					// before the side setters run, and those setters read Right and Bottom from
					// them.
					X = 0; Y = 0; Width = 0; Height = 0;
					Left = (int) s.TreeDeserialize( g["Left"], typeof( int ) );
					Right = (int) s.TreeDeserialize( g["Right"], typeof( int ) );
					Top = (int) s.TreeDeserialize( g["Top"], typeof( int ) );
					Bottom = (int) s.TreeDeserialize( g["Bottom"], typeof( int ) );
				} else if( g.Contains( "Location" ) && g.Contains( "Size" ) ) {
					X = 0; Y = 0; Width = 0; Height = 0;
					Location = (Point) s.TreeDeserialize( g["Location"], typeof( Point ) );
					Size = (Size) s.TreeDeserialize( g["Size"], typeof( Size ) );
				} else
					throw new DeserializeException("Unable to read a IntRect from node at path \""+node.FullPath+"\".");
			} else if( node is List ) {
				List l = node as List;
				X = (int) s.TreeDeserialize( l[0], typeof( int ) );
				Y = (int) s.TreeDeserialize( l[1], typeof( int ) );
				Width = (int) s.TreeDeserialize( l[2], typeof( int ) );
				Height = (int) s.TreeDeserialize( l[3], typeof( int ) );
			} else
				throw new DeserializeException("Unable to read a IntRect from node at path \""+node.FullPath+"\".");
		}

		/// <summary>Determines whether an object is equal to this instance.</summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if the object is a Rect and equal to this instance; false otherwise.</returns>
		public override bool Equals( object obj )
			{ return obj is IntRect && Equals( (IntRect) obj ); }
		/// <summary>Determines whether the specified Rect is equal to this instance.</summary>
		/// <param name="r">The Rect to compare.</param>
		/// <returns>True if the specified Rect is equal to this instance; false otherwise.</returns>
		public bool Equals( IntRect r )
			{ return X == r.X && Y == r.Y && Width == r.Width && Height == r.Height; }

		/// <summary>
		/// The argument is cast straight to IntRect, so a null or a value of another type throws.
		/// </summary>
		int IComparable.CompareTo( object obj )
			{ return CompareTo( (IntRect) obj ); }
		/// <summary>Compares the specified Rect to this instance.</summary>
		/// <param name="r">The Rect to compare to this instance.</param>
		/// <returns>1 if the instance if greater than the specified Rect; 0 if they are equal; -1 if the instance is less than the specified Rect.</returns>
		public int CompareTo( IntRect r )
		{
			// Compares X, then Y, then Width, then Height, using each later field only to break
			// ties. All four fields take part, so a result of 0 agrees with Equals.
			if( X > r.X )
				return 1;
			if( X < r.X )
				return -1;
			if( Y > r.Y )
				return 1;
			if( Y < r.Y )
				return -1;
			if( Width > r.Width )
				return 1;
			if( Width < r.Width )
				return -1;
			if( Height > r.Height )
				return 1;
			if( Height < r.Height )
				return -1;
			return 0;
		}

		/// <summary>Returns a hash code for this instance, useful for algorithms like hashing.</summary>
		/// <returns>The hashcode for this instance.</returns>
		public override int GetHashCode()
			{ return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode(); }

		/// <summary>Gets whether the rectangle is a zero total area.</summary>
		public bool IsEmpty { get { return Equals( Empty ); } }

		/// <summary>Convertes the <c>IntRect</c> to a .Net <c>Rectangle</c> equivalent.</summary>
		/// <returns>The rectangle.</returns>
		public Rectangle ToRectangle() { return new Rectangle( X, Y, Width, Height ); }
		/// <summary>Convertes the <c>IntRect</c> to a .Net <c>RectangleF</c> equivalent.</summary>
		/// <returns>The rectangle.</returns>
		public RectangleF ToRectangleF() { return new RectangleF( X, Y, Width, Height ); }
		/// <summary>Convertes the <c>IntRect</c> to a <c>Rect</c> equivalent.</summary>
		/// <returns>The rectangle.</returns>
		public Rect ToRectF() { return new Rect( X, Y, Width, Height ); }

		/// <summary>Returns a string representation of this instance.</summary>
		/// <returns>A string representation of this instance.</returns>
		public override string ToString()
			{ return "{X="+X+",Y="+Y+",Width="+Width+",Height="+Height+"}"; }

		/// <summary>Determines whether the rectangle contains the specified point.</summary>
		/// <param name="p">The point to test.</param>
		/// <returns>True if the point is within this rectangle; false if it falls outside this rectangle.</returns>
		public bool Contains( Point p )
			{ return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom; }
		/// <summary>Determines whether the rectangle contains the specified point.</summary>
		/// <param name="X">The X position of the point to test.</param>
		/// <param name="Y">The Y position of the point to test.</param>
		/// <returns>True if the point is within this rectangle; false if it falls outside this rectangle.</returns>
		public bool Contains( int X, int Y )
			{ return X >= Left && X < Right && Y >= Top && Y < Bottom; }
		/// <summary>Determines whether the rectangle contains the specified rectnagle.</summary>
		/// <param name="r">The rectangle to test.</param>
		/// <returns>True if the rectangle is within this rectangle; false if it falls outside this rectangle.</returns>
		public bool Contains( IntRect r )
			{ return r.Left >= Left && r.Right <= Right && r.Top >= Top && r.Bottom <= Bottom; }

		/// <summary>Determines whether this rectangle intersects with the specified rectangle.</summary>
		/// <param name="rect">The rectangle to test.</param>
		/// <returns>True if the rectangle intersects with this rectangle; false otherwise.</returns>
		public bool IntersectsWith( IntRect rect )
			{ return Right >= rect.Left && Left <= rect.Right && Bottom >= rect.Top && Top <= rect.Bottom; }
		/// <summary>Finds the intersection rectangle of the two rectangles.</summary>
		/// <param name="rect">The rectangle to intersect with.</param>
		/// <returns>A new rectangle representing the intersection.</returns>
		public IntRect FindIntersection( IntRect rect )
			{ return new IntRect {
				Left	= Left >= rect.Left ? Left : rect.Left,
				Right	= Right <= rect.Right ? Right : rect.Right,
				Top		= Top >= rect.Top ? Top : rect.Top,
				Bottom	= Bottom <= rect.Bottom ? Bottom : rect.Bottom
			}; }

		/// <summary>Inflates the rectangle by the specified amount.</summary>
		/// <param name="x">How much to inflate by X.</param>
		/// <param name="y">How much to inflate by Y.</param>
		/// <returns>The inflated rectangle.</returns>
		public IntRect Inflate( int x, int y )
			{ return new IntRect( X-x, Y-y, Width+x*2, Height+y*2 ); }
		/// <summary>Inflates the rectangle by the specified amount.</summary>
		/// <param name="s">How much to inflate by.</param>
		/// <returns>The inflated rectangle.</returns>
		public IntRect Inflate( Size s )
			{ return Inflate( s.Width, s.Height ); }

		/// <summary>Unites the rectangle with the specified rectangle.</summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns>The combined rectangle.</returns>
		public IntRect Union( IntRect rect )
			{ return new IntRect {
				Left	= Left <= rect.Left ? Left : rect.Left,
				Right	= Right >= rect.Right ? Right : rect.Right,
				Top		= Top <= rect.Top ? Top : rect.Top,
				Bottom	= Bottom >= rect.Bottom ? Bottom : rect.Bottom
			}; }

		/// <summary>Gets the left position of the rectangle.</summary>
		public int Left {
			get { return X; }
			// Moves the left edge while keeping Right fixed, so Width must be taken from the old
			// Right before X changes. With X 5 and Width 10, setting Left to 8 gives Width 7 and X
			// 8, and Right stays 15. Swapping these two lines would leave Width 10 and move Right
			// to 18.
			set {
				Width = Right - value;
				X = value;
			}
		}
		/// <summary>Gets the right position of the rectangle.</summary>
		public int Right {
			get { return X + Width; }
			// Keeps Left fixed and changes only Width. A value left of X gives a negative Width,
			// and the Bottom setter behaves the same way for Height.
			set { Width = value - X; }
		}
		/// <summary>Gets the top position of the rectangle.</summary>
		public int Top {
			get { return Y; }
			// Follows the same rule as Left: Height comes from the old Bottom before Y moves, so
			// Bottom stays put.
			set {
				Height = Bottom - value;
				Y = value;
			}
		}
		/// <summary>Gets the bottom position of the rectangle.</summary>
		public int Bottom {
			get { return Y + Height; }
			set { Height = value - Y; }
		}
		/// <summary>Gets the position of the rectangle.</summary>
		public Point Location {
			get { return new Point( X, Y ); }
			// Moves the rectangle without resizing it, so Right and Bottom shift with it.
			set {
				X = value.X;
				Y = value.Y;
			}
		}
		/// <summary>Gets the size of the rectangle.</summary>
		public Size Size {
			get { return new Size( Width, Height ); }
			// Resizes about the fixed top-left corner, so only Right and Bottom move.
			set {
				Width = value.Width;
				Height = value.Height;
			}
		}
		/// <summary>Gets the center point of the rectangle.</summary>
		public Point Center {
			// Integer division truncates toward zero, so X 0 and Width 5 give a center X of 2. The
			// setter subtracts the same half width, so a center that is set and then read back
			// returns the same point. For odd sizes the edges sit half a unit off that center.
			get { return new Point( X + Width/2, Y + Height/2 ); }
			set {
				X = value.X - Width/2;
				Y = value.Y - Height/2;
			}
		}
		/// <summary>Gets the total area of the rectangle.</summary>
		public int Area { get { return Width * Height; } }
		/// <summary>Gets the total perimeter of the rectangle.</summary>
		public int Perimeter { get { return Width*2 + Height*2; } }
		/// <summary>Gets whether the width and height are positive and greater than zero.</summary>
		public bool IsPositive { get { return Width > 0 && Height > 0; } }

		/// <summary>Gets the top left point of the rectangle.</summary>
		public Point Point1 { get { return new Point( Left, Top ); } }
		/// <summary>Gets the top right point of the rectangle.</summary>
		public Point Point2 { get { return new Point( Right, Top ); } }
		/// <summary>Gets the bottom left point of the rectangle.</summary>
		public Point Point3 { get { return new Point( Left, Bottom ); } }
		/// <summary>Gets the bottom right point of the rectangle.</summary>
		public Point Point4 { get { return new Point( Right, Bottom ); } }

		/// <summary>Creates a rectangle from the specified sides.</summary>
		/// <param name="left">The left side</param>
		/// <param name="top">The top side.</param>
		/// <param name="right">The right side.</param>
		/// <param name="bottom">The bottom side.</param>
		/// <returns>The created rectangle.</returns>
		public static IntRect FromLTRB( int left, int top, int right, int bottom ) 
			{ return new IntRect {
				Left	= left,
				Right	= right,
				Top		= top,
				Bottom	= bottom
			}; }

		/// <summary>Compares two values for equality.  See <see cref="Equals" />.</summary>
		/// <param name="a">The left-hand operand.</param>
		/// <param name="b">The right-had operand.</param>
		/// <returns>True if the two Rects are equal; false otherwise.</returns>
		public static bool operator==( IntRect a, IntRect b )
			{ return a.Equals( b ); }
		/// <summary>Compares two values for inequality.  See <see cref="Equals" />.</summary>
		/// <param name="a">The left-hand operand.</param>
		/// <param name="b">The right-had operand.</param>
		/// <returns>True if the two Rects are unequal; false otherwise.</returns>
		public static bool operator!=( IntRect a, IntRect b )
			{ return ! a.Equals( b ); }

		/// <summary>Implicity converts an IntRect to a .Net rectangle.</summary>
		/// <param name="r">The IntRect.</param>
		/// <returns>The resulting rectangle.</returns>
		public static implicit operator Rectangle( IntRect r )
			{ return r.ToRectangle(); }
		/// <summary>Implicity converts an IntRect to a .Net RectangleF.</summary>
		/// <param name="r">The IntRect.</param>
		/// <returns>The resulting RectangleF.</returns>
		public static implicit operator RectangleF( IntRect r )
			{ return r.ToRectangleF(); }

		/// <summary>Implicity converts a .Net rectangle to an IntRect.</summary>
		/// <param name="r">The rectangle.</param>
		/// <returns>The resulting IntRect.</returns>
		public static implicit operator IntRect( Rectangle r )
			{ return new IntRect( r ); }
		/// <summary>Explicity converts a .Net RectangleF to an IntRect.</summary>
		/// <param name="r">The rectangle.</param>
		/// <returns>The resulting IntRect.</returns>
		public static explicit operator IntRect( RectangleF r )
			{ return new IntRect( Rectangle.Truncate( r ) ); }
	}
}
