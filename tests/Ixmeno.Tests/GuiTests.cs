/*
 * Tests GUI controls driven through a GuiMaster with scripted mouse and keyboard input. Each Frame
 * sets the mouse state and calls Input once, so a click takes three frames: up, down, up. The
 * settings builders give each control every slot it needs, with one shared default object for all
 * appearances. The tests cover docked and linear layout, click rules, drop-down placement and
 * hiding, toggling, filtered typing, scrollbar values and list selection.
 */
using System.Collections.Generic;
using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Gui;
using Ixmeno.Input;
using Ixmeno.Time;
using Xunit;

namespace Ixmeno.Tests
{
	class GuiMouse : Mouse
	{
		/// <summary>
		/// Down is the current frame and WasDown the previous one; only the left button reports
		/// anything.
		/// </summary>
		public bool Down, WasDown;
		public override void Poll() { }
		public override bool ButtonIsDown(MouseButton b) { return b == MouseButton.Left && Down; }
		public override bool ButtonWasDown(MouseButton b) { return b == MouseButton.Left && (Down || WasDown); }
		/// <summary>
		/// A press is down in this frame and up in the previous one.
		/// </summary>
		public override bool ButtonWasPressed(MouseButton b) { return ButtonIsDown(b) && !WasDown; }
		public override bool ButtonWasReleased(MouseButton b) { return b == MouseButton.Left && !Down && WasDown; }
		public override Point Location { get; set; }
		public override Point ScreenLocation { get; set; }
		public override Point RelativePos { get { return Point.Empty; } }
		public override int RelativeWheelPos { get { return 0; } }
		public override void Trap() { }
		public override void Trap(IntRect area) { }
		public override void Untrap() { }
		public override bool HideCursor { get; set; }
		public override string GetDebugText() { return ""; }
	}

	class GuiKeyboard : Keyboard
	{
		/// <summary>
		/// Queue.Dequeue and Peek throw on an empty queue, so a control has to check
		/// TypedCharacterCount first.
		/// </summary>
		public Queue<char> Typed = new Queue<char>();
		public override void Poll() { }
		public override bool KeysAreDown(params Key[] keys) { return false; }
		public override bool KeysWereDown(params Key[] keys) { return false; }
		public override bool KeysWerePressed(params Key[] keys) { return false; }
		public override bool KeysWereReleased(params Key[] keys) { return false; }
		public override char DequeueTypedChar() { return Typed.Dequeue(); }
		public override char PeekTypedChar() { return Typed.Peek(); }
		public override int TypedCharacterCount { get { return Typed.Count; } }
		public override Key[] GetKeyDownSet() { return new Key[0]; }
		public override Key[] GetKeyWasDownSet() { return new Key[0]; }
		public override string GetDebugText() { return ""; }
	}

	class GuiClock : Clock
	{
		public override void Poll() { }
		public override int Time { get; set; }
		public override int StartTime { get; set; }
		public override string GetDebugText() { return ""; }
	}

	public class GuiTests
	{
		TestDisplay dis = new TestDisplay { ScreenSize = new Size(800, 600) };
		GuiMouse mouse = new GuiMouse();
		GuiKeyboard kb = new GuiKeyboard();
		GuiMaster master;

		public GuiTests()
		{
			master = new GuiMaster(dis, mouse, kb, new GuiClock(), null, null, null);
		}

		static Control.ControlSettings CS()
		{
			var a = new GuiAppearanceSettings();
			return new Control.ControlSettings { Borders = new GuiBorderSettings(), StateNoneAppearance = a, StateOverAppearance = a, StateDownAppearance = a, StateDisabledAppearance = a };
		}

		static Button.ButtonSettings BS()
		{
			var t = new GuiTextSettings();
			return new Button.ButtonSettings { ControlSettings = CS(), StateNoneTextAppearance = t, StateOverTextAppearance = t, StateDownTextAppearance = t, StateDisabledTextAppearance = t, HoldIntervalInit = 400, HoldIntervalNorm = 80 };
		}

		static Scrollbar.ScrollbarSettings SS()
		{
			var t = new GuiTextSettings();
			return new Scrollbar.ScrollbarSettings { ControlSettings = CS(), ButtonLessSettings = BS(), ButtonMoreSettings = BS(), ButtonLessText = "", ButtonMoreText = "",
				StateNoneTextAppearance = t, StateOverTextAppearance = t, StateDownTextAppearance = t, StateDisabledTextAppearance = t };
		}

