/*
 * Implements a screen control that turns mouse input into one of four states (None, Over, Down,
 * Disabled), raises events on the transitions between them, and draws a bordered, tiled appearance
 * chosen by that state. Input and Draw both skip hidden controls. Each converts the
 * parent-relative Position into scaled screen rectangles before calling the overridable
 * updateState and draw hooks. updateState stores the state and reacted flag that getCurAppearance
 * and getCurPicture later read, so Draw shows what the latest Input decided. Property setters go
 * through set methods that store the value and raise a change event only when the value differs,
 * tagged with its source.
 */
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Time;
using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A basic area of the desktop/screen that reacts to input. Controls
    /// should override
    /// <see cref="Control.updateState(Vector, IntRect, IntRect, Mouse, Keyboard, Clock, CursorManager, Squawker, double, out State, out bool)"/>
    /// to implement behavior, <see cref="Control.draw(Vector, IntRect, IntRect, Display, Clock)"/>
    /// to draw (this can be overriden instead), or
    /// <see cref="Control.draw(Vector, IntRect, IntRect, Display, GuiAppearanceSettings, IPicture)"/>
    /// if they can share their rendering code with other gui's. Custom serialization
    /// information can be defined in the class' <see cref="Control.ControlSettings"/>,
    /// which is stored in the base class. Whenever possible reflection/attributes
    /// should be used in serialization.
    /// <seealso cref="BasicButton"/>
    /// </summary>
    public class Control : IGui, IDroppable, IArrangeable
    {
        /// <summary>
        /// Per-state appearance data and border sizes read at draw time; the border sizes also
        /// decide how far the inner rectangle sits inside Position.
        /// </summary>
        [AutoSerializable]
        [DeserializeOnce]
        public class ControlSettings
        {
            /// <summary>
            /// Edge thicknesses in unscaled units; each one counts only when the matching DrawFlags
            /// edge bit is set, as the getBorderSize helpers check.
            /// </summary>
            [Serial]
            public GuiBorderSettings Borders;
            /// <summary>
            /// Used for State.None, and also for Over and Down whenever Static is true.
            /// </summary>
            [Serial] 
            public GuiAppearanceSettings StateNoneAppearance;
            /// <summary>
            /// Used only when Static is false and the state is Over.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateOverAppearance;
            /// <summary>
            /// Used only when Static is false and the state is Down.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateDownAppearance;
            /// <summary>
            /// Used for State.Disabled whether or not Static is set.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateDisabledAppearance;
        }

        /// <summary>
        /// Copied into each new control's guiRenderer field when the instance is constructed, so
        /// reassigning this later affects only controls created afterwards.
        /// </summary>
        public static IGuiRenderer DefaultGuiRenderer = BasicGuiRenderer.Instance;

        /// <summary>
        /// Raised around the updateState and draw calls, and only while the control is visible.
        /// </summary>
        public event EventHandler<EventArgs> BeforeInput;
        public event EventHandler<EventArgs> AfterInput;
        public event EventHandler<EventArgs> BeforeDraw;
        public event EventHandler<EventArgs> AfterDraw;

        /// <summary>
        /// Raised from updateState: MouseOver and MouseDown on every call while their state holds,
        /// the others only on particular transitions between the old and the new state.
        /// </summary>
        public event EventHandler<EventArgs> MouseOver;
        public event EventHandler<EventArgs> MouseEnter;
        public event EventHandler<EventArgs> MouseLeave;
        public event EventHandler<EventArgs> MouseDown;
        public event EventHandler<EventArgs> MousePressed;
        public event EventHandler<EventArgs> MouseReleased;

        /// <summary>
        /// Change notifications; each fires only when the stored value actually changes, carrying
        /// the PropertyChangedSource passed to the set method.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ParentChanged;
        public event EventHandler<PropertyChangedEventArgs> PositionChanged;
        public event EventHandler<PropertyChangedEventArgs> LocationChanged;
        public event EventHandler<PropertyChangedEventArgs> SizeChanged;
        public event EventHandler<PropertyChangedEventArgs> EnabledChanged;
        public event EventHandler<PropertyChangedEventArgs> VisibleChanged;
        public event EventHandler<PropertyChangedEventArgs> InputTransparentChanged;
        public event EventHandler<PropertyChangedEventArgs> StaticChanged;
        public event EventHandler<PropertyChangedEventArgs> DrawFlagsChanged;
        public event EventHandler<PropertyChangedEventArgs> ToolTipChanged;
        public event EventHandler<PropertyChangedEventArgs> ToolTipTextChanged;
        public event EventHandler<PropertyChangedEventArgs> DockModeChanged;
        public event EventHandler<PropertyChangedEventArgs> PositionModeChanged;

        /// <summary>
        /// Carries which state's picture changed, since four picture slots share this one event.
        /// </summary>
        public event EventHandler<StatePictureChangedEventArgs> PictureChanged;

        public event EventHandler<PropertyChangedEventArgs> GuiRendererChanged;

        /// <summary>
        /// Set by the constructor and not replaced in this class; border and appearance lookups
        /// dereference it, so it must be non-null before those run.
        /// </summary>
        private ControlSettings settings;

        /// <summary>
        /// Null until assigned through IGui.Parent or setParent; AbsolutePosition, its related
        /// properties and updateState read members of the parent and so need it set.
        /// </summary>
        private IParent parent;

        private bool inputTransparent;
        private bool drawStatic;
        private IToolTip toolTip;
        private string toolTipText;
        private DockMode dockMode;
        private PositionMode positionMode;
        private IPicture stateNonePic;
        private IPicture stateOverPic;
        private IPicture stateDownPic;
        private IPicture stateDisabledPic;
        /// <summary>
        /// Last state written by updateState through its out parameter; read as the previous state
        /// on the next call and by getCurAppearance and getCurPicture.
        /// </summary>
        private State state;
        /// <summary>
        /// Whether the latest Input claimed the mouse; exposed through IGui.Reacted combined with
        /// visibility.
        /// </summary>
        private bool reacted;

        /// <summary>
        /// When true, the next read of Position runs autoPosition before returning; set by
        /// setNeedAutoPosition.
        /// </summary>
        private bool needAutoPosition;

        /// <summary>
        /// Parent-relative and unscaled; Input and Draw add the parent's ChildOffset and scale only
        /// copies of it.
        /// </summary>
        private IntRect position = IntRect.Empty;
        private bool enabled = true;
        private bool visible = true;
        /// <summary>
        /// All edges and the center are drawn by default, so the border sizes fully inset the inner
        /// rectangle.
        /// </summary>
        private DrawFlags drawFlags = DrawFlags.All;

        /// <summary>
        /// Stores the settings reference as given; the control starts visible, enabled, with no
        /// parent and an empty position.
        /// </summary>
        public Control(ControlSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Updates what is visible on screen and reacts to input.
        /// This should not be overriden. Instead override
        /// <see cref="updateState"/>.
        /// </summary>
        public virtual void Input(Vector scale, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume)
        {
            if (visible)
            {
                invokeBeforeInput();
                // Both rectangles are computed at scale 1 from the parent-relative position and
                // then scaled edge by edge; for example, Left 10 and Right 50 at scale 1.5 become
                // 15 and 75.
                var innerPos = scaled(AbsoluteInnerPosition, scale);
                var pos = scaled(AbsolutePosition, scale);
                // The fields are passed by reference, so updateState writes state and reacted
                // directly; the base version reads the old state before its first assignment for
                // this reason.
                updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);
                invokeAfterInput();
                return;
            }
            // Reached only when hidden: updateState is skipped, reacted is cleared and the state
            // reported as None, so Over or Down values from before hiding don't linger.
            reacted = false;
            state = State.None;
        }

        /// <summary>
        /// Draws the <see cref="Control"/>. This should not be overriden.
        /// Instead override <see cref="draw(Vector, IntRect, IntRect, Display, Clock)"/>.
        /// </summary>
        public virtual void Draw(Vector scale, Display dis, Clock clock)
        {
            // Hidden controls draw nothing and raise neither draw event.
            if (visible)
            {
                // Same derivation as in Input, recomputed because position, parent offset or scale
                // may have changed between the two calls.
                var innerPos = scaled(AbsoluteInnerPosition, scale);
                var pos = scaled(AbsolutePosition, scale);
                invokeBeforeDraw();
                draw(scale, pos, innerPos, dis, clock);
                invokeAfterDraw();
            }
        }

        /// <summary>
        /// Places the control inside bounds given by an arranger according to positionMode. Fill
        /// replaces the whole rectangle; every other mode keeps the current size and only moves the
        /// location, centering with integer halves of the spare space. Example: Center with bounds
        /// Left 0, Width 100 and a control 30 wide gives X = 0 + 70 / 2 = 35; a control 130 wide
        /// gives (100 - 130) / 2 = -15, so it overhangs both sides equally. Right and bottom modes
        /// align the far edge with bounds.Right or bounds.Bottom.
        /// </summary>
        void IArrangeable.DoPosition(IntRect bounds)
        {
            // Read once before the switch; going through Size also resolves any pending
            // autoPosition first.
            var size = Size;
            switch (positionMode)
            {
                case PositionMode.Fill:
                    Position = bounds;
                    break;
                case PositionMode.TopLeft:
                    Location = new System.Drawing.Point(bounds.Left, bounds.Top);
                    break;
                case PositionMode.Top:
                    Location = new System.Drawing.Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top);
                    break;
                case PositionMode.TopRight:
                    Location = new System.Drawing.Point(bounds.Right - size.Width, bounds.Top);
                    break;
                case PositionMode.Left:
                    Location = new System.Drawing.Point(bounds.Left, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.Center:
                    Location = new System.Drawing.Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.Right:
                    Location = new System.Drawing.Point(bounds.Right - size.Width, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.BottomLeft:
                    Location = new System.Drawing.Point(bounds.Left, bounds.Bottom - size.Height);
                    break;
                case PositionMode.Bottom:
                    Location = new System.Drawing.Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Bottom - size.Height);
                    break;
                case PositionMode.BottomRight:
                    Location = new System.Drawing.Point(bounds.Right - size.Width, bounds.Bottom - size.Height);
                    break;
                // Any value outside the listed modes throws; None is matched separately and leaves
                // the position untouched.
                default:
                    throw new NotImplementedException("Unknown PositionMode '" + positionMode + "'.");
                case PositionMode.None:
                    break;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the parent of this <see cref="Control"/>.
        /// </summary>
        public IParent Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Attaching is allowed only while the control has no parent, and detaching to null is
        /// always allowed, so moving a control to another parent needs a null assignment first.
        /// Changes are tagged with the API source.
        /// </summary>
        IParent IGui.Parent
        {
            get
            {
                return parent;
            }
            set
            {
                if (parent == null || value == null)
                {
                    setParent(value, PropertyChangedSource.API);
                    return;
                }
                throw new InvalidOperationException("If a Control's parent is not null then it may only be set to null.");
            }
        }

        /// <summary>
        /// Only a visible control counts as having reacted; without the visibility check, hiding
        /// the control after Input would leave the last stored flag in effect.
        /// </summary>
        bool IGui.Reacted
        {
            get
            {
                return reacted && visible;
            }
        }

        /// <summary>
        /// Gets or sets the position of the <see cref="Control"/>.
        /// </summary>
        [Serial]
        [Optional]
        public IntRect Position
        {
            get
            {
                // A pending auto-position request is resolved lazily on read: autoPosition adjusts
                // a copy, which is stored with the Auto source so PositionChanged and the related
                // events fire. The flag is cleared before autoPosition runs, so reading Position
                // from inside autoPosition does not recurse.
                if (needAutoPosition)
                {
                    needAutoPosition = false;
                    IntRect pos = position;
                    autoPosition(ref pos);
                    setPosition(pos, PropertyChangedSource.Auto);
                    needAutoPosition = false;
                    return position;
                }
                else
                {
                    return position;
                }
            }
            set
            {
                setPosition(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Layout writes use the Auto source, letting handlers tell arranged moves from direct API
        /// assignments; reads share the public getter, including its lazy auto-positioning.
        /// </summary>
        IntRect IArrangeable.Position
        {
            get
            {
                return Position;
            }
            set
            {
                setPosition(value, PropertyChangedSource.Auto);
            }
        }

        /// <summary>
        /// Gets or sets the location of the 
        /// <see cref="Control"/>, ignoring its size.
        /// </summary>
        [Optional]
        [Serial]
        public System.Drawing.Point Location
        {
            get
            {
                return Position.Location;
            }
            set
            {
                // Read-modify-write through Position so only the location changes: PositionChanged
                // and LocationChanged fire, but SizeChanged does not.
                var pos = Position;
                pos.Location = value;
                Position = pos;
            }
        }

        /// <summary>
        /// Gets or sets the size of the <see cref="Control"/>, ignoring
        /// its location.
        /// </summary>
        [Serial]
        [Optional]
        public System.Drawing.Size Size
        {
            get
            {
                return Position.Size;
            }
            set
            {
                // Read-modify-write through Position so only the size changes: PositionChanged and
                // SizeChanged fire, but LocationChanged does not.
                var pos = Position;
                pos.Size = value;
                Position = pos;
            }
        }

        /// <summary>
        /// Gets or sets the position of the inner rectangle of the control.
        /// <para>
        /// If a control border is drawn, then the <see cref="Control.InnerPosition"/> is the
        /// position inside the border.
        /// </para>
        /// <para>
        /// If no control border is drawn, then the inner position is
        /// equal to the position of the control.
        /// </para>
        /// </summary>
        [Optional]
        [Serial]
        public IntRect InnerPosition
        {
            get
            {
                // Shrinks Position by each border whose DrawFlags edge bit is set, at scale 1.
                return getInnerRect(Position, new Vector(1, 1));
            }
            set
            {
                // Grows the given rectangle outward by the same borders. Example: a left border of
                // 4 with DrawFlags.Left set and an inner Left of 20 gives Position.Left 16; with
                // that flag cleared Position.Left stays 20.
                Position = IntRect.FromLTRB(value.Left - getBorderSizeLeft(1), value.Top - getBorderSizeTop(1),
                    value.Right + getBorderSizeRight(1), value.Bottom + getBorderSizeBottom(1));
            }
        }

        IntRect IDroppable.AutoHideZone
        {
            get
            {
                // Delegates to the virtual getAutoHideZone so subclasses can change the zone
                // without reimplementing the interface.
                return getAutoHideZone();
            }
        }

        /// <summary>
        /// See <see cref="Control.InnerPosition"/>.
        /// <para>
        /// Gets or sets the inner size of the <see cref="Control"/>.
        /// </para>
        /// </summary>
        [Serial]
        [Optional]
        public System.Drawing.Size InnerSize
        {
            get
            {
                return InnerPosition.Size;
            }
            set
            {
                // Keeps the inner location fixed and changes only the inner size; the outer
                // rectangle is rebuilt around it, so the border thickness is preserved.
                var pos = InnerPosition;
                pos.Size = value;
                InnerPosition = pos;
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// <para>
        /// Setting this makes the control's position 
        /// relative to its <see cref="IParent.ChildOffset"/>.
        /// </para>
        /// <para>
        /// For example, if a <see cref="Control"/>'s <see cref="Control.AbsolutePosition"/> 
        /// is set to 50, 50 and its parent has a <see cref="IParent.ChildOffset"/> 
        /// of 10, 0, then <see cref="Control.Position"/> will be set to 40, 50.
        /// </para>
        /// </summary>
        [Optional]
        [Serial]
        public IntRect AbsolutePosition
        {
            get
            {
                // Requires a parent, since ChildOffset is read on every access; the offset is not
                // cached, so a change of the parent's offset moves the absolute result without
                // touching Position.
                System.Drawing.Point offset = parent.ChildOffset;
                return new IntRect(
                    Position.X + offset.X,
                    Position.Y + offset.Y,
                    Position.Width,
                    Position.Height);
            }
            set
            {
                // Only the location is translated; width and height pass through unchanged.
                System.Drawing.Point offset = parent.ChildOffset;
                Position = new IntRect(
                    value.X - offset.X,
                    value.Y - offset.Y,
                    value.Width,
                    value.Height);
            }
        }

        /// <summary>
        /// See <see cref="Control.AbsolutePosition"/>.
        /// <para>
        /// Gets or sets the location of the control in absolute coordinates.
        /// </para>
        /// </summary>
        [Optional]
        [Serial]
        public System.Drawing.Point AbsoluteLocation
        {
            get
            {
                // Same translation as AbsolutePosition without the size.
                System.Drawing.Point offset = parent.ChildOffset;
                return new System.Drawing.Point(
                    Position.X + offset.X,
                    position.Y + offset.Y);
            }
            set
            {
                // Keeps the current size and replaces only the location after removing the
                // parent's offset.
                System.Drawing.Point offset = parent.ChildOffset;
                IntRect pos = Position;
                Position = new IntRect(
                    value.X - offset.X,
                    value.Y - offset.Y,
                    pos.Width,
                    pos.Height);
            }
        }

        /// <summary>
        /// See <see cref="Control.AbsolutePosition"/>.
        /// <para>
        /// Gets or sets the inner position using absolute coordinates.
        /// </para>
        /// </summary>
        [Optional]
        [Serial]
        public IntRect AbsoluteInnerPosition
        {
            get
            {
                // Applies the border insets after the offset translation; the order does not
                // matter because both are plain additions.
                IntRect absPos = AbsolutePosition;
                return getInnerRect(absPos, new Vector(1, 1));
            }
            set
            {
                // Inverse of the getter: expands by the active borders, then the AbsolutePosition
                // setter removes the parent offset.
                AbsolutePosition = IntRect.FromLTRB(value.Left - getBorderSizeLeft(1), value.Top - getBorderSizeTop(1),
                    value.Right + getBorderSizeRight(1), value.Bottom + getBorderSizeBottom(1));
            }
        }

        /// <summary>
        /// See <see cref="Control.AbsolutePosition"/>.
        /// </summary>
        [Optional]
        [Serial]
        public System.Drawing.Point AbsoluteInnerLocation
        {
            get
            {
                // Adds only the left and top border sizes, since a location has no right or bottom
                // edge.
                System.Drawing.Point absLoc = AbsoluteLocation;
                return getInnerLoc(absLoc, new Vector(1, 1));
            }
            set
            {
                // Subtracts the left and top borders to get the outer absolute location; the size
                // is left as it is.
                AbsoluteLocation = new System.Drawing.Point(
                    value.X - getBorderSizeLeft(1),
                    value.Y - getBorderSizeTop(1));
            }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Control"/> is enabled.
        /// A disabled <see cref="Control"/> cannot be interacted with
        /// and will appear grayed out.
        /// </summary>
        [Optional]
        [Serial]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Disabling does not change the state immediately; the next updateState call maps
                // it to State.Disabled.
                setEnabled(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Control"/> is visible.
        /// An invisible <see cref="Control"/> cannot be interacted with
        /// and will not be drawn.
        /// </summary>
        [Optional]
        [Serial]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Hiding takes effect on the next Input, which then resets the state to None and
                // reacted to false, and on the next Draw, which skips drawing.
                setVisible(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Control"/> allows reaction
        /// to input occuring below it.
        /// </summary>
        [Serial]
        [Optional]
        public bool InputTransparent
        {
            get
            {
                return inputTransparent;
            }
            set
            {
                // When true, Over and Down still occur and raise their events, but reacted stays
                // false, so IGui.Reacted reports no reaction.
                setInputTransparent(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Control"/>'s
        /// appearance is static. If true, the current
        /// <see cref="GuiAppearanceSettings"/> will change
        /// depending upon the <see cref="Control.State"/>
        /// as usual, but the appearance will only be
        /// one of <see cref="Control.ControlSettings.StateNoneAppearance"/>
        /// or <see cref="Control.ControlSettings.StateDisabledAppearance"/>.
        /// </summary>
        [Serial]
        [Optional]
        public bool Static
        {
            get
            {
                return drawStatic;
            }
            set
            {
                // Only changes which appearance and picture are picked; state tracking and the
                // mouse events are unaffected.
                setStatic(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets whether parts of this <see cref="Control"/>
        /// are drawn.
        /// </summary>
        [Serial]
        [Optional]
        public DrawFlags DrawFlags
        {
            get
            {
                return drawFlags;
            }
            set
            {
                // The edge bits also decide the border sizes, so changing them moves the inner
                // rectangle and everything derived from it, not only what gets drawn.
                setDrawFlags(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IToolTip"/> that is displayed
        /// when the mouse hovers over this <see cref="Control"/>.
        /// </summary>
        public IToolTip ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                // The assigned tool tip is pointed at this control through SetTipTarget on every
                // updateState call while the mouse is over it.
                setToolTip(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the tool tip text of this <see cref="Control"/>.
        /// <seealso cref="Control.ToolTip"/>.
        /// </summary>
        [Serial]
        [Optional]
        public string ToolTipText
        {
            get
            {
                return toolTipText;
            }
            set
            {
                setToolTipText(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets how this <see cref="Control"/> gets docked
        /// by its <see cref="IParent"/>.
        /// </summary>
        [Serial]
        [Optional]
        public DockMode DockMode
        {
            get
            {
                return dockMode;
            }
            set
            {
                setDockMode(value, PropertyChangedSource.API);
            }
        }

        [Optional]
        [Serial]
        public PositionMode PositionMode
        {
            get
            {
                return positionMode;
            }
            set
            {
                // Read by IArrangeable.DoPosition; setting it does not reposition the control by
                // itself.
                setPositionMode(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IPicture"/> associated
        /// with the <see cref="State.None"/> state of this <see cref="Control"/>.
        /// </summary>
        [Optional]
        [Serial]
        public IPicture StateNonePicture
        {
            get
            {
                return stateNonePic;
            }
            set
            {
                // A null picture is accepted; draw skips the picture layer when the current
                // picture is null.
                setStatePicture(value, State.None, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IPicture"/> associated
        /// with the <see cref="State.Over"/> state of this <see cref="Control"/>.
        /// </summary>
        [Serial]
        [Optional]
        public IPicture StateOverPicture
        {
            get
            {
                return stateOverPic;
            }
            set
            {
                setStatePicture(value, State.Over, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IPicture"/> associated
        /// with the <see cref="State.Down"/> state of this <see cref="Control"/>.
        /// </summary>
        [Serial]
        [Optional]
        public IPicture StateDownPicture
        {
            get
            {
                return stateDownPic;
            }
            set
            {
                setStatePicture(value, State.Down, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IPicture"/> associated
        /// with the <see cref="State.Disabled"/> state of this <see cref="Control"/>.
        /// </summary>
        [Serial]
        [Optional]
        public IPicture StateDisabledPicture
        {
            get
            {
                return stateDisabledPic;
            }
            set
            {
                setStatePicture(value, State.Disabled, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Sets all pictures associated with the state to be equal
        /// to the specified <see cref="IPicture"/>.
        /// </summary>
        public void SetAllPictures(IPicture pic)
        {
            // Four separate setter calls, so PictureChanged can fire up to four times, once for
            // each state whose picture actually differs.
            StateNonePicture = pic;
            StateOverPicture = pic;
            StateDownPicture = pic;
            StateDisabledPicture = pic;
        }

        /// <summary>
        /// Gets or sets the <see cref="IGuiRenderer"/> responsible
        /// for drawing the pictures associated with the <see cref="Control"/>.
        /// </summary>
        [Serial]
        [Optional]
        public IGuiRenderer GuiRenderer
        {
            get
            {
                return guiRenderer;
            }
            set
            {
                setGuiRenderer(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Initialized from DefaultGuiRenderer when the instance is constructed.
        /// </summary>
        private IGuiRenderer guiRenderer = DefaultGuiRenderer;

        /// <summary>
        /// Gets the settings associated with the <see cref="Control"/>.
        /// </summary>
        [Serial]
        public ControlSettings Settings
        {
            get
            {
                return settings;
            }
        }

        #endregion Properties

        #region Protected helper methods

        protected int getBorderSizeLeft(double scale)
        {
            // Returns 0 when the left edge is not drawn, otherwise the left border scaled and
            // truncated toward zero; for example a size of 3 at scale 1.5 gives 4.
            if ((drawFlags & DrawFlags.Left) != 0)
            {
                return (int)(settings.Borders.SizeLeft * scale);
            }
            return 0;
        }

        protected int getBorderSizeRight(double scale)
        {
            // Same rule for the right edge, keyed on DrawFlags.Right.
            if ((drawFlags & DrawFlags.Right) != 0)
            {
                return (int)(settings.Borders.SizeRight * scale);
            }
            return 0;
        }

        protected int getBorderSizeTop(double scale)
        {
            // Same rule for the top edge, keyed on DrawFlags.Top.
            if ((drawFlags & DrawFlags.Top) != 0)
            {
                return (int)(settings.Borders.SizeTop * scale);
            }
            return 0;
        }

        protected int getBorderSizeBottom(double scale)
        {
            // Same rule for the bottom edge, keyed on DrawFlags.Bottom.
            if ((drawFlags & DrawFlags.Bottom) != 0)
            {
                return (int)(settings.Borders.SizeBottom * scale);
            }
            return 0;
        }

        protected IntRect getInnerRect(IntRect pos, Vector scale)
        {
            // Insets pos by the active borders, scaling horizontal borders by scale.X and vertical
            // ones by scale.Y. Example: pos with left 0, top 0, right 100, bottom 40, all borders
            // 2 and scale (2, 1) gives 4, 2, 96, 38. No clamping is applied, so borders wider than
            // the rectangle give an inverted result.
            return IntRect.FromLTRB(
                pos.Left + getBorderSizeLeft(scale.X),
                pos.Top + getBorderSizeTop(scale.Y),
                pos.Right - getBorderSizeRight(scale.X),
                pos.Bottom - getBorderSizeBottom(scale.Y));
        }

        protected System.Drawing.Point getInnerLoc(System.Drawing.Point p, Vector scale)
        {
            // Moves a point by the left and top insets only.
            return new System.Drawing.Point(
                p.X + getBorderSizeLeft(scale.X),
                p.Y + getBorderSizeTop(scale.Y));
        }

        protected virtual IntRect getAutoHideZone()
        {
            // Defaults to the absolute inner rectangle at scale 1, so the borders are excluded;
            // subclasses may override it.
            return AbsoluteInnerPosition;
        }

        /// <summary>
        /// Gets the current state, as reported by the most recent
        /// call to <see cref="Control.Input"/> and <see cref="Control.updateState"/>.
        /// </summary>
        protected State getState()
        {
            // Between calls this is the last result; when updateState runs from Input it already
            // reflects the new value once assigned, because the out parameter shares this field,
            // so handlers raised there see the new state.
            return state;
        }

        protected GuiAppearanceSettings getCurAppearance()
        {
            // With Static set, Over and Down fall back to the None appearance so the control looks
            // the same while hovered or pressed; Disabled keeps its own. A state outside the four
            // throws NotImplementedException.
            if (drawStatic)
            {
                switch (state)
                {
                    case State.None:
                    case State.Over:
                    case State.Down:
                        return settings.StateNoneAppearance;
                    case State.Disabled:
                        return settings.StateDisabledAppearance;
                    default:
                        throw new NotImplementedException("Unknown state '" + state + "'.");
                }
            }
            else
            {
                switch (state)
                {
                    case State.None:
                        return settings.StateNoneAppearance;
                    case State.Over:
                        return settings.StateOverAppearance;
                    case State.Down:
                        return settings.StateDownAppearance;
                    case State.Disabled:
                        return settings.StateDisabledAppearance;
                    default:
                        throw new NotImplementedException("Unknown state '" + state + "'.");
                }
            }
        }

        protected IPicture getCurPicture()
        {
            // Same mapping as getCurAppearance, applied to the four picture fields; the result may
            // be null.
            if (drawStatic)
            {
                switch (state)
                {
                    case State.None:
                    case State.Over:
                    case State.Down:
                        return stateNonePic;
                    case State.Disabled:
                        return stateDisabledPic;
                    default:
                        throw new NotImplementedException("Unknown state '" + state + "'.");
                }
            }
            else
            {
                switch (state)
                {
                    case State.None:
                        return stateNonePic;
                    case State.Over:
                        return stateOverPic;
                    case State.Down:
                        return stateDownPic;
                    case State.Disabled:
                        return stateDisabledPic;
                    default:
                        throw new NotImplementedException("Unknown state '" + state + "'.");
                }
            }
        }

        /// <summary>
        /// Updates the state of the <see cref="Control"/>.
        /// <para>
        /// This must be overriden in subclasses to implement custom
        /// behavior.
        /// </para>
        /// </summary>
        /// <param name="pos">Position of the <see cref="Control"/> in screen space.</param>
        /// <param name="innerPos">Inner position of the <see cref="Control"/> in screen space.</param>
        /// <param name="reacted">Whether the <see cref="Control"/> reacted
        /// to input.</param>
        protected virtual void updateState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm,
            Squawker squawker, double volume, out State state, out bool reacted)
        {
            // Must be read before any assignment: when called from Input the out parameter state
            // refers to this same field, so the first write would otherwise lose the previous
            // state.
            State oldState = this.state;
            // Checks run in priority order and the first match wins: the control's own visibility
            // and enabled flag, then the parent's ClientState, then the parent's
            // CheckChildReacted, and only then the mouse.
            if (visible == false || enabled == false)
            {
                state = State.Disabled;
            }
            else if (parent.ClientState == State.None)
            {
                state = State.None;
            }
            else if (parent.ClientState == State.Disabled)
            {
                state = State.Disabled;
            }
            else if (parent.CheckChildReacted(this))
            {
                // When the parent's CheckChildReacted returns true, the mouse is ignored for this
                // call and the state is forced to None.
                state = State.None;
                parent.CheckChildReacted(this); // clear flag
            }
            else
            {
                // A left button already held while the previous state was None or Disabled keeps
                // the state None, so Down is reached only from Over or Down. Example: moving in
                // with no button gives None to Over, pressing gives Over to Down, releasing inside
                // gives Down to Over; pressing outside and then dragging in stays None.
                if (mouse.ButtonIsDown(MouseButton.Left) && (oldState == State.None || oldState == State.Disabled))
                {
                    state = State.None;
                }
                else if (pos.Contains(mouse.Location))
                {
                    // Hit testing uses the full scaled outer rectangle, borders included.
                    if (mouse.ButtonIsDown(MouseButton.Left))
                    {
                        state = State.Down;
                    }
                    else
                    {
                        state = State.Over;
                    }
                }
                else
                {
                    state = State.None;
                }
            }

            // Transparent controls still change state but never claim the input.
            if (inputTransparent == false && (state == State.Over || state == State.Down))
            {
                reacted = true;
            }
            else
            {
                reacted = false;
            }
            // React
            if (state == State.Over || state == State.Down)
            {
                // MouseOver, with the tool tip targeting inside it, runs on every call while the
                // state is Over or Down, not only on entry.
                invokeMouseOver();
            }
            if (state == State.Down)
            {
                invokeMouseDown();
            }
            if (state == State.Over)
            {
                // MouseEnter fires only on a transition into Over from None or Disabled; a change
                // from Down to Over raises MouseReleased instead.
                if (oldState == State.None || oldState == State.Disabled)
                {
                    invokeMouseEnter();
                }
            }
            if (state == State.None || state == State.Disabled)
            {
                // MouseLeave requires the previous state to be Over, so dragging off while Down,
                // which goes straight to None, raises no leave event.
                if (oldState == State.Over)
                {
                    invokeMouseLeave();
                }
            }
            // Pressed and Released fire once per transition, unlike MouseDown, which repeats on
            // each call while the button is held over the control.
            if (state == State.Down && oldState == State.Over)
            {
                invokeMousePressed();
            }
            if (state == State.Over && oldState == State.Down)
            {
                invokeMouseReleased();
            }
        }

        /// <summary>
        /// Draws this <see cref="Control"/>.
        /// <para>
        /// This can be overriden for custom drawing, or
        /// <see cref="Control.draw(Vector, IntRect, IntRect, Display, GuiAppearanceSettings, IPicture)"/>
        /// can be overriden to change how the common
        /// appearance is drawn.
        /// </para>
        /// </summary>
        protected virtual void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
        {
            // Picks the appearance and picture for the current state and hands them to the shared
            // drawing routine.
            draw(scale, pos, innerPos, dis, getCurAppearance(), getCurPicture());
        }

        /// <summary>
        /// Draws the control.
        /// <para>
        /// This is a shared draw process for non-complex controls,
        /// because in most cases the <see cref="GuiAppearanceSettings"/>
        /// and <see cref="IPicture"/> are the only thing changing.
        /// </para>
        /// </summary>
        /// <param name="pos">Position of the control at the current <see cref="State"/>.</param>
        /// <param name="innerPos">Inner position of the control at the current <see cref="State"/>.</param>
        /// <param name="appearance">The <see cref="GuiAppearanceSettings"/> to draw with.</param>
        protected virtual void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, GuiAppearanceSettings appearance, IPicture pic)
        {
            // Draws the frame as nine regions between the outer and inner rectangles: three on the
            // top row, then left, center and right in the middle row, then three on the bottom
            // row, and finally the picture above everything. A corner needs both of its adjacent
            // edges enabled.
            bool drawLeft = (drawFlags & DrawFlags.Left) != 0;
            bool drawRight = (drawFlags & DrawFlags.Right) != 0;
            bool drawTop = (drawFlags & DrawFlags.Top) != 0;
            bool drawBottom = (drawFlags & DrawFlags.Bottom) != 0;
            bool drawCenter = (drawFlags & DrawFlags.Center) != 0;
            // With the inner rectangle from Input or Draw, a disabled edge also has zero border
            // size, so its strips would be empty anyway; the flags skip the renderer calls
            // altogether.
            if (drawLeft)
            {
                if (drawTop)
                {
                    // The top-left corner spans from the outer top-left point to the inner
                    // top-left point; the other corners mirror this.
                    drawTile(dis, IntRect.FromLTRB(pos.Left, pos.Top, innerPos.Left, innerPos.Top),
                        appearance.BorderTL);
                }
            }
            if (drawTop)
            {
                drawTile(dis, IntRect.FromLTRB(innerPos.Left, pos.Top, innerPos.Right, innerPos.Top),
                    appearance.BorderTop);
            }
            if (drawRight)
            {
                if (drawTop)
                {
                    drawTile(dis, IntRect.FromLTRB(innerPos.Right, pos.Top, pos.Right, innerPos.Top),
                        appearance.BorderTR);
                }
            }
            if (drawLeft)
            {
                drawTile(dis, IntRect.FromLTRB(pos.Left, innerPos.Top, innerPos.Left, innerPos.Bottom),
                    appearance.BorderLeft);
            }
            if (drawCenter)
            {
                // The center goes through the virtual drawCenter hook and fills the inner
                // rectangle.
                this.drawCenter(dis, innerPos, appearance.Center);
            }
            if (drawRight)
            {
                drawTile(dis, IntRect.FromLTRB(innerPos.Right, innerPos.Top, pos.Right, innerPos.Bottom),
                    appearance.BorderRight);
            }
            if (drawLeft)
            {
                if (drawBottom)
                {
                    drawTile(dis, IntRect.FromLTRB(pos.Left, innerPos.Bottom, innerPos.Left, pos.Bottom),
                        appearance.BorderBL);
                }
            }
            if (drawBottom)
            {
                drawTile(dis, IntRect.FromLTRB(innerPos.Left, innerPos.Bottom, innerPos.Right, pos.Bottom),
                    appearance.BorderBottom);
            }
            if (drawRight)
            {
                if (drawBottom)
                {
                    drawTile(dis, IntRect.FromLTRB(innerPos.Right, innerPos.Bottom, pos.Right, pos.Bottom),
                        appearance.BorderBR);
                }
            }
            if (pic != null)
            {
                // The picture is drawn after all the tiles so it sits above the center fill, and
                // it is skipped when null.
                drawPicture(dis, innerPos, pic);
            }
        }

        /// <summary>
        /// Draws the center of a control using the specified <see cref="IPicture"/>.
        /// The center is usually used for the main internal foreground of a control.
        /// </summary>
        protected virtual void drawCenter(Display dis, IntRect pos, IPicture pic)
        {
            // The default center fill is a single tile over the inner rectangle.
            drawTile(dis, pos, pic);
        }

        /// <summary>
        /// Draws the specified <see cref="IPicture"/> using the
        /// current <see cref="IGuiRenderer"/>.
        /// </summary>
        protected virtual void drawTile(Display dis, IntRect pos, IPicture pic)
        {
            // Every border and center tile in this class funnels through this call, with the
            // control itself passed as the last argument.
            guiRenderer.DrawTile(dis, pos, pic, this);
        }

        /// <summary>
        /// Draws the specified <see cref="IPicture"/> using the
        /// current <see cref="IGuiRenderer"/>.
        /// </summary>
        protected virtual void drawPicture(Display dis, IntRect pos, IPicture pic)
        {
            // The picture layer takes this path, through the same renderer as the tiles, with the
            // control passed as the last argument.
            guiRenderer.DrawPicture(dis, pos, pic, this);
        }

        /// <summary>
        /// Automatically positions the <see cref="Control"/> based
        /// on the position of the parent.
        /// </summary>
        protected virtual void autoPosition(ref IntRect pos)
        {
        }

        protected void setNeedAutoPosition()
        {
            // Only marks the request; the work is deferred until the next read of Position, which
            // runs autoPosition.
            needAutoPosition = true;
        }

        protected static System.Drawing.Point scaled(System.Drawing.Point loc, Vector scale)
        {
            // Each coordinate is multiplied and truncated toward zero.
            return new System.Drawing.Point((int)(loc.X * scale.X), (int)(loc.Y * scale.Y));
        }

        protected static System.Drawing.Size scaled(System.Drawing.Size size, Vector scale)
        {
            // Each dimension is multiplied and truncated toward zero.
            return new System.Drawing.Size((int)(size.Width * scale.X), (int)(size.Height * scale.Y));
        }

        protected static IntRect scaled(IntRect pos, Vector scale)
        {
            // Scales edges, not the size, so the width can differ from a scaled width: Left 1 and
            // Right 4 at scale 1.5 become 1 and 6, width 5, while scaling the size 3 gives 4.
            // Scaling edges keeps rectangles that share an edge coordinate sharing it after
            // scaling.
            return IntRect.FromLTRB((int)(pos.Left * scale.X), (int)(pos.Top * scale.Y), (int)(pos.Right * scale.X), (int)(pos.Bottom * scale.Y));
        }

        #endregion Protected helper methods

        #region Invokers

        private void invokeBeforeInput()
        {
            // Each invoker checks for subscribers before invoking; handlers run synchronously, in
            // the middle of Input, Draw or a setter.
            if (BeforeInput != null)
            {
                BeforeInput.Invoke(this, EventArgs.Empty);
            }
        }

        private void invokeAfterInput()
        {
            if (AfterInput != null)
            {
                AfterInput.Invoke(this, EventArgs.Empty);
            }
        }

        private void invokeBeforeDraw()
        {
            if (BeforeDraw != null)
            {
                BeforeDraw.Invoke(this, EventArgs.Empty);
            }
        }

        private void invokeAfterDraw()
        {
            if (AfterDraw != null)
            {
                AfterDraw.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMouseOver()
        {
            // The tool tip is targeted before the event is raised, so it is updated even when no
            // handler is subscribed.
            if (toolTip != null)
            {
                toolTip.SetTipTarget(this);
            }
            if (MouseOver != null)
            {
                MouseOver.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMouseEnter()
        {
            if (MouseEnter != null)
            {
                MouseEnter.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMouseLeave()
        {
            if (MouseLeave != null)
            {
                MouseLeave.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMouseDown()
        {
            if (MouseDown != null)
            {
                MouseDown.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMousePressed()
        {
            if (MousePressed != null)
            {
                MousePressed.Invoke(this, EventArgs.Empty);
            }
        }

        protected void invokeMouseReleased()
        {
            if (MouseReleased != null)
            {
                MouseReleased.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each property-change invoker builds a fresh PropertyChangedEventArgs carrying the source
        /// for every raise.
        /// </summary>
        private void invokeParentChanged(PropertyChangedSource source)
        {
            if (ParentChanged != null)
            {
                ParentChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokePositionChanged(PropertyChangedSource source)
        {
            if (PositionChanged != null)
            {
                PositionChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeLocationChanged(PropertyChangedSource source)
        {
            if (LocationChanged != null)
            {
                LocationChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeSizeChanged(PropertyChangedSource source)
        {
            if (SizeChanged != null)
            {
                SizeChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeEnabledChanged(PropertyChangedSource source)
        {
            if (EnabledChanged != null)
            {
                EnabledChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeVisibleChanged(PropertyChangedSource source)
        {
            if (VisibleChanged != null)
            {
                VisibleChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeInputTransparentChanged(PropertyChangedSource source)
        {
            if (InputTransparentChanged != null)
            {
                InputTransparentChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeStaticChanged(PropertyChangedSource source)
        {
            if (StaticChanged != null)
            {
                StaticChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeDrawFlagsChanged(PropertyChangedSource source)
        {
            if (DrawFlagsChanged != null)
            {
                DrawFlagsChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeToolTipChanged(PropertyChangedSource source)
        {
            if (ToolTipChanged != null)
            {
                ToolTipChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeToolTipTextChanged(PropertyChangedSource source)
        {
            if (ToolTipTextChanged != null)
            {
                ToolTipTextChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeDockModeChanged(PropertyChangedSource source)
        {
            if (DockModeChanged != null)
            {
                DockModeChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokePositionModeChanged(PropertyChangedSource source)
        {
            if (PositionModeChanged != null)
            {
                PositionModeChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokePictureChanged(PropertyChangedSource source, State state)
        {
            // Adds the state so handlers know which of the four picture slots changed.
            if (PictureChanged != null)
            {
                PictureChanged.Invoke(this, new StatePictureChangedEventArgs(source, state));
            }
        }

        private void invokeGuiRendererChanged(PropertyChangedSource source)
        {
            if (GuiRendererChanged != null)
            {
                GuiRendererChanged.Invoke(this, new PropertyChangedEventArgs(source));
            }
        }

        #endregion Invokers

        #region Set methods

        protected void setParent(IParent value, PropertyChangedSource source)
        {
            // Stores the new parent first, then raises ParentChanged only for a different
            // reference, so handlers already see the new parent.
            var oldVal = parent;
            parent = value;
            if (!object.ReferenceEquals(oldVal, parent))
            {
                invokeParentChanged(source);
            }
        }

        protected void setPosition(IntRect value, PropertyChangedSource source)
        {
            // Stores the value before raising any event. PositionChanged fires first, then
            // LocationChanged and SizeChanged for whichever parts differ; an equal rectangle
            // raises nothing.
            var old = position;
            position = value;
            if (old != position)
            {
                invokePositionChanged(source);
                if (old.Location != position.Location)
                {
                    invokeLocationChanged(source);
                }
                if (old.Size != position.Size)
                {
                    invokeSizeChanged(source);
                }
            }
        }

        protected void setEnabled(bool value, PropertyChangedSource source)
        {
            // The simple setters from here on share one pattern: keep the old value, store the new
            // one, and raise the event only if they differ, so assigning the same value again is
            // silent.
            var old = enabled;
            enabled = value;
            if (old != enabled)
            {
                invokeEnabledChanged(source);
            }
        }

        protected void setVisible(bool value, PropertyChangedSource source)
        {
            var old = visible;
            visible = value;
            if (old != visible)
            {
                invokeVisibleChanged(source);
            }
        }

        protected void setInputTransparent(bool value, PropertyChangedSource source)
        {
            var old = inputTransparent;
            inputTransparent = value;
            if (old != inputTransparent)
            {
                invokeInputTransparentChanged(source);
            }
        }

        protected void setStatic(bool value, PropertyChangedSource source)
        {
            var old = drawStatic;
            drawStatic = value;
            if (old != drawStatic)
            {
                invokeStaticChanged(source);
            }
        }

        protected void setDrawFlags(DrawFlags value, PropertyChangedSource source)
        {
            var old = drawFlags;
            drawFlags = value;
            if (old != drawFlags)
            {
                invokeDrawFlagsChanged(source);
            }
        }

        protected void setToolTip(IToolTip value, PropertyChangedSource source)
        {
            var old = toolTip;
            toolTip = value;
            // Compared by reference, so only a different tool tip object raises ToolTipChanged.
            if (!object.ReferenceEquals(old, toolTip))
            {
                invokeToolTipChanged(source);
            }
        }

        protected void setToolTipText(string value, PropertyChangedSource source)
        {
            var old = toolTipText;
            toolTipText = value;
            // Uses string equality, so assigning an equal string raises no event.
            if (old != toolTipText)
            {
                invokeToolTipTextChanged(source);
            }
        }

        protected void setDockMode(DockMode value, PropertyChangedSource source)
        {
            var old = dockMode;
            dockMode = value;
            if (old != dockMode)
            {
                invokeDockModeChanged(source);
            }
        }

        protected void setPositionMode(PositionMode value, PropertyChangedSource source)
        {
            var old = positionMode;
            positionMode = value;
            if (old != positionMode)
            {
                invokePositionModeChanged(source);
            }
        }

        protected void setStatePicture(IPicture value, State state, PropertyChangedSource source)
        {
            IPicture old;
            // Selects the picture field by state; an unknown state throws before any field is
            // written.
            switch (state)
            {
                case State.None:
                    old = stateNonePic;
                    stateNonePic = value;
                    break;
                case State.Over:
                    old = stateOverPic;
                    stateOverPic = value;
                    break;
                case State.Down:
                    old = stateDownPic;
                    stateDownPic = value;
                    break;
                case State.Disabled:
                    old = stateDisabledPic;
                    stateDisabledPic = value;
                    break;
                default:
                    throw new NotImplementedException("Unknown state '" + state + "'.");
            }
            // Pictures compare by reference, so an equal but distinct object still counts as a
            // change.
            if (!object.ReferenceEquals(old, value))
            {
                invokePictureChanged(source, state);
            }
        }

        protected void setGuiRenderer(IGuiRenderer value, PropertyChangedSource source)
        {
            var old = guiRenderer;
            // The value is stored as given; drawTile and drawPicture call through this field.
            guiRenderer = value;
            if (!object.ReferenceEquals(old, guiRenderer))
            {
                invokeGuiRendererChanged(source);
            }
        }

        #endregion Set methods
    }
}
