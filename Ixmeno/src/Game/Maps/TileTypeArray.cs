/*
 * Wraps an array of tile types as a tile set keyed by array index. The constructor and ToArray
 * both copy the array, so later changes to either array do not reach the stored types. The
 * implicit conversions let a plain array and this class stand in for each other, with a copy each
 * way.
 */
using System; using System.Collections.Generic; using System.Linq;
using Ixmeno.Serialization;
using DorsaTor;

namespace Ixmeno.Game.Maps
{
    [AutoSerializable, DeserializeOnce]
    public class TileTypeArray<T> : ITileSet<int, T>
        where T : TileType
    {
        [Alias(""), Serial]
        private T[] types;

        public TileTypeArray(T[] types) { this.types = (T[])types.Clone(); }

        public override int GetHashCode() { return AutoHasher.HashArray(types); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public IEnumerator<T> GetEnumerator() { foreach (var t in types) yield return t; }

        int ITileSet<int, T>.KeyOf(T type) { return IndexOf(type); }

        /// <summary>
        /// Returns -1 when the type is not in the array, matching elements with their Equals
        /// method.
        /// </summary>
        public int IndexOf(T type) { return Array.IndexOf(types, type); }

        int ITileSet<int, T>.PickRandomKey(Rand rand) { return PickRandomIndex(rand); }

        public int PickRandomIndex(Rand rand) { return rand.PickInt32(0, Length - 1); }

        public T[] ToArray() { return (T[])types.Clone(); }

        public T this[int index] { get { return types[index]; } }

        int ITileSet<int, T>.Count { get { return Length; } }

        public int Length { get { return types.Length; } }

        public static implicit operator TileTypeArray<T>(T[] types) { return new TileTypeArray<T>(types); }
        public static implicit operator T[](TileTypeArray<T> tta) { return tta.ToArray(); }
    }
}
