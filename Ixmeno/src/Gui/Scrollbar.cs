/*
 * Holds an integer value clamped between a minimum and a maximum. The user changes it with two
 * child buttons that step it down or up by IncrementCount, or by dragging a paddle along a track.
 * Subclasses supply the orientation-specific geometry through the abstract methods, which run in a
 * fixed chain: unscaled paddle area, paddle size, valid area, paddle position. Each frame,
 * updateState runs the base logic, feeds input to both buttons and then recomputes paddleState,
 * which later selects the paddle picture, text renderer and text appearance used when drawing. The
 * value is stored in forward orientation, and the public Value mirrors it when ReverseDirection is
 * set; every setter raises its change event only when the stored field actually differs.
 */
using System;

using System.Drawing;

using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Time;
using DorsaTor;

namespace Ixmeno.Gui {
	/// <summary>
	/// Horizontal or vertical Gui for adjusting a value by scrolling.
	/// </summary>
	public abstract class Scrollbar : Control, IParent {
		/// <summary>
		/// ScrollbarSettings to store serialized Scrollbar settings.
		/// </summary>
		[DeserializeOnce]
		[AutoSerializable]
		public class ScrollbarSettings {
			/// <summary>
			/// Passed to the base Control constructor; the remaining settings configure the two
			/// buttons, the paddle and the value text.
			/// </summary>
			[Serial] public Control.ControlSettings ControlSettings;

			/// <summary>
			/// Copied onto buttonLess in the constructor, one picture per button state.
			/// </summary>
			[Serial] public IPicture StateNoneButtonLessPicture;
			[Serial] public IPicture StateOverButtonLessPicture;
			[Serial] public IPicture StateDownButtonLessPicture;
			[Serial] public IPicture StateDisabledButtonLessPicture;

			[Serial] public string ButtonLessText;
			[Serial] public DrawFlags ButtonLessDrawFlags;
			/// <summary>
			/// Used to construct buttonLess before the pictures, text and draw flags above are
			/// assigned to it.
			/// </summary>
			[Serial] public Button.ButtonSettings ButtonLessSettings;

			/// <summary>
			/// Copied onto buttonMore in the constructor, mirroring the less-button group.
			/// </summary>
			[Serial] public IPicture StateNoneButtonMorePicture;
			[Serial] public IPicture StateOverButtonMorePicture;
			[Serial] public IPicture StateDownButtonMorePicture;
			[Serial] public IPicture StateDisabledButtonMorePicture;

			[Serial] public string ButtonMoreText;
			[Serial] public DrawFlags ButtonMoreDrawFlags;
			[Serial] public Button.ButtonSettings ButtonMoreSettings;

			/// <summary>
			/// Each state's settings build a TextRenderer in the constructor and are also passed to
			/// GuiRenderer.DrawText when that state is the current paddle state.
			/// </summary>
			[Serial] public GuiTextSettings StateNoneTextAppearance;
			[Serial] public GuiTextSettings StateOverTextAppearance;
			[Serial] public GuiTextSettings StateDownTextAppearance;
			[Serial] public GuiTextSettings StateDisabledTextAppearance;

			/// <summary>
			/// Chosen by getCurPaddlePicture according to paddleState and tiled over the paddle
			/// rectangle.
			/// </summary>
			[Serial] public IPicture StateNonePaddlePicture;
			[Serial] public IPicture StateOverPaddlePicture;
			[Serial] public IPicture StateDownPaddlePicture;
			[Serial] public IPicture StateDisabledPaddlePicture;

			/// <summary>
			/// Applied to the CursorManager while the paddle is Over or Down; a null cursor leaves
			/// the current cursor untouched.
			/// </summary>
			[Serial] public Cursor PaddleCursor;
		}

		#region EventHandlers

		/// <summary>
		///  Triggered when the MinValue property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MinValueChanged;

		/// <summary>
		///  Triggered when the MaxValue property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MaxValueChanged;

		/// <summary>
		///  Triggered when the IncrementCount property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> IncrementCountChanged;

		/// <summary>
		///  Triggered when the Value property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ValueChanged;

		/// <summary>
		///  Triggered when the ShowPaddle property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ShowPaddleChanged;

		/// <summary>
		///  Triggered when the PaddleShape property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PaddleShapeChanged;

		/// <summary>
		///  Triggered when the PaddleSize property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PaddleSizeChanged;

		/// <summary>
		///  Triggered when the ReverseDirection property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ReverseDirectionChanged;

		/// <summary>
		///  Triggered when the Holdable property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> HoldableChanged;

		/// <summary>
		///  Triggered when the ShowText property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ShowTextChanged;

		/// <summary>
		///  Triggered when the TextFormatter property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TextFormatterChanged;

		/// <summary>
		///  Triggered when the TextFormat property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TextFormatChanged;
		#endregion

