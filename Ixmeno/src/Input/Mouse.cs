using Ixmeno.Geometry.Dim2;
using System.Drawing;

namespace Ixmeno.Input
{
	/// <summary>Class for mouse input.</summary>
	public abstract class Mouse : System.IDisposable
	{
		/// <summary>Checks the mouse state and adjusts what buttons are down, was down, etc.</summary>
		public abstract void Poll();
		
		/// <summary>Tells whether a button is currently down or not.</summary>
		public abstract bool ButtonIsDown(MouseButton b);
		/// <summary>Tells whether a button has been down or not since the mouse has been polled.</summary>
		public abstract bool ButtonWasDown(MouseButton b);
		/// <summary>Tells whether a button has been pressed (made the transition from up to down) since the mouse has been polled.</summary>
		public abstract bool ButtonWasPressed(MouseButton b);
		/// <summary>Tells whether a button has been release (made the transition from down to up) since the mouse has been polled.</summary>
		public abstract bool ButtonWasReleased(MouseButton b);
		
		/// <summary>Gives or sets the current position of the mouse's cursor.</summary>
		/// <remarks>Be sure to give this position relative to the client rectangle.</remarks>
		public abstract Point Location { get; set; }
		/// <summary>Gives or sets the location of the mouse cursor, in screen space.</summary>
		public abstract Point ScreenLocation { get; set; }
		/// <summary>Gives the displacement of the mouse cursor since the time of the last poll.</summary>
		public abstract Point RelativePos { get; }
		/// <summary>Gives the mouse wheel position change.</summary>
		public abstract int RelativeWheelPos { get; }
		
		/// <summary>Traps the mouse within the client rectangle.</summary>
		public abstract void Trap();
		/// <summary>Traps the mouse within an area of the screen.</summary>
		public abstract void Trap(IntRect area);
		/// <summary>Releases the mouse if it has been trapped within the client rectangle.</summary>
		public abstract void Untrap();
		
		/// <summary>Gives or sets whether the cursor is hidden or not.</summary>
		public abstract bool HideCursor { get; set; }
		
		/// <summary>Provides a debug string that identifies this mouse.</summary>
		public abstract string GetDebugText();

		/// <summary>Disposes of the mouse.</summary>
		public virtual void Dispose()
		{
		}
	}
}
