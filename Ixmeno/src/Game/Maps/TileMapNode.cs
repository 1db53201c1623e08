using System;
using System.Collections.Generic;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;

namespace Ixmeno.Game.Maps
{
    // Represents a single node in a tile map binary tree.
    internal class TileMapNode<TKey, TTileType> where TKey : struct where TTileType : ITileType
    {
        /// <summary>
        /// If the query covers at least this fraction of a node's area, the node's whole batch
        /// range is drawn in one call instead of descending. For a 100x100 node, an 80x90 overlap
        /// gives 0.72 and draws the whole node.
        /// </summary>
        private const float drawParentThreshold = 0.7f; // Area.

        // Represent part of a batch drawing operations.
        private struct DrawIndices
        {
            /// <summary>
            /// Inclusive range of draw indices for one batch key within this node's subtree.
            /// </summary>
            public int Low, High;
        }

        private Rect region;
        private List<NodeTile<TKey>> tiles = new List<NodeTile<TKey>>();
        private Dictionary<BatchKey, DrawIndices> drawIndices = new Dictionary<BatchKey, DrawIndices>();
        private TileMapNode<TKey, TTileType> child1, child2;
        /// <summary>
        /// Levels remaining below this node; 0 is a leaf, and only leaves hold tiles.
        /// </summary>
        private int level;

        /// <summary>
        /// Creates a new tile map node.
        /// </summary>
        public TileMapNode(Rect region, int numLevels, Vector tileSize)
        {
            this.region = region;
            level = numLevels;

            // Construct children if possible.
            if (numLevels > 0)
            {
                double sp;

                // Splits the longer side (height on a tie) at a whole-tile boundary. For 7 tiles
                // of 32 starting at top 0, 7/2 truncates to 3, so sp is 96: child1 gets 3 rows and
                // child2 gets 4. A region one tile high gives child1 zero height.
                if (region.Height >= region.Width)
                {
                    sp = region.Top + (int)(region.Height / tileSize.Y / 2) * tileSize.Y;
                    child1 = new TileMapNode<TKey, TTileType>(Rect.FromLTRB(region.Left, region.Top, region.Right, sp), numLevels - 1, tileSize);
                    child2 = new TileMapNode<TKey, TTileType>(Rect.FromLTRB(region.Left, sp, region.Right, region.Bottom), numLevels - 1, tileSize);
                }
                else
                {
                    sp = region.Left + (int)(region.Width / tileSize.X / 2) * tileSize.X;
                    child1 = new TileMapNode<TKey, TTileType>(Rect.FromLTRB(region.Left, region.Top, sp, region.Bottom), numLevels - 1, tileSize);
                    child2 = new TileMapNode<TKey, TTileType>(Rect.FromLTRB(sp, region.Top, region.Right, region.Bottom), numLevels - 1, tileSize);
                }
            }
        }

        /// <summary>
        /// Adds a tile to the tilemap.
        /// </summary>
        public void AddTile(NodeTile<TKey> t)
        {
            if (level > 0)
            {
                // Any tile child1 doesn't contain goes to child2 without checking that child2
                // contains it.
                if (child1.region.Contains(t.Position))
                    child1.AddTile(t);
                else
                    child2.AddTile(t);
            }
            else
                tiles.Add(t);
        }

        /// <summary>
        /// Replaces the tile at the given position with the specified subtype.
        /// </summary>
        public void ReplaceTile(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet,
            RemoveTileCallback remove, InsertTileCallback insert, ReplaceTileCallback replace)
        {
            replaceTile(pos, type, tileSet, remove, insert, replace);
        }