		#region Fields
		/// <summary>
		/// Kept after construction because drawing, text selection and cursor handling read from it
		/// every frame.
		/// </summary>
		private ScrollbarSettings settings;
		/// <summary>
		/// Starts at 1, and setIncrementCount rejects anything below 1, so a button click always
		/// moves the value.
		/// </summary>
		private int incrementCount = 1;
		/// <summary>
		/// minVal and maxVal are not checked against each other, so boundValue has to cope with
		/// minVal greater than maxVal.
		/// </summary>
		private int minVal;
		private int maxVal;
		/// <summary>
		/// Stored in forward orientation. With ReverseDirection on, it holds the mirror of the
		/// public Value: for min 0 and max 10, a public Value of 3 is stored as 7.
		/// </summary>
		private int val;
		/// <summary>
		/// When false, the paddle is neither updated nor drawn, and paddleState is forced to None.
		/// </summary>
		private bool showPaddle = true;
		private ScrollbarPaddleShape paddleShape;
		/// <summary>
		/// Only validated and stored here; subclasses can read it through PaddleSize.
		/// </summary>
		private int paddleSize;
		private bool reverseDirection;
		private bool showText;
		/// <summary>
		/// Used with string.Format only when textFormatter is null.
		/// </summary>
		private string textFormat = "{0}";
		/// <summary>
		/// Takes precedence over textFormat when it is set.
		/// </summary>
		private ValueTextFormatter textFormatter;
		/// <summary>
		/// Both buttons are children of this scrollbar; their Clicked events step the value, and
		/// their Holdable flags are kept equal.
		/// </summary>
		private Button buttonLess;
		private Button buttonMore;

		/// <summary>
		/// One renderer per paddle state, selected by getCurTextRenderer so the text style follows
		/// the paddle's state.
		/// </summary>
		private TextRenderer trNone;
		private TextRenderer trOver;
		private TextRenderer trDown;
		private TextRenderer trDisabled;

		// Calculated from min, max, val and paddle stuffs.
		private State paddleState;
		#endregion

		#region Abstract methods
		/// <summary>
		/// First link in the geometry chain: the unscaled track rectangle the paddle moves within;
		/// getScaledPaddleArea scales it.
		/// </summary>
		protected abstract IntRect getUnscaledPaddleArea();
		/// <summary>
		/// Paddle size derived from the unscaled track, then turned into a scaled size by
		/// getScaledPaddleSize.
		/// </summary>
		protected abstract System.Drawing.Size getUnscaledPaddleSize(IntRect unscaledPaddleArea);
		protected abstract System.Drawing.Size getScaledPaddleSize(System.Drawing.Size unscaledPaddleSize, IntRect scaledPaddleArea, Vector scale);
		/// <summary>
		/// The part of the scaled track the paddle can occupy, given the paddle's own size;
		/// dragging maps mouse positions across this area.
		/// </summary>
		protected abstract IntRect getScaledValidArea(IntRect scaledPaddleArea, System.Drawing.Size scaledPaddleSize);
		/// <summary>
		/// Where the paddle is drawn within the track; the value text is drawn in the same
		/// rectangle.
		/// </summary>
		protected abstract IntRect getScaledPaddlePos(IntRect scaledPaddleArea, IntRect scaledValidArea, System.Drawing.Size scaledPaddleSize);
		/// <summary>
		/// Returns the single mouse coordinate along the scroll axis, compared against
		/// getScaledValidOffset.
		/// </summary>
		protected abstract int getMouseCooord(Point mouseLoc);
		/// <summary>
		/// These two give the start and length of the valid area along the scroll axis, so mouse
		/// positions can be converted to values.
		/// </summary>
		protected abstract int getScaledValidOffset(IntRect scaledValidArea);
		protected abstract int getScaledValidLength(IntRect scaledValidArea);
		/// <summary>
		/// When true, the paddle is skipped in both updating and drawing, exactly as when
		/// ShowPaddle is false.
		/// </summary>
		protected abstract bool checkTooShort();
		/// <summary>
		/// Called from onPositionChanged to place the two buttons whenever the scrollbar moves.
		/// </summary>
		protected abstract void getButtonPositions(out IntRect lessPos, out IntRect morePos);
		#endregion

