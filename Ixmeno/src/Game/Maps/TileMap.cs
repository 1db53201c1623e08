using System;
using System.Collections.Generic;
using Ixmeno.Graphics;
using DorsaTor;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry.Containers;
using Math = System.Math;
using Ixmeno.Serialization;

namespace Ixmeno.Game.Maps
{
	/// <summary>
	/// A grid of Tiles. This class allows modification and fast rendering of the
	/// individual tiles.
	/// </summary>
	public class TileMap<TKey, TTileType> : IRenderable, IEnumerable<Tile<TKey, TTileType>>, IGenericSerializable, IDisposable
		where TKey : struct
		where TTileType : ITileType
	{
		ITileSet<TKey, TTileType> tileSet;
		TKey[,] tiles;
		Vector tileSize;
		Dictionary<BatchKey, QuadBatch> batches = new Dictionary<BatchKey, QuadBatch>();
		TileMapNode<TKey, TTileType> drawRoot;

		public TileMap(
			Display dis,
			ITileSet<TKey, TTileType> tileSet,
			int width, int height,
			Vector tileSize,
			Vector bspCellSize,
			TKey blankType)
		{
			this.tileSet = tileSet;
			this.tileSize = tileSize;

			// Allocate tiles
			this.tiles = new TKey[width, height];

			// Fill it with blank tiles
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					this.tiles[x, y] = blankType;

			// Create the draw tree
			Rect bounds = this.BoundingRect;
			// Depth is the sum of the rounded base-2 logs of the map-to-cell ratio on each axis; a
			// 1024 by 512 map with 64-pixel cells gives 4 + 3 = 7 levels.
			int depth = (int)(Math.Log(bounds.Width / bspCellSize.X, 2) + 0.5) +
				(int)(Math.Log(bounds.Height / bspCellSize.Y, 2) + 0.5);
			this.drawRoot = new TileMapNode<TKey, TTileType>(bounds, depth, tileSize);
			// The tree must hold every tile before prepareStaticRendering can give each one its
			// batch slot.
			this.fillDrawTree();
			// Batches are created here, and only for tile types in the set at this time; a texture
			// seen later has no batch.
			this.prepareStaticRendering(dis);
		}

		public TileMap(
			Display dis,
			ITileSet<TKey, TTileType> tileSet,
			int width, int height,
			Vector tileSize,
			Vector bspCellSize,
			Rand rand,
			TKey[] randomSet)
		{
			this.tileSet = tileSet;
			this.tileSize = tileSize;

			// Allocate tiles
			this.tiles = new TKey[width, height];

			// Fill it with random tiles
			if (randomSet != null)
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						this.tiles[x, y] = randomSet[rand.PickInt32(0, randomSet.Length - 1)];
			}
			else
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						this.tiles[x, y] = tileSet.PickRandomKey(rand);
			}

