/*
 * Display, texture and quad-buffer doubles used by the other test files, plus tests of matrix
 * composition and inversion and of reading a picture from tree text. TestDisplay draws nothing and
 * builds in-memory TestTextures. Tree writes the text to a uniquely named temporary file because
 * TreeFile is opened there from a path.
 */
using System;
using System.Drawing;
using System.IO;
using Ixmeno;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using Xunit;
using V3 = Ixmeno.Geometry.Dim3.Vector;

namespace Ixmeno.Tests
{
	/// <summary>Display double: records nothing it draws, makes textures in memory.</summary>
	class TestDisplay : Display
	{
		/// <summary>
		/// Counts only the textures created from a file name.
		/// </summary>
		public int FileLoads;
		public override void Draw(Seg seg) { }
		public override void Draw(Tri tri) { }
		public override void Draw(Quad quad) { }
		public override void Draw(TriBuffer tris, int start, int count) { }
		public override void Draw(QuadBuffer quads, int start, int count) { }
		public override bool CanRender { get { return true; } }
		public override void Clear(IntColor c, float z, int s) { }
		public override void ClearColorBuffer(IntColor c) { }
		public override void ClearDepthBuffer(float d) { }
		public override void ClearStencilBuffer(int s) { }
		/// <summary>
		/// File textures always report a size of 4 by 2, whatever the file.
		/// </summary>
		public override Texture CreateTexture(string f, IntColor k, bool a, bool c) { FileLoads++; return new TestTexture(new AbsolutePath(f), k, a, c, new Size(4, 2)); }
		public override Texture CreateTexture(Size s, bool c) { return new TestTexture(null, Color.Magenta, false, c, s); }
		public override Texture CreateTexture(Bitmap b, IntColor k, bool a, bool c) { return new TestTexture(null, k, a, c, b.Size); }
		public override RenderTarget CreateRenderTarget(Size s) { return null; }
		public override TriBuffer CreateTriBuffer(int n) { return null; }
		/// <summary>
		/// Of the buffer factories, only quads get a working in-memory buffer; the maps tests draw
		/// through it.
		/// </summary>
		public override QuadBuffer CreateQuadBuffer(int n) { return new TestQuads(n); }
		public override bool Windowed { get; set; }
		public override AntialiasMode AntialiasMode { get; set; }
		public override ScreenMode FullscreenMode { get; set; }
		public override bool VerticalSync { get; set; }
		public override Size ScreenSize { get; set; }
		public override void BeginFrame() { }
		public override void EndFrame() { }
		public override string SaveScreenShot(string f) { return f; }
		public override Size AdapterSize { get { return ScreenSize; } }
		public override ScreenMode AdapterMode { get { return FullscreenMode; } }
		public override ScreenMode[] GetAvailableModes() { return new ScreenMode[0]; }
		public override int Adapter { get { return 0; } }
		public override int TriangleCount { get { return 0; } }
		public override Matrix DefaultOrthogonalProjection { get { return Matrix.Identity; } }
		public override string GetDebugText() { return ""; }
		public override int MaxLights { get { return 8; } }
		protected override void onStateChanged(RenderStateProperty p) { }
		protected override void onLightChanged(int i, Light l) { }
	}

	class TestTexture : Texture
	{
		Size size;
		public TestTexture(AbsolutePath p, IntColor k, bool a, bool c, Size s) : base(p, k, a, c) { size = s; }
		public override IntColor Read(int x, int y) { return 0; }
		public override void Write(int x, int y, IntColor col) { }
		public override Size Size { get { return size; } }
	}

	class TestQuads : QuadBuffer
	{
		Quad[] q;
		public TestQuads(int n) { q = new Quad[n]; }
		/// <summary>
		/// Array.Resize keeps the existing quads up to the new length.
		/// </summary>
		public override void Resize(int n) { Array.Resize(ref q, n); }
		public override Quad Read(int i) { return q[i]; }
		public override void Write(int i, Quad quad) { q[i] = quad; }
		public override int Size { get { return q.Length; } }
	}

	public class GraphicsTests
	{
		/// <summary>Writes tree text to a temporary file and opens it.</summary>
		internal static TreeFile Tree(string text)
		{
			// Files share one subfolder; the Guid name keeps tests from colliding.
			string dir = Path.Combine(Path.GetTempPath(), "gfxtests");
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, Guid.NewGuid() + ".txt");
			File.WriteAllText(path, text);
			return new TreeFile(path);
		}

		static void Near(V3 a, V3 b)
		{
			// Each component may differ by less than 1e-4; the message shows both vectors.
			Assert.True(Math.Abs(a.X - b.X) < 1e-4 && Math.Abs(a.Y - b.Y) < 1e-4 && Math.Abs(a.Z - b.Z) < 1e-4, a + " != " + b);
		}

		[Fact]
		public void MatrixProductAppliesRightOperandFirst()
		{
			// (1,1,1) is scaled to (2,2,2) and then translated to (3,4,5), so the right operand
			// acts first. AddTransform on the scaling appends the translation after it and gives
			// the same point.
			Matrix m = Matrix.Translation(1, 2, 3) * Matrix.Scaling(2, 2, 2);
			Near(new V3(3, 4, 5), m.TransformVector(new V3(1, 1, 1)));
			Near(new V3(3, 4, 5), Matrix.Scaling(2, 2, 2).AddTransform(Matrix.Translation(1, 2, 3)).TransformVector(new V3(1, 1, 1)));
		}

		[Fact]
		public void MatrixInverseUndoesTransform()
		{
			// Combines translation, uneven scaling and rotation. The checks require that
			// UntransformVector undoes TransformVector, and that m times its inverse is the
			// identity to four decimal places.
			Matrix m = Matrix.Translation(5, -3, 2) * Matrix.Scaling(2, 4, 1) * Matrix.RotationXY(Ixmeno.Geometry.Angle.FromDegrees(30));
			V3 v = new V3(7, -2, 1);
			Near(v, m.UntransformVector(m.TransformVector(v)));
			Matrix id = m * m.Invert();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					Assert.Equal(i == j ? 1f : 0f, id[i, j], 4);
			// A zero Y scale makes the matrix singular, so Invert throws.
			Assert.Throws<InvalidOperationException>(() => Matrix.Scaling(1, 0, 1).Invert());
		}

		[Fact]
		public void PictureReadsFromTreeAsIPicture()
		{
			Serializer s = new Serializer(Serializer.Default);
			TreeFile tree = Tree("Pic { Color = [128, 1, 2, 3]; Size = [4, 5]; }\nBad = 3;\n");
			// Reading an interface gives a concrete Picture. TextureMode is not in the text and
			// reads as Point, and with no texture named, Texture is null.
			IPicture pic = s.TreeDeserialize<IPicture>(tree, "Pic");
			Assert.IsType<Picture>(pic);
			Assert.Equal(new IntColor(128, 1, 2, 3), pic.Color);
			Assert.Equal(TextureMode.Point, pic.TextureMode);
			Assert.Equal(new Ixmeno.Geometry.Dim2.Vector(4, 5), pic.Size);
			Assert.Null(pic.Texture);
			// Bad is a bare number rather than a group, so reading it as a picture fails.
			Assert.Throws<DeserializeException>(() => s.TreeDeserialize<IPicture>(tree, "Bad"));
		}
	}
}
