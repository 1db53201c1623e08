// Stand-in for the Physics2DDotNet engine (plain): joints that hold a point of one body on a point
// of another, or on the world. Each keeps its anchor in its bodies' own frames, so it follows them.
using System;
using AdvanceMath;
using Ixmeno.Vcr;

namespace Physics2DDotNet.Joints
{
	public abstract class Joint
	{
		protected Joint(Lifespan lifetime, Ixmeno.Vcr.Vcr vcr)
		{
			Lifetime = lifetime;
			softness = new RecordedValue<float>(vcr, 0);
		}

		public Lifespan Lifetime { get; private set; }
		// Softness and anchors are recorded on the Vcr the callers hand in, so undo and rewind restore them.
		private readonly RecordedValue<float> softness;
		public float Softness { get { return softness.Value; } set { softness.Value = value; } }

		/// <summary>The two points the joint holds together; body1 is null for a point fixed in the world.</summary>
		internal abstract void Anchors(out Body body1, out Vector2D point1, out Body body2, out Vector2D point2);

		// The solver's values for the step: arms, the inverse of the softened effective mass, the gap and the impulse so far.
		private Body b1, b2;
		private Vector2D r1, r2, gap, impulse;
		private float m11, m12, m22;

		internal void PreStep(float dt, float biasFactor)
		{
			Vector2D p1, p2;
			Anchors(out b1, out p1, out b2, out p2);
			r1 = b1 == null ? new Vector2D() : Contact.arm(b1, p1);
			r2 = Contact.arm(b2, p2);
			float im = b2.InvMass + (b1 == null ? 0 : b1.InvMass), i1 = b1 == null ? 0 : b1.InvInertia, i2 = b2.InvInertia;
			float k11 = im + i1 * r1.Y * r1.Y + i2 * r2.Y * r2.Y + Softness;
			float k12 = -i1 * r1.X * r1.Y - i2 * r2.X * r2.Y;
			float k22 = im + i1 * r1.X * r1.X + i2 * r2.X * r2.X + Softness;
			float det = k11 * k22 - k12 * k12;
			m11 = det == 0 ? 0 : k22 / det;
			m12 = det == 0 ? 0 : -k12 / det;
			m22 = det == 0 ? 0 : k11 / det;
			gap = new Vector2D((p2.X - p1.X) * biasFactor / dt, (p2.Y - p1.Y) * biasFactor / dt);
			impulse = new Vector2D();
		}
		/// <summary>Stops the two points moving apart; the bias pass closes their gap. Softness lets them give.</summary>
		internal void Apply(bool bias)
		{
			Vector2D v1 = b1 == null ? new Vector2D() : b1.VelocityAt(r1, bias), v2 = b2.VelocityAt(r2, bias);
			float x = v1.X - v2.X - (bias ? gap.X : Softness * impulse.X);
			float y = v1.Y - v2.Y - (bias ? gap.Y : Softness * impulse.Y);
			float px = m11 * x + m12 * y, py = m12 * x + m22 * y;
			if (!bias) impulse = new Vector2D(impulse.X + px, impulse.Y + py);
			if (b1 != null) b1.ApplyImpulse(r1, -px, -py, bias);
			b2.ApplyImpulse(r2, px, py, bias);
		}

		internal static Vector2D ToWorld(Body b, Vector2D local)
		{
			return Rotate(local, b.State.Position.Angular) + b.State.Position.Linear;
		}
		internal static Vector2D ToLocal(Body b, Vector2D world)
		{
			Vector2D p = b.State.Position.Linear;
			return Rotate(new Vector2D(world.X - p.X, world.Y - p.Y), -b.State.Position.Angular);
		}
		/// <summary>Moves a body-frame anchor by a world offset.</summary>
		internal static Vector2D Shift(Body b, Vector2D local, Vector2D v)
		{
			return ToLocal(b, ToWorld(b, local) + v);
		}
		private static Vector2D Rotate(Vector2D v, float a)
		{
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Vector2D(v.X * c - v.Y * s, v.X * s + v.Y * c);
		}
	}

	/// <summary>Joins two bodies; its Location is the midpoint of the anchor as seen from each.</summary>
	public class HingeJoint : Joint
	{
		private readonly Body body1, body2;
		private readonly RecordedValue<Vector2D> local1, local2;

		public HingeJoint(Body body1, Body body2, Vector2D anchor, Lifespan lifetime, Ixmeno.Vcr.Vcr vcr)
			: base(lifetime, vcr)
		{
			this.body1 = body1;
			this.body2 = body2;
			local1 = new RecordedValue<Vector2D>(vcr, ToLocal(body1, anchor));
			local2 = new RecordedValue<Vector2D>(vcr, ToLocal(body2, anchor));
		}

		internal override void Anchors(out Body body1, out Vector2D point1, out Body body2, out Vector2D point2)
		{
			body1 = this.body1;
			point1 = ToWorld(this.body1, local1.Value);
			body2 = this.body2;
			point2 = ToWorld(this.body2, local2.Value);
		}

		public Vector2D Location
		{
			get
			{
				Vector2D w1 = ToWorld(body1, local1.Value), w2 = ToWorld(body2, local2.Value);
				return new Vector2D((w1.X + w2.X) / 2, (w1.Y + w2.Y) / 2);
			}
		}

		public void Translate(Vector2D v)
		{
			local1.Value = Shift(body1, local1.Value, v);
			local2.Value = Shift(body2, local2.Value, v);
		}
		/// <summary>Moves the anchor on one body only, so Location moves by half of v.</summary>
		public void TranslateLocal(Body body, Vector2D v)
		{
			if (body == body1) local1.Value = Shift(body1, local1.Value, v);
			if (body == body2) local2.Value = Shift(body2, local2.Value, v);
		}
	}

	/// <summary>Pins a body to a fixed world Anchor.</summary>
	public class FixedHingeJoint : Joint
	{
		private readonly Body body;
		private readonly RecordedValue<Vector2D> local, anchor;

		public FixedHingeJoint(Body body, Vector2D anchor, Lifespan lifetime, Ixmeno.Vcr.Vcr vcr)
			: base(lifetime, vcr)
		{
			this.body = body;
			this.anchor = new RecordedValue<Vector2D>(vcr, anchor);
			local = new RecordedValue<Vector2D>(vcr, ToLocal(body, anchor));
		}

		public Vector2D Anchor { get { return anchor.Value; } }

		internal override void Anchors(out Body body1, out Vector2D point1, out Body body2, out Vector2D point2)
		{
			body1 = null;
			point1 = anchor.Value;
			body2 = body;
			point2 = ToWorld(body, local.Value);
		}

		public void Translate(Vector2D v)
		{
			anchor.Value += v;
			local.Value = Shift(body, local.Value, v);
		}
		/// <summary>Moves the point held on the body; the world Anchor stays.</summary>
		public void TranslateLocal(Body body, Vector2D v)
		{
			if (body == this.body) local.Value = Shift(body, local.Value, v);
		}
	}
}
