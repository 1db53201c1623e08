/*
 * Creates and owns a top-level WinForms form and forwards its resize, closing, activation,
 * size-change and paint events to the base window's notifications. A ScreensaverFilter registered
 * with the application's message loop blocks the screensaver and monitor power-off while messages
 * are pumped. The resizable flag chosen at construction sets the border style, both at the start
 * and whenever windowed mode is restored. Size reads and sets the client area, so the drawable
 * region matches the requested size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Ixmeno.Geometry.Dim2;
using Ixmeno.Input;

namespace Ixmeno.Windows
{
	internal class ScreensaverFilter : IMessageFilter
	{
		public bool PreFilterMessage(ref Message m)
		{
			// Swallows the screensaver and monitor power-off system commands. Setting a zero
			// result and returning true stops the message from being dispatched; every other
			// message passes through.
			if(m.Msg == WM_SYSCOMMAND)
			{
				if(m.WParam.ToInt32() == SC_SCREENSAVE || m.WParam.ToInt32() == SC_MONITORPOWER)
				{
					m.Result = new System.IntPtr(0);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Standard Win32 values for WM_SYSCOMMAND and its screensaver and monitor-power commands.
		/// </summary>
		const int WM_SYSCOMMAND = 0x0112;
		const int SC_SCREENSAVE	= 0xF140;
		const int SC_MONITORPOWER = 0xF170;
	}

	public class Win32Window : Win32BaseWindow
	{
		#region Constructors

		public Win32Window(string caption, System.Drawing.Point location, System.Drawing.Size size, bool maximized, bool resizable, string iconFile)
		{
			this.resizable = resizable;

			form = new Form();
			// A manual start position makes the form honour the given location instead of one
			// chosen by the system.
			form.StartPosition = FormStartPosition.Manual;
			form.Text = caption;
			form.BackColor = System.Drawing.Color.Black;
			form.Location = location;
			form.ClientSize = size;
			form.MinimumSize = new System.Drawing.Size(100, 100);
			form.FormBorderStyle = resizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
			form.MaximizeBox = resizable;
			form.AutoScaleMode = AutoScaleMode.None;
			// A maximized request is ignored unless the window is resizable.
			form.WindowState = (maximized && resizable) ? FormWindowState.Maximized : FormWindowState.Normal;
			if(iconFile != null && iconFile != "")
			{
				form.Icon = new System.Drawing.Icon(iconFile);
			}
			// Handlers are attached after Show, so events raised during Show itself reach none of
			// them.
			form.Show();

			form.Resize += new EventHandler(onFormResized);
			form.Closing += new System.ComponentModel.CancelEventHandler(onFormClosing);
			form.Closed += new EventHandler(onFormClosed);
			form.Activated += new EventHandler(onFormActivated);
			form.Deactivate += new EventHandler(onFormDeactivated);
			form.SizeChanged += new EventHandler(onFormSizing);
			form.Paint += new PaintEventHandler(onFormPainting);

			// Each constructed window registers another filter instance with the application.
			System.Windows.Forms.Application.AddMessageFilter(new ScreensaverFilter());
		}

		#endregion

		#region Destructor

		~Win32Window()
		{
			form.Close();
		}

		#endregion

		#region Polling

		public override void HandleEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}

		#endregion

		#region Control methods

		public override void Close()
		{
			// Unsubscribing first means the close below is not offered to the closing handlers for
			// cancellation and does not raise Closed through this class. Removing with new
			// delegates works because delegates compare equal by target and method.
			form.Resize -= new EventHandler(onFormResized);
			form.Closing -= new System.ComponentModel.CancelEventHandler(onFormClosing);
			form.Closed -= new EventHandler(onFormClosed);
			form.Activated -= new EventHandler(onFormActivated);
			form.Deactivate -= new EventHandler(onFormDeactivated);
			form.SizeChanged -= new EventHandler(onFormSizing);
			form.Paint -= new PaintEventHandler(onFormPainting);
			form.Close();
		}

		public override System.Drawing.Point ClientToScreen(System.Drawing.Point p)
		{
			return this.form.PointToScreen(p);
		}

		#endregion

		#region Properties

		public override bool Windowed
		{
			get
			{
				return !(form.FormBorderStyle == FormBorderStyle.None);
			}
			set
			{
				if(value == false)
				{
					// switch to fullscreen
					this.form.FormBorderStyle = FormBorderStyle.None;
				}
				else
				{
					// switch to windowed
					if(resizable)
					{
						form.FormBorderStyle = FormBorderStyle.Sizable;
					}
					else
					{
						form.FormBorderStyle = FormBorderStyle.FixedSingle;
					}
					this.form.TopMost = false;
				}
			}
		}

		/// <summary>
		/// Size refers to the client area; GetDebugText reports the outer size separately.
		/// </summary>
		public override System.Drawing.Size Size { get { return form.ClientSize; } set { form.ClientSize = value; } }
		public override System.Drawing.Point Location { get { return form.Location; } set { form.Location = value; } }
		public override string Caption { get { return form.Text; } set { form.Text = value; } }
		public override bool Maximized { get { return !(form.WindowState != FormWindowState.Maximized); } set { if(value == true) { form.WindowState = FormWindowState.Maximized; } else { form.WindowState = FormWindowState.Normal; } } }
		public override IntPtr Handle { get { return form.Handle; } }
		public Form Form { get { return this.form; } }
		public override Control Control { get { return form; } }
		public override FormWindowState WindowState { get { return form.WindowState; } set { this.form.WindowState = value; } }
		public override bool SuppressPaint { get { return this.suppressPaint; } set { suppressPaint = value; } }

		#endregion

		#region Debug methods

		public override string GetDebugText()
		{
			System.Text.StringBuilder g = new System.Text.StringBuilder("");
			g.Append(this.GetType().Name + "\n");
			g.Append("  position: " + new IntRect(form.Location, form.Size) + "\n");
			g.Append("  client size: " + form.ClientSize + "\n");
			return g.ToString();
		}

		#endregion

		#region Private members

		private bool resizable;
		private Form form;

		private void onFormResized(object sender, EventArgs e)
		{
			// Same minimize tracking as the control wrapper: the first Resize while minimized
			// raises Minimized, and the next Resize with the flag set raises Restored.
			if(form.WindowState == FormWindowState.Minimized && this.formMinimized == false)
			{
				this.formMinimized = true;
				this.invokeMinimized();
			}
			else if(this.formMinimized == true)
			{
				this.formMinimized = false;
				this.invokeRestored();
			}

			if(!this.formMinimized)
			{
				this.invokeResized();
			}
		}

		private void onFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A true result from the closing handlers cancels the close.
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

		private void onFormSizing(object sender, EventArgs e)
		{
			this.invokeSizing();
			// Forces a repaint after a size change.
			form.Invalidate();
		}

		private void onFormPainting(object sender, PaintEventArgs e)
		{
			if(!suppressPaint)
			{
				this.invokePainting(e.ClipRectangle);
			}
		}

		private bool formMinimized = false;

		bool suppressPaint = false;

		#endregion
	}
}
