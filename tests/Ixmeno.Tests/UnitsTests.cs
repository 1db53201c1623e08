/*
 * Tests UnitManager, which keeps units in a grid over a fixed area and finds them by the rectangle
 * they occupy. Crate is a minimal unit that moves sideways by a fixed step on each update and can
 * run a callback from inside it. The tests check that lookups follow a unit after it moves, that
 * removal works once only, and what adding and removing from inside an update do.
 */
using System;
using Ixmeno.Game.Units;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Xunit;

namespace Ixmeno.Tests
{
	/// <summary>
	/// A 2×2 unit at height 5 that moves right by Step on each Update.
	/// </summary>
	class Crate : IUnit
	{
		public Rect Pos;
		public double Step;
		public Action OnUpdate = () => { };
		public Crate(double x, double step) { Pos = new Rect(x, 5, 2, 2); Step = step; }
		/// <summary>
		/// The callback runs after the move, while the manager is still inside its update.
		/// </summary>
		public void Update() { Pos = new Rect(Pos.X + Step, Pos.Y, 2, 2); OnUpdate(); }
		public void Draw(Display dis, int time) { }
		IBoundedShape IUnit.Position { get { return Pos; } }
	}

	public class UnitsTests
	{
		[Fact]
		public void FindsUnitsByPositionAndRemovesThem()
		{
			// A 100×100 area split into 10×10 cells.
			UnitManager<Crate> m = new UnitManager<Crate>(new Rect(0, 0, 100, 100), new Vector(10, 10));
			Crate a = new Crate(5, 0), b = new Crate(50, 20);
			m.AddRange(new[] { a, b });
			Assert.Equal(new[] { a }, m.FindIntersectsWith(new Rect(0, 0, 10, 10)));
			m.Update();
			// b moved and is found only at its new place.
			Assert.Equal(new[] { b }, m.FindIntersectsWith(new Rect(65, 0, 10, 10)));
			Assert.Empty(m.FindIntersectsWith(new Rect(45, 0, 10, 10)));
			Assert.True(m.Remove(a));
			Assert.Empty(m.FindIntersectsWith(new Rect(0, 0, 10, 10)));
			Assert.False(m.Remove(a));
			Assert.Equal(new[] { b }, m.ToArray());
		}

		[Fact]
		public void ChangesMadeDuringUpdateApplyAfterIt()
		{
			UnitManager<Crate> m = new UnitManager<Crate>(new Rect(0, 0, 100, 100), new Vector(10, 10));
			Crate a = new Crate(5, 0), c = new Crate(30, 0);
			// The second Remove returns false and ToArray already shows only c while the update is
			// still running.
			a.OnUpdate = () => { Assert.True(m.Remove(a)); Assert.False(m.Remove(a)); m.Add(c); Assert.Equal(new[] { c }, m.ToArray()); };
			m.Add(a);
			m.Update();
			Assert.Equal(new[] { c }, m.ToArray());
			Assert.Empty(m.FindIntersectsWith(new Rect(0, 0, 10, 10)));
			Assert.Equal(new[] { c }, m.FindIntersectsWith(new Rect(25, 0, 10, 10)));
		}
	}
}
