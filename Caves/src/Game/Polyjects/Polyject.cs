/*
 * Manages a textured, physics-driven polygon object whose shape, collision shape and mass come
 * from texture info looked up at its current scale. The constructor creates editor-visible
 * settings as RecordedValue instances bound to game.Vcr and wires change handlers. It then builds
 * a placeholder Physics2DDotNet body and loads the real shape through setTextureInternal. Anything
 * that moves the body, or changes scale or texture, ends in updateInternal. updateInternal
 * rebuilds the world-space polygon, sets interpolation targets for drawing, and pushes an undo
 * action onto the Vcr when position or velocity changed. Draw and InterpolatedPolygon sample those
 * interpolants at the clock time.
 */
using System.Collections.Generic;
using Caves.Editor;
using Caves.Game.Physics;
using Caves.Game.Textures;
using Ixmeno.Game.Units;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Interpolation;
using Ixmeno.Serialization;
using DorsaTor;
using Ixmeno.Vcr;
using Physics2DDotNet;
using Physics2DDotNet.Ignorers;
using Physics2DDotNet.Shapes;

namespace Caves.Game.Polyjects {
	using Angle = Ixmeno.Geometry.Angle;
	using Display = Ixmeno.Graphics.Display;
	using Dim2 = Ixmeno.Geometry.Dim2;
	using Dim3 = Ixmeno.Geometry.Dim3;
	using Direction = Ixmeno.Geometry.Dim2.Direction;
	using Texture = Ixmeno.Graphics.Texture;
	using Vcr = Ixmeno.Vcr.Vcr;
	
	internal class Polyject : IGameObject, IUnit, IGenericSerializable {
		/// <summary>
		/// Limit on the scaled texture width and height, enforced by getScale. For example, a
		/// texture 500 wide at scale 30 would be 15000, so the scale is cut to 20.
		/// </summary>
		public const double MaxPolyjectSize = 10000.0;
		
		private Game game;
		
		private App app;
		
		private Texture tex;
		private TextureInfoKey tik;
		
		/// <summary>
		/// The body's Tag is set to this object, and setTextureInternal replaces its shape.
		/// </summary>
		private Body body;
		
		/// <summary>
		/// origPoly is the untransformed polygon from the texture info at the current scale.
		/// curPoly is that polygon rotated and translated to the body's pose, and a null curPoly
		/// forces updateInternal to rebuild it.
		/// </summary>
		private Dim2.Polygon origPoly;
		private Dim2.Vector texOffset;
			
		private RecordedValue<double> scale;
		
		private RecordedValue<double> density;
		private RecordedValue<bool> staticLinear;
		private RecordedValue<bool> staticAngular;
		
		private RecordedValue<bool> ignoresGravity;
		
		private RecordedValue<bool> castsShadow;
		
		private RecordedValue<bool> activeRoot;
		
		private RecordedValue<double> xDrag;
		private RecordedValue<double> yDrag;
		private RecordedValue<double> aDrag;
		
		private Dim2.Polygon curPoly;
		
		/// <summary>
		/// Set by updateInternal to move from the pose at one time to the pose at the next update
		/// time; Draw samples them at the clock time.
		/// </summary>
		private TerpVector2D terpLoc;
		private TerpDirection terpRot;
		
		/// <summary>
		/// The body position and velocity last seen by updateInternal, used to detect changes that
		/// need a rebuild or an undo entry.
		/// </summary>
		private ALVector2D prevPos;
		private ALVector2D prevVel;
		
