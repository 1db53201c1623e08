using System;
using Microsoft.DirectX.DirectSound;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using QuartzTypeLib;

namespace Ixmeno.Audio
{
	#region Win32Sound
	/// <summary>
	/// Win32Sound and Win32SoundInstance are handled slightly different from most of the framework
	/// classes because sounds (both .WAV and .MP3) need to be loaded into each sound object. As a
	/// result, a Win32Sound object cannot point to a Win32SoundInstance object (the way normal sound
	/// instances must point back to their sound so things can handle it). Instead, the Win32Squawker
	/// object keeps a collection of SoundInstances so appropriate events can be
	/// handled by each. This should work just fine because when sounds are deleted & finalized,
	/// we will have all resources directly associated with them removed.
	/// </summary>
	public abstract class Win32Sound : Sound
	{
		#region Constructors
		/// <summary>
		/// Create an instance of Win32Sound, the Win32 (DirectSound) implementation of Sound,
		/// based off the specified path name to the file.
		/// </summary>
		internal Win32Sound (AbsolutePath filepath)
			: base(filepath)
		{
		}
		#endregion
		#region Methods (implementing Win32 specific methods)
		internal abstract Win32SoundInstance play (double volume, double speed, bool loop);
		internal abstract void removeInstance (Win32SoundInstance instance);
		#endregion
	}
	#endregion
	#region Win32SoundInstance
	/// <summary>
	/// Win32SoundInstance is the base class for concrete classes that handle a single instance
	/// of a playing sound in Win32 (DirectSound). Win32Squawker maintains a collection of
	/// Win32SoundInstance objects, so it can check when they finish and raise their Finished events.
	/// </summary>
	public abstract class Win32SoundInstance : SoundInstance
	{
		#region Methods (implementing Win32 specific methods)
		internal abstract bool checkStopped ();
		internal void invokeFinished ()
		{
			base.invokeFinished();
		}
		internal virtual void onWindowLostFocus ()
		{
		}
		internal virtual void onWindowGainedFocus ()
		{
		}
		#endregion
	}
	#endregion

	#region Win32QuartzSound
	/// <summary>
	/// An instance of Win32QuartzSoundInstance, which is instantiated when one calls
	/// Win32QuartzSound.play.
	/// </summary>
	public class Win32QuartzSoundInstance : Win32SoundInstance
	{
		#region Members
		/// <summary>
		/// Plays one file through a DirectShow filter graph. A null fgm means the instance has
		/// stopped, and every use of the graph checks that under syncRoot.
		/// </summary>
		Win32QuartzSound sound;
		FilgraphManagerClass fgm;
		bool loop;
		double volume;
		double speed;
		bool paused;
		bool windowHasFocus;

