using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixmeno.Windows;
using Xunit;

// One program at a time: the program works in the process's current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caves.Tests
{
	/// <summary>
	/// Starts the program's own objects in the test process: a private working directory with copies of Data and
	/// Settings.txt, the real App (private constructor), the loader finished, then App.StartEditor as the loading
	/// screen does. Frames run the Controller's own frame; keys go through the window control's key events, which
	/// feed the keyboard. Needs an X display. Dispose shuts the devices down, restores the directory and deletes the
	/// private one.
	/// </summary>
	sealed class CavesHarness : IDisposable
	{
		public readonly string Dir;
		public readonly App App;
		readonly string oldDir = Directory.GetCurrentDirectory();

		public CavesHarness()
		{
			string from = Path.GetDirectoryName(typeof(CavesHarness).Assembly.Location);
			Dir = Path.Combine(Path.GetTempPath(), "caves-h-" + Guid.NewGuid().ToString("N"));
			foreach (string d in Directory.GetDirectories(Path.Combine(from, "Data"), "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(Dir + d.Substring(from.Length));
			foreach (string f in Directory.GetFiles(Path.Combine(from, "Data"), "*", SearchOption.AllDirectories))
				File.Copy(f, Dir + f.Substring(from.Length));
			File.Copy(Path.Combine(from, "Settings.txt"), Path.Combine(Dir, "Settings.txt"));
			Directory.SetCurrentDirectory(Dir);
			App = (App)Activator.CreateInstance(typeof(App), BindingFlags.NonPublic | BindingFlags.Instance, null,
				new object[] { new string[0], false }, null);
			for (int i = 0; i < 1200 && Get<Thread>(App.Assets, "loaderThread") != null; i++)
				Thread.Sleep(50);
			Assert.Null(Get<Thread>(App.Assets, "loaderThread"));
			App.StartEditor();
		}

		public Editor.Editor Editor { get { return App.Assets.Editor; } }
		public Game.Game Game { get { return Get<Game.Game>(Editor, "game"); } }
		public Control Control { get { return ((Win32BaseWindow)App.Window).Control; } }

		/// <summary>Runs n frames of the Controller (input, due updates, draw).</summary>
		public void Frames(int n = 1)
		{
			MethodInfo frame = typeof(Ixmeno.Application.Controller).GetMethod("frame", BindingFlags.NonPublic | BindingFlags.Instance);
			for (int i = 0; i < n; i++)
				frame.Invoke(App.Controller, null);
		}

		/// <summary>Presses the keys together (e.g. Keys.ControlKey, Keys.S), runs a frame, releases them, runs a frame.</summary>
		public void Key(params Keys[] keys)
		{
			Control.Focus();
			foreach (Keys k in keys)
				Call(Control, "OnKeyDown", new KeyEventArgs(k));
			Frames();
			foreach (Keys k in keys.Reverse())
				Call(Control, "OnKeyUp", new KeyEventArgs(k));
			Frames();
		}

		/// <summary>Closes the modal WinForms dialog (message box) that action must show with result; gives its caption.</summary>
		public static string Answer(DialogResult result, Action action)
		{
			return onModal(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = result, action);
		}

		/// <summary>Types file into the file dialog d that action must show, and presses its Open/Save button (Mono's dialog).</summary>
		public static void Answer(FileDialog d, string file, Action action)
		{
			onModal(f => f == Get<Form>(d, "form"), f =>
			{
				// Mono's dialog makes thumbnails on a thread that holds a lock while it waits for this thread, and
				// Open takes that lock: pressed only while the lock is free, else on a later tick.
				object thumbs = Get<object>(Get<object>(d, "mwfFileView"), "thumbCreator");
				object busy = thumbs == null ? null : Get<object>(thumbs, "lockobject");
				if (busy != null && !Monitor.TryEnter(busy))
					return;
				try
				{
					Get<ComboBox>(d, "fileNameComboBox").Text = file;
					Get<Button>(d, "openSaveButton").PerformClick();
				}
				finally
				{
					if (busy != null)
						Monitor.Exit(busy);
				}
			}, action);
		}

		/// <summary>
		/// Runs action; on each tick, answers the topmost modal form if which picks it. Once one has stayed on top for
		/// 10 s, every modal form is cancelled and the test fails.
		/// </summary>
		static string onModal(Func<Form, bool> which, Action<Form> answer, Action action)
		{
			string caption = null, stuck = null;
			Form shown = null;
			bool answering = false, done = false;
			var open = new System.Diagnostics.Stopwatch();
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
				if (top != shown)
				{
					shown = top;
					open.Restart();
				}
				if (top == null)
					return;
				if (stuck != null || open.Elapsed.TotalSeconds >= 10)
				{
					stuck = stuck ?? top.Text;
					top.DialogResult = DialogResult.Cancel;
				}
				else if (which(top) && !answering)
				{
					caption = top.Text;
					answering = true;
					// After the tick, so that a message box the answer brings up leaves the timer running.
					top.BeginInvoke((Action)(() =>
					{
						if (!done && top.Visible)
							answer(top);
						answering = false;
					}));
				}
			};
			timer.Start();
			try { action(); }
			finally
			{
				done = true;
				timer.Dispose();
				Assert.True(stuck == null, "the dialog \"" + stuck + "\" was still open after 10 s");
			}
			Assert.True(caption != null, "no dialog was shown");
			return caption;
		}

		public static T Get<T>(object o, string field)
		{
			for (Type t = o.GetType(); ; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (f != null)
					return (T)f.GetValue(o);
			}
		}

		public static object Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
				if (m != null)
					return m.Invoke(o, args);
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		public void Dispose()
		{
			App.Controller.Exit();
			Call(App, "runShutdown");
			Application.DoEvents();
			// Closes the window, so a later search by the window's title finds only a started program's.
			Control.Dispose();
			Directory.SetCurrentDirectory(oldDir);
			Directory.Delete(Dir, true);
		}
	}
}