		public Polyject(Game game, TextureInfoKey tik, int? uid) {
			this.game = game;
				
			app = game.App;
			
			// A supplied uid is used as given; otherwise random IDs are drawn until one is not
			// already in game.Polyjects.
			if(uid.HasValue)
				UniqueID = uid.Value;
			else {
				do
					UniqueID = Rand.Default.PickInt32();
				while(game.Polyjects.Contains(UniqueID));
			}
			
			// Defaults: scale and density 1, every flag false, all three drag coefficients 1.
			scale = new RecordedValue<double>(game.Vcr, 1.0);
			
			density = new RecordedValue<double>(game.Vcr, 1.0);
			staticLinear = new RecordedValue<bool>(game.Vcr, false);
			staticAngular = new RecordedValue<bool>(game.Vcr, false);
			
			ignoresGravity = new RecordedValue<bool>(game.Vcr, false);
			
			castsShadow = new RecordedValue<bool>(game.Vcr, false);
			
			activeRoot = new RecordedValue<bool>(game.Vcr, false);
			
			xDrag = new RecordedValue<double>(game.Vcr, 1.0);
			yDrag = new RecordedValue<double>(game.Vcr, 1.0);
			aDrag = new RecordedValue<double>(game.Vcr, 1.0);
			
			// A new scale changes the polygon and shape returned for the same texture key, so they
			// are reloaded, the world polygon is rebuilt, and the object is refreshed in
			// game.Polyjects if it is already there.
			scale.ValueChanged += (c, e) => {
				setTextureInternal(this.tik);
				
				curPoly = null;
				
				updateInternal(app.Clock.Time, app.Clock.Time);
				
				if(game.Polyjects.Contains(this))
					game.Polyjects.Refresh(this);
			};
			// Mass and moment of inertia depend on density and both static flags, so a change to
			// any of them recomputes both.
			density.ValueChanged += (c, e) => { updateMass(); };
			staticLinear.ValueChanged += (c, e) => { updateMass(); };
			staticAngular.ValueChanged += (c, e) => { updateMass(); };
			
			ignoresGravity.ValueChanged += (c, e) => {
				body.IgnoresGravity = ignoresGravity.Value;
			};
			
			// The circle shape is overwritten by setTextureInternal at the end of this
			// constructor, and the mass values by updateMass.
			body = new Body(new PhysicsState(), new CircleShape(1f, 3),
				new MassInfo(0f, 0f, game.Vcr),
				new Coefficients(0.5f, 0.5f, game.Vcr), new Lifespan());
			
			body.Tag = this;
			body.CollisionIgnorer = GlobalIgnorer.Instance;
				
			// prevPos starts at the body's initial position. The first updateInternal still builds
			// curPoly because curPoly is null.
			prevPos = body.State.Position;
			
			setTextureInternal(tik);
		}
		
		public void Update() {
			// Interpolates from the current time to the controller's next update time, so drawing
			// eases toward the new pose between updates.
			updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
		}
		
		public void Draw() {
			// When FilterSettings.Polyjects is off, the first color component drops from 255 to
			// 100.
			IntColor color = game.FilterSettings.Polyjects ? new IntColor(255, 255, 255, 255) : new IntColor(100, 255, 255, 255);
						
			double s = getScale();
			
			// The quad is the texture size times the clamped scale, shifted by the texture offset.
			QuadBuffer quad = game.Vertices.GetBuffer((Dim2.Vector) tex.Size * s, texOffset, color, tex.SourceRect);
			
			app.Display.State.SetToPicture(tex);
			app.Display.State.TextureMode = TextureMode.Heavy;
			
			app.Display.State.WorldTransform = Matrix.Translation((Dim3.Vector)terpLoc.Interpolate(app.Clock.Time)) *
				Matrix.RotationXY((Angle) terpRot.Interpolate(app.Clock.Time));
			
			app.Display.Draw(quad);
		}
		
		[Serial(), Alias("TextureKey")]
		public TextureInfoKey TextureInfoKey { get { return tik; } }
		
		[Editable(Group = PropertyGroup.Flags, Name = "Static (Linear)",
			Tooltip = "Whether the lineary position of the polyject can be affected by external forces, excluding gravity.")]
		[Serial(), Optional(), Cloneable()]
		public bool StaticLinear {
			get { return staticLinear.Value; }
			set { staticLinear.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Flags, Name = "Static (Angular)",
			Tooltip = "Whether the angular position of the polyject can be affected by external forces.")]
		[Serial(), Optional(), Cloneable()]
		public bool StaticAngular {
			get { return staticAngular.Value; }
			set { staticAngular.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Flags, Name = "Ignores Gravity",
			Tooltip = "Whether the position of the polyject is affected by gravity.")]
		[Serial(), Optional(), Cloneable()]
		public bool IgnoresGravity {
			get { return ignoresGravity.Value; }
			set { ignoresGravity.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Flags, Name = "Casts Shadow",
			Tooltip = "Whether the polyject casts a shadow such that the player may not see past it.")]
		[Serial(), Optional(), Cloneable()]
		public bool CastsShadow {
			get { return castsShadow.Value; }
			set { castsShadow.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Flags, Name = "Always Active",
			Tooltip = "Whether this polyject and nearby polyjects are always active in the physics engine.")]
		[Serial(), Optional(), Cloneable()]
		public bool ActiveRoot {
			get { return activeRoot.Value; }
			// Acts only on a real change of value: it adds to or removes from
			// game.ActiveRootObjects, but only when the game already contains this object, and
			// then stores the flag. Setting the current value does nothing.
			set {
				if(value) {
					if(!activeRoot.Value) {
						if(game.ContainsObject(this))
							game.ActiveRootObjects.Add(this);
						
						activeRoot.Value = true;
					}
				}
				else {
					if(activeRoot.Value) {
						if(game.ContainsObject(this))
							game.ActiveRootObjects.Remove(this);
						
						activeRoot.Value = false;
					}
				}
			}
		}
		
