using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace Ixmeno.Windows
{
	/// <summary>
	/// Win32BaseWindow includes base functionality across all Win32 WinForm-built windows.
	/// </summary>
	public abstract class Win32BaseWindow : Window
	{
		/// <summary>
		/// Convert coordinates from window client space to screen space.
		/// </summary>
		public abstract Point ClientToScreen (Point p);


		/// <summary>
		/// Gets the Control object that represents the base of the actual screen.
		/// </summary>
		public abstract Control Control { get; }
		/// <summary>
		/// Get the handle of the window where this control belongs.
		/// </summary>
		public abstract IntPtr Handle { get; }
		/// <summary>
		/// Gets or sets whether this window is insied windowed mode.
		/// </summary>
		public abstract bool Windowed { get; set; }
		/// <summary>
		/// Gets or sets the state of the window.
		/// </summary>
		public abstract FormWindowState WindowState { get; set; }
		/// <summary>
		/// Gets or sets whether Paint messages are suppressed.
		/// </summary>
		public abstract bool SuppressPaint { get; set; }
	}
}
