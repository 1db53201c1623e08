namespace Ixmeno.Gui
{
	using System;
	using System.Drawing;

	using Ixmeno.Graphics;
	using Ixmeno.Graphics.Text;
	using Ixmeno.Geometry;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Input;
	using Ixmeno.Serialization;
	using Ixmeno.Time;

	/// <summary>
	/// A GUI control of the label type.
	/// A label displays text in the GUI.
	/// </summary>
	public class Label : Control, IToolTip, IAutoSizeable
	{
		/// <summary>
		/// An object containing settings that can be passed to a label's constructor.
		/// </summary>
		[AutoSerializable]
		[DeserializeOnce]
		public class LabelSettings
		{
			/// <summary>
			/// The settings for the control portion of the label.
			/// </summary>
			[Serial] public Control.ControlSettings ControlSettings;
			/// <summary>
			/// The default formatting for the text of this label.
			/// </summary>
			[Serial] public GuiTextSettings DefaultTextAppearance;

			/// <summary>
			/// Creates a default label settings object.
			/// </summary>
			public LabelSettings()
			{
			}
		}

		/// <summary>
		/// Occurs when the text content of the label changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TextChanged;
		/// <summary>
		/// Occurs when the auto-size status of the label changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;
		public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;
		public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;
		public event EventHandler<PropertyChangedEventArgs> BoundsChanged;
		

		private Label.LabelSettings settings;
		private TextRenderer tr;
		private bool autoSize;
		/// <summary>
		/// Size.Empty means no limit for either bound, so a real size of zero cannot be used as a
		/// limit.
		/// </summary>
		private Size minSize = Size.Empty, maxSize = Size.Empty;
		/// <summary>
		/// IntRect.Empty means no bounding area.
		/// </summary>
		private IntRect bounds = IntRect.Empty;

		/// <summary>
		/// Creates a new Label GUI controller.
		/// </summary>
		/// <param name="dis">The device to create this label for.</param>
		/// <param name="settings">The settings for this label.</param>
		public Label(Display dis, Label.LabelSettings settings) : base(settings.ControlSettings)
		{
			this.settings = settings;
			// A label is marked Static from the start.
			this.Static = true;
			// Each setting is copied once into the renderer; later changes to
			// DefaultTextAppearance do not reach it.
			this.tr = new TextRenderer(dis, settings.DefaultTextAppearance.Font);
			this.tr.Color = settings.DefaultTextAppearance.Color;
			this.tr.BackColor = settings.DefaultTextAppearance.BackColor;
			this.tr.XScale = settings.DefaultTextAppearance.XScale;
			this.tr.YScale = settings.DefaultTextAppearance.YScale;
			this.tr.HAlignment = settings.DefaultTextAppearance.HAlignment;
			this.tr.VAlignment = settings.DefaultTextAppearance.VAlignment;
			this.tr.Wrap = settings.DefaultTextAppearance.Wrap;
			this.tr.Italics = settings.DefaultTextAppearance.Italics;
			this.tr.Underlined = settings.DefaultTextAppearance.Underlined;
			this.tr.AutoScale = settings.DefaultTextAppearance.AutoScale;
			this.tr.XYRatio = settings.DefaultTextAppearance.XYRatio;

			this.DrawFlags = DrawFlags.None;
		}

		/// <summary>
		/// Causes the label to size itself to fit the text.
		/// </summary>
		public void DoAutoSize()
		{
			// This works on a copy of Position, then applies the result through setPosition so
			// change handling runs once.
			IntRect ir = this.Position;
			this.doAutoSize(ref ir);
			this.setPosition(ir, PropertyChangedSource.API);
		}

		/// <summary>
		/// A tooltip label shows the target's tooltip text, or empty text when the target is null.
		/// Both cases are marked Auto rather than API.
		/// </summary>
		void IToolTip.SetTipTarget(Control target)
		{
			if (target != null)
				this.setText(target.ToolTipText, PropertyChangedSource.Auto);
			else
				this.setText("", PropertyChangedSource.Auto);
		}

		/// <summary>
		/// Gets or sets the text rendered to the label.
		/// </summary>
		[Serial, Optional]
		public string Text
		{
			get { return this.tr.Text; }
			set { this.setText(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets the text rendering object of this label.
		/// </summary>
		[Serial, Optional]
		public TextRenderer TextRenderer
		{
			get { return this.tr; }
		}

		/// <summary>
		/// Gets or sets the whether this label auto-sizes itself to its text.
		/// </summary>
		[Serial, Optional]
		public bool AutoSize
		{
			get { return this.autoSize; }
			set { this.setAutoSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the minimum size of this label, which is used to limit auto-sizing.
		/// </summary>
		[Serial, Optional]
		public Size MinSize
		{
			get { return this.minSize; }
			set { this.setMinSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the maximum size of this label, which is used to limit auto-sizing.
		/// </summary>
		[Serial, Optional]
		public Size MaxSize
		{
			get { return this.maxSize; }
			set { this.setMaxSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets a rectangular bounding area for the sizing of this label, which is used to limit auto-sizing.
		/// </summary>
		[Serial, Optional]
		public IntRect Bounds
		{
			get { return this.bounds; }
			set { this.setBounds(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets the settings of this label.
		/// </summary>
		[Serial]
		public LabelSettings Settings
		{
			get { return this.settings; }
		}

		/// <summary>
		/// Draws this control to the display.
		/// </summary>
		/// <param name="scale">The scale that this control is being drawn at.</param>
		/// <param name="pos">The position of this control on the screen.</param>
		/// <param name="dis">The device to draw this control to.</param>
		protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
		{
			base.draw(scale, pos, innerPos, dis, clock);
			this.drawText(scale, pos, innerPos, dis);
		}

		/// <summary>
		/// Draws the text of the control to the display.
		/// </summary>
		/// <param name="scale">The scale that this control is being drawn at.</param>
		/// <param name="pos">The position of this control on the screen.</param>
		/// <param name="dis">The device to draw this control to.</param>
		protected virtual void drawText(Vector scale, IntRect pos, IntRect innerPos, Display dis)
		{
			GuiRenderer.DrawText(scale, dis, this.tr, this.settings.DefaultTextAppearance, pos, this);
		}

		/// <summary>
		/// Automatically sets the correct position of the control.
		/// Should be called whenever the control's ideal position changes.
		/// </summary>
		protected override void autoPosition(ref IntRect pos)
		{
			// Auto-positioning resizes only while AutoSize is on; otherwise the given position is
			// kept.
			if (this.autoSize)
				this.doAutoSize(ref pos);
		}

		/// <summary>
		/// Auto-sizes this control to the region that it occupies.
		/// </summary>
		/// <param name="pos">The position of this control.</param>
		protected virtual void doAutoSize(ref IntRect pos)
		{
			// The text is laid out in the inner rect first, so its bounding rect already accounts
			// for wrapping in the current area.
			this.tr.Position = this.getInnerRect(pos, new Vector(1, 1));
			IntRect rect;
			Rect trRect = this.tr.BoundingRect;
			// The borders are added back around the text, plus 2 pixels on the right and bottom.
			// For example, text spanning 10 to 50 with 3-pixel borders gives a width of 7 + 40 + 3
			// + 2, or 52.
			rect = IntRect.FromLTRB(
				(int)trRect.Left - this.getBorderSizeLeft(1),
				(int)this.tr.BoundingRect.Top - this.getBorderSizeTop(1),
				(int)this.tr.BoundingRect.Right + this.getBorderSizeRight(1) + 2,
				(int)this.tr.BoundingRect.Bottom + this.getBorderSizeBottom(1) + 2);
			pos.Size = rect.Size;

			// The limits apply in order: min, then max, then bounds. A max smaller than the min
			// wins, and bounds clip last.
			if (this.minSize != Size.Empty)
			{
				if (pos.Width < this.minSize.Width)
					pos.Width = this.minSize.Width;
				if (pos.Height < this.minSize.Height)
					pos.Height = this.minSize.Height;
			}

			if (this.maxSize != Size.Empty)
			{
				if (pos.Width > this.maxSize.Width)
					pos.Width = this.maxSize.Width;
				if (pos.Height > this.maxSize.Height)
					pos.Height = this.maxSize.Height;
			}

			// Bounds clip only the right and bottom edges; the left and top are never moved.
			if (this.bounds != IntRect.Empty)
			{
				if (pos.Right > this.bounds.Right)
					pos.Right = this.bounds.Right;
				if (pos.Bottom > this.bounds.Bottom)
					pos.Bottom = this.bounds.Bottom;
			}
		}

		#region Protected Event Methods

		private void invokeTextChanged(PropertyChangedSource source)
		{
			if (this.TextChanged != null)
				this.TextChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeAutoSizeChanged(PropertyChangedSource source)
		{
			if (this.AutoSizeChanged != null)
				this.AutoSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeMinSizeChanged(PropertyChangedSource source)
		{
			if (this.MinSizeChanged != null)
				this.MinSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeMaxSizeChanged(PropertyChangedSource source)
		{
			if (this.MaxSizeChanged != null)
				this.MaxSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeBoundsChanged(PropertyChangedSource source)
		{
			if (this.BoundsChanged != null)
				this.BoundsChanged(this, new PropertyChangedEventArgs(source));
		}

		/// <summary>
		/// Sets the text of this label.
		/// This method invokes the TextChanged event handler.
		/// </summary>
		/// <param name="value">The new text of this label.</param>
		/// <param name="source">The source of the value change.</param>
		protected void setText(string value, PropertyChangedSource source)
		{
			string old = this.tr.Text;
			this.tr.Text = value;

			// The new value is compared with the renderer's text after setting, so events fire
			// only on a real change.
			if (old != this.tr.Text)
			{
				this.invokeTextChanged(source);
				// A text change needs re-layout only while auto-sizing is on.
				if (this.autoSize)
					this.setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the auto-size status of this label.
		/// This method invokes the AutoSizeChanged event handler.
		/// </summary>
		/// <param name="value">The new auto-size status of this label.</param>
		/// <param name="source">The source of the value change.</param>
		protected void setAutoSize(bool value, PropertyChangedSource source)
		{
			bool old = this.autoSize;
			this.autoSize = value;

			if (old != this.autoSize)
			{
				this.invokeAutoSizeChanged(source);
				// The size limits and the auto-size flag always request re-positioning, even with
				// AutoSize off; autoPosition then does nothing.
				this.setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the minimum size of this label.
		/// This method invokes the MinSizeChanged event handler.
		/// </summary>
		/// <param name="value">The new minimum size of this label.</param>
		/// <param name="source">The source of the value change.</param>
		protected void setMinSize(Size value, PropertyChangedSource source)
		{
			Size old = this.minSize;
			this.minSize = value;

			if (old != this.minSize)
			{
				this.invokeMinSizeChanged(source);
				this.setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the maximum size of this label.
		/// This method invokes the MaxSizeChanged event handler.
		/// </summary>
		/// <param name="value">The new maximum size of this label.</param>
		/// <param name="source">The source of the value change.</param>
		protected void setMaxSize(Size value, PropertyChangedSource source)
		{
			Size old = this.maxSize;
			this.maxSize = value;

			if (old != this.maxSize)
			{
				this.invokeMaxSizeChanged(source);
				this.setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the rectangular bounds of this label.
		/// This method invokes the BoundsChanged event handler.
		/// </summary>
		/// <param name="value">The new rectangular bounds of this label.</param>
		/// <param name="source">The source of the value change.</param>
		protected void setBounds(IntRect value, PropertyChangedSource source)
		{
			IntRect old = this.bounds;
			this.bounds = value;

			if (old != this.bounds)
			{
				this.invokeBoundsChanged(source);
				this.setNeedAutoPosition();
			}
		}
		#endregion
	}
}
