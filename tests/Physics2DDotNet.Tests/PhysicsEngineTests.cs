using AdvanceMath;
using Physics2DDotNet;
using Physics2DDotNet.Joints;
using Physics2DDotNet.PhysicsLogics;
using Physics2DDotNet.Shapes;
using Xunit;

public class PhysicsEngineTests
{
	static Body NewBody(float mass)
	{
		return new Body(new PhysicsState(), new CircleShape(1, 3), new MassInfo(mass, mass, null), new Coefficients(0, 0, null), new Lifespan());
	}

	static PhysicsEngine NewEngine(params Body[] bodies)
	{
		PhysicsEngine pe = new PhysicsEngine();
		pe.AddLogic(new GravityField(new Vector2D(0, 10), new Lifespan()));
		foreach (Body b in bodies) pe.AddBody(b);
		return pe;
	}

	[Fact]
	public void ZeroStepMovesNothingAndGravityStepMovesBody()
	{
		Body b = NewBody(2);
		PhysicsEngine pe = NewEngine(b);
		b.ApplyForce(new Vector2D(4, 0));
		pe.Update(0, 0);
		Assert.Equal(ALVector2D.Zero, b.State.Position);
		pe.Update(0.5f, 0.5f);
		// the force outlives the zero step; v = (g + F/m) dt, then x = v dt
		Assert.Equal(new Vector2D(1, 5), b.State.Velocity.Linear);
		Assert.Equal(new Vector2D(0.5f, 2.5f), b.State.Position.Linear);
	}

	[Fact]
	public void InfiniteMassAndStaticBodiesStayPut()
	{
		Body heavy = NewBody(float.PositiveInfinity), still = NewBody(1);
		still.IsStatic = true;
		PhysicsEngine pe = NewEngine(heavy, still);
		heavy.ApplyForce(new Vector2D(5, 5));
		heavy.State.Velocity.Angular = 1;
		pe.Update(0.1f, 0.1f);
		Assert.Equal(ALVector2D.Zero, heavy.State.Position);
		Assert.Equal(ALVector2D.Zero, still.State.Position);
	}

	[Fact]
	public void ExpiredBodyLeavesAtNextUpdateAndIsAddedOnce()
	{
		Body b = NewBody(1);
		PhysicsEngine pe = NewEngine(b);
		pe.AddBody(b);
		Assert.Single(pe.Bodies);
		b.Lifetime.IsExpired = true;
		Assert.Contains(b, pe.Bodies);
		pe.Update(0, 0);
		Assert.Empty(pe.Bodies);
	}

	[Fact]
	public void ClearExpiresBodiesAndJointsAndDropsLogics()
	{
		Body b1 = NewBody(1), b2 = NewBody(1);
		PhysicsEngine pe = NewEngine(b1, b2);
		HingeJoint j = new HingeJoint(b1, b2, new Vector2D(), new Lifespan(), null);
		pe.AddJoint(j);
		pe.Clear();
		Assert.True(b1.Lifetime.IsExpired && j.Lifetime.IsExpired);
		Assert.Empty(pe.Bodies);
		Assert.Empty(pe.Joints);
		b1.Lifetime.IsExpired = false;
		pe.AddBody(b1);
		pe.Update(1, 1);
		Assert.Equal(ALVector2D.Zero, b1.State.Velocity);
	}

	[Fact]
	public void BitmapOutlineIsTracedAndReduced()
	{
		bool[,] mask = new bool[4, 4];
		mask[1, 1] = mask[2, 1] = mask[1, 2] = true;
		Vector2D[] outline = VertexHelper.CreateFromBitmap(mask);
		Assert.Equal(new[] { new Vector2D(1, 1), new Vector2D(3, 1), new Vector2D(3, 2), new Vector2D(2, 2), new Vector2D(2, 3), new Vector2D(1, 3) }, outline);
		Assert.Equal(4, VertexHelper.Reduce(outline, 0.6f).Length);
		Assert.Empty(VertexHelper.CreateFromBitmap(new bool[2, 2]));
	}
}
