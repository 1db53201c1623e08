/*
 * Joins a dictionary with a collection of MapEntry pairs, redeclaring Keys and Values.
 */
using System.Collections.Generic;

namespace Ixmeno.Collections {
	public interface IMap<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<MapEntry<TKey, TValue>>, IEnumerable<MapEntry<TKey, TValue>> {
		ICollection<TKey> Keys { get; }
		ICollection<TValue> Values { get; }
	}
}
