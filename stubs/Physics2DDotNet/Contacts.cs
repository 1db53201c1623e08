// Stand-in for the Physics2DDotNet engine (plain): contacts between the bodies' outlines, found
// by bounding boxes and then by each vertex that lies inside the other outline or on it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AdvanceMath;
using Physics2DDotNet.Ignorers;
using Physics2DDotNet.Joints;

namespace Physics2DDotNet
{
	internal sealed class ContactPoint : IContactPointInfo
	{
		internal ContactPoint(Vector2D position, Vector2D normal, float depth)
		{
			Position = position;
			Normal = normal;
			Depth = depth;
		}
		public Vector2D Normal { get; }
		internal readonly Vector2D Position;
		internal readonly float Depth;
		// The solver's values for the step: arms, effective masses, target speeds and the impulses so far.
		internal Vector2D R1, R2;
		internal float MassN, MassT, Bounce, BiasSpeed, Friction, Pn, Pt, Pb, Ptb;
	}

	internal sealed class Contact : IContact
	{
		private readonly ContactPoint[] points;

		internal Contact(Body body1, Body body2, List<ContactPoint> points)
		{
			Body1 = body1;
			Body2 = body2;
			this.points = points.ToArray();
			Points = new ReadOnlyCollection<IContactPointInfo>(this.points);
		}
		public Body Body1 { get; }
		internal Body Body2 { get; }
		public ReadOnlyCollection<IContactPointInfo> Points { get; }

		/// <summary>
		/// Restitution from the speed the bodies meet with before this step's forces; static friction
		/// while they slide less than AllowedPenetration a step, dynamic friction after.
		/// </summary>
		internal void PreStep(float dt, float biasFactor, float allowedPenetration)
		{
			Coefficients c1 = Body1.Coefficients, c2 = Body2.Coefficients;
			foreach (ContactPoint p in points)
			{
				Vector2D n = p.Normal, t = new Vector2D(-n.Y, n.X);
				p.R1 = arm(Body1, p.Position);
				p.R2 = arm(Body2, p.Position);
				p.MassN = mass(p, n);
				p.MassT = mass(p, t);
				Vector2D dv = relative(p, false);
				float vn = dot(dv, n), vt = dot(dv, t);
				p.Bounce = vn < 0 ? -vn * c1.Restitution * c2.Restitution : 0;
				p.Friction = Math.Abs(vt) * dt < allowedPenetration ? c1.StaticFriction * c2.StaticFriction : c1.DynamicFriction * c2.DynamicFriction;
				p.BiasSpeed = biasFactor / dt * Math.Max(0, p.Depth - allowedPenetration);
				p.Pn = p.Pt = p.Pb = p.Ptb = 0;
			}
		}
		/// <summary>Pushes the bodies apart along the normal (never pulls) and rubs them along it, up to friction times the push.</summary>
		internal void Apply(bool bias)
		{
			foreach (ContactPoint p in points)
			{
				if (p.MassN == 0) continue;
				Vector2D n = p.Normal, t = new Vector2D(-n.Y, n.X);
				float old = bias ? p.Pb : p.Pn;
				float total = Math.Max(0, old + p.MassN * ((bias ? p.BiasSpeed : p.Bounce) - dot(relative(p, bias), n)));
				push(p, n, total - old, bias);
				if (bias) p.Pb = total; else p.Pn = total;
				// Friction holds in the position correction too, else resting bodies creep sideways.
				float max = p.Friction * total;
				old = bias ? p.Ptb : p.Pt;
				float rub = Math.Max(-max, Math.Min(max, old - p.MassT * dot(relative(p, bias), t)));
				if (bias) p.Ptb = rub; else p.Pt = rub;
				push(p, t, rub - old, bias);
			}
		}

		private float mass(ContactPoint p, Vector2D d)
		{
			float c1 = cross(p.R1, d), c2 = cross(p.R2, d);
			float k = Body1.InvMass + Body2.InvMass + Body1.InvInertia * c1 * c1 + Body2.InvInertia * c2 * c2;
			return k > 0 ? 1 / k : 0;
		}
		private Vector2D relative(ContactPoint p, bool bias)
		{
			Vector2D v1 = Body1.VelocityAt(p.R1, bias), v2 = Body2.VelocityAt(p.R2, bias);
			return new Vector2D(v1.X - v2.X, v1.Y - v2.Y);
		}
		private void push(ContactPoint p, Vector2D d, float impulse, bool bias)
		{
			Body1.ApplyImpulse(p.R1, d.X * impulse, d.Y * impulse, bias);
			Body2.ApplyImpulse(p.R2, -d.X * impulse, -d.Y * impulse, bias);
		}
		internal static Vector2D arm(Body b, Vector2D point)
		{
			return new Vector2D(point.X - b.State.Position.Linear.X, point.Y - b.State.Position.Linear.Y);
		}
		internal static float dot(Vector2D a, Vector2D b)
		{
			return a.X * b.X + a.Y * b.Y;
		}
		internal static float cross(Vector2D a, Vector2D b)
		{
			return a.X * b.Y - a.Y * b.X;
		}
	}
}

