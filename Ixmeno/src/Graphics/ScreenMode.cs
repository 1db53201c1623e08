using System;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Represents a screen mode.  (Screen modes are any set of values pertaining to Width x Height x ColorDepth.)
	/// </summary>
	[Ixmeno.Serialization.AutoSerializable]
	public struct ScreenMode : IComparable
	{
		[Ixmeno.Serialization.Serial] public int Width, Height, ColorDepth;

		/// <summary>
		/// Initializes the structure with the specified width, height, and color depth.
		/// </summary>
		public ScreenMode(int width, int height, int colorDepth)
		{
			this.Width = width;
			this.Height = height;
			this.ColorDepth = colorDepth;
		}

		#region Object

		public override string ToString()
		{
			// For example, "800 x 600 x 32".
			return this.Width+" x "+this.Height+" x "+this.ColorDepth;
		}

		public override bool Equals(object obj)
		{
			return (obj is ScreenMode) && this.Equals((ScreenMode) obj);
		}

		public bool Equals(ScreenMode mode)
		{
			return this.Width == mode.Width && this.Height == mode.Height && this.ColorDepth == mode.ColorDepth;
		}

		public override int GetHashCode()
		{
			// XOR makes 800 x 600 x 32 and 600 x 800 x 32 hash alike.
			return (this.Width.GetHashCode() ^ this.Height.GetHashCode() ^ this.ColorDepth.GetHashCode());
		}

		#endregion

		#region IComparable

		/// <summary>
		/// Compares the Width, Height, and ColorDepth of two ScreenMode structures.  
		/// The structure with larger Width has the higher priority.  Similarly, Height has the next highest priority, and ColorDepth has the lowest priority.
		///  
		/// +1 = obj is lower than this
		///	0 = obj equals this
		/// -1 = obj is higher than this
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			// The cast throws InvalidCastException for other types and NullReferenceException for
			// null.
			return CompareTo((ScreenMode) obj);
		}

		/// <summary>
		/// Compares the Width, Height, and ColorDepth of two ScreenMode structures.  
		/// The structure with larger Width has the higher priority.  Similarly, Height has the next highest priority, and ColorDepth has the lowest priority.
		///  
		/// +1 = sm is lower than this
		///	0 = sm equals this
		/// -1 = sm is higher than this
		/// </summary>
		public int CompareTo(ScreenMode sm)
		{
			// Fields are ordered Width, then Height, then ColorDepth. So 1024 x 768 x 16 is
			// greater than 800 x 600 x 32, because Width decides first.
			if (this.Width > sm.Width) return 1;
			if (this.Width < sm.Width) return -1;
			if (this.Height > sm.Height) return 1;
			if (this.Height < sm.Height) return -1;
			if (this.ColorDepth > sm.ColorDepth) return 1;
			if (this.ColorDepth < sm.ColorDepth) return -1;
			return 0;
		}

		#endregion

		public System.Drawing.Size Size
		{
			get
			{
				return new System.Drawing.Size(Width, Height);
			}
			// Only Width and Height are set. ColorDepth keeps its value.
			set
			{
				Width = value.Width;
				Height = value.Height;
			}
		}

		#region Operators

		public static bool operator ==(ScreenMode mode1, ScreenMode mode2)
		{
			return mode1.Equals(mode2);
		}

		public static bool operator !=(ScreenMode mode1, ScreenMode mode2)
		{
			return !mode1.Equals(mode2);
		}

		/// <summary>
		/// Ordering uses CompareTo, so it agrees with Equals: CompareTo returns 0 exactly when all
		/// three fields match.
		/// </summary>
		public static bool operator >(ScreenMode mode1, ScreenMode mode2)
		{
			return mode1.CompareTo(mode2) > 0;
		}

		public static bool operator <(ScreenMode mode1, ScreenMode mode2)
		{
			return mode1.CompareTo(mode2) < 0;
		}

		public static bool operator >=(ScreenMode mode1, ScreenMode mode2)
		{
			return mode1.CompareTo(mode2) >= 0;
		}

		public static bool operator <=(ScreenMode mode1, ScreenMode mode2)
		{
			return mode1.CompareTo(mode2) <= 0;
		}

		#endregion
	}
}
