using System;
using System.Drawing;
using Ixmeno.Factories;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using System.Drawing.Imaging;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Holds pixel data for the display. Coords are (Width, Height).
	/// </summary>
	public class PixelMap : IPixelMap
	{
		private Texture[,] regions;
		private Size mapSize;
		private Size regionSize;
		private TextureMode textureMode;

		/// <summary>
		/// Constructs a blank pixel map.
		/// </summary>
		/// <param name="fac"></param>
		/// <param name="mapSize"></param>
		public PixelMap(ITextureFactory fac, Size mapSize, Size regionSize, TextureMode textureMode)
		{
			// Tiles cover the map, rounding up: a 300x200 map with 128x128 tiles gives 3x2 tiles,
			// and the last column and row are only partly used.
			this.mapSize = mapSize;
			this.regionSize = regionSize;
			this.textureMode = textureMode;
			int hRegions = mapSize.Width / regionSize.Width;
			if (mapSize.Width % regionSize.Width > 0)
				hRegions++;
			int vRegions = mapSize.Height / regionSize.Height;
			if (mapSize.Height % regionSize.Height > 0)
				vRegions++;
			regions = new Texture[hRegions, vRegions];
			for (int x = 0; x < hRegions; x++)
				for (int y = 0; y < vRegions; y++)
					regions[x, y] = fac.Create(regionSize);
		}

		/// <summary>
		/// Constructs a pixel map from a texture.
		/// </summary>
		/// <param name="fac"></param>
		/// <param name="tex"></param>
		public PixelMap(ITextureFactory fac, Texture tex, Size regionSize, TextureMode textureMode) : this(fac, tex.Size, regionSize, textureMode)
		{
			// Each pixel is copied one at a time through Write, which finds the tile and the
			// offset inside it.
			for (int x = 0; x < tex.Size.Width; x++)
				for (int y = 0; y < tex.Size.Height; y++)
					Write(x, y, tex.Read(x, y));
		}

		/// <summary>
		/// Constructs a pixel map from a bitmap.
		/// </summary>
		/// <param name="fac"></param>
		/// <param name="bmp"></param>
		public PixelMap(ITextureFactory fac, Bitmap bmp, Size regionSize, TextureMode textureMode) : this(fac, bmp.Size, regionSize, textureMode)
		{
			for (int x = 0; x < bmp.Size.Width; x++)
				for (int y = 0; y < bmp.Size.Height; y++)
					Write(x, y, (IntColor)bmp.GetPixel(x, y));
		}

		/// <summary>
		/// Disposes the PixelMap.
		/// </summary>
		~PixelMap()
		{
			// The finalizer disposes the tile textures as well; Dispose then suppresses
			// finalization so the tiles are not disposed twice.
			Dispose();
		}

		#region IDisposable Members

		/// <summary>
		/// Deallocates memory used by the PixelMap.
		/// </summary>
		public void Dispose()
		{
			foreach (Texture tex in regions)
				tex.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion
		#region IPixelMap Members

		/// <summary>
		/// Draws the PixelMap onto the display in the specified positions.
		/// </summary>
		/// <param name="dis"></param>
		/// <param name="rect"></param>
		/// <param name="depth"></param>
		/// <param name="col"></param>
		public void Draw(Display dis, Rect rect, float depth, IntColor col)
		{
			for (int y = 0; y < regions.GetLength(1); y++)
				for (int x = 0; x < regions.GetLength(0); x++)
				{
					Rect position = new Rect();
					// Every tile spans regionSize/mapSize of the target rectangle, so a partial
					// edge tile still draws at full tile width and runs past the rectangle's right
					// or bottom edge.
					position.Left = rect.Left + x * rect.Width * ((float)regionSize.Width / (float)mapSize.Width);
					position.Right = rect.Left + (x + 1) * rect.Width * ((float)regionSize.Width / (float)mapSize.Width);
					position.Top = rect.Top + y * rect.Height * ((float)regionSize.Height / (float)mapSize.Height);
					position.Bottom = rect.Top + (y + 1) * rect.Height * ((float)regionSize.Height / (float)mapSize.Height);
					Texture tex = regions[x, y];
					// State is set per tile because each tile has its own texture.
					dis.State.Texture = tex;
					dis.State.TextureMode = textureMode;
					dis.Draw(new Quad(position, depth, 0, 0, 0, new Vector(0.5f, 0.5f), col, tex.SourceRect));
				}
		}

		/// <summary>
		/// Sets a location in the map.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="col"></param>
		public void Write(int x, int y, IntColor col)
		{
			Texture reg = GetRegion(x, y);
			// The modulo gives the pixel's offset inside its tile; with 128-pixel tiles, x = 300
			// lands at 44 in tile column 2.
			reg.Write(x % regionSize.Width, y % regionSize.Height, col);
		}

		/// <summary>
		/// Requests the color at a location in the map.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public IntColor Read(int x, int y)
		{
			Texture reg = GetRegion(x, y);
			return reg.Read(x % regionSize.Width, y % regionSize.Height);
		}

		/// <summary>
		/// Gets the texture the given pixel is in.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public Texture GetRegion(int x, int y)
		{
			// Negative or too large coordinates fall outside the array and throw.
			return regions[x / regionSize.Width, y / regionSize.Height];
		}

		/// <summary>
		/// Sets or Requests the color at a location in the map. Coords are (Width, Height).
		/// </summary>
		public IntColor this[int x, int y]
		{
			get { return Read(x, y); }
			set { Write(x, y, value); }
		}

		/// <summary>
		/// Gets the textures the pixels are stored in.
		/// </summary>
		/// <returns></returns>
		public Texture[,] GetRegions()
		{
			// A shallow copy: the caller may rearrange the array but gets the same textures, which
			// the map still disposes.
			return (Texture[,])regions.Clone();
		}

		#endregion

		#region IPixelMap Members

		/// <summary>
		/// Gets the size of the pixel map.
		/// </summary>
		public Size Size
		{
			get { return mapSize; }
		}

		/// <summary>
		/// Gets the size of each sub-region of the pixel map.
		/// </summary>
		public Size RegionSize
		{
			get { return regionSize; }
		}

		#endregion

		#region Fill Methods
		/// <summary>
		/// Fills the whole PixelMap with the specified col.
		/// </summary>
		/// <param name="map"></param>
		/// <param name="col"></param>
		public static void Fill(IPixelMap map, IntColor col)
		{
			Fill(map, new Rect(0, 0, map.Size.Width, map.Size.Height), col);
		}
		/// <summary>
		/// Fills an area of the PixelMap with the specified col.
		/// </summary>
		/// <param name="area"></param>
		/// <param name="col"></param>
		public static void Fill(IPixelMap map, Rect area, IntColor col)
		{
			// The area is clamped to the map so that the inclusive loops below stay inside it;
			// Right and Bottom are counted as filled pixels.
			IntRect ar = (IntRect)area;
			if (ar.Left < 0)
				ar.Left = 0;
			if (ar.Right >= map.Size.Width)
				ar.Right = map.Size.Width - 1;
			if (ar.Top < 0)
				ar.Top = 0;
			if (ar.Bottom >= map.Size.Height)
				ar.Bottom = map.Size.Height - 1;
			for (int y = ar.Top; y <= ar.Bottom; y++)
				for (int x = ar.Left; x <= ar.Right; x++)
					map[x, y] = col;
		}

		/// <summary>
		/// Fills an area of the PixelMap with the specified col.
		/// </summary>
		/// <param name="area"></param>
		/// <param name="col"></param>
		public static void Fill(IPixelMap map, Circle area, IntColor col)
		{
			IntRect ar = (IntRect)area.BoundingRect;
			if (ar.Left < 0)
				ar.Left = 0;
			if (ar.Right >= map.Size.Width)
				ar.Right = map.Size.Width - 1;
			if (ar.Top < 0)
				ar.Top = 0;
			if (ar.Bottom >= map.Size.Height)
				ar.Bottom = map.Size.Height - 1;
			for (int y = ar.Top; y <= ar.Bottom; y++)
				for (int x = ar.Left; x <= ar.Right; x++)
					if (area.Contains(new Vector(x, y)))
						map[x, y] = col;
		}

		/// <summary>
		/// Fills an area of the PixelMap with the specified col.
		/// </summary>
		/// <param name="area"></param>
		/// <param name="col"></param>
		public static void Fill(IPixelMap map, Polygon area, IntColor col)
		{
			IntRect ar = (IntRect)area.BoundingRect;
			if (ar.Left < 0)
				ar.Left = 0;
			if (ar.Right >= map.Size.Width)
				ar.Right = map.Size.Width - 1;
			if (ar.Top < 0)
				ar.Top = 0;
			if (ar.Bottom >= map.Size.Height)
				ar.Bottom = map.Size.Height - 1;
			for (int y = ar.Top; y <= ar.Bottom; y++)
				for (int x = ar.Left; x <= ar.Right; x++)
					if (area.Contains(new Vector(x, y)))
						map[x, y] = col;
		}

		/// <summary>
		/// Fills an area of the PixelMap with the specified col.
		/// </summary>
		/// <param name="area"></param>
		/// <param name="col"></param>
		public static void Fill(IPixelMap map, IShape area, IntColor col)
		{
			// A general shape has no bounding rectangle here, so every pixel of the map is tested.
			for (int y = 0; y < map.Size.Height; y++)
				for (int x = 0; x < map.Size.Width; x++)
					if (area.Contains(new Vector(x, y)))
						map[x, y] = col;
		}
		#endregion
	}
}