		[Editable(Group = PropertyGroup.Basic, Name = "Scale", MinValue = 0.01, MaxValue = 100.0, Fraction = 0.01,
			Tooltip = "The factor by which the texture size is scaled to calculate the size of the polyject.")]
		[Serial(), Optional(), Cloneable()]
		public double Scale {
			get { return scale.Value; }
			set { scale.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Density", MinValue = 0.0, MaxValue = double.MaxValue, Fraction = 0.1,
			Tooltip = "The density per pixel area of the polyject. This affects its mass and moment of inertia.")]
		[Serial(), Optional(), Cloneable()]
		public double Density {
			get { return density.Value; }
			set { density.Value = value; }
		}
		
		[Serial(), Optional(), Cloneable()]
		public Dim2.Vector LinearVelocity {
			get {
				return (Dim2.Vector) body.State.Velocity.Linear;
			}
			// Reads the whole velocity, replaces only the linear part and writes it back, so the
			// angular velocity is kept. Nothing here calls updateInternal.
			set {
				ALVector2D v = body.State.Velocity;
				v.Linear = (AdvanceMath.Vector2D) value;
				body.State.Velocity = v;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "X Velocity", MinValue = double.MinValue, MaxValue = double.MaxValue, Fraction = 0.1,
			Tooltip = "The polygon's initial linear velocity along the X axis.")]
		public double LinearVelocityX {
			get { return LinearVelocity.X; }
			set {
				// Changes only X and keeps Y by going through LinearVelocity.
				Dim2.Vector vel = LinearVelocity;
				
				vel.X = value;
				
				LinearVelocity = vel;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Y Velocity", MinValue = double.MinValue, MaxValue = double.MaxValue, Fraction = 0.1,
			Tooltip = "The polygon's initial linear velocity along the Y axis.")]
		public double LinearVelocityY {
			get { return LinearVelocity.Y; }
			set {
				Dim2.Vector vel = LinearVelocity;
				
				vel.Y = value;
				
				LinearVelocity = vel;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Ang. Velocity", MinValue = double.MinValue, MaxValue = double.MaxValue, Fraction = 0.1,
			Tooltip = "The polygon's initial angular velocity in degrees.")]
		[Serial(), Optional(), Cloneable()]
		public Angle AngularVelocity {
			get {
				return (Angle) (double) body.State.Velocity.Angular;
			}
			set {
				// The angle is narrowed to float for the body, so precision beyond float is lost.
				ALVector2D v = body.State.Velocity;
				v.Angular = (float) (double) value;
				body.State.Velocity = v;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Co. of Rest.", MinValue = 0.0, MaxValue = 10.0, Fraction = 0.1,
			Tooltip = "The coefficient of restitution of the polyject. This affects how bouncy it is.")]
		[Serial(), Optional(), Cloneable()]
		public double CoefficientOfRestitution {
			get {
				return body.Coefficients.Restitution;
			}
			set {
				body.Coefficients.Restitution = (float) value;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Co. of Fric.", MinValue = 0.0, MaxValue = 10.0, Fraction = 0.1,
			Tooltip = "The coefficient of friction of the polyject. This affects how slippery it is.")]
		[Serial(), Optional(), Cloneable()]
		public double CoefficientOfFriction {
			get {
				return body.Coefficients.DynamicFriction;
			}
			// One value sets both dynamic and static friction; the getter reports the dynamic one.
			set {
				body.Coefficients.DynamicFriction = (float) value;
				body.Coefficients.StaticFriction = (float) value;
			}
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "X Drag", MinValue = 0.0, MaxValue = 10.0, Fraction = 0.1,
			Tooltip = "The coefficient by which the X velocity is multiplied every 1/50 of a second.")]
		[Serial(), Optional(), Cloneable()]
		public double LinearDragX {
			get { return xDrag.Value; }
			set { xDrag.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Y Drag", MinValue = 0.0, MaxValue = 10.0, Fraction = 0.1,
			Tooltip = "The coefficient by which the Y velocity is multiplied every 1/50 of a second.")]
		[Serial(), Optional(), Cloneable()]
		public double LinearDragY {
			get { return yDrag.Value; }
			set { yDrag.Value = value; }
		}
		
