namespace Ixmeno.Game.Maps
{
	using System.Collections.Generic;
	using DorsaTor;

	/// <summary>
	/// A set of tile types, each found by its key.
	/// </summary>
	public interface ITileSet<TKey, TTileType> : IEnumerable<TTileType>
	{
		/// <summary>Returns the key of a tile type in this set.</summary>
		TKey KeyOf(TTileType type);
		/// <summary>Returns the key of a randomly chosen tile type.</summary>
		TKey PickRandomKey(Rand rand);
		/// <summary>Returns the tile type with the given key.</summary>
		TTileType this[TKey key] { get; }
		/// <summary>The number of tile types in this set.</summary>
		int Count { get; }
	}
}
