/*
 * Plays a WAV file through DirectSound. The constructor loads the file once into a static source
 * buffer. Each play call clones that buffer, applies volume, speed-scaled frequency and looping,
 * starts it, and records the new instance in a list until removeInstance drops it. Dispose
 * releases only the source buffer.
 */
using System;

using System.Collections.Generic;

using Ixmeno.Geometry.Dim2;
using Microsoft.DirectX.DirectSound;

namespace Ixmeno.Audio
{
	public class Win32WavSound : Win32Sound
	{
		#region Constructor

		internal Win32WavSound(Win32Squawker squawker, AbsolutePath filepath) : base(filepath)
		{
			this.squawker = squawker;

			BufferDescription desc = new BufferDescription();
			desc.CanGetCurrentPosition = true;
			desc.Control3D = false;
			desc.ControlEffects = false;
			desc.ControlFrequency = true;
			desc.ControlPan = true;
			desc.ControlPositionNotify = true;
			desc.ControlVolume = true;
			desc.StaticBuffer = true;

			buf = new SecondaryBuffer(filepath, desc, squawker.Device);
			this.normalFrequency = buf.Frequency;

			// Duration in milliseconds; the 1000L keeps the product in long arithmetic. For
			// example, 88200 bytes at 44100 bytes per second gives 2000.
			length = (int)(1000L * buf.Caps.BufferBytes / buf.Format.AverageBytesPerSecond);
		}

		#endregion

		#region Destructor

		~Win32WavSound()
		{
			Dispose();
		}

		#endregion

		#region Disposer

		public override void Dispose()
		{
			if(buf != null)
				buf.Dispose();

			GC.SuppressFinalize(this);
		}

		#endregion

		#region Misc methods

		public override SoundInstance[] GetInstances()
		{
			return instances.ToArray();
		}

		#endregion

		#region Properties

		public override int InstanceCount { get { return instances.Count; } }

		public override Squawker Squawker { get { return squawker; } }

		public override int Length { get { return length; } }

		#endregion

		#region Playback methods

		internal override Win32SoundInstance play(double volume, double speed, bool loop)
		{
			// Converts linear volume to DirectSound's hundredths of a decibel, clamped to
			// -10000..0. For example, 0.5 gives -602, and anything above 1 is clamped to 0.
			int vol = (int)(2000 * Math.Log10(volume));
			if(vol < -10000)
				vol = -10000;
			if(vol > 0)
				vol = 0;

			SecondaryBuffer newBuf = buf.Clone(squawker.Device);
			newBuf.Volume = vol;
			// Speed scales the file's own rate, so 22050 Hz at speed 2 plays at 44100 Hz.
			newBuf.Frequency = (int)(normalFrequency * speed);
			newBuf.Play(0, loop ? BufferPlayFlags.Looping : BufferPlayFlags.Default);

			Win32WavSoundInstance ins = new Win32WavSoundInstance(this, newBuf, volume, speed, loop);

			instances.Add(ins);

			return ins;
		}

		internal override void removeInstance(Win32SoundInstance instance)
		{
			instances.Remove((Win32WavSoundInstance)instance);
		}

		#endregion

		#region Private members

		Win32Squawker squawker;

		SecondaryBuffer buf;

		int normalFrequency;

		int length;

		List<Win32WavSoundInstance> instances = new List<Win32WavSoundInstance>();

		#endregion

		#region Internal methods

		internal int getNormalFrequency()
		{
			return normalFrequency;
		}

		#endregion
	}
}