		#region Constructors
		/// <summary>
		/// Builds four state text renderers and two child buttons from the settings, then wires the
		/// events. onPositionChanged is called once directly so the buttons are placed before any
		/// PositionChanged event. Because it calls the abstract getButtonPositions, the subclass
		/// override runs before the subclass constructor body has run.
		/// </summary>
		protected Scrollbar(Display dis, ScrollbarSettings settings)
			: base(settings.ControlSettings) {
			this.settings = settings;
			this.Static = true;

			// Each state's GuiTextSettings are copied field by field onto its renderer; the same
			// pattern repeats for Over, Down and Disabled.
			trNone = new TextRenderer(dis, settings.StateNoneTextAppearance.Font);
			trNone.Color = settings.StateNoneTextAppearance.Color;
			trNone.BackColor = settings.StateNoneTextAppearance.BackColor;
			trNone.XScale = settings.StateNoneTextAppearance.XScale;
			trNone.YScale = settings.StateNoneTextAppearance.YScale;
			trNone.HAlignment = settings.StateNoneTextAppearance.HAlignment;
			trNone.VAlignment = settings.StateNoneTextAppearance.VAlignment;
			trNone.Wrap = settings.StateNoneTextAppearance.Wrap;
			trNone.Italics = settings.StateNoneTextAppearance.Italics;
			trNone.Underlined = settings.StateNoneTextAppearance.Underlined;
			trNone.AutoScale = settings.StateNoneTextAppearance.AutoScale;
			trNone.XYRatio = settings.StateNoneTextAppearance.XYRatio;

			trOver = new TextRenderer(dis, settings.StateOverTextAppearance.Font);
			trOver.Color = settings.StateOverTextAppearance.Color;
			trOver.BackColor = settings.StateOverTextAppearance.BackColor;
			trOver.XScale = settings.StateOverTextAppearance.XScale;
			trOver.YScale = settings.StateOverTextAppearance.YScale;
			trOver.HAlignment = settings.StateOverTextAppearance.HAlignment;
			trOver.VAlignment = settings.StateOverTextAppearance.VAlignment;
			trOver.Wrap = settings.StateOverTextAppearance.Wrap;
			trOver.Italics = settings.StateOverTextAppearance.Italics;
			trOver.Underlined = settings.StateOverTextAppearance.Underlined;
			trOver.AutoScale = settings.StateOverTextAppearance.AutoScale;
			trOver.XYRatio = settings.StateOverTextAppearance.XYRatio;

			trDown = new TextRenderer(dis, settings.StateDownTextAppearance.Font);
			trDown.Color = settings.StateDownTextAppearance.Color;
			trDown.BackColor = settings.StateDownTextAppearance.BackColor;
			trDown.XScale = settings.StateDownTextAppearance.XScale;
			trDown.YScale = settings.StateDownTextAppearance.YScale;
			trDown.HAlignment = settings.StateDownTextAppearance.HAlignment;
			trDown.VAlignment = settings.StateDownTextAppearance.VAlignment;
			trDown.Wrap = settings.StateDownTextAppearance.Wrap;
			trDown.Italics = settings.StateDownTextAppearance.Italics;
			trDown.Underlined = settings.StateDownTextAppearance.Underlined;
			trDown.AutoScale = settings.StateDownTextAppearance.AutoScale;
			trDown.XYRatio = settings.StateDownTextAppearance.XYRatio;

			trDisabled = new TextRenderer(dis, settings.StateDisabledTextAppearance.Font);
			trDisabled.Color = settings.StateDisabledTextAppearance.Color;
			trDisabled.BackColor = settings.StateDisabledTextAppearance.BackColor;
			trDisabled.XScale = settings.StateDisabledTextAppearance.XScale;
			trDisabled.YScale = settings.StateDisabledTextAppearance.YScale;
			trDisabled.HAlignment = settings.StateDisabledTextAppearance.HAlignment;
			trDisabled.VAlignment = settings.StateDisabledTextAppearance.VAlignment;
			trDisabled.Wrap = settings.StateDisabledTextAppearance.Wrap;
			trDisabled.Italics = settings.StateDisabledTextAppearance.Italics;
			trDisabled.Underlined = settings.StateDisabledTextAppearance.Underlined;
			trDisabled.AutoScale = settings.StateDisabledTextAppearance.AutoScale;
			trDisabled.XYRatio = settings.StateDisabledTextAppearance.XYRatio;

			buttonLess = new Button(dis, settings.ButtonLessSettings);
			buttonLess.StateNonePicture = settings.StateNoneButtonLessPicture;
			buttonLess.StateOverPicture = settings.StateOverButtonLessPicture;
			buttonLess.StateDownPicture = settings.StateDownButtonLessPicture;
			buttonLess.StateDisabledPicture = settings.StateDisabledButtonLessPicture;
			buttonLess.Text = settings.ButtonLessText;
			buttonLess.DrawFlags = settings.ButtonLessDrawFlags;
			// Starts holdable; buttonMore copies this flag below, and setHoldable keeps the two in
			// step afterwards.
			buttonLess.Holdable = true;
			// A click on the less button steps Value down by incrementCount.
			buttonLess.Clicked += onLess;
			((IGui)buttonLess).Parent = this;

			buttonMore = new Button(dis, settings.ButtonMoreSettings);
			buttonMore.StateNonePicture = settings.StateNoneButtonMorePicture;
			buttonMore.StateOverPicture = settings.StateOverButtonMorePicture;
			buttonMore.StateDownPicture = settings.StateDownButtonMorePicture;
			buttonMore.StateDisabledPicture = settings.StateDisabledButtonMorePicture;
			buttonMore.Text = settings.ButtonMoreText;
			buttonMore.DrawFlags = settings.ButtonMoreDrawFlags;
			// Copied from buttonLess so the Holdable getter, which reads only buttonLess, speaks
			// for both buttons.
			buttonMore.Holdable = buttonLess.Holdable;
			buttonMore.Clicked += onMore;
			((IGui)buttonMore).Parent = this;

			// Keeps the buttons positioned relative to the scrollbar whenever it moves.
			PositionChanged += onPositionChanged;
			onPositionChanged();

			// Passes the scrollbar's GuiRenderer on to both buttons each time it changes.
			GuiRendererChanged += onGuiRendererChanged;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Area of Gui occupied by paddle.
		/// </summary>
		public IntRect PaddleArea {
			// Returns the subclass's track rectangle without scaling, relative to the parent.
			get {
				// Unscaled area.
				return getUnscaledPaddleArea();
			}
		}

		/// <summary>
		/// Absolute area of Gui occupied by paddle.
		/// </summary>
		public IntRect AbsolutePaddleArea {
			get {
				// Shifted by the parent's ChildOffset to turn the relative track rectangle into
				// absolute coordinates; size is unchanged.
				IntRect paddleArea = PaddleArea;
				return new IntRect(
					paddleArea.X + Parent.ChildOffset.X,
					paddleArea.Y + Parent.ChildOffset.Y,
					paddleArea.Width,
					paddleArea.Height
					);
			}
		}

		/// <summary>
		/// Minimum value of scrollbar.
		/// </summary>
		[Serial, Optional]
		public int MinValue {
			get { return minVal; }
			set { setMinValue(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Maximum value of scrollbar.
		/// </summary>
		[Serial, Optional]
		public int MaxValue {
			get { return maxVal; }
			set { setMaxValue(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// The number of steps to increase/decrease when setting the Value.
		/// </summary>
		[Serial, Optional]
		public int IncrementCount {
			get { return incrementCount; }
			set { setIncrementCount(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Value of scrollbar.
		/// </summary>
		[Serial, Optional]
		public int Value {
			// Mirrors the stored value when reversed. For example, with min 2, max 10 and val 4,
			// the result is 10 - 4 + 2 = 8.
			get { return reverseDirection ? maxVal - val + minVal : val; }
			// Goes through setValue with the API source, so the value is clamped and mirrored
			// before it is stored.
			set { setValue(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Whether to show paddle.
		/// </summary>
		[Serial, Optional]
		public bool ShowPaddle {
			get { return showPaddle; }
			set { setShowPaddle(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Shape of paddle.
		/// </summary>
		[Serial, Optional]
		public ScrollbarPaddleShape PaddleShape {
			get { return paddleShape; }
			set { setPaddleShape(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Size of paddle perpendicular to scroll direction.
		/// </summary>
		[Serial, Optional]
		public int PaddleSize {
			get { return paddleSize; }
			set { setPaddleSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Whether the direction of values is reversed.
		/// </summary>
		[Serial, Optional]
		public bool ReverseDirection {
			get { return reverseDirection; }
			set { setReverseDirection(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Whether Scrollbar buttons have hold scroll ability.
		/// </summary>
		[Serial, Optional]
		public bool Holdable {
			// Reads buttonLess only; the setter writes both buttons, so the two never differ
			// through this class.
			get { return buttonLess.Holdable; }
			set { setHoldable(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Whether to show paddle value as text.
		/// </summary>
		[Serial, Optional]
		public bool ShowText {
			get { return showText; }
			set { setShowText(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Text format of scrollbar value.
		/// </summary>
		[Serial, Optional]
		public string TextFormat {
			get { return textFormat; }
			set { setTextFormat(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Format function for converting value to text.
		/// </summary>
		[Serial, Optional]
		public ValueTextFormatter TextFormatter {
			get { return textFormatter; }
			set { setTextFormatter(value, PropertyChangedSource.API); }
		}
		#endregion

		#region Constants
		[Serial]
		public ScrollbarSettings Settings {
			// Read-only: the settings object is fixed at construction.
			get { return settings; }
		}
		#endregion

		#region IParent Stuff
		/// <summary>
		/// Offset of Gui's children.
		/// </summary>
		System.Drawing.Point IParent.ChildOffset {
			// Children such as the buttons are positioned relative to the scrollbar's absolute
			// inner (border-less) position.
			get { return this.AbsoluteInnerPosition.Location; }
		}

		/// <summary>
		/// State the Gui uses for drawing and affecting things.
		/// </summary>
		State IParent.ClientState {
			// Children see this scrollbar's current control state as their client state.
			get { return getState(); }
		}

		/// <summary>
		/// See whether have reacted and return T/F to this info.
		/// </summary>
		/// <param name="stop">Gui to stop checking for reaction at.</param>
		bool IParent.CheckChildReacted(IGui stop) {
			// Checks the children in a fixed order (buttonLess, then buttonMore) and stops before
			// reaching the stop child. For example, with stop set to buttonMore, the result is
			// just buttonLess.Reacted.
			if (stop == buttonLess)
				return false;
			if (((IGui)buttonLess).Reacted)
				return true;
			if (stop == buttonMore)
				return false;
			return ((IGui)buttonMore).Reacted;
		}
		#endregion

		#region Renderering Helper
		/// <summary>
		/// Clamps to the range, testing the minimum first. If minVal exceeds maxVal, the result can
		/// be either bound: with min 10 and max 5, an input of 7 gives 10, while 12 gives 5.
		/// </summary>
		protected int boundValue(int value) {
			if (value < minVal)
				return minVal;
			if (value > maxVal)
				return maxVal;
			return value;
		}

		/// <summary>
		/// Returns the paddle state computed during the last updateState.
		/// </summary>
		protected State getPaddleState() { return paddleState; }

		/// <summary>
		/// Applies the control's scale to the subclass's unscaled track rectangle.
		/// </summary>
		protected IntRect getScaledPaddleArea(IntRect unscaledPaddleArea, Vector scale) {
			return scaled(unscaledPaddleArea, scale);
		}
		#endregion

		#region Update Routines
		/// <summary>
		/// Update fields of Gui based on information passed.
		/// </summary>
		/// <param name="scale">Scale of Gui.</param>
		/// <param name="pos">Position of Gui.</param>
		/// <param name="innerPos">The inner position of the Gui (Without border.)</param>
		/// <param name="mouse">Mouse state.</param>
		/// <param name="kb">Keyboard state.</param>
		/// <param name="clock">Time elapsed from last frame.</param>
		/// <param name="cm">Cursor manager.</param>
		/// <param name="squawker">For playing sounds.</param>
		/// <param name="volume">Volume of sounds being played.</param>
		/// <param name="state">State from menu stuff</param>
		/// <param name="reacted">Whether the Gui has reacted.</param>
		protected override void updateState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, out State state, out bool reacted) {
			// The base call runs first because it produces the control state that the paddle logic
			// below depends on.
			base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);

			// The buttons process input before the paddle, so a click during this frame has
			// already stepped the value.
			buttonLess.Input(scale, mouse, kb, clock, cm, squawker, volume);
			buttonMore.Input(scale, mouse, kb, clock, cm, squawker, volume);

			// The out argument is the paddleState field itself, so updatePaddleState overwrites
			// the field as soon as it assigns its parameter.
			updatePaddleState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, state, out this.paddleState);
		}

		/// <summary>
		/// Update paddle state based on information passed.
		/// </summary>
		/// <param name="scale">Scale of Gui.</param>
		/// <param name="pos">Position of Gui.</param>
		/// <param name="innerPos">The inner position of the Gui (Without border.)</param>
		/// <param name="mouse">Mouse state.</param>
		/// <param name="kb">Keyboard state.</param>
		/// <param name="clock">Time elapsed from last frame.</param>
		/// <param name="cm">Cursor manager.</param>
		/// <param name="squawker">For playing sounds.</param>
		/// <param name="state">Gui's state.</param>
		/// <param name="paddleState">Paddle's state.</param>
		protected virtual void updatePaddleState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, State state, out State paddleState) {
			// This is just in case they change the value or min/max to get
			// paddle into invalid position.
			if (showPaddle && !checkTooShort()) {
				// Must be read before paddleState is assigned, because the out parameter aliases
				// this field when called from updateState.
				State prevState = this.paddleState;
				IntRect unscaledPaddleArea = getUnscaledPaddleArea();
				IntRect paddleArea = getScaledPaddleArea(unscaledPaddleArea, scale);
				// Disabled wins over everything else. Otherwise the paddle enters Down only when
				// the control is Down with the mouse inside the track. It then stays Down while
				// the left button is held, even after the mouse leaves the track, so a drag
				// continues.
				if (state == State.Disabled) {
					paddleState = State.Disabled;
				} else if ((prevState == State.Down ||
							(state == State.Down && paddleArea.Contains(mouse.Location))) &&
						   mouse.ButtonIsDown(MouseButton.Left)) {
					paddleState = State.Down;
				} else if (state == State.Over && paddleArea.Contains(mouse.Location)) {
					paddleState = State.Over;
				} else {
					paddleState = State.None;
				}

				if (paddleState == State.Down) {

					// With a zero or negative range, dragging leaves the value unchanged.
					int valueRange = maxVal - minVal;
					if (valueRange > 0) {
						System.Drawing.Size unscaledPaddleSize = getUnscaledPaddleSize(unscaledPaddleArea);
						System.Drawing.Size paddleSize = getScaledPaddleSize(unscaledPaddleSize, paddleArea, scale);

						IntRect validArea = getScaledValidArea(paddleArea, paddleSize);

						// Mouse position measured from the start of the valid area; it can be
						// negative or past the end, and setValue clamps the result.
						int position = getMouseCooord(mouse.Location) - getScaledValidOffset(validArea);
						int size = getScaledValidLength(validArea);
						// Splits the valid length into range+1 equal buckets. For example, with
						// min 0, max 9 and size 100, position 55 gives 55 * 10 / 100 = 5, and
						// position 100 gives 10, which clamps to 9.
						int newVal = minVal + position * (valueRange + 1) / size;

						// newVal is treated as the public Value, so in reverse mode the stored val
						// becomes its mirror.
						setValue(newVal, PropertyChangedSource.User);
					}
				}

				// The paddle cursor is set again on every frame the paddle is hovered or dragged.
				if (paddleState == State.Over || paddleState == State.Down) {
					this.setPaddleCursor(cm);
				}
			} else {
				// A hidden or too-short paddle never stays Over or Down, so it cannot keep
				// dragging.
				paddleState = State.None;
			}
		}
		#endregion

		#region Draw Routines
		/// <summary>
		/// Draw Gui.
		/// </summary>
		/// <param name="scale">Scale to draw on.</param>
		/// <param name="pos">Position of Gui.</param>
		/// <param name="innerPos">Inner position of Gui.</param>
		/// <param name="dis">Display to draw Gui on.</param>
		/// <param name="clock">Time elapsed from last frame.</param>
		protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock) {
			// The base control draws first, then the buttons, then the paddle on top of them.
			base.draw(scale, pos, innerPos, dis, clock);

			buttonLess.Draw(scale, dis, clock);
			buttonMore.Draw(scale, dis, clock);

			drawPaddle(scale, pos, innerPos, dis, clock);
		}

		/// <summary>
		/// The center tile is drawn inside the track by drawPaddle instead, so it does not fill the
		/// whole control.
		/// </summary>
		protected override void drawCenter(Display dis, IntRect pos, IPicture pic) {
			// Relegate drawing center behavior to paddle drawing function.
		}

		/// <summary>
		/// The base picture is suppressed here; drawPaddle passes the current picture and the track
		/// rectangle, so an override can draw it there.
		/// </summary>
		protected override void drawPicture(Display dis, IntRect pos, IPicture pic) {
			// Not allowed to draw regular pictures.
		}

		/// <summary>
		/// Recomputes the same geometry chain that dragging uses. It draws the track center (when
		/// the Center draw flag is set), then the current picture, then the paddle tile for the
		/// current paddle state, and finally the value text inside the paddle rectangle.
		/// </summary>
		protected virtual void drawPaddle(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock) {
			if (showPaddle && !checkTooShort()) {
				IntRect unscaledPaddleArea = getUnscaledPaddleArea();
				IntRect paddleArea = getScaledPaddleArea(unscaledPaddleArea, scale);
				System.Drawing.Size unscaledPaddleSize = getUnscaledPaddleSize(unscaledPaddleArea);
				System.Drawing.Size paddleSize = getScaledPaddleSize(unscaledPaddleSize, paddleArea, scale);
				IntRect validArea = getScaledValidArea(paddleArea, paddleSize);
				IntRect paddlePos = getScaledPaddlePos(paddleArea, validArea, paddleSize);

				if ((DrawFlags & DrawFlags.Center) != 0) {
					drawTile(dis, paddleArea, base.getCurAppearance().Center);
				}
				if (base.getCurPicture() != null) {
					drawPicture(dis, paddleArea, base.getCurPicture());
				}

				// The paddle picture follows paddleState from the last update, not the control's
				// own state.
				drawTile(dis, paddlePos, getCurPaddlePicture());
				drawValueText(scale, pos, innerPos, paddlePos, dis);
			}
		}

		/// <summary>
		/// The renderer and appearance are both picked from paddleState, so the text style matches
		/// the paddle's picture.
		/// </summary>
		protected virtual void drawValueText(Vector scale, IntRect pos, IntRect innerPos, IntRect scaledPaddlePos, Display dis) {
			drawValueText(scale, pos, innerPos, scaledPaddlePos, dis, getCurTextRenderer(), getCurTextAppearance());
		}

		private void drawValueText(Vector scale, IntRect pos, IntRect innerPos, IntRect scaledPaddlePos, Display dis, TextRenderer tr, GuiTextSettings textAppearance) {
			if (showText) {
				// Text is rebuilt on every draw, so value or format changes show on the next
				// frame.
				tr.Text = getCurValueText();
				GuiRenderer.DrawText(scale, dis, tr, textAppearance, scaledPaddlePos, this);
			}
		}

		private string getCurValueText() {
			if (textFormatter != null) {
				// Receives the public Value, so a reversed scrollbar displays the mirrored number.
				return textFormatter(Value);
			} else {
				// Formats the public Value with textFormat; for example, "{0}%" with Value 40
				// gives "40%".
				return string.Format(textFormat, Value);
			}
		}

		private IPicture getCurPaddlePicture() {
			// Each of None, Over, Down and Disabled maps to its own settings picture; any other
			// state throws.
			switch (paddleState) {
				case State.None:
					return settings.StateNonePaddlePicture;
				case State.Over:
					return settings.StateOverPaddlePicture;
				case State.Down:
					return settings.StateDownPaddlePicture;
				case State.Disabled:
					return settings.StateDisabledPaddlePicture;
				default:
					throw new NotImplementedException("Unknown state '" + paddleState + "'.");
			}
		}

		private TextRenderer getCurTextRenderer() {
			switch (paddleState) {
				case State.None:
					return trNone;
				case State.Over:
					return trOver;
				case State.Down:
					return trDown;
				case State.Disabled:
					return trDisabled;
				default:
					throw new NotImplementedException("Unknown state '" + paddleState + "'.");
			}
		}

		private GuiTextSettings getCurTextAppearance() {
			switch (paddleState) {
				case State.None:
					return settings.StateNoneTextAppearance;
				case State.Over:
					return settings.StateOverTextAppearance;
				case State.Down:
					return settings.StateDownTextAppearance;
				case State.Disabled:
					return settings.StateDisabledTextAppearance;
				default:
					throw new NotImplementedException("Unknown state '" + paddleState + "'.");
			}
		}

		/// <summary>
		/// Set the cursor while moving paddle.  Note that cursors are shared, but each Gui can have its
		/// own cursor, so be careful how it's managed.
		/// </summary>
		/// <param name="cm">Cursor manager to set cursor of.</param>
		protected virtual void setPaddleCursor(CursorManager cm) {
			// Leaves the cursor alone when there is no cursor manager or no paddle cursor
			// configured.
			if (cm != null && settings.PaddleCursor != null) {
				cm.Cursor = settings.PaddleCursor;
			}
		}
		#endregion

		#region Value Handling
		private void boundValue() {
			// Reads and writes through the public Value, so the setter runs with the API source
			// and can raise ValueChanged even when the min or max change came from the user.
			this.Value = boundValue(this.Value);
		}
		#endregion

		#region Event Handlers
		private void onLess(object sender, EventArgs e) {
			onLess();
		}

		protected virtual void onLess() {
			// Works on the public Value, so the less button lowers the displayed value in either
			// direction; setValue clamps the result at MinValue.
			setValue(this.Value - incrementCount, PropertyChangedSource.User);
		}

		private void onMore(object sender, EventArgs e) {
			onMore();
		}

		protected virtual void onMore() {
			// Raises the displayed value by incrementCount, clamped at MaxValue.
			setValue(this.Value + incrementCount, PropertyChangedSource.User);
		}

		private void onPositionChanged(object sender, PropertyChangedEventArgs e) {
			onPositionChanged();
		}

		protected virtual void onPositionChanged() {
			IntRect lessPos, morePos;
			// Both rectangles come from the subclass and are assigned to the buttons' positions.
			getButtonPositions(out lessPos, out morePos);
			buttonLess.Position = lessPos;
			buttonMore.Position = morePos;
		}

		private void onGuiRendererChanged(object sender, PropertyChangedEventArgs e) {
			// Keeps the buttons rendered by the same GuiRenderer as the scrollbar.
			buttonLess.GuiRenderer = GuiRenderer;
			buttonMore.GuiRenderer = GuiRenderer;
		}
		#endregion

		#region Invokers
		private void invokeMinValueChanged(PropertyChangedSource source) {
			// Each invoker checks for subscribers before raising, and passes along who caused the
			// change.
			if (this.MinValueChanged != null) {
				this.MinValueChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeMaxValueChanged(PropertyChangedSource source) {
			if (this.MaxValueChanged != null) {
				this.MaxValueChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeIncrementCountChanged(PropertyChangedSource source) {
			if (this.IncrementCountChanged != null) {
				this.IncrementCountChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeValueChanged(PropertyChangedSource source) {
			if (this.ValueChanged != null) {
				this.ValueChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeShowPaddleChanged(PropertyChangedSource source) {
			if (this.ShowPaddleChanged != null) {
				this.ShowPaddleChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokePaddleShapeChanged(PropertyChangedSource source) {
			if (this.PaddleShapeChanged != null) {
				this.PaddleShapeChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokePaddleSizeChanged(PropertyChangedSource source) {
			if (this.PaddleSizeChanged != null) {
				this.PaddleSizeChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeReverseDirectionChanged(PropertyChangedSource source) {
			if (this.ReverseDirectionChanged != null) {
				this.ReverseDirectionChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeHoldableChanged(PropertyChangedSource source) {
			if (this.HoldableChanged != null) {
				this.HoldableChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeShowTextChanged(PropertyChangedSource source) {
			if (this.ShowTextChanged != null) {
				this.ShowTextChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeTextFormatterChanged(PropertyChangedSource source) {
			if (this.TextFormatterChanged != null) {
				this.TextFormatterChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void invokeTextFormatChanged(PropertyChangedSource source) {
			if (this.TextFormatChanged != null) {
				this.TextFormatChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		#endregion

		#region Setters
		/// <summary>
		/// MinValueChanged fires before the value is re-clamped, so its handlers can still see a
		/// Value outside the new range. The minimum is not compared with the maximum.
		/// </summary>
		protected void setMinValue(int value, PropertyChangedSource source) {
			int oldMin = minVal;
			minVal = value;
			if (oldMin != minVal) {
				invokeMinValueChanged(source);
			}
			// With ReverseDirection on, the stored val survives while the public Value shifts: for
			// min 0, max 10 and val 3, Value is 7; after setting max 20, Value is 17, which is in
			// range, so val stays 20 - 17 + 0 = 3.
			boundValue();
		}

		protected void setMaxValue(int value, PropertyChangedSource source) {
			int oldMax = maxVal;
			maxVal = value;
			if (oldMax != maxVal) {
				invokeMaxValueChanged(source);
			}
			// Re-clamps after the new maximum; as with the minimum, MaxValueChanged has already
			// fired by this point.
			boundValue();
		}

		protected void setIncrementCount(int value, PropertyChangedSource source) {
			// Zero or negative steps are rejected before any state changes.
			if (value < 1) {
				throw new ArgumentException("Increment count '" + value + "' must be at least one.");
			}
			int oldStep = incrementCount;
			incrementCount = value;
			if (oldStep != incrementCount) {
				invokeIncrementCountChanged(source);
			}
		}

		/// <summary>
		/// Clamps first, then mirrors when reversed. For example, with min 0 and max 10 in reverse,
		/// a value of 12 clamps to 10 and is stored as 0. The event compares stored values, so a
		/// clamped no-op raises nothing.
		/// </summary>
		protected void setValue(int value, PropertyChangedSource source) {
			int oldVal = this.val;
			if (reverseDirection) {
				this.val = maxVal - boundValue(value) + minVal;
			} else {
				this.val = boundValue(value);
			}
			if (oldVal != this.val) {
				invokeValueChanged(source);
			}
		}

		protected void setShowPaddle(bool value, PropertyChangedSource source) {
			bool oldValue = showPaddle;
			showPaddle = value;
			if (oldValue != showPaddle) {
				invokeShowPaddleChanged(source);
			}
		}

		protected void setPaddleShape(ScrollbarPaddleShape value, PropertyChangedSource source) {
			ScrollbarPaddleShape oldValue = paddleShape;
			paddleShape = value;
			if (oldValue != paddleShape) {
				invokePaddleShapeChanged(source);
			}
		}

		protected void setPaddleSize(int value, PropertyChangedSource source) {
			// Zero is allowed; negatives throw before the field changes.
			if (value < 0) {
				throw new ArgumentException("Paddle size '" + value + "' must not be less than zero.");
			}
			int oldValue = paddleSize;
			paddleSize = value;
			if (oldValue != paddleSize) {
				invokePaddleSizeChanged(source);
			}
		}

		/// <summary>
		/// Keeps the public Value the same across the flip by reading it first and writing it back
		/// afterwards, which re-mirrors val. For example, with min 0 and max 10, Value 3 (val 3)
		/// becomes val 7. ReverseDirectionChanged fires before this restoration, and ValueChanged
		/// follows unless val sits at the midpoint.
		/// </summary>
		protected void setReverseDirection(bool value, PropertyChangedSource source) {
			int oldVal = this.Value;
			bool oldValue = reverseDirection;
			reverseDirection = value;
			if (oldValue != reverseDirection) {
				invokeReverseDirectionChanged(source);
			}
			this.Value = oldVal;
		}

		protected void setHoldable(bool value, PropertyChangedSource source) {
			// Both buttons are set together, and the event compares against buttonLess, which the
			// Holdable getter reads.
			bool oldValue = buttonLess.Holdable;
			buttonLess.Holdable = value;
			buttonMore.Holdable = value;
			if (oldValue != buttonLess.Holdable) {
				invokeHoldableChanged(source);
			}
		}

		protected void setShowText(bool value, PropertyChangedSource source) {
			bool oldValue = showText;
			showText = value;
			if (oldValue != showText) {
				invokeShowTextChanged(source);
			}
		}

		protected void setTextFormatter(ValueTextFormatter value, PropertyChangedSource source) {
			ValueTextFormatter oldValue = textFormatter;
			textFormatter = value;
			// Delegate inequality compares target and method, so assigning an equal delegate
			// raises no event.
			if (oldValue != textFormatter) {
				invokeTextFormatterChanged(source);
			}
		}

		protected void setTextFormat(string value, PropertyChangedSource source) {
			string oldValue = textFormat;
			textFormat = value;
			// String inequality compares contents, so setting identical text raises no event.
			if (oldValue != textFormat) {
				invokeTextFormatChanged(source);
			}
		}
		#endregion
	}
}
