namespace Ixmeno.Game.Maps
{
	using Ixmeno.Graphics;

	/// <summary>Adds a tile's quad to its batch and returns its index there.</summary>
	internal delegate int PrepareTileCallback(TileDrawInfo drawInfo);
	/// <summary>Removes the quad at an index from the batch of a texture and mode.</summary>
	internal delegate void RemoveTileCallback(Texture texture, TextureMode mode, int index);
	/// <summary>Inserts a tile's quad into its batch at an index.</summary>
	internal delegate void InsertTileCallback(int index, TileDrawInfo drawInfo);
	/// <summary>Replaces the quad at an index of a tile's batch.</summary>
	internal delegate void ReplaceTileCallback(int index, TileDrawInfo drawInfo);
	/// <summary>Draws the quads from low to high (inclusive) of the batch of a texture and mode.</summary>
	internal delegate void DrawRangeCallback(Display dis, Texture texture, TextureMode mode, int low, int high);
}
