/*
 * Runs a StandardApplication subclass in a temporary working directory that holds its settings
 * files and a cursor image. TestApp reads its settings from fixed relative file names, counts
 * frames and exits on the third, so Run returns and the saved settings can be read back. BadApp
 * fails during construction, which feeds the error-handling path that writes error.txt. Dispose
 * returns to the old directory and deletes the temporary one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ixmeno.Application;
using Ixmeno.Application.Templates;
using Ixmeno.Factories;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using Xunit;

namespace Ixmeno.Win32.Tests
{
	public class StandardApplicationTests : IDisposable
	{
		class TestApp : StandardApplication
		{
			public int Frames;

			public TestApp() : base(false) {}
			/// <summary>
			/// Relative paths resolve against the working directory the constructor sets.
			/// </summary>
			protected override string getAppSettingsPath() { return "Settings.txt"; }
			protected override string getGuiSettingsPath() { return "Gui.txt"; }
			protected override string getWindowCaption() { return "test"; }
			protected override void draw(Controller con, StateMethodInvoker drawParent)
			{
				base.draw(con, drawParent);
				// Exits after three frames so Run returns on its own.
				if(++Frames == 3)
					con.Exit();
			}
			/// <summary>
			/// Exposes the protected handler so a test can call it directly.
			/// </summary>
			public static void Handle(Exception e) { handleException(e, Platform.Unspecified); }
		}

		class BadApp : TestApp
		{
			/// <summary>
			/// Throwing while the clock is created makes the constructor fail.
			/// </summary>
			protected override void createClock() { throw new InvalidOperationException("no clock"); }
		}

		readonly string oldDir = Directory.GetCurrentDirectory();
		/// <summary>
		/// A fresh random folder name keeps each test instance's files apart.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public StandardApplicationTests()
		{
			Directory.CreateDirectory(dir);
			// Every relative file the app reads or writes lands in this folder.
			Directory.SetCurrentDirectory(dir);
			File.WriteAllText("Settings.txt", "Display { Window { Location { X = 0; Y = 0; } Size { Width = 320; Height = 240; } Maximized = False; } Windowed = True; }\nDebugMode = None;\n");
			// The GUI settings name a font and a cursor picture loaded from cursor.png.
			File.WriteAllText("Gui.txt", "DefaultFont { Name = \"Arial\"; Size = 9; Style = Regular; }\nDefaultCursor { Picture { Texture = \"cursor.png\"; } HotSpot { X = 1; Y = 1; } }\n");
			// A blank 4×4 PNG is written so the cursor texture has a file to load.
			using(Bitmap cursor = new Bitmap(4, 4))
				cursor.Save("cursor.png", System.Drawing.Imaging.ImageFormat.Png);
		}

		public void Dispose()
		{
			// Switches back first, since Windows will not delete a process's current directory.
			Directory.SetCurrentDirectory(oldDir);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void RunsUntilExitAndSavesDisplaySettings()
		{
			TestApp app = new TestApp();
			// The size set before Run is what the app saves back to the settings file.
			app.Window.Size = new Size(300, 200);
			app.Run(false);
			Assert.Equal(3, app.Frames);
			TreeFile settings = new TreeFile("Settings.txt");
			settings.Serializer = Serializer.Default;
			Assert.Equal(new Size(300, 200), settings.Read<Size>("Display/Window/Size"));
			// Windowed comes through from the settings file into the saved copy.
			Assert.True(settings.Read<bool>("Display/Windowed"));
		}

		[Fact]
		public void ConstructorErrorGoesToErrorTxt()
		{
			Exception e = Assert.Throws<InvalidOperationException>(() => new BadApp());
			Timer closer = new Timer { Interval = 100 };
			// Closes any open error box every 100 ms so the handler call can return.
			closer.Tick += (s, a) => { foreach(Form f in System.Windows.Forms.Application.OpenForms.OfType<DorsaTor.ErrorBox>().ToArray()) f.Close(); };
			closer.Start();
			TestApp.Handle(e);
			closer.Stop();
			// The error text, with the exception message, goes to error.txt in the working
			// directory.
			Assert.Contains("no clock", File.ReadAllText("error.txt"));
		}
	}
}
