/*
 * Holds general tile types keyed by integers and exposes them both as general types and as the
 * unambiguous types each one yields for situation codes 0 through 255. Three constructors build
 * the set from binary, XML or tree data, and matching Serialize overloads write it back. Every
 * constructor fills dict, keys and types together and then computes unambiguousCount. A TypeKey
 * addresses one unambiguous type as general key, situation code and index within that code's list,
 * and KeyOf and the TypeKey indexer convert in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using System.Collections;

namespace Ixmeno.Game.Maps.Terrain
{
	/// <summary>
	/// A collection of <see cref="TileType"/>s indexed by an integer key.
	/// </summary>
	[DeserializeOnce]
	public class TileSet<T> : ITileSet<TypeKey, UnambiguousType<T>>, IGenericSerializable, IXmlSerializable, ITreeSerializable where T : GeneralType<T>
	{
		/// <summary>
		/// dict gives key lookup; keys and types are parallel arrays in input order, so keys[i] is
		/// the key of types[i].
		/// </summary>
		private Dictionary<int, T> dict;
		private int[]              keys;
		private T[]                types;

		/// <summary>
		/// Cached total of unambiguous types over all general types and all 256 situation codes,
		/// computed once at construction.
		/// </summary>
		private int                unambiguousCount;

		public TileSet(KeyValuePair<int, T>[] types)
		{
			this.dict = new Dictionary<int, T>(types.Length);
			foreach (KeyValuePair<int, T> pair in types)
			{
				// Dictionary.Add throws on a repeated key, so binary input with duplicate keys
				// fails here.
				this.dict.Add(pair.Key, pair.Value);
			}

			this.keys = new int[types.Length];
			this.types = new T[types.Length];
			// Key Bank
			for (int i = 0; i < types.Length; i++)
			{
				this.keys[i] = types[i].Key;
				this.types[i] = types[i].Value;
			}

			this.calcUnambiguousCount();
		}

		/// <summary>
		/// The binary form is the key/value pair array that the binary Serialize writes.
		/// </summary>
		public TileSet(Serializer s, SerialReader stream, ProgressTracker progressTracker) :
			this(s.GenericDeserialize<KeyValuePair<int, T>[]>(stream))
		{
		}
		public TileSet(Serializer s, XmlNode node, ProgressTracker progressTracker)
		{
			this.types = new T[node.ChildNodes.Count];
			this.keys = new int[node.ChildNodes.Count];
			this.dict = new Dictionary<int, T>(node.ChildNodes.Count);
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{
				int key;
				if (node.ChildNodes[i].SelectSingleNode("Key") != null)
				{
					key = s.XmlDeserialize<int>(node.ChildNodes[i].SelectSingleNode("Key"));
				}
				else
				{
					// Without a Key child the key is the hash of the element's local name, so two
					// elements with the same name collide and are rejected below.
					key = node.ChildNodes[i].LocalName.GetHashCode();
				}
				// Checked before deserializing the type; keys is filled only up to i - 1, so
				// IndexOf finds the earlier element with this key.
				if (this.dict.ContainsKey(key))
				{
					throw new DeserializeException(
						"GeneralType at index \"" + i + "\" has the same key as GeneralType at index \"" + Array.IndexOf(this.keys, key) + "\".");
				}

				this.types[i] = s.XmlDeserialize<T>(node.ChildNodes[i]);
				this.keys[i] = key;
				this.dict.Add(this.keys[i], this.types[i]);
			}

			this.calcUnambiguousCount();
		}
		public TileSet(Serializer s, INode node, ProgressTracker progressTracker)
		{
			if (node is Parent)
			{
				Parent p = node as Parent;
				this.types = new T[p.Count];
				this.keys = new int[p.Count];
				this.dict = new Dictionary<int, T>(p.Count);
				for (int i = 0; i < p.Count; i++)
				{
					int key;
					// Key priority: an explicit Key entry in a Group, else the name hash for
					// grouped nodes, else the position i.
					if (p[i] is Group && (p[i] as Group).Contains("Key"))
					{
						key = s.TreeDeserialize<int>((p[i] as Group)["Key"]);
					}
					else if (p[i] is IGroupedNode)
					{
						key = p[i].Name.GetHashCode();
					}
					else
					{
						key = i;
					}
					if (this.dict.ContainsKey(key))
					{
						throw new DeserializeException(
							"GeneralType at path \"" + p[i].FullPath + "\" has the same key as GeneralType at path \"" + p[Array.IndexOf(this.keys, key)].FullPath + "\".");
					}

					this.types[i] = s.TreeDeserialize<T>(p[i]);
					this.keys[i] = key;
					this.dict.Add(this.keys[i], this.types[i]);
				}
				this.calcUnambiguousCount();
			}
			else
			{
				// Only a Parent node can hold the list of types.
				throw new DeserializeException("Unable to deserialize a TileSet from node at path \"" + node.FullPath + "\".");
			}
		}

		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
		{
			KeyValuePair<int, T>[] array = new KeyValuePair<int, T>[this.types.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = new KeyValuePair<int, T>(this.keys[i], this.types[i]);
			}
			s.GenericSerialize(stream, array);
		}
		public void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker)
		{
			// The Key of types[i] is then added to the i-th child of node, on the assumption that
			// the children were written in array order.
			s.XmlSerialize(node, this.types);
			for (int i = 0; i < this.types.Length; i++)
			{
				s.XmlSerialize(node.ChildNodes[i], "Key", this.keys[i]);
			}
		}
		public void Serialize(Serializer s, INode node, ProgressTracker progressTracker)
		{
			// Each list entry gets the type and a Key entry, which the tree constructor reads back
			// as the key when the entry is a Group.
			List n = List.Replace(node, this.types.Length);
			for (int i = 0; i < this.types.Length; i++)
			{
				s.TreeSerialize(n[i], this.types[i]);
				s.TreeSerialize(n[i], "Key", this.keys[i]);
			}
		}

		public override int GetHashCode()
		{
			return DorsaTor.AutoHasher.HashArray(this.keys) ^ DorsaTor.AutoHasher.HashArray(this.types);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<T> GetEnumerator()
		{
			foreach (T type in this.types)
			{
				yield return type;
			}
		}
		IEnumerator<UnambiguousType<T>> IEnumerable<UnambiguousType<T>>.GetEnumerator()
		{
			foreach (T type in this.types)
			{
				// Covers every situation code a TypeKey's byte field can hold, in the same 0 to
				// 255 range that calcUnambiguousCount sums over.
				for (int situationCode = 0; situationCode < 256; situationCode++)
				{
					foreach (UnambiguousType<T> unamType in type.GetUnambiguousTypes(situationCode))
					{
						yield return unamType;
					}
				}
			}
		}

		public int KeyOf(T type)
		{
			for (int i = 0; i < this.types.Length; i++)
			{
				// Linear search; the first matching entry's key is returned.
				if (this.types[i] == type)
				{
					return this.keys[i];
				}
			}
			throw new KeyNotFoundException("The specified TileType does not exist in the specified table.");
		}
		public int KeyOf(int index)
		{
			return this.keys[index];
		}
		public TypeKey KeyOf(UnambiguousType<T> type)
		{
			// For example, a type whose general type has key 7, with situation code 3, at position
			// 2 in that code's list gives TypeKey(7, 3, 2).
			return new TypeKey(this.KeyOf(type.GeneralType), (byte)type.SituationCodeInt, (byte)type.GeneralType.GetUnambiguousTypes(type.SituationCodeInt).IndexOf(type));
		}

		public int PickRandomGeneralKey(DorsaTor.Rand rand)
		{
			return this.keys[rand.PickInt32(0, this.keys.Length - 1)];
		}
		TypeKey ITileSet<TypeKey, UnambiguousType<T>>.PickRandomKey(DorsaTor.Rand rand)
		{
			return this.PickRandomUnambiguousKey(rand);
		}
		public TypeKey PickRandomUnambiguousKey(DorsaTor.Rand rand)
		{
			// The choice happens in two stages, a general key and then a situation code, so it is
			// not weighted by how many unambiguous types each general type has.
			int key = this.PickRandomGeneralKey(rand);
			T type = this[key];
			int situationCode = rand.PickInt32(0, 255);
			return this.KeyOf(type.GetRandomUnambiguousType(situationCode, rand));
		}

		public T GetAtIndex(int index)
		{
			return this.types[index];
		}
		public T this[int key]
		{
			// The Dictionary indexer throws KeyNotFoundException for an unknown key.
			get { return this.dict[key]; }
		}
		public UnambiguousType<T> this[TypeKey key]
		{
			get
			{
				GeneralType<T> type = this[key.GeneralType];
				// Reverses KeyOf(UnambiguousType): the general key, then the situation code, then
				// the index in that list.
				return type.GetUnambiguousTypes(key.Situation)[key.Index];
			}
		}

		public int GeneralCount
		{
			get { return this.types.Length; }
		}
		int ITileSet<TypeKey, UnambiguousType<T>>.Count
		{
			// The interface count is the unambiguous total, not GeneralCount.
			get { return this.UnambiguousCount; }
		}
		public int UnambiguousCount
		{
			get { return this.unambiguousCount; }
		}
		private void calcUnambiguousCount()
		{
			this.unambiguousCount = 0;
			// Iterates the general types through the public enumerator, so types must already be
			// filled when this runs.
			foreach (GeneralType<T> type in this)
			{
				for(int i = 0; i<256; i++)
				{
					this.unambiguousCount += type.GetUnambiguousTypes(i).Count;
				}
			}
		}
	}
}