		Box.BoxSettings BoxS()
		{
			return new Box.BoxSettings { ControlSettings = CS(), HorizontalScrollbarSettings = SS(), HorizontalScrollbarHeight = 10, HorizontalScrollbarIncrementCount = 1,
				VerticalScrollbarSettings = SS(), VerticalScrollbarWidth = 10, VerticalScrollbarIncrementCount = 1 };
		}

		DropButton.DropButtonSettings DS()
		{
			return new DropButton.DropButtonSettings { ButtonSettings = BS() };
		}

		/// <summary>One input frame with the mouse at (x, y), its left button down or up.</summary>
		void Frame(int x, int y, bool down)
		{
			// The previous state is copied before the new one is set, so pressed and released
			// edges can be seen.
			mouse.WasDown = mouse.Down;
			mouse.Down = down;
			mouse.Location = new Point(x, y);
			master.Input();
		}

		void Click(int x, int y)
		{
			Frame(x, y, false);
			Frame(x, y, true);
			// Moving there first with the button up makes the next frame a press over the same
			// point.
			Frame(x, y, false);
		}

		T Root<T>(T gui, int x, int y, int w, int h) where T : Control
		{
			gui.Position = new IntRect(x, y, w, h);
			master.Root = gui;
			return gui;
		}

		[Fact]
		public void BoxLaysOutDockedAndLinearChildren()
		{
			// Traced after Recalc: root fills the 800 by 600 screen. Top takes 25 rows and bottom
			// takes 40 at 600-40 = 560. Fill gets the rest, 25 to 560, which is 535 high. Child
			// positions are relative to their parent.
			var root = new Box(dis, BoxS()) { PositionMode = PositionMode.Arranged, LayoutMode = LayoutMode.Linear, DrawFlags = DrawFlags.None };
			Box top, bottom, fill;
			root.Add(top = new Box(dis, BoxS()) { DockMode = DockMode.Top, Size = new Size(0, 25), LayoutMode = LayoutMode.Linear, LayoutStretchedMode = LayoutStretchedMode.Fill });
			root.Add(bottom = new Box(dis, BoxS()) { DockMode = DockMode.Bottom, Size = new Size(0, 40), LayoutMode = LayoutMode.FlowRight });
			root.Add(fill = new Box(dis, BoxS()) { DockMode = DockMode.Fill, LayoutMode = LayoutMode.Linear, LayoutStretchedMode = LayoutStretchedMode.Edge,
				BorderPadding = new BorderPadding(4), ControlPadding = new ControlPadding(0, 4) });
			var tools = new[] { new Control(CS()) { Size = new Size(32, 32) }, new Control(CS()) { Size = new Size(32, 32) } };
			var rows = new[] { new Control(CS()) { Size = new Size(0, 24) }, new Control(CS()) { Size = new Size(0, 24) } };
			var centered = new Control(CS()) { Size = new Size(100, 20), PositionMode = PositionMode.Center };
			top.Add(tools[0]); top.Add(tools[1]);
			fill.Add(rows[0]); fill.Add(rows[1]);
			bottom.Add(centered);
			master.Root = root;
			master.Recalc(dis);
			master.Input();

			Assert.Equal(new IntRect(0, 0, 800, 600), root.Position);
			Assert.Equal(new IntRect(0, 0, 800, 25), top.Position);
			Assert.Equal(new IntRect(0, 560, 800, 40), bottom.Position);
			Assert.Equal(new IntRect(0, 25, 800, 535), fill.Position);
			// In top's linear fill layout, each tool keeps its 32 width, is stretched to 25 high,
			// and follows the one before it at x 32.
			Assert.Equal(new IntRect(32, 0, 32, 25), tools[1].Position);
			// Border padding 4 gives x 4 and width 800-8 = 792. The control gap of 4 puts the
			// second row at 4+24+4 = 32.
			Assert.Equal(new IntRect(4, 4, 792, 24), rows[0].Position);
			Assert.Equal(new IntRect(4, 32, 792, 24), rows[1].Position);
			// Centred in bottom: (800-100)/2 = 350 and (40-20)/2 = 10.
			Assert.Equal(new IntRect(350, 10, 100, 20), centered.Position);
		}

