using System;
using System.Text;
using Ixmeno.Windows;
using Ixmeno.Geometry.Dim2;
using Microsoft.DirectX.DirectInput;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Input
{
	/// <summary>
	/// DirectInput mouse behind the Mouse interface. Call Poll once per frame; every button,
	/// position and wheel query reads the state that Poll last captured.
	/// </summary>
	public class Win32Mouse : Mouse
	{
		/// <summary>
		/// DirectInput sets the high bit of a button byte while that button is held, so only bit
		/// 128 is tested.
		/// </summary>
		const byte BUTTON_DOWN = 128;

		// our management stuff
		Win32BaseWindow window;
		Device dev;
		bool hideCursor;

		// state for the mouse
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "MouseState is a struct")]
		MouseState    ms;
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "MouseState is a struct")]
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "MouseState is a struct")]
		MouseState    lastMs;
		/// <summary>
		/// loc and sloc are kept in step: the Location and ScreenLocation setters each update both.
		/// </summary>
		Point         loc;    // mouse (window) coords
		Point         sloc;   // mouse (screen) coords
		bool          hidden;
		/// <summary>
		/// Clip rectangle to restore on Untrap, captured before the first Trap changes it.
		/// </summary>
		IntRect       untrapArea;
		bool          trapped;

		#region Constructors
		/// <summary>
		/// Create an instance of Win32Mouse, the Windows DirectInput implementation of the Mouse interface.
		/// </summary>
		/// <param name="window">The window to be a part of.</param>
		/// <param name="hideCursor">Whether to hide the cursor when in the client area of the window.</param>
		public Win32Mouse (Win32BaseWindow window, bool hideCursor)
		{
			this.window = window;
			this.hideCursor = hideCursor;
			
			// We can't just wrap Cursor.Clip, because accessing it from outside the main thread wreaks havoc.
			untrapArea = (IntRect)Cursor.Clip;

			dev = new Device(SystemGuid.Mouse);
			// The device is acquired once here and never reacquired, so Poll assumes it stays
			// usable.
			dev.Acquire();
		}
		~Win32Mouse ()
		{
			Dispose();
		}
		#endregion
		#region Methods (implementing Mouse)
		/// <summary>
		/// Updates the current state of the mouse.
		/// </summary>
		public override void Poll ()
		{
			// lastMs must be saved before ms is overwritten, or pressed and released edges can
			// never be seen.
			lastMs = ms;
			if (window.Control.Focused) {
				ms = dev.CurrentMouseState;
			} else {
				// An unfocused window reads as all buttons up and zero movement. A release that
				// happens while unfocused therefore still shows up once.
				ms = new MouseState();
			}
			sloc = Cursor.Position;
			loc = window.Control.PointToClient(sloc);

			if (hideCursor) {
				// hide the mouse
				if (loc.X >= 0 && loc.X < window.Size.Width && loc.Y >= 0 && loc.Y < window.Size.Height) {
					// Cursor.Hide and Cursor.Show keep a count, so each is called only when hidden
					// changes to keep the count balanced.
					if (!hidden) {
						Cursor.Hide();
						hidden = true;
					}
				} else {
					if (hidden) {
						Cursor.Show();
						hidden = false;
					}
				}
			} else {
				// show the mouse again once it leaves the window
				if (loc.X < 0 || loc.X >= window.Size.Width || loc.Y < 0 || loc.Y >= window.Size.Height) {
					if (hidden) {
						// Cursor.Show is called repeatedly to undo any stacked hide count left
						// over once hiding is turned off.
						for (int i = 0; i < 1000; i++) {
							Cursor.Show();
						}
						hidden = false;
					}
				}
			}
		}

		/// <summary>
		/// Gets whether the specified mouse button is currently down.
		/// </summary>
		public override bool ButtonIsDown (MouseButton b)
		{
			// Throws NotImplementedException for any button other than Left, Right or Middle.
			if (ms.GetMouseButtons() != null && (ms.GetMouseButtons()[buttonsToIndex(b)] & BUTTON_DOWN) != 0) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gets whether the specified mouse button was down in the last polled state.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "I handled this case (lastMs.GetButtons() != null)")]
		public override bool ButtonWasDown (MouseButton b)
		{
			// Before the second Poll, lastMs is a default MouseState with no button array, so this
			// case reads as not down.
			if (lastMs.GetMouseButtons() != null && (lastMs.GetMouseButtons()[buttonsToIndex(b)] & BUTTON_DOWN) != 0) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gets whether the specified mouse button was just pressed in the last polled state.
		/// </summary>
		public override bool ButtonWasPressed (MouseButton b)
		{
			// True for exactly one poll, the one where the button first reads down.
			return (ButtonIsDown(b) && !ButtonWasDown(b));
		}
		/// <summary>
		/// Gets whether the specified mouse button was just released in the last polled state.
		/// </summary>
		public override bool ButtonWasReleased (MouseButton b)
		{
			return (!ButtonIsDown(b) && ButtonWasDown(b));
		}

		/// <summary>
		/// Traps the mouse inside the area of the window.
		/// </summary>
		public override void Trap ()
		{
			Trap(new IntRect(new Point(0, 0), window.Size));
		}
		/// <summary>
		/// Traps the mouse inside the specified rectangle inside the occupied area of the window.
		/// </summary>
		public override void Trap (IntRect area)
		{
			// The current clip is saved only on the first Trap since the last Untrap, so Untrap
			// restores the area that was in effect before trapping.
			if (!trapped) {
				untrapArea = (IntRect)Cursor.Clip;
				trapped = true;
			}

			// The area is given in client coordinates and converted to screen coordinates, which
			// Cursor.Clip expects.
			area.Location = window.ClientToScreen(area.Location);
			Cursor.Clip = (Rectangle)area;
		}
		/// <summary>
		/// Untraps the mouse if it has been trapped.
		/// </summary>
		public override void Untrap ()
		{
			Cursor.Clip = (Rectangle)untrapArea;
			trapped = false;
		}
		#endregion
		#region Properties (implementing Mouse)
		/// <summary>
		/// Gets or sets the location of the mouse relative to the window.
		/// </summary>
		/// <remarks>
		/// When setting, this will move the mouse to the specified location
		/// relative to the upper-left corner of the window.
		/// </remarks>
		public override Point Location
		{
			get { return loc; }
			set
			{
				Cursor.Position = window.Control.PointToScreen(value);
				loc = value;
				// The stored screen location is computed from the point, not read back from
				// Cursor.Position, so it can differ if the system clamps the cursor.
				sloc = window.Control.PointToScreen(value);
			}
		}
		/// <summary>
		/// Gets or sets the location of the mouse relative to the screen.
		/// </summary>
		/// <remarks>
		/// When setting, this will move the mouse to the specified location
		/// relative to the upper-left corner of the screen.
		/// </remarks>
		public override Point ScreenLocation
		{
			get { return sloc; }
			set
			{
				Cursor.Position = value;
				sloc = value;
				loc = window.Control.PointToClient(value);
			}
		}
		/// <summary>
		/// Gets the position of the mouse relative to its position when last polled.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Point is a struct")]
		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "no, ArgumentNullException is a valid possibility here")]
		public override Point RelativePos
		{
			// These values are the motion since the previous device read, not a position.
			get { return new Point(ms.X, ms.Y); }
		}
		/// <summary>
		/// Gets the position of the mouse's scrollwheel relative to its position when last polled.
		/// </summary>
		public override int RelativeWheelPos
		{
			get { return ms.Z; }
		}

		/// <summary>
		/// Gets or sets whether to hide the cursor when it is inside the client area of the window.
		/// </summary>
		public override bool HideCursor
		{
			get { return hideCursor; }
			set
			{
				hideCursor = value;
			}
		}
		#endregion
		#region Miscellaneous
		/// <summary>
		/// Gets a string of debugging text which describes the mouse and its state.
		/// </summary>
		public override string GetDebugText ()
		{
			StringBuilder str = new StringBuilder("");

			str.Append(GetType().Name + "\n");
			str.Append("  position: " + Location + "\n");
			str.Append("  state: " + ButtonIsDown(MouseButton.Left) + " " + ButtonIsDown(MouseButton.Right) + " " + ButtonIsDown(MouseButton.Middle) + "\n");

			return str.ToString();
		}
		/// <summary>
		/// Convert MouseButton to its Win32 (DirectInput) equivilent.
		/// </summary>
		static int buttonsToIndex (MouseButton b)
		{
			switch (b) {
				case MouseButton.Left:
					return 0;
				case MouseButton.Right:
					return 1;
				case MouseButton.Middle:
					return 2;
				default:
					throw new NotImplementedException("Unable to convert button '" + b + "' to its DirectInput equivilent.");
			}
		}

		/// <summary>
		/// Closes this mouse, releasing any resources associate with it.
		/// </summary>
		public override void Dispose ()
		{
			// Dispose does not guard against a second call; a constructor that threw leaves no device.
			if (dev != null)
				dev.Dispose();

			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
