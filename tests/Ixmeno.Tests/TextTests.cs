/*
 * Exercises text layout and font loading against a test display. TextRenderer wrapping, word
 * breaking and alignment are checked by measuring with the same FontRenderer the renderer uses, so
 * the expected positions follow from real glyph widths rather than fixed pixels. The last test
 * builds a FontRenderer from a parsed settings tree through a serializer that has the font
 * deserializer registered, and reads it twice to see the cached instance.
 */
using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests
{
	public class TextTests
	{
		/// <summary>
		/// Every test measures and renders with a font from here, so expected positions follow from
		/// its glyph widths.
		/// </summary>
		static FontRenderer font(Display dis)
		{
			return new FontRenderer(dis, new Font(FontFamily.GenericSansSerif, 12), false);
		}

		[Fact]
		public void TextRendererWrapsAndAlignsRightBottom()
		{
			TestDisplay dis = new TestDisplay();
			FontRenderer f = font(dis);
			// The box is exactly as wide as "ab ", so the first line is full and "cd" cannot join
			// it.
			int lineWidth = f.GetCharWidth('a') + f.GetCharWidth('b') + f.GetCharWidth(' ');
			TextRenderer tr = new TextRenderer(dis, f);
			tr.Text = "ab cd";
			tr.Wrap = true;
			tr.HAlignment = HAlignment.Right;
			tr.VAlignment = VAlignment.Bottom;
			tr.Position = new IntRect(10, 20, lineWidth, 200);
			// "ab " fills the first line, so "cd" goes to the second; each line ends on the right edge
			// (trailing space excluded) and the last line ends on the bottom edge.
			Assert.Equal(tr.Position.Right, tr.GetCharPosition(1).Right);
			Assert.Equal(tr.Position.Right, tr.GetCharPosition(4).Right);
			// Index 3 is 'c', the first character of the second line, which sits one font height
			// below index 0.
			Assert.Equal(tr.GetCharPosition(0).Y + f.FontHeight, tr.GetCharPosition(3).Y);
			Assert.Equal(tr.Position.Bottom, tr.GetCharPosition(4).Bottom);
		}

		[Fact]
		public void TextRendererBreaksLongWordAndCentres()
		{
			TestDisplay dis = new TestDisplay();
			FontRenderer f = font(dis);
			TextRenderer tr = new TextRenderer(dis, f);
			tr.Text = "mmm";
			tr.Wrap = true;
			tr.HAlignment = HAlignment.Center;
			tr.VAlignment = VAlignment.Top;
			// Two 'm's fit per line, so "mmm" must break inside the word: "mm" on the first line
			// and the lone 'm' on the second.
			tr.Position = new IntRect(0, 0, f.GetCharWidth('m') * 2, 100);
			Assert.Equal(0, tr.GetCharPosition(0).Y);
			Assert.Equal(0, tr.GetCharPosition(0).X);
			Assert.Equal(f.FontHeight, tr.GetCharPosition(2).Y);
			// The lone 'm' is centred: with a box two 'm's wide, it starts at half the box width
			// minus half its own width.
			Assert.Equal(tr.Position.Width / 2 - f.GetCharWidth('m') / 2, tr.GetCharPosition(2).X);
		}

		[Fact]
		public void FontRendererReadsFromTree()
		{
			TestDisplay dis = new TestDisplay();
			Serializer s = new Serializer(Serializer.Default);
			s.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(dis, true));
			// The tree names a font family, size and style, as a settings file would.
			var tree = GraphicsTests.Tree("DefaultFont { Name = \"DejaVu Sans\"; Size = 20; Style = Bold; }\n");
			FontRenderer f = s.TreeDeserialize<FontRenderer>(tree, "DefaultFont");
			Assert.NotNull(f.Texture);
			Assert.True(f.FontHeight > 20 && f.GetCharWidth('W') > f.GetCharWidth('i'));
			// A character outside ASCII still gets a glyph with a width.
			Assert.True(f.GetCharWidth('\u00e9') > 0);
			// A second read of the same node returns the same renderer object.
			Assert.Same(f, s.TreeDeserialize<FontRenderer>(tree, "DefaultFont"));
		}
	}
}
