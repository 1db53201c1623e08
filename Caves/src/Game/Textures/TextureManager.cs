/*
 * Holds two kinds of textures. Common textures come from files under Constants.TexturesPath and
 * are cached by name. Level textures are saved with the level as length-prefixed image bytes. The
 * original bytes of each level texture are kept so that a save writes them back unchanged, and
 * only textures without stored bytes are re-encoded. Imports and trims record undo actions on
 * game.Vcr. Collision outlines are traced from the alpha channel and cached per texture key and
 * scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Physics2DDotNet.Shapes;
using System.Drawing.Drawing2D;
using Ixmeno.Vcr;

namespace Caves.Game.Textures
{
	class TextureManager
	{
		public TextureManager(Game game)
		{
			this.game = game;
		}
		public void LoadFromStream(Stream stream)
		{
			// The format read here is an int count, then for each entry a length-prefixed name
			// string and a texture block as read by LoadTextureFromStream.
			BinaryReader br = new BinaryReader(stream);
			int count = br.ReadInt32();
			for (int i = 0; i < count; i++)
			{
                string name = br.ReadString();
                byte[] tex_stream;
				Texture tex = LoadTextureFromStream(game.App.Display, stream, out tex_stream);
                // A name already present throws on this Add, before the texture itself is stored.
                levelTextureStreams.Add(name, tex_stream);
				levelTextures.Add(name, tex);
			}
		}
		public void SaveToStream(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write(levelTextures.Count);
			foreach (KeyValuePair<string, Texture> p in levelTextures)
			{
				bw.Write(p.Key);
                // The writer is flushed before image bytes are written straight to the underlying
                // stream.
                bw.Flush();

                if (levelTextureStreams.ContainsKey(p.Key))
                {
                    byte[] data = levelTextureStreams[p.Key];
                    bw.Write(data.Length);
                    stream.Write(data, 0, data.Length);
                    continue;
                }

                // Names ending in ".jpg" (any case) are encoded as JPEG and all others as PNG; the
                // bytes are then cached so the next save reuses them.
                byte[] buf = SaveTextureToStream(p.Value, stream, p.Key.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ? ImageFormat.Jpeg : ImageFormat.Png);
				levelTextureStreams.Add(p.Key, buf);
			}
		}
		public Texture GetTemporaryTexture(TextureKey tk)
		{
			switch (tk.Source)
			{
				case TextureSource.Common:
					if (!commonTextures.ContainsKey(tk.Name))
					{
						string path = Path.Combine(Constants.TexturesPath, tk.Name);
						return game.App.Display.CreateTexture(path, Texture.DefaultColorKey, false, false);
					}
					return commonTextures[tk.Name];
				case TextureSource.Level:
					// A missing level name throws KeyNotFoundException from the dictionary
					// indexer.
					return levelTextures[tk.Name];
				default:
					throw new Exception("Unknown texture source '" + tk.Source + "'.");
			}
		}
		public Texture GetTexture(TextureKey tk)
		{
			switch (tk.Source)
			{
				case TextureSource.Common:
					if (!commonTextures.ContainsKey(tk.Name))
					{
						string path = Path.Combine(Constants.TexturesPath, tk.Name);
						commonTextures.Add(tk.Name, game.App.Display.CreateTexture(path, Texture.DefaultColorKey, false, false));
					}
					return commonTextures[tk.Name];
				case TextureSource.Level:
					return levelTextures[tk.Name];
				default:
					throw new Exception("Unknown texture source '" + tk.Source + "'.");
			}
		}
		public bool Contains(TextureKey tk)
		{
			switch (tk.Source)
			{
				case TextureSource.Common:
					return commonTextures.ContainsKey(tk.Name);
				case TextureSource.Level:
					return levelTextures.ContainsKey(tk.Name);
				default:
					throw new Exception("Unknown texture source '" + tk.Source + "'.");
			}
		}
		public TextureInfo GetTextureInfo(TextureInfoKey tik, double scale)
		{
			TextureInfoScaleKey tiik = new TextureInfoScaleKey(tik, scale);
			// A texture at two scales gets two entries, because the key includes the scale.
			if (!loadedInfos.ContainsKey(tiik))
			{
				loadedInfos.Add(tiik, makeTextureInfo(tik, scale));
			}
			return loadedInfos[tiik];
		}
		public string ImportLevelTexture(string name, AbsolutePath file)
		{
			// Ensure img is valid:
			using (new Bitmap(file))
			{
			}
			// Reaching this line means the file opened as a Bitmap; the texture itself is created
			// separately from the path.
			return ImportLevelTexture(name, game.App.Display.CreateTexture(file, Texture.DefaultColorKey, false, true));
		}
		public string ImportLevelTexture(string name, Texture tex)
		{
			return importLevelTexture(name, tex, 1);
		}
		public IEnumerable<string> GetTextureNames(TextureSource source)
		{
			switch (source)
			{
				case TextureSource.Common:
					return CommonTextureNames;
				case TextureSource.Level:
					return LevelTextureNames;
				default:
					throw new Exception("Unknown texture source '" + source + "'.");
			}
		}
		public IEnumerable<string> CommonTextureNames
		{
			get
			{
				// Backslashes in the configured path are swapped for the platform separator. The
				// directory is read when the property is called, and only .png, .bmp and .jpg
				// files (any case) are returned, as bare file names.
				return Directory.GetFiles(Constants.TexturesPath.Replace('\\', Path.DirectorySeparatorChar))
					.Where(file => Path.GetFileName(file).EndsWith(".png", StringComparison.InvariantCultureIgnoreCase)
						|| Path.GetFileName(file).EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase)
						|| Path.GetFileName(file).EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase))
					.Select(file => Path.GetFileName(file));
			}
		}
		public IEnumerable<string> LevelTextureNames
		{
			get
			{
				// Names are returned in ordinal string order, not in insertion order.
				return levelTextures.Keys.OrderBy(str => str);
			}
		}
		private string importLevelTexture(string name, Texture tex, int renameNum)
		{
			// renameNum 1 keeps the name and higher numbers append the number. Example: "rock" is
			// held by different pixels, so the next try is "rock2"; if "rock2" has equal pixels,
			// "rock2" is returned and nothing new is stored.
			string newName = renameNum > 1 ? name + renameNum : name;
			if (levelTextures.ContainsKey(newName))
			{
				Texture other = levelTextures[newName];
				if (texturesAreEqual(other, tex))
				{
					return newName;
				}
				return importLevelTexture(name, tex, renameNum + 1);
			}
			levelTextures.Add(newName, tex);
			{
				VcrAction redo = null;
				VcrAction undo = delegate(Vcr vcr)
				{
					removeLevelTexture(newName);
					game.Vcr.LinkedVcr.AddActionLast(redo);
				};
				redo = delegate(Vcr vcr)
				{
					ImportLevelTexture(name, tex);
					game.Vcr.LinkedVcr.AddActionFirst(undo);
				};
				// Only the undo is queued, on game.Vcr itself; a reused name returns earlier and
				// records nothing.
				game.Vcr.AddActionLast(undo);
			}
			return newName;
		}
		private static bool texturesAreEqual(Texture tex1, Texture tex2)
		{
			// Textures count as equal only when their sizes match and every pixel compares equal.
			if (tex1.Size == tex2.Size)
			{
				for (int y = 0; y < tex1.Size.Height; y++)
				{
					for (int x = 0; x < tex1.Size.Width; x++)
					{
						if (tex1[x, y] != tex2[x, y])
						{
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}
		private TextureInfo makeTextureInfo(TextureInfoKey tik, double scale)
		{
			Texture tex = GetTexture(tik.Texture);
			// The outline is translated so its centroid sits at the origin, and the offset is kept
			// in TextureInfo. Example: a centroid of (16, 8) shifts every vertex by (-16, -8).
			Polygon poly = MakePolygon(tex, tik.AreaTolerence, scale);
			Vector re_center = poly.Centroid;
			poly = poly.Translate(-re_center);
			IShape shape = new IxmenoPolygonShape(poly);
			return new TextureInfo(tex, poly, re_center, shape);
		}

        public static IList<string> GetLevelTextures(IEnumerable<IGameObject> objects)
        {
            // Each level texture name appears once, in the order it was first used.
            List<string> textureNames = new List<string>();
            foreach (IGameObject obj in objects)
            {
                foreach (TextureKey tk in obj.UsedTextures)
                {
                    if (tk.Source == TextureSource.Level && !textureNames.Contains(tk.Name))
                        textureNames.Add(tk.Name);
                }
            }
            return textureNames;
        }

        /// <summary>
        /// Removes every level texture that no given object references. Each removal is recorded
        /// on the Vcr, so an undo after a save finds the texture again.
        /// </summary>
        public void TrimLevelTextures(IEnumerable<IGameObject> objects)
        {
            // Starts as a copy of all level textures, and every name an object uses is struck from
            // it, so the rest are unreferenced.
            Dictionary<string, Texture> unusedTextures = new Dictionary<string, Texture>(levelTextures);
            foreach (IGameObject obj in objects)
            {
                foreach (TextureKey tk in obj.UsedTextures)
                {
                    if (tk.Source == TextureSource.Level)
                    {
                        unusedTextures.Remove(tk.Name);
                    }
                }
            }
            foreach (string name in unusedTextures.Keys)
            {
                removeLevelTexture(name);
                // The undo puts back the same Texture instance taken from the copied dictionary.
                VcrAction redo = null, undo = delegate(Vcr vcr) { levelTextures.Add(name, unusedTextures[name]); vcr.LinkedVcr.AddActionLast(redo); };
                redo = delegate(Vcr vcr) { removeLevelTexture(name); vcr.LinkedVcr.AddActionLast(undo); };
                game.Vcr.AddActionLast(undo);
            }
        }

        /// <summary>
        /// The saved bytes and outlines cached under the name go with the texture, so a texture
        /// added later under that name is saved and outlined from its own pixels.
        /// </summary>
        private void removeLevelTexture(string name)
        {
            levelTextures.Remove(name);
            levelTextureStreams.Remove(name);
            TextureKey key = new TextureKey(name, TextureSource.Level);
            // The matching keys are copied into a list first, because removing from loadedInfos
            // while enumerating its keys would throw.
            foreach (TextureInfoScaleKey tiik in loadedInfos.Keys.Where(k => k.TextureInfoKey.Texture == key).ToList())
                loadedInfos.Remove(tiik);
        }

		// Static stuff.
        public static Texture LoadTextureFromStream(Display dis, Stream stream)
        {
            byte[] ret;
            // The raw bytes are discarded here.
            return LoadTextureFromStream(dis, stream, out ret);
        }
		public static Texture LoadTextureFromStream(Display dis, Stream stream, out byte[] buf)
		{
			BinaryReader br_sect = new BinaryReader(stream);
			int len = br_sect.ReadInt32();
			// The length is checked against the remaining bytes only when the stream can seek; a
			// non-seekable stream relies on the read loop.
			if (len < 0 || (stream.CanSeek && len > stream.Length - stream.Position))
			{
				throw new InvalidDataException("Invalid texture data length.");
			}
			using (MemoryStream data = new MemoryStream())
			{
				byte[] chunk = new byte[4096];
				int remaining = len;
				// Reads in chunks of at most 4096 bytes until len bytes have arrived. Example: len
				// 10000 reads 4096, 4096 and then 1808. If the stream ends early,
				// EndOfStreamException is thrown.
				while (remaining > 0)
				{
					int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
					if (read <= 0)
					{
						throw new EndOfStreamException();
					}
					data.Write(chunk, 0, read);
					remaining -= read;
				}
				// The exact encoded bytes go back through buf so that a later save can write them
				// unchanged.
				buf = data.ToArray();
			}
			MemoryStream ms = new MemoryStream(buf);
			Bitmap bmp_sect = new Bitmap(ms);
			return dis.CreateTexture(bmp_sect, Texture.DefaultColorKey, false, true);
		}
		public static byte[] SaveTextureToStream(Texture tex, Stream stream, ImageFormat fmt)
		{
			BinaryWriter bw_sect = new BinaryWriter(stream);
			Bitmap bmp_sect = tex.ToBitmap();
			MemoryStream ms = new MemoryStream();
			bmp_sect.Save(ms, fmt);
			bw_sect.Write((int)ms.Length);
			bw_sect.Flush();
			// GetBuffer can be longer than the data, so only ms.Length bytes are written after the
			// int length prefix.
			stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
			// A separate copy is returned for the caller to cache.
			return ms.ToArray();
		}
		public static Polygon MakePolygon(Texture tex, double areaTolerence, double scale)
		{
			Polygon ret;
			try
			{
				System.Drawing.Size size = tex.Size;
				bool[,] mask = new bool[size.Width, tex.Size.Height];
				for (int y = 0; y < tex.Size.Height; y++)
				{
					for (int x = 0; x < tex.Size.Width; x++)
					{
						// A pixel belongs to the shape when its alpha is above zero.
						mask[x, y] = tex[x, y].A > 0;
					}
				}
				AdvanceMath.Vector2D[] verts = Physics2DDotNet.Shapes.VertexHelper.CreateFromBitmap(mask);
				verts = Physics2DDotNet.Shapes.VertexHelper.Reduce(verts, (float)areaTolerence);
			
				// With two or fewer vertices after reduction there is no usable polygon, so the
				// texture's source rectangle is used instead.
				if (verts.Length <= 2)
				{
					Rect sr = tex.SourceRect;
					ret = sr.ToPolygon();
				}
				else
				{
					Vector[] vecs = new Vector[verts.Length];
					for (int i = 0; i < verts.Length; i++)
					{
						vecs[i] = (Vector)verts[i];
					}
					// Scale is applied only to the traced outline.
					ret = new Polygon(vecs).Scale(scale, scale);
				}
			}
			catch
			{
				// Any failure during tracing also falls back to the source rectangle.
				ret = tex.SourceRect.ToPolygon();
			}
			return ret;
		}

        Game game;
        /// <summary>
        /// Keyed by texture-info key together with scale, and filled lazily by GetTextureInfo.
        /// </summary>
        Dictionary<TextureInfoScaleKey, TextureInfo> loadedInfos = new Dictionary<TextureInfoScaleKey, TextureInfo>();
        Dictionary<string, Texture> commonTextures = new Dictionary<string, Texture>();
        Dictionary<string, Texture> levelTextures = new Dictionary<string, Texture>();
        /// <summary>
        /// The encoded bytes of each level texture, as loaded or last saved; SaveToStream prefers
        /// these over re-encoding.
        /// </summary>
        Dictionary<string, byte[]> levelTextureStreams = new Dictionary<string, byte[]>();
        const float maxGridSpacing = 10f;

        /// <summary>
        /// A value key for loadedInfos. Equality needs equal TextureInfoKey values and exactly
        /// equal scales, and the hash XORs the two parts' hashes.
        /// </summary>
        struct TextureInfoScaleKey
        {
            public TextureInfoScaleKey(TextureInfoKey tik, double scale)
            {
                TextureInfoKey = tik;
                Scale = scale;
            }
            public TextureInfoKey TextureInfoKey;
            public double Scale;
            public override bool Equals(object obj)
            {
                if (obj is TextureInfoScaleKey)
                    return Equals((TextureInfoScaleKey)obj);
                return base.Equals(obj);
            }
            public bool Equals(TextureInfoScaleKey tk)
            {
                return TextureInfoKey == tk.TextureInfoKey && Scale == tk.Scale;
            }
            public override int GetHashCode()
            {
                return TextureInfoKey.GetHashCode() ^ Scale.GetHashCode();
            }
            public static bool operator ==(TextureInfoScaleKey tk1, TextureInfoScaleKey tk2)
            {
                return tk1.Equals(tk2);
            }
            public static bool operator !=(TextureInfoScaleKey tk1, TextureInfoScaleKey tk2)
            {
                return !tk1.Equals(tk2);
            }
        }
	}
}
