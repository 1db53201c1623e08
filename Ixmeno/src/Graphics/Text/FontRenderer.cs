using System;
using System.Drawing;
using System.Drawing.Text;

using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.Text
{
    /// <summary>
    /// Allows for rendering of <see cref="System.Drawing.Font"/> objects in a horrible
    /// Display environment.
    /// </summary>
    [DeserializeOnce]
    public class FontRenderer : IGenericSerializable, IDisposable
    {
        /// <summary>
        /// Italic slant equals one space width times this ratio.
        /// </summary>
        private const float ITALICS_RATIO = 1f;
        private Font font;
        private Texture tex;
        private IntRect[] charRects;
        private Int32 height;
        private Int32[] widths;
        private Size size;
        private Char charLow, charHigh;

        /// <summary>
        /// Constructs a new FontRenderer to render a specified font on a display.
        /// </summary>
        /// <param name="dis">The display to use for drawing.</param>
        /// <param name="font">The font to draw.</param>
        public FontRenderer(Display dis, Font font, Boolean fullCharacterSet)
        {
            this.font = font;

            // The full set covers codes 0 to 254; the short set covers 32 to 127. charHigh is
            // exclusive in both.
            if (fullCharacterSet)
            {
                this.charLow = (Char)0;
                this.charHigh = (Char)255;
            }
            else
            {
                this.charLow = (Char)32;
                this.charHigh = (Char)128;
            }

            // Every character lookup indexes by c - charLow; a character outside [charLow,
            // charHigh) throws IndexOutOfRangeException.
            this.charRects = new IntRect[this.charHigh - this.charLow];
            this.widths = new Int32[this.charHigh - this.charLow];
            this.createFont(dis);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FontRenderer()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes of unmanaged resources used by the FontRenderer.
        /// </summary>
        public void Dispose()
        {
            // Called from both Dispose and the finalizer; a second call finds tex already null and
            // skips it.
            if (this.tex != null)
                this.tex.Dispose();
            this.tex = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Draws a character.
        /// </summary>
        /// <param name="dis">The Display to draw to.</param>
        /// <param name="c">The character to draw.</param>
        /// <param name="pos">The position at which to draw it.</param>
        /// <param name="col">Color of the character.</param>
        /// <param name="bc">Background color -- use a fully transparent color
        /// to disable.</param>
        /// <param name="italics">Whether to italicize the character.</param>
        /// <param name="orthogonal">Whether to use an orthogonal projection.</param>
        /// <returns>The position and size the character was rendered at.</returns>
        public Rect DrawChar(Display dis, Char c, Rect pos, Single depth, Color col, Color bc, Boolean italics, Boolean underlined, Boolean orthogonal)
        {
            if (orthogonal)
            {
                dis.PushState();
                dis.State.WorldTransform = Matrix.Identity;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
            }

            if (bc.A > 0)
            {
                dis.State.SetToPicture(null);
                // The slant scales with how far the quad is stretched relative to the glyph's
                // natural width.
                dis.Draw(new Quad(pos, depth, italics ? this.ItalicsXBend * (pos.Width / this.GetCharWidth(c)) : 0, 0, 0, new Vector(.5, .5), bc, this.charRects[c - this.charLow]));
            }

            dis.State.SetToPicture(this.tex);
            dis.Draw(new Quad(pos, depth, italics ? this.ItalicsXBend * (pos.Width / this.GetCharWidth(c)) : 0, 0, 0, new Vector(.5, .5), col, this.charRects[c - this.charLow]));
            if (underlined)
                dis.Draw(new Quad(pos, depth, italics ? this.ItalicsXBend * (pos.Width / this.GetCharWidth(c)) : 0, 0, 0, new Vector(.5, .5), col, this.charRects[95 - this.charLow]));

            if (orthogonal)
                dis.PopState();

            return pos;
        }

        /// <summary>
        /// Draws a string.
        /// </summary>
        /// <param name="dis">The Display to draw to.</param>
        /// <param name="text">The string to draw.</param>
        /// <param name="loc">The point at which to render the string.</param>
        /// <param name="xscale">Multiplier for the horizontal size.</param>
        /// <param name="yscale">Multiplier for the vertical size.</param>
        /// <param name="col">Color of the characters.</param>
        /// <param name="bc">Background color -- use a fully transparent color
        /// to disable.</param>
        /// <param name="italics">Whether to italicize the text.</param>
        /// <param name="underlined">Whether to underline the text.</param>
        /// <param name="orthogonal">Whether to use an orthogonal projection.</param>
        /// <returns>The area the string occupies.</returns>
        public Rect DrawString(Display dis, String text, Vector loc, Single xscale, Single yscale, Single depth, Color col, Color bc, Boolean italics, Boolean underlined, Boolean orthogonal)
        {
            if (orthogonal)
            {
                dis.PushState();
                dis.State.WorldTransform = Matrix.Identity;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
            }

            if (bc.A > 0)
            {
                // The background pass walks the text with the same layout as the glyph pass, so
                // the boxes line up under the characters.
                Rect p = new Rect(loc.X, loc.Y, 0, this.height * yscale);
                foreach (Char ch in text)
                {
                    Char c = ch;
                    // Newline is drawn with the space cell, then the cursor moves down a line and
                    // back to loc.X.
                    if (c == '\n')
                        c = ' ';

                    p.X = p.Right;
                    p.Width = this.widths[c - this.charLow] * xscale;
                    dis.State.SetToPicture(null);
                    dis.Draw(new Quad(p, depth, italics ? this.ItalicsXBend : 0, 0, 0, new Vector(.5, .5), bc, this.charRects[c - this.charLow]));

                    if (ch == '\n')
                    {
                        p.Y += this.height * yscale;
                        p.X = loc.X;
                        p.Width = 0;
                    }
                }
            }

            Rect pos = new Rect(loc.X, loc.Y, 0, this.height * yscale);
            // The bounding box grows with the rightmost and lowest extents reached while laying
            // out the text.
            Rect bb = pos;
            foreach (Char ch in text)
            {
                Char c = ch;
                if (c == '\n')
                    c = ' ';

                pos.X = pos.Right;
                pos.Width = this.widths[c - this.charLow] * xscale;
                if (pos.Right > bb.Right)
                    bb.Right = pos.Right;
                dis.State.SetToPicture(this.tex);
                dis.Draw(new Quad(pos, depth, italics ? this.ItalicsXBend : 0, 0, 0, new Vector(.5, .5), col, this.charRects[c - this.charLow]));

                if (ch == '\n')
                {
                    pos.Y += this.height * yscale;
                    pos.X = loc.X;
                    pos.Width = 0;
                    if (pos.Bottom > bb.Bottom)
                        bb.Bottom = pos.Bottom;
                }
            }

            if (underlined)
            {
                pos = new Rect(loc.X, loc.Y, 0, this.height * yscale);
                foreach (Char ch in text)
                {
                    Char c = ch;
                    if (c == '\n')
                        c = ' ';

                    pos.X = pos.Right;
                    pos.Width = this.widths[c - this.charLow] * xscale;
                    dis.Draw(new Quad(pos, depth, italics ? this.ItalicsXBend : 0, 0, 0, new Vector(.5, .5), col, this.charRects[95 - this.charLow]));

                    if (ch == '\n')
                    {
                        pos.Y += this.height * yscale;
                        pos.X = loc.X;
                        pos.Width = 0;
                    }
                }
            }

            if (orthogonal)
                dis.PopState();

            return bb;
        }

        /// <summary>
        /// The width measured as the advance for the specified character.
        /// </summary>
        /// <param name="c">The character to measure.</param>
        /// <returns>The width of the specified character.</returns>
        public Int32 GetCharWidth(Char c)
        {
            return this.widths[c - this.charLow];
        }

        /// <summary>
        /// The rectangle in the font texture that contains the given character.
        /// </summary>
        /// <param name="c">Character for which to find the texture rectangle.</param>
        /// <returns>A rectangle in texture space.</returns>
        public IntRect GetCharRect(Char c)
        {
            return this.charRects[c - this.charLow];
        }

        /// <summary>
        /// Generically serializes the FontRenderer object.
        /// </summary>
        /// <param name="s">Serializer to use.</param>
        /// <param name="stream">Stream to use.</param>
        /// <param name="progressTracker">Progress dialog to use.</param>
        public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            s.GenericSerialize(stream, "Name", this.font.Name);
            s.GenericSerialize(stream, "Size", this.font.Size);
            s.GenericSerialize(stream, "Style", this.font.Style);
        }

        /// <summary>
        /// Retrieves the texture used by the FontRenderer to draw its fonts.
        /// </summary>
        public Texture Texture { get { return this.tex; } }

        /// <summary>
        /// Font height in pixels.
        /// </summary>
        public Int32 FontHeight { get { return this.height; } }

        /// <summary>
        /// Pixels over associated with font italicizing.
        /// </summary>
        public Int32 ItalicsXBend { get { return (Int32)(FontRenderer.ITALICS_RATIO * this.GetCharWidth(' ')); } }


        #region private utility methods
        private void createFont(Display dis)
        {
            IntRect org = new IntRect(0, 0, 0, 0);
            // The atlas size is chosen first by a dry-run layout, so the real layout below can't
            // overflow it.
            this.calcImageSize();
            Bitmap picture = new Bitmap(this.size.Width, this.size.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(picture);
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            
            this.height = this.font.Height;
            org.Height = this.height;
            for (Char c = this.charLow; c < this.charHigh; ++c)
            {
                Int32 w;
                if (c == ' ')
                {
                    SizeF length = g.MeasureString(c.ToString(), this.font);
                    w = (Int32)length.Width;
                }
                else if (c == '\t')
                {
                    SizeF length = g.MeasureString(" ", this.font);
                    // Tab is four space widths.
                    w = (Int32)length.Width * 4;
                }
                else
                {
                    // Non-space glyphs use typographic measurement; space uses the default format,
                    // because typographic measurement gives a space little or no width.
                    SizeF length = g.MeasureString(c.ToString(), this.font, new Point(0, 0), StringFormat.GenericTypographic);
                    w = (Int32)length.Width;
                }

                this.widths[c - this.charLow] = w;

                org.X = org.Right;
                // Each cell reserves 1.5 times the glyph width as padding, e.g. w 10 gives a
                // 15-pixel cell.
                org.Width = w * 3 / 2;
                if (org.Right > this.size.Width)
                {
                    org.X = 0;
                    org.Width = w * 3 / 2;
                    if (org.Right > this.size.Width)
                        throw new Exception("Internal error: font image to skinny to fit character.");
                    org.Y += this.height;
                    if (org.Bottom > this.size.Height)
                        throw new Exception("Internal error: font image to small to store all characters.");
                }
                this.charRects[c - this.charLow].X = org.X;
                this.charRects[c - this.charLow].Y = org.Y;
                // The texture rectangle keeps the glyph width plus one pixel: 15 * 2 / 3 + 1 = 11.
                this.charRects[c - this.charLow].Width = org.Width * 2 / 3 + 1;
                this.charRects[c - this.charLow].Height = org.Height;

                g.DrawString(c.ToString(), this.font, Brushes.White, org.Location, StringFormat.GenericTypographic);
            }

            this.tex = dis.CreateTexture(picture);
        }

        /// <summary>
        /// Starts at 32x32 and doubles the shorter side until the layout fits, so both sides stay
        /// powers of two.
        /// </summary>
        private void calcImageSize()
        {
            this.size = new Size(32, 32);
            
            while (!this.checkImageSize(this.size))
            {
                if (this.size.Width <= this.size.Height)
                    this.size.Width *= 2;
                else this.size.Height *= 2;
            }
        }

        /// <summary>
        /// Runs the same layout rules as createFont without drawing; the two have to stay in step
        /// or createFont will throw.
        /// </summary>
        private Boolean checkImageSize(Size s)
        {
            IntRect org = new IntRect(0, 0, 0, 0);
            // Builds its bitmap from this.size, not s; that works only because calcImageSize
            // always passes this.size.
            Bitmap picture = new Bitmap(this.size.Width, this.size.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(picture);

            this.height = this.font.Height;
            org.Height = this.height;
            for (Char c = this.charLow; c < this.charHigh; ++c)
            {
                Int32 w;
                if (c == ' ')
                {
                    SizeF length = g.MeasureString(c.ToString(), this.font);
                    w = (Int32)length.Width;
                }
                else if (c == '\t')
                {
                    SizeF length = g.MeasureString(" ", this.font);
                    w = (Int32)length.Width * 4;
                }
                else
                {
                    SizeF length = g.MeasureString(c.ToString(), this.font, new Point(0, 0), StringFormat.GenericTypographic);
                    w = (Int32)length.Width;
                }

                org.X = org.Right;
                org.Width = w * 3 / 2;
                if (org.Right > s.Width)
                {
                    org.X = 0;
                    org.Width = w * 3 / 2;
                    if (org.Right > s.Width)
                        return false;
                    org.Y += this.height;
                    if (org.Bottom > s.Height)
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region static methods
        /// <summary>
        /// Creates a generic deserialization parser for all FontRenderers.
        /// </summary>
        /// <param name="dis">Display to use during deserialization.</param>
        /// <param name="fullCharacterSet">Whether the font should include extended ASCII
        /// characters.</param>
        /// <returns>A deserializer parser that can deserialize FontRenderers.</returns>
        public static IGenericDeserializer CreateDeserializer(Display dis, Boolean fullCharacterSet)
        {
            return new FontRendererDeserializer(dis, fullCharacterSet);
        }
        #endregion
    }

    class FontRendererDeserializer : IGenericDeserializer
    {
        Display dis;
        Boolean fullCharSet;

        public FontRendererDeserializer(Display dis, Boolean fullCharSet)
        {
            this.dis = dis;
            this.fullCharSet = fullCharSet;
        }

        bool IGenericDeserializer.CanDeserialize(Serializer s, Type type)
        {
            return type == typeof(FontRenderer);
        }

        object IGenericDeserializer.Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
        {
            String name = s.GenericDeserialize<String>(stream, "Name");
            Single size = s.GenericDeserialize<Single>(stream, "Size");
            FontStyle style = s.GenericDeserialize<FontStyle>(stream, "Style");

            // Rebuilt from name, size and style only; the character-set choice comes from the
            // deserializer, not the stream.
            Font font = new Font(name, size, style);

            return new FontRenderer(this.dis, font, this.fullCharSet);
        }
    }
}
