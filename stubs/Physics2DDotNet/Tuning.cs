// Stand-in for the Physics2DDotNet engine (plain): the collision filter, and the solver with the
// settings that the callers set.
using System;
using System.Collections.Generic;
using Physics2DDotNet.Joints;

namespace Physics2DDotNet.Ignorers
{
	public abstract class Ignorer
	{
		public abstract bool BothNeeded { get; }
		protected abstract bool CanCollide(Body thisBody, Body otherBody, Ignorer other);

		/// <summary>
		/// Whether two bodies may collide: each body's ignorer has its say; one that BothNeeded has it
		/// only when the other body carries an ignorer of its kind too.
		/// </summary>
		internal static bool CanCollide(Body a, Body b)
		{
			return allows(a, b) && allows(b, a);
		}
		private static bool allows(Body a, Body b)
		{
			Ignorer i = a.CollisionIgnorer, o = b.CollisionIgnorer;
			return i == null || (i.BothNeeded && (o == null || o.GetType() != i.GetType())) || i.CanCollide(a, b, o);
		}
	}
}

namespace Physics2DDotNet.Solvers
{
	/// <summary>
	/// Resolves contacts and joints with impulses, Iterations times over each step. Their position
	/// error (a contact's depth past AllowedPenetration, a joint's gap) is corrected by BiasFactor of
	/// it a step, through a bias velocity that moves the bodies but is not kept (split impulses);
	/// friction holds in it as in the velocity pass.
	/// </summary>
	public class SequentialImpulsesSolver
	{
		public int Iterations { get; set; }
		public bool SplitImpulse { get; set; }
		public float BiasFactor { get; set; }
		public float AllowedPenetration { get; set; }

		/// <summary>Before the bodies' velocities are integrated: what each contact and joint needs for the step.</summary>
		internal void PreStep(List<Contact> contacts, IList<Joint> joints, float dt)
		{
			foreach (Contact c in contacts) c.PreStep(dt, BiasFactor, AllowedPenetration);
			foreach (Joint j in joints) j.PreStep(dt, BiasFactor);
		}
		internal void Solve(List<Contact> contacts, IList<Joint> joints)
		{
			for (int i = 0; i < Iterations; i++)
				foreach (bool bias in new[] { false, true })
				{
					foreach (Contact c in contacts) c.Apply(bias);
					foreach (Joint j in joints) j.Apply(bias);
				}
		}
	}
}
