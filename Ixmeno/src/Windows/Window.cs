using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Windows
{
	/// <summary>Base class for windows objects.</summary>
	/// <remarks>A Window class provides access to a window on the PC's desktop.
	/// Derived classes will provide the underlying implementation of the
	/// windows system. Events from a window are not processed
	/// automatically, and must be handled out in the game. If this is
	/// undesirable then a call to StartAsyncEventHandling will start a new
	/// thread that will do all event handling.  This is disabled by
	/// default, because Windows is very bad at handling threads. Expect
	/// lockups and a system that's generally very unstable if this is
	/// enabled.</remarks>
	public abstract class Window : IDisposable
	{
		/// <summary>The amount of time in milliseconds between polls for events.</summary>
		private const int handleInterval = 100;
		/// <summary>The event for the window being resized.</summary>
		public event EventHandler<EventArgs> Resized;
		/// <summary>The event for the window being minimized.</summary>
		public event EventHandler<EventArgs> Minimized;
		/// <summary>The event for the window being restored from being minimized.</summary>
		public event EventHandler<EventArgs> Restored;
		/// <summary>The event for the window being closed.</summary>
		public event CancelEventHandler Closing;
		/// <summary>The event for the window being closed after all closing event handlers finish.</summary>
		public event EventHandler<EventArgs> Closed;
		/// <summary>The event for the window gaining focus.</summary>
		public event EventHandler<EventArgs> Activated;
		/// <summary>The event for the window losing focus.</summary>
		public event EventHandler<EventArgs> Deactivated;
		/// <summary>The event for the window moving.</summary>
		public event EventHandler<EventArgs> Sizing;
		/// <summary>The event for the window being damaged/obscured, and must be repainted.</summary>
		public event EventHandler<DirtyRegionEventArgs> Painting;
		/// <summary>A threat to run the handleEvents method, if asynchronus event handling is enabled.</summary>
		private Thread handlerThread;
		/// <summary>Processes all window events that are waiting.</summary>
		public abstract void HandleEvents();
		/// <summary>Closes and deconstructs the window.</summary>
		public abstract void Close();
		/// <summary>Gets or sets the size of the window.</summary>
		public abstract Size Size { get; set; }
		/// <summary>Gets or sets the screen position of the upper left corner of the window.</summary>
		public abstract Point Location { get; set; }
		/// <summary>Gets or sets the window's caption.</summary>
		public abstract string Caption { get; set; }
		/// <summary>Gets or sets whether the window is maximized.</summary>
		public abstract bool Maximized { get; set; }
		/// <summary>Returns debugging information about the window.</summary>
		public abstract string GetDebugText();
		/// <summary>Invokes the resized event handler.</summary>
		protected void invokeResized()
		{
			// Raising an event with no subscribers is skipped, so a window with no handlers never
			// throws from here.
			if (Resized != null)
				Resized(this, EventArgs.Empty);
		}

		/// <summary>Invokes the minimized event handler.</summary>
		protected void invokeMinimized()
		{
			if (Minimized != null)
				Minimized(this, EventArgs.Empty);
		}

		/// <summary>Invokes the restored event handler.</summary>
		protected void invokeRestored()
		{
			if (Restored != null)
				Restored(this, EventArgs.Empty);
		}

		/// <summary>Invokes the closing event handler.</summary>
		/// <returns>Whether or not the closing should be cancelled.</returns>
		protected bool invokeClosing()
		{
			// With no subscriber the close is never cancelled, so false is returned and closing
			// goes ahead.
			if (Closing != null)
			{
				// One args object is shared by every subscriber, so any handler that sets Cancel
				// cancels the close, and a later handler can clear it again.
				CancelEventArgs args = new CancelEventArgs();
				Closing(this, args);
				return args.Cancel;
			}
			return false;
		}

		/// <summary>Invokes the closed event handler.</summary>
		protected void invokeClosed()
		{
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}
		
		/// <summary>Invokes the activated event handler.</summary>
		protected void invokeActivated()
		{
			if (Activated != null)
				Activated(this, EventArgs.Empty);
		}

		/// <summary>Invokes the deactivated event handler.</summary>
		protected void invokeDeactivated()
		{
			if (Deactivated != null)
				Deactivated(this, EventArgs.Empty);
		}
		
		/// <summary>Invokes the sizing event handler.</summary>
		protected void invokeSizing()
		{
			if (Sizing != null)
				Sizing(this, EventArgs.Empty);
		}

		/// <summary>Invokes the painting event handler.</summary>
		/// <param name="r">The region that is dirty.</param>
		protected void invokePainting(IntRect r)
		{
			// The dirty region travels in the event args, so handlers can repaint only that area
			// instead of the whole window.
			if (Painting != null)
				Painting(this, new DirtyRegionEventArgs(r));
		}
		
		/// <summary>Closes the window.</summary>
		void IDisposable.Dispose()
		{
			// Disposing stops any asynchronous handler thread and then closes the window.
			if (handlerThread != null)
				StopAsyncEventHandler();
			Close();
		}

		/// <summary>Tells the windows to start handling events by iteself.</summary>
		/// <remarks>By default all event handling is done in the main game
		/// loop, which is the way stuff like this should be done. But
		/// handling messages windows somtimes leads to a better user
		/// experience.</remarks>
		/// <exception cref="InvalidOperationException">If this has been called before without being undone.</exception>
		public void StartAsyncEventHandling()
		{
			// Only one handler thread per window is allowed, so a second start throws instead of
			// running two polling loops.
			if (handlerThread != null)
				throw new InvalidOperationException("Asynchronus window event handling already started.");
			handlerThread = new Thread(new ThreadStart(handler));
			handlerThread.Start();
		}
		/// <summary>Stops a thread from processing window events.</summary>
		/// <exception cref="InvalidOperationException">If this function is called either before there is an asynchronus event handler running or if it has already been stopped.</exception>
		public void StopAsyncEventHandler()
		{
			if (handlerThread == null)
				throw new InvalidOperationException("Asynchronus window event handling either not started or already stopped.");
			// The thread is aborted from outside, so it can stop partway through a HandleEvents
			// call.
			handlerThread.Abort();
			// Clearing the field lets StartAsyncEventHandling be called again afterwards.
			handlerThread = null;
		}

		/// <summary>Tells whether window events are being handled by another thread.</summary>
		public bool HandlingEventsAsync
		{
			get { return handlerThread != null; }
		}

		/// <summary>Calls HandleEvents every so often.</summary>
		private void handler()
		{
			// The loop never ends by itself and is only ended when StopAsyncEventHandler aborts
			// the thread.
			while (true)
			{
				HandleEvents();
				// At most one poll per 100 ms, so events can wait up to that long before being
				// handled.
				Thread.Sleep(handleInterval);
			}
		}
	}
}
