/*
 * Tests TileMap placement, drawing and reading from tree text, using a four-type tile set cut from
 * two in-memory textures. QuadDisplay records each quad drawn from a buffer together with the
 * texture mode in effect. Drawn uses these records to map each 8 by 8 tile position to the source
 * x it drew. The tests check that every tile draws once with its own type's source, after
 * replacements and when one texture is used in two modes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ixmeno.Game.Maps;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests
{
	/// <summary>Display double that keeps the quads drawn from buffers.</summary>
	class QuadDisplay : TestDisplay
	{
		public List<Quad> Drawn = new List<Quad>();
		public List<TextureMode> Modes = new List<TextureMode>();
		public override void Draw(QuadBuffer quads, int start, int count)
		{
			for (int i = start; i < start + count; i++)
			{
				Drawn.Add(quads.Read(i));
				// The mode is read at draw time, so the record shows the state the map set for
				// that batch.
				Modes.Add(State.TextureMode);
			}
		}
	}

	public class MapsTests
	{
		static TileTypeArray<TileType> Set()
		{
			Texture grass = new TestTexture(null, 0, false, false, new Size(16, 8)), rock = new TestTexture(null, 0, false, false, new Size(8, 8));
			return new TileTypeArray<TileType>(new[] {
				new TileType(new Picture(grass, TextureMode.Point, Color.White, Vector.Empty, new Rect(0, 0, 8, 8))),
				new TileType(new Picture(grass, TextureMode.Point, Color.White, Vector.Empty, new Rect(8, 0, 8, 8))),
				new TileType(new Picture(rock, TextureMode.Point, Color.White, Vector.Empty, new Rect(4, 0, 4, 8))),
				new TileType(new Picture(grass, TextureMode.Smooth, Color.White, Vector.Empty, new Rect(12, 0, 4, 8))) });
		}

		/// <summary>Draws the map and gives the source x of the quad drawn at each tile position, and into modes its texture mode.</summary>
		static Dictionary<Rect, float> Drawn(TileMap<int, TileType> map, Dictionary<Rect, TextureMode> modes = null)
		{
			QuadDisplay dis = new QuadDisplay { ScreenSize = new Size(32, 32) };
			dis.State.ProjectionTransform = Matrix.ProjectionOrthogonal(32, 32, 1);
			map.Draw(dis);
			Dictionary<Rect, float> ret = new Dictionary<Rect, float>();
			for (int i = 0; i < dis.Drawn.Count; i++)
			{
				Quad q = dis.Drawn[i];
				// Keyed by the first vertex. Dictionary.Add throws on a duplicate key, so a tile
				// drawn twice fails the test.
				Rect at = new Rect(q.V1.Pos.X, q.V1.Pos.Y, 8, 8);
				ret.Add(at, q.V1.Tex.X);
				if (modes != null)
					modes.Add(at, dis.Modes[i]);
			}
			return ret;
		}

		[Fact]
		public void PlacesReplacesAndRemovesTiles()
		{
			TileMap<int, TileType> map = new TileMap<int, TileType>(new QuadDisplay(), Set(), 4, 4, new Vector(8, 8), new Vector(16, 16), 0);
			map.SetTile(1, 1, 1);
			map.SetTile(2, 3, 2);
			map.SetTile(0, 0, 2);
			map.SetTile(0, 0, 1);
			map.SetTile(2, 3, 0);
			// SetTile takes either a key or a tile type; the final state keeps (0,0) at 1 and
			// (2,3) at 0.
			map.SetTile(3, 0, map.TileSet[2]);
			Assert.Equal(1, map[1, 1].Key);
			Assert.Same(map.TileSet[2], map[3, 0].Type);
			// x is 3*8 = 24 for column 3.
			Assert.Equal(new Rect(24, 0, 8, 8), map[3, 0].Position);
			Dictionary<Rect, float> drawn = Drawn(map);
			// All 16 tiles draw, including those never set, which hold key 0.
			Assert.Equal(16, drawn.Count);
			foreach (Tile<int, TileType> t in map)
				Assert.Equal(t.Type.Picture.Source.X, drawn[t.Position]);
			// The point (26, 2) lies only within tile (3,0), which spans 24 to 32 by 0 to 8.
			Assert.Equal(new[] { map[3, 0] }.Select(t => t.Position), map.FindIntersectsWith(new Rect(26, 2, 1, 1)).Select(t => t.Position));
		}

		[Fact]
		public void TileOfTheSameTextureInAnotherModeDrawsInThatMode()
		{
			TileMap<int, TileType> map = new TileMap<int, TileType>(new QuadDisplay(), Set(), 4, 4, new Vector(8, 8), new Vector(16, 16), 0);
			map.SetTile(0, 0, 3);
			map.SetTile(1, 0, 3);
			// After (0,0) changes to point-mode type 1, (1,0) still uses the smooth type; each
			// tile must keep its own mode.
			map.SetTile(0, 0, 1);
			Dictionary<Rect, TextureMode> modes = new Dictionary<Rect, TextureMode>();
			Dictionary<Rect, float> drawn = Drawn(map, modes);
			Assert.Equal(16, drawn.Count);
			foreach (Tile<int, TileType> t in map)
			{
				Assert.Equal(t.Type.Picture.Source.X, drawn[t.Position]);
				Assert.Equal(t.Type.Picture.TextureMode, modes[t.Position]);
			}
		}

		[Fact]
		public void ReadsMapFromTreeText()
		{
			Serializer s = new Serializer(Serializer.Default);
			s.RegisterCustomDeserializer(TileMap<int, TileType>.CreateDeserializer(new QuadDisplay(), Set(), new Vector(8, 8), new Vector(8, 8)));
			// Each inner list is one column: two lists give Width 2 and three items give Height 3.
			// map[0,2] is the first list's last item, 2, and map[1,0] is the second list's first
			// item, 2.
			TileMap<int, TileType> map = s.TreeDeserialize<TileMap<int, TileType>>(GraphicsTests.Tree("Map = [[0, 1, 2], [2, 1, 0]];\n"), "Map");
			Assert.Equal(2, map.Width);
			Assert.Equal(3, map.Height);
			Assert.Equal(2, map[0, 2].Key);
			Assert.Equal(2, map[1, 0].Key);
			Assert.Equal(6, Drawn(map).Count);
		}
	}
}
