/*
 * Controls one playing instance of a WAV sound through a DirectSound secondary buffer. All buffer
 * access happens under syncRoot. A null buffer means the instance is finished for good, while the
 * paused flag keeps a halted buffer counted as alive. Stop and checkStopped both dispose the
 * buffer and set it to null.
 */
using System;

using Microsoft.DirectX.DirectSound;

using Ixmeno.Weak;

namespace Ixmeno.Audio
{
	public class Win32WavSoundInstance : Win32SoundInstance
	{
		private Win32WavSound sound;
		private SecondaryBuffer buf;
		private bool loop;
		private bool paused = false;
		private double volume;
		private double speed;

		/// <summary>
		/// Guards buf and paused. C# locks are reentrant on one thread, so members that already
		/// hold it can still read IsStopped or call Pause and Resume.
		/// </summary>
		private object syncRoot = new object();

		internal Win32WavSoundInstance(Win32WavSound sound, SecondaryBuffer buf, double volume, double speed, bool loop)
		{
			this.sound = sound;
			this.buf = buf;
			this.volume = volume;
			this.speed = speed;
			this.loop = loop;
		}

		public override Sound Sound { get { return sound; } }

		public override void Stop()
		{
			lock(syncRoot)
			{
				if(IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has been stopped and thus may not be stopped again.");
				}

				//stop playback
				buf.Stop();

				//release buffer
				buf.Dispose();
				buf = null;

				//set unpaused
				paused = false;
			}
		}

		public override bool IsStopped
		{
			get
			{
				//if the buffer was disposed, it is stopped,
				//otherwise, if it is playing, it is not stopped, and if it is paused, it is not stopped
				//in all other cases it is stopped

				lock(syncRoot)
				{
					// A paused buffer is halted but still counts as not stopped. A buffer that
					// reached its end without looping counts as stopped even though it has not
					// been disposed yet.
					return buf == null || (!paused && !buf.Status.Playing);
				}
			}
		}

		public override void Pause()
		{
			lock(syncRoot)
			{
				if(IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
				}

				if(paused)
				{
					throw new System.InvalidOperationException("This sound instance has already been paused.");
				}

				// DirectSound's Stop halts playback without resetting the play position, so Resume
				// continues from the same point.
				buf.Stop();
				paused = true;
			}
		}

		public override void Resume()
		{
			lock(syncRoot)
			{
				if(IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
				}

				if(!paused)
				{
					throw new System.InvalidOperationException("This sound instance has not been paused.");
				}

				buf.Play(0, loop ? BufferPlayFlags.Looping : BufferPlayFlags.Default);
				paused = false;
			}
		}

		public override bool IsPaused
		{
			get
			{
				return paused;
			}
			set
			{
				lock(syncRoot)
				{
					if(IsPaused && !value)
					{
						Resume();
					}
					else if(!IsPaused && value)
					{
						Pause();
					}
				}
			}
		}

		public override bool Loop
		{
			get
			{
				return loop;
			}
			set
			{
				lock(syncRoot)
				{
					loop = value;
					// Play flags are fixed when Play is called, so a sounding buffer is stopped
					// and played again to pick up the new looping flag.
					if(!IsStopped && !paused)
					{
						buf.Stop();
						buf.Play(0, loop ? BufferPlayFlags.Looping : BufferPlayFlags.Default);
					}
				}
			}
		}

		public override double Volume
		{
			get
			{
				return volume;
			}
			set
			{
				if(volume != value)
				{
					volume = value;

					lock(syncRoot)
					{
						if(!IsStopped)
						{
							// DirectSound volume is in hundredths of a decibel, at most 0. A value
							// of 0.5 gives 2000 × log10(0.5) ≈ -602. Values at or below 0.0001
							// give -8000, and values above 1 are capped at 0.
							buf.Volume = Math.Min(0, (int)(2000.0 * Math.Log10(Math.Max(value, 0.0001))));
						}
					}
				}
			}
		}

		public override double Speed
		{
			get
			{
				return speed;
			}
			set
			{
				if(speed != value)
				{
					speed = value;

					lock(syncRoot)
					{
						if(!IsStopped)
						{
							// Scales the sound's normal frequency; for example, 22050 Hz at speed
							// 2.0 becomes 44100 Hz.
							buf.Frequency = (int)(sound.getNormalFrequency() * value);
						}
					}
				}
			}
		}

		public override int Position
		{
			get
			{
				lock(syncRoot)
				{
					if(IsStopped)
					{
						throw new System.InvalidOperationException("Unable to retrieve positions for stopped sounds.");
					}

					// Converts the byte offset to milliseconds, widened to long so the
					// multiplication cannot overflow. For example, 88200 bytes at 176400 bytes per
					// second gives 500.
					return (int)((long)buf.PlayPosition * 1000 / buf.Format.AverageBytesPerSecond);
				}
			}
			set
			{
				lock(syncRoot)
				{
					if(IsStopped)
					{
						throw new System.InvalidOperationException("Unable to set positions for stopped sounds.");
					}

					buf.SetCurrentPosition((int)((long)value * buf.Format.AverageBytesPerSecond / 1000));
				}
			}
		}

		internal override bool checkStopped()
		{
			lock(syncRoot)
			{
				// A buffer that has ended on its own is disposed here, so later calls find buf
				// null and return true without disposing again.
				if(IsStopped)
				{
					if(buf != null)
					{
						buf.Dispose();
						buf = null;
					}

					return true;
				}

				return false;
			}
		}
	}
}
