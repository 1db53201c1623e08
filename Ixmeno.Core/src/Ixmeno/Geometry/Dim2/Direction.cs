using System;
using Ixmeno.Serialization;
using System.Xml;
using System.Globalization;
using Ixmeno.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Geometry.Dim2
{
	/// <summary>
	/// A measure of clockwise rotation in radians on the cartesian plane, where up is 0 radians,
	/// and to the left is pi/2. Can be bounded between -pi and pi so all values have a unique
	/// representation.
	/// </summary>
	public struct Direction : IGenericSerializable, IEquatable<Direction>, IComparable, IComparable<Direction>
	{
		public static readonly double MinValue = -System.Math.PI;
		public static readonly double MaxValue = +System.Math.PI;
		
		/// <summary>
		/// Zero radians, which is also "up". IsEmpty is true for every direction equal to 0, not
		/// only this one.
		/// </summary>
		public static readonly Direction Empty = new Direction();

		/// <summary>
		/// Creates a direction from a double representing radians.
		/// </summary>
		public Direction(double direction) {
			this.direction = direction;
			// Maps into [-pi, pi), with pi itself excluded. For example, 4 becomes 4 - 2pi ≈
			// -2.283, and pi becomes -pi.
			boundAngle();
		}
		
		/// <summary>
		/// Deserializes a Direction from an XML file.
		/// </summary>
		public Direction(Serializer s, XmlNode node, ProgressTracker progressTracker) {
			string inner = node.InnerText;
			// A trailing "d" means degrees, while "r" or no suffix means radians. Parsing uses the
			// invariant culture.
			if(inner.EndsWith("d"))
				this = Direction.FromDegrees(double.Parse(inner.Substring(0, inner.Length-1), CultureInfo.InvariantCulture));
			else if(inner.EndsWith("r"))
				this = (Direction)double.Parse(inner.Substring(0, inner.Length-1), CultureInfo.InvariantCulture);
			else
				this = (Direction)double.Parse(inner, CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Creates a direction from a tree node.
		/// </summary>
		public Direction(Serializer s, INode node, ProgressTracker progressTracker) {
			string inner = (string)s.TreeDeserialize(node, typeof(string));
			if(inner.EndsWith("d"))
				this = FromDegrees(double.Parse(inner.Substring(0, inner.Length-1), CultureInfo.InvariantCulture));
			else if(inner.EndsWith("r"))
				this = (Direction)double.Parse(inner.Substring(0, inner.Length-1), CultureInfo.InvariantCulture);
			else
				this = (Direction)double.Parse(inner, CultureInfo.InvariantCulture);
		}

		public Direction(Serializer s, SerialReader stream, ProgressTracker progressTracker) {
			// Assigns the field directly without bounding, so the stored value is kept exactly as
			// read.
			direction = s.GenericDeserialize<double>(stream, "");
		}
		
		public override bool Equals(object obj) {
			return (obj is Direction) && this.Equals((Direction)obj);
		}
		
		public bool Equals(Direction d) {
			// Exact comparison. Bounding gives each angle one form, for example pi is stored as
			// -pi.
			return direction == d.direction;
		}
		
		int IComparable.CompareTo(object obj)  {
			// A non-Direction argument throws InvalidCastException.
			return CompareTo((Direction)obj);
		}
		
		public int CompareTo(Direction d) {
			// Orders by raw radians in [-pi, pi), not by distance from up.
			if(direction > d.direction) return 1;
			if(direction < d.direction) return -1;
			return 0;
		}
		
		public override int GetHashCode() {
			return direction.GetHashCode();
		}
		
		/// <summary>
		/// Gets the absolute angle difference between two directions.
		/// </summary>
		public Angle DistanceTo(Direction d) {
			// Returns the shorter of the two arcs, in [0, pi]. For 3 and -3, dif is 6 and the
			// result is 2pi - 6 ≈ 0.283.
			double dif = Math.Abs(direction - d.direction);
			double compDif = 2*Math.PI - dif;
			return (Angle)Math.Abs((dif <= compDif) ? dif : compDif);
		}
		
		public Direction RotateToward(Direction d, Angle amount) {
			// The result is bounded again by the implicit conversion, so crossing -pi/pi wraps
			// around.
			if((double)DistanceTo(d) <= (double)amount)
				return d;
			if(direction >= d.direction) {
				// take the shorter path
				if(direction - d.direction > Math.PI)
					return direction + (double)amount;
				else
					return direction - (double)amount;
			}
			else {
				// take the shorter path
				if(d.direction - direction > Math.PI)
					return direction - (double)amount;
				else
					return direction + (double)amount;
			}
		}

		public double ToDegrees() {
			return direction * 360 / (2*Math.PI);
		}
		
		// transforms the direction into a render direction, where positive rotates
		// down and left instead of up and right
		public Direction ToRenderable() {
			// Negating and adding pi, then bounding. For example, 0 becomes pi, which is stored as
			// -pi.
			return -direction + Math.PI;
		}
		
		public bool IsEmpty {
			get { return direction == 0; }
		}
		
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			s.GenericSerialize(stream, direction, false, false, progressTracker);
		}

		/// <summary>
		/// Converts degrees to a Direction.
		/// </summary>
		public static Direction FromDegrees(double f) {
			// A full turn returns exactly 0 without going through the floating-point conversion.
			if(f == 360) return 0;
			return f * Math.PI / 180;
		}

		public static implicit operator double(Direction a) {
			return a.direction;
		}
		
		public static implicit operator Direction(double f) {
			return new Direction(f); 
		}
		
		public static implicit operator Direction(Angle a) {
			return new Direction((double)a);
		}
		
		public static Direction operator+(Direction dir1, Direction dir2) {
			// The sum is bounded again. For example, 3 + 1 = 4 wraps to ≈ -2.283.
			return dir1.direction + dir2.direction;
		}
		
		public static Direction operator-(Direction dir1, Direction dir2) {
			return dir1.direction - dir2.direction;
		}

		private void boundAngle()
		{
			if(direction < MinValue) {
				do
					direction += 2*Math.PI;
				while(direction < MinValue);
			}
			else if(direction >= MaxValue) {
				do
					direction -= 2*Math.PI;
				while(direction >= MaxValue);
			}
		}

		private double direction;
	}
}
