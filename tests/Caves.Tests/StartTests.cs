using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Caves.Tests
{
	/// <summary>
	/// Starts the built Caves.exe under Mono from a copy of the output folder (data included), as the README
	/// does. Needs an X display (tests/run uses xvfb-run) and xdotool.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void StartReachesEditorThenWindowCloseExitsSavingSettings()
		{
			string dir = copyProgram();
			string settings = Path.Combine(dir, "Settings.txt");
			// Exit rewrites Settings.txt with every field, so a field left out here comes back.
			File.WriteAllLines(settings, Array.FindAll(File.ReadAllLines(settings), l => !l.StartsWith("ScrollSpeed")));
			using (Process p = start(dir, "/framesleep:5"))
			{
				var find = Process.Start(new ProcessStartInfo("xdotool", "search --sync --name \"^Caves \\(pre-alpha\\)$\"")
					{ UseShellExecute = false, RedirectStandardOutput = true });
				if (!find.WaitForExit(120000))
					find.Kill();
				string id = find.StandardOutput.ReadLine();
				Assert.NotNull(id);
				// The loading screen refuses to close; the editor, once pushed, lets the program exit.
				for (int i = 0; i < 60 && !p.HasExited; i++)
				{
					sendClose(new IntPtr(long.Parse(id)));
					p.WaitForExit(1000);
				}
				if (!p.HasExited)
					p.Kill();
				Assert.False(File.Exists(Path.Combine(dir, "error.txt")));
				Assert.True(p.HasExited && p.ExitCode == 0, "the editor was not reached");
				Assert.Contains("ScrollSpeed", File.ReadAllText(settings));
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void FramesleepWithoutValueEndsInErrorFile()
		{
			string dir = copyProgram();
			string error = Path.Combine(dir, "error.txt");
			using (Process p = start(dir, "/framesleep"))
			{
				for (int i = 0; i < 600 && !File.Exists(error); i++)
					Thread.Sleep(100);
				Thread.Sleep(500);
				// The error box that follows waits for a user.
				if (!p.HasExited)
					p.Kill();
			}
			Assert.Contains("framesleep", File.ReadAllText(error));
			Directory.Delete(dir, true);
		}

		static string copyProgram()
		{
			string from = Path.GetDirectoryName(typeof(StartTests).Assembly.Location);
			string to = Path.Combine(Path.GetTempPath(), "caves-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(to);
			foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(to + d.Substring(from.Length));
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
				File.Copy(f, to + f.Substring(from.Length));
			return to;
		}

		static Process start(string dir, string args)
		{
			var psi = new ProcessStartInfo("mono", "Caves.exe " + args) { WorkingDirectory = dir, UseShellExecute = false };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(psi);
		}

		// Sends WM_DELETE_WINDOW, as a window manager does when the user closes the window.
		static void sendClose(IntPtr window)
		{
			IntPtr d = XOpenDisplay(IntPtr.Zero);
			var e = new ClientMessage { type = 33, window = window, format = 32,
				message_type = XInternAtom(d, "WM_PROTOCOLS", false), l0 = XInternAtom(d, "WM_DELETE_WINDOW", false) };
			XSendEvent(d, window, false, IntPtr.Zero, ref e);
			XCloseDisplay(d);
		}

		[StructLayout(LayoutKind.Sequential, Size = 192)]
		struct ClientMessage
		{
			public int type;
			public IntPtr serial;
			public int send_event;
			public IntPtr display, window, message_type;
			public int format;
			public IntPtr l0, l1, l2, l3, l4;
		}
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, ref ClientMessage e);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);
	}
}
