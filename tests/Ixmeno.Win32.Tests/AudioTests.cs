/*
 * Plays generated WAV files through a Squawker tied to a small window to check loading, length,
 * volume, speed, pausing, looping and stopping. Wav writes a silent PCM file to one temporary path
 * and loads it, so each test builds its sounds just before use. Dispose closes the squawker before
 * the window it was created for, then deletes the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Ixmeno.Audio;
using Ixmeno.Factories;
using Ixmeno.Windows;
using Xunit;

namespace Ixmeno.Win32.Tests
{
	public class AudioTests : IDisposable
	{
		/// <summary>
		/// The squawker needs a window, so one is created for every test instance.
		/// </summary>
		readonly Window window = DeviceFactory.CurrentPlatform.CreateWindow("test", new Point(0, 0), new Size(64, 48), false, true, "");
		readonly Squawker squawker;
		readonly string path = Path.GetTempFileName() + ".wav";

		public AudioTests()
		{
			squawker = DeviceFactory.CurrentPlatform.CreateSquawker(window);
		}

		public void Dispose()
		{
			squawker.Dispose();
			window.Close();
			File.Delete(path);
		}

		/// <summary>A sound of the given length, 8-bit mono at 8820 bytes per second unless told otherwise.</summary>
		Sound Wav(int ms, int rate = 8820, short channels = 1, short bits = 8)
		{
			// align is bytes per frame; 1000 ms at 8820 frames per second and 1 byte per frame
			// gives 8820 bytes. The long cast matters for 15000 ms of 16-bit stereo at 44100:
			// 15000 × 44100 × 4 = 2,646,000,000, which is past int.MaxValue.
			int align = channels * bits / 8, size = (int)((long)ms * rate * align / 1000);
			using(BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				// RIFF header: total size is the 36 header bytes after this field plus the data,
				// then a 16-byte fmt chunk.
				w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
				// Format 1 is PCM, followed by channels, sample rate, byte rate, block align and
				// bits per sample.
				w.Write((short)1); w.Write(channels); w.Write(rate); w.Write(rate * align); w.Write((short)align); w.Write(bits);
				// The data chunk is all zero bytes, which for 8-bit samples is a constant level
				// and for 16-bit is silence.
				w.Write("data".ToCharArray()); w.Write(size); w.Write(new byte[size]);
			}
			return squawker.CreateSound(path);
		}

		[Fact]
		public void BadWavThrowsAndItsFinalizerKeepsTheProcessAlive()
		{
			File.WriteAllText(path, "not a wav file");
			Assert.Throws<InvalidDataException>(() => squawker.CreateSound(path));
			// Forcing a collection runs finalizers for anything left from the failed load while
			// the test is still running.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		[Fact]
		public void LongCdQualityWavHasItsRealLength()
		{
			Assert.Equal(15000, Wav(15000, 44100, 2, 16).Length);
		}

		[Fact]
		public void InstanceKeepsTheVolumeAndSpeedItWasPlayedWith()
		{
			SoundInstance i = squawker.Play(Wav(1000), 0.5, 1.5, false);
			Assert.Equal(new[] { 0.5, 1.5 }, new[] { i.Volume, i.Speed });
			i.Volume = 0;
			Assert.Equal(0, i.Volume);
		}

		[Fact]
		public void InstancesPlayForTheirLengthPauseResumeStopAndLoop()
		{
			Sound s = Wav(300);
			SoundInstance once = squawker.Play(s), loop = squawker.Play(s, 1, 1, true);
			once.Pause();
			// The position stays where it paused even after longer than the sound lasts.
			int at = once.Position;
			once.Loop = true;
			Thread.Sleep(400);
			Assert.Equal(at, once.Position);
			once.Resume();
			Assert.False(once.IsStopped);
			Assert.False(loop.IsStopped);
			once.Stop();
			Assert.True(once.IsStopped);
			once.Loop = false;
			// Position is in milliseconds within the 300 ms sound.
			Assert.InRange(loop.Position, 0, 299);
			loop.Stop();
			Assert.True(loop.IsStopped);
			SoundInstance ends = squawker.Play(s);
			Thread.Sleep(400);
			// A 300 ms sound that is not looping has ended after 400 ms.
			Assert.True(ends.IsStopped);
		}

		[Fact]
		public void PlayListPlaysAndStopsAgainAndAgain()
		{
			PlayList list = new PlayList(squawker, new[] { Wav(100) });
			// Thirty quick play and stop cycles on the same list.
			for(int i = 0; i < 30; i++)
			{
				list.Play();
				list.Stop();
			}
			list.Play();
			// Ended but not yet handled, so the playlist still holds the instance.
			Thread.Sleep(300);
			list.Stop();
			list.Play();
			list.Stop();
		}
	}
}
