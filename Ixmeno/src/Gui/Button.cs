/*
 * Button control that produces clicks from the mouse, via the base Control's state, and from up to
 * two keyboard combinations, and draws its text in a style chosen by its current state. The
 * constructor turns the four per-state text appearances from ButtonSettings into four text
 * renderers. updateState runs each frame: it decides the new state, detects a click, plays sounds,
 * sets the cursor and asks for a new layout. draw then picks the renderer that matches that state.
 * Property setters raise change events, and most of them also ask for re-layout, which reaches
 * doAutoSize through autoPosition when AutoSize is on.
 */
using System;
using System.Drawing;
using Ixmeno;
using Ixmeno.Input;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using DorsaTor;
using Ixmeno.Audio;
using Ixmeno.Time;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A Control that can gets clicked.  Can have a hotkey.
    /// </summary>
    public class Button : Control, IAutoSizeable
    {
        /// <summary>
        /// The set of data that is used to create Buttons.
        /// </summary>
        [DeserializeOnce, AutoSerializable]
        public class ButtonSettings
        {
            /// <summary>
            /// Handed to the base Control constructor before this object stores the settings.
            /// </summary>
            [Serial]
            public ControlSettings ControlSettings;
            /// <summary>
            /// There is one text appearance for each of the four states. The constructor copies
            /// each one into its own TextRenderer once.
            /// </summary>
            [Serial]
            public GuiTextSettings StateNoneTextAppearance;
            [Serial]
            public GuiTextSettings StateOverTextAppearance;
            [Serial]
            public GuiTextSettings StateDownTextAppearance;
            [Serial]
            public GuiTextSettings StateDisabledTextAppearance;
            /// <summary>
            /// Both hold intervals go into the Ticker that repeats clicks while a holdable button
            /// stays down.
            /// </summary>
            [Serial]
            public int HoldIntervalInit;
            [Serial]
            public int HoldIntervalNorm;
            /// <summary>
            /// When this is null, the cursor is left as it is.
            /// </summary>
            [Serial]
            public Cursor MouseOverCursor;
            /// <summary>
            /// When a sound effect is null, that sound is skipped.
            /// </summary>
            [Serial]
            public IEffect ClickSound;
            [Serial]
            public IEffect MouseEnterSound;
        }

        /// <summary>
        /// Kept for the sounds, the cursor and the per-state appearances, which are read again at
        /// draw and auto-size time.
        /// </summary>
        private ButtonSettings settings;

        /// <summary>
        /// Null or empty means no hotkey for this slot; updateState checks both cases.
        /// </summary>
        private Key[] hotkeyCombo;
        private Key[] secondaryHotkeyCombo;
        /// <summary>
        /// Holdable buttons click repeatedly through the ticker while down, and do not click on
        /// release.
        /// </summary>
        private bool holdable;
        private bool autoSize;
        /// <summary>
        /// Size.Empty (0×0) means no limit. Otherwise both dimensions are applied, so a MaxSize
        /// with one zero component clamps that dimension to zero.
        /// </summary>
        private Size minSize = Size.Empty;
        private Size maxSize = Size.Empty;
        /// <summary>
        /// IntRect.Empty means unbounded. Otherwise auto-size pulls in only the right and bottom
        /// edges.
        /// </summary>
        private IntRect bounds = IntRect.Empty;

        /// <summary>
        /// All four renderers always hold the same text (see setText). They differ only in style.
        /// </summary>
        private TextRenderer trNone;
        private TextRenderer trOver;
        private TextRenderer trDown;
        private TextRenderer trDisabled;
        /// <summary>
        /// Reset whenever the button is not Down, so each new hold starts the tick sequence over.
        /// </summary>
        private Ticker ticker;

        /// <summary>
        /// True only for the updateState call that registered a click, because it is cleared at the
        /// start of each call.
        /// </summary>
        private bool wasClicked;

        /// <summary>
        /// An event is raised when the button gets clicked.
        /// </summary>
        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// An event is raised when the button's text changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TextChanged;

        /// <summary>
        /// An event is raised when the button's hotkey combo changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> HotkeyComboChanged;

        /// <summary>
        /// An event is raised when the button's secondary hotkey combo changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SecondaryHotkeyComboChanged;

        /// <summary>
        /// An event is raised when the button's holdability changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> HoldableChanged;

        /// <summary>
        /// An event is raised when the button's autosizable state changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;

        /// <summary>
        /// An event is raised when the button's minimum size changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

        /// <summary>
        /// An event is raised when the button's maximum size changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

        /// <summary>
        /// An event is raised when the button's bounds change.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

        /// <summary>
        /// The text of each renderer stays at the renderer's default until Text is set.
        /// </summary>
        public Button(Display dis, ButtonSettings settings)
            : base(settings.ControlSettings)
        {
            this.settings = settings;
            // This copy is made once. Later edits to the settings object do not reach the
            // renderers, except XScale and YScale, which doAutoSize copies again.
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
            // The ticker gets the initial and normal hold intervals, in that order.
            ticker = new Ticker(settings.HoldIntervalInit, settings.HoldIntervalNorm);
        }

        /// <summary>
        /// Runs even when AutoSize is off. It measures from the current Position and applies the
        /// result as an API change.
        /// </summary>
        public void DoAutoSize()
        {
            IntRect newPos = Position;
            doAutoSize(ref newPos);
            setPosition(newPos, PropertyChangedSource.API);
        }

        /// <summary>
        /// Read from the None renderer, because setText writes the same string to all four.
        /// </summary>
        [Serial, Optional]
        public string Text
        {
            get
            {
                return trNone.Text;
            }
            set
            {
                setText(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Setting an array that is a different object but holds the same keys still counts as a
        /// change, because setHotkeyCombo compares references.
        /// </summary>
        [Serial, Optional]
        public Key[] HotkeyCombo
        {
            get
            {
                return hotkeyCombo;
            }
            set
            {
                setHotkeyCombo(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Write-only shortcut. Key.Unknown clears the combo; any other key becomes a one-key
        /// combo.
        /// </summary>
        [Serial, Optional]
        public Key Hotkey
        {
            set
            {
                if (value == Key.Unknown)
                {
                    HotkeyCombo = null;
                }
                else
                {
                    HotkeyCombo = new Key[] { value };
                }
            }
        }

        [Serial, Optional]
        public Key[] SecondaryHotkeyCombo
        {
            get
            {
                return secondaryHotkeyCombo;
            }
            set
            {
                setSecondaryHotkeyCombo(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Same rules as Hotkey, applied to the secondary combo.
        /// </summary>
        [Serial, Optional]
        public Key SecondaryHotkey
        {
            set
            {
                if (value == Key.Unknown)
                {
                    SecondaryHotkeyCombo = null;
                }
                else
                {
                    SecondaryHotkeyCombo = new Key[] { value };
                }
            }
        }

        [Serial, Optional]
        public bool Holdable
        {
            get
            {
                return holdable;
            }
            set
            {
                setHoldable(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Turning this on or off always asks for re-layout, but autoPosition only resizes while it
        /// is true.
        /// </summary>
        [Serial, Optional]
        public bool AutoSize
        {
            get
            {
                return autoSize;
            }
            set
            {
                setAutoSize(value, PropertyChangedSource.API);
            }
        }

        [Serial, Optional]
        public Size MinSize
        {
            get
            {
                return minSize;
            }
            set
            {
                setMinSize(value, PropertyChangedSource.API);
            }
        }

        [Serial, Optional]
        public Size MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                setMaxSize(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Only the right and bottom edges are checked against these bounds during auto-size.
        /// </summary>
        [Serial, Optional]
        public IntRect Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                setBounds(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Only meaningful right after updateState, because it is cleared each time that method
        /// starts.
        /// </summary>
        public bool WasClicked
        {
            get
            {
                return wasClicked;
            }
        }

        [Serial]
        public ButtonSettings Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Decides the frame's state: hotkeys first, then the base mouse logic. It then turns state
        /// changes into clicks, sounds, cursor changes and re-layout requests.
        /// </summary>
        protected override void updateState(Vector scale, IntRect pos, IntRect innerPos,
            Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume,
            out State state, out bool reacted)
        {
            // Taken before any change, so every transition test below compares against the
            // previous frame.
            State oldState = getState();
            wasClicked = false;
            bool isHotkeyCombo = hotkeyCombo != null && hotkeyCombo.Length > 0;
            bool isSecondaryHotkeyCombo = secondaryHotkeyCombo != null && secondaryHotkeyCombo.Length > 0;
            // Hotkeys are only examined when the button, its state and its parent are all enabled.
            // Otherwise only the base logic decides.
            if (Visible && Enabled && oldState != State.Disabled && Parent.ClientState != State.Disabled)
            {
                if (isHotkeyCombo || isSecondaryHotkeyCombo)
                {
                    // In holdable mode, simply holding either combo keeps the button Down. No
                    // release is needed.
                    if (holdable)
                    {
                        // The primary combo is tested first. When it matches, the secondary combo
                        // is not looked at in this frame.
                        if (isHotkeyCombo && kb.KeysAreDown(hotkeyCombo))
                        {
                            state = State.Down;
                            reacted = true;
                        }
                        else if (isSecondaryHotkeyCombo && kb.KeysAreDown(secondaryHotkeyCombo))
                        {
                            state = State.Down;
                            reacted = true;
                        }
                        else
                        {
                            // Neither combo is held, so the mouse handling in the base decides the
                            // state.
                            base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                                state, out reacted);
                        }
                    }
                    else
                    {
                        // Read as (held and already Down) or just pressed. A fresh press starts
                        // Down, and it only stays Down while the keys remain held. For example,
                        // pressing both keys of a two-key combo gives Down, and keeping them held
                        // the next frames keeps Down.
                        if (isHotkeyCombo && (kb.KeysAreDown(hotkeyCombo) &&
                            oldState == State.Down || kb.KeysWerePressed(hotkeyCombo)))
                        {
                            state = State.Down;
                            reacted = true;
                        }
                        else if (isHotkeyCombo && kb.KeysWereReleased(hotkeyCombo) && oldState == State.Down)
                        {
                            // Releasing the combo while Down counts as a click. The base call that
                            // follows then supplies the final state and reacted through its out
                            // parameters.
                            state = State.None;
                            reacted = false;
                            wasClicked = true;
                            base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                                state, out reacted);
                        }
                        else if (isSecondaryHotkeyCombo && (kb.KeysAreDown(secondaryHotkeyCombo) &&
                            oldState == State.Down || kb.KeysWerePressed(secondaryHotkeyCombo)))
                        {
                            state = State.Down;
                            reacted = true;
                        }
                        else if (isSecondaryHotkeyCombo && kb.KeysWereReleased(secondaryHotkeyCombo) && oldState == State.Down)
                        {
                            state = State.None;
                            reacted = false;
                            wasClicked = true;
                            base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                                state, out reacted);
                        }
                        else
                        {
                            // No hotkey event this frame, so the mouse decides.
                            base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                                state, out reacted);
                        }
                    }
                }
                else
                {
                    base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                        state, out reacted);
                }
            }
            else
            {
                base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out
                    state, out reacted);
            }
            // Holdable buttons click only through the ticker. The Over-after-Down rule below does
            // not apply to them.
            if (holdable)
            {
                if (state == State.Down)
                {
                    // Whether this frame produces a repeat click is decided by Ticker.Tick from
                    // the clock time.
                    if (ticker.Tick(clock.Time))
                    {
                        wasClicked = true;
                    }
                }
                else
                {
                    // Resetting here makes the next hold begin from the first interval again.
                    ticker.Reset();
                }
            }
            else if (state == State.Over && oldState == State.Down)
            {
                // A non-holdable button clicks when it goes from Down to Over, meaning the mouse
                // was released over it.
                wasClicked = true;
            }
            // A single check, so even if several paths set wasClicked, there is only one sound and
            // one Clicked event per frame.
            if (wasClicked)
            {
                playClickSound(squawker, volume);
                invokeClicked();
            }
            // The enter sound plays only when coming from None or Disabled. Going from Down back
            // to Over is silent.
            if (state == State.Over && (oldState == State.None || oldState == State.Disabled))
            {
                playMouseEnterSound(squawker, volume);
            }
            // Set the cursor.
            if (pos.Contains(mouse.Location))
            {
                // The hover cursor is only set while the mouse is inside pos and the button is
                // Over or Down.
                if (state == State.Over || state == State.Down)
                {
                    setMouseOverCursor(cm);
                }
            }
            // Each state can use a different font or scale, so a state change can change the
            // auto-size result.
            if (autoSize && oldState != state)
            {
                setNeedAutoPosition();
            }
        }

        protected virtual void setMouseOverCursor(CursorManager cm)
        {
            if (cm != null && settings.MouseOverCursor != null)
            {
                cm.Cursor = settings.MouseOverCursor;
            }
        }

        protected virtual void playClickSound(Squawker squawker, double volume)
        {
            if (squawker != null && settings.ClickSound != null)
            {
                // The effect's own volume is scaled by the caller's volume. For example, 0.5 × 0.8
                // gives 0.4.
                squawker.Play(settings.ClickSound.Sound, settings.ClickSound.Volume *
                    volume, settings.ClickSound.Speed, false);
            }
        }

        protected virtual void playMouseEnterSound(Squawker squawker, double volume)
        {
            if (squawker != null && settings.MouseEnterSound != null)
            {
                squawker.Play(settings.MouseEnterSound.Sound, settings.MouseEnterSound.Volume *
                    volume, settings.MouseEnterSound.Speed, false);
            }
        }
        
        /// <summary>
        /// The base draws the control first and the text is drawn after it, so the text lies on
        /// top.
        /// </summary>
        protected override void draw(Vector scale, IntRect pos, IntRect innerPos,
            Display dis, Clock clock)
        {
            base.draw(scale, pos, innerPos, dis, clock);
            drawText(scale, pos, innerPos, dis);
        }

        protected virtual void drawText(Vector scale, IntRect pos, IntRect innerPos, Display dis)
        {
            drawText(scale, dis, getCurTextRenderer(), getCurTextAppearance(), getCurTextPos(scale, innerPos));
        }

        /// <summary>
        /// Overridable final step. It hands the chosen renderer and appearance to
        /// GuiRenderer.DrawText.
        /// </summary>
        protected virtual void drawText(Vector scale, Display dis, TextRenderer tr, GuiTextSettings textAppearance, IntRect textPos)
        {
            GuiRenderer.DrawText(scale, dis, tr, textAppearance, textPos, this);
        }

        /// <summary>
        /// Maps the current state to its renderer. A state outside the four known ones throws
        /// NotImplementedException.
        /// </summary>
        private TextRenderer getCurTextRenderer()
        {
            State state = getState();
            switch (state)
            {
                case State.None: return trNone;
                case State.Over: return trOver;
                case State.Down: return trDown;
                case State.Disabled: return trDisabled;
                default: throw new NotImplementedException("Unknown state '" + state + "'.");
            }
        }

        /// <summary>
        /// Same mapping as getCurTextRenderer, but it returns the settings appearance, so both
        /// always agree on the state.
        /// </summary>
        private GuiTextSettings getCurTextAppearance()
        {
            State state = getState();
            switch (state)
            {
                case State.None: return settings.StateNoneTextAppearance;
                case State.Over: return settings.StateOverTextAppearance;
                case State.Down: return settings.StateDownTextAppearance;
                case State.Disabled: return settings.StateDisabledTextAppearance;
                default: throw new NotImplementedException("Unknown state '" + state + "'.");
            }
        }

        /// <summary>
        /// Hook for subclasses. By default the text fills the whole inner rectangle.
        /// </summary>
        protected virtual IntRect getCurTextPos(Vector scale, IntRect innerPos)
        {
            return innerPos;
        }

        /// <summary>
        /// Measures the current state's renderer, so the result can change when the state changes.
        /// </summary>
        protected Vector getTextSize()
        {
            return getCurTextRenderer().BoundingRect.Size;
        }

        protected Rect getCharPos(int index)
        {
            return getCurTextRenderer().GetCharPosition(index);
        }

        /// <summary>
        /// Leaves pos unchanged unless AutoSize is on.
        /// </summary>
        protected override void autoPosition(ref IntRect pos)
        {
            if (autoSize)
            {
                doAutoSize(ref pos);
            }
        }

        /// <summary>
        /// Resizes pos to fit the current state's text plus its borders, then applies MinSize,
        /// MaxSize and Bounds in that order. The location of pos is kept, and only its size is
        /// replaced.
        /// </summary>
        protected virtual void doAutoSize(ref IntRect pos)
        {
            TextRenderer tr = getCurTextRenderer();
            GuiTextSettings ta = getCurTextAppearance();
            // Lays the renderer out inside the border at scale 1, so the bounding rect it reports
            // is in unscaled units.
            tr.Position = getInnerRect(pos, new Vector(1, 1));
            // XScale and YScale are restored from the appearance before measuring, so the size
            // comes from the configured scale.
            tr.XScale = ta.XScale;
            tr.YScale = ta.YScale;
            // The text box is widened by each border and by 2 extra on the right and bottom. For
            // example, text 50 wide with 3-pixel side borders gives width 3+50+3+2 = 58. The int
            // casts drop fractions.
            IntRect newRect = IntRect.FromLTRB(
                (int)tr.BoundingRect.Left - getBorderSizeLeft(1),
                (int)tr.BoundingRect.Top - getBorderSizeTop(1),
                (int)tr.BoundingRect.Right + getBorderSizeRight(1) + 2,
                (int)tr.BoundingRect.Bottom + getBorderSizeBottom(1) + 2);
            // Only the size is taken from the measured rectangle.
            pos.Size = newRect.Size;

            // Minimum limits run before maximum limits, so when the two conflict, MaxSize wins.
            if (minSize != Size.Empty)
            {
                if (pos.Width < minSize.Width)
                {
                    pos.Width = minSize.Width;
                }
                if (pos.Height < minSize.Height)
                {
                    pos.Height = minSize.Height;
                }
            }
            if (maxSize != Size.Empty)
            {
                if (pos.Width > maxSize.Width)
                {
                    pos.Width = maxSize.Width;
                }
                if (pos.Height > maxSize.Height)
                {
                    pos.Height = maxSize.Height;
                }
            }

            // Only the right and bottom edges are compared with the bounds. The left and top edges
            // are not checked.
            if (bounds != IntRect.Empty)
            {
                if (pos.Right > bounds.Right)
                {
                    pos.Right = bounds.Right;
                }
                if (pos.Bottom > bounds.Bottom)
                {
                    pos.Bottom = bounds.Bottom;
                }
            }
        }

        /// <summary>
        /// Protected so that subclasses can raise Clicked without going through updateState.
        /// </summary>
        protected void invokeClicked()
        {
            if (Clicked != null)
            {
                Clicked(this, EventArgs.Empty);
            }
        }

        private void invokeTextChanged(PropertyChangedSource source)
        {
            if (TextChanged != null)
            {
                TextChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeHotkeyComboChanged(PropertyChangedSource source)
        {
            if (HotkeyComboChanged != null)
            {
                HotkeyComboChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeSecondaryHotkeyComboChanged(PropertyChangedSource source)
        {
            if (SecondaryHotkeyComboChanged != null)
            {
                SecondaryHotkeyComboChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeHoldableChanged(PropertyChangedSource source)
        {
            if (HoldableChanged != null)
            {
                HoldableChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeAutoSizeChanged(PropertyChangedSource source)
        {
            if (AutoSizeChanged != null)
            {
                AutoSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeMinSizeChanged(PropertyChangedSource source)
        {
            if (MinSizeChanged != null)
            {
                MinSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeMaxSizeChanged(PropertyChangedSource source)
        {
            if (MaxSizeChanged != null)
            {
                MaxSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeBoundsChanged(PropertyChangedSource source)
        {
            if (BoundsChanged != null)
            {
                BoundsChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        /// <summary>
        /// Writes the text to all four renderers, so a state change never shows stale text.
        /// </summary>
        protected void setText(string value, PropertyChangedSource source)
        {
            string old = trNone.Text;
            trNone.Text = value;
            trOver.Text = value;
            trDown.Text = value;
            trDisabled.Text = value;
            // Compares against the renderer's stored text after assignment, using string value
            // equality.
            if (old != trNone.Text)
            {
                invokeTextChanged(source);
                if (autoSize)
                {
                    setNeedAutoPosition();
                }
            }
        }

        protected void setHotkeyCombo(Key[] value, PropertyChangedSource source)
        {
            Key[] old = hotkeyCombo;
            hotkeyCombo = value;
            // A reference comparison, so assigning the same array object raises no event.
            if (old != hotkeyCombo)
            {
                invokeHotkeyComboChanged(source);
            }
        }

        protected void setSecondaryHotkeyCombo(Key[] value, PropertyChangedSource source)
        {
            Key[] old = secondaryHotkeyCombo;
            secondaryHotkeyCombo = value;
            if (old != secondaryHotkeyCombo)
            {
                invokeSecondaryHotkeyComboChanged(source);
            }
        }

        protected void setHoldable(bool value, PropertyChangedSource source)
        {
            bool old = holdable;
            holdable = value;
            if (old != holdable)
            {
                invokeHoldableChanged(source);
            }
        }

        /// <summary>
        /// Asks for re-layout on every change, including turning AutoSize off. autoPosition then
        /// does nothing.
        /// </summary>
        protected void setAutoSize(bool value, PropertyChangedSource source)
        {
            bool old = autoSize;
            autoSize = value;
            if (old != autoSize)
            {
                invokeAutoSizeChanged(source);
                setNeedAutoPosition();
            }
        }

        /// <summary>
        /// Asks for re-layout even when AutoSize is off. In that case autoPosition ignores the
        /// request.
        /// </summary>
        protected void setMinSize(Size value, PropertyChangedSource source)
        {
            Size old = minSize;
            minSize = value;
            if (old != minSize)
            {
                invokeMinSizeChanged(source);
                setNeedAutoPosition();
            }
        }

        protected void setMaxSize(Size value, PropertyChangedSource source)
        {
            Size old = maxSize;
            maxSize = value;
            if (old != maxSize)
            {
                invokeMaxSizeChanged(source);
                setNeedAutoPosition();
            }
        }

        /// <summary>
        /// An IntRect.Empty value removes the edge clamp the next time doAutoSize runs.
        /// </summary>
        protected void setBounds(IntRect value, PropertyChangedSource source)
        {
            IntRect old = bounds;
            bounds = value;
            if (old != bounds)
            {
                invokeBoundsChanged(source);
                setNeedAutoPosition();
            }
        }
    }
}
