/*
 * Declares a spatial collection of GeoObject entries, each pairing an object with a position
 * restricted to IShape. Add, Remove and Contains each have a short form and a form taking three
 * ShapeRelationTester delegates for containment, intersection and equality, so callers can supply
 * their own shape relations. Queries return a GeoObjectList of the matching entries.
 */
using System.Collections.Generic;

namespace Ixmeno.Geometry.Containers {
	public interface IContainer<TObj, TPos> : ICollection<GeoObject<TObj, TPos>> where TPos : IShape {
		void Add(TObj obj, TPos pos);
		void Add(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		void Add(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		void AddRange(IEnumerable<GeoObject<TObj, TPos>> objects, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);

		bool Remove(TObj obj, TPos pos);
		bool Remove(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		bool Remove(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		/// <summary>
		/// RemoveObject and ContainsObject take only the object, with no shape testers, unlike the
		/// position-based forms.
		/// </summary>
		bool RemoveObject(TObj obj);
		bool RemovePosition(TPos pos);
		bool RemovePosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);

		bool Contains(TObj obj, TPos pos);
		bool Contains(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		bool Contains(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		bool ContainsObject(TObj obj);
		bool ContainsPosition(TPos pos);
		bool ContainsPosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);

		IEnumerable<TObj> Objects { get; }
		/// <summary>
		/// Objects and Positions expose the two halves of the stored pairs as separate sequences.
		/// </summary>
		IEnumerable<TPos> Positions { get; }

		/// <summary>
		/// The query shape is any IShape rather than TPos, so it may differ in type from the stored
		/// positions.
		/// </summary>
		GeoObjectList<TObj, TPos> FindAt(IShape pos);
		GeoObjectList<TObj, TPos> FindAt(IShape pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		GeoObjectList<TObj, TPos> FindWithin(IShape area);
		GeoObjectList<TObj, TPos> FindWithin(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		GeoObjectList<TObj, TPos> FindContains(IShape area);
		GeoObjectList<TObj, TPos> FindContains(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
		GeoObjectList<TObj, TPos> FindIntersectsWith(IShape area);
		GeoObjectList<TObj, TPos> FindIntersectsWith(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals);
	}
}
