using System;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Represents dimensions of empty space that belongs to a Control but is not part of the content of the control.
	/// </summary>
	[AutoSerializable]
	public struct ControlPadding : IEquatable<ControlPadding>
	{
		/// <summary>
		/// Empty space along each axis, in the same units as the control's coordinates.
		/// </summary>
		[Serial] public int X, Y;

		/// <summary>
		/// Creates and initializes a new ControlPadding structure with the specified dimensions.
		/// </summary>
		public ControlPadding(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		#region System.Object

		public override bool Equals(object obj)
		{
			return obj is ControlPadding && Equals((ControlPadding) obj);
		}

		public bool Equals(ControlPadding cp)
		{
			return this.X == cp.X && this.Y == cp.Y;
		}

		public override int GetHashCode()
		{
			// XOR makes swapped values collide, so (1, 2) and (2, 1) hash alike, and any X equal
			// to Y hashes to 0.
			return (X.GetHashCode() ^ Y.GetHashCode());
		}

		#endregion

		#region Operators

		public static bool operator ==(ControlPadding cp1, ControlPadding cp2)
		{
			return cp1.Equals(cp2);
		}

		public static bool operator !=(ControlPadding cp1, ControlPadding cp2)
		{
			return !cp1.Equals(cp2);
		}

		#endregion
	}
}
