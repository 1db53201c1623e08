/*
 * An abstract application base that builds its devices, settings files, factories and controller
 * in its constructor, runs one controller loop from an initial state, then tears the devices down.
 * The constructor calls createProject, and each step fills public fields that later steps read, so
 * the order matters: the settings files need the serializer, the display needs the window, and the
 * controller needs almost everything. Run calls runGame, which writes window, display and debug
 * settings back to the app settings file when the loop returns, and then runShutdown. Subclasses
 * supply the settings paths and caption, and may override any creation step.
 */
using System;
using System.Drawing;
using System.IO;
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Factories;
using Ixmeno.Gui;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Ixmeno.Network;
using Ixmeno.Serialization;
using Ixmeno.Time;
using Ixmeno.TreeData;
using Ixmeno.Windows;

namespace Ixmeno.Application.Templates
{
	public abstract class StandardApplication : State, IVolumeController
	{
		/// <summary>
		/// Set by runGame, so a second call on the same instance throws instead of starting another
		/// loop.
		/// </summary>
		protected bool ran = false;

		public AbsolutePath InitWorkingDirectory;
		public DeviceFactory DeviceFactory;
		public Window Window;
		public Display Display;
		public Mouse Mouse;
		public Keyboard Keyboard;
		public Clock Clock;
		public Squawker Squawker;
		public CursorManager CursorManager;
		public ITextureFactory TextureFactory;
		public ISoundFactory SoundFactory;
		public GuiFactory GuiSerializer;
		public FontRenderer DefaultFont;
		public Cursor DefaultCursor;
		public Serializer Serializer;
		public Controller Controller;

		public string AppPath;
		public TreeFile AppSettingsFile;
		public TreeFile GuiSettingsFile;
		
		protected abstract string getAppSettingsPath();
		protected abstract string getGuiSettingsPath();
		protected abstract string getWindowCaption();

		/// <summary>
		/// In debug mode a failure in createProject propagates with no cleanup. Otherwise
		/// runShutdown releases whatever devices were already created, and its own errors are
		/// swallowed so the original exception is the one that escapes.
		/// </summary>
		protected StandardApplication(bool debug) : base()
		{
			if (debug)
			{
				createProject();
				return;
			}
			try
			{
				createProject();
			}
			catch
			{
				try
				{
					runShutdown();
				}
				// ReSharper disable once EmptyGeneralCatchClause
				catch
				{
					
				}
				// A bare throw rethrows the caught exception with its stack trace intact.
				throw;
			}
		}
		/// <summary>
		/// In debug mode runShutdown runs only if runGame returns normally. Otherwise runShutdown
		/// always runs. A shutdown error is dropped when runGame already threw, so the game's
		/// exception wins, but it propagates when runGame succeeded.
		/// </summary>
		public virtual void Run(bool debug)
		{
			if (debug)
			{
				runGame();
				runShutdown();
				return;
			}
			bool exceptionOccurred = false;
			try
			{
				try
				{
					runGame();
				}
				catch
				{
					exceptionOccurred = true;
					throw;
				}
			}
			finally
			{
				try
				{
					runShutdown();
				}
				catch
				{
					if (!exceptionOccurred)
						throw;
				}
			}
		}
		public void RestoreWorkingDirectory()
		{
			// Returns the process to the directory captured at the start of createProject.
			Directory.SetCurrentDirectory((string)InitWorkingDirectory);
		}

		/// <summary>
		/// Reachable only through the interface. The instance passes itself to GuiFactory in
		/// createFactories, so the GUI volume comes from getGuiVolume.
		/// </summary>
		double IVolumeController.Volume
		{
			get { return getGuiVolume(); }
		}

		protected virtual void runGame()
		{
			if (ran)
				throw new InvalidOperationException(
					"Any particular application instance may not be run more than once.");
			
			ran = true;
			GC.Collect();
			// saveSettings runs only if Controller.Run returns normally; if the loop throws,
			// nothing is saved.
			Controller.Run(
				getInitState());
			saveSettings();
		}
		/// <summary>
		/// The null checks let this run after a createProject that failed part way, when later
		/// fields are still unset.
		/// </summary>
		protected virtual void runShutdown()
		{
			if (Window != null)
				Window.Close();
			if (Display != null)
				Display.Dispose();
			if (Squawker != null)
				Squawker.Dispose();
			if (Mouse != null)
				Mouse.Dispose();
			if (Keyboard != null)
				Keyboard.Dispose();
			if (Clock != null)
				Clock.Dispose();
		}

