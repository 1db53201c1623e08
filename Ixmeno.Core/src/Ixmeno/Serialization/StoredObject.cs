/*
 * Records objects by runtime type together with the node they were saved with. Both are held
 * through weak references, so the table keeps neither of them alive. A lookup by type and node
 * instance returns the matching object and prunes entries whose node or object has been collected,
 * so an object must be saved before it can be fetched with the same node instance.
 */
using System;
using System.Collections.Generic;
namespace Ixmeno.Serialization
{
	//used to keep track of shared referenced objects
	internal class StoredObject
	{
		public static void SaveStoredObject(
			Dictionary<Type, List<StoredObject>> storedObjects,
			object obj,
			object node)
		{
			if (obj != null)
			{
				Type t = obj.GetType();
				// Entries are grouped by the exact runtime type, so a lookup must pass that same
				// type; a base type finds nothing.
				if (storedObjects.ContainsKey(t))
				{
					List<StoredObject> objs = storedObjects[t];
					objs.Add(new StoredObject(node, obj));
				}
				else
				{
					List<StoredObject> objs = new List<StoredObject>();
					objs.Add(new StoredObject(node, obj));
					storedObjects.Add(t, objs);
				}
			}
		}
		public static object GetStoredObject(
			Dictionary<Type, List<StoredObject>> storedObjects,
			Type type,
			object node)
		{
			if (storedObjects.ContainsKey(type))
			{
				object obj = null;
				List<StoredObject> objs = storedObjects[type];
				List<StoredObject> toRemove = new List<StoredObject>();
				foreach (StoredObject so in objs)
				{
					object n = so.node.Target;
					if (n == null)
					{
						//EMPTY NODE
						toRemove.Add(so);
						continue;
					}
					// The == on object compares references, so only the same node instance
					// matches; if several entries match, the last one iterated sets the result.
					if (n == node)
					{
						if (so.obj != null)
						{
							obj = so.obj.Target;
							if (obj == null)
							{
								//EMPTY ASSET
								toRemove.Add(so);
							}
						}
						else
						{
							obj = null;
						}
					}
				}
				// Removal waits until enumeration ends, because changing a List during foreach
				// throws InvalidOperationException.
				foreach (StoredObject so in toRemove)
				{
					objs.Remove(so);
				}
				return obj;
			}
			else
			{
				return null;
			}
		}
		private WeakReference node;
		private WeakReference obj;
		private StoredObject(object node, object obj)
		{
			// SaveStoredObject only passes non-null objects, so every entry it adds holds a node
			// reference.
			if (obj != null)
			{
				this.node = new WeakReference(node);
			}
			else
			{
				this.node = null;
			}
			this.obj = new WeakReference(obj);
		}
	}
}