		[Editable(Group = PropertyGroup.Physics, Name = "Angular Drag", MinValue = 0.0, MaxValue = 10.0, Fraction = 0.1,
			Tooltip = "The coefficient by which the angular velocity is multiplied every 1/50 of a second.")]
		[Serial(), Optional(), Cloneable()]
		public double AngularDrag {
			get { return aDrag.Value; }
			set { aDrag.Value = value; }
		}
		
		
		[Editable(Group = PropertyGroup.Info, Name = "Vertex Count",
			Tooltip = "The total number of vertices defining the perimeter of the polyject.")]
		public int Vertices {
			// Counts points of curPoly, the world-space polygon kept current by updateInternal.
			get { return Polygon.PointCount; }
		}
		
		[Editable(Group = PropertyGroup.Info, Name = "Area",
			Tooltip = "The total area occupied by the polyject. This is computed when a texture is chosen.")]
		public double Area {
			// Taken from the untransformed polygon, so it changes with scale but not with position
			// or rotation.
			get { return origPoly.Area; }
		}
		
		[Editable(Group = PropertyGroup.Info, Name = "Mass",
			Tooltip = "The mass of the polyject, which affects how hard it is to move the polyject along the X and Y axis. Mass is affected by area and density.")]
		public double Mass {
			get { return body.Mass.Mass; }
		}
		
		[Editable(Group = PropertyGroup.Info, Name = "M.O.I.",
			Tooltip = "The moment of inertia of the polyject, which affects how hard it is to spin the polyject about its center of mass. M.O.I. is affected by area and density.")]
		public double MomentOfInertia {
			get { return body.Mass.MomentOfInertia; }
		}
		
		public Dim2.Polygon Polygon { get { return curPoly; } }
		public Dim2.Polygon InterpolatedPolygon {
			get {
				// Recomputed on every access: rotates origPoly about its own centroid by the
				// interpolated angle, then offsets it by the interpolated location. This gives the
				// drawn pose rather than the body's current pose.
				return origPoly.RotateAround(origPoly.Centroid, (Angle) terpRot.Interpolate(app.Clock.Time)).Translate(terpLoc.Interpolate(app.Clock.Time));
			}
		}
		
		/// <summary>
		/// Moves the body and clears acceleration, velocity and accumulated force, so the move is a
		/// jump with no momentum. It then rebuilds and refreshes, and passes -v to TranslateLocal
		/// of each pin attached to this polyject.
		/// </summary>
		public void Translate(Dim2.Vector v) {
			ALVector2D curPos = body.State.Position;
			curPos.Linear += (AdvanceMath.Vector2D) v;
			body.State.Position = curPos;
			body.State.Acceleration = ALVector2D.Zero;
			body.State.Velocity = ALVector2D.Zero;
			body.State.ForceAccumulator = ALVector2D.Zero;
			
			updateInternal(app.Clock.Time, app.Clock.Time);
			
			if(game.Polyjects.Contains(this))
				game.Polyjects.Refresh(this);
			
			foreach(Pins.Pin pin in game.Pins.GetPins(this))
				pin.TranslateLocal(this, -v);
		}
		
		/// <summary>
		/// Turns the body in place; curPoly turns about its centroid. Same clearing of motion as
		/// Translate, and pins are not passed to TranslateLocal.
		/// </summary>
		public void Rotate(Angle r) {
			ALVector2D curPos = body.State.Position;
			curPos.Angular += (float) (double) r;
			body.State.Position = curPos;
			body.State.Acceleration = ALVector2D.Zero;
			body.State.Velocity = ALVector2D.Zero;
			body.State.ForceAccumulator = ALVector2D.Zero;
			
			updateInternal(app.Clock.Time, app.Clock.Time);
			
			if(game.Polyjects.Contains(this))
				game.Polyjects.Refresh(this);
		}
		
