/*
 * Tests of the tree-text format. Text is parsed into a TreeFile, objects are read from and written
 * to named nodes through attribute-driven serialization, and the file is written back out as text.
 * The tests check that unchanged text writes back character for character, and that comments and
 * layout around edited nodes survive a write. They also check that numbers ignore the current
 * culture, and that bad input raises exceptions that carry a position.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Parsing;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using Xunit;

namespace CoreTests
{
	public enum Mode { Alpha, Beta }

	[AutoSerializable]
	public class Obj
	{
		[Serial] public Point Pos;
		[Serial] public Size Size;
		[Serial] public bool Flag;
		[Serial] public Mode Mode;
		[Serial] public string[] Tags;
		[Serial] public int Same;
		/// <summary>
		/// Optional with no value: Missing is absent from the text, and the test expects it to read
		/// as 0.
		/// </summary>
		[Serial, Optional] public int Missing;
		/// <summary>
		/// Absent from the text as well, so Def reads as the given 7.
		/// </summary>
		[Serial, Optional(7)] public int Def;
	}

	public class TreeDataTests
	{
		/// <summary>
		/// The text has a line comment and a block comment. It has an inheriting group (Obj : Base)
		/// that takes Flag and Mode from Base, lists and a quoted item. It has a reference
		/// &amp;/Count that reads as 3, and a bare Skip entry that matches no field of Obj.
		/// </summary>
		const string Text = "// settings\nCount = 3; /* c **/ P = a /b;\nBase { Flag = yes; Mode = Beta; }\nObj : Base\n{\n\tPos { X = 100; Y = -5; } // point\n\tSize = [1024, 768];\n\tTags = [a, \"b c\"];\n\tSame = &/Count;\n\tSkip;\n}\n";

		static TreeFile parse(string text)
		{
			// Wraps the string in a UTF-8 stream so the StreamReader constructor can take it.
			return new TreeFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));
		}

		static string write(INode node)
		{
			StringWriter w = new StringWriter();
			node.WriteTo(w);
			return w.ToString();
		}

		[Fact]
		public void TreeTextIsReadChangedWrittenAndReadBack()
		{
			TreeFile file = parse(Text);
			Assert.Equal(Text, write(file));

			// Flag and Mode are not in Obj's own group; the expected values come from Base through
			// ": Base".
			Obj o = file.Read<Obj>("Obj");
			Assert.Equal(new Point(100, -5), o.Pos);
			Assert.Equal(new Size(1024, 768), o.Size);
			Assert.True(o.Flag);
			Assert.Equal(Mode.Beta, o.Mode);
			Assert.Equal(new[] { "a", "b c" }, o.Tags);
			Assert.Equal(3, o.Same);
			Assert.Equal(0, o.Missing);
			Assert.Equal(7, o.Def);

			o.Pos = new Point(1, 2);
			// "x;y" contains the statement separator, so it has to be written quoted to read back
			// as one item.
			o.Tags = new[] { "x;y", "z", "w" };
			o.Mode = Mode.Alpha;
			file.Write("Obj", o);
			file.Write("New", o);
			// A zero-by-three array checks that an empty two-dimensional array writes out and
			// reads back empty.
			file.Write("Empty", new int[0, 3]);
			string text = write(file);
			Assert.StartsWith("// settings\nCount = 3; /* c **/ P = a /b;\n", text);
			Assert.Contains("} // point\n", text);

			TreeFile again = parse(text);
			Obj back = again.Read<Obj>("New");
			Assert.Equal(new Point(1, 2), again.Read<Obj>("Obj").Pos);
			Assert.Equal(new[] { "x;y", "z", "w" }, back.Tags);
			Assert.Equal(Mode.Alpha, back.Mode);
			Assert.Equal(new Size(1024, 768), back.Size);
			Assert.Empty(again.Read<int[,]>("Empty"));
		}

		[Fact]
		public void NumbersReadBackTheSameUnderACommaCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE uses a comma as its decimal separator. Reading 1.5 and 0.5r and round-tripping
			// 1.5m here shows that reading and writing do not follow the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				TreeFile file = parse("A = 1.5;\nD = 0.5r;\n");
				file.Write("M", 1.5m);
				TreeFile back = parse(write(file));
				Assert.Equal(1.5, back.Read<Angle>("A"), 9);
				Assert.Equal(0.5, back.Read<Direction>("D"), 9);
				Assert.Equal(1.5m, back.Read<decimal>("M"));
			}
			finally
			{
				// Restores the culture so later tests on this thread run under the original one.
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FormattedTextReadsBackTheSame()
		{
			TreeFile file = parse(Text);
			file.Format(Formatters.Normal);
			string text = write(file);
			// Formatting puts braces and nested groups on their own lines and writes the base as
			// "Obj Base" without the colon. Reparsing and rewriting gives the same text, so the
			// form is stable.
			Assert.Contains("Obj Base\n{\n\tPos\n\t{\n\t\tX = 100;", text);
			Assert.Equal(text, write(parse(text)));
			Assert.Equal(Mode.Beta, parse(text).Read<Obj>("Obj").Mode);
		}

		[Fact]
		public void ListTextIsAddedAndNodesReplaced()
		{
			TreeFile file = parse("L = [1, ?];\n");
			List l = (List)file["L"];
			Assert.IsType<ListedGroup>(l.LocalChildren.Add("{A = 2;}")[0]);
			// Replacing item 0 with a Dummy shows up as "?" in the expected text.
			Dummy.Replace(l[0]);
			Assert.Equal("L = [?, ?, {A = 2;}];\n", write(file));
			// The path steps into list item 2 by its index, then into field A.
			Assert.Equal(2, file.Read<int>("L/2/A"));
		}

		[Fact]
		public void BadTextThrowsWithItsPosition()
		{
			TokenizeException e = Assert.Throws<TokenizeException>(() => parse("A = \"open\nB = 1;"));
			Assert.Equal(2, e.Position.Line);
			Assert.Throws<TreeParseException>(() => parse("A = 1;\n}"));
			Assert.Throws<TreeParseException>(() => parse("G { A = 1;"));
			// Obj's Pos is a Point group, but here it is the number 5, so reading the root path ""
			// as Obj fails.
			Assert.Throws<DeserializeException>(() => parse("Pos = 5;").Read<Obj>(""));
		}
	}
}
