/*
 * Drives the editor's texture and options dialogs through the harness. Keys and typed characters
 * go in through the window control, buttons are clicked by invoking their click handler, and
 * results are read from private fields and from the Controller's top state. The tests check that
 * reopening a dialog reloads it, that Return (Okay) applies its values, and that Back (Cancel)
 * leaves the game, settings and display unchanged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Caves.Editor;
using Caves.Game.Polyjects;
using Caves.Game.Textures;
using Ixmeno.Gui;
using Xunit;
using static Caves.Tests.CavesHarness;
using K = System.Windows.Forms.Keys;
using Button = Ixmeno.Gui.Button;
using Label = Ixmeno.Gui.Label;
using ListBox = Ixmeno.Gui.ListBox;

namespace Caves.Tests
{
	/// <summary>The texture dialog (pushed by New Polyject and the Texture row) and the options dialog.</summary>
	public class DialogTests
	{
		static TextureDialog newPj(CavesHarness h)
		{
			// Ctrl+Shift+P in the editor must leave the texture dialog as the Controller's top
			// state.
			h.Key(K.ControlKey, K.ShiftKey, K.P);
			return Assert.IsType<TextureDialog>(h.App.Controller.PeekState());
		}

		static T f<T>(object o, string field) { return Get<T>(o, field); }
		static string[] names(TextureDialog d) { return f<ListBox>(d, "texList").Select(b => b.Text).ToArray(); }
		static string info(TextureDialog d) { return f<Label>(d, "texInfo").Text; }
		static void type(CavesHarness h, string s)
		{
			// Characters take the text-input path through OnKeyPress, and two frames run before
			// the caller reads the dialog.
			foreach (char c in s)
				Call(h.Control, "OnKeyPress", new KeyPressEventArgs(c));
			h.Frames(2);
		}
		/// <summary>
		/// The click runs by reflection, so an exception it throws comes back wrapped in
		/// TargetInvocationException, as the import test expects.
		/// </summary>
		static void click(object dialog, string button) { Call(f<Button>(dialog, button), "invokeClicked"); }

		[Fact]
		public void TextureDialogOpensResetFiltersPicksStepsAndRebuildsOutline()
		{
			using (var h = new CavesHarness())
			{
				var d = newPj(h);
				// The '/' is not added to the filter, and "RA" leaves crate.png as the only match.
				type(h, "RA/");
				Assert.Equal("RA", f<InputButton>(d, "texFilter").Text);
				Assert.Equal(new[] { "crate.png" }, names(d));
				d.Source = TextureSource.Level;
				// Back cancels, and the next open starts over: empty filter, tolerance 25, the
				// Common source, and the first texture selected.
				h.Key(K.Back);
				d = newPj(h);
				Assert.Equal("", f<InputButton>(d, "texFilter").Text);
				Assert.Equal(25, d.AreaTolerence);
				Assert.Equal(TextureSource.Common, d.Source);
				Assert.Equal(new[] { "ball.png", "crate.png", "discoInferno.png" }, names(d));
				Assert.Equal("ball.png", d.Texture);
				Assert.Equal("Size: 48 x 48\nArea: 2304\nVertices: 4", info(d));

				// When the filter matches nothing, nothing is selected, and Return keeps the
				// dialog open.
				type(h, "z");
				Assert.Empty(names(d));
				Assert.Equal("no texture selected", info(d));
				h.Key(K.Return);
				Assert.Same(d, h.App.Controller.PeekState());

				f<InputButton>(d, "texFilter").Text = "";
				type(h, "/");
				// Two presses reach discoInferno.png, the last of the three textures; a further
				// press and PageDown leave it there.
				h.Key(K.OemQuestion);
				h.Key(K.OemQuestion);
				Assert.Equal("discoInferno.png", d.Texture);
				h.Key(K.OemQuestion);
				h.Key(K.PageDown);
				Assert.Equal("discoInferno.png", d.Texture);

				var poly = f<Ixmeno.Geometry.Dim2.Polygon>(d, "texPoly");
				// Down raises the tolerance from 25 to 26, and two Ups bring it to 24. Each
				// change, and each move of the scrollbar, builds a new outline polygon.
				h.Key(K.Down);
				Assert.Equal(26, d.AreaTolerence);
				Assert.NotSame(poly, f<Ixmeno.Geometry.Dim2.Polygon>(d, "texPoly"));
				h.Key(K.Up);
				h.Key(K.Up);
				Assert.Equal(24, d.AreaTolerence);
				poly = f<Ixmeno.Geometry.Dim2.Polygon>(d, "texPoly");
				f<HorizontalScrollbar>(d, "tolerence").Value = 250;
				Assert.NotSame(poly, f<Ixmeno.Geometry.Dim2.Polygon>(d, "texPoly"));
			}
		}

		[Fact]
		public void TextureDialogImportsDedupesRenamesUndoablyAndExports()
		{
			using (var h = new CavesHarness())
			{
				var d = newPj(h);
				d.Source = TextureSource.Level;
				Assert.True(f<Box>(d, "importExportBox").Visible);
				Assert.Empty(names(d));
				// The two files share a name and size but differ in one pixel, red in one and blue
				// in the other.
				Directory.CreateDirectory("b");
				using (var bmp = new Bitmap(20, 10))
				{
					bmp.SetPixel(3, 4, Color.Red);
					bmp.Save("a.png");
					bmp.SetPixel(3, 4, Color.Blue);
					bmp.Save(Path.Combine("b", "a.png"));
				}
				File.WriteAllText("bad.png", "not an image");
				var ofd = f<OpenFileDialog>(d, "ofd");
				// Importing a.png twice adds it once; b/a.png has other pixels, so it is renamed
				// a.png2 and selected.
				foreach (string file in new[] { "a.png", "a.png", Path.Combine("b", "a.png") })
					Answer(ofd, Path.GetFullPath(file), () => click(d, "import"));
				Assert.Equal(new[] { "a.png", "a.png2" }, names(d));
				Assert.Equal("a.png2", d.Texture);

				// A file that is not an image throws out of the click and adds no texture.
				Assert.IsType<ArgumentException>(Assert.Throws<System.Reflection.TargetInvocationException>(
					() => Answer(ofd, Path.GetFullPath("bad.png"), () => click(d, "import"))).InnerException);
				Assert.Equal(2, h.Game.Textures.LevelTextureNames.Count());

				// Export writes the selected texture, a.png2, so the saved pixel is blue.
				Answer(f<SaveFileDialog>(d, "sfd"), Path.GetFullPath("out.png"), () => click(d, "export"));
				using (var bmp = new Bitmap("out.png"))
					Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(3, 4).ToArgb());

				// After Back, one Ctrl+Z in the editor removes every imported texture.
				h.Key(K.Back);
				h.Key(K.ControlKey, K.Z);
				Assert.Empty(h.Game.Textures.LevelTextureNames);
			}
		}

		[Fact]
		public void TextureDialogOkayAppliesAndCancelChangesNothing()
		{
			using (var h = new CavesHarness())
			{
				var d = newPj(h);
				d.Texture = "crate.png";
				h.Key(K.Down);
				// Return goes back to the editor and adds one polyject, keyed by texture, source
				// and the tolerance of 26.
				h.Key(K.Return);
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				var pj = Assert.Single(h.Game.Polyjects);
				Assert.Equal(new TextureInfoKey("crate.png", TextureSource.Common, 26), pj.TextureInfoKey);

				// The Texture row reopens the same dialog object, loaded with the polyject's
				// values.
				Call(Get<Button>(h.Editor, "propPjTexButton"), "invokeClicked");
				Assert.Equal("crate.png", d.Texture);
				Assert.Equal(26, d.AreaTolerence);
				int actions = h.Game.Vcr.ActionCount;
				// Cancelling after a change alters neither the key nor the number of recorded
				// actions.
				h.Key(K.PageDown);
				h.Key(K.Back);
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				Assert.Equal(new TextureInfoKey("crate.png", TextureSource.Common, 26), pj.TextureInfoKey);
				Assert.Equal(actions, h.Game.Vcr.ActionCount);
			}
		}

		[Fact]
		public void OptionsDialogShowsSettingsOkayStoresAndSavesCancelChangesNothing()
		{
			using (var h = new CavesHarness())
			{
				Settings s = h.App.Settings;
				s.SfxVolume = 40;
				s.LightingDetail = Settings.LightingDetailSetting.Low;
				var o = h.App.Assets.OptionsDialog;
				Action open = () => Call(h.Editor, "onOptionsClicked", null, EventArgs.Empty);
				Action edit = () =>
				{
					f<HorizontalScrollbar>(o, "sfxVolume").Value = 30;
					f<HorizontalScrollbar>(o, "scrollSpeed").Value = 70;
					f<CheckButton>(o, "softShadowsCoOp").Selected = false;
					f<CheckButton>(o, "superHQ2PShadows").Selected = true;
					f<ListButton>(o, "lightingHigh").Selected = true;
				};
				open();
				Assert.Equal(40, f<HorizontalScrollbar>(o, "sfxVolume").Value);
				Assert.True(f<ListButton>(o, "lightingLow").Selected);
				edit();
				// Back keeps the old settings, and the next open shows 40 again.
				h.Key(K.Back);
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				Assert.Equal(40, s.SfxVolume);
				Assert.Equal(Settings.LightingDetailSetting.Low, s.LightingDetail);

				open();
				Assert.Equal(40, f<HorizontalScrollbar>(o, "sfxVolume").Value);
				edit();
				h.Key(K.Return);
				Assert.Same(h.Editor, h.App.Controller.PeekState());
				Assert.Equal(new object[] { 30, 100, 100, 70, true, false, true, Settings.LightingDetailSetting.High },
					new object[] { s.SfxVolume, s.MusicVolume, s.SpeechVolume, s.ScrollSpeed, s.SoftShadowsSingle,
						s.SoftShadowsCoOp, s.SuperHQ2PShadowsChanged, s.LightingDetail });
				// SfxVolume 30 gives an App volume of 0.3.
				Assert.Equal(0.3, ((IVolumeController)h.App).Volume);
				Call(h.App, "saveSettings");
				// Settings are saved as lines of the form "Name = value;".
				string saved = File.ReadAllText("Settings.txt");
				Assert.Contains("SfxVolume = 30;", saved);
				Assert.Contains("LightingDetail = High;", saved);
			}
		}

		[Fact]
		public void OptionsDialogListsScreenModesOkaySetsFullscreenModeCancelLeavesIt()
		{
			using (var h = new CavesHarness())
			{
				var d = h.App.Display;
				var old = d.FullscreenMode;
				Action open = () => Call(h.Editor, "onOptionsClicked", null, EventArgs.Empty);
				open();
				// Under Xvfb the display offers the screen's one mode; 800 x 600 x 32 from Settings.txt is not it.
				var mode = Assert.Single(f<ListBox>(h.App.Assets.OptionsDialog, "modeList"));
				var screen = Screen.PrimaryScreen.Bounds;
				Assert.StartsWith(screen.Width + " x " + screen.Height + " x ", mode.Text);
				Assert.False(mode.Selected);
				mode.Selected = true;
				h.Key(K.Back);
				Assert.Equal(old, d.FullscreenMode);

				open();
				// The list is reloaded on each open, so the cancelled choice is unselected again.
				// After Return, the mode shows as selected, and the saved settings carry its
				// width.
				Assert.False(mode.Selected);
				mode.Selected = true;
				h.Key(K.Return);
				Assert.Equal(mode.Text, d.FullscreenMode.ToString());
				open();
				Assert.True(mode.Selected);
				Call(h.App, "saveSettings");
				Assert.Contains("Width = " + screen.Width + ";", File.ReadAllText("Settings.txt"));
			}
		}
	}
}
