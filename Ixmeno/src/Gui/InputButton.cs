using System;
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Time;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A button that accepts input from the user.
    /// </summary>
    public class InputButton : Button
    {
        /// <summary>
        /// Caret placement and blink timing come from here; CaretBlinkInterval must be nonzero or
        /// the blink modulo in drawCaret throws DivideByZeroException.
        /// </summary>
        private InputButtonSettings settings;
        private CharFilter filter = CharFilters.Default;
        private int minLength;
        private int maxLength = int.MaxValue;
        private bool focused, autoFocus = true;
        /// <summary>
        /// Index into Text where the next typed character goes, kept between 0 and Text.Length.
        /// </summary>
        private int caretPos;
        /// <summary>
        /// -1 means the blink cycle restarts on the next draw, which shows the caret at once; caret
        /// moves, edits and gaining focus set it.
        /// </summary>
        private int blinkOffset = -1;

        /// <summary>
        /// Creates a new input button.
        /// </summary>
        /// <param name="dis"></param>
        /// <param name="settings"></param>
        public InputButton(Display dis, InputButtonSettings settings)
            : base(dis, settings.ButtonSettings)
        {
            this.settings = settings;
            this.Clicked += onClicked;
            this.TextChanged += onTextChanged;
        }
        
        // Updates the button's state.
        protected override void updateState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse,
            Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, out State state, out bool reacted)
        {
            // The base runs first so getState reports this frame's state before focus and typing
            // are handled.
            base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);

            // Unfocusing comes before typed input, so characters queued on a frame where the left
            // button is held elsewhere are not inserted.
            autoUnfocus(mouse);
            moveCaret(kb);
            handleTypedInput(kb);
        }

        // Automatically unfocuses input when mouse is clicked.
        protected virtual void autoUnfocus(Mouse mouse)
        {
            // Holding the left button over this button keeps it in State.Down, so only a press
            // elsewhere drops focus.
            if (autoFocus && mouse.ButtonIsDown(MouseButton.Left) && getState() != State.Down)
                setFocused(false, PropertyChangedSource.User);
        }

        // Automatically moves the caret.
        protected virtual void moveCaret(Keyboard kb)
        {
            // Move the caret if the arrow keys were pressed.
            if (kb.KeyWasPressed(Key.Left) && caretPos > 0)
            {
                caretPos--;
                blinkOffset = -1;
            }
            else if (kb.KeyWasPressed(Key.Right) && caretPos < Text.Length)
            {
                caretPos++;
                blinkOffset = -1;
            }
        }
        
        // Handles typed input.
        protected virtual void handleTypedInput(Keyboard kb)
        {
            // When disabled or unfocused the queue is not drained, so typed characters stay with
            // the keyboard.
            State state = getState();
            if (state != State.Disabled && focused)
            {
                // Remove typed characters one-by-one and process them.
                while (kb.TypedCharacterCount > 0)
                {
                    char c = kb.DequeueTypedChar();
                    switch (c)
                    {
                        // Backspace: remove text if possible, and don't add to text.
                        case '\b':
                            // Deletes the character before the caret; text at minLength or shorter
                            // never shrinks, and at caret 0 nothing is removed.
                            if (Text.Length > minLength && caretPos > 0)
                            {
                                var newText = Text.Remove(caretPos - 1, 1);
                                setText(newText, PropertyChangedSource.User);
                                // onTextChanged leaves the caret alone for user edits, so it is
                                // moved back here.
                                caretPos--;
                            }
                            blinkOffset = -1;
                            break;

                        // Else: filter out invalid characters, but add the rest.
                        default:
                            // Backspace never reaches the filter; a filter result of '\0' or any
                            // control character is dropped.
                            char fChar = filter(c);
                            if (fChar != '\0' && !char.IsControl(fChar))
                            {
                                // At maxLength the character is dropped but the blink still
                                // restarts.
                                if (Text.Length < maxLength)
                                {
                                    var newText = Text.Insert(caretPos, fChar.ToString());
                                    setText(newText, PropertyChangedSource.User);
                                    caretPos++;
                                }
                                blinkOffset = -1;
                            }
                            break;
                    }
                }
            }
        }

        // Draws the button.
        protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
        {
            base.draw(scale, pos, innerPos, dis, clock);
            // Drawn after the base so the caret sits on top of the text.
            if (focused)
                scale = drawCaret(scale, dis, clock);
        }

        // Draws the caret.
        protected virtual Vector drawCaret(Vector scale, Display dis, Clock clock)
        {
            // If there is no blink offset, reset it.
            if (blinkOffset == -1)
                blinkOffset = clock.Time;

            // Draw the caret.
            int blinkInt = settings.CaretBlinkInterval;
            // Visible in the first half of each interval: with an interval of 1000, shown for
            // elapsed 0-499 and hidden for 500-999.
            if (focused && (clock.Time - blinkOffset) % blinkInt < blinkInt / 2)
            {
                // The caret sits at the right edge of the character before it, with CaretWidth
                // scaled by scale.X.
                var pos = getCharPos(caretPos - 1);
                pos.X = pos.Right;
                pos.Width = settings.CaretWidth * scale.X;
                var pic = getCurCaretPicture();
                dis.State.SetToPicture(pic);
                dis.Draw(new Quad(pos, pic.Color, pic.Source));
            }
            return scale;
        }
        
        // Gets the current caret picture.
        private IPicture getCurCaretPicture()
        {
            // The caret picture follows the button state; any other state throws.
            switch (getState())
            {
                case State.None: return settings.StateNoneCaretPicture;
                case State.Over: return settings.StateOverCaretPicture;
                case State.Down: return settings.StateDownCaretPicture;
                case State.Disabled: return settings.StateDisabledCaretPicture;
                default: throw new NotImplementedException("Unknown state '" + getState() + "'.");
            }
        }

        // Gets the current text position.
        protected override IntRect getCurTextPos(Vector scale, IntRect innerPos)
        {
            var pos = base.getCurTextPos(scale, innerPos);
            int textWidth = (int)getTextSize().X;
            // Text wider than the box is shifted left by the overflow so its end stays visible.
            // With width 100 and text 130, X moves by -30; text that fits gives Math.Min 0 and no
            // shift.
            return new IntRect(pos.X + Math.Min(0, pos.Width - textWidth), pos.Y, pos.Width, pos.Height);
        }
        
        // Handles the click event.
        protected virtual void onClicked(object sender, EventArgs e)
        {
            // Clicks give focus only while autoFocus is on.
            if (autoFocus)
            {
                setFocused(true, PropertyChangedSource.User);
                blinkOffset = -1;
            }
        }

        // Handles the text changed event.
        protected virtual void onTextChanged(object sender, PropertyChangedEventArgs e)
        {
            // Text set by the API or another non-user source moves the caret to the end, so the
            // caret never points past the new text.
            if (e.Source != PropertyChangedSource.User)
                caretPos = Text.Length;
        }

        /// <summary>
        /// Occurs when the character filter is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> CharFilterChanged;

        /// <summary>
        /// Occurs when the minimum length is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MinLengthChanged;

        /// <summary>
        /// Occurs when the maximum length is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MaxLengthChanged;

        /// <summary>
        /// Occurs when the focused flag is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> FocusedChanged;

        /// <summary>
        /// Occurs when the autofocus flag is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> AutoFocusChanged;
        
        // Invokes the CharFilterChanged event.
        private void invokeCharFilterChanged(PropertyChangedSource source)
        {
            if (CharFilterChanged != null)
                CharFilterChanged(this, new PropertyChangedEventArgs(source));
        }

        // Invokes the MinLengthChanged event.
        private void invokeMinLengthChanged(PropertyChangedSource source)
        {
            if (MinLengthChanged != null)
                MinLengthChanged(this, new PropertyChangedEventArgs(source));
        }

        // Invokes the MaxLengthChanged event.
        private void invokeMaxLengthChanged(PropertyChangedSource source)
        {
            if (MaxLengthChanged != null)
                MaxLengthChanged(this, new PropertyChangedEventArgs(source));
        }

        // Invokes the FocusedChanged event.
        private void invokeFocusedChanged(PropertyChangedSource source)
        {
            if (FocusedChanged != null)
                FocusedChanged(this, new PropertyChangedEventArgs(source));
        }

        // Invokes the AutoFocusChanged event.
        private void invokeAutoFocusChanged(PropertyChangedSource source)
        {
            if (AutoFocusChanged != null)
                AutoFocusChanged(this, new PropertyChangedEventArgs(source));
        }
        
        /// <summary>
        /// Sets the filter that determines which characters are allowed to be input into this input button.
        /// </summary>
        protected void setCharFilter(CharFilter value, PropertyChangedSource source)
        {
            var old = this.filter;
            this.filter = value;
            if (old != this.filter)
                invokeCharFilterChanged(source);
        }

        /// <summary>
        /// Sets the minimum number of characters this button can have.
        /// </summary>
        protected void setMinLength(int value, PropertyChangedSource source)
        {
            // Neither limit trims or checks the existing text; they only govern later typed edits.
            int old = minLength;
            minLength = value;
            if (old != minLength)
                invokeMinLengthChanged(source);
        }

        /// <summary>
        /// Sets the maximum number of characters this button can have.
        /// </summary>
        protected void setMaxLength(int value, PropertyChangedSource source)
        {
            int old = maxLength;
            maxLength = value;
            if (old != maxLength)
                invokeMaxLengthChanged(source);
        }

        /// <summary>
        /// Sets whether this button should be focused, meaning it receives typed input.
        /// </summary>
        protected void setFocused(bool value, PropertyChangedSource source)
        {
            // Gaining focus restarts the blink so the caret shows immediately.
            if (!focused && value)
                blinkOffset = -1;

            bool old = focused;
            focused = value;
            if (old != focused)
            {
                // Any change of focus moves the caret to the end of the text.
                caretPos = Text.Length;
                invokeFocusedChanged(source);
            }
        }

        /// <summary>
        /// Sets whether this button should be automatically focused when it is clicked, and
        /// automatically unfocused when any other button is focused.
        /// </summary>
        protected void setAutoFocus(bool value, PropertyChangedSource source)
        {
            bool old = autoFocus;
            autoFocus = value;
            if (old != autoFocus)
                invokeAutoFocusChanged(source);
        }
        
        /// <summary>
        /// Gets or sets the filter that determines which characters are allowed to be input into this input button.
        /// </summary>
        public CharFilter CharFilter
        {
            get { return filter; }
            set { setCharFilter(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Gets or sets the minimum number of characters this button can have.
        /// </summary>
        [Serial, Optional]
        public int MinLength
        {
            get { return minLength; }
            set { setMinLength(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Gets or sets the maximum number of characters this button can have.
        /// </summary>
        [Serial, Optional]
        public int MaxLength
        {
            get { return maxLength; }
            set { setMaxLength(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Gets or sets whether this button should be focused, meaning it receives typed input.
        /// </summary>
        [Serial, Optional]
        public bool Focused
        {
            get { return focused; }
            set { setFocused(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Gets or sets whether this button should be automatically focused when it is clicked, and
        /// automatically unfocused when any other button is focused.
        /// </summary>
        [Serial, Optional]
        public bool AutoFocus
        {
            get { return autoFocus; }
            set { setAutoFocus(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Gets this input button's settings.
        /// </summary>
        [Serial]
        public InputButtonSettings Settings { get { return settings; } }
        
        /// <summary>
        /// Settings that define an input button.
        /// </summary>
        [DeserializeOnce, AutoSerializable]
        public class InputButtonSettings
        {
            [Serial]
            public ButtonSettings ButtonSettings;
            [Serial]
            public IPicture StateNoneCaretPicture;
            [Serial]
            public IPicture StateOverCaretPicture;
            [Serial]
            public IPicture StateDownCaretPicture;
            [Serial]
            public IPicture StateDisabledCaretPicture;
            [Serial]
            public double CaretWidth;
            /// <summary>
            /// Measured in the same units as clock.Time; must be nonzero.
            /// </summary>
            [Serial]
            public int CaretBlinkInterval;
        }
    }
}
