/*
 * Tests the Controller's state stack and main loop, using hand-written doubles for the clock,
 * window, keyboard, mouse and sound. Each Rec state logs its lifecycle calls into one shared list,
 * so the tests can compare the exact order of init, input, update, draw and uninit across pushed
 * states. Scripted clock times let the tests count fixed-step updates and see the schedule restart
 * past the threshold. Window closing is routed through the states' exit requests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Ixmeno.Application;
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Input;
using Ixmeno.Time;
using Ixmeno.Windows;
using Xunit;

namespace Ixmeno.Tests.AppTests
{
	/// <summary>Clock double: each Poll reads the next of Times (the last one repeats).</summary>
	class TestClock : Clock
	{
		/// <summary>
		/// The default single 0 gives a clock that never advances.
		/// </summary>
		public int[] Times = { 0 };
		int i;
		/// <summary>
		/// i keeps growing past the end and Math.Min clamps it. With Times = {0, 35}, polls give 0,
		/// 35, 35 and so on.
		/// </summary>
		public override void Poll() { Time = Times[Math.Min(i++, Times.Length - 1)]; }
		public override int Time { get; set; }
		public override int StartTime { get; set; }
		public override string GetDebugText() { return ""; }
	}

	class TestWindow : Window
	{
		/// <summary>
		/// Exposes the protected closing call so a test can simulate the close button. Its result
		/// is true when a state cancelled the close.
		/// </summary>
		public bool RaiseClosing() { return invokeClosing(); }
		public override void HandleEvents() { }
		public override void Close() { }
		public override Size Size { get; set; }
		public override Point Location { get; set; }
		public override string Caption { get; set; }
		public override bool Maximized { get; set; }
		public override string GetDebugText() { return ""; }
	}

	/// <summary>Keyboard double: Poll moves Down to Was and the next of Script to Down.</summary>
	class TestKeyboard : Keyboard
	{
		public Queue<Key[]> Script = new Queue<Key[]>();
		public Key[] Down = new Key[0], Was = new Key[0];
		/// <summary>
		/// An empty script gives no keys down, so each queued entry covers exactly one poll.
		/// </summary>
		public override void Poll() { Was = Down; Down = Script.Count > 0 ? Script.Dequeue() : new Key[0]; }
		public override bool KeysAreDown(params Key[] k) { return k.All(Down.Contains); }
		public override bool KeysWereDown(params Key[] k) { return k.All(Was.Contains); }
		/// <summary>
		/// Pressed means every key is down now and not every one was down at the previous poll.
		/// </summary>
		public override bool KeysWerePressed(params Key[] k) { return KeysAreDown(k) && !KeysWereDown(k); }
		public override bool KeysWereReleased(params Key[] k) { return !KeysAreDown(k) && KeysWereDown(k); }
		public override char DequeueTypedChar() { return '\0'; }
		public override char PeekTypedChar() { return '\0'; }
		public override int TypedCharacterCount { get { return 0; } }
		public override Key[] GetKeyDownSet() { return Down; }
		public override Key[] GetKeyWasDownSet() { return Was; }
		public override string GetDebugText() { return ""; }
	}

	class TestMouse : Mouse
	{
		public override void Poll() { }
		public override bool ButtonIsDown(MouseButton b) { return false; }
		public override bool ButtonWasDown(MouseButton b) { return false; }
		public override bool ButtonWasPressed(MouseButton b) { return false; }
		public override bool ButtonWasReleased(MouseButton b) { return false; }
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

	class TestSquawker : Squawker
	{
		public override void HandleEvents() { }
		public override Sound CreateSound(string f) { return null; }
		public override SoundInstance Play(Sound s, double v, double sp, bool l) { return null; }
		public override SoundInstance[] GetInstances() { return new SoundInstance[0]; }
		public override string GetDebugText() { return ""; }
	}

	/// <summary>Logs its calls; Forward passes each chained call to the state below.</summary>
	class Rec : State
	{
		public string Name;
		public bool Forward, Cancel;
		public List<string> Log;
		/// <summary>
		/// No-op defaults, so a test sets only the hooks it needs.
		/// </summary>
		public Action<Controller> OnInput = c => { }, OnUpdate = c => { };
		protected override void initialize(Controller con) { Log.Add(Name + ".init"); }
		protected override void uninitialize(Controller con) { Log.Add(Name + ".uninit"); }
		/// <summary>
		/// The log entry is written before forwarding, so a forwarding top state logs ahead of the
		/// state below it. OnInput runs after the forwarded call.
		/// </summary>
		protected override void input(Controller con, StateMethodInvoker p) { Log.Add(Name + ".input"); if (Forward) p(); OnInput(con); }
		protected override void update(Controller con, StateMethodInvoker p) { Log.Add(Name + ".update"); if (Forward) p(); OnUpdate(con); }
		protected override void draw(Controller con, StateMethodInvoker p) { Log.Add(Name + ".draw"); if (Forward) p(); }
		/// <summary>
		/// A cancelling state sets cancel and does not pass the request down; otherwise the state
		/// below decides.
		/// </summary>
		protected override void requestExit(Controller con, ref bool cancel, RequestExitInvoker p) { if (Cancel) cancel = true; else p(ref cancel); }
	}

	public class ApplicationTests
	{
		List<string> log = new List<string>();
		TestClock clock = new TestClock();
		TestWindow window = new TestWindow();
		TestKeyboard kb = new TestKeyboard();
		TestMouse mouse = new TestMouse { Location = new Point(5, 6) };

		Controller make(int interval = 10, int threshold = 1000)
		{
			// interval is the update step and threshold the lag past which the step schedule
			// restarts, as the fixed-step test traces.
			return new Controller(window, new TestDisplay(), new TestSquawker(), mouse, kb, clock, null,
				new CursorManager(), null, null, DebugMode.None, interval, threshold, true);
		}

		Rec rec(string name, bool forward = false)
		{
			return new Rec { Name = name, Forward = forward, Log = log };
		}

		[Fact]
		public void RunChainsInputUpdateAndDrawDownTheStack()
		{
			Controller con = make();
			Rec bottom = rec("B"), top = rec("T", true);
			// The first poll has no keys and the second has Escape, so Escape reads as pressed in
			// the second frame.
			kb.Script.Enqueue(new Key[0]);
			kb.Script.Enqueue(new[] { Key.Escape });
			bottom.OnInput = c =>
			{
				if (!c.ContainsState(top))
					c.PushState(top);
				else if (c.Keyboard.KeyWasPressed(Key.Escape) && c.PeekState() == top)
					c.Exit();
			};
			// Frame 1: B alone takes input and pushes T. T then forwards update and draw to B.
			// Frame 2: T forwards input to B, which sees Escape pressed with T on top and exits.
			// Draw still runs, then states uninitialize top first.
			con.Run(bottom);
			Assert.Equal(new[] { "B.init", "B.input", "T.init", "T.update", "B.update", "T.draw", "B.draw",
				"T.input", "B.input", "T.draw", "B.draw", "T.uninit", "B.uninit" }, log);
			// The run copies the mouse location into the cursor manager.
			Assert.Equal(mouse.Location, con.CursorManager.Location);
		}

		[Fact]
		public void PopAndSetReplaceStates()
		{
			Controller con = make();
			Rec a = rec("A"), b = rec("B"), c = rec("C");
			con.PushState(a);
			con.PushState(b);
			Assert.Same(b, con.PopState());
			con.SetState(c);
			// Popping B uninitializes it. SetState uninitializes the remaining A before
			// initializing C.
			Assert.Equal(new[] { "A.init", "B.init", "B.uninit", "A.uninit", "C.init" }, log);
			Assert.Same(c, con.PeekState());
			Assert.False(con.ContainsState(a));
		}

		[Fact]
		public void UpdatesRunAtFixedStepsAndRestartPastTheThreshold()
		{
			Controller con = make(10, 100);
			// Frame 1 at 0: one update, next step 10. At 35 the lag covers steps 10, 20 and 30, so
			// three updates run and DeltaTime reads 3.5 intervals. At 2000 the lag passes the
			// threshold of 100, so one update runs and the schedule restarts at 2010. At 2005
			// nothing is due.
			clock.Times = new[] { 0, 0, 35, 2000, 2005, 2005 };
			var counts = new List<int>();
			var next = new List<int>();
			var delta = new List<double>();
			Rec s = rec("S");
			s.OnInput = c => { counts.Add(0); delta.Add(c.DeltaTime); if (counts.Count == 5) c.Exit(); };
			s.OnUpdate = c => { counts[counts.Count - 1]++; next.Add(c.NextUpdateTime); };
			con.Run(s);
			Assert.Equal(new[] { 1, 3, 1, 0, 0 }, counts);
			Assert.Equal(new[] { 10, 20, 30, 40, 2010 }, next);
			Assert.Equal(3.5, delta[1]);
		}

		[Fact]
		public void WindowCloseAsksTheStatesAndExitWorksFromAnyThread()
		{
			Controller con = make();
			Rec bottom = rec("B"), top = rec("T");
			// T does not set Cancel, so its exit requests pass down to B, which cancels the first
			// close.
			bottom.Cancel = true;
			int frames = 0;
			bool[] cancelled = new bool[2];
			top.OnInput = c =>
			{
				frames++;
				if (frames == 1)
				{
					// B cancels this close. Clearing B.Cancel lets the second close through, which
					// ends the loop, so the Exit branch is never reached and frames stays 2.
					cancelled[0] = window.RaiseClosing();
					bottom.Cancel = false;
				}
				else if (frames == 2)
					cancelled[1] = window.RaiseClosing();
				else
					c.Exit();
			};
			// The hook replaces itself, so T is pushed only once.
			bottom.OnInput = c => { c.PushState(top); bottom.OnInput = x => { }; };
			con.Run(bottom);
			Assert.Equal(new[] { true, false }, cancelled);
			Assert.Equal(2, frames);

			// Exit from another thread ends a running loop.
			Rec s = rec("S");
			// Exit runs on a new thread that is joined before the frame goes on; the loop still
			// ends after this frame, so S.input is logged once.
			s.OnInput = c => { var t = new Thread(c.Exit); t.Start(); t.Join(); };
			make().Run(s);
			Assert.Equal(1, log.Count(e => e == "S.input"));
		}
	}
}
