// Stand-in for the Physics2DDotNet engine (plain): the values a body is made of, and its contacts.
using System;
using System.Collections.ObjectModel;
using AdvanceMath;

namespace Physics2DDotNet
{
	/// <summary>An angular and a linear part, for position, velocity, acceleration or force.</summary>
	public struct ALVector2D
	{
		public static readonly ALVector2D Zero = new ALVector2D();

		public float Angular;
		public Vector2D Linear;

		public ALVector2D(float angular, float x, float y)
		{
			Angular = angular;
			Linear = new Vector2D(x, y);
		}

		public static bool operator ==(ALVector2D a, ALVector2D b)
		{
			return a.Angular == b.Angular && a.Linear == b.Linear;
		}
		public static bool operator !=(ALVector2D a, ALVector2D b)
		{
			return !(a == b);
		}
	}

	public class PhysicsState
	{
		public ALVector2D Position, Velocity, Acceleration, ForceAccumulator;

		public PhysicsState()
		{
		}
		public PhysicsState(ALVector2D position)
		{
			Position = position;
		}
	}

	/// <summary>An infinite mass or moment of inertia keeps that part of the body from moving.</summary>
	public class MassInfo
	{
		public MassInfo(float mass, float momentOfInertia, Ixmeno.Vcr.Vcr vcr)
		{
			Mass = mass;
			MomentOfInertia = momentOfInertia;
		}
		public float Mass { get; set; }
		public float MomentOfInertia { get; set; }
	}

	/// <summary>How a body bounces and rubs in a contact; the solver multiplies the two bodies' values.</summary>
	public class Coefficients
	{
		public Coefficients(float restitution, float friction, Ixmeno.Vcr.Vcr vcr)
		{
			this.restitution = new Ixmeno.Vcr.RecordedValue<float>(vcr, restitution);
			staticFriction = new Ixmeno.Vcr.RecordedValue<float>(vcr, friction);
			dynamicFriction = new Ixmeno.Vcr.RecordedValue<float>(vcr, friction);
		}
		// Recorded on the caller's Vcr, so undo restores an edited coefficient.
		private readonly Ixmeno.Vcr.RecordedValue<float> restitution, staticFriction, dynamicFriction;
		public float Restitution { get { return restitution.Value; } set { restitution.Value = value; } }
		public float StaticFriction { get { return staticFriction.Value; } set { staticFriction.Value = value; } }
		public float DynamicFriction { get { return dynamicFriction.Value; } set { dynamicFriction.Value = value; } }
	}

	/// <summary>An expired item leaves the engine at its next update.</summary>
	public class Lifespan
	{
		public bool IsExpired { get; set; }
	}

	/// <summary>The step a logic runs for.</summary>
	public class TimeStep
	{
		public readonly float Dt;

		internal TimeStep(float dt)
		{
			Dt = dt;
		}
	}

	/// <summary>Raised on each body of a contact; Other is the body it touches.</summary>
	public class CollisionEventArgs : EventArgs
	{
		internal CollisionEventArgs(Body other, IContact contact)
		{
			Other = other;
			Contact = contact;
		}
		public Body Other { get; }
		public IContact Contact { get; }
	}
	public interface IContact
	{
		Body Body1 { get; }
		ReadOnlyCollection<IContactPointInfo> Points { get; }
	}
	/// <summary>Normal is a unit vector that points out of Body2 toward Body1.</summary>
	public interface IContactPointInfo
	{
		Vector2D Normal { get; }
	}
}
