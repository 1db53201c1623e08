using System;
using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Ixmeno.TreeData;
using Ixmeno.Serialization;
using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Abstract class representing locations where something can be rendered to.
	/// </summary>
	public abstract class RenderTarget : Texture
	{
		/// <summary>
		/// Constructs a RenderTarget.
		/// </summary>
        protected RenderTarget() : base(null, Color.FromArgb(0, 0, 0, 0), false, false) { }

		/// <summary>
		/// Reading pixels is not supported by render targets.
		/// </summary>
        public sealed override IntColor Read(int x, int y)
        {
            // Any read of a single pixel throws; code such as PixelMap that copies pixels cannot
            // take a render target.
            throw new NotSupportedException();
        }

		/// <summary>
		/// Writing pixels is not supported by render targets.
		/// </summary>
        public sealed override void Write(int x, int y, IntColor col)
        {
            throw new NotSupportedException();
        }
    }
}
