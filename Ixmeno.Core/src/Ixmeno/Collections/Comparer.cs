using System.Collections.Generic;
using Ixmeno.Weak;

namespace Ixmeno.Collections
{
	/// <summary>An Ixmeno implementation of the .Net <c>IComparer</c> interface to provide backwards compatibility.</summary>
	/// <typeparam name="T">The type the comparer works on.</typeparam>
	/// <remarks>See the <c>IComparer</c> documentation.</remarks>
	/// <seealso cref="IComparer" />
	/// <seealso cref="System.Collections.Generic.IComparer`1" />
	public abstract class Comparer<T> : IComparer<T>, System.Collections.Generic.IComparer<T>
	{
		/// <summary>Gets the default comparer to use for objects.</summary>
		public static Comparer<T> Default { get { return System.Collections.Generic.Comparer<T>.Default; } }
		/// <summary>Compares two values.  See <see cref="IComparer" /> or <see cref="System.Collections.Generic.IComparer`1" />.</summary>
		/// <param name="x">The left-hand operand.</param>
		/// <param name="y">The right-hand operand.</param>
		/// <returns>A value less than zero; zero if the two values are the same; a value grater than zero.</returns>
		/// <remarks>Implementors of custom <c>IComparer</c> classes should implement this in the sub-class.</remarks>
		public abstract int Compare( T x, T y );

		#region Conversion Methods
		/// <summary>
		/// Adapts a standard comparer to this abstract type. The implicit conversion from the
		/// standard Comparer hands out one of these, and so does Default. Each conversion allocates
		/// a new wrapper, so converting a comparer there and back nests two wrappers rather than
		/// returning the first object.
		/// </summary>
		private class SCGComparerWrapper : Comparer<T>
		{
			private System.Collections.Generic.Comparer<T> scgComparer;

			/// <summary>
			/// A null comparer is accepted here and only fails when Compare is first called.
			/// </summary>
			public SCGComparerWrapper( System.Collections.Generic.Comparer<T> scgComparer )
				{ this.scgComparer = scgComparer; }

			public override int Compare( T x, T y )
				{ return scgComparer.Compare( x, y ); }
		}
		/// <summary>
		/// This is the reverse adapter. It lets a Ixmeno comparer be passed where the standard
		/// abstract Comparer is required.
		/// </summary>
		private class HCComparerWrapper : System.Collections.Generic.Comparer<T>
		{
			private Comparer<T> hcComparer;

			public HCComparerWrapper( Comparer<T> hcComparer )
				{ this.hcComparer = hcComparer; }

			public override int Compare( T x, T y )
				{ return hcComparer.Compare( x, y ); }
		}

		/// <summary>Converts the Ixmeno comparer to a .Net comparer.</summary>
		/// <param name="hcComparer">The Ixmeno comparer.</param>
		/// <returns>The resulting converted .Net compararer.</returns>
		public static implicit operator System.Collections.Generic.Comparer<T>( Comparer<T> hcComparer )
			{ return new HCComparerWrapper( hcComparer ); }
		/// <summary>Converts the .Net comparer to a Ixmeno comparer.</summary>
		/// <param name="scgComparer">The .Net comparer.</param>
		/// <returns>The resulting converted Ixmeno comparer.</returns>
		public static implicit operator Comparer<T>( System.Collections.Generic.Comparer<T> scgComparer )
			{ return new SCGComparerWrapper( scgComparer ); }
		#endregion
	}
}
