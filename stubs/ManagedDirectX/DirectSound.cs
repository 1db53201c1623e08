// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound): a secondary buffer reads
// its WAV file's header (format, data length) and plays silently: its play cursor moves with the clock at
// its Frequency, so it reports playing until its data's length has elapsed (a looping one until Stop).
// Only the members the project calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Normal = 1, Priority = 2 }
	[Flags] public enum BufferPlayFlags { Default = 0, Looping = 1 }

	public class Device : IDisposable
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level) {}

		public void Dispose() {}
	}

	public class BufferDescription
	{
		public bool CanGetCurrentPosition { get; set; }
		public bool Control3D { get; set; }
		public bool ControlEffects { get; set; }
		public bool ControlFrequency { get; set; }
		public bool ControlPan { get; set; }
		public bool ControlPositionNotify { get; set; }
		public bool ControlVolume { get; set; }
		public bool StaticBuffer { get; set; }
	}

	public struct WaveFormat
	{
		public short BlockAlign;
		public int SamplesPerSecond, AverageBytesPerSecond;
	}

	public struct BufferCaps
	{
		public int BufferBytes;
	}

	public struct BufferStatus
	{
		public bool Playing;
	}

	public class Buffer : IDisposable
	{
		private int frequency, volume, position;
		private bool looping;
		// Runs while playing: the time played since position was last set.
		private Stopwatch played = new Stopwatch();

		public WaveFormat Format { get; protected set; }
		public BufferCaps Caps { get; protected set; }
		public BufferStatus Status { get { return new BufferStatus { Playing = played.IsRunning && (looping || PlayPosition < Caps.BufferBytes) }; } }

		/// <summary>
		/// Bytes: position plus the samples played at Frequency since; a looping buffer wraps, another stops at
		/// the end.
		/// </summary>
		public int PlayPosition
		{
			get
			{
				long p = position + (long)(played.Elapsed.TotalSeconds * frequency) * Format.BlockAlign;
				return (int)(looping ? p % Math.Max(1, Caps.BufferBytes) : Math.Min(p, Caps.BufferBytes));
			}
		}

		/// <summary>
		/// Clamped to 100..200000 Hz.
		/// </summary>
		public int Frequency { get { return frequency; } set { mark(); frequency = Math.Max(100, Math.Min(200000, value)); } }

		/// <summary>
		/// Hundredths of a decibel, clamped to -10000..0.
		/// </summary>
		public int Volume { get { return volume; } set { volume = Math.Max(-10000, Math.Min(0, value)); } }

		public void SetCurrentPosition(int newPosition)
		{
			mark();
			position = Math.Max(0, Math.Min(Caps.BufferBytes, newPosition));
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
			mark();
			looping = (flags & BufferPlayFlags.Looping) != 0;
			played.Start();
		}

		/// <summary>
		/// Keeps the play cursor, so a later Play continues from it.
		/// </summary>
		public void Stop()
		{
			mark();
			played.Reset();
		}

		public void Dispose() {}

		/// <summary>
		/// Moves the time played so far into position and restarts the clock from there if it runs.
		/// </summary>
		private void mark()
		{
			position = PlayPosition;
			if(played.IsRunning)
				played.Restart();
		}
	}

	public class SecondaryBuffer : Buffer
	{
		private SecondaryBuffer() {}

		/// <summary>
		/// Reads the RIFF chunks up to "data"; backslashes in the path are taken as separators.
		/// </summary>
		public SecondaryBuffer(string fileName, BufferDescription desc, Device parent)
		{
			using(BinaryReader r = new BinaryReader(File.OpenRead(fileName.Replace('\\', Path.DirectorySeparatorChar))))
			{
				if(new string(r.ReadChars(4)) != "RIFF" || r.ReadInt32() < 0 || new string(r.ReadChars(4)) != "WAVE")
				{
					throw new InvalidDataException("'" + fileName + "' is not a WAV file.");
				}
				WaveFormat f = new WaveFormat();
				while(true)
				{
					string id = new string(r.ReadChars(4));
					int size = r.ReadInt32();
					if(id == "data")
					{
						Caps = new BufferCaps { BufferBytes = size };
						break;
					}
					long next = r.BaseStream.Position + size + (size & 1);
					if(id == "fmt ")
					{
						r.ReadInt16();
						r.ReadInt16();
						f.SamplesPerSecond = r.ReadInt32();
						f.AverageBytesPerSecond = r.ReadInt32();
						f.BlockAlign = r.ReadInt16();
					}
					r.BaseStream.Position = next;
				}
				if(f.AverageBytesPerSecond <= 0)
				{
					throw new InvalidDataException("'" + fileName + "' has no valid format chunk.");
				}
				Format = f;
				Frequency = f.SamplesPerSecond;
			}
		}

		public SecondaryBuffer Clone(Device parent)
		{
			SecondaryBuffer b = new SecondaryBuffer();
			b.Format = Format;
			b.Caps = Caps;
			b.Frequency = Frequency;
			b.Volume = Volume;
			return b;
		}
	}
}
