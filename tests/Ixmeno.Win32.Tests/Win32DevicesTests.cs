/*
 * Creates a real window, display, mouse, keyboard, clock and squawker through the current
 * platform's factory, then exercises each one in turn. It draws a texture loaded from a small PNG
 * and feeds key messages straight to the form. It also reads the length of a generated WAV and
 * times a short sleep. The finally block closes the window and disposes every device even when an
 * assert fails. Test parallelization is turned off for the assembly, so no other test runs
 * alongside these devices.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixmeno.Factories;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Windows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixmeno.Win32.Tests
{
	public class Win32DevicesTests
	{
		/// <summary>Delivers a window message to the form the way the system would.</summary>
		internal static void Send(Form form, int msg, Keys key)
		{
			// The key code goes in the message's wParam, as it does for a system key message.
			object[] args = { Message.Create(form.Handle, msg, (IntPtr)(int)key, IntPtr.Zero) };
			// WndProc is protected, so reflection runs the form's own message handling.
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		[Fact]
		public void DevicesDrawReadKeysAndTime()
		{
			DeviceFactory f = DeviceFactory.CurrentPlatform;
			Win32Window window = (Win32Window)f.CreateWindow("test", new Point(0, 0), new Size(64, 48), false, true, "");
			Display display = f.CreateDisplay(window, true, new ScreenMode(), false, AntialiasMode.None, 0, false);
			Mouse mouse = f.CreateMouse(window, false);
			Keyboard keyboard = f.CreateKeyboard(window);
			Time.Clock clock = f.CreateClock();
			Audio.Squawker squawker = f.CreateSquawker(window);
			string png = Path.GetTempFileName() + ".png";
			// Unset pixels stay transparent; only the colour-key pixel and one known colour are
			// set.
			using(Bitmap bmp = new Bitmap(5, 3))
			{
				bmp.SetPixel(0, 0, Color.Magenta);
				bmp.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
				bmp.Save(png, ImageFormat.Png);
			}
			try
			{
				Texture tex = display.CreateTexture(png);
				Assert.Equal(new Size(5, 3), tex.Size);
				display.BeginFrame();
				display.Clear();
				display.State.Texture = tex;
				display.Draw(new Quad(new Rect(0, 0, 5, 3), new IntColor(Color.White), new Rect(0, 0, 5, 3)));
				display.EndFrame();
				IntColor c = tex.Read(2, 1);
				Assert.Equal(new byte[] { 255, 10, 20, 30 }, new[] { c.A, c.R, c.G, c.B });
				Assert.Equal(0, tex.Read(0, 0).A); // the colour key is transparent
				// A missing file throws, and the half-built texture's finalizer keeps the process alive.
				Assert.ThrowsAny<Exception>(() => display.CreateTexture(png + ".missing.png"));
				// So does a keyboard's that failed to start.
				Assert.Throws<NullReferenceException>(() => new Win32Keyboard(null));
				// Runs those finalizers now, while the test is still running.
				GC.Collect();
				GC.WaitForPendingFinalizers();

				window.HandleEvents();
				// 0x100 and 0x101 are the Win32 key-down and key-up messages.
				Send(window.Form, 0x100, Keys.A);
				keyboard.Poll();
				Assert.True(keyboard.KeyIsDown(Key.A));
				Send(window.Form, 0x101, Keys.A);
				keyboard.Poll();
				Assert.True(keyboard.KeyWasReleased(Key.A));
				mouse.Poll();
				Assert.False(mouse.ButtonIsDown(MouseButton.Left));

				using(BinaryWriter w = new BinaryWriter(File.Create(png + ".wav")))
				{
					// 8-bit mono at 8820 bytes per second, 4410 bytes of data: half a second
					w.Write("RIFF".ToCharArray()); w.Write(36 + 4410); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
					// PCM format, one channel, 8820 samples and bytes per second, one-byte blocks,
					// 8 bits per sample.
					w.Write((short)1); w.Write((short)1); w.Write(8820); w.Write(8820); w.Write((short)1); w.Write((short)8);
					w.Write("data".ToCharArray()); w.Write(4410); w.Write(new byte[4410]);
				}
				// Length is in milliseconds: 4410 / 8820 s = 500 ms.
				Assert.Equal(500, squawker.CreateSound(png + ".wav").Length);

				clock.Poll();
				int t0 = clock.Time;
				Thread.Sleep(50);
				clock.Poll();
				// The lower bound of 40 allows for timer granularity around the 50 ms sleep.
				Assert.InRange(clock.Time - t0, 40, 5000);
			}
			finally
			{
				window.Close();
				display.Dispose();
				squawker.Dispose();
				mouse.Dispose();
				keyboard.Dispose();
				File.Delete(png);
				File.Delete(png + ".wav");
			}
		}
	}
}
