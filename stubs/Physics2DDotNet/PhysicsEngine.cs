// Stand-in for the Physics2DDotNet engine (plain): keeps bodies, joints and logics, honours their
// lifespans, runs the logics, finds the contacts, solves them with the joints and moves the bodies.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Physics2DDotNet.Detectors;
using Physics2DDotNet.Joints;
using Physics2DDotNet.PhysicsLogics;
using Physics2DDotNet.Solvers;

namespace Physics2DDotNet
{
	public class PhysicsEngine
	{
		private readonly List<Body> bodies = new List<Body>();
		private readonly List<Joint> joints = new List<Joint>();
		private readonly List<PhysicsLogic> logics = new List<PhysicsLogic>();

		public PhysicsEngine()
		{
			Bodies = bodies.AsReadOnly();
			Joints = joints.AsReadOnly();
		}

		public ReadOnlyCollection<Body> Bodies { get; private set; }
		public ReadOnlyCollection<Joint> Joints { get; private set; }
		public SelectiveSweepDetector BroadPhase { get; set; }
		public SequentialImpulsesSolver Solver { get; set; }

		// An item already in the engine is kept once.
		public void AddBody(Body body)
		{
			if (!bodies.Contains(body)) bodies.Add(body);
		}
		public void AddJoint(Joint joint)
		{
			if (!joints.Contains(joint)) joints.Add(joint);
		}
		public void AddLogic(PhysicsLogic logic)
		{
			logic.Engine = this;
			if (!logics.Contains(logic)) logics.Add(logic);
		}

		/// <summary>
		/// Expired items leave first; a zero step stops there, so it moves nothing. Otherwise the
		/// logics run, the contacts are found and raise Collided on both their bodies, the forces go
		/// into the velocities, the solver resolves the contacts and joints, and the bodies move over dt.
		/// </summary>
		public void Update(float dt, float trueDt)
		{
			bodies.RemoveAll(b => b.Lifetime.IsExpired);
			joints.RemoveAll(j => j.Lifetime.IsExpired);
			logics.RemoveAll(l => l.Lifetime.IsExpired);
			if (dt == 0) return;
			TimeStep step = new TimeStep(dt);
			foreach (PhysicsLogic l in logics.ToArray()) l.Run(step);
			List<Contact> contacts = BroadPhase.Detect(bodies, joints);
			foreach (Contact c in contacts)
			{
				c.Body1.OnCollided(c.Body2, c);
				c.Body2.OnCollided(c.Body1, c);
			}
			Solver.PreStep(contacts, joints, dt);
			foreach (Body b in bodies) b.IntegrateVelocity(dt);
			Solver.Solve(contacts, joints);
			foreach (Body b in bodies) b.IntegratePosition(dt);
		}

		/// <summary>Removes everything; bodies and joints are expired so their owners can re-add them.</summary>
		public void Clear()
		{
			foreach (Body b in bodies) b.Lifetime.IsExpired = true;
			foreach (Joint j in joints) j.Lifetime.IsExpired = true;
			bodies.Clear();
			joints.Clear();
			logics.Clear();
		}
	}
}
