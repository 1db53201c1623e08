/*
 * Holds one key and value behind read-only properties and converts implicitly to and from
 * KeyValuePair, so pair-based code can pass entries either way. The serialization attributes bind
 * the private fields to the names Key and Value.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Serialization;

namespace Ixmeno.Collections
{
    /// <summary>
    /// A struct which contains a key-value pair, but actually has public
    /// getter methods!
    /// </summary>
    [Serializable]
    [AutoSerializable]
    public struct MapEntry<TKey, TValue>
    {
        public MapEntry(TKey key, TValue value)
        {
            this.key = key;
            this.value = value;
        }
        [Serial, Alias("Key")]
        private TKey key;
        [Serial, Alias("Value")]
        private TValue value;
        public TKey Key { get { return key; } }
        public TValue Value { get { return value; } }
        public override string ToString()
        {
            // Converts to KeyValuePair first, so the text matches the standard pair format.
            return ((KeyValuePair<TKey, TValue>)this).ToString();
        }
        public static implicit operator MapEntry<TKey, TValue>(KeyValuePair<TKey, TValue> kvp)
        {
            return new MapEntry<TKey, TValue>(kvp.Key, kvp.Value);
        }
        public static implicit operator KeyValuePair<TKey, TValue>(MapEntry<TKey, TValue> me)
        {
            return new KeyValuePair<TKey, TValue>(me.key, me.value);
        }
    }
}