			// Create the draw tree
			Rect bounds = this.BoundingRect;
			int depth = (int)(Math.Log(bounds.Width / bspCellSize.X, 2) + 0.5) +
				(int)(Math.Log(bounds.Height / bspCellSize.Y, 2) + 0.5);
			this.drawRoot = new TileMapNode<TKey, TTileType>(bounds, depth, tileSize);
			this.fillDrawTree();
			this.prepareStaticRendering(dis);
		}

		public TileMap(
			Display dis,
			ITileSet<TKey, TTileType> tileSet,
			TKey[,] map,
			Vector tileSize,
			Vector bspCellSize)
		{
			this.tileSet = tileSet;
			this.tileSize = tileSize;

			// Copy the specified tiles
			this.tiles = (TKey[,])map.Clone();

			// Create the draw tree
			Rect bounds = this.BoundingRect;
			int depth = (int)(Math.Log(bounds.Width / bspCellSize.X, 2) + 0.5) +
				(int)(Math.Log(bounds.Height / bspCellSize.Y, 2) + 0.5);
			this.drawRoot = new TileMapNode<TKey, TTileType>(bounds, depth, tileSize);
			this.fillDrawTree();
			this.prepareStaticRendering(dis);
		}

		~TileMap()
		{
			Dispose();
		}

		public virtual void Dispose()
		{
			// Only the batches are released; the tile array and draw tree need no disposal.
			foreach (QuadBatch batch in this.batches.Values)
				batch.Dispose();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sets a tile on the grid to a specific type.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <param name="type">
		/// The type to set the specified tile to.
		/// </param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// x, y are out of range for this grid
		/// </exception>
		public virtual void SetTile(int x, int y, TKey type)
		{
			if (x < 0 || x >= this.Width || y < 0 || y >= this.Height)
				throw new ArgumentOutOfRangeException("Tile coordinates (" + x + "," + y +
					") are out of range.");

			// An unchanged type returns early, so the draw tree and batches are touched only on
			// real changes.
			if (!this.tiles[x, y].Equals(type))
			{
				// Update render tree
				Rect replaceArea = new Rect(x * this.tileSize.X, y * this.tileSize.Y,
					this.tileSize.X, this.tileSize.Y);
				// The tree is updated before the array; the array still holds the old key while
				// ReplaceTile runs its remove, insert and replace callbacks.
				this.drawRoot.ReplaceTile(
					replaceArea,
					type,
					this.tileSet,
					this.removeTile,
					this.insertTile,
					this.replaceTile);

				// Update data
				this.tiles[x, y] = type;
			}
		}

		/// <summary>
		/// Set a tile's type.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <param name="type">The type to set the specified tile to.</param>
		public void SetTile(int x, int y, TTileType type)
		{
			TKey key = this.tileSet.KeyOf(type);
			this.SetTile(x, y, key);
		}

		/// <summary>
		/// Draws the tile map to the specified device.
		/// </summary>
		/// <param name="dis">The device to draw this tile map to.</param>
		public virtual void Draw(Display dis)
		{
			Rect displayRect = getDisplayRect(dis);
			// The tree is walked once per texture batch, so each draw call binds one texture and
			// mode.
			foreach (BatchKey key in this.batches.Keys)
				this.drawRoot.Draw(dis, displayRect, key.Texture, key.TextureMode, this.drawRange);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the tiles in this map.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the tile set.</returns>
		public IEnumerator<Tile<TKey, TTileType>> GetEnumerator()
		{
			for (int y = 0; y < this.Height; y++)
				for (int x = 0; x < this.Width; x++)
					yield return this[x, y];
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Retrieves an array of all the currently defined tiles in this map. May
		/// perform a copy, so calling this method frequently is not advised.
		/// </summary>
		/// <returns>An array of all the tiles in this map.</returns>
		public Tile<TKey, TTileType>[,] GetTiles()
		{
			Tile<TKey, TTileType>[,] array = new Tile<TKey, TTileType>[this.Width, this.Height];
			for (int y = 0; y < this.Height; y++)
				for (int x = 0; x < this.Width; x++)
					array[x, y] = this.GetTile(x, y);
			return array;
		}

		public TKey[,] ToArray()
		{
			return (TKey[,])this.tiles.Clone();
		}

		public virtual void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
		{
			// Only the key grid is written; the tile set, tile size and cell size must come back
			// through CreateDeserializer.
			stream.Write(s, tiles, false, false, progressTracker);
		}

		/// <summary>
		/// Gets a tile on the grid.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <returns>A Tile object with the specified tile's type and size information.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// x, y are out of range for this grid
		/// </exception>
		public Tile<TKey, TTileType> GetTile(int x, int y)
		{
			if (!this.Contains(x, y))
				throw new ArgumentOutOfRangeException("Tile indices (" + x + "," + y +
                    ") are out of range.");
			return new Tile<TKey, TTileType>(x, y, this.tileSize, this.tiles[x, y],
				this.tileSet);
		}

		/// <summary>
		/// Determines if this collection contains an element at the specified indices.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		public bool Contains(int x, int y)
		{
			return (x >= 0 && x < this.Width && y >= 0 && y < this.Height);
		}

		/// <summary>
		/// Determines if this collection contains a tile at the specified indices,
		/// and that tile has the specified tile type.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <param name="type">
		/// The tile type to check. The tile type is checked by key.
		/// </param>
		/// <returns>
		/// True if this collection contains a tile at the specified indices, and
		/// that tile has the specified tile type; otherwise, false.
		/// </returns>
		public bool Contains(int x, int y, TKey type)
		{
			return this.Contains(x, y) && this.tiles[x, y].Equals(type);
		}

		/// <summary>
		/// Determines if this collection contains a tile at the specified indices,
		/// and that tile has the specified tile type.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <param name="type">The tile type to check.</param>
		/// <returns>
		/// True if this collection contains a tile at the specified indices, and
		/// that tile has the specified tile type; otherwise, false.
		/// </returns>
		public bool Contains(int x, int y, TTileType type)
		{
			if (this.Contains(x, y))
				return this.tileSet[this.tiles[x, y]].Equals(type);
			else
				return false;
		}

		/// <summary>
		/// Finds the tile(s) of this map exactly matching the given position.
		/// </summary>
		/// <param name="pos">A position in world space which matches tiles in the map.</param>
		/// <returns>The tiles of the map at the given position.</returns>
		public Tile<TKey, TTileType>[] FindAt(IShape pos)
		{
			if (pos is Rect)
			{
				Rect cellRect = (Rect)pos;
				// Only a rect that exactly covers one tile cell matches; any offset or other size
				// returns an empty array.
				if (cellRect.X % this.tileSize.X == 0 && cellRect.Y % this.tileSize.Y == 0 &&
					cellRect.Width == this.tileSize.X && cellRect.Height == this.tileSize.Y)
				{
					// A rect at (64, 32) with 32 by 32 tiles gives column 2, row 1.
					int x = (int)(cellRect.X / tileSize.X);
					int y = (int)(cellRect.Y / tileSize.Y);
					if (this.Contains(x, y))
						return new Tile<TKey, TTileType>[] { this.GetTile(x, y) };
					else
						return new Tile<TKey, TTileType>[0];
				}
				else
				{
					return new Tile<TKey, TTileType>[0];
				}
			}
			else
			{
				return new Tile<TKey, TTileType>[0];
			}
		}

		/// <summary>
		/// Finds every tile of this map which fits into the specified bounds.
		/// 
		/// Tile A is said to fit into B if it has at least one pixel of B intersecting
		/// with its relevant bounds.
		/// </summary>
		/// <param name="area">
		/// The area in which to search for tiles.
		/// </param>
		public Tile<TKey, TTileType>[] FindWithin(IShape area)
		{
			ShapeRelationTester containsOp = delegate(IShape pos, IShape rect)
			{
				return pos.Contains(rect);
			};

			ShapeRelationTester interesectsOp = delegate(IShape pos, IShape rect)
			{
				return pos.IntersectsWith(rect);
			};

			return this.FindWithin(area, containsOp, interesectsOp);
		}

		/// <summary>
		/// Finds every tile of this map which fits into the specified bounds.
		/// </summary>
		/// <param name="area">
		/// The area in which to search for tiles.
		/// </param>
		public Tile<TKey, TTileType>[] FindWithin(IShape area, ShapeRelationTester contains,
			ShapeRelationTester intersects)
		{
			List<Tile<TKey, TTileType>> found = new List<Tile<TKey, TTileType>>();
			IntRect intBounds = new IntRect(0, 0, this.Width, this.Height);
			// The pixel bounds follow the tile bounds, so each halving keeps both rects covering
			// the same cells.
			Rect floatBounds = new Rect(0, 0, this.PixelSize.X, this.PixelSize.Y);
			this.findWithin(area, intBounds, floatBounds, found, contains, intersects);
			return found.ToArray();
		}

		/// <summary>
		/// Finds every tile of this map which contains some shape.
		/// </summary>
		/// <param name="area">
		/// The area to search by.
		/// </param>
		public Tile<TKey, TTileType>[] FindContains(IShape area)
		{
			ShapeRelationTester containedByOp =
				delegate(IShape pos, IShape rect)
				{
					return rect.Contains(pos);
				};

			return this.FindContains(area, containedByOp);
		}

		/// <summary>
		/// Finds every tile of this map which contains some shape.
		/// </summary>
		/// <param name="area">
		/// The area to search by.
		/// </param>
		public Tile<TKey, TTileType>[] FindContains(IShape area,
			ShapeRelationTester containedBy)
		{
            List<Tile<TKey, TTileType>> found = new List<Tile<TKey, TTileType>>();
			IntRect intBounds = new IntRect(0, 0, this.Width, this.Height);
            Rect floatBounds = new Rect(0, 0, this.PixelSize.X, this.PixelSize.Y);
			this.findContains(area, intBounds, floatBounds, found, containedBy);
            return found.ToArray();
		}

		/// <summary>
		/// Finds every tile of this map which intersects with some shape.
		/// </summary>
		/// <param name="area">
		/// The area to search by.
		/// </param>
		public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area)
		{
			ShapeRelationTester intersectsOp =
				delegate(IShape pos, IShape rect)
				{
					return pos.IntersectsWith(rect);
				};

			return this.FindIntersectsWith(area, intersectsOp);
		}

		/// <summary>
		/// Finds every tile of this map which intersects with some shape.
		/// </summary>
		/// <param name="area">
		/// The area to search by.
		/// </param>
		public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area,
			ShapeRelationTester intersects)
		{
            List<Tile<TKey, TTileType>> found = new List<Tile<TKey, TTileType>>();
			IntRect intBounds = new IntRect(0, 0, this.Width, this.Height);
            Rect floatBounds = new Rect(0, 0, this.PixelSize.X, this.PixelSize.Y);
			this.findIntersectsWith(area, intBounds, floatBounds, found, intersects);
            return found.ToArray();
		}

		/// <summary>
		/// Gets a tile on the grid.
		/// </summary>
		/// <param name="x">The index of the tile's column.</param>
		/// <param name="y">The index of the tile's row.</param>
		/// <returns>A Tile object with the specified tile's type and size information.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// x, y are out of range for this grid
		/// </exception>
		public Tile<TKey, TTileType> this[int x, int y]
		{
			get
			{
 				return this.GetTile(x, y);
			}
		}

		/// <summary>
        /// Gets the TileSet defining each tile element in this TileMap.
		/// </summary>
		public ITileSet<TKey, TTileType> TileSet
		{
			get
			{
				return this.tileSet;
			}
		}

		/// <summary>
		/// The pixel size of the tile map.
		/// </summary>
		public Vector PixelSize
		{
			get
			{
				return new Vector(this.Width * this.tileSize.X, this.Height * this.tileSize.Y);
			}
		}

		/// <summary>
		/// The tile width of the tile map.
		/// </summary>
		public int Width
		{
			get { return this.tiles.GetLength(0); }
		}

		/// <summary>
		/// The tile height of the tile map.
		/// </summary>
		public int Height
		{
			get { return this.tiles.GetLength(1); }
		}

		/// <summary>
		/// The preferred width and height of each tile.
		/// </summary>
		public Vector TileSize
		{
			get { return this.tileSize; }
		}

		public Rect BoundingRect
		{
			get
			{
				return new Rect(new System.Drawing.PointF(0, 0), this.PixelSize);
			}
		}

		#region Serialization
		/// <summary>
		/// Carries the settings that Serialize leaves out, which the rebuilt map needs.
		/// </summary>
		public static IGenericDeserializer CreateDeserializer(
			Display dis,
			ITileSet<TKey, TTileType> tileSet,
			Vector tileSize,
			Vector bspCellSize)
		{
			return new TileMapDeserializer<TKey, TTileType>(dis, tileSet, tileSize, bspCellSize);
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// Splits the grid in halves; a part inside the shape adds all its tiles at once, a part
		/// that only touches it is split again, and a part that misses it is dropped.
		/// </summary>
		void findWithin(IShape pos, IntRect cur, Rect curF, List<Tile<TKey, TTileType>> found,
			ShapeRelationTester contains, ShapeRelationTester intersects)
		{
			// If Bounds contains boundingShape, it searches the area defined by Bounds
			if (contains(pos, curF))
			{
				for (int y = cur.Top; y < cur.Bottom; y++)
					for (int x = cur.Left; x < cur.Right; x++)
						found.Add(this.GetTile(x, y));
			}
			else
			{
				if (intersects(pos, curF))
				{
					// The width is halved down to a single column before rows are split, so the
					// last parts are single tiles.
					if (cur.Width > 1)
					{
						// Search left half of boundingRect
						IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
						Rect leftF = new Rect(curF.X, curF.Y,
							left.Width * this.tileSize.X, curF.Height);
						this.findWithin(pos, left, leftF, found, contains, intersects);

						// Search right half of boundingRect
						IntRect right = new IntRect(left.Right, cur.Y,
							cur.Width - left.Width, cur.Height);
						// The right rect starts at the tile index times the tile width, not at the
						// left rect's end, so float error cannot build up.
						Rect rightF = new Rect(right.X * this.tileSize.X, curF.Y,
							right.Width * this.tileSize.X, curF.Height);
						this.findWithin(pos, right, rightF, found, contains, intersects);
					}
					else if (cur.Height > 1)
					{
						// Search top half of boundingRect
						IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
						Rect topF = new Rect(curF.X, curF.Y,
							curF.Width, top.Height * this.tileSize.Y);
						this.findWithin(pos, top, topF, found, contains, intersects);

						// Search bottom half of boundingRect
						IntRect bottom = new IntRect(cur.X, top.Bottom,
							cur.Width, cur.Height - top.Height);
						Rect bottomF = new Rect(curF.X, bottom.Y * this.tileSize.Y,
							curF.Width, bottom.Height * this.tileSize.Y);
						this.findWithin(pos, bottom, bottomF, found, contains, intersects);
					}
				}
			}
		}

		void findContains(IShape pos, IntRect cur, Rect curF, List<Tile<TKey, TTileType>> found,
			ShapeRelationTester containedBy)
		{
			// If Bounds contains boundingShape, it searches the area defined by Bounds
			if (containedBy(pos, curF))
			{
				if (cur.Width > 1)
				{
					// Search left half of boundingRect
					IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
					Rect leftF = new Rect(curF.X, curF.Y,
						left.Width * this.tileSize.X, curF.Height);
					this.findContains(pos, left, leftF, found, containedBy);

					// Search right half of boundingRect
					IntRect right = new IntRect(left.Right, cur.Y,
						cur.Width - left.Width, cur.Height);
					Rect rightF = new Rect(right.X * this.tileSize.X, curF.Y,
						right.Width * this.tileSize.X, curF.Height);
					this.findContains(pos, right, rightF, found, containedBy);
				}
				else if (cur.Height > 1)
				{
					// Search top half of boundingRect
					IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
					Rect topF = new Rect(curF.X, curF.Y,
						curF.Width, top.Height * this.tileSize.Y);
					this.findContains(pos, top, topF, found, containedBy);

					// Search bottom half of boundingRect
					IntRect bottom = new IntRect(cur.X, top.Bottom,
						cur.Width, cur.Height - top.Height);
					Rect bottomF = new Rect(curF.X, bottom.Y * this.tileSize.Y,
						curF.Width, bottom.Height * this.tileSize.Y);
					this.findContains(pos, bottom, bottomF, found, containedBy);
				}
				else
				{
					// Single tile left, which contains the shape
					found.Add(this.GetTile(cur.X, cur.Y));
				}
			}
		}

		void findIntersectsWith(IShape pos, IntRect cur, Rect curF, List<Tile<TKey, TTileType>> found,
			ShapeRelationTester intersects)
		{
			// If Bounds intersects boundingShape, it searches the area defined by Bounds
			if (intersects(pos, curF))
			{
				if (cur.Width > 1)
				{
					// Search left half of boundingRect
					IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
					Rect leftF = new Rect(curF.X, curF.Y,
						left.Width * this.tileSize.X, curF.Height);
					this.findIntersectsWith(pos, left, leftF, found, intersects);

					// Search right half of boundingRect
					IntRect right = new IntRect(left.Right, cur.Y,
						cur.Width - left.Width, cur.Height);
					Rect rightF = new Rect(right.X * this.tileSize.X, curF.Y,
						right.Width * this.tileSize.X, curF.Height);
					this.findIntersectsWith(pos, right, rightF, found, intersects);
				}
				else if (cur.Height > 1)
				{
					// Search top half of boundingRect
					IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
					Rect topF = new Rect(curF.X, curF.Y,
						curF.Width, top.Height * this.tileSize.Y);
					this.findIntersectsWith(pos, top, topF, found, intersects);

					// Search bottom half of boundingRect
					IntRect bottom = new IntRect(cur.X, top.Bottom,
						cur.Width, cur.Height - top.Height);
					Rect bottomF = new Rect(curF.X, bottom.Y * this.tileSize.Y,
						curF.Width, bottom.Height * this.tileSize.Y);
					this.findIntersectsWith(pos, bottom, bottomF, found, intersects);
				}
				else
				{
					// Treat as single point, which is intersected
					found.Add(this.GetTile(cur.X, cur.Y));
				}
			}
		}

		void fillDrawTree()
		{
			for (int y = 0; y < this.Height; y++)
				for (int x = 0; x < this.Width; x++)
				{
					Rect bounds = new Rect(x * this.tileSize.X, y * this.tileSize.Y,
						this.tileSize.X, this.tileSize.Y);
					// The tree keeps its own copy of each key, so changes to tiles must also go
					// through ReplaceTile.
					NodeTile<TKey> nodeInfo = new NodeTile<TKey>(bounds, this.tiles[x, y]);
					this.drawRoot.AddTile(nodeInfo);
				}
		}
		#region Preparing static rendering
		void prepareStaticRendering(Display dis)
		{
			this.prepareBatches(dis);

			// Prepare for rendering and update batches
			this.drawRoot.PrepareForRendering(this.prepareTile, this.tileSet);
			Dictionary<BatchKey, int> next = new Dictionary<BatchKey, int>();
			foreach (BatchKey key in this.batches.Keys)
				next.Add(key, 0);
			this.drawRoot.AddEmptyRanges(next);
		}

		void prepareBatches(Display dis)
		{
			foreach (TTileType tileType in this.tileSet)
			{
				BatchKey key = new BatchKey(tileType.Texture, tileType.TextureMode);
				// Tile types that share a texture and mode share one batch.
				if (!this.batches.ContainsKey(key))
					this.batches.Add(key, new QuadBatch(dis));
			}
		}

		/// <summary>
		/// Returns the index of the quad in its batch, which the tree keeps so it can later remove,
		/// insert or replace that quad.
		/// </summary>
		int prepareTile(TileDrawInfo drawInfo)
		{
			QuadBatch batch = this.batches[new BatchKey(drawInfo.Texture, drawInfo.TextureMode)];
			return batch.Add(drawInfo.Quad);
		}

		void removeTile(Texture tex, TextureMode tMode, int index)
		{
			QuadBatch batch = this.batches[new BatchKey(tex, tMode)];
			batch.RemoveAt(index);
		}

		void insertTile(int index, TileDrawInfo drawInfo)
		{
			QuadBatch batch = this.batches[new BatchKey(drawInfo.Texture, drawInfo.TextureMode)];
			batch.Insert(index, drawInfo.Quad);
		}

		void replaceTile(int index, TileDrawInfo drawInfo)
		{
			QuadBatch batch = this.batches[new BatchKey(drawInfo.Texture, drawInfo.TextureMode)];
			batch[index] = drawInfo.Quad;
		}
		#endregion

		void drawRange(Display dis, Texture tex, TextureMode tMode, int low, int high)
		{
			BatchKey key = new BatchKey(tex, tMode);
			QuadBatch batch = this.batches[key];
			dis.State.Texture = tex;
			dis.State.TextureMode = tMode;
			// The third argument is high - low + 1, the count that QuadBatch.Draw takes; for low 3
			// and high 5 it passes 3.
			batch.Draw(dis, low, high - low + 1);
		}

		static Rect getDisplayRect(Display dis)
		{
			// Maps the four screen corners into world space and bounds them, so a rotated or
			// scaled view still covers the whole screen.
			Vector size = (Vector)dis.ScreenSize;
			Vector pt0 = (Vector)dis.UntransformVector(new Vector(0, 0));
			Vector pt1 = (Vector)dis.UntransformVector(new Vector(size.X, 0));
			Vector pt2 = (Vector)dis.UntransformVector(new Vector(0, size.Y));
			Vector pt3 = (Vector)dis.UntransformVector(new Vector(size.X, size.Y));
			return Rect.BoundPoints(new Vector[] { pt0, pt1, pt2, pt3 });
		}
		#endregion
	}

	struct BatchKey
	{
		public Texture Texture;
		public TextureMode TextureMode;

		public BatchKey(Texture texture, TextureMode textureMode)
		{
			this.Texture = texture;
			this.TextureMode = textureMode;
		}

		public override bool Equals(object obj)
		{
			if (obj is BatchKey)
			{
				BatchKey other = (BatchKey)obj;
				// Textures compare with ==, so two batch keys match only when both use the same
				// texture and the same mode.
				return this.Texture == other.Texture && this.TextureMode == other.TextureMode;
			}
			else
				return false;
		}

		public override int GetHashCode()
		{
			// A null texture hashes as 0, so keys without a texture can still be used in the
			// dictionary.
			return (this.Texture != null ? this.Texture.GetHashCode() : 0) ^
				this.TextureMode.GetHashCode();
		}
	}

	class TileMapDeserializer<TKey, TTileType> : IGenericDeserializer
		where TKey : struct
		where TTileType : ITileType
	{
		Display dis;
		ITileSet<TKey, TTileType> tileSet;
		Vector tileSize;
		Vector bspCellSize;

		public TileMapDeserializer(Display dis, ITileSet<TKey, TTileType> tileSet,
			Vector tileSize, Vector bspCellSize)
		{
			this.dis = dis;
			this.tileSet = tileSet;
			this.tileSize = tileSize;
			this.bspCellSize = bspCellSize;
		}

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type == typeof(TileMap<TKey, TTileType>);
		}

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			// The stream must hold a TKey[,] written by TileMap.Serialize; the map's size comes
			// from that array.
			TKey[,] tiles = (TKey[,])stream.Read(s, typeof(TKey[,]));
			return new TileMap<TKey, TTileType>(this.dis, this.tileSet, tiles, this.tileSize, this.bspCellSize);
		}
	}
}
