/*
 * Plays a saved level with F5 and holds keys on the window for spans of real time. The tests check
 * which characters the keys move, how one stands, walks and jumps on a floor, how Left Control
 * rewinds, and how the options dialog and the editor are reached from play. Y grows downwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Caves.Game.Characters;
using Ixmeno;
using Ixmeno.Geometry.Dim2;
using Xunit;
using static Caves.Tests.CavesHarness;

namespace Caves.Tests
{
	/// <summary>
	/// Level > Test: a level with three characters (x = 0, 200, 400) is saved and played with F5; keys are held on
	/// the window while the game updates.
	/// </summary>
	public class PlayTests
	{
		static Game.Game play(CavesHarness h)
		{
			for (int i = 0; i < 3; i++)
			{
				var c = new Character(h.Game);
				c.Translate(new Vector(200 * i, 0));
				h.Game.Characters.Add(c);
			}
			// The level is saved in the working directory, and F5 must leave a Game on top.
			h.Game.SaveToFile(new AbsolutePath(h.Dir, "play.lvl"));
			h.Key(Keys.F5);
			return Assert.IsType<Game.Game>(h.App.Controller.PeekState());
		}

		/// <summary>
		/// Rounding lets an unmoved character compare equal to its start.
		/// </summary>
		static double[] xs(Game.Game g) { return g.Characters.Select(c => Math.Round(c.Rect.Center.X, 3)).ToArray(); }

		/// <summary>Holds the keys down for ms milliseconds of frames.</summary>
		static void hold(CavesHarness h, int ms, params Keys[] keys)
		{
			h.Control.Focus();
			foreach (Keys k in keys)
				Call(h.Control, "OnKeyDown", new KeyEventArgs(k));
			// The number of frames depends on machine speed; one frame after the release lets the
			// game read it.
			for (var t = DateTime.Now.AddMilliseconds(ms); DateTime.Now < t; Thread.Sleep(5))
				h.Frames();
			foreach (Keys k in keys)
				Call(h.Control, "OnKeyUp", new KeyEventArgs(k));
			h.Frames();
		}

		[Fact]
		public void HeldMoveKeysPushFirstAndSecondCharacterOnly()
		{
			using (var h = new CavesHarness())
			{
				Game.Game g = play(h);
				// D moves only the first character, and Right moves only the second.
				hold(h, 300, Keys.D);
				double[] x = xs(g);
				Assert.True(x[0] > 0);
				Assert.Equal(new double[] { 200, 400 }, x.Skip(1));
				hold(h, 300, Keys.Right);
				Assert.True(xs(g)[1] > 200);
				Assert.Equal(400, xs(g)[2]);
			}
		}

		[Fact]
		public void CharacterLandsOnStaticFloorWalksAlongItJumpsOffAndLandsAgain()
		{
			using (var h = new CavesHarness())
			{
				// The floor's top is at 620 - 512 = 108, so a character (100 high) stands with its centre at 58.
				PhysicsTests.crate(h.Game, new Vector(0, 620), 8, true);
				Game.Game g = play(h);
				Character c = g.Characters.First();
				hold(h, 800);
				Assert.True(c.IsOnGround);
				Assert.InRange(c.Rect.Center.Y, 57, 59);
				hold(h, 300, Keys.D);
				hold(h, 200);
				Assert.True(c.Rect.Center.X > 20 && c.IsOnGround);
				Assert.InRange(c.Rect.Center.Y, 57, 59);
				// W jumps, so the centre rises above 50; the character later lands back at 58.
				hold(h, 150, Keys.W);
				Assert.True(c.Rect.Center.Y < 50 && !c.IsOnGround);
				hold(h, 2000);
				Assert.InRange(c.Rect.Center.Y, 57, 59);
			}
		}

		[Fact]
		public void HeldLeftControlRewindsThreeFramesPerUpdateThenPlayGoesOn()
		{
			using (var h = new CavesHarness())
			{
				Game.Game g = play(h);
				hold(h, 500, Keys.D);
				int frame = g.Frame;
				double x = xs(g)[0], y = g.Characters.First().Rect.Center.Y;
				// Held Left Control takes the frame back by at least six but not below 1, and the
				// character returns further left and higher.
				hold(h, 100, Keys.ControlKey);
				Assert.InRange(g.Frame, 1, frame - 6);
				Assert.True(xs(g)[0] < x && g.Characters.First().Rect.Center.Y < y);
				frame = g.Frame;
				hold(h, 100);
				Assert.True(g.Frame > frame);
			}
		}

		[Fact]
		public void CtrlShiftKOpensOptionsOverPlayAndCtrlShiftJReturnsToEditorOverPlayedGame()
		{
			using (var h = new CavesHarness())
			{
				Game.Game g = play(h);
				hold(h, 200);
				// Ctrl+Shift+J returns to an editor whose game is the played one, now paused.
				h.Key(Keys.ControlKey, Keys.ShiftKey, Keys.K);
				Assert.Same(h.App.Assets.OptionsDialog, h.App.Controller.PeekState());
				h.Key(Keys.Back);
				h.Key(Keys.ControlKey, Keys.ShiftKey, Keys.J);
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				Assert.Same(g, h.Game);
				Assert.True(g.Paused && g.Frame > 0);
			}
		}
	}
}
