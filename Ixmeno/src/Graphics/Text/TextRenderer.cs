/*
 * Lays out a string in a rectangle and draws it as one textured quad per character, optionally
 * with a background quad and an underline quad for each character. Most property setters only set
 * needCalc, and createQuads rebuilds the layout lazily the next time Draw, BoundingRect or
 * GetCharPosition needs it. createQuads calls calcLines to split the text into Word and Line
 * structs with widths already scaled by xScale, then aligns each line and writes quads in text
 * order. It also records each character's rectangle in charPos. Dispose and the Display setter
 * release the quad buffers, which are created from the current Display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.Text
{
    /// <summary>
    /// Renders text to the screen.
    /// </summary>
    public class TextRenderer : IBoundedRenderable, IDisposable
    {
        /// <summary>
        /// Creates a TextRenderer.
        /// </summary>
        /// <param name="font">The font to use.</param>
        /// <param name="dis">The display device to use.</param>
        public TextRenderer(Display dis, FontRenderer font)
        {
            this.dis = dis;
            this.font = font;
        }
        ~TextRenderer()
        {
            // The finalizer goes through Dispose, so the quad buffers are released even when the
            // caller never disposes this renderer.
            this.Dispose();
        }
        public void Dispose()
        {
            releaseQuadBuffers();
            // After an explicit Dispose the finalizer would only repeat the same release, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the three quad buffers and forgets them, so the next layout makes new ones.
        /// </summary>
        private void releaseQuadBuffers()
        {
            if (this.qbBack != null)
                this.qbBack.Dispose();
            if (this.qbFore != null)
                this.qbFore.Dispose();
            if (this.qbUnder != null)
                this.qbUnder.Dispose();
            // Nulling the fields matters: Draw skips null background and underline buffers, and
            // createQuads treats a null buffer as one that must be created from the current
            // display.
            this.qbBack = this.qbFore = this.qbUnder = null;
        }

        /// <summary>
        /// Draws out the text.
        /// </summary>
        /// <param name="dis">The display device.</param>
        public void Draw(Display dis)
        {
            if (this.font == null)
                throw new InvalidOperationException("Cannot draw text without a font.");
            // Layout is rebuilt here only when a setter marked it stale. After this, qbFore is
            // non-null.
            if (this.needCalc)
                this.createQuads();

            // In orthogonal mode the state is pushed and the transforms are reset, so Position is
            // read as plain screen coordinates on the default orthogonal projection. The matching
            // PopState below is guarded by the same flag.
            if (this.useOrthogonalTransforms)
            {
                dis.PushState();
                dis.State.WorldTransform = Matrix.Identity;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
                // Clipping only happens in orthogonal mode; the current clipper is narrowed to the
                // text rectangle.
                if (this.clip)
                    dis.State.IntersectClippers(position);
            }

            if (this.qbBack != null)
            {
                // The background quads are drawn first, with no picture bound, so the glyphs drawn
                // next land on top of them.
                dis.State.SetToPicture(null);
                dis.Draw(this.qbBack);
            }

            // The font texture is bound once for both the glyph quads and the underline quads,
            // since the underline quads use the font's '_' glyph.
            dis.State.SetToPicture(this.font.Texture);
            dis.Draw(this.qbFore);

            if (this.qbUnder != null)
                dis.Draw(this.qbUnder);

            if (this.useOrthogonalTransforms)
                dis.PopState();
        }

        #region Properties
        /// <summary>
        /// Gets or sets the Display device used by the TextRenderer.
        /// </summary>
        public Display Display
        {
            get { return this.dis; }
            set
            {
                if (value != this.dis)
                {
                    this.dis = value;
                    // Buffers made by the old display are not drawn on the new one.
                    releaseQuadBuffers();
                    // The buffers were just released, so the layout must run again to recreate
                    // them on the new display.
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the FontRenderer used by the TextRenderer.
        /// </summary>
        public FontRenderer Font
        {
            get { return this.font; }
            set
            {
                if (value != this.font)
                {
                    this.font = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the text that the TextRenderer should output.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set
            {
                if (value != this.text)
                {
                    // Null is stored as an empty string, so createQuads can read text.Length and
                    // calcLines can iterate the text without a null check.
                    if (value == null)
                        value = "";
                    this.text = value;
                    // Any text change forces a full relayout, because character widths, wrapping
                    // and buffer sizes all depend on the text.
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the position and size of the text.
        /// </summary>
        public IntRect Position
        {
            get { return this.position; }
            set
            {
                if (value != this.position)
                {
                    this.position = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the depth of the text.
        /// </summary>
        public float Depth
        {
            get { return this.depth; }
            set
            {
                if (value != this.depth)
                {
                    this.depth = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        public Color Color
        {
            get { return this.color; }
            set
            {
                if (value != this.color)
                {
                    // Colors are baked into each quad when it is written, so a color change also
                    // needs the quads rebuilt.
                    this.color = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the back color of the text.
        /// </summary>
        public Color BackColor
        {
            get { return this.backColor; }
            set
            {
                if (value != this.backColor)
                {
                    this.backColor = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the x-scale of the text.
        /// </summary>
        public double XScale
        {
            get { return this.xScale; }
            set
            {
                if (value != this.xScale)
                {
                    this.xScale = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the y-scale of the text.
        /// </summary>
        public double YScale
        {
            get { return this.yScale; }
            set
            {
                if (value != this.yScale)
                {
                    this.yScale = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the horizontal alignment of the text.
        /// </summary>
        public HAlignment HAlignment
        {
            get { return this.hAlignment; }
            set
            {
                if (value != this.hAlignment)
                {
                    this.hAlignment = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the vertical alignment of the text.
        /// </summary>
        public VAlignment VAlignment
        {
            get { return this.vAlignment; }
            set
            {
                if (value != this.vAlignment)
                {
                    this.vAlignment = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text should be clipped.
        /// </summary>
        public bool Clip
        {
            get { return this.clip; }
            set
            {
                if (value != this.clip)
                {
                    this.clip = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text should be wrapped.
        /// </summary>
        public bool Wrap
        {
            get { return this.wrap; }
            set
            {
                if (value != this.wrap)
                {
                    this.wrap = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text should be italicized.
        /// </summary>
        public bool Italics
        {
            get { return this.italics; }
            set
            {
                if (value != this.italics)
                {
                    this.italics = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text should be underlined.
        /// </summary>
        public bool Underlined
        {
            get { return this.underlined; }
            set
            {
                if (value != this.underlined)
                {
                    this.underlined = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text should be scaled to fit within its position.
        /// </summary>
        public bool AutoScale
        {
            get { return this.autoScale; }
            set
            {
                if (value != this.autoScale)
                {
                    this.autoScale = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the expected ratio of the size of a character to its height.  Only applies to AutoScaled text.
        /// </summary>
        public double XYRatio
        {
            get { return this.xYRatio; }
            set
            {
                if (value != this.xYRatio)
                {
                    // XYRatio is only read by createQuads when AutoScale is on; it becomes the
                    // starting xScale before fitting.
                    this.xYRatio = value;
                    this.needCalc = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the text will use a orthogonal transform, XY plane upward Z, causing the text to appear flat and independent on the screen.
        /// </summary>
        public bool UseOrthogonalTransforms
        {
            get { return this.useOrthogonalTransforms; }
            // This setter does not mark the layout stale, because the flag only changes what Draw
            // does with the display state, not the quads.
            set { this.useOrthogonalTransforms = value; }
        }
        /// <summary>
        /// Gets a rectangle describing where on the screen the text is.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                // Reading the bounds triggers layout if it is stale, so the result always matches
                // what Draw would render.
                if (this.needCalc)
                    this.createQuads();
                return this.boundingRect;
            }
        }
        #endregion

        /// <summary>
        /// Returns the rectangle corresponding to the char at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The rectangle corresponding to the char at the specified index.</returns>
        public Rect GetCharPosition(int index)
        {
            if (this.needCalc)
                this.createQuads();
            // Entry 0 of charPos is the zero-width start rectangle and entry k+1 is character k.
            // So index -1 returns the start position, and an index outside -1..Text.Length-1
            // throws from the array access.
            return this.charPos[index + 1];
        }

        #region Fields
        private Display dis;
        private FontRenderer font;
        private string text = "";
        private IntRect position = new IntRect(0, 0, 0, 0);
        private float depth = 0.0F;
        private Color color = Color.White;
        private Color backColor = Color.Transparent;
        private double xScale = 1.0;
        private double yScale = 1.0;
        private double xYRatio = 1.0;
        private HAlignment hAlignment;
        private VAlignment vAlignment;
        private bool clip = false;
        private bool wrap = false;
        private bool italics = false;
        private bool underlined = false;
        private bool autoScale = false;
        private bool useOrthogonalTransforms = false;
        /// <summary>
        /// Has Text.Length + 1 entries. A '\n' is laid out as a space, so every character of the
        /// text has exactly one rectangle.
        /// </summary>
        private IntRect[] charPos;
        /// <summary>
        /// Union of the start rectangle charPos[0] and every character rectangle, in screen pixels.
        /// </summary>
        private IntRect boundingRect = new IntRect();
        private QuadBuffer qbBack;
        private QuadBuffer qbFore;
        private QuadBuffer qbUnder;
        /// <summary>
        /// Starts true, so the first Draw or query lays the text out.
        /// </summary>
        private bool needCalc = true;
        #endregion

        #region Private Methods
        private void createQuads()
        {
            this.charPos = new IntRect[text.Length + 1];
            // AutoScale discards any previous scale and measures first at xScale = XYRatio, yScale
            // = 1. This keeps repeated layouts from compounding the scale.
            if (this.autoScale)
            {
                this.xScale = this.xYRatio;
                this.yScale = 1.0;
            }
            List<Line> lines = this.calcLines();
            if (this.autoScale)
            {
                double maxLineWidth = this.getMaxWidth(lines);
                if (this.position.Width / maxLineWidth < this.position.Height / (lines.Count * this.font.FontHeight))
                {
                    this.xScale *= this.position.Width / maxLineWidth;
                    this.yScale *= this.position.Width / maxLineWidth;
                }
                else
                {
                    this.yScale *= this.position.Height / (lines.Count * this.font.FontHeight);
                    this.xScale *= this.yScale;
                }
                // Lines are measured again at the new scale, because per-character widths are
                // truncated after scaling and wrapping depends on them.
                lines = this.calcLines();
            }
            int charCount = this.countChars(lines);
            // A background buffer exists only when the back color has some alpha. The underline
            // buffer exists only when Underlined is set. Each buffer is recreated only when its
            // size no longer equals the character count.
            if (this.backColor.A > 0)
            {
                if (this.qbBack == null || this.qbBack.Size != charCount)
                {
                    if (this.qbBack != null)
                        this.qbBack.Dispose();
                    this.qbBack = this.dis.CreateQuadBuffer(charCount);
                }
            }
            else
            {
                if (this.qbBack != null)
                {
                    this.qbBack.Dispose();
                    this.qbBack = null;
                }
            }
            if (this.qbFore == null || this.qbFore.Size != charCount)
            {
                if (this.qbFore != null)
                    this.qbFore.Dispose();
                this.qbFore = this.dis.CreateQuadBuffer(charCount);
            }
            if (this.underlined)
            {
                if (this.qbUnder == null || this.qbUnder.Size != charCount)
                {
                    if (this.qbUnder != null)
                        this.qbUnder.Dispose();
                    this.qbUnder = this.dis.CreateQuadBuffer(charCount);
                }
            }
            else
            {
                if (this.qbUnder != null)
                {
                    this.qbUnder.Dispose();
                    this.qbUnder = null;
                }
            }

            IntRect charEnd = new IntRect();
            // Vertical placement uses the total scaled height of all lines. Example for Center: Y
            // 0, Height 100, FontHeight 20, two lines, yScale 1 gives 50 - 20 = 30.
            if (this.vAlignment == VAlignment.Top)
                charEnd.Y = this.position.Y;
            else if (this.vAlignment == VAlignment.Center)
                charEnd.Y = (int)(this.position.Y + this.position.Height / 2 - this.font.FontHeight * lines.Count * this.yScale / 2);
            else
                charEnd.Y = (int)(this.position.Bottom - this.font.FontHeight * lines.Count * this.yScale);
            charEnd.Height = (int)(this.font.FontHeight * this.yScale);

            // The start rectangle has line height at the first line's Y. Its X is the box's left,
            // middle or right edge, not the first line's aligned start.
            this.charPos[0] = charEnd;
            if (this.hAlignment == HAlignment.Left)
                this.charPos[0].X = this.position.X;
            else if (this.hAlignment == HAlignment.Center)
                this.charPos[0].X = this.position.X + this.position.Width / 2;
            else
                this.charPos[0].X = this.position.Right;
            this.charPos[0].Width = 0;
            // Bounds are seeded with the zero-width start rectangle, so empty text still yields a
            // rectangle at the alignment point.
            this.boundingRect = this.charPos[0];

            int i = 0;
            foreach (Line line in lines)
            {
                // Each line is aligned separately using its measured width. That width includes
                // the italics bend and any trailing whitespace not subtracted by calcLines.
                if (this.hAlignment == HAlignment.Left)
                    charEnd.X = this.position.X;
                else if (this.hAlignment == HAlignment.Center)
                    charEnd.X = this.position.X + this.position.Width / 2 - line.Width / 2;
                else
                    charEnd.X = this.position.Right - line.Width;
                // Resetting Width to 0 makes the first character of the line start exactly at the
                // line's X, since each step moves X to the previous right edge.
                charEnd.Width = 0;
                foreach (Word word in line.Words)
                {
                    string text = word.Text;
                    foreach (char c in text)
                    {
                        charEnd.X = charEnd.Right;
                        // Each character is as wide as its font width times xScale, truncated to
                        // whole pixels, the same way calcLines measured it.
                        charEnd.Width = (int)(this.font.GetCharWidth(c) * this.xScale);
                        // All three quads share the character rectangle, depth and italics bend.
                        // The background quad uses the character's own glyph rect with backColor,
                        // and the underline quad uses the '_' glyph in the text color.
                        if (this.qbBack != null)
                            this.qbBack.Write(i, new Quad(charEnd, this.depth, italics ? this.font.ItalicsXBend * this.xScale : 0.0F, 0.0F, 0.0F, new Vector(0.5F, 0.5F), this.backColor, this.font.GetCharRect(c)));
                        this.qbFore.Write(i, new Quad(charEnd, this.depth, italics ? this.font.ItalicsXBend * this.xScale : 0.0F, 0.0F, 0.0F, new Vector(0.5F, 0.5F), this.color, this.font.GetCharRect(c)));
                        if (this.qbUnder != null)
                            this.qbUnder.Write(i, new Quad(charEnd, this.depth, italics ? this.font.ItalicsXBend * this.xScale : 0.0F, 0.0F, 0.0F, new Vector(0.5F, 0.5F), this.color, this.font.GetCharRect('_')));
                        // The rectangle is stored at i + 1 because slot 0 holds the start
                        // position.
                        this.charPos[i + 1] = charEnd;
                        i++;

                        // The bounds grow to cover every character rectangle written.
                        if (charEnd.Left < this.boundingRect.Left)
                            this.boundingRect.Left = charEnd.Left;
                        if (charEnd.Right > this.boundingRect.Right)
                            this.boundingRect.Right = charEnd.Right;
                        if (charEnd.Top < this.boundingRect.Top)
                            this.boundingRect.Top = charEnd.Top;
                        if (charEnd.Bottom > this.boundingRect.Bottom)
                            this.boundingRect.Bottom = charEnd.Bottom;
                    }
                }
                // Lines are stacked by the scaled font height. charEnd.Height stays at that same
                // value for every line.
                charEnd.Y += (int)(this.font.FontHeight * this.yScale);
            }
            this.needCalc = false;
        }
        /// <summary>
        /// Splits the text into lines of words, measuring in xScale-scaled pixels. A word is a run
        /// of non-whitespace characters plus the single whitespace character that ends it. Word and
        /// Line are structs, so adding newWord to a list stores a copy, and resetting newWord
        /// afterwards does not change the stored word.
        /// </summary>
        List<Line> calcLines()
        {
            List<Line> list = new List<Line>();
            Word newWord;
            newWord.Text = "";
            newWord.Width = 0;
            Line newLine;
            newLine.Words = new List<Word>();
            // Each line starts with the scaled italics bend as width, which leaves room for the
            // slant of the last glyph.
            newLine.Width = this.italics ? (int)(this.font.ItalicsXBend * this.xScale) : 0;
            foreach (char c in this.text)
            {
                if (c == '\n')
                {
                    // A newline is kept as a trailing space on the current word before the line is
                    // closed. This keeps the laid-out character count equal to the text length.
                    newWord.Text += " ";
                    newWord.Width += (int)(this.font.GetCharWidth(' ') * this.xScale);
                    newLine.Words.Add(newWord);
                    newLine.Width += newWord.Width;
                    list.Add(newLine);
                    newLine = new Line();
                    newLine.Words = new List<Word>();
                    newLine.Width = this.italics ? (int)(this.font.ItalicsXBend * this.xScale) : 0;
                    newWord.Text = "";
                    newWord.Width = 0;
                }
                else if (char.IsWhiteSpace(c))
                {
                    // Any other whitespace character ends the current word and stays attached to
                    // the end of it.
                    newWord.Text += c;
                    newWord.Width += (int)(this.font.GetCharWidth(c) * this.xScale);
                    newLine.Words.Add(newWord);
                    newLine.Width += newWord.Width;
                    newWord.Text = "";
                    newWord.Width = 0;
                }
                else
                {
                    // This is the forced mid-word break. It fires when the line has no finished
                    // words yet, the partial word is non-empty, and adding c would overflow
                    // Position.Width. The partial word becomes a line of its own, and c starts the
                    // next line.
                    if (newLine.Words.Count == 0 && newWord.Text.Length > 0 && wrap && newLine.Width + newWord.Width + this.font.GetCharWidth(c) * this.xScale > this.position.Width)
                    {
                        newLine.Words.Add(newWord);
                        newLine.Width += newWord.Width;
                        list.Add(newLine);
                        newLine = new Line();
                        newLine.Words = new List<Word>();
                        newLine.Width = this.italics ? (int)(this.font.ItalicsXBend * this.xScale) : 0;
                        newWord.Text = "";
                        newWord.Width = 0;
                    }

                    newWord.Text += c;
                    newWord.Width += (int)(this.font.GetCharWidth(c) * this.xScale);
                    // When a word no longer fits after earlier words on the line, the line is
                    // closed without it, and the in-progress word carries over into the new line.
                    if (wrap && newLine.Words.Count > 0 && newLine.Width + newWord.Width > this.position.Width)
                    {
                        // Every word already on the line ends in whitespace here. The width of
                        // that whitespace character is taken off the closed line, so alignment
                        // ignores the trailing gap.
                        newLine.Width -= this.font.GetCharWidth(newLine.Words[newLine.Words.Count - 1].Text[newLine.Words[newLine.Words.Count - 1].Text.Length - 1]);
                        list.Add(newLine);
                        newLine = new Line();
                        newLine.Words = new List<Word>();
                        newLine.Width = this.italics ? (int)(this.font.ItalicsXBend * this.xScale) : 0;
                    }
                }
            }
            // The last word, possibly empty, always closes a final line. So the list has at least
            // one line, even for empty text.
            newLine.Words.Add(newWord);
            newLine.Width += newWord.Width;
            list.Add(newLine);
            return list;
        }
        /// <summary>
        /// Sums word lengths. The result equals the number of quads createQuads writes and the size
        /// each buffer must have.
        /// </summary>
        private int countChars(List<Line> lines)
        {
            int count = 0;
            foreach (Line l in lines)
            {
                foreach (Word w in l.Words)
                {
                    count += w.Text.Length;
                }
            }
            return count;
        }
        /// <summary>
        /// Returns the widest line in scaled pixels, italics bend included. AutoScale divides
        /// Position.Width by this value.
        /// </summary>
        private double getMaxWidth(List<Line> lines)
        {
            double w = 0;
            foreach (Line l in lines)
            {
                if (l.Width > w)
                    w = l.Width;
            }
            return w;
        }
        #endregion

        /// <summary>
        /// Text holds the characters that will be drawn. Width is the sum of their truncated,
        /// scaled widths.
        /// </summary>
        private struct Word
        {
            public string Text;
            public int Width;
        }
        /// <summary>
        /// Width is the sum of the word widths plus the italics bend, less any trailing whitespace
        /// removed at a wrap.
        /// </summary>
        private struct Line
        {
            public List<Word> Words;
            public int Width;
        }
    }
}
