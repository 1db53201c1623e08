/*
 * Abstract audio back end that creates sounds, starts playback through Play overloads that all end
 * in the four-argument abstract Play, and serializes a Sound as its file path. HandleEvents does
 * event processing. A caller either invokes it directly or has StartAsyncEventHandling run it
 * every 100 ms on a background thread until StopAsyncMessageHandling or Dispose. handlerThread is
 * set only between a start and its matching stop, and the start and stop methods throw when called
 * out of that order.
 */
using System;
using Ixmeno;
using Ixmeno.Serialization;
using System.Threading;

namespace Ixmeno.Audio
{
	public abstract class Squawker : Factories.ISoundFactory, IGenericSerializer, IGenericDeserializer, IDisposable
	{
		/// <summary>
		/// Milliseconds the background thread sleeps between HandleEvents calls.
		/// </summary>
		private const int handleInterval = 100;

		private Thread handlerThread;

		public abstract void HandleEvents();

		public abstract Sound CreateSound(string filename);
		public abstract SoundInstance Play(Sound sound, double volume, double speed, bool loop);

		public abstract SoundInstance[] GetInstances();

		public abstract string GetDebugText();

		public virtual void Dispose()
		{
			// Disposing stops any asynchronous handler thread.
			if (this.handlerThread != null)
				this.StopAsyncMessageHandling();
		}

		public void StartAsyncEventHandling()
		{
			if (this.handlerThread != null)
			{
				// Rejects a second start so that HandleEvents never runs on two background threads
				// at once.
				throw new InvalidOperationException("Asynchronus event handling already started.");
			}
			this.handlerThread = new Thread(new ThreadStart(this.handler));
			this.handlerThread.Start();
		}
		public void StopAsyncMessageHandling()
		{
			if (this.handlerThread == null)
			{
				throw new InvalidOperationException("Asynchronus message handling either not started or already stopped.");
			}
			this.handlerThread.Abort();
			// Clearing the field lets StartAsyncEventHandling be called again and makes Dispose
			// skip the stop.
			this.handlerThread = null;
		}

		#region Factory Implementation
		Sound Factories.ISoundFactory.Create(string filename)
		{
			return this.CreateSound(filename);
		}
		#endregion

		#region Public Functions
		public SoundInstance Play(Sound sound)
		{
			// Uses volume 1.0, speed 1.0 and no looping.
			return this.Play(sound, 1.0, 1.0, false);
		}

		public SoundInstance Play(IEffect effect, bool loop)
		{
			return this.Play(effect.Sound, effect.Volume, effect.Speed, loop);
		}
		public SoundInstance Play(IEffect effect)
		{
			return this.Play(effect, false);
		}
		#endregion

		#region Serialization Methods
		bool IGenericSerializer.CanSerialize(Serializer s, Type type)
		{
			return type == typeof(Sound);
		}
		void IGenericSerializer.Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker)
		{
			Sound sound = (Sound)obj;
			// Only the path is written, so a sound without one could not be recreated on
			// deserialization.
			if (sound.FilePath == null)
			{
				throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");
			}
			s.GenericSerialize(stream, sound.FilePath, false, false, progressTracker);
		}

		bool IGenericDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return type == typeof(Sound);
		}
		object IGenericDeserializer.Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			string path = (string)s.GenericDeserialize(stream, typeof(string));
			// An empty path goes straight to CreateSound, while any other path is first converted
			// through AbsolutePath.
			if (path != "")
			{
				return this.CreateSound((string)new AbsolutePath(path));
			}
			return this.CreateSound("");
		}
		#endregion
		#region Handler
		/// <summary>
		/// Loops without end; the Abort in StopAsyncMessageHandling is what stops it.
		/// </summary>
		private void handler()
		{
			while (true)
			{
				this.HandleEvents();

				Thread.Sleep(Squawker.handleInterval);
			}
		}
		#endregion
	}
}