		protected virtual void createProject()
		{
			// Captured before any later step can change the current directory.
			InitWorkingDirectory = new AbsolutePath(".");
			getAppPath();
			createDeviceFactory();
			createSerializer();
			createAppSettingsFile();
			createGuiSettingsFile();
			createWindow();
			createDisplay();
			createMouse();
			createKeyboard();
			createClock();
			createSquawker();
			createFactories();
			// Must follow createFactories and come before createDefaultFont and
			// createDefaultCursor, which read objects through the serializer.
			registerCustomSerializers();
			loadImages();
			createDefaultFont();
			createDefaultCursor();
			createCursorManager();
			createController();
		}
		protected void getAppPath()
		{
			AppPath = Directory.GetCurrentDirectory();
		}
		protected virtual void createDeviceFactory()
		{
			DeviceFactory = DeviceFactory.CurrentPlatform;
		}
		protected virtual void createSerializer()
		{
			Serializer = Serializer.Default;
		}
		protected virtual void createAppSettingsFile()
		{
			AppSettingsFile = new TreeFile(getAppSettingsPath());
			AppSettingsFile.Serializer = Serializer;
		}
		protected virtual void createGuiSettingsFile()
		{
			GuiSettingsFile = new TreeFile(getGuiSettingsPath());
			GuiSettingsFile.Serializer = Serializer;
		}
		protected virtual void createWindow()
		{
			// These keys are the same ones saveSettings writes, so the window reopens with its
			// last stored placement.
			Window = DeviceFactory.CreateWindow(
				getWindowCaption(),
				AppSettingsFile.Read<Point>("Display/Window/Location"),
				AppSettingsFile.Read<Size>("Display/Window/Size"),
				AppSettingsFile.Read<bool>("Display/Window/Maximized"),
				true,
				getWindowIcon());
		}
		protected virtual string getWindowIcon()
		{
			return "";
		}
		/// <summary>
		/// Mirrors the five Display/ keys that saveSettings writes and is read back as one node by
		/// createDisplay.
		/// </summary>
		[AutoSerializable]
		private struct DisplaySettings
		{
			[Serial]
			[Optional(false)]
			public bool Windowed;

			[Serial]
			[Optional]
			public ScreenMode FullscreenMode;

			[Serial]
			[Optional(false)]
			public bool VerticalSync;

			[Serial]
			[Optional(AntialiasMode.None)]
			public AntialiasMode AntialiasMode;

