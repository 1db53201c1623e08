// Stand-in for the Physics2DDotNet engine (plain): a body that forces, accelerations and the
// solver's impulses move.
using System;
using AdvanceMath;
using Physics2DDotNet.Ignorers;
using Physics2DDotNet.Shapes;

namespace Physics2DDotNet
{
	public class Body
	{
		public Body(PhysicsState state, IShape shape, MassInfo mass, Coefficients coefficients, Lifespan lifetime)
		{
			State = state;
			Shape = shape;
			Mass = mass;
			Coefficients = coefficients;
			Lifetime = lifetime;
		}

		public PhysicsState State { get; private set; }
		public IShape Shape { get; set; }
		public MassInfo Mass { get; private set; }
		public Coefficients Coefficients { get; private set; }
		public Lifespan Lifetime { get; private set; }
		public object Tag { get; set; }
		public Ignorer CollisionIgnorer { get; set; }
		public bool IgnoresGravity { get; set; }
		public bool IgnoresPhysicsLogics { get; set; }
		/// <summary>A static body stays in the engine but does not move.</summary>
		public bool IsStatic { get; set; }

		public event EventHandler<CollisionEventArgs> Collided;

		public void ApplyForce(Vector2D force)
		{
			State.ForceAccumulator.Linear += force;
		}

		/// <summary>A static body, or an infinite mass or inertia, keeps that part still.</summary>
		private bool moves(float massOrInertia)
		{
			return !IsStatic && !float.IsPositiveInfinity(massOrInertia);
		}
		/// <summary>A part that does not move, or has no mass or inertia at all, takes no force or impulse.</summary>
		internal float InvMass
		{
			get { return moves(Mass.Mass) && Mass.Mass > 0 ? 1 / Mass.Mass : 0; }
		}
		internal float InvInertia
		{
			get { return moves(Mass.MomentOfInertia) && Mass.MomentOfInertia > 0 ? 1 / Mass.MomentOfInertia : 0; }
		}
		/// <summary>The solver's position correction for this step, moved by but not kept in the velocity.</summary>
		internal ALVector2D Bias;

		/// <summary>The outline in world space.</summary>
		internal Vector2D[] WorldVertexes()
		{
			float c = (float)Math.Cos(State.Position.Angular), s = (float)Math.Sin(State.Position.Angular);
			Vector2D p = State.Position.Linear;
			Vector2D[] ret = new Vector2D[Shape.Vertexes.Length];
			for (int i = 0; i < ret.Length; i++)
			{
				Vector2D v = Shape.Vertexes[i];
				ret[i] = new Vector2D(v.X * c - v.Y * s + p.X, v.X * s + v.Y * c + p.Y);
			}
			return ret;
		}

		/// <summary>The velocity (or bias velocity) of the point at arm r from the body's position.</summary>
		internal Vector2D VelocityAt(Vector2D r, bool bias)
		{
			ALVector2D v = bias ? Bias : State.Velocity;
			return new Vector2D(v.Linear.X - v.Angular * r.Y, v.Linear.Y + v.Angular * r.X);
		}
		/// <summary>An impulse (px, py) at arm r changes the velocity (or bias velocity).</summary>
		internal void ApplyImpulse(Vector2D r, float px, float py, bool bias)
		{
			float im = InvMass, w = InvInertia * (r.X * py - r.Y * px);
			if (bias)
			{
				Bias.Linear.X += px * im;
				Bias.Linear.Y += py * im;
				Bias.Angular += w;
			}
			else
			{
				State.Velocity.Linear.X += px * im;
				State.Velocity.Linear.Y += py * im;
				State.Velocity.Angular += w;
			}
		}
		internal void OnCollided(Body other, IContact contact)
		{
			if (Collided != null) Collided(this, new CollisionEventArgs(other, contact));
		}

		/// <summary>
		/// Accelerations and force / mass go into the velocity (semi-implicit Euler); an infinite
		/// mass or inertia keeps that part still. Forces and accelerations are used up.
		/// </summary>
		internal void IntegrateVelocity(float dt)
		{
			PhysicsState s = State;
			if (moves(Mass.Mass))
			{
				s.Velocity.Linear.X += (s.Acceleration.Linear.X + s.ForceAccumulator.Linear.X * InvMass) * dt;
				s.Velocity.Linear.Y += (s.Acceleration.Linear.Y + s.ForceAccumulator.Linear.Y * InvMass) * dt;
			}
			if (moves(Mass.MomentOfInertia))
				s.Velocity.Angular += (s.Acceleration.Angular + s.ForceAccumulator.Angular * InvInertia) * dt;
			s.Acceleration = ALVector2D.Zero;
			s.ForceAccumulator = ALVector2D.Zero;
		}
		/// <summary>The velocity and the solver's bias velocity move the position; the bias is used up.</summary>
		internal void IntegratePosition(float dt)
		{
			PhysicsState s = State;
			if (moves(Mass.Mass))
			{
				s.Position.Linear.X += (s.Velocity.Linear.X + Bias.Linear.X) * dt;
				s.Position.Linear.Y += (s.Velocity.Linear.Y + Bias.Linear.Y) * dt;
			}
			if (moves(Mass.MomentOfInertia))
				s.Position.Angular += (s.Velocity.Angular + Bias.Angular) * dt;
			Bias = ALVector2D.Zero;
		}
	}
}
