/*
 * Draws a particle as one quad textured with its Picture, with location, rotation and alpha
 * interpolated at the given time. DrawCenter is multiplied component-wise by the picture size, and
 * the result is subtracted from the location. Example: for a size of 40x20 and a DrawCenter of
 * (0.5, 0.5), the top-left corner moves by (20, 10). Position gives the rectangle at the end of
 * the motion.
 */
using Ixmeno.Graphics;
using DorsaTor;
using Ixmeno.Geometry;

namespace Ixmeno.Particles.Dim2
{
    using Dim2 = Ixmeno.Geometry.Dim2;

    public class PictureParticle : ParticleEx
    {
        public Picture Picture;
        public override void Draw(Display dis, int time)
        {
            Dim2.Vector pos = Location.Interpolate(time);
            Dim2.Rect rect = new Dim2.Rect(pos, Picture.Size);
            rect.Location -= Dim2.Vector.ComponentMultiply(rect.Size, DrawCenter);
            dis.State.SetToPicture(Picture);
            dis.Draw(new Quad(rect,
                Depth, 0.0, 0.0,
                Rot.Interpolate(time), RotCenter,
                new IntColor((byte)Alpha.Interpolate(time), Color.R, Color.G, Color.B) * Picture.Color, Picture.Source));
        }
        public Dim2.Rect Position
        {
            get
            {
                Dim2.Rect rect = new Dim2.Rect(Location.EndValue, Picture.Size);
                rect.Location -= Dim2.Vector.ComponentMultiply(rect.Size, DrawCenter);
                return rect;
            }
            set
            {
                // The setter reverses the getter's offset, so Location again stores the anchor
                // point rather than the top-left corner.
                value.Location += Dim2.Vector.ComponentMultiply(value.Size, DrawCenter);
                Location.Reset(value.Location);
                Picture.Size = value.Size;
            }
        }
    }
}
