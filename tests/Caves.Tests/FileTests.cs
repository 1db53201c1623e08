/*
 * Tests the editor's file jobs, each with its own CavesHarness, so every file is written in that
 * harness's private directory. build fills a game with a fixed mix of objects, including level
 * textures. text serializes a game to tree-file text, so two games are compared as strings. dialog
 * runs a shortcut and answers the file dialog it opens. The tests cover save and open round trips,
 * version 0 files, freeing, reusing and renaming level texture names, the unsaved-changes prompts,
 * export and import, and Level > Test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Caves.Game.Backgrounds;
using Caves.Game.Characters;
using Caves.Game.Pins;
using Caves.Game.Polyjects;
using Caves.Game.Textures;
using Ixmeno;
using Ixmeno.Geometry.Dim2;
using Ixmeno.TreeData;
using Xunit;
using static Caves.Tests.CavesHarness;

namespace Caves.Tests
{
	/// <summary>The editor's File, Objects > Import/Export and Level > Test jobs, driven by their shortcuts.</summary>
	public class FileTests
	{
		const Keys Ctrl = Keys.ControlKey, Shift = Keys.ShiftKey;

		// Two polyjects (one on a level texture, with velocities), a character, a background and a nail.
		static Polyject[] build(Game.Game g, string levelTex = "ball.png")
		{
			// Registers the image file levelTex under the level name t.png, which p1 and the
			// background then use.
			g.Textures.ImportLevelTexture("t.png", new AbsolutePath(Path.Combine("Data", "Textures", levelTex)));
			var p1 = new Polyject(g, new TextureInfoKey("t.png", TextureSource.Level, 10), null);
			var p2 = new Polyject(g, new TextureInfoKey("ball.png", TextureSource.Common, 25), null);
			g.Polyjects.Add(p1);
			g.Polyjects.Add(p2);
			p2.Translate(new Vector(200, 50));
			p1.LinearVelocity = new Vector(30, -40);
			p1.AngularVelocity = 2;
			p2.Density = 3;
			var c = new Character(g);
			c.Translate(new Vector(-300, 0));
			g.Characters.Add(c);
			var b = new Background(g, new TextureKey("t.png", TextureSource.Level));
			b.ParallaxLevel = 2;
			g.Backgrounds.Add(b);
			g.Pins.Add(new Nail(g, p2));
			// Only the polyjects are returned; the nail is on p2.
			return new[] { p1, p2 };
		}

		static string text(CavesHarness h, Game.Game g)
		{
			var t = new TreeFile();
			// The whole game as tree text, so any changed object or property changes the string.
			h.App.Serializer.TreeSerialize(t, g);
			var w = new StringWriter();
			t.WriteTo(w);
			return w.ToString();
		}

		static void dialog(CavesHarness h, string field, string file, params Keys[] keys)
		{
			// Answer fails the test if the shortcut shows no file dialog.
			Answer(Get<FileDialog>(h.Editor, field), file, () => h.Key(keys));
		}

		[Fact]
		public void NewAsksAboutUnsavedChangesThenStartsEmptyPausedLevel()
		{
			using (var h = new CavesHarness())
			{
				var g = h.Game;
				h.Key(Ctrl, Shift, Keys.C);
				// The new character makes the level unsaved, so New asks first; Cancel keeps the
				// same game.
				Answer(DialogResult.Cancel, () => h.Key(Ctrl, Keys.N));
				Assert.Same(g, h.Game);
				Answer(DialogResult.No, () => h.Key(Ctrl, Keys.N));
				h.Frames();
				Assert.NotSame(g, h.Game);
				Assert.True(h.Game.Paused && h.Game.Filepath == null && h.Game.AllObjects.Count() == 0);
				Assert.Equal("[new level]", Get<Ixmeno.Gui.Label>(h.Editor, "filename").Text);
			}
		}

		[Fact]
		public void SaveThenOpenGivesSameObjectsPropertiesAndLevelTextures()
		{
			using (var h = new CavesHarness())
			{
				build(h.Game);
				h.Key(Ctrl, Shift, Keys.C);
				// The level text is taken before the save, to compare with what Open reads back.
				string file = Path.Combine(h.Dir, "Data", "Levels", "a.lvl"), saved = text(h, h.Game);
				dialog(h, "sfd", file, Ctrl, Keys.S);
				Assert.Equal("a.lvl", Get<Ixmeno.Gui.Label>(h.Editor, "filename").Text);
				using (var r = new BinaryReader(File.OpenRead(file)))
					Assert.Equal(1, r.ReadInt16());
				dialog(h, "ofd", file, Ctrl, Keys.O);
				Assert.Equal(saved, text(h, h.Game));
				// Only the level texture that objects use, t.png, comes back with the level.
				Assert.Equal(new[] { "t.png" }, h.Game.Textures.LevelTextureNames);
				Assert.Equal(new Vector(30, -40), h.Game.Polyjects.First(p => p.TextureInfoKey.Texture.Source == TextureSource.Level).LinearVelocity);
			}
		}

		[Fact]
		public void OpenReadsVersion0()
		{
			using (var h = new CavesHarness())
			{
				h.Key(Ctrl, Shift, Keys.C);
				string v0 = Path.Combine(h.Dir, "v0.lvl"), saved = text(h, h.Game);
				using (var w = new BinaryWriter(File.Create(v0)))
				{
					// A version 0 file is built by hand: a 16-bit 0, a bool, then the tree text as
					// UTF-8.
					w.Write((short)0);
					w.Write(false);
					w.Write(System.Text.Encoding.UTF8.GetBytes(saved));
				}
				// The character made the level unsaved, so Open asks first; No discards the
				// changes.
				Answer(DialogResult.No, () => dialog(h, "ofd", v0, Ctrl, Keys.O));
				Assert.Equal(saved, text(h, h.Game));
			}
		}

		[Fact]
		public void UndoAfterSaveThatTrimmedTheLevelTextureRestoresIt()
		{
			using (var h = new CavesHarness())
			{
				var g = h.Game;
				g.Textures.ImportLevelTexture("half.png", new AbsolutePath(Path.Combine("Data", "Textures", "ball.png")));
				var pj = new Polyject(g, new TextureInfoKey("half.png", TextureSource.Level, 10), null);
				g.Polyjects.Add(pj);
				h.Key(Ctrl, Keys.A);
				// Opens the texture dialog for the selected polyject; Return confirms the switch
				// to a common texture.
				Call(Get<Ixmeno.Gui.Button>(h.Editor, "propPjTexButton"), "invokeClicked");
				((Editor.TextureDialog)h.App.Controller.PeekState()).Source = TextureSource.Common;
				h.Key(Keys.Return);
				// The save drops half.png, which no object uses any more; the undo must still
				// restore the level texture key.
				dialog(h, "sfd", Path.Combine(h.Dir, "u.lvl"), Ctrl, Keys.S);
				h.Key(Ctrl, Keys.Z);
				Assert.Equal(new TextureInfoKey("half.png", TextureSource.Level, 10), pj.TextureInfoKey);
			}
		}

		[Fact]
		public void TextureImportedUnderAFreedNameIsSavedAndOutlinedAsItself()
		{
			using (var h = new CavesHarness())
			{
				var g = h.Game;
				var file = new AbsolutePath(Path.Combine(h.Dir, "t.lvl"));
				var tik = new TextureInfoKey("t.png", TextureSource.Level, 10);
				// Imports png under the name t.png, saves, and checks the image width both in this
				// game and in the level read back from the file.
				Func<string, int, Polyject> use = (png, width) =>
				{
					g.Textures.ImportLevelTexture("t.png", new AbsolutePath(Path.Combine("Data", "Textures", png)));
					var pj = new Polyject(g, tik, null);
					g.Polyjects.Add(pj);
					g.SaveToFile(file);
					Assert.Equal(width, g.Textures.GetTextureInfo(tik, 1).Texture.Size.Width);
					Assert.Equal(width, Game.Game.LoadFromFile(h.App, file).Textures.GetTexture(tik.Texture).Size.Width);
					return pj;
				};
				// Freed by the save that trims it once no object uses it,
				g.Polyjects.Remove(use("ball.png", 48));
				// This save frees t.png, so the crate imported next under that name must show its
				// own width, 128, not the old 48.
				g.SaveToFile(file);
				use("crate.png", 128);
				// or by undoing its import.
				g.Vcr.DoLastAction();
				// Two undos: the first takes back the polyject added last, the second the import
				// before it.
				g.Vcr.DoLastAction();
				use("ball.png", 48);
			}
		}

		[Fact]
		public void ExitAsksCancelStaysYesSavesAndExits()
		{
			using (var h = new CavesHarness())
			{
				string file = Path.Combine(h.Dir, "b.lvl");
				// A first save gives the level a file path, so Yes on exit saves there without a
				// dialog.
				dialog(h, "sfd", file, Ctrl, Keys.S);
				build(h.Game);
				h.Key(Ctrl, Shift, Keys.C);
				// Cancel at the exit prompt leaves the Controller not exiting.
				Answer(DialogResult.Cancel, () => h.Key(Ctrl, Shift, Keys.X));
				Assert.False(Get<bool>(h.App.Controller, "exiting"));
				string saved = text(h, h.Game);
				Answer(DialogResult.Yes, () => h.Key(Ctrl, Shift, Keys.X));
				Assert.True(Get<bool>(h.App.Controller, "exiting"));
				// The file written on exit reads back as the level was when Yes was answered.
				Assert.Equal(saved, text(h, Game.Game.LoadFromFile(h.App, new AbsolutePath(file))));
			}
		}

		[Fact]
		public void ExportThenImportRenamesClashingTexturesRepointsPinsCentresSelectsAndUndoes()
		{
			using (var h = new CavesHarness())
			{
				build(h.Game);
				h.Key(Ctrl, Shift, Keys.Menu, Keys.B);
				h.Key(Ctrl, Keys.A);
				string file = Path.Combine(h.Dir, "Data", "Objects", "o.objs");
				dialog(h, "pjsfd", file, Ctrl, Keys.E);
				h.Key(Ctrl, Keys.N);
				var g = h.Game;
				// The new level already has a t.png from another image, so the import must rename
				// the incoming texture t.png2 and point its polyject and background at it.
				g.Textures.ImportLevelTexture("t.png", new AbsolutePath(Path.Combine("Data", "Textures", "discoInferno.png")));
				g.ViewCenter = new Vector(1000, 1000);
				dialog(h, "pjofd", file, Ctrl, Keys.I);
				Assert.Equal(5, g.AllObjects.Count());
				Assert.Equal(new[] { "t.png", "t.png2" }, g.Textures.LevelTextureNames);
				Assert.Contains(g.Polyjects, p => p.TextureInfoKey.Texture.Name == "t.png2");
				Assert.Equal("t.png2", g.Backgrounds.Single().TextureKey.Name);
				Assert.Contains(g.Polyjects, p => g.Pins.GetPins(p).Any());
				Assert.Equal(5, Get<System.Collections.Generic.List<Game.IGameObject>>(h.Editor, "selectedObjects").Count);
				// The imported objects are centred on the view centre, (1000, 1000).
				Assert.True(Vector.CenterOf(g.AllObjects.Select(o => o.Centroid).ToArray()).DistanceTo(g.ViewCenter) < 1);
				// One undo removes the whole import.
				h.Key(Ctrl, Keys.Z);
				Assert.Empty(g.AllObjects);
			}
		}

		[Fact]
		public void TestPlaysSavedFile()
		{
			using (var h = new CavesHarness())
			{
				build(h.Game);
				// The level has not been saved, so F5 shows a message box and the editor stays the
				// current state.
				Answer(DialogResult.OK, () => h.Key(Keys.F5));
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				dialog(h, "sfd", Path.Combine(h.Dir, "c.lvl"), Ctrl, Keys.S);
				var edited = h.Game;
				h.Key(Keys.F5);
				// After the save, F5 pushes a new, running Game read from the file, not the edited
				// one.
				var played = (Game.Game)h.App.Controller.PeekState();
				Assert.NotSame(edited, played);
				Assert.False(played.Paused);
			}
		}
	}
}
