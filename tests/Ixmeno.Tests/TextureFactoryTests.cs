/*
 * Checks how TextureFactory turns settings-tree nodes into pictures and textures, and how it
 * writes and reads an empty texture in binary form. The factory is registered with the serializer
 * both as a custom serializer and as a tree deserializer, so IPicture and Texture nodes go through
 * it. The test display counts file loads, which shows when a texture comes from the factory's
 * cache and when it is loaded again.
 */
using System.IO;
using Ixmeno.Factories;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests
{
	public class TextureFactoryTests
	{
		[Fact]
		public void CreatesPictureFromTreeOverDisplay()
		{
			TestDisplay dis = new TestDisplay();
			ITextureFactory factory = new TextureFactory(dis);
			Serializer s = new Serializer(Serializer.Default);
			// One factory object serves both directions; the cast picks its tree-deserializer
			// interface for the second registration.
			s.RegisterCustomSerializer(factory);
			s.RegisterCustomDeserializer((ITreeDeserializer)factory);
			var tree = GraphicsTests.Tree("Pic { Texture { File = \"img.png\"; ProcessAlpha = true; } TextureMode = Smooth; }\n"
				+ "Same { Texture { File = \"img.png\"; ProcessAlpha = true; } }\nPlain { Texture = \"img.png\"; }\nNone { Texture = \"\"; }\n");
			IPicture pic = s.TreeDeserialize<IPicture>(tree, "Pic");
			Texture tex = pic.Texture;
			// A relative file name resolves under the test display's temporary folder.
			Assert.Equal(Path.Combine(Path.GetTempPath(), "gfxtests", "img.png"), (string)tex.FilePath);
			Assert.True(tex.AlphaProcessed);
			Assert.Equal((IntColor)Texture.DefaultColorKey, tex.ColorKey);
			Assert.Equal(TextureMode.Smooth, pic.TextureMode);
			// Unset picture fields take defaults: white colour and the whole texture as the source
			// rectangle.
			Assert.Equal((IntColor)System.Drawing.Color.White, pic.Color);
			Assert.Equal(tex.SourceRect, pic.Source);
			// Same file and options come from the cache; other options load anew; "" is no texture.
			Assert.Same(tex, s.TreeDeserialize<IPicture>(tree, "Same").Texture);
			Assert.NotSame(tex, s.TreeDeserialize<IPicture>(tree, "Plain").Texture);
			// Only "Pic" and "Plain" reach the display; "Same" matches Pic's file and options.
			Assert.Equal(2, dis.FileLoads);
			Assert.Null(s.TreeDeserialize<IPicture>(tree, "None").Texture);
		}

		[Fact]
		public void NoTextureReadsBackFromBinary()
		{
			TextureFactory factory = new TextureFactory(new TestDisplay());
			MemoryStream data = new MemoryStream();
			// A null texture is written, then read back from the start of the stream as null.
			factory.Serialize(Serializer.Default, new BinarySerialWriter(new BinaryWriter(data)), null, null);
			data.Position = 0;
			Assert.Null(factory.Deserialize(Serializer.Default, new BinarySerialReader(new BinaryReader(data)), typeof(Texture), null));
		}
	}
}
