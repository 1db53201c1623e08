/*
 * Moves a 2D particle one step on each Update. Velocities push location, rotation and alpha toward
 * new targets between time and nextTime, then accelerations add to the velocities and the D
 * factors scale them down. Time counts the remaining steps, and the particle is dead once Time is
 * negative or alpha is at or below 0.
 */
using Ixmeno.Interpolation;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Particles.Dim2
{
	public abstract class ParticleEx : Particle
	{
		public int Time = int.MaxValue;

		public TerpVector2D Location = new TerpVector2D(Vector.Empty);
		public float Depth = 0;
		public Vector DrawCenter = new Vector(0.5, 0.5);

		public TerpDirection Rot = new TerpDirection((Direction) 0);
		public Vector RotCenter = new Vector(0.5, 0.5);

		public TerpDouble Alpha = new TerpDouble(255);
		public IntColor Color = new IntColor(255, 255, 255);

		public double VX, VY, VR, VA;
		public double AX, AY, AR, AA;
		public double DX = 1, DY = 1, DR = 1, DA = 1;

		public override void Update(int time, int nextTime)
		{
			this.Time--;
			if (this.Time < 0)
				return;

			// Works from EndValue, so each step builds on the previous target rather than on the
			// value shown partway through a step.
			Vector v = Location.EndValue;

			v.X += VX;
			v.Y += VY;
			Location.SetValue(time, v, nextTime);
			Rot.SetValue(time, Rot.EndValue + (Direction) VR, nextTime);
			Alpha.SetValue(time, Alpha.EndValue + VA, nextTime);

			VX += AX;
			VY += AY;
			VR += AR;
			VA += AA;

			VX *= DX;
			VY *= DY;
			VR *= DR;
			VA *= DA;
		}

		public override bool IsDead(int time)
		{
			return Alpha.EndValue <= 0 || this.Time < 0;
		}
	}
}
