// Stand-in for the Physics2DDotNet engine (plain, no collisions): joints are kept but do not
// constrain. Each keeps its anchor in its bodies' own frames, so it follows them as they move.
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
