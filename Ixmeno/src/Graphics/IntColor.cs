using System;
using System.Drawing;
using Ixmeno;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics {
	/// <summary>A structure used to encapsulate a System.Drawing.Color object and perform operations on it.</summary>
	public struct IntColor : IGenericSerializable, IEquatable<IntColor>, IEquatable<Color>, IEquatable<Int32>, IComparable, IComparable<IntColor>, IComparable<Color>, IComparable<Int32> {
		/// <summary>
		/// Packed ARGB: alpha in bits 24 to 31, red in 16 to 23, green in 8 to 15, blue in 0 to 7.
		/// For example, opaque red is 0xFFFF0000.
		/// </summary>
		private int argb;
		
		/// <summary>Constructs an IntColor from an int in ARGB format.</summary>
		/// <param name="argb">The ARGB value of the IntColor to create.</param>
		public IntColor(int argb) {
			this.argb = argb;
		}
		
		/// <summary>Constructs an IntColor struct from its alpha, red, green, and blue values.</summary>
		/// <param name="a">The alpha value of this <c>IntColor</c>.</param>
		/// <param name="r">The red value of this <c>IntColor</c>.</param>
		/// <param name="g">The green value of this <c>IntColor</c>.</param>
		/// <param name="b">The blue value of this <c>IntColor</c>.</param>
		public IntColor(byte a, byte r, byte g, byte b) :
			this(a << 24 | r << 16 | g << 8 | b) {}
		
		/// <summary>Constructs an IntColor struct from its red, green, and blue values.</summary>
		/// <param name="r">The red value of this <c>IntColor</c>.</param>
		/// <param name="g">The green value of this <c>IntColor</c>.</param>
		/// <param name="b">The blue value of this <c>IntColor</c>.</param>
		public IntColor(byte r, byte g, byte b) :
			this(255, r, g, b) {}
		
		/// <summary>Constructs an IntColor by copying the properties of a <c>Color</c>.</summary>
		/// <param name="c">A Color to copy into this IntColor.</param>
		public IntColor(Color c) : this(c.ToArgb()) {}
		
		/// <summary>
		/// The value is stored as a serialized Color, matching Serialize, and is converted back to
		/// packed ARGB here.
		/// </summary>
		public IntColor(Serializer s, SerialReader stream, ProgressTracker progressTracker) :
			this(((Color)s.GenericDeserialize(stream, typeof(Color))).ToArgb()) {}
		
		/// <summary>
		/// Indicates whether the current color is equal to another object.
		/// </summary>
		/// <remarks><para>
		/// This function is reflexive.  Calling <c>this.Equals(obj)</c> returns true if and only if <c>this.ToArgb() == obj.ToArgb()</c>.
		/// </para></remarks>
		/// <param name="obj">An object to compare with this color.</param>
		/// <returns>
		/// <c>true</c> if the current object is a <c>Color</c>, <c>IntColor</c>, or <c>Int32</c> structure that is the same ARGB value as this color.
		/// Otherwise, <c>false</c>
		/// </returns>
		public override bool Equals(object obj) {
			// Equality holds across IntColor, Color and Int32 when the ARGB values match, but
			// Color.Equals(IntColor) does not return true in the other direction.
			return obj is IntColor? Equals((IntColor)obj): obj is Color? Equals((Color)obj) : obj is Int32 && Equals((Int32)obj);
		}
		
		/// <summary>
		/// Indicates whether the current color is equal to another IntColor.
		/// </summary>
		/// <remarks><para>
		/// This function is reflexive.  Calling <c>this.Equals(n)</c> returns true if and only if <c>this.ToArgb() == n.ToArgb()</c>.
		/// </para></remarks>
		/// <param name="color">An IntColor to compare with this color.</param>
		/// <returns>
		/// <c>true</c> if the current object is a <c>IntColor</c> structure that is the same ARGB value as this color.
		/// Otherwise, <c>false</c>
		/// </returns>
		public bool Equals(IntColor color) {
			return argb == color.argb;
		}
		
		/// <summary>
		/// Indicates whether the current color is equal to a Color.
		/// </summary>
		/// <remarks><para>
		/// This function is reflexive.  Calling <c>this.Equals(color)</c> returns true if and only if <c>this.ToArgb() == color.ToArgb()</c>.
		/// </para></remarks>
		/// <param name="color">A Color to compare with this color.</param>
		/// <returns>
		/// <c>true</c> if the current object is a <c>Color</c> structure that is the same ARGB value as this color.
		/// Otherwise, <c>false</c>
		/// </returns>
		public bool Equals(Color color) {
			return argb == color.ToArgb();
		}
		
		/// <summary>
		/// Indicates whether the current color is equal to an Int32.
		/// </summary>
		/// <remarks><para>
		/// This function is reflexive.  Calling <c>this.Equals(n)</c> returns true if and only if <c>this.ToArgb() == n</c>.
		/// </para></remarks>
		/// <param name="color">An Int32 to compare with this color.</param>
		/// <returns>
		/// <c>true</c> if the current object is a <c>Int32</c> structure that is the same ARGB value as this color.
		/// Otherwise, <c>false</c>
		/// </returns>
		public bool Equals(int color) {
			return argb == color;
		}

		public int CompareTo(object obj) {
			if(obj is IntColor) {
				return CompareTo((IntColor)obj);
			} else if(obj is Color) {
				return CompareTo((Color)obj);
			} else if(obj is Int32) {
				return CompareTo((Int32)obj);
			} else {
				// A null argument throws a NullReferenceException at obj.GetType() here instead of
				// this exception.
				throw new NotSupportedException("Cannot compare an IntColor to an object of type " + obj.GetType().FullName + ".");
			}
		}

		public int CompareTo(IntColor color) {
			// Ordering is by signed int, so any colour with alpha of 128 or more sorts before all
			// colours with a lower alpha.
			return argb.CompareTo((int)color);
		}

		public int CompareTo(Color color) {
			return argb.CompareTo(color.ToArgb());
		}

		public int CompareTo(int color) {
			return argb.CompareTo(color);
		}
		
		/// <summary>
		/// Returns the hash code for the current color.
		/// </summary>
		/// <remarks><para>
		/// Colors with equal ARGB values are guaranteed to have the same hash code.
		/// </para></remarks>
		/// <returns>
		/// An <c>Int32</c> containing the hash code of the current color.
		/// </returns>
		public override int GetHashCode() {
			return argb.GetHashCode();
		}
		
		/// <summary>
		/// Gets a <c>System.String</c> that represents the current color.
		/// </summary>
		/// <returns>
		/// A <c>System.String</c> that represents the current color.
		/// </returns>
		public override string ToString() {
			return ToColor().ToString();
		}
		
		/// <summary>
		/// Returns the ARGB structure of the current color as an Int32.
		/// </summary>
		/// <returns>Returns the ARGB structure of the current color as an Int32.</returns>
		public int ToInt32() {
			return argb;
		}
		
		/// <summary>
		/// Returns a <c>Color</c> equivalent to the current color.
		/// </summary>
		/// <returns>
		/// A <c>Color</c> equivalent to the current color.
		/// </returns>
		public Color ToColor() {
			return Color.FromArgb(argb);
		}
		
		/// <summary>
		/// The Alpha ARGB component of the current color.
		/// </summary>
		/// <value>The alpha component of the current color.</value>
		/// <returns>The alpha component of the current color.</returns>
		/// <seealso cref="R"/>
		/// <seealso cref="G"/>
		/// <seealso cref="B"/>
		public byte A {
			// The byte cast drops the sign bits left by the arithmetic shift, so alpha 255 reads
			// back as 255.
			get { return (byte)(argb >> 24); }
			// The value is shifted into the top byte after the lower 24 bits are kept, so the
			// other channels are unchanged.
			set { argb = (argb & 0x00FFFFFF) | (value << 24); }
		}
		
		/// <summary>
		/// The Red ARGB component of the current color.
		/// </summary>
		/// <value>The red component of the current color.</value>
		/// <returns>The red component of the current color.</returns>
		/// <seealso cref="A"/>
		/// <seealso cref="G"/>
		/// <seealso cref="B"/>
		public byte R {
			get { return (byte)(argb >> 16); }
			// The cleared mask keeps alpha, green and blue; a byte shifted by 16 cannot reach the
			// alpha bits.
			set { argb = (argb & ~0x00FF0000) | (value << 16); }
		}
		
		/// <summary>
		/// The Green ARGB component of the current color.
		/// </summary>
		/// <value>The green component of the current color.</value>
		/// <returns>The green component of the current color.</returns>
		/// <seealso cref="A"/>
		/// <seealso cref="R"/>
		/// <seealso cref="B"/>
		public byte G {
			get { return (byte)(argb >> 8); }
			set { argb = (argb & ~0x0000FF00) | (value << 8); }
		}
		
		/// <summary>
		/// The Blue ARGB component of the current color.
		/// </summary>
		/// <value>The blue component of the current color.</value>
		/// <returns>The blue component of the current color.</returns>
		/// <seealso cref="A"/>
		/// <seealso cref="R"/>
		/// <seealso cref="G"/>
		public byte B {
			get { return (byte)argb; }
			set { argb = (argb & ~0x000000FF) | value; }
		}

		/// <summary>
		/// A conversion operator to convert an IntColor to its int value.
		/// </summary>
		/// <param name="ic">An IntColor to convert.</param>
		/// <returns>The int value of the specified color.</returns>
		public static implicit operator Int32(IntColor ic) {
			return ic.ToInt32();
		}

		/// <summary>
		/// A conversion operator to convert an Int32 to its IntColor value.
		/// </summary>
		/// <param name="i">An Int32 to convert.</param>
		/// <returns>The IntColor value of the specified int.</returns>
		public static implicit operator IntColor(Int32 i) {
			return new IntColor(i);
		}

		/// <summary>
		/// A conversion operator to convert an IntColor to a System.Drawing.Color.
		/// </summary>
		/// <param name="ic">An IntColor to convert.</param>
		/// <returns>A Color equivalent to the specified IntColor.</returns>
		public static implicit operator Color(IntColor ic) {
			return ic.ToColor();
		}

		/// <summary>
		/// A conversion operator to convert an System.Drawing.Color to an IntColor.
		/// </summary>
		/// <param name="c">A Color to convert.</param>
		/// <returns>An IntColor equivalent to the specified Color.</returns>
		public static implicit operator IntColor(Color c) {
			return new IntColor(c);
		}

		public static bool operator ==(IntColor a, Int32 b) {
			return a.Equals(b);
		}

		public static bool operator ==(Int32 a, IntColor b) {
			return b.Equals(a);
		}

		public static bool operator ==(IntColor a, Color b) {
			return a.Equals(b);
		}

		public static bool operator ==(Color a, IntColor b) {
			return b.Equals(a);
		}

		public static bool operator ==(IntColor a, IntColor b) {
			return a.Equals(b);
		}

		public static bool operator !=(IntColor a, Int32 b) {
			return !a.Equals(b);
		}

		public static bool operator !=(Int32 a, IntColor b) {
			return !b.Equals(a);
		}

		public static bool operator !=(IntColor a, Color b) {
			return !a.Equals(b);
		}

		public static bool operator !=(Color a, IntColor b) {
			return !b.Equals(a);
		}

		public static bool operator !=(IntColor a, IntColor b) {
			return !a.Equals(b);
		}

		public static IntColor operator *(IntColor a, IntColor b) {
			// The products are divided by 256, not 255, so 255 times 255 gives 254 and full white
			// multiplied by itself comes out slightly darker.
			return new IntColor((byte)(a.A * b.A / 256),
							   (byte)(a.R * b.R / 256),
							   (byte)(a.G * b.G / 256),
							   (byte)(a.B * b.B / 256));
		}

		public static IntColor operator *(IntColor c, double factor) {
			// The cast to byte truncates. A factor above 1 saturates each channel at 255, for
			// example 200 times 2 gives 255.
			return new IntColor((byte)Math.Min(255.0, c.A * factor),
							   (byte)Math.Min(255.0, c.R * factor),
							   (byte)Math.Min(255.0, c.G * factor),
							   (byte)Math.Min(255.0, c.B * factor));
		}

		public static IntColor operator *(double factor, IntColor c) {
			return c * factor;
		}

		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			// Written as a Color so that the deserializing constructor above can read it back.
			s.GenericSerialize(stream, ToColor(), false, false, progressTracker);
		}
	}
}
