using Ixmeno.Graphics;
using DorsaTor;
using Ixmeno.Geometry;

namespace Ixmeno.Particles.Dim2
{
    using Geometry = Ixmeno.Geometry.Dim2;

    /// <summary>
    /// A particle drawn as a picture, placed from its interpolated location and offset by
    /// DrawCenter as a fraction of the picture size.
    /// </summary>
    public class PictureParticle : ParticleEx
    {
        public Picture Picture;
        public override void Draw(Display dis, int time)
        {
            Geometry.Vector pos = Location.Interpolate(time);
            Geometry.Rect rect = new Geometry.Rect(pos, Picture.Size);
            // DrawCenter is a fraction of the size. For example, a 40x20 picture with DrawCenter
            // (0.5, 0.5) is shifted by (20, 10), so the location becomes its center.
            rect.Location -= Geometry.Vector.ComponentMultiply(rect.Size, DrawCenter);
            // Binds the picture's texture before drawing, since the display draws with the current
            // state.
            dis.State.SetToPicture(Picture);
            dis.Draw(new Quad(rect,
                Depth, 0.0, 0.0,
                Rot.Interpolate(time), RotCenter,
                new IntColor((byte)Alpha.Interpolate(time), Color.R, Color.G, Color.B) * Picture.Color, Picture.Source));
        }
        /// <summary>
        /// Uses the location's end value rather than an interpolated one, so it reports where the
        /// particle settles.
        /// </summary>
        public Geometry.Rect Position
        {
            get
            {
                Geometry.Rect rect = new Geometry.Rect(Location.EndValue, Picture.Size);
                rect.Location -= Geometry.Vector.ComponentMultiply(rect.Size, DrawCenter);
                return rect;
            }
            set
            {
                // Reverses the getter's offset so that setting and then getting returns the same
                // rect.
                value.Location += Geometry.Vector.ComponentMultiply(value.Size, DrawCenter);
                Location.Reset(value.Location);
                Picture.Size = value.Size;
            }
        }
    }
}
