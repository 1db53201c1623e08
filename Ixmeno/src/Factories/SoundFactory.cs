using System.Collections.Generic;
using Ixmeno.Audio;
using Ixmeno.Serialization;
using Ixmeno.Weak;

namespace Ixmeno.Factories
{
	/// <summary>
	/// Represents a sound factory.
	/// </summary>
	public class SoundFactory : ISoundFactory
	{
		Squawker squawker;

		/// <summary>
		/// Weak references let unused sounds be collected; dead entries are pruned whenever Find runs.
		/// </summary>
		List<WeakReference<Sound>> sounds = new List<WeakReference<Sound>>();

		/// <summary>
		/// Initializes a new instance of the SoundFactory class.
		/// </summary>
		/// <param name="squawker">The device that creates the sounds; without one (no audio) every sound is null.</param>
		public SoundFactory(Squawker squawker)
		{
			this.squawker = squawker;
		}

		/// <summary>
		/// Creates a new sound, or returns the live one already made from the same file.
		/// </summary>
		/// <param name="filename">Path of the sound's file.</param>
		/// <returns>A sound, or null for an empty filename.</returns>
		public Sound Create(string filename)
		{
			if (filename == "" || filename == null || this.squawker == null)
				return null;

			Sound sound = this.Find(filename);
			if (sound != null)
				return sound;

			sound = this.squawker.CreateSound(filename);
			this.sounds.Add(new WeakReference<Sound>(sound, false));
			return sound;
		}

		/// <summary>
		/// Returns a sound that has the specified file, or null.
		/// </summary>
		/// <param name="filename">File path of the needed sound.</param>
		public Sound Find(string filename)
		{
			AbsolutePath path = new AbsolutePath(filename);
			Sound found = null;
			// Dead references are dropped while looking.
			this.sounds.RemoveAll(delegate(WeakReference<Sound> r)
			{
				Sound s = r.Target;
				if (found == null && s != null && s.FilePath == path)
					found = s;
				return s == null;
			});
			return found;
		}

		#region Serialization

		/// <summary>
		/// Subclasses of Sound are accepted for writing, since the devices create subclasses.
		/// </summary>
		public bool CanSerialize(Serializer s, System.Type type)
		{
			return type == typeof(Sound) || type.IsSubclassOf(typeof(Sound));
		}

		/// <summary>
		/// Writes a sound as its file path; a null sound as an empty path.
		/// </summary>
		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker)
		{
			Sound sound = (Sound)obj;
			if (sound != null && sound.FilePath == null)
				throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");
			s.GenericSerialize(stream, sound != null ? (string)sound.FilePath : "", false, false, progressTracker);
		}

		/// <remarks />
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return type == typeof(Sound);
		}

		/// <summary>
		/// Reads a file path and creates its sound; an empty path gives null.
		/// </summary>
		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			string filename = (string)s.GenericDeserialize(stream, typeof(string));
			if (filename == "" || filename == null)
				return null;
			return this.Create((string)new AbsolutePath(filename));
		}

		#endregion Serialization
	}
}