		public void RotateAround(Dim2.Vector v, Angle r) {
			// Pin locations are captured before the move. Afterward each pin gets TranslateLocal
			// with twice (old minus new location). For example, a pin that moved from (0,0) to
			// (3,4) receives (-6,-8).
			Dictionary<Pins.Pin, Dim2.Vector> localLocs = new Dictionary<Pins.Pin, Dim2.Vector>();
			foreach(Pins.Pin pin in game.Pins.GetPins(this))
				localLocs.Add(pin, pin.Location);
			
			ALVector2D curPos = body.State.Position;
			// The body position orbits v by r and its angle also grows by r, so the body turns as
			// it moves around v.
			curPos.Linear = (AdvanceMath.Vector2D) ((Dim2.Vector) curPos.Linear).RotateAround(v, r);
			curPos.Angular += (float) (double) r;
			body.State.Position = curPos;
			body.State.Acceleration = ALVector2D.Zero;
			body.State.Velocity = ALVector2D.Zero;
			body.State.ForceAccumulator = ALVector2D.Zero;
			
			updateInternal(app.Clock.Time, app.Clock.Time);
			
			if(game.Polyjects.Contains(this))
				game.Polyjects.Refresh(this);
			
			foreach(var kvp in localLocs)
				kvp.Key.TranslateLocal(this, (kvp.Value - kvp.Key.Location) * 2.0);
		}
		
		public int UniqueID { get; private set; }
		
		void IUnit.Draw(Display dis, int animationTime) {
			Draw();
		}
		
		public void SetTexture(TextureInfoKey tik) {
			// Does nothing for the same key. Each action reapplies its texture and queues the
			// other onto the linked Vcr, so repeated undo and redo alternate. The undo is queued
			// before the new texture is applied.
			if(this.tik != tik) {
				TextureInfoKey oldTik = this.tik;
				
				VcrAction redo = null, undo = new VcrAction(vcr2 => {
					setTextureInternal(oldTik);
					
					vcr2.LinkedVcr.AddActionLast(redo);
				});
				
				redo = new VcrAction(vcr2 => {
					setTextureInternal(tik);
					
					vcr2.LinkedVcr.AddActionLast(undo);
				});
				
				game.Vcr.AddActionLast(undo);
				
				setTextureInternal(tik);
			}
		}
		
		/// <summary>
		/// Relies on curPoly being non-null, which the constructor ensures through
		/// setTextureInternal.
		/// </summary>
		Dim2.IBoundedShape IUnit.Position { get { return curPoly.BoundingRect; } }
		
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			s.GenericDump(this, stream);
			
			// UniqueID and the body's linear and angular position are written explicitly after the
			// generic dump.
			s.GenericSerialize(stream, "UniqueID", UniqueID);
			
