// Stand-in for Managed DirectX 1.1 Direct3DX (TextureLoader, SurfaceLoader in Microsoft.DirectX.Direct3D):
// images are decoded with System.Drawing into 32-bit ARGB textures of the image's own size, the colour
// key becoming transparent black; only the members the project calls.
using System;
using System.Drawing;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
	[Flags] public enum Filter { None = 1, Triangle = 4, Dither = 0x80000 }
	public enum ImageFileFormat { Bmp = 0 }

	public struct ImageInformation
	{
		public int Width, Height;
	}

	public static class TextureLoader
	{
		/// <summary>
		/// Backslashes in the path are taken as separators, as on Windows.
		/// </summary>
		public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey, ref ImageInformation srcInformation)
		{
			using(Bitmap image = new Bitmap(srcFile.Replace('\\', Path.DirectorySeparatorChar)))
			{
				srcInformation.Width = image.Width;
				srcInformation.Height = image.Height;
				return new Texture(device, image, colorKey);
			}
		}

		public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			using(Bitmap image = new Bitmap(stream))
			{
				return new Texture(device, image, colorKey);
			}
		}
	}

	public static class SurfaceLoader
	{
		/// <summary>
		/// Saves the given part of a surface made from a bitmap.
		/// </summary>
		public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface, Rectangle srcRect)
		{
			using(Bitmap part = srcSurface.image.Clone(srcRect, srcSurface.image.PixelFormat))
			{
				part.Save(destFile, System.Drawing.Imaging.ImageFormat.Bmp);
			}
		}
	}
}
