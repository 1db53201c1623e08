/*
 * Defines the controls every playing sound exposes, with the playback state supplied by
 * subclasses; subclasses raise Finished through invokeFinished.
 */
using System;

namespace Ixmeno.Audio
{
	/// <summary>
	/// Represents a <see cref="Sound"/> that is currently being played.
	/// </summary>
	public abstract class SoundInstance
	{
		public abstract Sound Sound { get; }

		public event EventHandler<EventArgs> Finished;

		public abstract void Stop();
		public abstract bool IsStopped { get; }
		public abstract void Pause();
		public abstract void Resume();
		public abstract bool IsPaused { get; set; }
		public abstract bool Loop { get; set; }
		public abstract double Volume { get; set; }
		public abstract double Speed { get; set; }
		public abstract int Position { get; set; }
		public void Reset()
		{
			// Rewinding goes through the abstract Position setter, so its effect is whatever the
			// subclass does when Position is set.
			this.Position = 0;
		}


		protected void invokeFinished()
		{
			// Skips raising when no handler is subscribed, because invoking a null delegate
			// throws.
			if (this.Finished != null)
			{
				this.Finished(this, EventArgs.Empty);
			}
		}
	}
}
