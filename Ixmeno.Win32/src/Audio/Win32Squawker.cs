using System;
using System.Collections.Generic;
using System.Text;
using Ixmeno.Windows;
using System.Diagnostics.CodeAnalysis;
using Microsoft.DirectX.DirectSound;
using System.Threading;

namespace Ixmeno.Audio
{
	/// <summary>
	/// Win32Squawker is the Win32 (DirectSound) implementation of the Squawker interface.
	/// </summary>
	public class Win32Squawker : Squawker
	{
		// MAGIC NUMBER: polling interval for the worker thread, measured in milliseconds.
		const int checkInterval = 25;

		/// <summary>
		/// Plays sounds and, on a background thread, notices when they end. Finished events are
		/// raised only from HandleEvents, on the caller's thread.
		/// </summary>
		Win32BaseWindow win;
		Device dev;
		List<Win32SoundInstance> instances = new List<Win32SoundInstance>();
		// instances that have been determined to have finished
		// these instances are kept seperate so they don't mess with the
		// possibility of scrogging the event firing if we were to, as
		// instances end, remove them from the list of instances currently
		// being processed, and so we don't have a conflict where one thread
		// is accessing the list while another is deleteing from it
		List<Win32SoundInstance> finishedInstances = new List<Win32SoundInstance>();
		/// <summary>
		/// Lock order is instances first, then finishedInstances, both here and in checker.
		/// Reversing that order in either place can deadlock.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "See comment on Dispose for explanation")]
		Thread checkerThread;
		bool windowHasFocus = true;

		#region Constructors
		/// <summary>
		/// Create an instance of Win32Squawker, the DirectSound implementation of the Squawker interface.
		/// </summary>
		/// <param name="win">The window to be a part of.</param>
		public Win32Squawker (Win32BaseWindow win)
		{
			this.win = win;
			// Restored and Minimized also count as focus changes, so a minimized window mutes its
			// sounds.
			win.Activated += onWindowGainedFocus;
			win.Restored += onWindowGainedFocus;
			win.Deactivated += onWindowLostFocus;
			win.Minimized += onWindowLostFocus;

			dev = new Device();
			dev.SetCooperativeLevel(win.Control, CooperativeLevel.Priority);

			checkerThread = new Thread(checker);
			checkerThread.IsBackground = true;
			checkerThread.Start();
		}
		~Win32Squawker ()
		{
			Dispose();
		}
		#endregion
		#region Methods (implementing Squawker)
		/// <summary>
		/// Dispose and free this squawker.
		/// </summary>
		public override void Dispose ()
		{
			// The checker loops forever and is stopped only by Abort. Join then waits until it has
			// really left the loop before the device is disposed.
			checkerThread.Abort();
			checkerThread.Join();
			checkerThread = null;

			dev.Dispose();
			base.Dispose();

			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Handle events that are customary for the squawker. This will raise the Finished event on currently playing
		/// sounds that have completed.
		/// </summary>
		public override void HandleEvents ()
		{
			// tell instances in our await list that they've finished
			lock (instances) {
				lock (finishedInstances) {
					List<Win32SoundInstance> newFinished = new List<Win32SoundInstance>();
					foreach (Win32SoundInstance wsi in finishedInstances) {
						newFinished.Add(wsi);
						((Win32Sound)wsi.Sound).removeInstance(wsi);
						wsi.invokeFinished();
					}
					// cut this after the iteration, rather than during, to avoid the messiness associated with
					// modifying a list that we're iterating through
					foreach (Win32SoundInstance wsi in newFinished) {
						instances.Remove(wsi);
					}
					finishedInstances.Clear();
				}
			}
		}

		/// <summary>
		/// Create a Win32 (DirectSound) sound object. This will either be an instance of Win32QuartzSound, or Win32WavSound.
		/// </summary>
		public override Sound CreateSound(string filename)
		{
			// Only a .wav extension, in any case, uses the wav path. Every other extension is
			// handed to Quartz.
			if (filename.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase)) {
				return new Win32WavSound(this, new AbsolutePath(filename));
			} else {
				return new Win32QuartzSound(this, new AbsolutePath(filename));
			}
		}
		/// <summary>
		/// Play a Win32 (DirectSound) sound.
		/// </summary>
		public override SoundInstance Play(Sound sound, double volume, double speed, bool loop)
		{
			if (sound == null) {	// silently don't bother playing the sound
				return null;
			}

			Win32Sound wsound = (Win32Sound)sound;
			Win32SoundInstance si = wsound.play(volume, speed, loop);
			// Instances start muted. They are unmuted here only if the window currently has focus.
			if (windowHasFocus) {
				si.onWindowGainedFocus();
			}
			lock (instances) {
				instances.Add(si);
			}
			return si;
		}

		/// <summary>
		/// Returns currently playing sound instances as known to our array.
		/// </summary>
		public override SoundInstance[] GetInstances()
		{
			// Reads the list without taking the instances lock, unlike the other users of the
			// list.
			return instances.ToArray();
		}
		/// <summary>
		/// Returns debugging information about this object.
		/// </summary>
		public override string GetDebugText ()
		{
			StringBuilder str = new StringBuilder("");

			str.Append(GetType().Name + "\n");
			str.Append("  Sound Instances: " + instances.Count + "\n");

			return str.ToString();
		}
		#endregion
		#region Properties
		/// <summary>
		/// Get the Win32 DirectSound device.
		/// </summary>
		public Device Device
		{
			get { return dev; }
		}
		/// <summary>
		/// Get the window object this belongs to.
		/// </summary>
		public Win32BaseWindow Window
		{
			get { return win; }
		}
		#endregion
		void onWindowGainedFocus (object sender, EventArgs e)
		{
			windowHasFocus = true;
			lock (instances) {
				foreach (Win32SoundInstance wsi in instances) {
					wsi.onWindowGainedFocus();
				}
			}
		}
		void onWindowLostFocus (object sender, EventArgs e)
		{
			windowHasFocus = false;
			lock (instances) {
				foreach (Win32SoundInstance wsi in instances) {
					wsi.onWindowLostFocus();
				}
			}
		}

		void checker ()
		{
			while (true) {
				lock (instances) {
					lock (finishedInstances) {
						foreach (Win32SoundInstance wsi in instances) {
							// The Contains check keeps an instance from being queued twice while
							// it waits for HandleEvents to take it off the list.
							if (!finishedInstances.Contains(wsi) && wsi.checkStopped()) {
								finishedInstances.Add(wsi);
							}
						}
					}
				}

				// 25 ms between checks, so a sound can be reported finished up to about 25 ms
				// late, plus the delay until the next HandleEvents.
				Thread.Sleep(checkInterval);
			}
		}
	}
}
