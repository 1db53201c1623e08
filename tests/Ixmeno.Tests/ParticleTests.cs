/*
 * Tests that a ParticleSystem moves particles by their velocity, disposes and removes expired
 * ones, and adds delayed particles only after the current update.
 */
using Ixmeno.Graphics;
using Ixmeno.Particles;
using Ixmeno.Particles.Dim2;
using Xunit;

namespace Ixmeno.Tests
{
	public class ParticleTests
	{
		class Dot : ParticleEx
		{
			public bool Disposed;
			public override void Draw(Display dis, int time) { }
			public override void Dispose() { Disposed = true; }
		}

		[Fact]
		public void ParticleSystemMovesAndExpiresParticles()
		{
			ParticleSystem ps = new ParticleSystem();
			// An alpha speed of -255 fades faded out within the first update, so it is disposed
			// and removed.
			Dot p = new Dot { Time = 1, VX = 2 }, faded = new Dot { VA = -255 }, late = new Dot();
			ps.Add(p);
			ps.Add(faded);
			ps.AddDelayed(late);
			ps.Update(0, 10);
			Assert.Equal(1, p.Location.Interpolate(5).X, 6);
			Assert.True(faded.Disposed);
			// late was added with AddDelayed and is listed only after the first update has run.
			Assert.Equal(new Particle[] { p, late }, ps);
			ps.Update(10, 20);
			Assert.True(p.Disposed);
			Assert.Equal(new Particle[] { late }, ps);
		}
	}
}
