using System;
using System.Runtime.CompilerServices;

using Ixmeno.Serialization;

namespace DorsaTor
{
	/// <summary>
	/// A wrapper around <see cref="System.Random"/>.
	/// </summary>
	/// <seealso cref="System.Random"/>
	public class Rand
	{
		/// <summary>
		/// A default static instance of a random-number generator with its
		/// seed based on the system time.  This can be used if you don't
		/// particularly care about having your own instance of a random number
		/// generator.
		/// </summary>
		public static readonly Rand Default = new Rand();

		private System.Random rand;
		private int seed;

		/// <summary>
		/// Creates a new <see cref="Rand"/> with a seed based on the current
		/// tick.
		/// </summary>
		public Rand()
		{
			// Ticks are a long; GetHashCode folds them into an int seed, which could itself be 0.
			Reseed(DateTime.Now.Ticks.GetHashCode());
		}

		/// <summary>
		/// Creates a new <see cref="Rand"/> with the specified seed.
		/// </summary>
		public Rand(int seed)
		{
			Reseed(seed);
		}

		/// <summary>
		/// Constructs a <see cref="Rand"/> instance from data previously
		/// serialized into a stream. Used in deserialization. A stored seed
		/// of <c>0</c> indicates that the seed should be time-based.
		/// </summary>
		public Rand(Serializer s, SerialReader stream, ProgressTracker progressTracker)
		{
			int newSeed = (int) s.GenericDeserialize(stream, typeof(int));

			// A stored 0 means time-based, so a time-derived seed is drawn again and the previous
			// sequence is not reproduced.
			if (newSeed == 0)
				Reseed(DateTime.Now.Ticks.GetHashCode());
			else
				Reseed(newSeed);
		}

		/// <summary>
		/// Sets a new seed, which will reset the state of the pseudo-random
		/// number generator.
		/// </summary>
		public void Reseed(int seed)
		{
			// The seed is kept so Seed can report it; a new Random is built so the sequence
			// restarts from that seed.
			this.seed = seed;
			rand = new System.Random(seed);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="byte"/> in the range
		/// [<see cref="byte.MinValue"/>, <see cref="byte.MaxValue"/>].
		/// </summary>
		public byte PickInt8()
		{
			return PickInt8(byte.MinValue, byte.MaxValue);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="byte"/> in the range
		/// [<paramref name="low"/>, <paramref name="high"/>].
		/// </summary>
		public byte PickInt8(byte low, byte high)
		{
			// Bounds fit within a byte, so the cast never truncates; with 0 and 255 the call asks
			// Next for [0, 256).
			return (byte) PickInt32(low, high);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="short"/> in the range
		/// [<see cref="short.MinValue"/>, <see cref="short.MaxValue"/>].
		/// </summary>
		public short PickInt16()
		{
			return PickInt16(short.MinValue, short.MaxValue);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="short"/> in the range
		/// [<paramref name="low"/>, <paramref name="high"/>].
		/// </summary>
		public short PickInt16(short low, short high)
		{
			return (short) PickInt32(low, high);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="int"/> in the range
		/// [<see cref="int.MinValue"/>, <see cref="int.MaxValue"/> - 1]. 
		/// </summary>
		public int PickInt32()
		{
			// Passing int.MaxValue as high would overflow high + 1 in PickInt32 to int.MinValue,
			// so the top value is one less.
			return PickInt32(int.MinValue, int.MaxValue - 1);
		}

		/// <summary>
		/// Returns a randomly selected <see cref="int"/> in the range
		/// [<paramref name="low"/>, <paramref name="high"/>].
		/// </summary>
		public int PickInt32(int low, int high)
		{
			// Random.Next takes an exclusive upper bound, so one is added to make high inclusive;
			// high must be below int.MaxValue and low must not exceed high, or Next throws.
			return rand.Next(low, high + 1);
		}

		/// <summary>
		/// Returns a randomly generated <see cref="float"/> in the range
		/// [<paramref name="low"/>, <paramref name="high"/>].
		/// </summary>
		public float PickSingle(float low, float high)
		{
			return (float) PickDouble(low, high);
		}

		/// <summary>
		/// Returns a randomly generated <see cref="double"/> in the range
		/// [<paramref name="low"/>, <paramref name="high"/>].
		/// </summary>
		public double PickDouble(double low, double high)
		{
			// NextDouble is in [0, 1), so high itself is never returned; with low 2 and high 6, a
			// draw of 0.5 gives 4.
			return rand.NextDouble() * (high - low) + low;
		}

		/// <summary>
		/// Returns a randomly selected <see cref="bool"/> value.
		/// </summary>
		public bool PickBoolean()
		{
			// Next(0, 2) yields 0 or 1, giving each result half the time.
			return PickInt32(0, 1) == 0;
		}

		/// <summary>
		/// Fills the specified array with random bytes.
		/// </summary>
		public void FillBytes(byte[] buf)
		{
			rand.NextBytes(buf);
		}

		/// <summary>
		/// Gets the seed of this <see cref="Rand"/> instance.  After
		/// deserialization, you can reset this instance's seed by taking the
		/// result of this property and passing it to its constructor.
		/// </summary>
		/// <seealso cref="Rand.Rand(int)"/>
		public int Seed
		{
			get
			{
				return seed;
			}
		}
	}
}
