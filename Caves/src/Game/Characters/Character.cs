/*
 * Simulates and draws a controllable character built from two physics bodies: a rectangular block
 * and a circular wheel below it, linked by a hinge at the wheel's center. Input ORs controller
 * flags into latches. UpdateBeforePhysics turns the latches into forces, wheel locking and gravity
 * switching, then clears them. Update re-reads the bodies to refresh interpolated drawing state,
 * push undo/redo actions onto the game's Vcr when position or velocity changed, and recompute
 * IsOnGround. Tunable settings live in RecordedValue wrappers tied to the same Vcr, and changes to
 * density or the static flag recompute both masses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Ixmeno;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Input;
using Ixmeno.Serialization;
using DorsaTor;
using Ixmeno.Interpolation;
using Physics2DDotNet.Ignorers;
using Physics2DDotNet.Shapes;
using Physics2DDotNet.Joints;
using Physics2DDotNet;
using Ixmeno.Vcr;
using Caves.Game.Polyjects;
using Caves.Game.Physics;
using Caves.Editor;
using Caves.Game.Textures;
using Ixmeno.Game.Units;



namespace Caves.Game.Characters
{
	class Character: IGameObject, IUnit, IGenericSerializable
	{
		/// <summary>
		/// Extra radius added to the wheel radius for ground detection: with the 48-wide rect the
		/// wheel radius is 24, so the check circle has radius 27 and surfaces within 3 units of the
		/// wheel count as ground.
		/// </summary>
		private const double groundCheckCircleTolerence=3.0;

		private Game game;
		private App app;

		private Texture blockTex;
		private Texture wheelTex;

		private Body blockBody;
		private Body wheelBody;
		private Joint joint;

		/// <summary>
		/// Reference shape, 48 by 100 centered on the origin. The block shape, wheel radius, mass
		/// (area times density), drawn block and curRect all derive from it.
		/// </summary>
		private Rect origRect;

		private RecordedValue<double> density;

		private RecordedValue<bool> staticLinear;
		private RecordedValue<bool> ignoresGravity;

		private RecordedValue<double> groundSpeed;
		private RecordedValue<double> airSpeed;
		private RecordedValue<double> jumpForce;
		private RecordedValue<double> jumpTime;

		private RecordedValue<double> groundXDrag;
		private RecordedValue<double> groundYDrag;
		private RecordedValue<double> airXDrag;
		private RecordedValue<double> airYDrag;

		private RecordedValue<IntColor> lightColor;
		private RecordedValue<double> lightHeight;
		private RecordedValue<Angle> lightInnerCone;
		private RecordedValue<Angle> lightOuterCone;

		/// <summary>
		/// World bounds of the character: origRect centered on the block position. Setting it to
		/// Rect.Empty forces the next updateInternal to refresh it and the interpolators even if
		/// nothing moved.
		/// </summary>
		private Rect curRect;
		private TerpVector2D terpBlockLoc;
		private TerpDirection terpBlockRot;
		private TerpVector2D terpWheelLoc;
		private TerpDirection terpWheelRot;

		/// <summary>
		/// State last seen by updateInternal. Comparing it with the live body state decides whether
		/// to refresh drawing and whether to record an undo action.
		/// </summary>
		private ALVector2D prevBlockPos;
		private ALVector2D prevBlockVel;
		private ALVector2D prevWheelPos;
		private ALVector2D prevWheelVel;

		/// <summary>
		/// Input latches: set by Input, read and then cleared by UpdateBeforePhysics, so each
		/// applies to a single physics step.
		/// </summary>
		private bool moveLeft;
		private bool moveRight;

		private bool jumpStart;
		private bool jumpContinue;
		/// <summary>
		/// Frame on which the current jump began, or null when no jump is in progress. Being
		/// recorded lets Vcr playback restore jump progress.
		/// </summary>
		private RecordedValue<int?> jumpStartTime;


		public Character(Game game)
		{
			this.game=game;
			this.app=game.App;

			density=new RecordedValue<double>(game.Vcr, 1);

			staticLinear=new RecordedValue<bool>(game.Vcr, false);
			ignoresGravity=new RecordedValue<bool>(game.Vcr, false);

			groundSpeed=new RecordedValue<double>(game.Vcr, 2000);
			airSpeed=new RecordedValue<double>(game.Vcr, 1250);
			jumpForce=new RecordedValue<double>(game.Vcr, 20000);
			jumpTime=new RecordedValue<double>(game.Vcr, 0.5);

			groundXDrag=new RecordedValue<double>(game.Vcr, 0.9);
			groundYDrag=new RecordedValue<double>(game.Vcr, 1.0);
			airXDrag=new RecordedValue<double>(game.Vcr, 0.9);
			airYDrag=new RecordedValue<double>(game.Vcr, 1.0);

			lightColor=new RecordedValue<IntColor>(game.Vcr, new IntColor(255, 255, 255));
			lightHeight=new RecordedValue<double>(game.Vcr, 100);
			lightInnerCone=new RecordedValue<Angle>(game.Vcr, Angle.FromDegrees(180));
			lightOuterCone=new RecordedValue<Angle>(game.Vcr, Angle.FromDegrees(180));


			density.ValueChanged+=delegate { updateMass(); };
			staticLinear.ValueChanged+=delegate { updateMass(); };

			// The handler dereferences both bodies, which are only assigned further down, so the
			// value must not change before they exist.
			ignoresGravity.ValueChanged+=delegate
			{
				blockBody.IgnoresGravity=ignoresGravity.Value;
				wheelBody.IgnoresGravity=ignoresGravity.Value;
			};


			blockTex=app.Display.CreateTexture("Data\\Textures\\discoInferno.png");
			wheelTex=app.Display.CreateTexture("Data\\Textures\\ball.png");


			origRect=new Rect();
			origRect.Size=new Vector(48, 100);
			origRect.Center=Vector.Empty;

			// The block is raised by half the width so the wheel fills the rest of origRect. With
			// Bottom at 50, blockRect.Bottom becomes 26. The wheel is centered at 26 with radius
			// 24, so its lowest point is at 50, level with origRect's bottom.
			Rect blockRect=origRect;
			blockRect.Bottom-=blockRect.Width/2.0;

			// Mass starts at 0 with infinite moment of inertia. updateMass, called at the end of
			// the constructor, sets the real mass.
			blockBody=new Body(
				new PhysicsState(),
				PolygonShape.FromIxmeno(blockRect.ToPolygon(), 1),
				new MassInfo(0, float.PositiveInfinity, game.Vcr),
				new Coefficients(0, 0, game.Vcr),
				new Lifespan());

			blockBody.Tag=this;
			blockBody.CollisionIgnorer=GlobalIgnorer.Instance;
			blockBody.Collided+=onCollision;
			prevBlockPos=blockBody.State.Position;



			// ALVector2D takes the angle first, so the wheel starts at (0, blockRect.Bottom) with
			// zero rotation, directly under the block.
			wheelBody=new Body(
				new PhysicsState(new ALVector2D(0, 0, (float)blockRect.Bottom)),
				new CircleShape((float)origRect.Width/2, 32),
				new MassInfo(0, 0, game.Vcr),
				new Coefficients(0, 1, game.Vcr),
				new Lifespan());

			wheelBody.Tag=this;
			wheelBody.CollisionIgnorer=GlobalIgnorer.Instance;
			wheelBody.Collided+=onCollision;
			prevWheelPos=wheelBody.State.Position;

			// The hinge is anchored at the wheel's starting center, so the wheel can spin relative
			// to the block while staying attached to it.
			joint=new HingeJoint(
				blockBody,
				wheelBody,
				wheelBody.State.Position.Linear,
				new Lifespan(), game.Vcr)
				{
					Softness=0,
				};


			jumpStartTime=new RecordedValue<int?>(game.Vcr, (int?)null);

			// Sets real masses, then seeds curRect and the interpolators from the starting
			// positions, so Draw and Rect are usable before the first Update.
			updateMass();
			updateInternal(0, 0);
		}

		public void Input(ICharacterController cc)
		{
			// A null controller is ignored. OR-ing lets several controllers, or several calls
			// before one physics step, combine.
			if(cc!=null)
			{
				moveLeft|=cc.MoveLeft;
				moveRight|=cc.MoveRight;

				jumpStart|=cc.JumpStart;
				jumpContinue|=cc.JumpContinue;
			}
		}

		/// <summary>
		/// Movement forces are scaled by Mass so the character accelerates at roughly GroundSpeed
		/// or AirSpeed whatever its density. At density 1 each body has mass 4800, Mass is 9600,
		/// and moving left on ground pushes the block with 2000 × 9600. The force goes only to the
		/// block; the hinge drags the wheel along.
		/// </summary>
		public void UpdateBeforePhysics()
		{
			if(moveLeft)
			{
				if(IsOnGround)
				{
					blockBody.ApplyForce(new Vector(-GroundSpeed, 0)*Mass);
					// While walking, the wheel gets a finite moment of inertia so it can roll
					// against the ground. The idle branch below sets it back to infinite.
					wheelBody.Mass.MomentOfInertia=(float)(Mass*origRect.ToPolygon().MomentOfInertia);
				}
				else
					blockBody.ApplyForce(new Vector(-AirSpeed, 0)*Mass);
			}
			else if(moveRight)
			{
				if(IsOnGround)
				{
					blockBody.ApplyForce(new Vector(GroundSpeed, 0)*Mass);
					wheelBody.Mass.MomentOfInertia=(float)(Mass*origRect.ToPolygon().MomentOfInertia);
				}
				else
					blockBody.ApplyForce(new Vector(AirSpeed, 0)*Mass);
			}
			else
			{
				// With no horizontal input, infinite inertia plus zero angular velocity locks the
				// wheel so it stops rolling.
				wheelBody.Mass.MomentOfInertia=float.PositiveInfinity;
				ALVector2D newVel=wheelBody.State.Velocity;
				newVel.Angular=0;
				wheelBody.State.Velocity=newVel;
			}


			// A jump starts only on a frame where both IsOnGround and jumpStart are true. The push
			// follows the surface normal from getJumpNormal, and the frame number marks the start
			// of the jump.
			if(IsOnGround && jumpStart)
			{
				blockBody.ApplyForce(getJumpNormal()*jumpForce.Value*Mass);

				jumpStartTime.Value=game.Frame;
			}
			else if(jumpStartTime.Value.HasValue)
			{
				// Elapsed jump time in seconds is (Frame − start) / UpdatesPerSecond. At 50
				// updates per second and a JumpTime of 0.5, gravity stays off for 25 frames while
				// jump is held. Releasing the button or running out of time ends the jump and
				// restores the configured gravity setting.
				if(jumpContinue && (game.Frame-jumpStartTime.Value.GetValueOrDefault())/(float)Game.UpdatesPerSecond<jumpTime.Value)
				{
					blockBody.IgnoresGravity=true;
					wheelBody.IgnoresGravity=true;
				}
				else
				{
					jumpStartTime.Value=null;

					blockBody.IgnoresGravity=ignoresGravity.Value;
					wheelBody.IgnoresGravity=ignoresGravity.Value;
				}
			}
			else
			{
				jumpStartTime.Value=null;

				blockBody.IgnoresGravity=ignoresGravity.Value;
				wheelBody.IgnoresGravity=ignoresGravity.Value;
			}


			// Clearing the latches means input must be given again before every physics step. It
			// also means IsMovingLeft, IsMovingRight and IsJumping only report input between Input
			// and this point.
			moveLeft=false;
			moveRight=false;

			jumpStart=false;
			jumpContinue=false;
		}

		public void Update()
		{
			// Passes the next update time so the interpolators ease from the current positions
			// toward the new physics positions over one update.
			updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
		}

		public void Draw()
		{
			// When the character filter is off, the first color component drops from 255 to 100.
			IntColor col=game.FilterSettings.Characters? new IntColor(255, 255, 255, 255): new IntColor(100, 255, 255, 255);

			Rect wheelRect=new Rect();
			// The wheel is drawn as a square whose side equals the rect width, the wheel's
			// diameter.
			wheelRect.Size=new Vector(origRect.Size.X, origRect.Size.X);

			wheelRect.Center=terpWheelLoc.Interpolate(app.Clock.Time);

			app.Display.State.SetToPicture(wheelTex);
			app.Display.State.TextureMode=TextureMode.Stretch;

			app.Display.Draw(new Quad(
				wheelRect, 0, 0, 0,
				(Angle)terpWheelRot.Interpolate(app.Clock.Time),
				new Vector(0.5, 0.5),
				col, wheelTex.SourceRect));

			// The full origRect is drawn, not the shortened physics block, so the block picture
			// also covers the wheel's area. The wheel is drawn first, so the block appears over
			// it.
			Rect blockRect=origRect;
			blockRect.Location+=terpBlockLoc.Interpolate(app.Clock.Time);

			app.Display.State.SetToPicture(blockTex);
			app.Display.State.TextureMode=TextureMode.Stretch;
			app.Display.Draw(new Quad(
				blockRect, 0, 0, 0,
				(Angle)terpBlockRot.Interpolate(app.Clock.Time),
				new Vector(0.5, 0.5),
				col, blockTex.SourceRect));
		}

		void IUnit.Draw(Display dis, int animationTime)
		{
			Draw();
		}

		/// <summary>
		/// Acts as a teleport. Both bodies move together so the hinge stays satisfied, and
		/// velocity, acceleration and pending forces are cleared so no motion carries over.
		/// </summary>
		public void Translate(Vector v)
		{
			ALVector2D blockPos=blockBody.State.Position;
			ALVector2D wheelPos=wheelBody.State.Position;

			blockPos.Linear+=v;
			wheelPos.Linear+=v;

			blockBody.State.Position=blockPos;
			wheelBody.State.Position=wheelPos;

			blockBody.State.Acceleration=ALVector2D.Zero;
			blockBody.State.Velocity=ALVector2D.Zero;
			blockBody.State.ForceAccumulator=ALVector2D.Zero;
			wheelBody.State.Acceleration=ALVector2D.Zero;
			wheelBody.State.Velocity=ALVector2D.Zero;
			wheelBody.State.ForceAccumulator=ALVector2D.Zero;

			// Passing the current time for both arguments snaps the interpolators to the new place
			// instead of sliding there.
			updateInternal(app.Clock.Time, app.Clock.Time);

			// Refreshes this character's entry in the game's character collection when it is
			// registered there, so searches by area see the new Rect.
			if(game.Characters.Contains(this))
				game.Characters.Refresh(this);
		}


		public bool IsOnGround { get; private set; }
		public bool IsMovingLeft { get { return moveLeft; } }
		public bool IsMovingRight { get { return moveRight; } }
		public bool IsJumping { get { return jumpStart|jumpContinue; } }


		[Editable(Name="Static (Linear)",
			Tooltip="Whether the lineary position of the character can be affected by external forces, excluding gravity.",
			Group=PropertyGroup.Flags)]
		[Serial]
		[Optional]
		[Cloneable]
		public bool StaticLinear
		{
			get { return staticLinear.Value; }
			set { staticLinear.Value=value; }
		}
		[Editable(Name="Ignores Gravity",
			Tooltip="Whether the position of the character is affected by gravity.",
			Group=PropertyGroup.Flags)]
		[Serial]
		[Optional]
		[Cloneable]
		public bool IgnoresGravity
		{
			get { return ignoresGravity.Value; }
			set { ignoresGravity.Value=value; }
		}


		[Editable(Name="Density",
			Tooltip="The density per pixel area of the character. "+
				"This affects its mass and moment of inertia.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=double.MaxValue,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double Density
		{
			get { return density.Value; }
			set { density.Value=value; }
		}


		[Serial]
		[Optional]
		[Cloneable]
		public Vector LinearVelocity
		{
			// Only the block's velocity is read and written. The wheel keeps its own velocity and
			// follows through the hinge.
			get { return blockBody.State.Velocity.Linear; }
			set
			{
				ALVector2D blockVel=blockBody.State.Velocity;
				blockVel.Linear=value;
				blockBody.State.Velocity=blockVel;
			}
		}
		[Editable(Name="X Velocity",
			Tooltip="The character's initial linear velocity along the X axis.",
			Group=PropertyGroup.Physics,
			MinValue=double.MinValue,
			MaxValue=double.MaxValue,
			Fraction=0.1)]
		public double LinearVelocityX
		{
			get { return LinearVelocity.X; }
			set
			{
				// Vector is read, changed and written back whole, because LinearVelocity returns a
				// copy.
				Vector vel=LinearVelocity;
				vel.X=value;
				LinearVelocity=vel;
			}
		}
		[Editable(Name="Y Velocity",
			Tooltip="The character's initial linear velocity along the Y axis.",
			Group=PropertyGroup.Physics,
			MinValue=double.MinValue,
			MaxValue=double.MaxValue,
			Fraction=0.1)]
		public double LinearVelocityY
		{
			get { return LinearVelocity.Y; }
			set
			{
				Vector vel=LinearVelocity;
				vel.Y=value;
				LinearVelocity=vel;
			}
		}


		[Editable(Name="Ground Speed",
			Tooltip="The speed at which the character moves while on the ground.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=100000,
			Fraction=10)]
		[Serial]
		[Optional]
		[Cloneable]
		public double GroundSpeed
		{
			get { return groundSpeed.Value; }
			set { groundSpeed.Value=value; }
		}
		[Editable(Name="Air Speed",
			Tooltip="The speed at which the character mvoes while in the air.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=100000,
			Fraction=10)]
		[Serial]
		[Optional]
		[Cloneable]
		public double AirSpeed
		{
			get { return airSpeed.Value; }
			set { airSpeed.Value=value; }
		}
		[Editable(Name="Jump Force",
			Tooltip="The force upwards exerted when the character jumps.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=100000,
			Fraction=10)]
		[Serial]
		[Optional]
		[Cloneable]
		public double JumpForce
		{
			get { return jumpForce.Value; }
			set { jumpForce.Value=value; }
		}
		[Editable(Name="Jump Time",
			Tooltip="The time in seconds before gravity kicks in after jumping.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double JumpTime
		{
			get { return jumpTime.Value; }
			set { jumpTime.Value=value; }
		}
		[Editable(Name="Co. of Rest.",
			Tooltip="The coefficient of restitution of the character. This affects how bouncy it is.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double CoefficientOfRestitution
		{
			// Read from the block, but written to both bodies so they stay equal.
			get { return blockBody.Coefficients.Restitution; }
			set
			{
				blockBody.Coefficients.Restitution=(float)value;
				wheelBody.Coefficients.Restitution=(float)value;
			}
		}
		[Editable(Name="Co. of Fric.",
			Tooltip="The coefficient of friction of the character. This affects how slippery it is.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double CoefficientOfFriction
		{
			// Friction lives only on the wheel, the part that touches the ground. Both static and
			// dynamic friction take the same value.
			get { return wheelBody.Coefficients.DynamicFriction; }
			set
			{
				wheelBody.Coefficients.DynamicFriction=(float)value;
				wheelBody.Coefficients.StaticFriction=(float)value;
			}
		}


		[Editable(Name="Ground X Drag",
			Tooltip="While on the ground, the coefficient by "+
				"which the X velocity is multiplied every 1/50 of "+
				"a second.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double GroundLinearDragX
		{
			get { return groundXDrag.Value; }
			set { groundXDrag.Value=value; }
		}
		[Editable(Name="Ground Y Drag",
			Tooltip="While on the ground, the coefficient by "+
				"which the Y velocity is multiplied every 1/50 of "+
				"a second.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double GroundLinearDragY
		{
			get { return groundYDrag.Value; }
			set { groundYDrag.Value=value; }
		}
		[Editable(Name="Air X Drag",
			Tooltip="While in the air, the coefficient by "+
				"which the X velocity is multiplied every 1/50 of "+
				"a second.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double AirLinearDragX
		{
			get { return airXDrag.Value; }
			set { airXDrag.Value=value; }
		}
		[Editable(Name="Air Y Drag",
			Tooltip="While in the air, the coefficient by "+
				"which the Y velocity is multiplied every 1/50 of "+
				"a second.",
			Group=PropertyGroup.Physics,
			MinValue=0,
			MaxValue=10,
			Fraction=0.1)]
		[Serial]
		[Optional]
		[Cloneable]
		public double AirLinearDragY
		{
			get { return airYDrag.Value; }
			set { airYDrag.Value=value; }
		}


		[Editable(Name="Color",
			Tooltip="The color of the light emitted by the character.",
			Group=PropertyGroup.Light)]
		[Serial]
		[Optional]
		[Cloneable]
		public IntColor LightColor
		{
			get { return lightColor.Value; }
			set { lightColor.Value=value; }
		}
		[Editable(Name="Height",
			Tooltip="The height of the light \"above\" the character "+
				"-- that is, towards the player.",
			Group=PropertyGroup.Light,
			MinValue=0,
			MaxValue=10000,
			Fraction=10)]
		[Serial]
		[Optional]
		[Cloneable]
		public double LightHeight
		{
			get { return lightHeight.Value; }
			set { lightHeight.Value=value; }
		}
		[Editable(Name="Inner Cone",
			Tooltip="The inner cone angle of the light as it "+
				"shines on the level.",
			Group=PropertyGroup.Light,
			MinValue=0,
			MaxValue=180,
			Fraction=1)]
		[Serial]
		[Optional]
		[Cloneable]
		public Angle LightInnerCone
		{
			get { return lightInnerCone.Value; }
			set { lightInnerCone.Value=value; }
		}
		[Editable(Name="Outer Cone",
			Tooltip="The outer cone angle of the light as it "+
				"shines on the level,",
			Group=PropertyGroup.Light,
			MinValue=0,
			MaxValue=180,
			Fraction=1)]
		[Serial]
		[Optional]
		[Cloneable]
		public Angle LightOuterCone
		{
			get { return lightOuterCone.Value; }
			set { lightOuterCone.Value=value; }
		}


		[Editable(Name="Mass",
			Tooltip="The mass of the character, which affects "+
				"how hard it is to move the character along the X and Y axis. "+
				"Mass is affected by area and density.",
			Group=PropertyGroup.Info)]
		public double Mass { get { return blockBody.Mass.Mass+wheelBody.Mass.Mass; } }


		public Rect Rect { get { return curRect; } }
		IBoundedShape IUnit.Position { get { return curRect; } }
		public Vector InterpolatedLocation { get { return terpBlockLoc.Interpolate(app.Clock.Time); } }


		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
		{
			s.GenericDump(this, stream);
			// Position is not a serialized property, so the block position is written separately
			// under its own key after the generic dump.
			s.GenericSerialize(stream, "LinearPosition", (Vector)blockBody.State.Position.Linear);
		}

		/// <summary>
		/// Builds the copy in the target game, or in this game when none is given. Recording is
		/// suppressed so copying settings and placing the copy leaves no undo entries.
		/// </summary>
		public Character Clone(Game into = null)
		{
			Character clone=new Character(into ?? game);

			using(clone.game.Vcr.SuppressRecording())
			{
				AutoCloner.CopyMembers(this, clone);
				// A fresh character sits at the origin, so translating by this block's position
				// puts the copy in the same place. Velocity is copied afterwards because Translate
				// zeroes it.
				clone.Translate(blockBody.State.Position.Linear);
				clone.LinearVelocity=LinearVelocity;
			}

			return clone;
		}

		Game IGameObject.Game
		{
			get { return game; }
		}
		Rect IGameObject.BoundingRect
		{
			get { return Rect; }
		}
		Vector IGameObject.Centroid
		{
			get { return Rect.Center; }
		}
		/// <summary>
		/// Rotation requests do nothing; the character keeps its upright orientation.
		/// </summary>
		void IGameObject.Rotate(Angle r)
		{
		}
		void IGameObject.RotateAround(Vector v, Angle r)
		{
		}
		IGameObject IGameObject.Clone(Game into)
		{
			return Clone(into);
		}
		IEnumerable<TextureKey> IGameObject.UsedTextures
		{
			get
			{
				// The textures are created directly in the constructor, so none are reported here.
				yield break;
			}
		}


		/// <summary>
		/// Each body gets origRect's area times density: 48 × 100 × 1 = 4800 at density 1.
		/// StaticLinear makes both infinite instead. Both inertias become infinite so neither body
		/// rotates; UpdateBeforePhysics later frees the wheel's inertia while walking.
		/// </summary>
		private void updateMass()
		{
			if(StaticLinear)
			{
				blockBody.Mass.Mass=float.PositiveInfinity;
				wheelBody.Mass.Mass=blockBody.Mass.Mass;
			}
			else
			{
				blockBody.Mass.Mass=(float)origRect.Area*(float)Density;
				wheelBody.Mass.Mass=blockBody.Mass.Mass;
			}
			blockBody.Mass.MomentOfInertia=float.PositiveInfinity;
			wheelBody.Mass.MomentOfInertia=float.PositiveInfinity;
		}

		private void updateInternal(int now, int nextTime)
		{
			// The previous state is copied into locals so the undo closure keeps the values from
			// this call, not whatever the fields hold later.
			ALVector2D prevBlockPos=this.prevBlockPos;
			ALVector2D prevBlockVel=this.prevBlockVel;
			ALVector2D prevWheelPos=this.prevWheelPos;
			ALVector2D prevWheelVel=this.prevWheelVel;

			ALVector2D newBlockPos=blockBody.State.Position;
			ALVector2D newBlockVel=blockBody.State.Velocity;
			ALVector2D newWheelPos=wheelBody.State.Position;
			ALVector2D newWheelVel=wheelBody.State.Velocity;


			// Drawing state is refreshed only when something moved or curRect was reset to Empty.
			if(curRect==Rect.Empty
				|| newBlockPos!=prevBlockPos
				|| newWheelPos!=prevWheelPos)
			{
				curRect=origRect;
				curRect.Center=newBlockPos.Linear;
				terpBlockLoc.SetValue(now, newBlockPos.Linear, nextTime);
				terpBlockRot.SetValue(now, newBlockPos.Angular, nextTime);
				terpWheelLoc.SetValue(now, newWheelPos.Linear, nextTime);
				terpWheelRot.SetValue(now, newWheelPos.Angular, nextTime);
			}


			if(newBlockPos!=prevBlockPos
				|| newBlockVel!=prevBlockVel
				|| newWheelPos!=prevWheelPos
				|| newWheelVel!=prevWheelVel)
			{
				// Undo and redo re-queue each other: undo places redo on the linked Vcr, and redo
				// places undo back on the game's Vcr. Each sets the prev fields equal to the
				// restored body state, so its own updateInternal call records nothing new. Setting
				// curRect to Empty forces the drawing state to refresh.
				VcrAction undo=null, redo=null;
				undo=new VcrAction(delegate(Vcr c)
				{
					blockBody.State.Position=prevBlockPos;
					blockBody.State.Velocity=prevBlockVel;
					wheelBody.State.Position=prevWheelPos;
					wheelBody.State.Velocity=prevWheelVel;

					this.prevBlockPos=prevBlockPos;
					this.prevBlockVel=prevBlockVel;
					this.prevWheelPos=prevWheelPos;
					this.prevWheelVel=prevWheelVel;

					curRect=Rect.Empty;

					updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
					game.Characters.Refresh(this);

					game.Vcr.LinkedVcr.AddActionLast(redo);
				});
				redo=new VcrAction(delegate(Vcr c)
				{
					blockBody.State.Position=newBlockPos;
					blockBody.State.Velocity=newBlockVel;
					wheelBody.State.Position=newWheelPos;
					wheelBody.State.Velocity=newWheelVel;

					this.prevBlockPos=newBlockPos;
					this.prevBlockVel=newBlockVel;
					this.prevWheelPos=newWheelPos;
					this.prevWheelVel=newWheelVel;

					curRect=Rect.Empty;

					updateInternal(app.Clock.Time, app.Controller.NextUpdateTime);
					game.Characters.Refresh(this);

					game.Vcr.AddActionLast(undo);
				});

				game.Vcr.AddActionLast(undo);

				// Updated only after the actions are created, because the actions use the locals
				// captured above.
				this.prevBlockPos=newBlockPos;
				this.prevBlockVel=newBlockVel;
				this.prevWheelPos=newWheelPos;
				this.prevWheelVel=newWheelVel;
			}


			// Ground detection has a cheap broad-phase search followed by an exact intersection
			// test, first against level polygons, then against other characters' rects (skipping
			// itself). It stops at the first hit.
			Circle groundCheckCircle=getGroundCheckCircle();

			IsOnGround=false;

			foreach(Polyject poly in game.Polyjects.FindIntersectsWith(groundCheckCircle))
			{
				if(poly.Polygon.IntersectsWith(groundCheckCircle))
				{
					IsOnGround=true;
					break;
				}
			}

			if(!IsOnGround)
			{
				foreach(Character c in game.Characters.FindIntersectsWith(groundCheckCircle))
				{
					if(c==this)
						continue;

					if(c.Rect.IntersectsWith(groundCheckCircle))
					{
						IsOnGround=true;
						break;
					}
				}
			}
		}

		private Circle getGroundCheckCircle()
		{
			return new Circle(wheelBody.State.Position.Linear, origRect.Width/2.0+groundCheckCircleTolerence);
		}

		private Vector getJumpNormal()
		{
			Circle gcc=getGroundCheckCircle();

			// Starts with a Y no real unit vector can beat. The loops then keep the contact normal
			// with the smallest Y, which points most toward negative Y. Each normal runs from the
			// closest point on a touching segment to the wheel's center.
			Vector? normal=new Vector(0, double.MaxValue);
			foreach(Polyject poly in game.Polyjects.FindIntersectsWith(gcc))
			{
				if(poly.Polygon.IntersectsWith(gcc))
				{
					foreach(Segment seg in poly.Polygon.FindIntersectsWith(gcc))
					{
						Vector newNorm=gcc.Center-seg.FindClosestPoint(gcc.Center);
						newNorm=newNorm.Normalize();

						if(newNorm.Y<normal.Value.Y)
							normal=newNorm;
					}
				}
			}
			foreach(Character ch in game.Characters.FindIntersectsWith(gcc))
			{
				if(ch==this)
					continue;

				Rect chRect=ch.Rect;
				if(chRect.IntersectsWith(gcc))
				{
					// For another character, all four rect edges are tested, not just the ones
					// inside the circle.
					foreach(Segment seg in new Segment[]
					{
						ch.Rect.Edge1,
						ch.Rect.Edge2,
						ch.Rect.Edge3,
						ch.Rect.Edge4,
					})
					{
						Vector newNorm=gcc.Center-seg.FindClosestPoint(gcc.Center);
						newNorm=newNorm.Normalize();

						if(newNorm.Y<normal.Value.Y)
							normal=newNorm;
					}
				}
			}

			if(!normal.HasValue)
				throw new Exception("Error finding jump normal");

			// Normals steeper than 45° toward negative Y are replaced by (0, −1). For example,
			// (0.6, −0.8) becomes straight (0, −1), while (−0.8, −0.6) is kept, so jumps off steep
			// surfaces push partly sideways.
			if(normal.Value.Y<-Math.Abs(normal.Value.X))
				normal=new Vector(0, -1);

			return normal.Value;
		}


		private void onCollision(object sender, CollisionEventArgs e)
		{
			// Only the first contact point is used. The normal is negated when the other body is
			// Body1, so its orientation does not depend on the order in which the contact lists
			// the two bodies.
			Vector normal=e.Contact.Points[0].Normal;

			if(e.Contact.Body1==e.Other)
				normal=-normal;

			// When the normal is within 45° of negative Y, any jump in progress ends. Gravity then
			// returns on the next UpdateBeforePhysics.
			if(normal.Y<0 && -normal.Y>Math.Abs(normal.X))
				jumpStartTime.Value=null;
		}
	}
}
