using System;
using System.Linq;
using Caves.Game.Pins;
using Caves.Game.Polyjects;
using Caves.Game.Textures;
using Ixmeno.Geometry.Dim2;
using Xunit;

namespace Caves.Tests
{
	/// <summary>The editor's running simulation (Resume): contacts and pins, stepped through the game's own Update.</summary>
	public class PhysicsTests
	{
		/// <summary>A 128-unit crate at scale, centred on at; fixed sets both its Static flags.</summary>
		internal static Polyject crate(Game.Game g, Vector at, double scale = 1, bool fixedBody = false)
		{
			var p = new Polyject(g, new TextureInfoKey("crate.png", TextureSource.Common, 10), null);
			p.Scale = scale;
			p.StaticLinear = p.StaticAngular = fixedBody;
			g.Polyjects.Add(p);
			p.Translate(at);
			return p;
		}

		/// <summary>Resumes the game and gives the centroid of pj after each of n updates.</summary>
		static Vector[] run(Game.Game g, Polyject pj, int n)
		{
			g.Paused = false;
			return Enumerable.Range(0, n).Select(i => { g.Update(); return pj.Polygon.Centroid; }).ToArray();
		}

		[Fact]
		public void PolyjectFallsOntoStaticFloorAndStopsThere()
		{
			using (var h = new CavesHarness())
			{
				crate(h.Game, new Vector(0, 300), 3, true);
				Vector[] path = run(h.Game, crate(h.Game, new Vector(0, 0)), 100);
				// The floor's top is at 300 - 192 = 108, so the crate rests with its centre at 44.
				Assert.InRange(path[60].Y, 43.5, 44.5);
				Assert.True(path[60].DistanceTo(path[99]) < 0.01);
			}
		}

		[Fact]
		public void CratesStackedSquarelyOnAFloorCrateStayStacked()
		{
			using (var h = new CavesHarness())
			{
				foreach (int x in new[] { -256, -128, 0, 128, 256 })
					crate(h.Game, new Vector(x, 300), 1, true);
				Polyject lower = crate(h.Game, new Vector(0, 0)), upper = crate(h.Game, new Vector(0, -150));
				Vector last = run(h.Game, upper, 600).Last();
				// The floor's top is at 300 - 64 = 236; over 10 s neither crate sinks nor creeps off.
				Assert.InRange(lower.Polygon.Centroid.Y, 170, 174);
				Assert.InRange(last.Y, 42, 46);
				Assert.InRange(last.X, -2, 2);
			}
		}

		[Fact]
		public void NailedPolyjectSwingsAboutItsNail()
		{
			using (var h = new CavesHarness())
			{
				Polyject pj = crate(h.Game, new Vector(300, -150));
				var nail = new Nail(h.Game, pj);
				h.Game.Pins.Add(nail);
				nail.Translate(new Vector(250, -190) - nail.Location);
				Vector[] path = run(h.Game, pj, 100);
				Assert.All(path, c => Assert.InRange(c.DistanceTo(new Vector(250, -190)), 63, 65));
				Assert.True(path.Min(c => c.X) < 210 && path.Skip(40).Max(c => c.X) > 290);
			}
		}

		[Fact]
		public void HingedPolyjectsStayJoinedWhileOneTurns()
		{
			using (var h = new CavesHarness())
			{
				crate(h.Game, new Vector(-400, -250), 1, true);
				Polyject pj = crate(h.Game, new Vector(-300, -250));
				var hinge = new Hinge(h.Game, h.Game.Polyjects.First(), pj);
				h.Game.Pins.Add(hinge);
				hinge.Translate(new Vector(-350, -250) - hinge.Location);
				Vector[] path = run(h.Game, pj, 60);
				Assert.All(path, c => Assert.InRange(c.DistanceTo(new Vector(-350, -250)), 49, 51));
				Assert.True(path.Min(c => c.X) < -380);
				Assert.True(hinge.Location.DistanceTo(new Vector(-350, -250)) < 1);
			}
		}
	}
}
