/*
 * Holds tile types under integer keys, with a dictionary for key lookup and two parallel arrays
 * that keep entry order for access by position, enumeration and serialization. A table is built
 * from a key/value array, an XML node or an object tree node. The XML and tree paths work out a
 * key when none is stored and reject duplicate keys. Each Serialize method writes keys and types
 * back in array order, so a round trip keeps positions.
 */
namespace Ixmeno.Game.Maps {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	
	using Ixmeno.Serialization;
	using Ixmeno.TreeData;
	using DorsaTor;
	
	
	/// <summary>Represents a table of <see cref="TileType">tiletypes</see> that can be indexed by a unique integer value.</summary>
	[DeserializeOnce]
	public class TileTypeTable<T>: ITileSet<int, T>, IEnumerable<T>, IGenericSerializable, IXmlSerializable, ITreeSerializable where T: TileType {
		/// <summary>
		/// Maps each key to the same T stored at that key's position in keys and types.
		/// </summary>
		private Dictionary<int,T> dict;
		/// <summary>
		/// keys[i] and types[i] always describe the same entry.
		/// </summary>
		private int[] keys;
		private T[] types;
		#region Constructors
		/// <summary>Constructs a <see cref="TileTypeTable">tiletype table</see> with the specified values.</summary>
		/// <param name="types">The contents of the new table.</param>
		public TileTypeTable(KeyValuePair<int,T>[] types) {
			this.dict = new Dictionary<int, T>(types.Length);
			// Dictionary.Add throws on a repeated key, so a duplicate in the input aborts
			// construction before the arrays are filled.
			foreach (KeyValuePair<int,T> kvp in types)
				this.dict.Add(kvp.Key,kvp.Value);
			this.keys = new int[types.Length];
			this.types = new T[types.Length];
			for (int i = 0; i<types.Length; i++) {
				this.keys[i] = types[i].Key;
				this.types[i] = types[i].Value;
			}
		}
		public TileTypeTable(Serializer s, SerialReader stream, ProgressTracker progressTracker): this(s.GenericDeserialize<KeyValuePair<int,T>[]>(stream,"")) { }
		/// <summary>Constructs a <see cref="TileTypeTable">tiletype table</see> from an XML node.</summary>
		public TileTypeTable(Serializer s, XmlNode node, ProgressTracker progressTracker) {
			this.types = new T[node.ChildNodes.Count];
			this.keys = new int[node.ChildNodes.Count];
			this.dict = new Dictionary<int,T>(node.ChildNodes.Count);
			for (int i = 0; i<node.ChildNodes.Count; i++) {
				int key;
				if (node.ChildNodes[i].SelectSingleNode("Key")!=null) {
					key = s.XmlDeserialize<int>(node.ChildNodes[i].SelectSingleNode("Key"));
				} else {
					// Without a Key child, the element's local name is hashed, so two children
					// with the same name get the same key and fail the check below.
					key = node.ChildNodes[i].LocalName.GetHashCode();
				}
				// The check runs before this entry is stored, so Array.IndexOf finds the earlier
				// entry's position for the message.
				if (this.dict.ContainsKey(key))
					throw new DeserializeException("TileType at index \""+i+"\" has the same key as TileType at index \""+Array.IndexOf<int>(this.keys,key)+"\".");
				this.types[i] = s.XmlDeserialize<T>(node.ChildNodes[i]);
				this.keys[i] = key;
				this.dict.Add(this.keys[i],this.types[i]);
			}
		}
		/// <summary>Constructs a <see cref="TileTypeTable">tiletype table</see> from an object tree node.</summary>
		public TileTypeTable(Serializer s, INode node, ProgressTracker progressTracker) {
			if (node is Parent) {
				Parent gr = node as Parent;
				this.types = new T[gr.Count];
				this.keys = new int[gr.Count];
				this.dict = new Dictionary<int,T>(gr.Count);
				for (int i = 0; i<gr.Count; i++) {
					int key;
					// Keys are chosen in this order: an explicit Key field, then the hash of a
					// grouped node's name, then the position. For example, three plain unnamed
					// nodes get keys 0, 1 and 2.
					if (gr[i] is Group && ((Group)gr[i]).Contains("Key")) {
						key = s.TreeDeserialize<int>(((Group)gr[i])["Key"]);
					} else if (gr[i] is IGroupedNode) {
						key = gr[i].Name.GetHashCode();
					} else {
						key = i;
					}
					
					if (this.dict.ContainsKey(key))
						throw new DeserializeException("TileType at path \""+gr[i].FullPath+"\" has the same key as TileType at path \""+gr[Array.IndexOf<int>(this.keys,key)].FullPath+"\".");
					this.types[i] = s.TreeDeserialize<T>(gr[i]);
					this.keys[i] = key;
					this.dict.Add(this.keys[i],this.types[i]);
				}
			} else throw new DeserializeException("Unable to deserialize a TileTypeTable from node at path \""+node.FullPath+"\".");
		}
		#endregion
		#region ISerializable Members
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			KeyValuePair<int,T>[] kvp = new KeyValuePair<int, T>[this.types.Length];
			for (int i = 0; i<kvp.Length; i++)
				kvp[i] = new KeyValuePair<int,T>(this.keys[i],this.types[i]);
			s.GenericSerialize(stream,kvp);
		}
		public void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker) {
			// Types are written first as child nodes. The loop then adds each Key to child i,
			// which relies on those children being in the same order as types.
			s.XmlSerialize(node,this.types);
			for (int i = 0; i<this.types.Length; i++)
				s.XmlSerialize(node.ChildNodes[i],"Key",this.keys[i]);
		}
		public void Serialize(Serializer s, INode node, ProgressTracker progressTracker) {
			List l = List.Replace(node,this.types.Length,null);
			for (int i = 0; i<this.types.Length; i++) {
				s.TreeSerialize(l[i],this.types[i]);
				// The key goes into the same list element as its type, so the tree constructor
				// reads it back through the Key field.
				s.TreeSerialize(l[i],"Key",this.keys[i]);
			}
		}
		#endregion
		public override int GetHashCode() {
			// XOR combines the hashes of both arrays, so the result depends on order as well as
			// content.
			return AutoHasher.HashArray(this.keys)^
				AutoHasher.HashArray(this.types);
		}
		#region IEnumerable<T> Members
		IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
		public IEnumerator<T> GetEnumerator() { foreach (T tile in this.types) yield return tile; }
		public int KeyOf(T type) {
			for (int i = 0; i<this.types.Length; i++)
				if ((object)this.types[i]==(object)type)
					return this.keys[i];
			throw new KeyNotFoundException("The specified TileType does not exist in the specified table.");
		}
		/// <summary>
		/// index is a position in table order, not a key.
		/// </summary>
		public int KeyOf(int index) { return this.keys[index]; }
		public int PickRandomKey(Rand rand) {
			return this.keys[rand.PickInt32(0,this.keys.Length-1)];
		}
		public T GetAtIndex(int index) { return this.types[index]; }
		/// <summary>
		/// Looks up by key. A missing key throws KeyNotFoundException from the dictionary.
		/// </summary>
		public T this[int key] { get { return this.dict[key]; } }
		public int Count { get { return this.types.Length; } }
		#endregion
	}
}