			s.GenericSerialize(stream, "LinearPosition", (Dim2.Vector) body.State.Position.Linear);
			s.GenericSerialize(stream, "AngularPosition", (double) body.State.Position.Angular);
		}
		
		public Polyject Clone(Game into = null) {
			// Passing null uid gives the clone a fresh random ID in the target game. Recording is
			// suppressed, so copying leaves no undo entries.
			Polyject ret = new Polyject(into ?? game, tik, null);
			
			using(ret.game.Vcr.SuppressRecording()) {
				AutoCloner.CopyMembers(this, ret);
				
				// Translate and Rotate are relative, so they add this body's position and angle to
				// the clone's initial pose. Both zero velocity, so velocity is copied afterward
				// and the pose rebuilt.
				ret.Translate((Dim2.Vector) body.State.Position.Linear);
				ret.Rotate((Angle) (double) body.State.Position.Angular);
				
				ret.body.State.Velocity = body.State.Velocity;
				ret.updateInternal(app.Clock.Time, app.Clock.Time);
			}
			
			return ret;
		}
		
		Game IGameObject.Game { get { return game; } }
		
		Dim2.Rect IGameObject.BoundingRect { get { return Polygon.BoundingRect; } }
		Dim2.Vector IGameObject.Centroid { get { return Polygon.Centroid; } }
		
		IGameObject IGameObject.Clone(Game into) { return Clone(into); }
		
		IEnumerable<TextureKey> IGameObject.UsedTextures { get { yield return tik.Texture; } }
		
		private void setTextureInternal(TextureInfoKey tik) {
			// getScale reads tex.Size, so tex must be set from the texture key before the scaled
			// info is fetched. It is then replaced by the texture from that info.
			tex = game.Textures.GetTexture(tik.Texture);
			
			TextureInfo ti = game.Textures.GetTextureInfo(tik, getScale());
			
			tex = ti.Texture;
			
			this.tik = tik;
			
			origPoly = ti.Polygon;
			texOffset = ti.Offset;
			
			body.Shape = ti.Shape;
			
			curPoly = null;
			
			// Must follow the origPoly assignment because mass uses its area. The following update
			// rebuilds curPoly since it was just cleared.
			updateMass();
			
			updateInternal(app.Clock.Time, app.Clock.Time);
			
			if(game.Polyjects.Contains(this))
				game.Polyjects.Refresh(this);
		}
		
		/// <summary>
		/// An infinite value pins the body for that motion. Otherwise mass is area times density,
		/// e.g. area 200 at density 1.5 gives 300. Moment of inertia is area times the polygon's
		/// moment of inertia times density.
		/// </summary>
		private void updateMass() {
			if(StaticLinear)
				body.Mass.Mass = float.PositiveInfinity;
			else
				body.Mass.Mass = (float) origPoly.Area * (float) Density;
			
			if(StaticAngular)
				body.Mass.MomentOfInertia = float.PositiveInfinity;
			else
				body.Mass.MomentOfInertia = (float) origPoly.Area * (float) origPoly.MomentOfInertia * (float) Density;
		}
		
		private void updateInternal(int now, int nextTime) {
			// Copies into locals so the undo and redo closures capture this step's values rather
			// than the fields.
			ALVector2D prevPos = this.prevPos, prevVel = this.prevVel;
			ALVector2D newPos = body.State.Position, newVel = body.State.Velocity;
			
			// The body's linear position is added to origPoly after rotating it about its own
			// centroid.
			if(curPoly == null || newPos != prevPos) {
				curPoly = origPoly;
				
				curPoly = curPoly.RotateAround(curPoly.Centroid, (Angle) (double) newPos.Angular);
				curPoly = curPoly.Translate((Dim2.Vector) newPos.Linear);
				
				terpLoc.SetValue(now, (Dim2.Vector) newPos.Linear, nextTime);
				terpRot.SetValue(now, (Direction) (double) newPos.Angular, nextTime);
			}
			
			// Undo restores the old state and queues redo onto the linked Vcr; redo restores the
			// new state and queues undo back onto game.Vcr. Each sets the prev fields before
			// calling updateInternal, so that call sees no change and records nothing. Clearing
			// curPoly still forces the rebuild.
			if(newPos != prevPos || newVel != prevVel) {
				VcrAction redo = null, undo = new VcrAction(c => {
					body.State.Position = prevPos;
					body.State.Velocity = prevVel;
					
					this.prevPos = prevPos;
					this.prevVel = prevVel;
					
					curPoly = null;
					
					updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
					
					game.Polyjects.Refresh(this);
					
					game.Vcr.LinkedVcr.AddActionLast(redo);
				});
				
				redo = new VcrAction(c => {
					body.State.Position = newPos;
					body.State.Velocity = newVel;
					
					this.prevPos = newPos;
					this.prevVel = newVel;
					
					curPoly = null;
					
					updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
					
					game.Polyjects.Refresh(this);
					
					game.Vcr.AddActionLast(undo);
				});
				
				game.Vcr.AddActionLast(undo);
				
				this.prevPos = newPos;
				this.prevVel = newVel;
			}
		}
		
		/// <summary>
		/// Width is checked first, then height against the possibly reduced scale, so the result
		/// fits both. For example, a 500×800 texture at scale 30: the width gives 20, then 20×800 =
		/// 16000 gives 12.5.
		/// </summary>
		private double getScale() {
			double s = scale.Value;
			
			if(s * tex.Size.Width > MaxPolyjectSize)
				s = MaxPolyjectSize / tex.Size.Width;
			if(s * tex.Size.Height > MaxPolyjectSize)
				s = MaxPolyjectSize / tex.Size.Height;
			
			return s;
		}
	}
}
