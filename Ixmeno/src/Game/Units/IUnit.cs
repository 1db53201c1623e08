using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;

namespace Ixmeno.Game.Units
{
	/// <summary>
	/// An object of a game that is updated, drawn and found by its position in a <see cref="UnitManager{T}"/>.
	/// </summary>
	public interface IUnit
	{
		/// <summary>Advances the unit by one step of game time.</summary>
		void Update();
		/// <summary>Draws the unit at the specified time.</summary>
		void Draw(Display dis, int time);
		/// <summary>The shape the unit takes up in the game region.</summary>
		IBoundedShape Position { get; }
	}
}
