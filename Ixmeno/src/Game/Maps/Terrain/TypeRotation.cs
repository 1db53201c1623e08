namespace Ixmeno.Game.Maps.Terrain
{
	/// <summary>
	/// A clockwise quarter-turn rotation of a tile picture.
	/// </summary>
	public enum TypeRotation
	{
		Rot0,
		Rot90,
		Rot180,
		Rot270
	}
}
