using System;

namespace Ixmeno.Weak
{
	/// <summary>The Ixmeno implementaion of the .Net <c>System.WeakReference</c> class.</summary>
	/// <typeparam name="T">The type of the value held by the reference.</typeparam>
	/// <remarks>See the <c>System.WeakReference</c> documentation for more details.</remarks>
	/// <seealso cref="System.WeakReference" />
	public class WeakReference<T> where T : class
	{
		/// <summary>
		/// All state lives in this untyped reference, and the class adds only the cast to T.
		/// </summary>
		private WeakReference wr;

		/// <summary>Initializes a new instance of the <c>WeakReference</c> structure with the specified parameters.</summary>
		/// <param name="target">The value to hold.</param>
		public WeakReference( T target )
			{ wr = new WeakReference( target ); }
		/// <summary>Initializes a new instance of the <c>WeakReference</c> structure with the specified parameters.</summary>
		/// <param name="target">The value to hold.</param>
		/// <param name="trackResurrection">Specify whether to track resurrection.</param>
		public WeakReference( T target, bool trackResurrection )
			{ wr = new WeakReference( target, trackResurrection ); }

		/// <summary>Gets whether the value this instance holds is running in memory.</summary>
		public bool IsAlive { get { return wr.IsAlive; } }
		/// <summary>Gets or sets the value this instance holds or <c>null</c>.</summary>
		public T Target {
			// Returns null once the target has been collected. The setter accepts only T, so the
			// cast never meets another type. Read Target once into a local and test that for null,
			// since a true IsAlive can be outdated by the next read.
			get { return (T) wr.Target; }
			set { wr.Target = value; }
		}
		/// <summary>Gets whether this resurection tracking is indicated.</summary>
		public bool TrackResurrection { get { return wr.TrackResurrection; } }
	}
}