		object syncRoot = new object();
		#endregion
		#region Constructors
		/// <summary>
		/// Create an instance of Win32QuartzSoundInstance, the Win32 (DirectSound & Quartz) implementation of SoundInstance,
		/// based off the Win32 implementation of Sound that we're derived from.
		/// </summary>
		internal Win32QuartzSoundInstance (Win32QuartzSound sound, double volume, double speed, bool loop)
		{
			this.sound = sound;
			this.loop = loop;

			fgm = new FilgraphManagerClass();
			fgm.RenderFile((string)sound.FilePath);

			// Starts muted until the squawker reports focus. It must run before Volume is set,
			// since the Volume setter reads windowHasFocus.
			onWindowLostFocus();
			// the property sets handle validating to volume
			Volume = volume;
			// the property sets handle validating to speed
			Speed = speed;

			fgm.Run();
		}
		#endregion
		#region Properties (implementing SoundInstance)
		/// <summary>
		/// Gets this instance's parent Sound.
		/// </summary>
		public override Sound Sound
		{
			get { return sound; }
		}
		/// <summary>
		/// Immediately stops the sound. Attempting to interact with a sound instance after it is
		/// stopped is unreliable.
		/// </summary>
		public override void Stop ()
		{
			lock (syncRoot) {
				if (IsStopped) {
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be stopped again.");
				}

				fgm.Stop();
				// The COM graph is released right away. Afterwards only the null check on fgm
				// stays valid.
				if (Marshal.IsComObject(fgm)) Marshal.ReleaseComObject(fgm);
				fgm = null;
			}
		}
		/// <summary>
		/// Returns whether the instance has stopped playing.
		/// </summary>
		public override bool IsStopped
		{
			get { return fgm == null; }
		}
		/// <summary>
		/// Pauses the instance of the sound. Not ever instance of a sound supports this,
		/// see instance-specific documentation for details.
		/// </summary>
		public override void Pause ()
		{
			lock (syncRoot) {
				if (IsStopped) {
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
				}
				if (paused) {
					throw new InvalidOperationException("This sound instance has already been paused.");
				}
				fgm.Pause();
				paused = true;
			}
		}
		/// <summary>
		/// Resumes the instance of the sound. Not ever instance of a sound supports
		/// this, see instance-specific documentation for details.
		/// </summary>
		public override void Resume ()
		{
			lock (syncRoot) {
				if (IsStopped) {
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
				}
				if (!paused) {
					throw new InvalidOperationException("This sound instance has not been paused.");
				}
				fgm.Run();
				paused = false;
			}
		}
		/// <summary>
		/// Returns whether the instance has been paused.
		/// </summary>
		public override bool IsPaused
		{
			get { return paused; }
			set
			{
				lock (syncRoot) {
					// Pause and Resume take syncRoot again here; Monitor locks are reentrant, so
					// this does not deadlock.
					if (IsPaused && !value) {
						Resume();
					} else if (!IsPaused && value) {
						Pause();
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the sound will automatically restart once it's reached the end.
		/// </summary>
		public override bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}
		/// <summary>
		/// Volume adjustment for this instance of the sound.
		/// </summary>
		public override double Volume
		{
			get { return volume; }
			set
			{
				// Setting the same value does nothing. Because volume starts at 0, an initial
				// volume of 0 never writes fgm.Volume and stays at the -10000 from
				// onWindowLostFocus.
				if (volume != value) {	// only do real work if the value is different
					volume = value;

					lock (syncRoot) {
						if (!IsStopped) {
							// window focus adjustments
							if (windowHasFocus) {
								// Linear gain is turned into hundredths of a decibel, floored at
								// 0.0001, which gives -8000. For example, 1.0 gives 0 and 0.5
								// gives -602.
								fgm.Volume = Math.Min(0, (int)(2000.0*Math.Log10(Math.Max(volume, 0.0001))));
							} else {
								// -10000 is the quietest setting the graph accepts, used as mute
								// while the window is unfocused.
								fgm.Volume = -10000;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Speed adjustment for this instance of the sound.
		/// </summary>
		public override double Speed
		{
			get { return speed; }
			set
			{
				if (speed != value) {	// only do real work if the value is different
					speed = value;

					lock (syncRoot) {
						if (!IsStopped) {
							fgm.Rate = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the position of the sound in milliseconds. Not every instance of a sound
		/// will support this, see instance-specific documentation for details.
		/// </summary>
		public override int Position
		{
			get
			{
				lock (syncRoot) {
					if (IsStopped) {
						throw new InvalidOperationException("Unable to retrieve positions for stopped sounds.");
					}
					// The graph works in seconds while this property uses milliseconds. For
					// example, 1.5 s is returned as 1500.
					return (int)(fgm.CurrentPosition*1000.0);
				}
			}
			set
			{
				lock (syncRoot) {
					if (IsStopped) {
						throw new InvalidOperationException("Unable to set positions for stopped sounds.");
					}
					fgm.CurrentPosition = value / 1000.0f;
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Check whether the sound has finished, and if so, either restart it (when looping) or
		/// stop it and indicate that it has done so.
		/// </summary>
		internal override bool checkStopped ()
		{
			lock (syncRoot) {
				// A paused instance is never reported as finished, even at its end.
				if (!paused && (fgm == null || fgm.CurrentPosition >= fgm.Duration)) {
					if (loop && fgm != null) {
						// Looping rewinds and keeps playing, so a looping sound never raises
						// Finished unless it is stopped.
						fgm.CurrentPosition = 0;
						fgm.Run();
						return false;
					} else {
						// A sound already stopped by the caller still reports true, so the
						// squawker retires it.
						if (!IsStopped) {
							Stop();
						}
						return true;
					}
				}
				return false;
			}
		}
		#endregion

		internal override void onWindowLostFocus ()
		{
			windowHasFocus = false;
			if (fgm != null) {
				fgm.Volume = -10000;
			}
		}
		internal override void onWindowGainedFocus ()
		{
			windowHasFocus = true;
			if (fgm != null) {
				fgm.Volume = Math.Min(0, (int)(2000.0*Math.Log10(Math.Max(volume, 0.0001))));
			}
		}
	}
	#endregion
}
