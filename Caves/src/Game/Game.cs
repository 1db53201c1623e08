/*
 * Runs one level of the game. It owns the managers for textures, vertices, polyjects, characters,
 * backgrounds and pins, a physics engine shared with three of those managers, and a Vcr that
 * records changes so play can be stepped backwards. Each controller update does one of two things.
 * Normally it advances the managers and the engine by a 0.02 step and refreshes the active areas.
 * While left Control is held, it undoes recorded actions frame by frame. Drawing picks a plain
 * view, one shared view or a split screen with smoothed view centres, and DrawView renders the
 * scene with character lights and hard or soft shadows. Levels are read and written as a version
 * number, an optional texture block and a serialized tree that may be gzip-compressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;

using AdvMath = AdvanceMath;
using Physics2DDotNet;
using Physics2DDotNet.PhysicsLogics;
using Physics2DDotNet.Detectors;
using Physics2DDotNet.Solvers;

using Ixmeno;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Input;
using Ixmeno.TreeData;
using Ixmeno.Serialization;
using Ixmeno.Interpolation;
using Ixmeno.Application;
using Ixmeno.Vcr;

using Dim2 = Ixmeno.Geometry.Dim2;
using Dim3 = Ixmeno.Geometry.Dim3;

using Caves.Game.Characters;
using Caves.Game.Polyjects;
using Caves.Editor;
using Caves.Game.Pins;
using Caves.Game.Physics;
using Caves.Game.Backgrounds;
using Caves.Game.Textures;
using Caves.Game.Vertices;

namespace Caves.Game {
    /// <summary>
    /// A controller state for one loaded level. Serialize writes the object arrays and this game's
    /// own serial members, and LoadFromFile reads them back.
    /// </summary>
    class Game : State, IGenericSerializable {
        #region Consts

        /// <summary>
        /// Number of frames ReverseFrame undoes in each update while rewinding, so rewinding runs
        /// three times as fast as forward play.
        /// </summary>
        public const int ReverseSpeedFactor = 3;
        /// <summary>
        /// Fixed update rate. initialize turns it into a 1000 / 50 = 20 ms controller interval,
        /// which matches the 0.02 step that Update hands to the physics engine.
        /// </summary>
        public const int UpdatesPerSecond = 50;
        /// <summary>
        /// Length in game units of the view's longer side during play. updateViewSize scales the
        /// shorter side by the screen's aspect ratio, so a 1920x1080 screen gets a 1280x720 view.
        /// </summary>
        public const double ViewScale = 1280.0;
        /// <summary>
        /// Margin added to the view's width and height (and to each active root object's area) for
        /// the inner active rectangles. Objects touching one of these count as Active.
        /// </summary>
        public const double ActiveAreaBuffer1 = 250.0;
        /// <summary>
        /// Larger margin for the outer active rectangles. An object that touches only these counts
        /// as Static in GetActiveState.
        /// </summary>
        public const double ActiveAreaBuffer2 = 750.0;

        #endregion

        #region Publics

        /// <summary>
        /// Owning application. The display, keyboard, mouse, clock, settings, serializer and state
        /// controller are all reached through it.
        /// </summary>
        public readonly App App;

        /// <summary>
        /// Holds the recorded reversible actions. RecordedValue properties write to it, Update
        /// pushes one frame marker per step, and ReverseFrame plays actions back newest first to
        /// rewind.
        /// </summary>
        public readonly Vcr Vcr;
        public readonly TextureManager Textures;
        public readonly VertexManager Vertices;
        public readonly PolyjectManager Polyjects;
        public readonly CharacterManager Characters;
        public readonly BackgroundManager Backgrounds;
        public readonly PinManager Pins;
        /// <summary>
        /// Filter settings from the most recent DrawView call; each call overwrites them.
        /// </summary>
        public FilterSettings FilterSettings;

        #endregion

        #region Privates

        /// <summary>
        /// Level properties wrapped in RecordedValue so that their changes are recorded through the
        /// Vcr instead of being plain fields.
        /// </summary>
        private RecordedValue<double> gravity;
        private RecordedValue<IntColor> ambientColor;
        private RecordedValue<IntColor> splitNearColor;
        private RecordedValue<IntColor> splitFarColor;

        /// <summary>
        /// Objects whose surroundings stay active even away from the view. updateActiveRects adds
        /// an inner and an outer rectangle around each of them, besides the pair around the view.
        /// </summary>
        public readonly List<IGameObject> ActiveRootObjects = new List<IGameObject>();
        /// <summary>
        /// Start times of -1 mark the view size as never computed. ViewSize and updateViewSize test
        /// for this sentinel before interpolating.
        /// </summary>
        private TerpVector2D curViewSize = new TerpVector2D(Dim2.Vector.Empty, -1, Dim2.Vector.Empty, -1);
        /// <summary>
        /// Merged inner active areas, rebuilt from scratch by updateActiveRects. The list is empty
        /// until the first update, so GetActiveState returns Inactive before then.
        /// </summary>
        private List<Dim2.Rect> activeRects1 = new List<Dim2.Rect>();
        /// <summary>
        /// Merged outer active areas. An object must touch one of these before the inner list is
        /// checked at all.
        /// </summary>
        private List<Dim2.Rect> activeRects2 = new List<Dim2.Rect>();

        /// <summary>
        /// Physics engine passed to the polyject, character and pin managers. Its logic list is
        /// rebuilt through addPhysicsLogics each time the engine is cleared.
        /// </summary>
        private readonly PhysicsEngine pe;
        private readonly GravityField gravityField;
        private readonly DragLogic dragLogic;

        /// <summary>
        /// Set by the frame-marker action when ReverseFrame replays it, which tells the undo loop
        /// that one whole frame has been taken back.
        /// </summary>
        private bool reversedFrame;

        /// <summary>
        /// Smoothed view centres for the first and second character. They are null until the first
        /// draw, which snaps them straight to their ideal positions.
        /// </summary>
        private Vector? actualC1View = null;
        private Vector? actualC2View = null;
        /// <summary>
        /// Fade between shared-view and split-view shadows. It runs toward 0 when the players
        /// combine and toward 1 when they split, over 500 clock units.
        /// </summary>
        private TerpDouble? shadowFade = null;
        /// <summary>
        /// Whether the previous drawTwoCharacters call used the combined view. A change from this
        /// value starts a new shadowFade.
        /// </summary>
        private bool wasCombined = false;

        /// <summary>
        /// Off-screen targets for two-player soft shadows. They are created lazily and replaced
        /// whenever the required size changes.
        /// </summary>
        private RenderTarget shadowBuffer;
        private RenderTarget lightBuffer;
        /// <summary>
        /// Gradient textures mapped across penumbra triangles. The inverse one is bound when soft
        /// shadows are drawn in inverse mode.
        /// </summary>
        private Texture penumbra;
        private Texture invPenumbra;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Builds the Vcr and the recorded properties first, then the physics engine and its
        /// logics, then the managers, which receive this game and, where they hold bodies or
        /// joints, the engine. Finally it loads the two penumbra textures.
        /// </summary>
        public Game(App app) {
            this.App = app;

            // VCR
            Vcr = new Vcr(1000000);
            // Whenever the Vcr or its linked Vcr performs its first or last action, the engine
            // runs a zero-length step, which refreshes it without advancing time. These closures
            // read pe when they run, which happens after the constructor has assigned it.
            Vcr.LastActionPerformed += delegate { pe.Update(0, 0); };
            Vcr.FirstActionPerformed += delegate { pe.Update(0, 0); };
            Vcr.LinkedVcr.FirstActionPerformed += delegate { pe.Update(0, 0); };
            Vcr.LinkedVcr.LastActionPerformed += delegate { pe.Update(0, 0); };

            // properties
            gravity = new RecordedValue<double>(Vcr, 1500.0);
            // Pushes each new gravity value into the gravity field as the vector (0, g). Positive
            // g pulls toward larger Y, which is down on screen because the Up key lowers Y in
            // ScrollView.
            gravity.ValueChanged += delegate {
                Vector newGrav = new Vector(0, gravity.Value);
                gravityField.Gravity = (AdvMath.Vector2D)newGrav;
            };
            ambientColor = new RecordedValue<IntColor>(Vcr, Color.Black);
            splitNearColor = new RecordedValue<IntColor>(Vcr, Color.White);
            splitFarColor = new RecordedValue<IntColor>(Vcr, Color.FromArgb(75, 75, 75));

            // physics
            pe = new PhysicsEngine();
            pe.BroadPhase = new SelectiveSweepDetector();
            SequentialImpulsesSolver solver = new SequentialImpulsesSolver();
            pe.Solver = solver;
            solver.Iterations = 12;
            solver.SplitImpulse = true;
            solver.BiasFactor = 0.7f;
            solver.AllowedPenetration = 0.1f;
            // The gravity field starts from the recorded default of 1500. Later changes reach it
            // through the ValueChanged handler above.
            gravityField = new GravityField((AdvMath.Vector2D)new Vector(0, gravity.Value), new Lifespan());
            dragLogic = new DragLogic(new Lifespan());
            // addPhysicsLogics is called again after every pe.Clear, so gravity and drag keep
            // acting after a rewind.
            addPhysicsLogics();

            // managers
            Textures = new TextureManager(this);
            Vertices = new VertexManager(this);
            Polyjects = new PolyjectManager(this, pe);
            Characters = new CharacterManager(this, pe);
            Backgrounds = new BackgroundManager(this);
            Pins = new PinManager(this, pe);

            penumbra = app.Display.CreateTexture(@"Data\penumbra.png");
            invPenumbra = app.Display.CreateTexture(@"Data\inverse penumbra.png");
        }

        #endregion

        /// <summary>
        /// Registers gravity and drag with the engine. It runs once at construction and again from
        /// ClearPhysics, because clearing the engine removes its logics along with everything else.
        /// </summary>
        private void addPhysicsLogics() {
            pe.AddLogic(gravityField);
            pe.AddLogic(dragLogic);
        }

        /// <summary>
        /// Refreshes every manager without advancing simulation time: a zero-length engine step,
        /// then polyjects, characters, backgrounds and pins, and last the active rectangles, which
        /// depend on the view and on the active root objects. Forward steps and rewinds both end
        /// with this call.
        /// </summary>
        public void UpdateWithoutPhysics() {
            pe.Update(0, 0);
            Polyjects.Update();
            Characters.Update();
            Backgrounds.Update();
            Pins.Update();

            updateActiveRects();
        }

        /// <summary>
        /// Steps forward unless this game is the controller's top state and left Control is held,
        /// in which case it rewinds. When another state such as the editor or a dialog is on top,
        /// Control is ignored and the game keeps stepping unless Paused.
        /// </summary>
        public void Update() {
            if ((App.Controller.PeekState() != this) ||
                (!App.Keyboard.KeyIsDown(Key.LeftControl))) {
                if (!Paused) {
                    // Pushes a frame marker at the start of each step. Delegate equality (same
                    // method, same instance) stops a second marker being stacked when nothing was
                    // recorded since the last one.
                    if (Vcr.PeekLastAction() != setReversedFrame) {
                        Vcr.AddActionLast(setReversedFrame);
                    }

                    // Characters act first, then each manager makes sure its bodies or joints
                    // exist in the engine, and only then does the engine advance by 0.02 seconds'
                    // worth, one fiftieth of a second.
                    Characters.UpdateBeforePhysics();

                    Polyjects.MaintainPhysicsBodies();
                    Characters.MaintainPhysicsBodies();
                    Pins.MaintainPhysicsJoints();

                    pe.Update(0.02f, 0.02f);
                    UpdateWithoutPhysics();

                    Vcr.LinkedVcr.Clear();

                    // Frame counts forward steps. setReversedFrame lowers it once for each marker
                    // replayed.
                    Frame++;
                }
            }
            else {
                // Rewinds up to three frames per update. When the Vcr runs out of actions, each
                // further ReverseFrame finds nothing to undo.
                for (int f = 0; f < ReverseSpeedFactor; f++) {
                    ReverseFrame();
                }
            }
        }

        /// <summary>
        /// Plays back recorded actions, newest first, until a frame marker runs (which sets
        /// reversedFrame) or DoLastAction reports that nothing is left. The managers are then
        /// refreshed from the restored state, and the engine is emptied so that no bodies from the
        /// undone frames remain in it.
        /// </summary>
        public void ReverseFrame() {
            // The flag must be reset before the loop, or a marker replayed during an earlier pass
            // would end this pass before anything is undone.
            reversedFrame = false;
            while (Vcr.DoLastAction() && !reversedFrame) {
            }

            UpdateWithoutPhysics();
            ClearPhysics();
        }

        /// <summary>
        /// Empties the engine and puts gravity and drag back; the engine has no logics between
        /// these two calls.
        /// </summary>
        public void ClearPhysics() {
            pe.Clear();
            addPhysicsLogics();
        }

        public void Input() {
            HandleHotkeys();
            InputCharacters();
        }

        /// <summary>
        /// Ctrl+Shift+K pushes the options dialog onto the controller. Ctrl+Shift+J starts the
        /// editor on this game.
        /// </summary>
        public void HandleHotkeys() {
            if (App.Keyboard.KeysWerePressed(Key.LeftControl,
                                             Key.LeftShift,
                                             Key.K)) {
                App.Controller.PushState(App.Assets.OptionsDialog);
            }

            if (App.Keyboard.KeysWerePressed(Key.LeftControl,
                                             Key.LeftShift,
                                             Key.J)) {
                App.StartEditor(this);
            }
        }

        public void InputCharacters() {
            Characters.Input();
        }

        /// <summary>
        /// The step is increment = ScrollSpeed * DeltaTime / 50; for example, ScrollSpeed 10 and
        /// DeltaTime 20 give 4 game units. Keys and screen edges add independently, so holding Left
        /// while the mouse sits at the left edge moves twice as far.
        /// </summary>
        public void ScrollView() {
            double speedFactor = App.Controller.DeltaTime / (float)UpdatesPerSecond;
            double increment = App.Settings.ScrollSpeed * speedFactor;

            Vector viewCenter = ViewCenter;
            
            if (App.Keyboard.KeyIsDown(Key.Left)) {
                viewCenter.X -= increment;
            }

            if (App.Keyboard.KeyIsDown(Key.Up)) {
                viewCenter.Y -= increment;
            }

            if (App.Keyboard.KeyIsDown(Key.Right)) {
                viewCenter.X += increment;
            }

            if (App.Keyboard.KeyIsDown(Key.Down)) {
                viewCenter.Y += increment;
            }

            // Edge scrolling works only in full screen. The mouse counts as at an edge at pixel 0
            // or at width - 1 / height - 1.
            if (!App.Display.Windowed) {
                if (App.Mouse.Location.X <= 0) {
                    viewCenter.X -= increment;
                }

                if (App.Mouse.Location.Y <= 0) {
                    viewCenter.Y -= increment;
                }

                if (App.Mouse.Location.X >= App.Display.ScreenSize.Width - 1) {
                    viewCenter.X += increment;
                }

                if (App.Mouse.Location.Y >= App.Display.ScreenSize.Height - 1) {
                    viewCenter.Y += increment;
                }
            }

            ViewCenter = viewCenter;
        }

        /// <summary>
        /// Scales the rectangle's size and centre by ViewSizeFactor, then shifts it so that the
        /// screen centre lands on viewCenter. On a 1920x1080 screen with a 1280x720 view, the
        /// factor is 2/3, and screen centre (960, 540) becomes (640, 360) - ((640, 360) -
        /// viewCenter) = viewCenter.
        /// </summary>
        public Rect TransformToGame(Vector viewCenter, Rect r) {
            Vector center = r.Center;
            r.Size *= ViewSizeFactor;
            r.Center = center * ViewSizeFactor - (ViewSize / 2 - viewCenter);
            return r;
        }

        /// <summary>
        /// Point version of the same mapping: screen pixels times ViewSizeFactor, shifted by the
        /// offset between the view's centre and viewCenter.
        /// </summary>
        public Vector TransformToGame(Vector viewCenter, Vector v) {
            return v * ViewSizeFactor - (ViewSize / 2 - viewCenter);
        }

        /// <summary>
        /// Inverse of TransformToGame: it adds the offset back, then divides by ViewSizeFactor, so
        /// the size shrinks from game units to pixels.
        /// </summary>
        public Rect TransformToScreen(Vector viewCenter, Rect r) {
            Vector center = r.Center;            
            r.Size /= ViewSizeFactor;
            r.Center = (center + (ViewSize / 2 - viewCenter)) / ViewSizeFactor;
            return r;
        }

        /// <summary>
        /// A game point equal to viewCenter maps to (ViewSize / 2) / ViewSizeFactor, which is the
        /// screen centre; for a 1280x720 view on 1920x1080 that is (960, 540).
        /// </summary>
        public Vector TransformToScreen(Vector viewCenter, Vector v) {
            return (v + (ViewSize / 2 - viewCenter)) / ViewSizeFactor;
        }

        #region Properties
        
        #region Mutable
        
        /// <summary>
        /// Game-space point at the centre of the view. ScrollView and DrawView overwrite it, and
        /// the view's active rectangles are centred on it.
        /// </summary>
        public Vector ViewCenter { get; set; }

        #endregion

        #region Immutable

        /// <summary>
        /// Computes the view size on first read, then returns its value interpolated at the current
        /// clock time. A change of screen size or editor mode therefore eases in over 500 clock
        /// units instead of jumping.
        /// </summary>
        public Vector ViewSize {
            get {
                if (curViewSize.X.StartTime == -1) {
                    updateViewSize();
                }

                return curViewSize.Interpolate(App.Clock.Time);
            }
        }

        /// <summary>
        /// Game units per screen pixel, taken as the view's width over the screen's width when the
        /// screen is wider than it is tall. On 1920x1080 with a 1280-wide view the result is 1280 /
        /// 1920 ≈ 0.667.
        /// </summary>
        public double ViewSizeFactor {
            get {
                Vector SS = (Vector)App.Display.ScreenSize;
                if (SS.X > SS.Y) {
                    return ViewSize.X / SS.X;
                }
                return ViewSize.X / SS.Y;
            }
        }

        /// <summary>
        /// The view area in game space: ViewSize centred on ViewCenter, so its top-left corner is
        /// ViewCenter - ViewSize / 2.
        /// </summary>
        public Rect ViewRect {
            get { return new Rect() { Size = ViewSize, Center = ViewCenter }; }
        }

        /// <summary>
        /// The projection spans ViewSize in game units. DrawView pairs it with a view translation
        /// of ViewSize / 2 - ViewCenter.
        /// </summary>
        public Matrix GetProjectionMatrix() {
            return Matrix.ProjectionOrthogonal((float)ViewSize.X, (float)ViewSize.Y, 1f);
        }

        #endregion

        /// <summary>
        /// Serialized, optional and editable within -10000..10000. Setting it goes through the
        /// recorded value, so the change is logged in the Vcr, and the constructor's handler passes
        /// it to the gravity field.
        /// </summary>
        [Serial, Optional, Editable(Name = "Gravity", Tooltip = "The downwards acceleration of objects per second.", Group = PropertyGroup.Physics, MinValue = -10000.0, MaxValue = 10000.0, Fraction = 1)]
        public double Gravity {
            get { return gravity.Value; }
            set { gravity.Value = value; }
        }

        /// <summary>
        /// Applied as the display's ambient light in DrawView, before character lights are added.
        /// </summary>
        [Serial, Optional, Editable(Name = "Ambient Color", Tooltip = "The level's ambient light color.", Group = PropertyGroup.Light)]
        public IntColor AmbientColor {
            get { return ambientColor.Value; }
            set { ambientColor.Value = value; }
        }

        /// <summary>
        /// Divider colour used while the players are close. drawTwoCharacters blends it with
        /// SplitFarColor by divider thickness: pure near colour at thickness 0, pure far colour at
        /// 40.
        /// </summary>
        [Serial, Optional, Editable(Name = "Split Near Col.", Tooltip = "The color of the split-screen divider when the players are near to each other.", Group = PropertyGroup.Light)]
        public IntColor SplitNearColor {
            get { return splitNearColor.Value; }
            set { splitNearColor.Value = value; }
        }

        [Serial, Optional, Editable(Name = "Split Far Col.", Tooltip = "The color of the split-screen divider when the players are from from each other.", Group = PropertyGroup.Light)]
        public IntColor SplitFarColor {
            get { return splitFarColor.Value; }
            set { splitFarColor.Value = value; }
        }

        /// <summary>
        /// While true, Update neither steps nor pushes frame markers; rewinding with Control still
        /// works, since that branch does not check Paused.
        /// </summary>
        public bool Paused { get; set; }
        /// <summary>
        /// Count of net forward steps: raised by Update and lowered by each replayed frame marker.
        /// </summary>
        public int Frame { get; private set; }
        /// <summary>
        /// Enumerates lazily in manager order: polyjects, characters, backgrounds, pins. SaveToFile
        /// passes it to the texture manager to decide which textures are still in use.
        /// </summary>
        public IEnumerable<IGameObject> AllObjects {
            get {
                foreach (var pj in Polyjects) {
                    yield return pj;
                }

                foreach (var c in Characters) {
                    yield return c;
                }

                foreach (var bg in Backgrounds) {
                    yield return bg;
                }

                foreach (var p in Pins) {
                    yield return p;
                }
            }
        }

        #endregion

        /// <summary>
        /// Routes an object to its manager by runtime type, checked in the order polyject,
        /// character, background, pin. Any other type throws here, while RemoveObject and
        /// ContainsObject return false for it.
        /// </summary>
        public void AddObject(IGameObject obj) {
            if (obj is Polyject) {
                Polyjects.Add((Polyject)obj);
            }
            else if (obj is Character) {
                Characters.Add((Character)obj);
            }
            else if (obj is Background) {
                Backgrounds.Add((Background)obj);
            }
            else if (obj is Pin) {
                Pins.Add((Pin)obj);
            }
            else {
                throw new Exception("Cannot add object of type '" + obj.GetType().Name + "' to the game.");
            }
        }

        /// <summary>
        /// Returns whatever the matching manager's Remove reports, and false for types no manager
        /// handles.
        /// </summary>
        public bool RemoveObject(IGameObject obj) {
            if (obj is Polyject) {
                return Polyjects.Remove((Polyject)obj);
            }
            else if (obj is Character) {
                return Characters.Remove((Character)obj);
            }
            else if (obj is Background) {
                return Backgrounds.Remove((Background)obj);
            }
            else if (obj is Pin) {
                return Pins.Remove((Pin)obj);
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Checks only the manager that matches the object's type, so the test is one manager
        /// lookup and not a scan of every list.
        /// </summary>
        public bool ContainsObject(IGameObject obj) {
            if (obj is Polyject) {
                return Polyjects.Contains((Polyject)obj);
            }
            else if (obj is Character) {
                return Characters.Contains((Character)obj);
            }
            else if (obj is Background) {
                return Backgrounds.Contains((Background)obj);
            }
            else if (obj is Pin) {
                return Pins.Contains((Pin)obj);
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Sum of the four manager counts, covering the same four kinds that AllObjects yields.
        /// </summary>
        public int ObjectCount {
            get {
                return Polyjects.Count
                     + Characters.Count
                     + Backgrounds.Count
                     + Pins.Count;
            }
        }

        /// <summary>
        /// Queries each manager and concatenates the hits in the order polyjects, characters,
        /// backgrounds, pins. FindWithin, FindContains and FindIntersectsWith below follow the same
        /// pattern with their own tests.
        /// </summary>
        public IGameObject[] FindAt(IShape pos) {
            List<IGameObject> resultList = new List<IGameObject>();
            resultList.AddRange(Polyjects.FindAt(pos));
            resultList.AddRange(Characters.FindAt(pos));
            resultList.AddRange(Backgrounds.FindAt(pos));
            resultList.AddRange(Pins.FindAt(pos));

            return resultList.ToArray();
        }

        public IGameObject[] FindWithin(IShape area) {
            List<IGameObject> resultList = new List<IGameObject>();
            resultList.AddRange(Polyjects.FindWithin(area));
            resultList.AddRange(Characters.FindWithin(area));
            resultList.AddRange(Backgrounds.FindWithin(area));
            resultList.AddRange(Pins.FindWithin(area));

            return resultList.ToArray();
        }

        public IGameObject[] FindContains(IShape area) {
            List<IGameObject> resultList = new List<IGameObject>();
            resultList.AddRange(Polyjects.FindContains(area));
            resultList.AddRange(Characters.FindContains(area));
            resultList.AddRange(Backgrounds.FindContains(area));
            resultList.AddRange(Pins.FindContains(area));

            return resultList.ToArray();
        }

        public IGameObject[] FindIntersectsWith(IShape area) {
            List<IGameObject> resultList = new List<IGameObject>();
            resultList.AddRange(Polyjects.FindIntersectsWith(area));
            resultList.AddRange(Characters.FindIntersectsWith(area));
            resultList.AddRange(Backgrounds.FindIntersectsWith(area));
            resultList.AddRange(Pins.FindIntersectsWith(area));

            return resultList.ToArray();
        }

        /// <summary>
        /// Returns Active if the bounding rectangle touches any outer area and any inner area,
        /// Static if it touches only an outer area, and Inactive otherwise. Each inner rectangle is
        /// built with the same centre as an outer one and 500 units smaller in each dimension.
        /// </summary>
        public ObjectActiveState GetActiveState(IGameObject obj) {
            foreach (var ar2 in activeRects2) {
                if (ar2.IntersectsWith(obj.BoundingRect)) {
                    foreach (var ar1 in activeRects1) {
                        if (ar1.IntersectsWith(obj.BoundingRect)) {
                            return ObjectActiveState.Active;
                        }
                    }

                    return ObjectActiveState.Static;
                }
            }

            return ObjectActiveState.Inactive;
        }
        
        /// <summary>
        /// Shape of the object arrays in a saved tree. The field names match those Serialize
        /// writes, and every field is Optional, so a level without, say, pins still loads.
        /// LoadFromFile deserializes this struct with custom deserializers bound to the new game.
        /// </summary>
        [AutoSerializable]
        private struct OptionalFields {
            [Serial, Optional]
            public Polyject[] Polyjects;
            [Serial, Optional]
            public Character[] Characters;
            [Serial, Optional]
            public Background[] Backgrounds;
            [Serial, Optional]
            public Pin[] Pins;
        }

        /// <summary>
        /// Writes the four object arrays under fixed names, then GenericDump writes this game's own
        /// serial members such as Gravity and the three colours. LoadFromFile reads them back in
        /// the same split: the arrays through OptionalFields, the rest through TreeFill.
        /// </summary>
        public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
            s.GenericSerialize(stream, "Polyjects", Polyjects.ToArray());
            s.GenericSerialize(stream, "Characters", Characters.ToArray());
            s.GenericSerialize(stream, "Backgrounds", Backgrounds.ToArray());
            s.GenericSerialize(stream, "Pins", Pins.ToArray());

            s.GenericDump(this, stream);
        }

        /// <summary>
        /// Draws one view of the level. viewpoints lists light positions for shadows; null means no
        /// shadows and no stencil. shadowColor asks for a hard-shadow overlay cast from
        /// viewpoints[0], so it needs a non-empty viewpoints array. stencilTri limits drawing to
        /// one half of a split screen. All display changes sit inside a push/pop pair, and the
        /// stencil is cleared at the end so a second call starts clean.
        /// </summary>
        public void DrawView(bool clear,
                             Vector viewCenter,
                             FilterSettings filterSettings,
                             Viewpoint[] viewpoints,
                             IntColor? shadowColor,
                             Tri stencilTri) {
            ViewCenter = viewCenter;
            FilterSettings = filterSettings;

            // Recomputing on every draw lets a screen or editor change start the 500-unit size
            // transition.
            updateViewSize();

            //draw
            if (clear) {
                App.Display.Clear();
            }

            App.Display.PushState();

            App.Display.State.AmbientLightColor = AmbientColor;
            App.Display.State.ProjectionTransform = GetProjectionMatrix();
            // Shifts game space so that ViewCenter sits at the middle of the ViewSize area covered
            // by the projection.
            App.Display.State.ViewTransform = Matrix.Translation((Dim3.Vector)(ViewSize / 2 - ViewCenter));

            // Hard-shadow stencil pass with colour writes off. The region triangle is written
            // under all viewpoint bits, then each viewpoint's shadow quads are drawn with a write
            // mask of its own bit (1, 2, 4 ...), so each light's shadows land in a separate
            // stencil bit. The scene is then drawn with stencil testing on, masked to those bits.
            if ((viewpoints != null) &&
                (!App.Settings.GetSoftShadows(Characters.Count <= 1))) {
                App.Display.State.ColorWritingEnable = false;
                App.Display.State.StencilWritingEnable = true;
                App.Display.State.StencilReference = getStencilReference(viewpoints.Length);
                App.Display.State.StencilWriteMask = App.Display.State.StencilReference;
                App.Display.Draw(stencilTri);

                int mask = 1;
                for (int v = 0; v < viewpoints.Length; v++) {
                    App.Display.State.StencilWriteMask = mask;
                    // The colour has no effect, since colour writes are off. With more than one
                    // viewpoint, casters are gathered from the whole screen mapped to game space
                    // instead of from FindOnScreen.
                    drawHardShadows(viewpoints[v].Location, new IntColor(255, 255, 255, 255), viewpoints.Length > 1, viewCenter);
                    mask <<= 1;
                }

                App.Display.State.StencilWritingEnable = false;
                App.Display.State.StencilTestingEnable = true;
                App.Display.State.StencilTestMask = App.Display.State.StencilReference;
                App.Display.State.ColorWritingEnable = true;
            }

            // Re-applies the stencil for the region triangle, so drawing is clipped to this view's
            // half of a split screen. The hard-shadow case skips this, because the branch above
            // already drew the region and its shadow bits must be kept.
            else if (viewpoints != null) {
                App.Display.State.ColorWritingEnable = false;
                App.Display.State.StencilWritingEnable = true;
                App.Display.State.StencilReference = getStencilReference(viewpoints.Length);
                App.Display.State.StencilWriteMask = App.Display.State.StencilReference;
                App.Display.Draw(stencilTri);
                App.Display.State.StencilWritingEnable = false;
                App.Display.State.StencilTestingEnable = true;
                App.Display.State.StencilTestMask = App.Display.State.StencilReference;
                App.Display.State.ColorWritingEnable = true;
            }

            // draw backgrounds

            Backgrounds.Draw();

            // draw entities

            Polyjects.Draw(App.Display, App.Clock.Time);

            // draw characters

            Characters.Draw(App.Display, App.Clock.Time);

            // Picks the shadow overlay. Hard shadows in shadowColor are drawn from viewpoints[0]
            // when soft shadows are off. One viewpoint gets a single inverse soft-shadow pass. Two
            // or more accumulate one shadow buffer per viewpoint into an off-screen light buffer.
            // GetSoftShadows receives whether at most one character exists, so the setting can
            // differ between one and two players.
            if ((shadowColor != null) &&
                (!App.Settings.GetSoftShadows(Characters.Count <= 1))) {
                // Lighting is off so the overlay colour is drawn as given instead of being lit by
                // the character lights.
                App.Display.State.LightEnable = false;
                drawHardShadows(viewpoints[0].Location, shadowColor.Value, false, viewCenter);
            }
            else if ((viewpoints != null) &&
                     (viewpoints.Length == 1) &&
                     (App.Settings.GetSoftShadows(Characters.Count <= 1))) {
                // IntColor takes alpha first here, as with the fade colour in drawTwoCharacters:
                // this is transparent white scaled by the viewpoint's strength, drawn inverse with
                // normal blending.
                IntColor shadowColor2 = new IntColor(0, 255, 255, 255) * viewpoints[0].Strength;
                App.Display.State.TargetBlendMode = TargetBlendMode.Normal;
                App.Display.State.LightEnable = false;
                drawSoftShadows(viewpoints[0].Location, shadowColor2, false, viewCenter, true);
            }
            else if ((viewpoints != null) &&
                     (viewpoints.Length > 1) &&
                     (App.Settings.GetSoftShadows(Characters.Count <= 1))) {
                Size renderTargetSize;

                // Full screen resolution when SuperHQ2PShadowsChanged is set, otherwise half of
                // each side; for example, 960x540 on a 1920x1080 screen, a quarter of the pixels.
                if (App.Settings.SuperHQ2PShadowsChanged) {
                    renderTargetSize = App.Display.ScreenSize;
                }
                else {
                    renderTargetSize = new Size(App.Display.ScreenSize.Width / 2, App.Display.ScreenSize.Height / 2);
                }
                
                // The clipper is saved and cleared so the off-screen passes are not cut to one
                // half of the split screen. It is put back before compositing.
                IntRect clipper = App.Display.State.Clipper;
                App.Display.State.Clipper = IntRect.Empty;

                // Each buffer is recreated only when missing or the wrong size, and the old one is
                // disposed first so its resources are released.
                if ((lightBuffer == null) ||
                    (lightBuffer.Size != renderTargetSize)) {
                    if (lightBuffer != null) {
                        lightBuffer.Dispose();
                    }

                    lightBuffer = App.Display.CreateRenderTarget(renderTargetSize);
                }

                App.Display.State.RenderTarget = lightBuffer;
                // The light buffer starts black, and each viewpoint's pass is added on top of it.
                App.Display.ClearColorBuffer(Color.Black);

                if ((shadowBuffer == null) ||
                    (shadowBuffer.Size != renderTargetSize)) {
                    if (shadowBuffer != null) {
                        shadowBuffer.Dispose();
                    }

                    shadowBuffer = App.Display.CreateRenderTarget(renderTargetSize);
                }

                // For each viewpoint: clear the shadow buffer's depth and stencil, fill it with
                // white scaled by the viewpoint's strength, draw soft shadows into it with
                // AinvDesAdd blending, then draw it as a full-view quad into the light buffer with
                // AdesAdd blending.
                for (int v = 0; v < viewpoints.Length; v++) {
                    App.Display.State.RenderTarget = shadowBuffer;
                    App.Display.ClearDepthBuffer();
                    App.Display.ClearStencilBuffer();

                    // A strength of 0.5 fills the buffer with half-intensity white, alpha
                    // included, so a weaker viewpoint adds less light.
                    App.Display.ClearColorBuffer(new IntColor(255, 255, 255, 255) * viewpoints[v].Strength);
                    App.Display.State.LightEnable = false;
                    App.Display.State.TargetBlendMode = TargetBlendMode.AinvDesAdd;
                    App.Display.State.ViewTransform = Matrix.Translation((Dim3.Vector)(ViewSize / 2 - ViewCenter));
                    App.Display.State.WorldTransform = Matrix.Identity;
                    App.Display.State.TextureMode = TextureMode.Normal;

                    IntColor shadowColor2 = new IntColor(0, 255, 255, 255) * viewpoints[v].Strength;
                    drawSoftShadows(viewpoints[v].Location, shadowColor2, viewpoints.Length > 1, viewCenter, false);

                    App.Display.State.RenderTarget = lightBuffer;
                    App.Display.State.TargetBlendMode = TargetBlendMode.AdesAdd;
                    // The view transform returns to identity for the composite quad, because its
                    // rectangle (0, 0)-ViewSize is already expressed in view space.
                    App.Display.State.ViewTransform = Matrix.Identity;
                    App.Display.State.WorldTransform = Matrix.Identity;
                    App.Display.State.TextureMode = TextureMode.Normal;

                    App.Display.State.SetToPicture(shadowBuffer);
                    App.Display.Draw(new Quad(new Rect(Vector.Empty, ViewSize),
                                              new IntColor(255, 255, 255, 255),
                                              shadowBuffer.SourceRect));
                }

                // Back to the screen: the clipper is restored and stencil testing turned on so the
                // composite stays inside this view's region, then the light buffer is laid over
                // the whole view with normal blending.
                App.Display.State.LightEnable = false;
                App.Display.State.RenderTarget = null;
                App.Display.State.Clipper = clipper;
                App.Display.State.TargetBlendMode = TargetBlendMode.Normal;
                App.Display.State.ViewTransform = Matrix.Identity;
                App.Display.State.WorldTransform = Matrix.Identity;
                App.Display.State.StencilTestingEnable = true;
                App.Display.State.SetToPicture(lightBuffer);
                App.Display.State.TextureMode = TextureMode.Normal;
                App.Display.Draw(new Quad(new Rect(Vector.Empty, ViewSize), Color.White, lightBuffer.SourceRect));
            }

            // Pins are drawn only while the editor state is somewhere on the controller's stack.
            if (App.Controller.ContainsState(App.Assets.Editor)) {
                Pins.Draw(App.Display, App.Clock.Time);
            }

            App.Display.PopState();

            // After the pop, stencil testing is turned off and the stencil buffer cleared, so the
            // other half of a split screen, or the next frame, starts with no leftover bits.
            if (viewpoints != null) {
                App.Display.State.StencilTestingEnable = false;
                App.Display.ClearStencilBuffer();
            }
        }

        /// <summary>
        /// During play, or in the editor's character view, the longer side is ViewScale: 1920x1080
        /// gives 1280x720. In the editor's free view, a screen whose longer side is at least 1280
        /// is shown 1:1, so 1920x1080 stays 1920x1080, while 1024x768 becomes 1280x960.
        /// </summary>
        protected void updateViewSize() {
            Vector viewSize;
            Vector screenSize = (Vector)App.Display.ScreenSize;
            if (!App.Controller.ContainsState(App.Assets.Editor) ||
                App.Assets.Editor.UsingCharacterPOV) {
                if (screenSize.X > screenSize.Y) {
                    viewSize = new Vector(ViewScale, (screenSize.Y / screenSize.X) * ViewScale);
                }
                else {
                    viewSize = new Vector((screenSize.X / screenSize.Y) * ViewScale, ViewScale);
                }
            }
            else {
                if (screenSize.X > screenSize.Y) {
                    if (screenSize.X < ViewScale) {
                        viewSize = new Vector(ViewScale, (screenSize.Y / screenSize.X) * ViewScale);
                    }
                    else {
                        viewSize = (Vector)App.Display.ScreenSize;
                    }
                }
                else {
                    if (screenSize.Y < ViewScale) {
                        viewSize = new Vector((screenSize.X / screenSize.Y) * ViewScale, ViewScale);
                    }
                    else {
                        viewSize = (Vector)App.Display.ScreenSize;
                    }
                }
            }

            // The first computation sets the size with no transition. Later changes start a
            // 500-unit interpolation from the current state toward the new target.
            if (curViewSize.X.StartTime == -1) {
                curViewSize = new TerpVector2D(viewSize);
            }
            else if (viewSize != curViewSize.EndValue) {
                curViewSize.SetValue(App.Clock.Time, viewSize, App.Clock.Time + 500);
            }
        }

        /// <summary>
        /// Adds the character's light at its interpolated position, placed LightHeight along
        /// negative Z. When both cones are within half a degree of pi, it is a point light;
        /// otherwise it is a spot aimed along +Z with those cones. colorFactor scales the light
        /// colour, which drawTwoCharacters uses to dim the other player's light.
        /// </summary>
        public void AddCharacterLight(Character c, IntColor colorFactor) {
            Vector loc = c.InterpolatedLocation;
            if (c.LightInnerCone >= Angle.Pi - Angle.FromDegrees(0.5) &&
                c.LightOuterCone >= Angle.Pi - Angle.FromDegrees(0.5)) {
                App.Display.State.AddLight(new Ixmeno.Graphics.Light.Point(
                    c.LightColor * colorFactor,
                    new Vec3((float)loc.X, (float)loc.Y, -(float)c.LightHeight),
                    100000.0f,
                    1,
                    0,
                    0));
            } else {
                App.Display.State.AddLight(new Ixmeno.Graphics.Light.Spot(
                    c.LightColor * colorFactor,
                    new Vec3((float)loc.X, (float)loc.Y, -(float)c.LightHeight),
                    new Vec3(0, 0, 1),
                    100000.0f,
                    1,
                    0,
                    0,
                    (float)c.LightInnerCone,
                    (float)c.LightOuterCone,
                    1));
            }
        }

        /// <summary>
        /// With no characters, it draws one plain view without lights, shadows or stencil. One
        /// character goes to drawOneCharacter; two or more go to drawTwoCharacters, which uses only
        /// the first two. Both receive a smoothing factor of 0.16.
        /// </summary>
        protected override void draw(Controller con, StateMethodInvoker drawParent) {
            base.draw(con, drawParent);

            if (Characters.Count > 0) {
                if (Characters.Count == 1) {
                    drawOneCharacter(0.16);
                }
                else {
                    drawTwoCharacters(0.16);
                }
            }
            else {
                DrawView(true, ViewCenter, new FilterSettings(), null, null, new Tri());
            }
        }

        /// <summary>
        /// A light position used for shadow casting, with a strength from 0 to 1 that scales that
        /// light's shadow and light-buffer colours.
        /// </summary>
        public struct Viewpoint {
            public Vector Location;
            public double Strength;

            public Viewpoint(Vector loc, double strength) {
                Location = loc;
                Strength = strength;
            }
        }

        /// <summary>
        /// The view follows the character with smoothing: the update simplifies to actual +=
        /// (desired - actual) * factor * DeltaTime. With factor 0.16 and DeltaTime 1, each frame
        /// closes 16% of the gap. The light is added inside a pushed display state, and the view is
        /// drawn with the character as its single full-strength viewpoint.
        /// </summary>
        private void drawOneCharacter(double viewInterpolateFactor) {
            double prevViewInterpolateFactor = 1.0 - viewInterpolateFactor;
            Character c = Characters.ToArray()[0];
            Vector loc = c.InterpolatedLocation;

            Vector desiredView = loc;
            if (actualC1View == null) {
                actualC1View = desiredView;
            } else {
                actualC1View += ((desiredView * viewInterpolateFactor + actualC1View.Value * prevViewInterpolateFactor) - actualC1View.Value) * App.Controller.DeltaTime;
            }

            App.Display.PushState();

            App.Display.State.LightEnable = true;
            AddCharacterLight(c, Color.White);

            DrawView(true,
                     actualC1View.Value,
                     new FilterSettings(),
                     new Viewpoint[] {
                        new Viewpoint(loc, 1.0)
                     },
                     null,
                     new Tri());

            App.Display.PopState();
        }

        /// <summary>
        /// Decides between one shared view and a split screen for the first two characters. It
        /// smooths both view centres, fades the shadow style across a switch, draws each half
        /// clipped by a stencil triangle, and then draws a divider whose thickness and colour
        /// follow the players' separation.
        /// </summary>
        private void drawTwoCharacters(double viewInterpolateFactor) {
            double prevViewInterpolateFactor = 1.0 - viewInterpolateFactor;
            Character[] cs = Characters.ToArray();

            // The view area in view space, (0, 0)-ViewSize, whose centre is the screen centre.
            Rect boundingRect = new Rect(Vector.Empty, ViewSize);
            Vector c1Loc = cs[0].InterpolatedLocation;
            Vector c2Loc = cs[1].InterpolatedLocation;

            IntRect leftScreenRect = new IntRect(0, 0, App.Display.ScreenSize.Width / 2, App.Display.ScreenSize.Height);
            // A ray from the centre in the direction from c1 to c2 meets the view's border. The
            // centre of that hit segment, minus the rect centre, is added to c1 and subtracted
            // from c2, which moves each player's ideal view centre toward the other player.
            Ray centerToC2Ray = new Ray(boundingRect.Center, boundingRect.Center + Vector.FromAngle(c1Loc.DirectionTo(c2Loc)));
            Segment charToCenterBoundsLeft = boundingRect.FindIntersection(centerToC2Ray).Value;
            Vector actC1Loc = c1Loc + (charToCenterBoundsLeft.Center - boundingRect.Center);
            IntRect rightScreenRect = leftScreenRect;
            rightScreenRect.X += rightScreenRect.Width;
            Ray centerToC1Ray = new Ray(boundingRect.Center, boundingRect.Center + Vector.FromAngle(c1Loc.DirectionTo(c2Loc)));
            Segment charToCenterBoundsRight = boundingRect.FindIntersection(centerToC1Ray).Value;
            Vector actC2Loc = c2Loc - (charToCenterBoundsRight.Center - boundingRect.Center);

            Vector idealC1View, idealC2View;
            bool combined;
            // The players count as combined when they are closer than half the view on both axes;
            // with a 1280x720 view, that means within 640 horizontally and 360 vertically. The
            // shared centre is the average of the two shifted locations.
            if ((Math.Abs(c1Loc.X - c2Loc.X) < ViewSize.X * 0.5) && (Math.Abs(c1Loc.Y - c2Loc.Y) < ViewSize.Y * 0.5)) {
                idealC1View = (actC1Loc + actC2Loc) / 2;
                idealC2View = idealC1View;
                combined = true;
            }
            else {
                idealC1View = actC1Loc;
                idealC2View = actC2Loc;
                combined = false;
            }

            // Same smoothing as drawOneCharacter, applied to each view separately. A null value
            // snaps straight to its ideal position.
            if (actualC1View == null) {
                actualC1View = idealC1View;
            } else {
                actualC1View += ((idealC1View * viewInterpolateFactor + actualC1View.Value * prevViewInterpolateFactor) - actualC1View.Value) * App.Controller.DeltaTime;
            }
            if (actualC2View == null) {
                actualC2View = idealC2View;
            } else {
                actualC2View += ((idealC2View * viewInterpolateFactor + actualC2View.Value * prevViewInterpolateFactor) - actualC2View.Value) * App.Controller.DeltaTime;
            }

            // On every switch, shadowFade restarts toward 0 (combining) or 1 (splitting) over 500
            // clock units. It starts from where a running fade currently is, or from the opposite
            // end if there was none. Because wasCombined starts false, combined cannot be true
            // without shadowFade having been created, and the single-view test below relies on
            // that.
            if (combined != wasCombined) {
                if (shadowFade == null) {
                    shadowFade = new TerpDouble(combined ? 1 : 0, App.Clock.Time, combined ? 0 : 1, App.Clock.Time + 500);
                }
                else {
                    shadowFade = new TerpDouble(shadowFade.Value.Interpolate(App.Clock.Time), App.Clock.Time, combined ? 0 : 1, App.Clock.Time + 500);
                }
            }

            // A single view is drawn once the two smoothed centres are within 0.5 units (squared
            // distance 0.25) and the fade has reached 0. Both lights shine at full strength, and
            // both characters are viewpoints.
            if ((actualC1View.Value.DistanceSquaredTo(actualC2View.Value) < 0.25) &&
                combined && (shadowFade.Value.Interpolate(App.Clock.Time) == 0)) {
                App.Display.PushState();

                App.Display.State.LightEnable = true;
                AddCharacterLight(cs[0], Color.White);
                AddCharacterLight(cs[1], Color.White);

                DrawView(true,
                         actualC1View.Value,
                         new FilterSettings(),
                         new Viewpoint[] {
                            new Viewpoint(c1Loc, 1.0),
                            new Viewpoint(c2Loc, 1.0)
                         },
                         null,
                         new Tri());

                App.Display.PopState();
            }
            else {
                // The screen is cleared once here, which is why each half's DrawView below passes
                // clear = false.
                App.Display.Clear();
                App.Display.PushState();
                App.Display.State.ProjectionTransform = GetProjectionMatrix();

                // While a fade runs, both halves get a hard-shadow colour that is black with alpha
                // 255 × fade; halfway through, that is alpha 127.
                IntColor? shadowColor = null;
                if (shadowFade != null &&
                    ((combined && (shadowFade.Value.Interpolate(App.Clock.Time) > 0)) ||
                     (!combined && (shadowFade.Value.Interpolate(App.Clock.Time) < 1)))) {
                    shadowColor = new IntColor((byte)(255 * shadowFade.Value.Interpolate(App.Clock.Time)), 0, 0, 0);
                }

                // Divider direction from the two smoothed centres. When they coincide, the
                // characters' positions are used instead of two equal points.
                Angle edgeDir1;
                if (actualC1View.Value == actualC2View.Value) {
                    edgeDir1 = c2Loc.DirectionTo(c1Loc) + Angle.Pi;
                }
                else {
                    edgeDir1 = actualC2View.Value.DirectionTo(actualC1View.Value) + Angle.Pi;
                }
                // c1Tri is a huge triangle whose base runs through actualC1View, perpendicular to
                // edgeDir1, with its apex 10000 units along edgeDir1. In DrawView it fills the
                // stencil for this half. c2Tri uses the opposite direction, so the two triangles
                // cover opposite sides of a line through the screen centre.
                Line line1 = new Line(boundingRect.Center, boundingRect.Center + Vector.FromAngle(edgeDir1).Perp());
                Segment charToCenterBounds1 = boundingRect.FindIntersection(line1).Value;
                Vector bLeft1 = boundingRect.Center - Vector.FromAngle(edgeDir1) * 10000;
                Rect bIntersect1 = Rect.BoundPoints(bLeft1, charToCenterBounds1.Point1, charToCenterBounds1.Point2).FindIntersection(boundingRect).Value;
                Vector bDown1 = actualC1View.Value + Vector.FromAngle(edgeDir1) * 10000;
                Vector bRight1 = actualC1View.Value + Vector.FromAngle(edgeDir1).Perp() * 10000;
                Vector bUp1 = actualC1View.Value - Vector.FromAngle(edgeDir1).Perp() * 10000;
                Vert v1c1 = new Vert(bDown1, Color.Red, Vector.Empty);
                Vert v2c1 = new Vert(bRight1, Color.Red, Vector.Empty);
                Vert v3c1 = new Vert(bUp1, Color.Red, Vector.Empty);
                Tri c1Tri = new Tri(v1c1, v2c1, v3c1);

                App.Display.PushState();

                App.Display.State.LightEnable = true;
                AddCharacterLight(cs[0], Color.White);
                // The other player's light and viewpoint get invC1Strength: 1 when combined with
                // no fade, 1 - fade while fading, and nothing at all once split and settled.
                double invC1Strength = 0;
                if (combined || shadowColor != null) {
                    invC1Strength = shadowColor == null ? 1.0 : 1 - shadowFade.Value.Interpolate(App.Clock.Time);
                    AddCharacterLight(cs[1], new IntColor(255, 255, 255, 255) * invC1Strength);
                }

                DrawView(false,
                         actualC1View.Value,
                         new FilterSettings(),
                         !combined && shadowColor == null ? new Viewpoint[] {
                            new Viewpoint(c1Loc, 1.0)
                         } : new Viewpoint[] {
                            new Viewpoint(c1Loc, 1.0),
                            new Viewpoint(c2Loc, invC1Strength)
                         },
                         shadowColor,
                         c1Tri);

                App.Display.PopState();

                Angle edgeDir2;
                if (actualC1View.Value == actualC2View.Value) {
                    edgeDir2 = c2Loc.DirectionTo(c1Loc);
                }
                else {
                    edgeDir2 = actualC2View.Value.DirectionTo(actualC1View.Value);
                }
                Line line2 = new Line(boundingRect.Center, boundingRect.Center + Vector.FromAngle(edgeDir2).Perp());
                Segment charToCenterBounds2 = boundingRect.FindIntersection(line2).Value;
                Vector bLeft2 = boundingRect.Center - Vector.FromAngle(edgeDir2) * 10000;
                Rect bIntersect2 = Rect.BoundPoints(bLeft2, charToCenterBounds2.Point1, charToCenterBounds2.Point2).FindIntersection(boundingRect).Value;
                Vector bDown2 = actualC2View.Value + Vector.FromAngle(edgeDir2) * 10000;
                Vector bRight2 = actualC2View.Value + Vector.FromAngle(edgeDir2).Perp() * 10000 + Vector.FromAngle(edgeDir2);
                Vector bUp2 = actualC2View.Value - Vector.FromAngle(edgeDir2).Perp() * 10000 + Vector.FromAngle(edgeDir2);
                Vert v1c2 = new Vert(bDown2, Color.Red, Vector.Empty);
                Vert v2c2 = new Vert(bRight2, Color.Red, Vector.Empty);
                Vert v3c2 = new Vert(bUp2, Color.Red, Vector.Empty);
                Tri c2Tri = new Tri(v1c2, v2c2, v3c2);

                App.Display.PushState();

                App.Display.State.LightEnable = true;
                AddCharacterLight(cs[1], Color.White);
                // Mirror of the first half: this time the second character's light is at full
                // strength and the first character's light is scaled by invC2Strength.
                double invC2Strength = 0;
                if (combined || shadowColor != null) {
                    invC2Strength = shadowColor == null ? 1.0 : 1 - shadowFade.Value.Interpolate(App.Clock.Time);
                    AddCharacterLight(cs[0], new IntColor(255, 255, 255, 255) * invC2Strength);
                }

                DrawView(false,
                         actualC2View.Value,
                         new FilterSettings(),
                         !combined && shadowColor == null ? new Viewpoint[] {
                            new Viewpoint(c2Loc, 1.0)
                         } : new Viewpoint[] {
                            new Viewpoint(c2Loc, 1.0),
                            new Viewpoint(c1Loc, invC2Strength)
                         },
                         shadowColor,
                         c2Tri);

                App.Display.PopState();

                // The clipper is cleared so the divider spans the whole screen; the outer PopState
                // puts it back.
                App.Display.State.Clipper = IntRect.Empty;

                // charDist is how far beyond half the view the players are on the worse axis.
                // Thickness is charDist^0.45, capped at 40; charDist 100 gives about 7.9, and the
                // cap is reached near charDist 3600. interpFactor = thickness / 40 blends the two
                // divider colours.
                Angle splitDir = actualC1View.Value.DirectionTo(actualC2View.Value);
                double charDist = Math.Max(Math.Abs(c1Loc.X - c2Loc.X) - ViewSize.X * 0.5, Math.Abs(c1Loc.Y - c2Loc.Y) - ViewSize.Y * 0.5);
                float splitThickness = charDist > 0 ? (float)Math.Pow(charDist, 0.45) : 0;
                splitThickness = Math.Min(splitThickness, 40);
                double interpFactor = splitThickness / 40;
                IntColor splitMiddleColor = (IntColor)((int)(SplitFarColor * interpFactor) + (int)(SplitNearColor * (1 - interpFactor)));
                // The inner colour's alpha reaches 255 at a thickness of 10. The edge colour has
                // the same RGB with alpha 0, so each quad fades out away from the line.
                IntColor splitInnerColor = new IntColor((byte)Math.Min(255f, 255f * (splitThickness / 10f)), splitMiddleColor.R, splitMiddleColor.G, splitMiddleColor.B);
                IntColor splitEdgeColor = new IntColor(0, splitInnerColor.R, splitInnerColor.G, splitInnerColor.B);
                // Two quads lie on either side of the split line through the screen centre. Each
                // is thickness wide along splitDir and 20000 long across it, shading from the
                // opaque inner colour at the line to transparent at its outer edge.
                Vector splitUp = boundingRect.Center + Vector.FromAngle(splitDir).Perp() * 10000 + Vector.FromAngle(splitDir) * splitThickness;
                Vector splitMiddle = boundingRect.Center + Vector.FromAngle(splitDir).Perp() * 10000;
                Vector splitDown = boundingRect.Center - Vector.FromAngle(splitDir).Perp() * 10000 + Vector.FromAngle(splitDir) * splitThickness;
                Vector splitLeft = boundingRect.Center - Vector.FromAngle(splitDir).Perp() * 10000;
                Vert splitEdgeLeftV = new Vert(splitUp, splitEdgeColor, Vector.Empty);
                Vert splitInnerLeftV = new Vert(splitMiddle, splitInnerColor, Vector.Empty);
                Vert splitEdgeRightV = new Vert(splitDown, splitEdgeColor, Vector.Empty);
                Vert splitInnerRightV = new Vert(splitLeft, splitInnerColor, Vector.Empty);

                App.Display.State.SetToPicture(null);
                App.Display.Draw(new Quad(splitEdgeLeftV, splitInnerLeftV, splitEdgeRightV, splitInnerRightV));

                // Reuses the b* variables for the quad on the opposite side of the line, with
                // inner and edge colours swapped onto its vertices to match.
                bLeft1 = boundingRect.Center + Vector.FromAngle(splitDir).Perp() * 10000;
                bDown1 = boundingRect.Center + Vector.FromAngle(splitDir).Perp() * 10000 - Vector.FromAngle(splitDir) * splitThickness;
                bRight1 = boundingRect.Center - Vector.FromAngle(splitDir).Perp() * 10000;
                bUp1 = boundingRect.Center - Vector.FromAngle(splitDir).Perp() * 10000 - Vector.FromAngle(splitDir) * splitThickness;
                splitEdgeLeftV = new Vert(bLeft1, splitInnerColor, Vector.Empty);
                splitInnerLeftV = new Vert(bDown1, splitEdgeColor, Vector.Empty);
                splitEdgeRightV = new Vert(bRight1, splitInnerColor, Vector.Empty);
                splitInnerRightV = new Vert(bUp1, splitEdgeColor, Vector.Empty);

                App.Display.State.SetToPicture(null);
                App.Display.Draw(new Quad(splitEdgeLeftV, splitInnerLeftV, splitEdgeRightV, splitInnerRightV));

                App.Display.PopState();
            }

            // Stored for the next frame's combined check, which starts a shadow fade when the
            // value changes.
            wasCombined = combined;
        }

        /// <summary>
        /// For each shadow-casting polyject, every edge whose cross product with the viewpoint is
        /// not positive gets a quad from the edge to its endpoints pushed away from the viewpoint
        /// by 2000 times their offset. A corner 50 units from the light is projected 100000 units
        /// away. wholeScreen gathers casters that intersect the whole screen in game space instead
        /// of using FindOnScreen.
        /// </summary>
        private void drawHardShadows(Vector viewpoint, IntColor color, bool wholeScreen, Vector viewCenter) {
            Polyject[] polys = (wholeScreen ? Polyjects.FindIntersectsWith(TransformToGame(viewCenter, new Rect(Vector.Empty, (Vector)App.Display.ScreenSize))) : Polyjects.FindOnScreen(App.Display));

            foreach (Polyject p in polys) {
                if (!p.CastsShadow) {
                    continue;
                }

                foreach (Segment edge in p.InterpolatedPolygon.Edges) {
                    if (Vector.CrossProduct(viewpoint - edge.Point1, edge.Point2 - edge.Point1) > 0) {
                        continue;
                    }

                    Quad shadowQuad = new Quad();
                    shadowQuad.V1 = new Vert(edge.Point1, color, Vector.Empty);
                    shadowQuad.V2 = new Vert(edge.Point1 + (edge.Point1 - viewpoint) * 2000, color, Vector.Empty);
                    shadowQuad.V3 = new Vert(edge.Point2, color, Vector.Empty);
                    shadowQuad.V4 = new Vert(edge.Point2 + (edge.Point2 - viewpoint) * 2000, color, Vector.Empty);

                    App.Display.State.SetToPicture(null);
                    App.Display.Draw(shadowQuad);
                }
            }
        }

        #region Shadow processing
        
        /// <summary>
        /// Computes shadow geometry for each edge, with the light modelled as a circle of radius
        /// viewRadius. There are three passes: classify each edge, compute its far endpoints and
        /// penumbra weight, then copy shared endpoints between neighbours. Results go into the
        /// caller's cleared lists, one entry per edge index. Edge types are 1 for an edge casting
        /// full shadow, 2 for a lit edge that only feeds neighbouring penumbras, and 0 for an edge
        /// whose line crosses the light circle.
        /// </summary>
        private static void getEdgeInfos(
                ref Vector viewpoint,
                double shadowLength, double viewRadius,
                ref Circle viewCircle,
                List<EdgeShadowInfo> edgeInfos,
                List<int> edgeTypes,
                Polygon poly) {
            // Pre-fills both lists so the later passes can assign entries by index in any order.
            for (int edgeIndex = 0; edgeIndex < poly.EdgeCount; edgeIndex++) {
                edgeInfos.Add(new EdgeShadowInfo());
                edgeTypes.Add(0);
            }

            // Visits edges 1 through EdgeCount - 1 and then edge 0 (EdgeCount modulo the count),
            // so edgeIndex - 1 always names the preceding edge without wrapping. For four edges
            // the (previous, current) pairs are (0,1), (1,2), (2,3), (3,0).
            for (int edgeIndex = 1; edgeIndex < poly.EdgeCount + 1; edgeIndex++) {
                int prevEdgeIndex = edgeIndex - 1;
                int curEdgeIndex = edgeIndex % poly.PointCount;
                int nextEdgeIndex = (curEdgeIndex + 1) % poly.PointCount;
                Segment curEdge = poly.Edges[curEdgeIndex];

                // When the edge's line passes through the light circle, the dot product tells
                // whether the light projects behind Point1 along the edge (negative) or not. The
                // turn toward the neighbouring edge at that end then decides between type 1 and
                // type 0.
                if (curEdge.Line.IntersectsWith(viewCircle)) {
                    if (Vector.DotProduct(viewpoint - curEdge.Point1, curEdge.Point2 - curEdge.Point1) < 0) {
                        Segment prevEdge = poly.Edges[prevEdgeIndex];
                        if (Vector.CrossProduct(prevEdge.Point1 - curEdge.Point1, curEdge.Point2 - curEdge.Point1) > 0) {
                            edgeTypes[curEdgeIndex] = 1;
                        }
                        else {
                            edgeTypes[curEdgeIndex] = 0;
                        }
                    }
                    else {
                        Segment nextEdge = poly.Edges[nextEdgeIndex];
                        if (Vector.CrossProduct(nextEdge.Point2 - curEdge.Point2, curEdge.Point1 - curEdge.Point2) < 0) {
                            edgeTypes[curEdgeIndex] = 1;
                        }
                        else {
                            edgeTypes[curEdgeIndex] = 0;
                        }
                    }
                }
                else if (Vector.CrossProduct(viewpoint - curEdge.Point1, curEdge.Point2 - curEdge.Point1) < 0) {
                    edgeTypes[curEdgeIndex] = 1;
                }
                else {
                    edgeTypes[curEdgeIndex] = 2;
                }
            }

            // Runs Count + 1 times, over edges 1 through Count - 1, then 0, then 1 again. Edge 1
            // is computed twice from the same inputs, and every index gets its previous and next
            // edge by wrapping.
            for (int edgeIndex = 1; edgeIndex < edgeTypes.Count + 2; edgeIndex++) {
                int prevEdgeIndex = (edgeIndex - 1) % edgeTypes.Count;
                int curEdgeIndex = edgeIndex % edgeTypes.Count;
                int nextEdgeIndex = (edgeIndex + 1) % edgeTypes.Count;
                Segment curEdge = poly.Edges[curEdgeIndex];

                if (edgeTypes[curEdgeIndex] == 0) {
                    // Type 0 with the light behind Point1. The full penumbra angle at Point1 lies
                    // between rays from the light's two side points; Weight is the angle from the
                    // right-side ray to the edge, divided by that full angle. Both far ends are
                    // the same point, 2000 units from Point1 along the edge's direction.
                    if (Vector.DotProduct(viewpoint - curEdge.Point1, curEdge.Point2 - curEdge.Point1) < 0) {
                        Vector intersectPT = curEdge.Point1;
                        Vector vecViewToIP = (intersectPT - viewpoint).Normalize();
                        Vector vecViewToIP_Perp = vecViewToIP.Perp();

                        // The light circle's two side points, perpendicular to the line from the
                        // light to the vertex, each 20 units out.
                        Vector nearPointLeft = viewpoint - vecViewToIP_Perp * viewRadius;
                        Vector nearPointRight = viewpoint + vecViewToIP_Perp * viewRadius;

                        Vector nextEdgeVector = (intersectPT - nearPointRight).Normalize();
                        Vector prevEdgeVector = (intersectPT - nearPointLeft).Normalize();

                        Vector edgeMax = (curEdge.Point2 - intersectPT).Normalize();

                        double angle1 = Math.Acos(Vector.DotProduct(nextEdgeVector, prevEdgeVector));
                        double angle2 = Math.Acos(Vector.DotProduct(nextEdgeVector, edgeMax));

                        EdgeShadowInfo esi = new EdgeShadowInfo();
                        esi.Weight = angle2 / angle1;
                        esi.LeftEP = intersectPT + (edgeMax * shadowLength);
                        esi.RightEP = intersectPT + (edgeMax * shadowLength);
                        esi.RepassLeft = false;
                        esi.RepassRight = false;
                        edgeInfos[curEdgeIndex] = esi;
                    }
                    else {
                        // Mirror case around Point2: the weight is measured from the left-side
                        // ray, and the far point lies along the edge back toward Point1.
                        Vector intersectPT = curEdge.Point2;
                        Vector vecViewToIP = (intersectPT - viewpoint).Normalize();
                        Vector vecViewToIP_Perp = vecViewToIP.Perp();

                        Vector nearPointLeft = viewpoint - vecViewToIP_Perp * viewRadius;
                        Vector nearPointRight = viewpoint + vecViewToIP_Perp * viewRadius;

                        Vector nextEdgeVector = (intersectPT - nearPointRight).Normalize();
                        Vector prevEdgeVector = (intersectPT - nearPointLeft).Normalize();

                        Vector edgeMax = (curEdge.Point1 - intersectPT).Normalize();

                        double angle1 = Math.Acos(Vector.DotProduct(nextEdgeVector, prevEdgeVector));
                        double angle2 = Math.Acos(Vector.DotProduct(edgeMax, prevEdgeVector));

                        EdgeShadowInfo esi = new EdgeShadowInfo();
                        esi.Weight = angle2 / angle1;
                        esi.LeftEP = intersectPT + (edgeMax * shadowLength);
                        esi.RightEP = intersectPT + (edgeMax * shadowLength);
                        esi.RepassLeft = false;
                        esi.RepassRight = false;
                        edgeInfos[curEdgeIndex] = esi;
                    }
                }
                else if (edgeTypes[curEdgeIndex] == 1) {
                    // Type 1 ends. Where the neighbour also casts, the end is pushed 10000 times
                    // its offset from the light, forming a hard boundary that is later shared
                    // through Repass. Otherwise the end follows the ray from the light circle's
                    // outer side point through the vertex, 2000 units long, which leaves room
                    // beside it for the penumbra.
                    Vector lefti;
                    if (edgeTypes[prevEdgeIndex] == 1) {
                        lefti = curEdge.Point1 + (curEdge.Point1 - viewpoint) * 10000;
                    }
                    else {
                        Vector v = (curEdge.Point1 - viewpoint).Normalize();
                        Vector d = v.Perp();
                        Vector p = viewpoint - d * viewRadius;
                        Vector n = curEdge.Point1 - p;
                        lefti = curEdge.Point1 + n.Normalize() * shadowLength;
                    }

                    Vector righti;
                    if (edgeTypes[nextEdgeIndex] == 1) {
                        righti = curEdge.Point2 + (curEdge.Point2 - viewpoint) * 10000;
                    }
                    else {
                        Vector v = (curEdge.Point2 - viewpoint).Normalize();
                        Vector d = v.Perp();
                        Vector p = viewpoint + d * viewRadius;
                        Vector n = curEdge.Point2 - p;
                        righti = curEdge.Point2 + n.Normalize() * shadowLength;
                    }

                    EdgeShadowInfo esi = new EdgeShadowInfo();
                    esi.Weight = 1;
                    esi.LeftEP = lefti;
                    esi.RightEP = righti;
                    // Repass flags ask the third pass to replace this end with the neighbour's
                    // matching end, so adjacent umbra quads meet exactly.
                    esi.RepassLeft = (edgeTypes[prevEdgeIndex] == 1);
                    esi.RepassRight = (edgeTypes[nextEdgeIndex] == 1);

                    // If the two far ends have crossed (a positive cross product at the end nearer
                    // the light's projection), they collapse to one point and that end's repass is
                    // cancelled, which turns the quad into a triangle.
                    if (Vector.DotProduct(viewpoint - curEdge.Point1, curEdge.Point2 - curEdge.Point1) < 0) {
                        if (Vector.CrossProduct(esi.RightEP - curEdge.Point1, esi.LeftEP - curEdge.Point1) > 0) {
                            esi.RightEP = esi.LeftEP;
                            esi.RepassRight = false;
                        }
                    }
                    else {
                        if (Vector.CrossProduct(esi.RightEP - curEdge.Point2, esi.LeftEP - curEdge.Point2) > 0) {
                            esi.LeftEP = esi.RightEP;
                            esi.RepassLeft = false;
                        }
                    }
                    edgeInfos[curEdgeIndex] = esi;
                }
                else {
                    // Type 2 has weight 0, so no umbra is drawn for it. Ends next to another lit
                    // edge stay Vector.Empty; penumbra drawing skips vertices between two type-2
                    // edges, so those ends are never drawn. Ends next to a casting edge get the
                    // outer penumbra ray used by the neighbouring penumbra triangle.
                    Vector lefti;
                    if (edgeTypes[prevEdgeIndex] == 2) {
                        lefti = Vector.Empty;
                    }
                    else {
                        Vector v = (curEdge.Point1 - viewpoint).Normalize();
                        Vector d = v.Perp();
                        Vector p = viewpoint - d * viewRadius;
                        Vector n = curEdge.Point1 - p;
                        lefti = curEdge.Point1 + n.Normalize() * shadowLength;
                    }

                    Vector righti;
                    if (edgeTypes[nextEdgeIndex] == 2) {
                        righti = Vector.Empty;
                    }
                    else {
                        Vector v = (curEdge.Point2 - viewpoint).Normalize();
                        Vector d = v.Perp();
                        Vector p = viewpoint + d * viewRadius;
                        Vector n = curEdge.Point2 - p;
                        righti = curEdge.Point2 + n.Normalize() * shadowLength;
                    }

                    EdgeShadowInfo esi = new EdgeShadowInfo();
                    esi.Weight = 0;
                    esi.LeftEP = lefti;
                    esi.RightEP = righti;
                    esi.RepassLeft = false;
                    esi.RepassRight = false;
                    edgeInfos[curEdgeIndex] = esi;
                }
            }

            // Third pass: copies far ends between neighbours where the Repass flags ask for it.
            // The loop covers indices 1 through Count - 1 and then 0, so edgeIndex - 1 needs no
            // wrap.
            for (int edgeIndex = 1; edgeIndex < edgeInfos.Count + 1; edgeIndex++) {
                int prevEdgeIndex = edgeIndex - 1;
                int curEdgeIndex = edgeIndex % edgeInfos.Count;
                int nextEdgeIndex = (edgeIndex + 1) % edgeInfos.Count;
                EdgeShadowInfo esi = edgeInfos[curEdgeIndex];
                if (esi.RepassLeft) {
                    esi.LeftEP = edgeInfos[prevEdgeIndex].RightEP;
                }
                if (esi.RepassRight) {
                    esi.RightEP = edgeInfos[nextEdgeIndex].LeftEP;
                }
                edgeInfos[curEdgeIndex] = esi;
            }
        }

        /// <summary>
        /// For each vertex cur, which joins edge cur - 1 and edge cur, draws a textured triangle
        /// from the vertex to the previous edge's RightEP and this edge's LeftEP. The triangle is
        /// skipped when both edges are lit (type 2) or both cast (type 1). Texture coordinates run
        /// from SourceRect.Point1 to Point2 by each edge's Weight, and the vertex maps to Point3
        /// unless both weights are 1.
        /// </summary>
        private void drawSoftShadowPenumbras(IntColor color, bool inverse, List<EdgeShadowInfo> edgeInfos, List<int> edgeTypes, Polygon poly) {
            App.Display.State.SetToPicture(inverse ? invPenumbra : penumbra);
            App.Display.State.TextureMode = TextureMode.Normal;

            for (int edgeIndex = 1; edgeIndex < poly.PointCount + 1; edgeIndex++) {
                int prevEdgeIndex = edgeIndex - 1;
                int curEdgeIndex = edgeIndex % poly.PointCount;
                Vector curVP = poly.Points[curEdgeIndex];

                if ((edgeTypes[prevEdgeIndex] != 2) || (edgeTypes[curEdgeIndex] != 2)) {
                    if (edgeTypes[prevEdgeIndex] == 1 && edgeTypes[curEdgeIndex] == 1)
                        continue;

                    EdgeShadowInfo prevVEdge = edgeInfos[prevEdgeIndex];
                    EdgeShadowInfo curVEdge = edgeInfos[curEdgeIndex];
                    double prevTEP = prevVEdge.Weight;
                    double curTEP = curVEdge.Weight;
                    // A weight of 0 maps to SourceRect.Point1 and a weight of 1 to Point2; a
                    // type-0 edge's fractional weight lands in between.
                    Vector prevVEP = penumbra.SourceRect.Point1 + (penumbra.SourceRect.Point2 - penumbra.SourceRect.Point1) * prevTEP;
                    Vector curVEP = penumbra.SourceRect.Point1 + (penumbra.SourceRect.Point2 - penumbra.SourceRect.Point1) * curTEP;
                    Vector curTVP = (prevTEP == 1 && curTEP == 1) ? prevVEP : penumbra.SourceRect.Point3;

                    Tri softShadowTri = new Tri();
                    softShadowTri.V1 = new Vert(curVP, color, curTVP);
                    softShadowTri.V2 = new Vert(prevVEdge.RightEP, color, prevVEP);
                    softShadowTri.V3 = new Vert(curVEdge.LeftEP, color, curVEP);

                    App.Display.Draw(softShadowTri);
                }
            }
        }

        /// <summary>
        /// Draws one flat quad per edge with a non-zero Weight (types 0 and 1), from the edge out
        /// to its two far ends. In inverse mode the colour is opaque white minus the given colour.
        /// </summary>
        private void drawSoftShadowUmbras(IntColor color, bool inverse, List<EdgeShadowInfo> edgeInfos, Polygon poly) {
            App.Display.State.SetToPicture(null);

            for (int edgeIndex = 0; edgeIndex < poly.EdgeCount; edgeIndex++) {
                Segment curEdge = poly.Edges[edgeIndex];
                EdgeShadowInfo curFPoints = edgeInfos[edgeIndex];
                if (curFPoints.Weight == 0) {
                    continue;
                }

                IntColor clr;
                if (!inverse) {
                    clr = color;
                }
                else {
                    clr = (IntColor)((int)new IntColor(255, 255, 255, 255) - (int)color);
                }

                Quad softShadowQuad;
                softShadowQuad = new Quad();
                softShadowQuad.V1 = new Vert(curEdge.Point1, clr, Vector.Empty);
                softShadowQuad.V2 = new Vert(curFPoints.LeftEP, clr, Vector.Empty);
                softShadowQuad.V3 = new Vert(curEdge.Point2, clr, Vector.Empty);
                softShadowQuad.V4 = new Vert(curFPoints.RightEP, clr, Vector.Empty);

                App.Display.Draw(softShadowQuad);
            }
        }

        /// <summary>
        /// For each shadow-casting polyject in range, clears and refills the two per-edge lists
        /// through getEdgeInfos, then draws penumbra triangles followed by umbra quads. The light
        /// is a circle of radius 20, and shadows reach 2000 units, or 10000 times the offset for
        /// hard inner boundaries.
        /// </summary>
        private void drawSoftShadows(Vector viewpoint, IntColor color, bool wholeScreen, Vector viewCenter, bool inverse) {
            Polyject[] polys = (wholeScreen ? Polyjects.FindIntersectsWith(TransformToGame(viewCenter, new Rect(Vector.Empty, (Vector)App.Display.ScreenSize))) : Polyjects.FindOnScreen(App.Display));

            const double shadowLength = 2000;
            const double viewRadius = 20;

            Circle viewCircle = new Circle(viewpoint, viewRadius);

            List<EdgeShadowInfo> edgeInfos = new List<EdgeShadowInfo>();
            List<int> edgeTypes = new List<int>();

            App.Display.State.SetToPicture(null);

            foreach (Polyject p in polys) {
                if (!p.CastsShadow) {
                    continue;
                }

                // The interpolated polygon is used, so shadows match the smoothed shapes that were
                // drawn this frame.
                Polygon poly = p.InterpolatedPolygon;

                edgeInfos.Clear();
                // The lists are reused across polygons, and their capacity is only ever grown, so
                // a small polygon after a large one keeps the larger buffers.
                edgeInfos.Capacity = Math.Max(edgeInfos.Capacity, p.Polygon.EdgeCount);
                edgeTypes.Clear();
                edgeTypes.Capacity = Math.Max(edgeTypes.Capacity, p.Polygon.EdgeCount);
                getEdgeInfos(ref viewpoint, shadowLength, viewRadius, ref viewCircle, edgeInfos, edgeTypes, poly);
                drawSoftShadowPenumbras(color, inverse, edgeInfos, edgeTypes, poly);
                drawSoftShadowUmbras(color, inverse, edgeInfos, poly);
            }
        }

        #endregion

        /// <summary>
        /// Sets the controller's fixed interval to 1000 / 50 = 20 ms per update, which matches the
        /// 0.02 physics step.
        /// </summary>
        protected override void initialize(Controller con) {
            base.initialize(con);

            con.UpdateInterval = 1000 / UpdatesPerSecond;
        }

        /// <summary>
        /// Runs the base state's update first, then this game's forward step or rewind.
        /// </summary>
        protected override void update(Controller con, StateMethodInvoker updateParent) {
            base.update(con, updateParent);

            Update();
        }

        /// <summary>
        /// Rebuilds both area lists from scratch. With a 1280x720 view, the view's inner rectangle
        /// is 1530x970 and its outer one 2030x1470, both centred on ViewCenter. Rectangles around
        /// the active root objects are then merged in.
        /// </summary>
        private void updateActiveRects() {
            Rect rect = new Rect();
            activeRects1.Clear();
            activeRects2.Clear();

            rect.Size = new Vector(ViewSize.X + ActiveAreaBuffer1,
                                            ViewSize.Y + ActiveAreaBuffer1);
            rect.Center = ViewCenter;
            combineActiveRect1(rect);
            rect.Size = new Vector(ViewSize.X + ActiveAreaBuffer2,
                                            ViewSize.Y + ActiveAreaBuffer2);
            rect.Center = ViewCenter;
            combineActiveRect2(rect);

            // Each active root object gets rectangles of the view size plus the buffer plus its
            // own size, centred on it, so a view-sized area around it stays active wherever the
            // camera is.
            foreach (var r in ActiveRootObjects) {
                rect.Size = new Vector(ViewSize.X + ActiveAreaBuffer1 + r.BoundingRect.Width,
                                       ViewSize.Y + ActiveAreaBuffer1 + r.BoundingRect.Height);
                rect.Center = r.BoundingRect.Center;
                combineActiveRect1(rect);
                rect.Size = new Vector(ViewSize.X + ActiveAreaBuffer2 + r.BoundingRect.Width,
                                       ViewSize.Y + ActiveAreaBuffer2 + r.BoundingRect.Height);
                rect.Center = r.BoundingRect.Center;
                combineActiveRect2(rect);
            }
        }

        /// <summary>
        /// Merges the rectangle into the first existing area it overlaps, or adds it as a new area.
        /// Returning right after Remove and Add is required, because continuing a foreach over a
        /// List&lt;T&gt; after changing it throws InvalidOperationException.
        /// </summary>
        private void combineActiveRect1(Rect rect) {
            foreach (Rect r in activeRects1) {
                if (rect.IntersectsWith(r)) {
                    activeRects1.Remove(r);
                    activeRects1.Add(rect.Union(r));
                    return;
                }
            }

            activeRects1.Add(rect);
        }

        /// <summary>
        /// Same merge rule as combineActiveRect1, applied to the outer list.
        /// </summary>
        private void combineActiveRect2(Rect rect) {
            foreach (Rect r in activeRects2) {
                if (rect.IntersectsWith(r)) {
                    activeRects2.Remove(r);
                    activeRects2.Add(rect.Union(r));
                    return;
                }
            }

            activeRects2.Add(rect);
        }

        /// <summary>
        /// Runs the base state's input first, then hotkeys and character input.
        /// </summary>
        protected override void input(Controller con, StateMethodInvoker inputParent) {
            base.input(con, inputParent);

            Input();
        }

        /// <summary>
        /// The frame-marker action that Update pushes. When ReverseFrame replays it, it sets the
        /// flag that ends the undo loop and lowers Frame by one.
        /// </summary>
        private void setReversedFrame(Vcr vcr) {
            reversedFrame = true;
            Frame--;
        }

        /// <summary>
        /// Returns 2^lightCount - 1, which sets one stencil bit per viewpoint: 1 gives 1, 2 gives
        /// 3, 3 gives 7, and 0 gives 0.
        /// </summary>
        private int getStencilReference(int lightCount) {
            int d = 0;
            int pow2 = 1;
            for (int i = 0; i <lightCount; i++) {
                d += pow2;
                pow2 *= 2;
            }

            return d;
        }

        /// <summary>
        /// Set only after a successful load or save; it stays null for a game built directly with
        /// the constructor.
        /// </summary>
        public AbsolutePath Filepath { get; private set; }

        /// <summary>
        /// Reads a 16-bit version, then branches on it. A Development2 file has a texture block,
        /// read straight from the file stream before the compressed flag; a Development1 file has
        /// none. The tree text follows, gzip-compressed if the flag is true, and is fully
        /// decompressed into memory in 1024-byte chunks before parsing. Any other version throws
        /// ApplicationException. After loading, the view is centred on the first character, if
        /// there is one.
        /// </summary>
        public static Game LoadFromFile(App app, AbsolutePath file) {
            Game res;
            FileStream fstream = new FileStream((string)file, FileMode.Open);
            BinaryReader fbinreader = new BinaryReader(fstream);
            LevelSaveVersion version = (LevelSaveVersion)fbinreader.ReadInt16();
            switch (version) {
                case LevelSaveVersion.Development2:
                    res = new Game(app);
                    // A serializer derived from the application's, given deserializers bound to
                    // the new game, so that objects read from the tree are created for this game.
                    Serializer s = new Serializer(app.Serializer);
                    s.RegisterCustomDeserializer(new PolyjectDeserializer(res, null));
                    s.RegisterCustomDeserializer(new CharacterDeserializer(res));
                    s.RegisterCustomDeserializer(new BackgroundDeserializer(res));
                    s.RegisterCustomDeserializer(new PinDeserializer(res, null));
                    // Textures are read through fstream while the BinaryReader wraps the same
                    // stream. Its reads take exactly the two-byte version and the one-byte flag,
                    // so the stream positions stay aligned.
                    res.Textures.LoadFromStream(fstream);
                    bool compressed = fbinreader.ReadBoolean();
                    GZipStream gfs = null;
                    StreamReader reader;
                    if (compressed) {
                        gfs = new GZipStream(fstream, CompressionMode.Decompress);

                        MemoryStream decomp = new MemoryStream();
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = gfs.Read(buffer,
                                  0, buffer.Length)) > 0) {
                        decomp.Write(buffer, 0, bytesRead);
                         }
                        decomp.Position = 0;

                        reader = new StreamReader(decomp);
                    }
                    else {
                        reader = new StreamReader(fstream);
                    }
                    TreeFile treeFile = new TreeFile(reader);
                    // Recording is suppressed so that properties set while loading, such as
                    // Gravity and the colours filled by TreeFill, are not logged as undoable
                    // actions in the new Vcr.
                    using (res.Vcr.SuppressRecording()) {
                        s.TreeDeserialize<OptionalFields>(treeFile);
                        s.TreeFill<Game>(res, treeFile, false);
                    }
                    if (gfs != null) {
                        gfs.Close();
                    }
                    break;
                case LevelSaveVersion.Development1:
                    res = new Game(app);
                    Serializer ds = new Serializer(app.Serializer);
                    ds.RegisterCustomDeserializer(new PolyjectDeserializer(res, null));
                    ds.RegisterCustomDeserializer(new CharacterDeserializer(res));
                    ds.RegisterCustomDeserializer(new BackgroundDeserializer(res));
                    ds.RegisterCustomDeserializer(new PinDeserializer(res, null));
                    bool dcompressed = fbinreader.ReadBoolean();
                    GZipStream dgfs = null;
                    StreamReader dreader;
                    if (dcompressed) {
                        dgfs = new GZipStream(fstream, CompressionMode.Decompress);

                        MemoryStream decomp = new MemoryStream();
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = dgfs.Read(buffer,
                                  0, buffer.Length)) > 0) {
                        decomp.Write(buffer, 0, bytesRead);
                         }
                        decomp.Position = 0;

                        dreader = new StreamReader(decomp);
                    }
                    else {
                        dreader = new StreamReader(fstream);
                    }
                    TreeFile dtreeFile = new TreeFile(dreader);
                    using (res.Vcr.SuppressRecording()) {
                        ds.TreeDeserialize<OptionalFields>(dtreeFile);
                        ds.TreeFill<Game>(res, dtreeFile, false);
                    }
                    if (dgfs != null) {
                        dgfs.Close();
                    }
                    break;
                default:
                    throw new ApplicationException("Unsupported level save version '" + version.ToString() + "'. Please upgrade the application to load the level.");
            }
            fstream.Close();
            res.Filepath = file;

            if (res.Characters.Count > 0) {
                res.ViewCenter = res.Characters.ToArray()[0].Rect.Center;
            }

            return res;
        }

        /// <summary>
        /// Writes the layout LoadFromFile reads for Development2: version, textures (after dropping
        /// those not used by AllObjects), the compressed flag, then the tree. The BinaryWriter is
        /// flushed before each direct use of fstream so the bytes land in order.
        /// </summary>
        public void SaveToFile(AbsolutePath file) {
            const bool compressed = true;
            FileStream fstream = new FileStream((string)file, FileMode.Create);
            BinaryWriter fbinwriter = new BinaryWriter(fstream);
            // The version written has to match the value LoadFromFile reads for the newest
            // LevelSaveVersion.
            fbinwriter.Write((short)LevelSaveVersion.Development2);
            fbinwriter.Flush();
            Textures.TrimLevelTextures(AllObjects);
            Textures.SaveToStream(fstream);
            fbinwriter.Write(compressed);
            fbinwriter.Flush();
            TextWriter writer;
            GZipStream gfs = null;
            if (compressed) {
                // leaveOpen is true, so closing the gzip stream writes out the compressed data and
                // leaves fstream open for its own Close.
                gfs = new GZipStream(fstream, CompressionMode.Compress, true);
                writer = new StreamWriter(gfs);
            }
            else {
                writer = new StreamWriter(fstream);
            }
            TreeFile treeFile = new TreeFile();
            // The application's serializer walks this game through its IGenericSerializable
            // Serialize method.
            App.Serializer.TreeSerialize(treeFile, this);
            if (!compressed) {
                // Readable formatting is applied only to uncompressed output.
                treeFile.Format(Formatters.Normal);
            }
            treeFile.WriteTo(writer);
            writer.Flush();
            if (gfs != null) {
                gfs.Close();
            }
            fstream.Close();
            Filepath = file;
            App.Controller.ResetUpdateTiming();
        }

        /// <summary>
        /// Per-edge result of getEdgeInfos. Weight is the penumbra texture position, with 0
        /// skipping the umbra and 1 meaning a full shadow. LeftEP and RightEP are the far ends
        /// beyond Point1 and Point2, and the Repass flags ask to take the neighbour's far end.
        /// </summary>
        private struct EdgeShadowInfo {
            public double Weight;
            public Vector LeftEP;
            public Vector RightEP;
            public bool RepassLeft;
            public bool RepassRight;
        }
    }
}
