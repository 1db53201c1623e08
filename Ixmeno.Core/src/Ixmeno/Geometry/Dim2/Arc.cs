using System;
using Ixmeno.Collections;
using Ixmeno.Serialization;
using Ixmeno.TreeData;

namespace Ixmeno.Geometry.Dim2
{
	/// <summary>A structure defining an arc or direction on the geometric plane.</summary>
	public struct Arc : IEquatable<Arc>, IComparable, IComparable<Arc>
	{
		/// <summary>A common instance of the empty arc.</summary>
		public static readonly Arc Empty = new Arc();

		/// <summary>The near direction of the arc.  The <c>Width</c> is measured from this direction.</summary>
		[Serial]
		public Direction NearEdge;
		/// <summary>The width in angles of the arc.</summary>
		[Serial]
		public Angle Width;

		/// <summary>Initializes a new instance of the <c>Arc</c> structure with the specified parameters.</summary>
		/// <param name="nearEdge">The near direction of the arc.</param>
		/// <param name="width">The width of the arc in angles.</param>
		public Arc( Direction nearEdge, Angle width )
		{
			NearEdge = nearEdge;
			Width = width;
		}

		/// <summary>
		/// Rebuilds an arc from a data tree. A Group is read by the keys NearEdge and Width. A List
		/// is read by position, with the near edge at index 0 and the width at index 1. Any other
		/// node kind throws a DeserializeException naming the node's path.
		/// </summary>
		public Arc( Serializer s, INode node, ProgressTracker progressTracker )
		{
			// Each branch assigns both fields or throws, because a struct constructor must assign
			// every field before it returns.
			if( node is Group ) {
				Group g = node as Group;
				NearEdge = (Direction) s.TreeDeserialize( g["NearEdge"], typeof( Direction ) );
				Width = (Angle) s.TreeDeserialize( g["Width"], typeof( Angle ) );
			} else if( node is List ) {
				List l = node as List;
				NearEdge = (Direction) s.TreeDeserialize( l[0], typeof( Direction ) );
				Width = (Angle) s.TreeDeserialize( l[1], typeof( Angle ) );
			} else
				throw new DeserializeException("Unable deserialize an Arc from the node at path \""+node.FullPath+"\".");
		}

		/// <summary>Determines whether an object is equal to this instance.</summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if the object is a Arc and equal to this instance; false otherwise.</returns>
		public override bool Equals( object obj )
			{ return obj is Arc && Equals( (Arc) obj ); }
		/// <summary>Determines whether the specified Arc is equal to this instance.</summary>
		/// <param name="a">The Arc to compare.</param>
		/// <returns>True if the specified Arc is equal to this instance; false otherwise.</returns>
		public bool Equals( Arc a )
			{ return NearEdge == a.NearEdge && Width == a.Width; }

		/// <summary>
		/// The argument is cast straight to Arc, so a null or a value of another type throws
		/// instead of yielding an ordering.
		/// </summary>
		int IComparable.CompareTo( object obj )
			{ return CompareTo( (Arc) obj ); }
		/// <summary>Compares the specified Arc to this instance.</summary>
		/// <param name="a">The Arc to compare to this instance.</param>
		/// <returns>1 if the instance if greater than the specified Arc; 0 if they are equal; -1 if the instance is less than the specified Arc.</returns>
		public int CompareTo( Arc a )
		{
			// Orders by NearEdge first and uses Width only to break ties. An arc with near edge 10
			// and width 90 sorts before one with near edge 20 and width 5. Both fields take part,
			// so a result of 0 agrees with Equals.
			if( NearEdge > a.NearEdge )
				return 1;
			if( NearEdge < a.NearEdge )
				return -1;
			if( Width > a.Width )
				return 1;
			if( Width < a.Width )
				return -1;
			return 0;
		}

		/// <summary>Returns a hash code for this instance, useful for algorithms like hashing.</summary>
		/// <returns>The hashcode for this instance.</returns>
		public override int GetHashCode()
			{ return NearEdge.GetHashCode() ^ Width.GetHashCode(); }

		/// <summary>Determines whether the arc contains the specified direction.</summary>
		/// <param name="d">The direction to test.</param>
		/// <returns>True if the direction is within this arc; false if it falls outside this arc.</returns>
		public bool Contains( Direction d )
			{ return NearEdge.DistanceTo( d - Width / 2 ) <= Width / 2; }
		/// <summary>Determines whether the arc contains the specified arc.</summary>
		/// <param name="a">The arc to test.</param>
		/// <returns>True if the arc is within this arc; false if it falls outside this arc.</returns>
		public bool Contains( Arc a )
			{ return Contains( a.NearEdge ) && Contains( a.FarEdge ) && (a.FarEdge == FarEdge || ! a.Contains( FarEdge )); }

		/// <summary>Gets whether the arc is a zero total area.</summary>
		public bool IsEmpty { get { return NearEdge.IsEmpty && Width.IsEmpty; } }
		/// <summary>Gets the FarEdge of the arc, which is the <c>NearEdge</c> plus the <c>Width</c>.</summary>
		public Direction FarEdge { get { return NearEdge + (Direction)Width; } }

		/// <summary>Compares two values for equality.  See <see cref="Equals" />.</summary>
		/// <param name="a1">The left-hand operand.</param>
		/// <param name="a2">The right-had operand.</param>
		/// <returns>True if the two Arcs are equal; false otherwise.</returns>
		public static bool operator==( Arc a1, Arc a2 )
			{ return a1.Equals( a2 ); }
		/// <summary>Compares two values for inequality.  See <see cref="Equals" />.</summary>
		/// <param name="a1">The left-hand operand.</param>
		/// <param name="a2">The right-had operand.</param>
		/// <returns>True if the two Arcs are unequal; false otherwise.</returns>
		public static bool operator!=( Arc a1, Arc a2 )
			{ return ! a1.Equals( a2 ); }
	}
}
