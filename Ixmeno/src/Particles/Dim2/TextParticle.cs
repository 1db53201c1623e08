using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;

namespace Ixmeno.Particles.Dim2
{
    /// <summary>
    /// A particle whose data is text.
    /// </summary>
    public class TextParticle : ParticleEx
    {
        /// <summary>
        /// The particle's size.
        /// </summary>
        public Vector Size;
        /// <summary>
        /// The particle's text.
        /// </summary>
        public TextRenderer Text;
        /// <summary>
        /// Whether the particle is transformed.
        /// </summary>
        public bool Transformed = true;

        /// <summary>
        /// Creates a new text particle.
        /// </summary>
        public TextParticle(Display dis, FontRenderer font)
        {
            // The particle owns this renderer and disposes it in Dispose.
            Text = new TextRenderer(dis, font);
        }
        
        /// <summary>
        /// Releases the particle's resources.
        /// </summary>
        public override void Dispose()
        {
            Text.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Draws the particle.
        /// </summary>
        public override void Draw(Display dis, int time)
        {
            // Position is rebuilt every draw from the interpolated location; Size stays as set.
            Text.Position = new IntRect((Point)Location.Interpolate(time), (System.Drawing.Size)Size);
            // Color.FromArgb throws ArgumentException when the interpolated alpha falls outside
            // 0-255. The color channels other than alpha are kept.
            Text.Color = System.Drawing.Color.FromArgb((int)Alpha.Interpolate(time), Text.Color);

            
            Text.Draw(dis);
        }

        /// <summary>
        /// Gets or sets the particle's position.
        /// </summary>
        public Rect Position
        {
            // Reports the end value of Location, so during motion this is the destination rather
            // than where the text is drawn.
            get { return new Rect(Location.EndValue, Size); }
            set
            {
                Location.Reset(value.Location);
                Size = value.Size;
            }
        }
    }

    /// <summary>
    /// A fading particle whose data is text.
    /// </summary>
    public class FadingTextParticle : FadingParticle
    {
        /// <summary>
        /// The particle's text.
        /// </summary>
        public TextRenderer Text;

        /// <summary>
        /// Creates a new text particle.
        /// </summary>
        public FadingTextParticle(Display dis, FontRenderer font)
        {
            Text = new TextRenderer(dis, font);
        }

        /// <summary>
        /// Releases the particle's resources.
        /// </summary>
        public override void Dispose()
        {
            Text.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Draws the particle.
        /// </summary>
        public override void Draw(Display dis, int time)
        {
            // Only the color changes per draw; the renderer keeps whatever position it was given.
            Text.Color = getColor(time);

            Text.Draw(dis);
        }
    }
}
