using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Ixmeno.Network;
using Ixmeno.Time;
using Ixmeno.Windows;

namespace Ixmeno.Application
{
    /// <summary>
    /// The game loop: pumps the devices, runs a stack of states (input, fixed-step updates, draw)
    /// and stops on Exit or an uncancelled window close.
    /// </summary>
    public class Controller
    {
        /// <summary>Bottom state first; the last entry is the top.</summary>
        private readonly List<IState> states = new List<IState>();
        private volatile bool exiting;
        private bool paused;
        private int nextUpdateTime, lastFrameTime;
        private double deltaTime;

        public readonly Window Window;
        public readonly Display Display;
        public readonly Squawker Squawker;
        public readonly Mouse Mouse;
        public readonly Keyboard Keyboard;
        public readonly Clock Clock;
        public readonly Messenger Messenger;
        public readonly CursorManager CursorManager;
        public readonly FontRenderer DefaultFont;
        public readonly Ixmeno.Cursors.Cursor DefaultCursor;
        public readonly bool AutoPause;
        public DebugMode DebugMode;
        /// <summary>Milliseconds between updates.</summary>
        public int UpdateInterval;
        /// <summary>A backlog of updates longer than this many milliseconds is dropped.</summary>
        public int UpdateResetThreshold;
        /// <summary>Milliseconds to sleep after each frame; 0 for none.</summary>
        public int FrameSleep;

        public Controller(Window window, Display display, Squawker squawker, Mouse mouse, Keyboard keyboard, Clock clock,
            Messenger messenger, CursorManager cursorManager, FontRenderer defaultFont, Ixmeno.Cursors.Cursor defaultCursor,
            DebugMode debugMode, int updateInterval, int updateResetThreshold, bool autoPause)
        {
            Window = window;
            Display = display;
            Squawker = squawker;
            Mouse = mouse;
            Keyboard = keyboard;
            Clock = clock;
            Messenger = messenger;
            CursorManager = cursorManager;
            DefaultFont = defaultFont;
            DefaultCursor = defaultCursor;
            DebugMode = debugMode;
            UpdateInterval = updateInterval;
            UpdateResetThreshold = updateResetThreshold;
            AutoPause = autoPause;

            window.Closing += onClosing;
            window.Activated += onActivated;
            window.Restored += onActivated;
            window.Deactivated += onDeactivated;
            window.Minimized += onDeactivated;
            display.ModeChanged += onModeChanged;
        }

        /// <summary>Frame time in update intervals, set before each frame's input.</summary>
        public double DeltaTime
        {
            get { return deltaTime; }
        }

        /// <summary>Clock time of the next scheduled update; inside Update, the one after it.</summary>
        public int NextUpdateTime
        {
            get { return nextUpdateTime; }
        }

        /// <summary>Runs frames with initialState as the only state until Exit is called.</summary>
        public void Run(IState initialState)
        {
            SetState(initialState);
            ResetUpdateTiming();
            while (!exiting)
                frame();
            while (states.Count > 0)
                PopState();
        }

        /// <summary>Stops the loop after the current frame; may be called from any thread.</summary>
        public void Exit()
        {
            exiting = true;
        }

        /// <summary>Schedules the next update now, so a stall is not caught up with a burst.</summary>
        public void ResetUpdateTiming()
        {
            Clock.Poll();
            nextUpdateTime = lastFrameTime = Clock.Time;
        }

        /// <summary>Replaces the whole stack by state.</summary>
        public void SetState(IState state)
        {
            while (states.Count > 0)
                PopState();
            PushState(state);
        }

        public void PushState(IState state)
        {
            states.Add(state);
            state.Initialize(this);
        }

        public IState PopState()
        {
            IState top = states[states.Count-1];
            states.RemoveAt(states.Count-1);
            top.Uninitialize(this);
            return top;
        }

        /// <summary>The top state, or null when the stack is empty.</summary>
        public IState PeekState()
        {
            return states.Count > 0 ? states[states.Count-1] : null;
        }