        /// <summary>
        /// Initializes the tilemap for rendering.
        /// </summary>
        public void PrepareForRendering(PrepareTileCallback callback, ITileSet<TKey, TTileType> tileSet)
        {
            if (level == 0)
            {
                foreach (var tile in tiles)
                {
                    // Add this tile.
                    var drawInfo = tileSet[tile.Type].MakeDrawInfo(tile.Position);
                    // The callback returns this tile's draw index; each batch key's indices must
                    // be consecutive in preparation order, or the check below throws.
                    int index = callback(drawInfo);
                    var key = new BatchKey(drawInfo.Texture, drawInfo.TextureMode);

                    // Check for an existing draw range.
                    if (drawIndices.ContainsKey(key))
                    {
                        var indices = drawIndices[key];

                        if (indices.High + 1 != index)
                            throw new Exception("Internal error: unexpected tile draw indices.");

                        indices.High = index;
                        drawIndices[key] = indices;
                    }
                    else
                    {
                        var indices = new DrawIndices();
                        indices.Low = index;
                        indices.High = index;
                        drawIndices.Add(key, indices);
                    }
                }
            }
            else
            {
                // child1 is prepared before child2, so child1's range for a key always comes right
                // before child2's and the two can be merged.
                child1.PrepareForRendering(callback, tileSet);
                child2.PrepareForRendering(callback, tileSet);

                foreach (var drawIndex in child1.drawIndices)
                {
                    var key = drawIndex.Key;
                    var indices = drawIndex.Value;
                    // Add throws on a key already present, so the tree is prepared only once.
                    drawIndices.Add(key, indices);
                }

                foreach (var drawIndex in child2.drawIndices)
                {
                    var key = drawIndex.Key;
                    var indices = drawIndex.Value;

                    if (drawIndices.ContainsKey(key))
                    {
                        var currentIndices = drawIndices[key];

                        if (currentIndices.High + 1 != indices.Low)
                            throw new Exception("Internal error: unexpected tile draw indices.");

                        currentIndices.High = indices.High;
                        drawIndices[key] = currentIndices;
                    }
                    else
                    {
                        drawIndices.Add(key, indices);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every node a range for every batch key, an empty one (High = Low - 1) placed
        /// where that key's next tile would go, so a tile of any type can be put in any node.
        /// next holds, for each key, the draw index after the tiles of the nodes before this one.
        /// </summary>
        public void AddEmptyRanges(Dictionary<BatchKey, int> next)
        {
            foreach (var key in new List<BatchKey>(next.Keys))
                if (!drawIndices.ContainsKey(key))
                    drawIndices.Add(key, new DrawIndices { Low = next[key], High = next[key] - 1 });
            if (level > 0)
            {
                child1.AddEmptyRanges(next);
                child2.AddEmptyRanges(next);
            }
            else
                foreach (var drawIndex in drawIndices)
                    next[drawIndex.Key] = drawIndex.Value.High + 1;
        }

        /// <summary>
        /// Draws the tilemap.
        /// </summary>
        public void Draw(Display dis, Rect region, Texture tex, TextureMode tMode,
            DrawRangeCallback callback)
        {
            // Batches are keyed by texture and mode; a node with no range for the key draws
            // nothing below it.
            var key = new BatchKey(tex, tMode);

            // Draw if we intersect with the tile set.
            if (drawIndices.ContainsKey(key))
            {
                var indices = drawIndices[key];

                // If this is a leaf and it intersects, draw it.
                if (level == 0)
                    callback(dis, tex, tMode, indices.Low, indices.High);

                // Otherwise, we're an inner node.
                else
                {
                    // First check whether our intersection ratio is greater
                    // than the threshold.
                    var intersection = region.FindIntersection(this.region);
                    // region is the query area and this.region is the node's own.
                    if (intersection != null && intersection.Value.Area / this.region.Area >= drawParentThreshold)
                        callback(dis, tex, tMode, indices.Low, indices.High);

                    // Otherwise, just directly test the child tiles.
                    else
                    {
                        if (child1.region.IntersectsWith(region))
                            child1.Draw(dis, region, tex, tMode, callback);

                        if (child2.region.IntersectsWith(region))
                            child2.Draw(dis, region, tex, tMode, callback);
                    }
                }
            }
        }

        // Replaces a tile at the given position with the specified tile type. Returns null if the
        // batch key wasn't replaced, or the key that the original tile used if it was replaced.
        private BatchKey? replaceTile(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet,
            RemoveTileCallback remove, InsertTileCallback insert, ReplaceTileCallback replace)
        {
            // Forward the operation.
            if (level > 0)
            {
                // The new type's batch key must already have a range at every level down to the
                // leaf, or the dictionary lookups throw KeyNotFoundException.
                if (child1.region.Contains(pos))
                {
                    var key = child1.replaceTile(pos, type, tileSet, remove, insert, replace);

                    // If there was a replacement, update our indices.
                    if (key != null)
                    {
                        // Update the originating batch.
                        var newKey = new BatchKey(tileSet[type].Texture, tileSet[type].TextureMode);

                        var oldDrawIndices = drawIndices[key.Value];
                        oldDrawIndices.High--;
                        drawIndices[key.Value] = oldDrawIndices;

                        var newDrawIndices = drawIndices[newKey];
                        newDrawIndices.High++;
                        drawIndices[newKey] = newDrawIndices;

                        // Update every batch above the original.
                        child2.adjustIndices(key.Value, newKey);
                    }

                    return key;
                }

                else
                {
                    // Nothing in this node follows child2, so only this node's own ranges change;
                    // ancestors shift later siblings when the key is returned.
                    var key = child2.replaceTile(pos, type, tileSet, remove, insert, replace);

                    if (key != null)
                    {
                        // Update the originating batch.
                        var newKey = new BatchKey(tileSet[type].Texture, tileSet[type].TextureMode);

                        var oldDrawIndices = drawIndices[key.Value];
                        oldDrawIndices.High--;
                        drawIndices[key.Value] = oldDrawIndices;

                        var newDrawIndices = drawIndices[newKey];
                        newDrawIndices.High++;
                        drawIndices[newKey] = newDrawIndices;
                    }

                    return key;
                }
            }

            // Perform the operation.
            int tileIndex = getTileIndex(pos);
            var t = tiles[tileIndex];

            // Check if the types are different.
            if (!t.Type.Equals(type))
            {
                var oldTileType = tileSet[t.Type];
                var newTileType = tileSet[type];

                // If different batches, recompute draw ranges for both batches.
                if (oldTileType.Texture != newTileType.Texture || oldTileType.TextureMode != newTileType.TextureMode)
                {
                    // Update original tile's batch.
                    var oldBatchKey = new BatchKey(oldTileType.Texture, oldTileType.TextureMode);
                    var oldDrawIndices = drawIndices[oldBatchKey];

                    // Draw index is the batch's Low plus the number of earlier same-batch tiles
                    // in this leaf. With Low 40 and two earlier matches, it is 42. It is computed
                    // before RemoveAt so the offset still counts the list as drawn.
                    int oldTileIndex = oldDrawIndices.Low + getBatchIndexOffset(tileIndex, tileSet);
                    remove(oldTileType.Texture, oldTileType.TextureMode, oldTileIndex);
                    tiles.RemoveAt(tileIndex);

                    oldDrawIndices.High--;
                    drawIndices[oldBatchKey] = oldDrawIndices;

                    // Update new tile's batch.
                    var newBatchKey = new BatchKey(newTileType.Texture, newTileType.TextureMode);
                    var newDrawIndices = drawIndices[newBatchKey];
                    // The new draw goes right after the batch's last index, and the tile goes to
                    // the end of the list. The list order then still matches draw order for
                    // getBatchIndexOffset.
                    insert(newDrawIndices.High + 1, newTileType.MakeDrawInfo(pos));
                    tiles.Add(new NodeTile<TKey>(pos, type));

                    newDrawIndices.High++;
                    drawIndices[newBatchKey] = newDrawIndices;

                    // Returning the old key tells ancestors to shift later ranges.
                    return oldBatchKey;
                }

                // Else, just replace the old tile with the new one.
                else
                {
                    var oldBatchKey = new BatchKey(tileSet[t.Type].Texture, tileSet[t.Type].TextureMode);
                    var oldDrawIndices = drawIndices[oldBatchKey];
                    // Same batch: the draw is swapped in place and no range changes.
                    replace(oldDrawIndices.Low + getBatchIndexOffset(tileIndex, tileSet), newTileType.MakeDrawInfo(pos));
                    tiles[tileIndex] = new NodeTile<TKey>(pos, type);
                }
            }

            // Also reached when the type is unchanged, so nothing is altered.
            return null;
        }

        // Adjusts indices from batchOldIndex to batchNewIndex. This function exists to deal
        // with texture changes that effect every batch, and is very slow.
        private void adjustIndices(BatchKey oldKey, BatchKey newKey)
        {
            // If not a leaf, forward to children first.
            if (level > 0)
            {
                // Walks the whole subtree; every node, including leaves, must hold ranges for both
                // keys or the lookup throws.
                child1.adjustIndices(oldKey, newKey);
                child2.adjustIndices(oldKey, newKey);
            }

            // Perform the operation.
            var oldIndices = drawIndices[oldKey];
            oldIndices.Low--;
            oldIndices.High--;
            drawIndices[oldKey] = oldIndices;

            var newIndices = drawIndices[newKey];
            newIndices.Low++;
            newIndices.High++;
            drawIndices[newKey] = newIndices;
        }

        // Gets the tile at the given position.
        private int getTileIndex(Rect pos)
        {
            for (int i = 0; i < tiles.Count; i++)
                if (tiles[i].Position == pos)
                    return i;

            throw new KeyNotFoundException("No tile at the specified position exists.");
        }

        // Gets the number of tiles following the given index that
        // use the same batch ID.
        private int getBatchIndexOffset(int tileIndex, ITileSet<TKey, TTileType> tileSet)
        {
            var t = tiles[tileIndex];
            int offset = 0;
            // Counts only tiles before tileIndex that share its texture.
            for (int i = 0; i < tileIndex; i++)
            {
                var checkTile = tiles[i];
                if (tileSet[checkTile.Type].Texture == tileSet[t.Type].Texture && tileSet[checkTile.Type].TextureMode == tileSet[t.Type].TextureMode)
                    offset++;
            }
            return offset;
        }
    }

    //Represents a tile position on a map.
    internal struct NodeTile<TKey> where TKey : struct
    {
        private Rect pos;
        private TKey type;

        public NodeTile(Rect pos, TKey type)
        {
            this.pos = pos;
            this.type = type;
        }

        /// <summary>
        /// Gets the tile's position.
        /// </summary>
        public Rect Position { get { return pos; } }

        /// <summary>
        /// Gets the tile's sub-type.
        /// </summary>
        public TKey Type { get { return type; } }
    }
}