		[Fact]
		public void ButtonClicksOnlyWhenReleasedOverIt()
		{
			var button = Root(new Button(dis, BS()), 10, 10, 50, 20);
			int clicks = 0;
			button.Clicked += (s, e) => clicks++;
			// (20, 15) lies inside the button's span of 10 to 60 by 10 to 30.
			Click(20, 15);
			Assert.Equal(1, clicks);
			// The press starts inside, the mouse drags out to x 200 and is released there, so no
			// click is counted.
			Frame(20, 15, true);
			Frame(200, 15, true);
			Frame(200, 15, false);
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void DropButtonShowsTargetBelowAndHidesOnClickElsewhere()
		{
			var drop = Root(new DropButton(dis, DS()) { TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible }, 10, 10, 60, 20);
			var target = new Box(dis, BoxS()) { Size = new Size(100, 50) };
			master.AddDropTarget(target);
			drop.Target = target;
			Click(20, 15);
			Assert.True(target.Visible);
			// The target sits at the button's left edge, x 10, and its bottom edge, 10+20 = 30.
			Assert.Equal(new IntRect(10, 30, 100, 50), target.Position);
			Frame(500, 500, false);
			// A press outside both the button and the target hides the target.
			Frame(500, 500, true);
			Assert.False(target.Visible);
		}

		[Fact]
		public void CheckButtonToggles()
		{
			var check = Root(new CheckButton(dis, new CheckButton.CheckButtonSettings { ButtonSettings = BS() }), 10, 10, 100, 20);
			Click(20, 15);
			Assert.True(check.Selected);
			Click(20, 15);
			Assert.False(check.Selected);
		}

		[Fact]
		public void InputButtonTakesFilteredTypedChars()
		{
			var input = Root(new InputButton(dis, new InputButton.InputButtonSettings { ButtonSettings = BS(), CaretBlinkInterval = 500 })
				{ AutoFocus = false, Focused = true, CharFilter = CharFilters.Identifier }, 10, 10, 100, 20);
			// The Identifier filter drops '-', and the backspace removes 'b', which leaves "ac_".
			foreach (char c in "ab-\bc_")
				kb.Typed.Enqueue(c);
			Frame(0, 0, false);
			Assert.Equal("ac_", input.Text);
		}

		[Fact]
		public void ScrollbarValueFollowsPaddle()
		{
			// Buttons take 20 at each end; the paddle's centre runs over 30..190 for values 0..10.
			var bar = Root(new HorizontalScrollbar(dis, SS()) { MinValue = 0, MaxValue = 10 }, 0, 0, 220, 20);
			// A frame with the button up first, so the next frame counts as a press.
			Frame(110, 10, false);
			Frame(110, 10, true);
			// (110-30)/160*10 = 5.
			Assert.Equal(5, bar.Value);
			// The button is still held, so dragging continues off the bar; x 300 is past the end
			// and the value clamps to 10.
			Frame(300, 50, true);
			Assert.Equal(10, bar.Value);
			Frame(0, 50, true);
			Assert.Equal(0, bar.Value);
		}

		[Fact]
		public void ListDropperSelectsClickedItemAndCloses()
		{
			var dropper = Root(new ListDropper(dis, DS()), 10, 10, 100, 20);
			var list = new ListBox(dis, BoxS()) { Size = new Size(100, 40) };
			master.AddDropTarget(list);
			dropper.Target = list;
			ListButton a, b;
			list.Add(a = new ListButton(dis, BS()) { Size = new Size(0, 20), Text = "A" });
			list.Add(b = new ListButton(dis, BS()) { Size = new Size(0, 20), Text = "B" });
			Click(20, 15);
			Assert.True(list.Visible);
			// The list opens below the dropper from y 30, so y 55 falls in the second 20-high
			// item.
			Click(20, 55);
			Assert.Equal(new SelectableButton[] { b }, list.SelectedChildren);
			Assert.Equal("B", dropper.Text);
			Assert.False(list.Visible);
			list.MinSelected = 0;
			list.SetSelected(list.SelectedChildren, false);
			Assert.Empty(list.SelectedChildren);
		}
	}
}
