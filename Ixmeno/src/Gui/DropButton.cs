/*
 * A button that shows and hides another GUI element, the target, and places that element beside
 * itself on screen. A click toggles the target, or with ShowOnMouseOver set, entering the button
 * shows it; after every state update, checkAutoHide may hide it again. Placement is lazy: the
 * setters and the position-changed handlers set needPosition, and positionTarget runs at the start
 * of both Input and Draw. It recomputes only when that flag is set or the parent's child offset
 * has moved. A dropper picture, chosen by button state and target visibility, is drawn inside the
 * button, and the text area shrinks to leave room for it.
 */
using System;

using Ixmeno.Input;
using Ixmeno.Time;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Cursors;
using Ixmeno.Audio;
using System.Drawing;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A target must also implement IArrangeable, because onNewTargetAdded and onOldTargetRemoved
    /// cast it to that interface to subscribe to its PositionChanged event.
    /// </summary>
    public class DropButton<TTarget> : Button,
        IDropButton
        where TTarget : class, IGui, IDroppable
    {
        #region PropertyChanged Events

        public event EventHandler<PropertyChangedEventArgs> ShowDropperChanged;
        public event EventHandler<PropertyChangedEventArgs> DropperPositionChanged;
        public event EventHandler<PropertyChangedEventArgs> TargetPositionModeChanged;
        public event EventHandler<PropertyChangedEventArgs> MinTargetSizeChanged;
        public event EventHandler<PropertyChangedEventArgs> ShowOnMouseOverChanged;
        public event EventHandler<PropertyChangedEventArgs> AutoHideChanged;
        public event EventHandler<PropertyChangedEventArgs> TargetClickedHideChanged;
        public event EventHandler<PropertyChangedEventArgs> HideTargetWhenDisabledChanged;
        public event EventHandler<PropertyChangedEventArgs> TargetChanged;

        #endregion

        #region Fields

        private bool showDropper = true;
        private DropperPosition dropperPosition = DropperPosition.Right;
        /// <summary>
        /// AutoPosition modes resize the target as well as move it, while AutoLocate modes only
        /// move it.
        /// </summary>
        private DropTargetPositionMode targetPosMode = DropTargetPositionMode.AutoPositionTopBottom;
        /// <summary>
        /// A lower bound on the target size, read only by the two AutoPosition modes.
        /// </summary>
        private Size minTargetSize = Size.Empty;
        private bool showOnMouseOver;
        private bool autoHide = true;
        private bool targetClickedHide = false;
        private bool hideTargetWhenDisabled = true;
        private DropButton.DropButtonSettings settings;

        private TTarget target;
        /// <summary>
        /// Dirty flag telling positionTarget to recompute the target's placement on its next call.
        /// </summary>
        private bool needPosition;
        /// <summary>
        /// After refreshScreenSize this holds the screen size divided by the draw scale, in the
        /// same units as AbsolutePosition. The constructor seeds it with the raw display size.
        /// </summary>
        private Size screenSize;
        /// <summary>
        /// The parent's ChildOffset at the last placement; when it differs, positionTarget runs
        /// even if needPosition is clear.
        /// </summary>
        private Point prevOffset = new Point(0, 0);

        #endregion

        #region Construction

        /// <summary>
        /// settings is dereferenced for the base constructor before this body runs, so it must not
        /// be null.
        /// </summary>
        public DropButton(Display dis, DropButton.DropButtonSettings settings)
            : base(dis, settings.ButtonSettings)
        {
            this.settings = settings;

            this.screenSize = dis.ScreenSize;

            // A forced move of the button itself marks the target for repositioning.
            this.PositionChanged += onPositionForced;
            this.EnabledChanged += onStatusChanged;
            this.VisibleChanged += onStatusChanged;
            this.Clicked += onClicked;
            this.MouseEnter += onMouseEnter;
        }

        #endregion

        #region Input/Drawing

        /// <summary>
        /// Positioning first means a target shown by this frame's input is already in place when
        /// the input is handled.
        /// </summary>
        public override void Input(Vector scale, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume)
        {
            // do this one first so we can properly handle auto-hide functionality
            // without a tiny pause before positioning
            positionTarget();

            base.Input(scale, mouse, kb, clock, cm, squawker, volume);
        }

        public override void Draw(Vector scale, Display dis, Clock clock)
        {
            // The screen size is refreshed before positioning, so a resize or scale change moves
            // the target in the same frame.
            refreshScreenSize(dis, scale);

            positionTarget();

            base.Draw(scale, dis, clock);
        }

        #endregion

        #region Properties

        [Optional]
        [Serial]
        public bool ShowDropper
        {
            get { return showDropper; }
            set { setShowDropper(value, PropertyChangedSource.API); }
        }

        [Serial]
        [Optional]
        public DropperPosition DropperPosition
        {
            get { return dropperPosition; }
            set { setDropperPosition(value, PropertyChangedSource.API); }
        }

        [Serial]
        [Optional]
        public DropTargetPositionMode TargetPositionMode
        {
            get { return targetPosMode; }
            set { setTargetPositionMode(value, PropertyChangedSource.API); }
        }

        [Optional]
        [Serial]
        public Size MinTargetSize
        {
            get { return minTargetSize; }
            set { setMinTargetSize(value, PropertyChangedSource.API); }
        }

        [Optional]
        [Serial]
        public bool ShowOnMouseOver
        {
            get { return showOnMouseOver; }
            set { setShowOnMouseOver(value, PropertyChangedSource.API); }
        }

        [Serial]
        [Optional]
        public bool AutoHide
        {
            get { return autoHide; }
            set { setAutoHide(value, PropertyChangedSource.API); }
        }

        [Optional]
        [Serial]
        public bool TargetClickedHide
        {
            get { return targetClickedHide; }
            set { setTargetClickedHide(value, PropertyChangedSource.API); }
        }

        [Optional]
        [Serial]
        public bool HideTargetWhenDisabled
        {
            get { return hideTargetWhenDisabled; }
            set { setHideTargetWhenDisabled(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Can be null. </summary>
        public TTarget Target
        {
            get { return target; }
            // Assigning a new target hides it, hooks its position events and marks it for
            // placement. Assigning null only detaches the old target.
            set { setTarget(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Only a getter; this is the same object passed to the constructor.
        /// </summary>
        [Serial]
        public DropButton.DropButtonSettings Settings
        {
            get { return settings; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The dropper is drawn after the base button, so it appears on top of the button face.
        /// </summary>
        protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
        {
            base.draw(scale, pos, innerPos, dis, clock);

            if (showDropper)
                drawDropper(scale, pos, innerPos, dis);
        }

        /// <summary>
        /// Example: a 1600x900 display at scale (2, 1.5) gives 800x600. Repositioning is flagged
        /// only when the result differs from the previous value.
        /// </summary>
        protected virtual void refreshScreenSize(Display dis, Vector scale)
        {
            Size oldScreenSize = screenSize;
            screenSize.Width = (int)(dis.ScreenSize.Width / scale.X);
            screenSize.Height = (int)(dis.ScreenSize.Height / scale.Y);
            if (oldScreenSize != screenSize)
                needPosition = true;
        }

        protected virtual void drawDropper(Vector scale, IntRect pos, IntRect innerPos, Display dis)
        {
            drawDropper(
                dis,
                getCurDropperPicture(),
                getCurDropperPos(scale, innerPos));
        }

        protected virtual void drawDropper(Display dis, Picture pic, IntRect pos)
        {
            drawTile(dis, pos, pic);
        }

        /// <summary>
        /// While the target is visible, the Hide set is used (a click would hide it); otherwise the
        /// Show set is used. A null target counts as not visible. Unknown states throw.
        /// </summary>
        private Picture getCurDropperPicture()
        {
            State state = getState();
            if (this.target != null && this.target.Visible)
            {
                switch (state)
                {
                    case State.None:
                        return this.settings.StateNoneHidePicture;

                    case State.Over:
                        return this.settings.StateOverHidePicture;

                    case State.Down:
                        return this.settings.StateDownHidePicture;

                    case State.Disabled:
                        return this.settings.StateDisabledHidePicture;

                    default:
                        throw new NotImplementedException(
                            "Unknown state '" + state + "'.");
                }
            }
            else
            {
                switch (state)
                {
                    case State.None:
                        return this.settings.StateNoneShowPicture;

                    case State.Over:
                        return this.settings.StateOverShowPicture;

                    case State.Down:
                        return this.settings.StateDownShowPicture;

                    case State.Disabled:
                        return this.settings.StateDisabledShowPicture;

                    default:
                        throw new NotImplementedException(
                            "Unknown state '" + state + "'.");
                }
            }
        }

        /// <summary>
        /// The dropper is sized as DropperSize times scale and centred across the side it sits on.
        /// Example: innerPos (10,20,100,30), DropperSize 16x16, scale 1, Right gives left 110-16=94
        /// and top 20+(30-16)/2=27, so the result is (94,27,16,16). With ShowDropper off, the size
        /// is 0x0.
        /// </summary>
        protected virtual IntRect getCurDropperPos(Vector scale, IntRect innerPos)
        {
            Size dropSize;
            if (this.showDropper)
                dropSize = new Size(
                    (int)(this.settings.DropperSize.Width * scale.X),
                    (int)(this.settings.DropperSize.Height * scale.Y));
            else
                dropSize = new Size(0, 0);

            switch (dropperPosition)
            {
                case DropperPosition.Left:
                    return new IntRect(
                        innerPos.Left,
                        innerPos.Top + (innerPos.Height - dropSize.Height) / 2,
                        dropSize.Width,
                        dropSize.Height);

                case DropperPosition.Top:
                    return new IntRect(
                        innerPos.Left + (innerPos.Width - dropSize.Width) / 2,
                        innerPos.Top,
                        dropSize.Width,
                        dropSize.Height);

                case DropperPosition.Right:
                    return new IntRect(
                        innerPos.Right - dropSize.Width,
                        innerPos.Top + (innerPos.Height - dropSize.Height) / 2,
                        dropSize.Width,
                        dropSize.Height);

                case DropperPosition.Bottom:
                    return new IntRect(
                        innerPos.Left + (innerPos.Width - dropSize.Width) / 2,
                        innerPos.Bottom - dropSize.Height,
                        dropSize.Width,
                        dropSize.Height);

                default:
                    throw new NotImplementedException(
                        "Unknown dropper position '" + dropperPosition + "'.");
            }
        }

        /// <summary>
        /// Cuts off the strip the dropper uses on its side. Example: the Right case above leaves
        /// text from 10 to 94 across the full height. The strip is 0 wide when ShowDropper is off,
        /// so the text then gets all of innerPos.
        /// </summary>
        protected override IntRect getCurTextPos(Vector scale, IntRect innerPos)
        {
            Size dropSize;
            if (this.showDropper)
                dropSize = new Size(
                    (int)(this.settings.DropperSize.Width * scale.X),
                    (int)(this.settings.DropperSize.Height * scale.Y));
            else
                dropSize = new Size(0, 0);

            switch (dropperPosition)
            {
                case DropperPosition.Left:
                    return IntRect.FromLTRB(
                        innerPos.Left + dropSize.Width,
                        innerPos.Top,
                        innerPos.Right,
                        innerPos.Bottom);

                case DropperPosition.Top:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top + dropSize.Height,
                        innerPos.Right,
                        innerPos.Bottom);

                case DropperPosition.Right:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top,
                        innerPos.Right - dropSize.Width,
                        innerPos.Bottom);

                case DropperPosition.Bottom:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top,
                        innerPos.Right,
                        innerPos.Bottom - dropSize.Height);

                default:
                    throw new NotImplementedException(
                        "Unknown dropper position '" + dropperPosition + "'.");
            }
        }

        /// <summary>
        /// When the target claimed input, the button reports itself as handled and in the None
        /// state, so it neither highlights nor clicks from the same input. checkAutoHide then runs
        /// with the final reacted value in both branches.
        /// </summary>
        protected override void updateState(
            Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume,
            out State state, out bool reacted)
        {
            // if target wants input, ignore
            if (this.target != null && this.target.Reacted)
            {
                state = State.None;
                reacted = true;
            }
            else
                base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);

            checkAutoHide(scale, pos, innerPos, mouse, kb, clock, cm, squawker, reacted);
        }

        /// <summary>
        /// With AutoHide and ShowOnMouseOver, the target is hidden on any update where neither the
        /// button nor the target reacted. With AutoHide alone, it is hidden only on an unclaimed
        /// left press. TargetClickedHide works independently: a left release inside the target's
        /// scaled AutoHideZone hides it.
        /// </summary>
        protected virtual void checkAutoHide(
            Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker,
            bool reacted)
        {
            if (this.target != null)
            {
                if (autoHide)
                {
                    if (showOnMouseOver)
                    {
                        if (!reacted)
                            this.target.Visible = false;
                    }
                    else
                    {
                        if (mouse.ButtonWasPressed(MouseButton.Left))
                        {
                            if (!reacted)
                                this.target.Visible = false;
                        }
                    }
                }

                if (targetClickedHide && this.target.Visible)
                {
                    if (mouse.ButtonWasReleased(MouseButton.Left))
                    {
                        if (Control.scaled(Target.AutoHideZone, scale).Contains(mouse.Location))
                            this.Target.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Parent is read before the target is checked, so it must be non-null whenever this runs.
        /// The flag and offset are only updated when a target exists.
        /// </summary>
        protected virtual void positionTarget()
        {
            if (needPosition || Parent.ChildOffset != prevOffset)
            {
                if (this.target != null)
                {
                    IntRect absPos = this.AbsolutePosition;
                    switch (targetPosMode)
                    {
                        // The target goes to the right when it fits there or when the right side
                        // has more room than the left, and to the left otherwise. Its top is
                        // pulled up so its bottom stays on screen. Example: screen width 800,
                        // button Left 600 and Right 700, target width 150: 100 < 150 and 100 > 600
                        // fails, so x = 600-150 = 450.
                        case DropTargetPositionMode.AutoLocateLeftRight:
                            if (screenSize.Width - absPos.Right >= this.target.Position.Width ||
                                screenSize.Width - absPos.Right > absPos.Left)
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Right,
                                    Math.Min(absPos.Top, screenSize.Height - pos.Height));
                                this.target.Position = pos;
                            }
                            else
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Left - pos.Width,
                                    Math.Min(absPos.Top, screenSize.Height - pos.Height));
                                this.target.Position = pos;
                            }
                            break;

                        // The same rule as AutoLocateLeftRight applied vertically. It goes below
                        // when the target fits or there is more room below, otherwise above, with
                        // x pulled left so the right edge stays on screen.
                        case DropTargetPositionMode.AutoLocateTopBottom:
                            if (screenSize.Height - absPos.Bottom >= target.Position.Height ||
                                screenSize.Height - absPos.Bottom > absPos.Top)
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    Math.Min(absPos.Left, screenSize.Width - pos.Width),
                                    absPos.Bottom);
                                this.target.Position = pos;
                            }
                            else
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    Math.Min(absPos.Left, screenSize.Width - pos.Width),
                                    absPos.Top - pos.Height);
                                this.target.Position = pos;
                            }
                            break;

                        // The target is moved and also resized. Its width fills the space up to
                        // the chosen screen edge but is never less than MinTargetSize.Width. Its
                        // height is at least the button's height and at least
                        // MinTargetSize.Height.
                        case DropTargetPositionMode.AutoPositionLeftRight:
                            if (screenSize.Width - absPos.Right >= minTargetSize.Width ||
                                screenSize.Width - absPos.Right > absPos.Left)
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Right,
                                    absPos.Top);
                                pos.Size = new Size(
                                    Math.Max(screenSize.Width - absPos.Right, minTargetSize.Width),
                                    Math.Max(absPos.Height, minTargetSize.Height));
                                this.target.Position = pos;
                            }
                            else
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Left - pos.Width,
                                    absPos.Top);
                                pos.Size = new Size(
                                    Math.Max(absPos.Left, minTargetSize.Width),
                                    Math.Max(absPos.Height, minTargetSize.Height));
                                this.target.Position = pos;
                            }
                            // Auto-sizing targets are bounded by the whole screen, in the same
                            // scaled units.
                            if (target is IAutoSizeable)
                            {
                                IAutoSizeable autoSized = (IAutoSizeable)target;
                                autoSized.Bounds = new IntRect(new Point(), screenSize);
                            }
                            break;

                        // The vertical counterpart of AutoPositionLeftRight: the height fills the
                        // space below or above, the width is at least the button's width, and each
                        // is clamped by MinTargetSize.
                        case DropTargetPositionMode.AutoPositionTopBottom:
                            if (screenSize.Height - absPos.Bottom >= minTargetSize.Height ||
                                screenSize.Height - absPos.Bottom > absPos.Top)
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Left,
                                    absPos.Bottom);
                                pos.Size = new Size(
                                    Math.Max(absPos.Width, minTargetSize.Width),
                                    Math.Max(screenSize.Height - absPos.Bottom, minTargetSize.Height));
                                this.target.Position = pos;
                            }
                            else
                            {
                                IntRect pos = this.target.Position;
                                pos.Location = new Point(
                                    absPos.Left,
                                    absPos.Top - pos.Height);
                                pos.Size = new Size(
                                    Math.Max(absPos.Width, minTargetSize.Width),
                                    Math.Max(absPos.Top, minTargetSize.Height));
                                this.target.Position = pos;
                            }
                            if (target is IAutoSizeable)
                            {
                                IAutoSizeable autoSized = (IAutoSizeable)target;
                                autoSized.Bounds = new IntRect(new Point(), screenSize);
                            }
                            break;

                        // The target is left where it is, but the flag is still cleared below.
                        case DropTargetPositionMode.None:
                            break;

                        default:
                            throw new NotImplementedException(
                                "Unknown TargetPositionMode '" + targetPosMode + "'.");
                    }
                    // Recording the offset here stops the next call from repeating the work until
                    // something changes again.
                    needPosition = false;
                    prevOffset = Parent.ChildOffset;
                }
            }
        }

        /// <summary>
        /// Adapters with the EventHandler signature; the virtual overloads are what subclasses
        /// override.
        /// </summary>
        private void onPositionForced(object sender, EventArgs e) { onPositionForced(); }
        protected virtual void onPositionForced()
        {
            needPosition = true;
        }

        private void onStatusChanged(object sender, EventArgs e) { onStatusChanged(); }
        /// <summary>
        /// Hides the target when the button becomes invisible or disabled, if
        /// HideTargetWhenDisabled is set. It never shows the target again when the button returns.
        /// </summary>
        protected virtual void onStatusChanged()
        {
            if (this.target != null)
            {
                if (!this.Visible || !this.Enabled)
                {
                    if (hideTargetWhenDisabled)
                        this.target.Visible = false;
                }
            }
        }

        private void onClicked(object sender, EventArgs e) { onClicked(); }
        /// <summary>
        /// Clicks toggle the target only in click mode; in mouse-over mode, onMouseEnter shows it
        /// instead.
        /// </summary>
        protected virtual void onClicked()
        {
            if (!showOnMouseOver)
            {
                if (this.target != null)
                    target.Visible = !target.Visible;
            }
        }

        private void onMouseEnter(object sender, EventArgs e) { onMouseEnter(); }
        protected virtual void onMouseEnter()
        {
            if (showOnMouseOver)
            {
                if (this.target != null)
                    target.Visible = true;
            }
        }

        #endregion

        #region Property Implementations

        /// <summary>
        /// Each invoke helper checks for subscribers before raising its event.
        /// </summary>
        private void invokeShowDropperChanged(PropertyChangedSource source)
        {
            if (ShowDropperChanged != null)
                ShowDropperChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeDropperPositionChanged(PropertyChangedSource source)
        {
            if (DropperPositionChanged != null)
                DropperPositionChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeTargetPositionModeChanged(PropertyChangedSource source)
        {
            if (TargetPositionModeChanged != null)
                TargetPositionModeChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeMinTargetSizeChanged(PropertyChangedSource source)
        {
            if (MinTargetSizeChanged != null)
                MinTargetSizeChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeShowOnMouseOverChanged(PropertyChangedSource source)
        {
            if (ShowOnMouseOverChanged != null)
                ShowOnMouseOverChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeAutoHideChanged(PropertyChangedSource source)
        {
            if (AutoHideChanged != null)
                AutoHideChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeTargetClickedHideChanged(PropertyChangedSource source)
        {
            if (TargetClickedHideChanged != null)
                TargetClickedHideChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeHideTargetWhenDisabledChanged(PropertyChangedSource source)
        {
            if (HideTargetWhenDisabledChanged != null)
                HideTargetWhenDisabledChanged(this, new PropertyChangedEventArgs(source));
        }

        private void invokeTargetChanged(PropertyChangedSource source)
        {
            if (TargetChanged != null)
                TargetChanged(this, new PropertyChangedEventArgs(source));
        }

        /// <summary>
        /// Every setter stores the value first and raises its change event only if the value
        /// actually changed, so assigning the same value is silent.
        /// </summary>
        protected void setShowDropper(bool value, PropertyChangedSource source)
        {
            bool oldVal = showDropper;
            showDropper = value;
            if (oldVal != showDropper)
                invokeShowDropperChanged(source);
        }

        protected void setDropperPosition(DropperPosition value, PropertyChangedSource source)
        {
            DropperPosition oldVal = dropperPosition;
            dropperPosition = value;
            if (oldVal != dropperPosition)
                invokeDropperPositionChanged(source);
        }

        /// <summary>
        /// Switching to None does not trigger placement, and the target stays where it was last
        /// put.
        /// </summary>
        protected void setTargetPositionMode(DropTargetPositionMode value, PropertyChangedSource source)
        {
            DropTargetPositionMode oldVal = targetPosMode;
            targetPosMode = value;
            if (oldVal != targetPosMode)
            {
                if (targetPosMode != DropTargetPositionMode.None)
                    needPosition = true;
                invokeTargetPositionModeChanged(source);
            }
        }

        /// <summary>
        /// Only the AutoPosition modes read MinTargetSize, so only they are flagged for
        /// repositioning.
        /// </summary>
        protected void setMinTargetSize(Size value, PropertyChangedSource source)
        {
            Size oldVal = minTargetSize;
            minTargetSize = value;
            if (oldVal != minTargetSize)
            {
                if (targetPosMode == DropTargetPositionMode.AutoPositionLeftRight ||
                    targetPosMode == DropTargetPositionMode.AutoPositionTopBottom)
                    needPosition = true;
                invokeMinTargetSizeChanged(source);
            }
        }

        protected void setShowOnMouseOver(bool value, PropertyChangedSource source)
        {
            bool oldVal = showOnMouseOver;
            showOnMouseOver = value;
            if (oldVal != showOnMouseOver)
                invokeShowOnMouseOverChanged(source);
        }

        protected void setAutoHide(bool value, PropertyChangedSource source)
        {
            bool oldVal = autoHide;
            autoHide = value;
            if (oldVal != autoHide)
                invokeAutoHideChanged(source);
        }

        protected void setTargetClickedHide(bool value, PropertyChangedSource source)
        {
            bool oldVal = targetClickedHide;
            targetClickedHide = value;
            if (oldVal != targetClickedHide)
                invokeTargetClickedHideChanged(source);
        }

        protected void setHideTargetWhenDisabled(bool value, PropertyChangedSource source)
        {
            bool oldVal = hideTargetWhenDisabled;
            hideTargetWhenDisabled = value;
            if (oldVal != hideTargetWhenDisabled)
                invokeHideTargetWhenDisabledChanged(source);
        }

        /// <summary>
        /// The object casts force a reference comparison, which TTarget cannot otherwise do without
        /// a known equality operator. TargetChanged is raised before the old target is detached and
        /// the new one is hidden and hooked.
        /// </summary>
        protected void setTarget(TTarget value, PropertyChangedSource source)
        {
            TTarget oldVal = target;
            target = value;
            if ((object)oldVal != (object)target)
            {
                invokeTargetChanged(source);

                if (targetPosMode != DropTargetPositionMode.None)
                    needPosition = true;

                if (oldVal != null)
                    onOldTargetRemoved(oldVal);

                if (target != null)
                    onNewTargetAdded(target);
            }
        }

        /// <summary>
        /// Unhooks the handler so the old target's moves no longer flag repositioning for this
        /// button.
        /// </summary>
        protected virtual void onOldTargetRemoved(TTarget oldTarget)
        {
            ((IArrangeable)oldTarget).PositionChanged -= onPositionForced;
        }

        /// <summary>
        /// New targets always start hidden, then trigger repositioning whenever they move.
        /// </summary>
        protected virtual void onNewTargetAdded(TTarget newTarget)
        {
            newTarget.Visible = false;
            ((IArrangeable)newTarget).PositionChanged += onPositionForced;
        }

        #endregion
    }

    /// <summary>
    /// The non-generic form accepts any Control as its target and holds the settings type used by
    /// both forms.
    /// </summary>
    public class DropButton : DropButton<Control>
    {
        public DropButton(Display dis, DropButtonSettings settings) : base(dis, settings) { }

        /// <summary>
        /// Serialized appearance data; each button state has one picture for the Show set and one
        /// for the Hide set.
        /// </summary>
        [AutoSerializable]
        [DeserializeOnce]
        public class DropButtonSettings
        {
            [Serial]
            public Button.ButtonSettings ButtonSettings;

            /// <summary>
            /// Unscaled size; getCurDropperPos and getCurTextPos multiply it by the draw scale.
            /// </summary>
            [Serial]
            public Size DropperSize;

            [Serial]
            public Picture StateNoneShowPicture;

            [Serial]
            public Picture StateOverShowPicture;

            [Serial]
            public Picture StateDownShowPicture;

            [Serial]
            public Picture StateDisabledShowPicture;

            [Serial]
            public Picture StateNoneHidePicture;

            [Serial]
            public Picture StateOverHidePicture;

            [Serial]
            public Picture StateDownHidePicture;

            [Serial]
            public Picture StateDisabledHidePicture;

            public DropButtonSettings() { }
        }
    }
}
