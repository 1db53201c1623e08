namespace Ixmeno.Game.Maps
{
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Graphics;

	/// <summary>
	/// The look of one kind of tile: what a <see cref="TileMap{TKey,TTileType}"/> needs to batch and draw it.
	/// </summary>
	public interface ITileType
	{
		/// <summary>The texture the tile is drawn with.</summary>
		Texture Texture { get; }
		/// <summary>The mode the texture is drawn in.</summary>
		TextureMode TextureMode { get; }
		/// <summary>Makes the draw info of a tile of this type at the given position.</summary>
		TileDrawInfo MakeDrawInfo(Rect tilePos);
	}
}
