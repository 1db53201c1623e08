namespace Ixmeno.Game.Maps
{
	using Ixmeno.Geometry.Dim2;

	/// <summary>
	/// One tile of a <see cref="TileMap{TKey,TTileType}"/>: its place in the grid, its type and its size.
	/// </summary>
	public class Tile<TKey, TTileType>
		where TKey : struct
		where TTileType : ITileType
	{
		private int x, y;
		private Vector size;
		private TKey key;
		private ITileSet<TKey, TTileType> tileSet;

		public Tile(int x, int y, Vector tileSize, TKey type, ITileSet<TKey, TTileType> tileSet)
		{
			this.x = x;
			this.y = y;
			this.size = tileSize;
			this.key = type;
			this.tileSet = tileSet;
		}

		/// <summary>The index of the tile's column.</summary>
		public int X { get { return this.x; } }
		/// <summary>The index of the tile's row.</summary>
		public int Y { get { return this.y; } }
		/// <summary>The key of the tile's type.</summary>
		public TKey Key { get { return this.key; } }
		/// <summary>The tile's type, looked up in the tile set.</summary>
		public TTileType Type { get { return this.tileSet[this.key]; } }
		/// <summary>The area the tile covers in the map.</summary>
		public Rect Position { get { return new Rect(this.x * this.size.X, this.y * this.size.Y, this.size.X, this.size.Y); } }
	}
}
