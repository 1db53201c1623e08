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

		/// <summary>An 8-bit mono sound of the given length at 8820 bytes per second.</summary>
		Sound Wav(int ms)
		{
			using(BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + ms * 882 / 100); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
				w.Write((short)1); w.Write((short)1); w.Write(8820); w.Write(8820); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(ms * 882 / 100); w.Write(new byte[ms * 882 / 100]);
			}
			return squawker.CreateSound(path);
		}

		[Fact]
		public void BadWavThrowsAndItsFinalizerKeepsTheProcessAlive()
		{
			File.WriteAllText(path, "not a wav file");
			Assert.Throws<InvalidDataException>(() => squawker.CreateSound(path));
			GC.Collect();
			GC.WaitForPendingFinalizers();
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
			int at = once.Position;
			Thread.Sleep(400);
			Assert.Equal(at, once.Position);
			once.Resume();
			Assert.False(once.IsStopped);
			Assert.False(loop.IsStopped);
			once.Stop();
			Assert.True(once.IsStopped);
			Assert.InRange(loop.Position, 0, 299);
			loop.Stop();
			Assert.True(loop.IsStopped);
			SoundInstance ends = squawker.Play(s);
			Thread.Sleep(400);
			Assert.True(ends.IsStopped);
		}

		[Fact]
		public void PlayListPlaysAndStopsAgainAndAgain()
		{
			PlayList list = new PlayList(squawker, new[] { Wav(100) });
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
