/*
 * Test doubles stand in for an audio backend: Squawk plays nothing, but it records every Play call
 * as a Playing whose Finish raises the finished event on demand. The PlayList tests run on the
 * list's own play thread. They sync with it by polling the Played list and by holding its lock.
 * The deserialization test registers a SoundFactory with a serializer and checks that effects
 * naming the same file get one Sound.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ixmeno.Audio;
using Ixmeno.Factories;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests
{
	/// <summary>
	/// Sound with a fixed length and no instances or squawker, built only from a path.
	/// </summary>
	class Snd : Sound
	{
		public Snd(string path) : base(new AbsolutePath(path)) { }
		public override SoundInstance[] GetInstances() { return new SoundInstance[0]; }
		public override int InstanceCount { get { return 0; } }
		public override int Length { get { return 1000; } }
		public override Squawker Squawker { get { return null; } }
	}

	class Playing : SoundInstance
	{
		Sound sound;
		public double Vol;
		/// <summary>
		/// Vol keeps the volume passed to Play, so the tests can check the volume each effect was
		/// given.
		/// </summary>
		public Playing(Sound s, double v) { sound = s; Vol = v; }
		/// <summary>
		/// Simulates playback ending, which makes the play list move to its next effect.
		/// </summary>
		public void Finish() { invokeFinished(); }
		public override Sound Sound { get { return sound; } }
		public override void Stop() { }
		public override bool IsStopped { get { return false; } }
		public override void Pause() { }
		public override void Resume() { }
		public override bool IsPaused { get; set; }
		public override bool Loop { get; set; }
		public override double Volume { get { return Vol; } set { Vol = value; } }
		public override double Speed { get; set; }
		public override int Position { get; set; }
	}

	/// <summary>Squawker double: makes sounds from paths and records what it plays.</summary>
	class Squawk : Squawker
	{
		public List<Playing> Played = new List<Playing>();
		public override void HandleEvents() { }
		public override Sound CreateSound(string f) { return new Snd(f); }
		/// <summary>
		/// Locks Played, the same object the test locks, so the test can hold up the play thread
		/// inside Play.
		/// </summary>
		public override SoundInstance Play(Sound s, double v, double sp, bool l) { lock (Played) { Played.Add(new Playing(s, v)); return Played[Played.Count - 1]; } }
		public override SoundInstance[] GetInstances() { return Played.ToArray(); }
		public override string GetDebugText() { return ""; }
	}

	public class AudioTests
	{
		static Playing WaitFor(Squawk sq, int count)
		{
			// Waits up to 500 × 10 ms = 5 s for the play thread to reach count plays, then
			// requires exactly that many.
			for (int i = 0; i < 500 && sq.Played.Count < count; i++)
				Thread.Sleep(10);
			Assert.Equal(count, sq.Played.Count);
			// The play thread hooks Finished just after Play returns.
			Thread.Sleep(100);
			return sq.Played[count - 1];
		}

		[Fact]
		public void PlayListAdvancesAndWraps()
		{
			Squawk sq = new Squawk();
			Sound a = sq.CreateSound("a.wav"), b = sq.CreateSound("b.wav");
			// A plain Sound serves as an effect at full volume; the second effect carries its own
			// volume of 0.5.
			PlayList list = new PlayList(sq, new IEffect[] { a, new Effect { Sound = b, Volume = 0.5, Speed = 1 } });
			list.Volume = 0.8;
			// Holding the lock keeps Play from finishing, so IsPaused is read before any instance
			// exists.
			lock (sq.Played)
			{
				list.Play();
				Assert.False(list.IsPaused); // still starting: no instance yet
			}
			Playing first = WaitFor(sq, 1);
			Assert.Same(a, first.Sound);
			Assert.Equal(0.8, first.Vol, 6);
			first.Finish();
			Playing second = WaitFor(sq, 2);
			Assert.Same(b, second.Sound);
			// The list volume and the effect volume multiply: 0.8 × 0.5 = 0.4.
			Assert.Equal(0.4, second.Vol, 6);
			Assert.Equal(1, list.CurrentEffectIndex);
			second.Finish();
			// After the last effect finishes, the list wraps back to the first.
			Assert.Same(a, WaitFor(sq, 3).Sound);
		}

		[Fact]
		public void EffectsReadFromTreeShareSoundsByFile()
		{
			SoundFactory factory = new SoundFactory(new Squawk());
			Serializer s = new Serializer(Serializer.Default);
			s.RegisterCustomSerializer(factory);
			s.RegisterCustomDeserializer(factory);
			// Click and Enter name the same file, and None names an empty one.
			var tree = GraphicsTests.Tree("Click { Sound = \"click.wav\"; Volume = 0.5; }\nEnter { Sound = \"click.wav\"; }\nNone { Sound = \"\"; }\n");
			IEffect click = s.TreeDeserialize<IEffect>(tree, "Click");
			Assert.IsType<Effect>(click);
			Assert.Equal(0.5, click.Volume);
			// Speed is not in the tree, and it comes back as 1.
			Assert.Equal(1, click.Speed);
			Assert.Equal(new AbsolutePath("click.wav"), click.Sound.FilePath);
			Assert.Same(click.Sound, s.TreeDeserialize<IEffect>(tree, "Enter").Sound);
			// An empty file name gives an effect with no sound.
			Assert.Null(s.TreeDeserialize<IEffect>(tree, "None").Sound);
			// With no squawker, the factory makes no sound.
			Assert.Null(new SoundFactory(null).Create("click.wav"));
		}
	}
}
