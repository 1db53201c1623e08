/*
 * Base for pixel images tied to a file. Subclasses supply the size and the pixel reads and writes.
 * This class builds on them a GDI+ bitmap copy and an IPicture view that covers the whole texture
 * in white with point mode. The file path, color key and the alpha-processing and compression
 * flags are fixed at construction and only reported back.
 */
using System; using System.Drawing; using System.Drawing.Drawing2D; using System.Drawing.Imaging;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
    [DeserializeOnce]
    public abstract class Texture : IPixelMap, IPicture, IDisposable
    {
        public static readonly Color DefaultColorKey = Color.Magenta;

        protected readonly AbsolutePath filepath;
        protected readonly IntColor colorKey;
        protected readonly bool alphaProcessed, compressed;

        public abstract IntColor Read(int x, int y);
        public abstract void Write(int x, int y, IntColor col);

        public abstract System.Drawing.Size Size { get; }

        protected Texture(AbsolutePath filepath, IntColor colorKey, bool alphaProcessed, bool compressed)
        {
            this.filepath = filepath; this.colorKey = colorKey; this.alphaProcessed = alphaProcessed; this.compressed = compressed;
        }

        public virtual void Dispose() { }

        public Bitmap ToBitmap()
        {
            // Copies pixel by pixel through the indexer, which calls Read, into a new 32-bit ARGB
            // bitmap. Size is fetched again on each loop test. The caller owns the returned
            // bitmap.
            Bitmap bmp = new Bitmap(Size.Width, Size.Height, PixelFormat.Format32bppArgb);

            for (int y = 0; y < Size.Height; y++)
                for (int x = 0; x < Size.Width; x++)
                    bmp.SetPixel(x, y, this[x, y]);

            return bmp;
        }

        /// <summary>
        /// Both accessors route to the abstract Read and Write, so bounds handling is up to the
        /// subclass.
        /// </summary>
        public IntColor this[int x, int y] { get { return Read(x, y); } set { Write(x, y, value); } }

        Texture IPicture.Texture { get { return this; } }
        TextureMode IPicture.TextureMode { get { return TextureMode.Point; } }
        IntColor IPicture.Color { get { return Color.White; } }
        Vector IPicture.Size { get { return Size; } }
        Rect IPicture.Source { get { return SourceRect; } }

        /// <summary>
        /// Spans the whole texture from the origin.
        /// </summary>
        public Rect SourceRect { get { return new Rect(0, 0, Size.Width, Size.Height); } }

        public bool Compressed { get { return compressed; } }
        public AbsolutePath FilePath { get { return filepath; } }
        public IntColor ColorKey { get { return colorKey; } }
        public bool AlphaProcessed { get { return alphaProcessed; } }
    }
}
