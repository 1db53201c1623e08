/*
 * Event data carrying one integer rectangle, the dirty region, which is set at construction and is
 * read-only afterward.
 */
using System;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Windows
{
	/// <remarks />
	public class DirtyRegionEventArgs : System.EventArgs
	{
		private IntRect dirtyRegion;

		/// <remarks />
		public DirtyRegionEventArgs(IntRect dirtyRegion)
		{
			this.dirtyRegion=dirtyRegion;
		}

		/// <remarks />
		public IntRect DirtyRegion
		{
			get
			{
				return dirtyRegion;
			}
		}
	}
}
