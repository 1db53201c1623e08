/*
 * Keeps positioned objects in a List and adds removal and lookup by object, by position or by
 * both. Objects match by default equality of TObj. Positions match only through the
 * ShapeRelationTester the caller passes, so the test for a position can differ from call to call.
 */
using System.Collections.Generic;

namespace Ixmeno.Geometry.Containers
{
	/// <summary>
	/// A plain list of positioned objects, as kept by a container node and returned by its
	/// searches. The Remove methods remove every match.
	/// </summary>
	public class GeoObjectList<TObj, TPos> : List<GeoObject<TObj, TPos>> where TPos : IShape
	{
		public GeoObjectList() { }

		public void Remove(GeoObject<TObj, TPos> obj, ShapeRelationTester equals)
		{
			RemoveAll(o => sameObject(o.Object, obj.Object) && equals(o.Position, obj.Position));
		}

		public void RemoveObject(TObj obj)
		{
			RemoveAll(o => sameObject(o.Object, obj));
		}

		public void RemovePosition(TPos pos, ShapeRelationTester equals)
		{
			RemoveAll(o => equals(o.Position, pos));
		}

		public bool Contains(GeoObject<TObj, TPos> obj, ShapeRelationTester equals)
		{
			return Exists(o => sameObject(o.Object, obj.Object) && equals(o.Position, obj.Position));
		}

		public bool ContainsPosition(TPos pos, ShapeRelationTester equals)
		{
			return Exists(o => equals(o.Position, pos));
		}

		public IEnumerable<TObj> Objects
		{
			// The sequence is lazy: the list is read only as the caller enumerates it.
			get { foreach (GeoObject<TObj, TPos> o in this) yield return o.Object; }
		}

		public IEnumerable<TPos> Positions
		{
			get { foreach (GeoObject<TObj, TPos> o in this) yield return o.Position; }
		}

		public TObj[] GetObjects()
		{
			return new List<TObj>(Objects).ToArray();
		}

		/// <summary>
		/// Uses IEquatable&lt;TObj&gt; when TObj implements it, otherwise Equals; two nulls match.
		/// </summary>
		private static bool sameObject(TObj a, TObj b)
		{
			return EqualityComparer<TObj>.Default.Equals(a, b);
		}
	}
}