namespace Physics2DDotNet.Detectors
{
	public class SelectiveSweepDetector
	{
		/// <summary>
		/// The contacts of the bodies whose bounding boxes overlap, except pairs that cannot move
		/// against each other, pairs that an ignorer rules out and pairs that a joint joins (so a
		/// hinge turns where its bodies overlap).
		/// </summary>
		internal List<Contact> Detect(IList<Body> bodies, IList<Joint> joints)
		{
			Vector2D[][] verts = bodies.Select(b => b.WorldVertexes()).ToArray();
			// Each body's bounding box as min X, min Y, max X, max Y; an empty outline has none.
			float[][] boxes = verts.Select(v => v.Length == 0 ? null
				: new[] { v.Min(p => p.X), v.Min(p => p.Y), v.Max(p => p.X), v.Max(p => p.Y) }).ToArray();
			List<Body[]> joined = new List<Body[]>();
			foreach (Joint jt in joints)
			{
				Body b1, b2;
				Vector2D p1, p2;
				jt.Anchors(out b1, out p1, out b2, out p2);
				joined.Add(new[] { b1, b2 });
			}
			List<Contact> ret = new List<Contact>();
			for (int i = 0; i < bodies.Count; i++)
				for (int j = i + 1; j < bodies.Count; j++)
				{
					Body a = bodies[i], b = bodies[j];
					if (!overlap(boxes[i], boxes[j]) || (fixedBody(a) && fixedBody(b)) || !Ignorer.CanCollide(a, b)
						|| joined.Exists(p => (p[0] == a && p[1] == b) || (p[0] == b && p[1] == a))) continue;
					List<ContactPoint> points = new List<ContactPoint>();
					addInside(verts[i], verts[j], 1, points);
					addInside(verts[j], verts[i], -1, points);
					if (points.Count > 0) ret.Add(new Contact(a, b, points));
				}
			return ret;
		}

		private static bool fixedBody(Body b)
		{
			return b.InvMass == 0 && b.InvInertia == 0;
		}
		private static bool overlap(float[] a, float[] b)
		{
			return a != null && b != null && a[0] <= b[2] && b[0] <= a[2] && a[1] <= b[3] && b[1] <= a[3];
		}
		/// <summary>
		/// A point for each vertex of from inside the outline to, as deep as its nearest edge of to,
		/// with that edge's outward normal; sign turns it to point toward the contact's Body1. Edges
		/// that have the centre of from on their outer side come first, so a vertex that lies on a
		/// side edge (outlines that meet squarely) is pushed back out through the face it came in by.
		/// </summary>
		private static void addInside(Vector2D[] from, Vector2D[] to, float sign, List<ContactPoint> points)
		{
			float area = 0, cx = from.Average(v => v.X), cy = from.Average(v => v.Y);
			for (int k = 0; k < to.Length; k++)
				area += Contact.cross(to[k], to[(k + 1) % to.Length]);
			float outward = area > 0 ? 1 : -1;
			sign *= outward;
			foreach (Vector2D p in from)
			{
				float depth = float.MaxValue, gap = float.MaxValue;
				bool faced = false;
				Vector2D normal = new Vector2D();
				for (int k = 0; k < to.Length; k++)
				{
					Vector2D e0 = to[k], e1 = to[(k + 1) % to.Length];
					float dx = e1.X - e0.X, dy = e1.Y - e0.Y, len2 = dx * dx + dy * dy;
					if (len2 == 0) continue;
					float f = Math.Max(0, Math.Min(1, ((p.X - e0.X) * dx + (p.Y - e0.Y) * dy) / len2));
					float ex = e0.X + f * dx - p.X, ey = e0.Y + f * dy - p.Y, d = (float)Math.Sqrt(ex * ex + ey * ey);
					gap = Math.Min(gap, d);
					bool faces = outward * ((cx - e0.X) * dy - (cy - e0.Y) * dx) > 0;
					if (faced && !faces || faced == faces && d >= depth) continue;
					float len = (float)Math.Sqrt(len2);
					depth = d;
					faced = faces;
					normal = new Vector2D(sign * dy / len, -sign * dx / len);
				}
				// A vertex on an edge counts as inside, whichever side the even-odd rule puts it.
				if (gap > 0.001f && !inside(to, p)) continue;
				points.Add(new ContactPoint(p, normal, depth));
			}
		}
		/// <summary>Even-odd rule, so a concave outline works too.</summary>
		private static bool inside(Vector2D[] poly, Vector2D p)
		{
			bool ret = false;
			for (int k = 0, l = poly.Length - 1; k < poly.Length; l = k++)
				if ((poly[k].Y > p.Y) != (poly[l].Y > p.Y)
					&& p.X < (poly[l].X - poly[k].X) * (p.Y - poly[k].Y) / (poly[l].Y - poly[k].Y) + poly[k].X)
					ret = !ret;
			return ret;
		}
	}
}
