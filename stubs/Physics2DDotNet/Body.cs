// Stand-in for the Physics2DDotNet engine (plain, no collisions): a body that forces and
// accelerations move.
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

		/// <summary>Never raised: the plain engine detects no collisions.</summary>
		public event EventHandler<CollisionEventArgs> Collided;

		public void ApplyForce(Vector2D force)
		{
			State.ForceAccumulator.Linear += force;
		}

		/// <summary>
		/// Accelerations and force / mass go into the velocity, then the velocity into the position
		/// (semi-implicit Euler); an infinite mass or inertia keeps that part still. Forces and
		/// accelerations are used up.
		/// </summary>
		internal void Integrate(float dt)
		{
			PhysicsState s = State;
			if (!IsStatic && !float.IsPositiveInfinity(Mass.Mass))
			{
				float inv = Mass.Mass > 0 ? 1 / Mass.Mass : 0;
				s.Velocity.Linear.X += (s.Acceleration.Linear.X + s.ForceAccumulator.Linear.X * inv) * dt;
				s.Velocity.Linear.Y += (s.Acceleration.Linear.Y + s.ForceAccumulator.Linear.Y * inv) * dt;
				s.Position.Linear.X += s.Velocity.Linear.X * dt;
				s.Position.Linear.Y += s.Velocity.Linear.Y * dt;
			}
			if (!IsStatic && !float.IsPositiveInfinity(Mass.MomentOfInertia))
			{
				float inv = Mass.MomentOfInertia > 0 ? 1 / Mass.MomentOfInertia : 0;
				s.Velocity.Angular += (s.Acceleration.Angular + s.ForceAccumulator.Angular * inv) * dt;
				s.Position.Angular += s.Velocity.Angular * dt;
			}
			s.Acceleration = ALVector2D.Zero;
			s.ForceAccumulator = ALVector2D.Zero;
		}
	}
}
