using System;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Empty space kept between the inner edges of a container and its children.
	/// </summary>
	[AutoSerializable]
	public struct BorderPadding : IEquatable<BorderPadding>
	{
		[Serial] public int Left, Top, Right, Bottom;

		public BorderPadding(int left, int top, int right, int bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}

		/// <summary>
		/// The same padding on all four sides.
		/// </summary>
		public BorderPadding(int all) : this(all, all, all, all) { }

		public override bool Equals(object obj)
		{
			return obj is BorderPadding && Equals((BorderPadding)obj);
		}

		public bool Equals(BorderPadding bp)
		{
			return Left == bp.Left && Top == bp.Top && Right == bp.Right && Bottom == bp.Bottom;
		}

		public override int GetHashCode()
		{
			return Left ^ (Top << 8) ^ (Right << 16) ^ (Bottom << 24);
		}

		public static bool operator ==(BorderPadding bp1, BorderPadding bp2)
		{
			return bp1.Equals(bp2);
		}

		public static bool operator !=(BorderPadding bp1, BorderPadding bp2)
		{
			return !bp1.Equals(bp2);
		}
	}
}
