/*
 * Each test drives the editor through its own CavesHarness. Shortcuts go through h.Key. The cursor
 * is set on the program's mouse from game coordinates, and mouse buttons are pressed by running
 * xdotool, so the test process needs an X display and xdotool. Every input is followed by frames,
 * since the harness's frames are where the Controller handles input. Results are read from the
 * game's object and action counts and from the editor's private fields, fetched by reflection by
 * name. Undo and redo are then stepped to check that each job is exactly one undo point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Caves.Game;
using Caves.Game.Pins;
using Caves.Game.Polyjects;
using Caves.Game.Textures;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Gui;
using Xunit;
using static Caves.Tests.CavesHarness;
using K = System.Windows.Forms.Keys;
using Control = Ixmeno.Gui.Control;
using Label = Ixmeno.Gui.Label;
using ListBox = Ixmeno.Gui.ListBox;

namespace Caves.Tests
{
	/// <summary>
	/// The editor's jobs (objects, clipboard, undo, tools, view, property panel), driven by the shortcuts, the
	/// mouse (cursor placed through the program's mouse, buttons by xdotool) and the editor's own controls.
	/// </summary>
	public class EditTests
	{
		/// <summary>
		/// The editor's private selection list, fetched again by reflection on each call.
		/// </summary>
		static List<IGameObject> sel(CavesHarness h) { return Get<List<IGameObject>>(h.Editor, "selectedObjects"); }
		static T ctl<T>(CavesHarness h, string field) { return Get<T>(h.Editor, field); }
		/// <summary>
		/// Ctrl-Shift plus the key opens the new-object dialog, and Return confirms it as it
		/// stands.
		/// </summary>
		static void newWithDialog(CavesHarness h, K key) { h.Key(K.ControlKey, K.ShiftKey, key); h.Key(K.Return); }

		/// <summary>
		/// Passes only when exactly one object is selected, it is a T, and its centroid lies within
		/// 0.01 of at.
		/// </summary>
		static void added<T>(CavesHarness h, Vector at)
		{
			Assert.IsType<T>(Assert.Single(sel(h)));
			Assert.True(sel(h)[0].Centroid.DistanceTo(at) < 0.01);
		}

		/// <summary>Runs frames for ms milliseconds, so that updates fall due.</summary>
		static void run(CavesHarness h, int ms)
		{
			// Goes by wall-clock time with 5 ms sleeps, so the number of frames depends on the
			// machine; callers only check directions (greater, smaller), never exact frame counts.
			for (var t = DateTime.Now.AddMilliseconds(ms); DateTime.Now < t; System.Threading.Thread.Sleep(5))
				h.Frames();
		}

		static void xdo(string args)
		{
			// Waits for xdotool to exit, so the button event has been sent before the caller runs
			// its next frames.
			Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }).WaitForExit();
		}

		/// <summary>Puts the cursor on a game point and runs frames.</summary>
		static void point(CavesHarness h, Vector game)
		{
			// Maps the game point to window pixels for the current view centre; the cast to int
			// truncates, so the cursor can land up to a pixel off.
			Vector s = h.Game.TransformToScreen(h.Game.ViewCenter, game);
			h.App.Mouse.Location = new System.Drawing.Point((int)s.X, (int)s.Y);
			h.Frames(2);
		}

		/// <summary>
		/// Button numbers are X's: 1 left, 2 middle, 3 right. Frames run after the press, after the
		/// move and after the release, so the editor sees all three in that order.
		/// </summary>
		static void drag(CavesHarness h, int button, Vector from, Vector to)
		{
			point(h, from);
			xdo("mousedown " + button);
			h.Frames(2);
			point(h, to);
			xdo("mouseup " + button);
			h.Frames(2);
		}

		static void click(CavesHarness h, Control c)
		{
			// The centre of the control's absolute rectangle: a control at (10, 20) sized 40 by 10
			// is clicked at (30, 25).
			var r = c.AbsolutePosition;
			h.App.Mouse.Location = new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2);
			h.Frames(2);
			xdo("mousedown 1");
			h.Frames(2);
			xdo("mouseup 1");
			h.Frames(2);
		}

		/// <summary>The controls of the property row whose label (or check box) reads name.</summary>
		static Control[] row(CavesHarness h, string name)
		{
			// Looks through the four property group boxes, only at rows that are visible. A row's
			// controls come back in their order, which the tests index by position: [3] is the
			// input field, for example.
			foreach (string g in new[] { "propBasicBox", "propFlagsBox", "propPhysicsBox", "propLightBox" })
				foreach (Box b in ctl<Box>(h, g).OfType<Box>().Where(b => b.Visible))
				{
					var c = b.OfType<Control>().ToArray();
					if (c.Any(x => (x as Label)?.Text == name + ":" || (x as CheckButton)?.Text == name))
						return c;
				}
			// No visible row carries that label or check box text.
			throw new ArgumentException(name);
		}

		[Fact]
		public void NewObjectsAppearAtViewCentreSelectedAndUndoable()
		{
			using (var h = new CavesHarness())
			{
				// New objects appear at the view centre, so moving the view centre gives them a
				// known place.
				var at = new Vector(100, 50);
				h.Game.ViewCenter = at;
				// A character needs no dialog, so there is no Return here.
				h.Key(K.ControlKey, K.ShiftKey, K.C);
				added<Game.Characters.Character>(h, at);
				newWithDialog(h, K.B);
				added<Game.Backgrounds.Background>(h, at);
				newWithDialog(h, K.P);
				added<Polyject>(h, at);
				h.Key(K.ControlKey, K.ShiftKey, K.N);
				added<Nail>(h, at);
				newWithDialog(h, K.P);
				// Everything is selected, so the hinge has polyjects to join.
				h.Key(K.ControlKey, K.A);
				h.Key(K.ControlKey, K.ShiftKey, K.H);
				added<Hinge>(h, at);
				// A character, a background, two polyjects, a nail and a hinge.
				Assert.Equal(6, h.Game.ObjectCount);

				// Harmless mistakes: New Nail and New Hinge without the polyjects they need change nothing.
				h.Key(K.ControlKey, K.D);
				// Taken after Ctrl-D has emptied the selection, so the two shortcuts below find no
				// polyject to pin.
				int actions = h.Game.Vcr.ActionCount;
				h.Key(K.ControlKey, K.ShiftKey, K.N);
				h.Key(K.ControlKey, K.ShiftKey, K.H);
				Assert.Equal(6, h.Game.ObjectCount);
				Assert.Equal(actions, h.Game.Vcr.ActionCount);

				// Six undos take away the six creations. Ctrl-Shift-Z then redoes the first of
				// them, the character, and Ctrl-Y redoes the next.
				for (int i = 0; i < 6; i++)
					h.Key(K.ControlKey, K.Z);
				Assert.Equal(0, h.Game.ObjectCount);
				h.Key(K.ControlKey, K.ShiftKey, K.Z);
				Assert.IsType<Game.Characters.Character>(Assert.Single(h.Game.AllObjects));
				h.Key(K.ControlKey, K.Y);
				Assert.Equal(2, h.Game.ObjectCount);
			}
		}

		[Fact]
		public void ClipboardSelectionAndDeleteTakingPinsAlsoIntoANewLevel()
		{
			using (var h = new CavesHarness())
			{
				newWithDialog(h, K.P);
				h.Key(K.ControlKey, K.ShiftKey, K.N);
				h.Key(K.ControlKey, K.A);
				// The polyject and the nail just put on it.
				Assert.Equal(2, sel(h).Count);
				h.Key(K.ControlKey, K.C);
				h.Game.ViewCenter = new Vector(500, 0);
				// The copy is pasted at the new view centre, (500, 0), and is selected.
				h.Key(K.ControlKey, K.V);
				Assert.Equal(4, h.Game.ObjectCount);
				var pasted = sel(h).OfType<Polyject>().Single();
				// The pasted nail points at the pasted polyject, not at the original.
				Assert.Same(pasted, sel(h).OfType<Nail>().Single().Polyject);
				Assert.Equal(500, pasted.Polygon.Centroid.X, 3);

				// With the pins filter off, Select All takes the polyjects only; deleting them takes their pins.
				ctl<CheckButton>(h, "pinFilter").Selected = false;
				h.Key(K.ControlKey, K.D);
				Assert.Empty(sel(h));
				h.Key(K.ControlKey, K.A);
				Assert.All(sel(h), o => Assert.IsType<Polyject>(o));
				h.Key(K.Delete);
				Assert.Equal(0, h.Game.ObjectCount);
				// Undoing the delete brings back the pins it took too, so all four objects return.
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(4, h.Game.ObjectCount);
				ctl<CheckButton>(h, "pinFilter").Selected = true;
				h.Key(K.ControlKey, K.A);
				// Cut removes everything that is selected, pins included.
				h.Key(K.ControlKey, K.X);
				Assert.Equal(0, h.Game.ObjectCount);

				// Paste into a new level: the objects belong to it, and its undo takes them away.
				var old = h.Game;
				int oldActions = old.Vcr.ActionCount;
				// No discards the unsaved changes and starts a new level, with the clipboard still
				// full.
				Answer(DialogResult.No, () => h.Key(K.ControlKey, K.N));
				Assert.NotSame(old, h.Game);
				h.Key(K.ControlKey, K.V);
				Assert.Equal(4, h.Game.ObjectCount);
				Assert.All(h.Game.AllObjects, o => Assert.Same(h.Game, o.Game));
				Assert.True(h.Game.ContainsObject(h.Game.AllObjects.OfType<Nail>().First().Polyject));
				// The paste is recorded in the new level's history; the old level's history gains
				// nothing.
				Assert.Equal(oldActions, old.Vcr.ActionCount);
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(0, h.Game.ObjectCount);
			}
		}

		[Fact]
		public void DeletePolyjectWithItsNailThenUndoGivesOneNail()
		{
			using (var h = new CavesHarness())
			{
				newWithDialog(h, K.P);
				h.Key(K.ControlKey, K.ShiftKey, K.N);
				h.Key(K.ControlKey, K.A);
				h.Key(K.Delete);
				h.Key(K.ControlKey, K.Z);
				// Deleting the polyject already takes its nail, so undo must bring that nail back
				// once, not twice.
				Assert.Single(h.Game.AllObjects.OfType<Nail>());
			}
		}

		[Fact]
		public void ToolsSelectMoveRotateWithTheirMouseButtons()
		{
			using (var h = new CavesHarness())
			{
				newWithDialog(h, K.P);
				var pj1 = (Polyject)sel(h)[0];
				h.Key(K.ControlKey, K.ShiftKey, K.N);
				var nail = (Nail)sel(h)[0];
				h.Game.ViewCenter = new Vector(200, 0);
				newWithDialog(h, K.P);
				var pj2 = (Polyject)sel(h)[0];
				// Half the size of the selection band. The band from -d to d holds pj1 and its
				// nail, but not pj2 at (200, 0).
				var d = new Vector(40, 40);

				// Select tool: the left button draws the band, Shift adds.
				drag(h, 1, -d, d);
				// OrderBy puts the polyject (false) before the nail (true).
				Assert.Equal(new IGameObject[] { pj1, nail }, sel(h).OrderBy(o => o is Nail));
				// Shift is held through the key events alone, with no frames of its own, and stays
				// down for the whole drag.
				Call(h.Control, "OnKeyDown", new KeyEventArgs(K.ShiftKey));
				drag(h, 1, pj2.Polygon.Centroid - d, pj2.Polygon.Centroid + d);
				Call(h.Control, "OnKeyUp", new KeyEventArgs(K.ShiftKey));
				Assert.Equal(3, sel(h).Count);

				// Move tool: the left button drags the whole selection.
				h.Key(K.ControlKey, K.Menu, K.M);
				var c1 = pj1.Polygon.Centroid;
				var c2 = pj2.Polygon.Centroid;
				drag(h, 1, c1, c1 + new Vector(0, 50));
				Assert.True(pj1.Polygon.Centroid.DistanceTo(c1 + new Vector(0, 50)) < 1);
				// Both polyjects moved by the same offset, because the drag moves the whole
				// selection.
				Assert.Equal(pj1.Polygon.Centroid - c1, pj2.Polygon.Centroid - c2);

				// Rotate tool: the left button turns the selection about its centre; the right one selects.
				h.Key(K.ControlKey, K.Menu, K.R);
				var p0 = pj1.Polygon.Points[0];
				drag(h, 1, pj1.Polygon.Centroid, pj1.Polygon.Centroid + new Vector(0, 60));
				Assert.NotEqual(p0, pj1.Polygon.Points[0]);
				drag(h, 3, pj2.Polygon.Centroid - d, pj2.Polygon.Centroid + d);
				Assert.Same(pj2, Assert.Single(sel(h)));
				c2 = pj2.Polygon.Centroid;
				// With the rotate tool, the middle button moves the selection.
				drag(h, 2, c2, c2 + new Vector(60, 0));
				Assert.True(pj2.Polygon.Centroid.X > c2.X + 10);

				// Each drag was one undo point; undoing the move brings the nail back too.
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(c2, pj2.Polygon.Centroid);
				h.Key(K.ControlKey, K.Z);
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(c1, pj1.Polygon.Centroid);
				// The nail moved with the selection, so undoing the move puts it back at pj1's
				// centre.
				Assert.True(nail.Location.DistanceTo(c1) < 0.01);
			}
		}

		[Fact]
		public void SimulationStepRewindScrollAndFileLabel()
		{
			using (var h = new CavesHarness())
			{
				h.Frames();
				// The label is refreshed in a frame: without a file path it reads "[new level]",
				// and it gains "*" once the level has changed.
				Assert.Equal("[new level]", ctl<Label>(h, "filename").Text);
				newWithDialog(h, K.P);
				h.Frames();
				Assert.Equal("[new level]*", ctl<Label>(h, "filename").Text);
				var pj = (Polyject)sel(h)[0];
				var y = pj.Polygon.Centroid.Y;

				// Pause toggles the simulation. 300 ms of running lets the polyject fall to a
				// larger Y.
				h.Key(K.Pause);
				Assert.False(h.Game.Paused);
				run(h, 300);
				h.Key(K.Pause);
				Assert.True(h.Game.Paused);
				Assert.True(pj.Polygon.Centroid.Y > y);

				int frame = h.Game.Frame;
				// Period steps one frame forward and comma steps back. Held down, comma keeps
				// rewinding, so after 500 ms the frame is more than one below where it was.
				h.Key(K.OemPeriod);
				Assert.Equal(frame + 1, h.Game.Frame);
				h.Key(K.Oemcomma);
				Assert.True(h.Game.Frame <= frame);
				Call(h.Control, "OnKeyDown", new KeyEventArgs(K.Oemcomma));
				run(h, 500);
				Call(h.Control, "OnKeyUp", new KeyEventArgs(K.Oemcomma));
				Assert.True(h.Game.Frame < frame - 1);

				var view = h.Game.ViewCenter;
				h.Key(K.Right);
				Assert.True(h.Game.ViewCenter.X > view.X);
			}
		}

		[Fact]
		public void PropertyPanelEditsClampStepAndUndoOneAtATime()
		{
			using (var h = new CavesHarness())
			{
				newWithDialog(h, K.P);
				var pj = (Polyject)sel(h)[0];
				h.Frames();
				// The type list shows one visible entry, named for the selected object's kind.
				var types = ctl<ListBox>(h, "propTypeList").OfType<ListButton>().Where(b => b.Visible);
				Assert.Equal("Polyject", Assert.Single(types).Text);

				// Frames for the panel to fill in its rows, so that row can find them.
				h.Frames(5);
				var scale = row(h, "Scale");
				((InputButton)scale[3]).Text = "1000";
				// The scale field clamps 1000 to its maximum of 100.
				Assert.Equal(100, pj.Scale);
				// The invalid text "x" should add no action, and the keys typed into the focused
				// field must not reach the editor.
				int actions = h.Game.Vcr.ActionCount, frame = h.Game.Frame;
				((InputButton)scale[3]).Text = "x";
				click(h, scale[3]);
				h.Key(K.OemPeriod); // typed into the field: no frame step
				h.Key(K.Delete); // nor does Delete take the selected polyject
				Assert.Equal(actions, h.Game.Vcr.ActionCount);
				Assert.Equal(frame, h.Game.Frame);
				// scale[2] steps the value down by 0.01: 100 becomes 99.99.
				click(h, scale[2]);
				Assert.Equal(99.99, pj.Scale, 6);
				click(h, row(h, "Static (Linear)")[1]);
				Assert.True(pj.StaticLinear);
				((InputButton)row(h, "Co. of Rest.")[3]).Text = "5";

				// Each undo reverses one edit, newest first: the restitution, the static flag, the
				// step, then the clamped 1000. The rejected "x" made no undo point.
				h.Key(K.ControlKey, K.Z);
				Assert.NotEqual(5, pj.CoefficientOfRestitution);
				h.Key(K.ControlKey, K.Z);
				Assert.False(pj.StaticLinear);
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(100, pj.Scale);
				h.Key(K.ControlKey, K.Z);
				Assert.Equal(1, pj.Scale);
				// A texture set after the polyject was made stays when the scale changes.
				pj.SetTexture(new TextureInfoKey("discoInferno.png", TextureSource.Common, 10));
				((InputButton)scale[3]).Text = "2";
				Assert.Equal(2, pj.Scale);
				Assert.Equal("discoInferno.png", pj.TextureInfoKey.Texture.Name);

				// Level > Properties: gravity and colours; a closed group is saved to Settings.txt.
 				h.Key(K.ControlKey, K.P);
				// Ctrl-P has brought up the level's own properties in the panel.
				h.Frames(5);
				Assert.Equal("Level", Assert.Single(types).Text);
				((InputButton)row(h, "Gravity")[3]).Text = "500";
				// Clicking the physics group's header closes it, and that closed state is what
				// saveSettings writes.
				click(h, ctl<Control>(h, "propPhysics"));
				Assert.Equal(500, h.Game.Gravity);
				ctl<ColorDialog>(h, "colorDialog").Color = System.Drawing.Color.Red;
				// The colour dialog opened by the click below is modal, so a timer presses any
				// visible OK button to return from it; the colour was preset to red.
				var timer = new Timer { Interval = 100, Enabled = true };
				timer.Tick += (o, e) => Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<System.Windows.Forms.Button>())
					.FirstOrDefault(b => b.Text == "OK")?.PerformClick();
				click(h, row(h, "Ambient Color")[1]);
				timer.Dispose();
				Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((System.Drawing.Color)h.Game.AmbientColor).ToArgb());
				// Writes Settings.txt in the harness's private directory, which is the current
				// directory.
				Call(h.App, "saveSettings");
				Assert.Contains("PropPhysicsOpen = False", File.ReadAllText("Settings.txt"));
			}
		}

		[Fact]
		public void LongerShortcutsFiltersPovAndTooltips()
		{
			using (var h = new CavesHarness())
			{
				h.Key(K.ControlKey, K.ShiftKey, K.C);
				h.Key(K.ControlKey, K.ShiftKey, K.V);
				// The character was not pasted a second time: Ctrl-Shift-V toggled the character's
				// point of view.
				Assert.Equal(1, h.Game.ObjectCount);
				Assert.True(h.Editor.UsingCharacterPOV);
				var ch = (Game.Characters.Character)sel(h)[0];
				h.Frames(5);
				((InputButton)row(h, "Inner Cone")[3]).Text = "90";
				// The cone is entered in degrees and stored in radians: 90 gives π/2.
				Assert.Equal(Math.PI / 2, (double)ch.LightInnerCone, 6);
				ch.Translate(new Vector(300, 0));
				h.Frames();
				// With the point of view on, the view centre follows the moved character after one
				// frame.
				Assert.Equal(ch.Rect.Center, h.Game.ViewCenter);

				h.Key(K.ControlKey, K.ShiftKey, K.F);
				h.Key(K.ControlKey, K.ShiftKey, K.Menu, K.C);
				h.Key(K.ControlKey, K.ShiftKey, K.Menu, K.P);
				h.Frames();
				// After those three shortcuts, the character and polyject filters are both off.
				Assert.False(h.Game.FilterSettings.Characters);
				Assert.False(h.Game.FilterSettings.Polyjects);
				// The move tool is picked first, so a selected select tool afterwards can only
				// come from Ctrl-Alt-S.
				h.Key(K.ControlKey, K.Menu, K.M);
				// Ctrl-Alt-S picks the select tool and shows no Save As dialog ("no dialog was shown").
				Assert.ThrowsAny<Exception>(() => Answer(ctl<SaveFileDialog>(h, "sfd"), "x.lvl", () => h.Key(K.ControlKey, K.Menu, K.S)));
				Assert.True(ctl<SelectableButton>(h, "selectTool").Selected);
				// Nothing was saved, so the level still has no file path.
				Assert.Null(h.Game.Filepath);

				var tool = ctl<Control>(h, "moveTool");
				click(h, tool);
				// Clicking a tool button shows its tooltip text in the editor's tooltip label.
				Assert.Equal(tool.ToolTipText, ctl<Label>(h, "tooltip").Text);
			}
		}
	}
}
