/*
 * Wraps a Direct3D texture built from a size, an image file or a Bitmap, in either 32-bit ARGB or
 * DXT3 format. Compressed textures keep a GDI+ Bitmap copy that Read uses, and they reject Write.
 * Uncompressed textures are read and written by locking mip level 0 on first access and leaving it
 * locked until prepareForRendering unlocks it. Optional alpha processing recolours fully
 * transparent pixels from their neighbours, either on the locked texture or on the Bitmap before
 * upload.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Ixmeno.Geometry.Dim3;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Graphics
{
	public class Win32Texture : Texture, IWin32Texture
	{
		#region Constructors

		internal Win32Texture(Size size, bool compressed, Device dev) : base(null, Color.FromArgb(0, 0, 0, 0), false, compressed)
		{
			// Allocated dimensions are rounded up to powers of two, so 100x60 becomes 128x64,
			// while size keeps the requested 100x60.
			textureSize.Width = makePow2(size.Width);
			textureSize.Height = makePow2(size.Height);

			this.size = size;
			this.dev = dev;

			if(compressed)
			{
				bmp = new Bitmap(size.Width, size.Height);
			}
			else
			{
				bmp = null;
			}

			// A mip level count of 0 asks Direct3D for a full mipmap chain.
			texture = new Microsoft.DirectX.Direct3D.Texture(dev, textureSize.Width, textureSize.Height, 0, Usage.None, compressed ? Format.Dxt3 : Format.A8R8G8B8, Pool.Managed);
		}

		internal Win32Texture(AbsolutePath filepath, IntColor colorKey, bool processAlpha, bool compressed, Device dev) : base(filepath, colorKey, processAlpha, compressed)
		{
			this.dev = dev;

			if(compressed && processAlpha)
			{
				// must process alpha at app level if we need compressed data
				createFromBitmap((Bitmap)Image.FromFile(filepath), colorKey, processAlpha, compressed, dev);
				return;
			}

			if(compressed)
			{
				bmp = (Bitmap)Image.FromFile(filepath);
			}
			else
			{
				bmp = null;
			}

			ImageInformation info = new ImageInformation();
			// Width and height 0 take the image's own size. info receives the source image
			// dimensions, which can be smaller than the allocated level-0 size read back below.
			texture = TextureLoader.FromFile(dev, filepath, 0, 0, 1, Usage.None, compressed ? Format.Dxt3 : Format.A8R8G8B8, Pool.Managed, Filter.None, Filter.Triangle | Filter.Dither, colorKey, ref info);
			textureSize = new Size(texture.GetLevelDescription(0).Width, texture.GetLevelDescription(0).Height);
			size = new Size(info.Width, info.Height);

			// Only uncompressed textures reach this point with processAlpha set, because the
			// compressed case returned above.
			if(processAlpha)
			{
				this.processAlpha();
			}
		}

		internal Win32Texture(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed, Device dev) : base(null, Color.FromArgb(0, 0, 0, 0), processAlpha, compressed)
		{
			createFromBitmap(bmp, colorKey, processAlpha, compressed, dev);
		}

		private void createFromBitmap(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed, Device dev)
		{
			this.dev = dev;

			// Alters the caller's Bitmap in place before it is uploaded.
			if(processAlpha)
			{
				Win32Texture.processAlpha(bmp);
			}

			if(compressed)
			{
				this.bmp = bmp;

				MemoryStream stream = new MemoryStream();
				bmp.Save(stream, ImageFormat.Bmp);
				// Rewinds the stream so the loader reads the saved BMP from its start.
				stream.Position = 0;

				texture = TextureLoader.FromStream(dev, stream, 0, 0, 1, Usage.None, compressed ? Format.Dxt3 : Format.A8R8G8B8, Pool.Managed, Filter.None, Filter.Triangle | Filter.Dither, colorKey);
			}
			else
			{
				this.bmp = null;
				// This branch uploads the Bitmap as it is, and colorKey is not applied here.
				texture = new Microsoft.DirectX.Direct3D.Texture(dev, bmp, Usage.None, Pool.Managed);
			}
			textureSize = new Size(texture.GetLevelDescription(0).Width, texture.GetLevelDescription(0).Height);
			size = new Size(bmp.Width, bmp.Height);
		}

		#endregion

		#region Destructor

		~Win32Texture()
		{
			Dispose();
		}

		#endregion

		#region Disposer

		public override void Dispose()
		{
			if(texture != null) texture.Dispose();

			GC.SuppressFinalize(this);
		}

		#endregion

		#region Image Access methods

		public override IntColor Read(int x, int y)
		{
			// Compressed textures are never locked for reading; their pixels come from the
			// retained Bitmap.
			if(bmp != null) // we already have an image on hand
			{
				return (IntColor)bmp.GetPixel(x, y);
			}

			if(!locked)
			{
				lockTex();
			}

			unsafe
			{
				// The row offset uses the locked pitch, which may exceed width*4. With pitch 512,
				// pixel (3, 2) is at byte 2*512 + 3*4 = 1036.
				int* pixel = (int*)((byte*)gs.InternalDataPointer + y * pitch + x * sizeof(int));
				return (IntColor)(*pixel);
			}
		}

		public override void Write(int x, int y, IntColor col)
		{
			if(compressed)
			{
				throw new NotSupportedException("Cannot write to compressed textures");
			}

			if(!locked)
			{
				lockTex();
			}

			unsafe
			{
				int* pixel = (int*)((byte*)gs.InternalDataPointer + y * pitch + x * sizeof(int));
				*pixel = (int)col;
			}
		}

		#endregion

		#region Image access properties

		public override Size Size { get { return size; } }

		#endregion

		#region (Private members)

		/// <summary>
		/// For each fully transparent pixel, replaces its colour with the alpha-weighted average of
		/// its eight neighbours, keeping it transparent. Neighbours with alpha 0 add nothing,
		/// including pixels already processed earlier in the scan and positions off the edge.
		/// </summary>
		private void processAlpha()
		{
			for(int y = 0; y < size.Height; y++)
			{
				for(int x = 0; x < size.Width; x++)
				{
					if(this[x, y].A == 0)
					{
						int px = 0, pr = 0, pg = 0, pb = 0;
						IntColor c;
						
						c = this.getPixel(x - 1, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x + 1, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x - 1, y);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x + 1, y);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x - 1, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = this.getPixel(x + 1, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;

						// Example: one neighbour with A 255, R 255 and one with A 128, G 200 give
						// px = 383, pr = 65025/383 = 169 and pg = 25600/383 = 66. If every
						// neighbour is transparent, px stays 0 and the pixel becomes black. The
						// sums peak at 8*255*255, well within int.
						if(px > 0)
						{
							pr /= px;
							pg /= px;
							pb /= px;
						}

						this[x, y] = new IntColor(0, (byte)pr, (byte)pg, (byte)pb);
					}
				}
			}
		}

		/// <summary>
		/// Out-of-range coordinates read as transparent black, so border pixels simply have fewer
		/// contributing neighbours.
		/// </summary>
		private IntColor getPixel(int x, int y)
		{
			if(x >= 0 && x < size.Width && y >= 0 && y < size.Height)
			{
				return this[x, y];
			}
			else
			{
				return new IntColor(0, 0, 0, 0);
			}
		}

		/// <summary>
		/// Performs the same neighbour averaging with GetPixel/SetPixel on a GDI+ Bitmap, so it
		/// also serves textures that will be compressed.
		/// </summary>
		private static void processAlpha(Bitmap bmp)
		{
			Size size = bmp.Size;
			for(int y = 0; y < size.Height; y++)
			{
				for(int x = 0; x < size.Width; x++)
				{
					if(bmp.GetPixel(x, y).A == 0)
					{
						int px = 0, pr = 0, pg = 0, pb = 0;
						IntColor c;

						c = getPixel(bmp, x - 1, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x + 1, y - 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x - 1, y);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x + 1, y);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x - 1, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;
						
						c = getPixel(bmp, x + 1, y + 1);
						px += c.A; pr += c.R * c.A; pg += c.G * c.A; pb += c.B * c.A;

						if(px > 0)
						{
							pr /= px;
							pg /= px;
							pb /= px;
						}

						bmp.SetPixel(x, y, (Color)new IntColor(0, (byte)pr, (byte)pg, (byte)pb));
					}
				}
			}
		}

		private static IntColor getPixel(Bitmap bmp, int x, int y)
		{
			if(x >= 0 && x < bmp.Size.Width && y >= 0 && y < bmp.Size.Height)
			{
				return (IntColor)bmp.GetPixel(x, y);
			}
			else
			{
				return new IntColor(0, 0, 0, 0);
			}
		}

		private Device dev;

		private Microsoft.DirectX.Direct3D.Texture texture;

		private Bitmap bmp;

		private Size size;

		private Size textureSize;

		/// <summary>
		/// Lock state: gs exposes level 0 and pitch is its row stride in bytes, both meaningful
		/// only while locked is true.
		/// </summary>
		private GraphicsStream gs;
		private int pitch;
		private bool locked;

		Microsoft.DirectX.Direct3D.Texture IWin32Texture.getTexture()
		{
			return texture;
		}

		Size IWin32Texture.getTextureSize()
		{
			return textureSize;
		}

		/// <summary>
		/// Read and Write leave level 0 locked; this releases the lock before the texture is drawn
		/// and does nothing when nothing is locked.
		/// </summary>
		void IWin32Texture.prepareForRendering()
		{
			if(locked)
			{
				unlockTex();
			}
		}

		/// <summary>
		/// Returns the smallest power of two not below x, so 300 gives 512 and values of 1 or less
		/// give 1.
		/// </summary>
		private int makePow2(int x)
		{
			int y = 1;
			while(y < x)
			{
				y *= 2;
			}
			return y;
		}

		/// <summary>
		/// Locks level 0 for direct pixel access; calling it again without unlockTex throws.
		/// </summary>
		private void lockTex()
		{
			if(locked)
			{
				throw new InvalidOperationException("Specified image is already locked.");
			}

			gs = texture.LockRectangle(0, LockFlags.None, out pitch);
			locked = true;
		}

		private void unlockTex()
		{
			if(!locked)
			{
				throw new InvalidOperationException("Specified image is either not locked or already unlocked.");
			}

			texture.UnlockRectangle(0);
			gs.Dispose();

			gs = null;
			locked = false;
		}

		#endregion
	}
}