        public bool ContainsState(IState state)
        {
            return states.Contains(state);
        }

        private void frame()
        {
            if (!Window.HandlingEventsAsync)
                Window.HandleEvents();
            Squawker.HandleEvents();
            if (Messenger != null && !Messenger.HandlingMessagesAsync)
                Messenger.SendReceiveMessages();
            if (exiting)
                return;
            if (paused)
            {
                Thread.Sleep(50);
                ResetUpdateTiming();
                return;
            }

            Clock.Poll();
            Keyboard.Poll();
            Mouse.Poll();
            int now = Clock.Time;
            deltaTime = (double)(now-lastFrameTime)/UpdateInterval;
            lastFrameTime = now;
            CursorManager.Cursor = DefaultCursor;
            CursorManager.Location = Mouse.Location;

            foreach (IState s in states.ToArray())
                s.BeginFrame(this);
            chain(states.ToArray(), states.Count-1, (s, parent) => s.Input(this, parent))();

            // Updates run at fixed steps; NextUpdateTime is advanced before each so that an update
            // sees the time of the next one.
            if (now-nextUpdateTime > UpdateResetThreshold)
                nextUpdateTime = now;
            while (now >= nextUpdateTime && !exiting)
            {
                nextUpdateTime += UpdateInterval;
                chain(states.ToArray(), states.Count-1, (s, parent) => s.Update(this, parent))();
            }

            Display.BeginFrame();
            chain(states.ToArray(), states.Count-1, (s, parent) => s.Draw(this, parent))();
            if (DebugMode != DebugMode.None && DefaultFont != null)
                drawDebugText();
            Display.Draw(CursorManager);
            Display.EndFrame();
            foreach (IState s in states.ToArray())
                s.EndFrame(this);

            if (FrameSleep > 0)
                Thread.Sleep(FrameSleep);
        }

        private void drawDebugText()
        {
            string text = Window.GetDebugText()+Display.GetDebugText()+Mouse.GetDebugText()+Keyboard.GetDebugText()
                +Clock.GetDebugText()+Squawker.GetDebugText()+(Messenger != null ? Messenger.GetDebugText() : "");
            DefaultFont.DrawString(Display, text, new Vector(0, 0), 1, 1, 0, Color.White, Color.FromArgb(160, 0, 0, 0),
                false, false, true);
        }

        /// <summary>
        /// Builds the invoker that runs method on s[i], handing it the invoker for s[i-1]; below the
        /// bottom state the invoker does nothing.
        /// </summary>
        private StateMethodInvoker chain(IState[] s, int i, Action<IState, StateMethodInvoker> method)
        {
            if (i < 0)
                return delegate { };
            return delegate { method(s[i], chain(s, i-1, method)); };
        }

        private RequestExitInvoker exitChain(IState[] s, int i)
        {
            if (i < 0)
                return delegate(ref bool cancel) { };
            return delegate(ref bool cancel) { s[i].RequestExit(this, ref cancel, exitChain(s, i-1)); };
        }

        /// <summary>The window's close asks the states; the loop stops unless one cancels.</summary>
        private void onClosing(object sender, CancelEventArgs e)
        {
            bool cancel = false;
            exitChain(states.ToArray(), states.Count-1)(ref cancel);
            e.Cancel = cancel;
            if (!cancel)
                Exit();
        }

        private void onActivated(object sender, EventArgs e)
        {
            chain(states.ToArray(), states.Count-1, (s, parent) => s.Activate(this, parent))();
            paused = false;
        }

        private void onDeactivated(object sender, EventArgs e)
        {
            chain(states.ToArray(), states.Count-1, (s, parent) => s.Deactivate(this, parent))();
            paused = AutoPause;
        }

        private void onModeChanged(object sender, EventArgs e)
        {
            foreach (IState s in states.ToArray())
                s.Recalc(this);
        }
    }
}
