/*
 * Starts the game application: Main builds an App and runs it, and any exception thrown while
 * building or running it goes to handleException. The constructor loads the string table and
 * settings, reads an optional framesleep argument and installs the default GUI renderer. It also
 * creates the Assets state, which getInitState returns as the first state, plus WASD and arrow-key
 * character controllers. StartGame and StartEditor switch the controller's state stack to a game,
 * and StartEditor pushes the editor above a paused game.
 */
using System;
using Ixmeno;
using Ixmeno.Application;
using Ixmeno.Application.Templates;
using DorsaTor;
using DorsaTor.CommandLine;
using Ixmeno.Gui;
using Ixmeno.Input;
using Ixmeno.TreeData;
using Ixmeno.Geometry.Dim2;
using Caves.Game;
using Caves.Game.Characters;

namespace Caves
{
	class App : StandardApplication
	{
		public readonly StringTable Strings;
		public Settings Settings;
		public readonly Assets Assets;
		public KeyboardCharacterController WASDCharacterController;
		
		public KeyboardCharacterController ArrowkeysCharacterController;

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				App app = new App(args, false);
				app.Run(false);
			}
			catch(Exception e)
			{
				handleException(e, Ixmeno.Factories.Platform.Unspecified);
			}
		}

		private App(string[] args, bool debug) : base(debug)
		{
			IDataFile data;
			data = new TreeFile("Data\\Strings.txt");
			this.Strings = data.Read<StringTable>("");
			
			// The caption is built here from the loaded string table, so Strings must be read
			// before this line.
			Window.Caption = Strings.Window.Caption + " (" + Constants.Version + ")";
			
			this.Settings = ((IDataFile)AppSettingsFile).Read<Settings>("");

			#region commandline argument

			ArgumentList arguments = new ArgumentList(args);
			if(arguments.Contains("framesleep"))
			{
				Argument arg = arguments["framesleep"];
				if(arg.HasValue)
				{
					// A non-numeric value makes int.Parse throw, and Main catches that exception.
					Controller.FrameSleep = int.Parse(arg.Value);
				}
				else
				{
					// A framesleep flag given without a value is treated as an error rather than
					// ignored.
					throw new ArgumentParseException("The command-line argument \"framesleep\" was specified without a value.");
				}
			}

			#endregion
			Control.DefaultGuiRenderer = new SlidefadeGuiRenderer(Display, Clock, Vector.Empty, 0, 100, 0);
			
			this.Assets = new Assets(this);
			
			this.WASDCharacterController = new KeyboardCharacterController(this, Key.A, Key.D, Key.W);
			this.ArrowkeysCharacterController = new KeyboardCharacterController(this, Key.Left, Key.Right, Key.Up);
		}

		public void StartGame(Game.Game game)
		{
			Controller.SetState(game);
			GC.Collect();
		}

		public void StartEditor()
		{
			Game.Game game = new Game.Game(this);
			StartEditor(game);
			GC.Collect();
		}

		public void StartEditor(Game.Game game)
		{
			// The game stays as the base state beneath the editor and is paused so it does not
			// advance while being edited; SetState must come before PushState so the editor ends
			// up on top.
			game.Paused = true;
			Assets.Editor.SetGame(game);
			Controller.SetState(game);
			Controller.PushState(Assets.Editor);
			GC.Collect();
		}

		public void HandleException(Exception e)
		{
			handleException(e, Ixmeno.Factories.Platform.Unspecified);
		}

		#region StandardApplication Overrides

		protected override void saveSettings()
		{
			// Settings are written to the app settings file before the base class saves its own.
			AppSettingsFile.Write("", Settings);
			base.saveSettings();
		}

		protected override string getAppSettingsPath()
		{
			return "Settings.txt";
		}

		protected override string getGuiSettingsPath()
		{
			return "Data\\Gui.txt";
		}

		protected override string getWindowIcon()
		{
			return null;
		}

		protected override string getWindowCaption()
		{
			return "";
		}

		protected override void createDefaultCursor()
		{
			DefaultCursor = null;
		}

		protected override bool getHideCursor()
		{
			return false;
		}

		protected override IState getInitState()
		{
			return Assets;
		}

		protected override double getGuiVolume()
		{
			return Constants.GetVolumeFactor(Settings.SfxVolume);
		}

		#endregion
	}
}
