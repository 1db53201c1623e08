/*
 * Adapts an existing WinForms control to the engine's window interface by forwarding its resize,
 * size-change and paint events, plus closing, activation and deactivation when the control is a
 * Form. When it is not a Form, the Form-only members fall back to defaults: empty caption, not
 * windowed, not maximized, Normal state, and a Close that does nothing. A minimized flag shared by
 * the handlers suppresses resize and activation notifications while the form is minimized. Size
 * and Location refer to the control's outer bounds, not its client area.
 */
using System;
using System.Windows.Forms;

using Ixmeno.Input;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Windows
{
	public class Win32ControlWindow : Win32BaseWindow
	{
		#region Constructors

		public Win32ControlWindow(Control control)
		{
			this.control = control;

			// form stays null for a control that is not a Form, which selects the fallbacks in the
			// Form-only members.
			if(control is Form)
			{
				this.form = (Form)control;
			}

			control.Resize += new EventHandler(onControlResized);
			control.SizeChanged += new EventHandler(onControlSizing);
			control.Paint += new PaintEventHandler(onControlPaint);

			if(form != null)
			{
				form.Closing += new System.ComponentModel.CancelEventHandler(onFormClosing);
				form.Closed += new EventHandler(onFormClosed);
				form.Activated += new EventHandler(onFormActivated);
				form.Deactivate += new EventHandler(onFormDeactivated);
			}
		}

		#endregion

		#region Polling

		/// <summary>
		/// Pumps pending Windows messages on the calling thread, which is how the forwarded events
		/// get raised.
		/// </summary>
		public override void HandleEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}

		#endregion

		#region Control methods

		public override void Close()
		{
			if(form != null)
			{
				form.Close();
			}
		}

		public override System.Drawing.Point ClientToScreen(System.Drawing.Point p)
		{
			return this.control.PointToScreen(p);
		}

		#endregion

		#region Properties

		public override bool Windowed
		{
			get
			{
				if(form != null)
				{
					return !(form.FormBorderStyle == FormBorderStyle.None);
				}
				else
				{
					return false;
				}
			}
			set
			{
				if(form != null)
				{
					// Switching windowed mode changes only the border style and leaves size and
					// position unchanged.
					if(value == false)
					{
						// switch to fullscreen
						form.FormBorderStyle = FormBorderStyle.None;
					}
					else
					{
						// switch to windowed
						form.FormBorderStyle = FormBorderStyle.FixedSingle;
						form.TopMost = false;
					}
				}
			}
		}

		public override System.Drawing.Size Size { get { return control.Size; } set { control.Size = value; } }
		public override System.Drawing.Point Location { get { return control.Location; } set { control.Location = value; } }
		public override string Caption
		{
			get
			{
				if(form != null)
				{
					return form.Text;
				}
				else
				{
					return "";
				}
			}
			set
			{
				if(form != null)
				{
					form.Text = value;
				}
			}
		}
		public override bool Maximized
		{
			get
			{
				if(form != null)
				{
					return !(form.WindowState != FormWindowState.Maximized);
				}
				else
				{
					return false;
				}
			}
			set
			{
				if(form != null)
				{
					if(value == true)
					{
						form.WindowState = FormWindowState.Maximized;
					}
					else
					{
						form.WindowState = FormWindowState.Normal;
					}
				}
			}
		}
		public override IntPtr Handle { get { return control.Handle; } }
		public Form Form { get { return this.form; } }
		public override Control Control { get { return control; } }
		public override FormWindowState WindowState { get { if(form != null) { return form.WindowState; } else { return FormWindowState.Normal; } } set { if(form != null) { form.WindowState = value; } } }
		public override bool SuppressPaint { get { return this.suppressPaint; } set { suppressPaint = value; } }

		#endregion

		#region Debug methods

		public override string GetDebugText()
		{
			System.Text.StringBuilder g = new System.Text.StringBuilder("");
			g.Append(this.GetType().Name + "\n");
			g.Append("  position: " + new IntRect(control.Location, control.Size) + "\n");
			g.Append("  client size: " + control.ClientSize + "\n");
			g.Append("  control type: " + control.GetType().Name + "\n");
			return g.ToString();
		}

		#endregion

		#region Private members

		private Control control;
		private Form form;

		private void onControlResized(object sender, EventArgs e)
		{
			// The first Resize seen while minimized raises Minimized once. The next Resize while
			// the flag is set clears it and raises Restored, whatever the current window state.
			if(form != null && form.WindowState == FormWindowState.Minimized && this.formMinimized == false)
			{
				this.formMinimized = true;
				this.invokeMinimized();
			}
			else if(this.formMinimized == true)
			{
				this.formMinimized = false;
				this.invokeRestored();
			}

			// Resized is not forwarded while minimized.
			if(!this.formMinimized)
			{
				this.invokeResized();
			}
		}

		private void onFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A true result from the closing handlers cancels the close and keeps the form open.
			e.Cancel = this.invokeClosing();
		}

		private void onFormClosed(object sender, EventArgs e)
		{
			this.invokeClosed();
		}

		private void onFormActivated(object sender, EventArgs e)
		{
			if(!this.formMinimized)
			{
				this.invokeActivated();
			}
		}

		private void onFormDeactivated(object sender, EventArgs e)
		{
			if(!this.formMinimized)
			{
				this.invokeDeactivated();
			}
		}

		private void onControlSizing(object sender, EventArgs e)
		{
			// Invalidating forces a repaint, so the painting handlers see the new size.
			this.invokeSizing();
			control.Invalidate();
		}

		private void onControlPaint(object sender, PaintEventArgs e)
		{
			// While SuppressPaint is set, paint events are swallowed and the clip rectangle is not
			// forwarded.
			if(!suppressPaint)
			{
				this.invokePainting(e.ClipRectangle);
			}
		}

		/// <summary>
		/// Tracks the minimized state between events for the resize and activation handlers.
		/// </summary>
		private bool formMinimized = false;

		bool suppressPaint = false;

		private object doEventsSyncRoot = new object();

		#endregion
	}
}
