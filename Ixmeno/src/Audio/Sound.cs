/*
 * Abstract base for a sound clip that keeps the absolute path it was built from and leaves
 * instances, counts, length and the Squawker to subclasses. It also acts as its own IEffect.
 */
using System;
using System.Xml.Serialization;
using Ixmeno.Serialization;

namespace Ixmeno.Audio
{
	/// <summary>
	/// A sound clip.
	/// </summary>
	[DeserializeOnce]
	public abstract class Sound : IEffect, IDisposable
	{
		private AbsolutePath filepath;

		/// <remarks />
		public abstract SoundInstance[] GetInstances();

		/// <remarks />
		public abstract int InstanceCount { get; }
		/// <remarks />
		public abstract int Length { get; }
		/// <remarks />
		public abstract Squawker Squawker { get; }

		/// <remarks />
		protected Sound(AbsolutePath filepath)
		{
			this.filepath=filepath;
		}

		/// <remarks />
		public virtual void Dispose()
		{
		}

		/// <remarks />
		public AbsolutePath FilePath
		{
			get
			{
				return filepath;
			}
		}

		Sound IEffect.Sound
		{
			get
			{
				return this;
			}
		}

		double IEffect.Volume
		{
			get
			{
				// Volume and Speed are fixed at 1 for a bare clip, so playing it as an effect
				// changes neither.
				return 1;
			}
		}

		double IEffect.Speed
		{
			get
			{
				return 1;
			}
		}
	}
}