			[Serial]
			[Optional(0)]
			public int Adapter;
		}
		protected virtual void createDisplay()
		{
			var data = AppSettingsFile.Read<DisplaySettings>("Display");
			Display = DeviceFactory.CreateDisplay(
				Window,
				data.Windowed,
				data.FullscreenMode,
				data.VerticalSync,
				data.AntialiasMode,
				data.Adapter,
				false);
		}
		protected virtual void createFactories()
		{
			TextureFactory = new TextureFactory(Display);
			SoundFactory = new SoundFactory(Squawker);
			GuiSerializer = new GuiFactory(Display, Mouse, Keyboard, Clock, CursorManager, Squawker, this);
		}
		protected virtual void registerCustomSerializers()
		{
			Serializer.RegisterCustomSerializer(TextureFactory);
			Serializer.RegisterCustomSerializer(SoundFactory);
			Serializer.RegisterCustomSerializer(GuiSerializer);

			// TextureFactory is registered once per deserializer interface. Each cast selects
			// which RegisterCustomDeserializer overload is used.
			Serializer.RegisterCustomDeserializer((IGenericDeserializer)TextureFactory);
			Serializer.RegisterCustomDeserializer((IXmlDeserializer)TextureFactory);
			Serializer.RegisterCustomDeserializer((ITreeDeserializer)TextureFactory);
			Serializer.RegisterCustomDeserializer(SoundFactory);
			Serializer.RegisterCustomDeserializer(GuiSerializer);
		}
		protected virtual void loadImages() { }
		protected virtual void createDefaultFont()
		{
			// The font deserializer has to be registered before the DefaultFont read below, since
			// that read deserializes a FontRenderer.
			Serializer.RegisterCustomDeserializer(
				FontRenderer.CreateDeserializer(Display, true));
			DefaultFont = GuiSettingsFile.Read<FontRenderer>("DefaultFont");
		}
		protected virtual void createMouse()
		{
			Mouse = DeviceFactory.CreateMouse(Window, getHideCursor());
		}
		protected virtual void createKeyboard()
		{
			Keyboard = DeviceFactory.CreateKeyboard(Window);
		}
		protected virtual void createClock()
		{
			Clock = DeviceFactory.CreateClock();
		}
		protected virtual void createSquawker()
		{
			Squawker = DeviceFactory.CreateSquawker(Window);
		}
		protected virtual void createDefaultCursor()
		{
			// Read before createCursorManager, which wraps this cursor.
			DefaultCursor = GuiSettingsFile.Read<Cursor>("DefaultCursor");
		}
		protected virtual void createCursorManager()
		{
			CursorManager = new CursorManager(DefaultCursor);
		}
		protected virtual void createController()
		{
			// default(Messenger) passes the type's default value. DebugMode round-trips: it is
			// read here and written back by saveSettings.
			Controller = new Controller(
				Window, Display, Squawker, Mouse, Keyboard, Clock, default(Messenger), CursorManager, DefaultFont, DefaultCursor,
				AppSettingsFile.Read<DebugMode>("DebugMode"),
				getUpdateInterval(),
				getUpdateResetThreshold(),
				getAutoPause());
		}
		protected virtual IState getInitState()
		{
			return this;
		}
		/// <summary>
		/// Integer division gives 33, not 33.33.
		/// </summary>
		protected virtual int getUpdateInterval() { return 1000 / 30; }
		protected virtual int getUpdateResetThreshold() { return 1000; }
		protected virtual bool getAutoPause() { return true; }
		protected virtual bool getHideCursor() { return true; }
		protected virtual double getGuiVolume() { return 1; }

		/// <summary>
		/// Window geometry is saved only when the display is windowed or was never created. This
		/// way a fullscreen session does not overwrite the stored windowed placement. The Display/
		/// keys match the fields of DisplaySettings.
		/// </summary>
		protected virtual void saveSettings()
		{
			if (AppSettingsFile != null)
			{
				if (Window != null)
				{
					if (Display == null || Display.Windowed)
					{
						AppSettingsFile.Write("Display/Window/Location", Window.Location);
						AppSettingsFile.Write("Display/Window/Size", Window.Size);
						AppSettingsFile.Write("Display/Window/Maximized", Window.Maximized);
					}
				}
				if (Display != null)
				{
					AppSettingsFile.Write("Display/Windowed", Display.Windowed);
					AppSettingsFile.Write("Display/FullscreenMode", Display.FullscreenMode);
					AppSettingsFile.Write("Display/VerticalSync", Display.VerticalSync);
					AppSettingsFile.Write("Display/AntialiasMode", Display.AntialiasMode);
					AppSettingsFile.Write("Display/Adapter", Display.Adapter);
				}
				if (Controller != null)
				{
					AppSettingsFile.Write("DebugMode", Controller.DebugMode);
				}
				AppSettingsFile.Save();
			}
		}
		/// <summary>
		/// Checks the Keyboard field, not the con argument; Escape ends the controller loop.
		/// </summary>
		protected override void input(Controller con, StateMethodInvoker inputParent)
		{
			if (Keyboard.KeyWasPressed(Key.Escape))
				Controller.Exit();
		}
		protected override void draw(Controller con, StateMethodInvoker drawParent)
		{
			Display.Clear();
		}
		/// <summary>
		/// Writes the exception text to error.txt in the current directory, replacing any earlier
		/// file, and then shows the platform error box.
		/// </summary>
		protected static void handleException(Exception e, Platform p)
		{
			var output = new StreamWriter("error.txt");
			output.Write(e);
			output.Close();
			GC.Collect();
			DeviceFactory.ShowErrorBox(e, p);
		}
	}
}
