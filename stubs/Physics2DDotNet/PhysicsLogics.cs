// Stand-in for the Physics2DDotNet engine (plain): logics the engine runs each step.
using System.Collections.ObjectModel;
using AdvanceMath;

namespace Physics2DDotNet.PhysicsLogics
{
	public abstract class PhysicsLogic
	{
		internal PhysicsEngine Engine;

		protected PhysicsLogic(Lifespan lifetime)
		{
			Lifetime = lifetime;
		}

		public Lifespan Lifetime { get; private set; }
		/// <summary>The bodies of the engine the logic was added to.</summary>
		protected ReadOnlyCollection<Body> Bodies
		{
			get { return Engine.Bodies; }
		}

		protected abstract void RunLogic(TimeStep step);
		internal void Run(TimeStep step)
		{
			RunLogic(step);
		}
	}

	/// <summary>Accelerates every body that ignores neither gravity nor logics by Gravity.</summary>
	public class GravityField : PhysicsLogic
	{
		public GravityField(Vector2D gravity, Lifespan lifetime)
			: base(lifetime)
		{
			Gravity = gravity;
		}

		public Vector2D Gravity { get; set; }

		protected override void RunLogic(TimeStep step)
		{
			foreach (Body b in Bodies)
				if (!b.IgnoresGravity && !b.IgnoresPhysicsLogics)
					b.State.Acceleration.Linear += Gravity;
		}
	}
}
