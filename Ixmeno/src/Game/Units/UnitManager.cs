using System;
using System.Collections;
using System.Collections.Generic;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry.Containers.Dim2;
using Ixmeno.Graphics;

namespace Ixmeno.Game.Units {
	/// <summary>Provides a generic way to contain an arbitrary collection of <see cref="IUnit">IUnit</see> objects.</summary>
	/// <typeparam name="T">A class or struct that implements IUnit containing the objects to contain in this UnitManager.</typeparam>
	public class UnitManager<T> : ICollection<T> where T: IUnit {
		Rect gameRegion;
		Vector bspCellSize;
		
		/// <summary>
		/// Spatial index keyed by each unit's position; it has to match the units list after every
		/// add, remove and move.
		/// </summary>
		BspTree<T, IShape> bsp;
		
		List<T> units = new List<T>();
		/// <summary>
		/// While Update is running, additions and removals are held in newUnits and deadUnits so
		/// the list being iterated is not changed; Update applies them afterwards.
		/// </summary>
		List<T> newUnits = new List<T>();
		List<T> deadUnits = new List<T>();

		bool updating;
		
		/// <summary>
		/// With these defaults the region never resizes: MaxValue out-of-region units are never
		/// reached and an area ratio is never at or below -1. Subclasses lower them to turn
		/// resizing on.
		/// </summary>
		protected int growRegionThreshold = int.MaxValue;
		protected double shrinkRegionThresholdFactor = -1d;
		
		#region Constructors
		/// <summary>Constructs a new UnitManager with a specified game region and BSP tree cell size.</summary>
		/// <param name="gameRegion">The game region for the UnitManager to contain.</param>
		/// <param name="bspCellSize">The size of a BSP tree cell in the UnitManager.</param>
		public UnitManager(Rect gameRegion, Vector bspCellSize) {
			this.gameRegion = gameRegion;
			this.bspCellSize = bspCellSize;
			
			this.bsp = new BspTree<T, IShape>(gameRegion, bspCellSize);
		}
		
		/// <summary>Constructs a new UnitManager with a specified game region, BSP tree cell size, and an enumeration of units to initially add to the UnitManager.</summary>
		/// <param name="gameRegion">The game region for the UnitManager to contain.</param>
		/// <param name="bspCellSize">The size of a BSP tree cell in the UnitManager.</param>
		/// <param name="units">An enumeration of units to be contained in the UnitManager.</param>
		public UnitManager(Rect gameRegion, Vector bspCellSize, IEnumerable<T> units): this(gameRegion, bspCellSize) {
			AddRange(units);
		}
		#endregion
		
		#region ICollection members
		/// <summary>Adds a unit to this UnitManager.</summary>
		/// <param name="unit">The unit to add to this UnitManager.</param>
		public virtual void Add(T unit) {
			if(updating) {
				newUnits.Add(unit);
			} else {
				units.Add(unit);
				bsp.Add(unit, unit.Position);
			}
		}

		/// <summary>Appends an enumeration of units to the end of this UnitManager.</summary>
		/// <param name="units">The enumeration of units to append to the end of this UnitManager.</param>
		public void AddRange(IEnumerable<T> units) {
			foreach(T unit in units) Add(unit);
		}
		
		/// <summary>Removes a unit from this UnitManager.</summary>
		/// <param name="unit">The unit to remove from this UnitManager.</param>
		public virtual bool Remove(T unit) {
			if(updating) {
				// A unit added and removed during the same update is dropped from the pending
				// list. If it was also live, it is queued to die as well.
				if(newUnits.Contains(unit)) {
					newUnits.Remove(unit);

					if(units.Contains(unit)) {
						deadUnits.Add(unit);
						return true;
					}

					return true;
				} else if(units.Contains(unit) && !deadUnits.Contains(unit)) {
					deadUnits.Add(unit);
					return true;
				} else {
					return false;
				}
			} else {
				// The unit must be removed from the index at the position it currently reports; if
				// its position changed without a Refresh, the index may keep a stale entry.
				if(units.Contains(unit)) {
					bool ret = units.Remove(unit);
					bsp.Remove(unit, unit.Position);
				
					return ret;
				} else {
					return false;
				}
				
			}
		}
		
		/// <summary>Removes all units from this UnitManager.</summary>
		public virtual void Clear() {
			if(updating) {
				// During an update the live units are only marked dead, but the index is still
				// cleared below at once, so searches find nothing until Update finishes.
				foreach(T unit in units) deadUnits.Add(unit);
				newUnits.Clear();
			} else {
				units.Clear();
				deadUnits.Clear();
				newUnits.Clear();
			}
			
			bsp.Clear();
		}
		
		/// <summary>Searches the UnitManager for a specific unit.</summary>
		/// <param name="unit">The unit to search for in this UnitManager.</param>
		/// <returns>True if the unit is in the UnitManager; false otherwise.</returns>
		public virtual bool Contains(T unit) {
			// Pending units count as contained at once, and dead live units no longer do.
			return newUnits.Contains(unit) || (units.Contains(unit) && !deadUnits.Contains(unit));
		}
		
		/// <summary>Gets the number of units in this UnitManager.</summary>
		public virtual int Count {
			get {
				if(updating) {
					// Builds the post-update view: live units, minus dead ones, plus pending ones.
					// The same pattern repeats in GetEnumerator, CopyTo, ToArray and RefreshAll.
					List<T> temp = new List<T>(units);
					
					foreach(T u in deadUnits)
						temp.Remove(u);
					foreach(T u in newUnits)
						temp.Add(u);
					
					return temp.Count;
				} else {
					return units.Count;
				}
			}
		}
		
		/// <summary>Gets an enumerator for units in this UnitManager.</summary>
		/// <returns>An enumerator object for the units in this UnitManager.</returns>
		public IEnumerator<T> GetEnumerator() {
			if(updating) {
				List<T> temp = new List<T>(units);
				
				foreach(T u in deadUnits)
					temp.Remove(u);
				foreach(T u in newUnits)
					temp.Add(u);
				
				// During an update this enumerates a snapshot, so adding or removing units inside
				// the loop does not invalidate it.
				return temp.GetEnumerator();
			} else {
				return units.GetEnumerator();
			}
		}
		
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion

		/// <summary>Updates all of the units in this UnitManager.</summary>
		public virtual void Update() {
			// The flag must be set before units update so that any Add or Remove they make is
			// deferred instead of changing the list being iterated.
			updating = true;
			
			IShape oldPos;
			
			foreach(T unit in units) {
				oldPos = unit.Position;
				unit.Update();
				
				// The index is moved only when the position actually changed, which saves a remove
				// and re-add for units that did not move.
				if(!oldPos.Equals(unit.Position)) {
					bsp.Remove(unit, oldPos);
					bsp.Add(unit, unit.Position);
				}
			}
			
			foreach(T unit in deadUnits) {
				units.Remove(unit);
				// Removal uses the unit's current position, which matches the index because moves
				// were re-indexed in the loop above.
				bsp.Remove(unit, unit.Position);
			}
			
			deadUnits.Clear();
			
			foreach(T unit in newUnits) {
				units.Add(unit);
				bsp.Add(unit, unit.Position);
			}
			
			newUnits.Clear();
			
			int numOut = 0;
			Rect unitBound = Rect.Empty;
			
			// This loop runs while updating is still true, so it enumerates a snapshot; the
			// pending lists are already empty here, so it holds the same units.
			foreach(T unit in this) {
				if(!gameRegion.Contains(unit.Position)) numOut++;
				
				// Rect.Empty marks that no bound has been set yet; the first unit's bound starts
				// it, so Union never runs against an empty rectangle.
				if(unitBound == Rect.Empty) unitBound = unit.Position.BoundingRect;
				else unitBound = unitBound.Union(unit.Position.BoundingRect);
			}
			
			if(numOut >= growRegionThreshold) {  // Check if the game region needs to grow
				ResizeGameRegion(getNewRegion(gameRegion, unitBound));
			} else {
				// The area ratio of units to region decides shrinking. For example, units covering
				// 10 of 100 square units give 0.1 and shrink only if the factor is 0.1 or more.
				if(unitBound.Area / gameRegion.Area <= shrinkRegionThresholdFactor) {  // Check if the game region needs to shrink
					ResizeGameRegion(getNewRegion(gameRegion, unitBound));
				}
			}
			
			// Cleared only at the end; an exception thrown by a unit's Update leaves the manager
			// in deferred mode.
			updating = false;
		}
		
		/// <summary>Updates the spatial hash of the specified unit.</summary>
		/// <param name="unit">The unit to update the spatial hash of.</param>
		public virtual void Refresh(T unit) {
			if(!Contains(unit)) {
				throw new InvalidOperationException("This UnitManager does not contain the specified unit.");
			} else {
				// Removes by object, not by position, so a stale position recorded in the index
				// does not matter.
				bsp.RemoveObject(unit);
				bsp.Add(unit, unit.Position);
			}
		}
		
		/// <summary>Updates the spatial hash of all units in this UnitManager.</summary>
		public virtual void RefreshAll() {
			List<T> cpy = new List<T>(units);
			
			foreach(T unit in deadUnits) {
				cpy.Remove(unit);
			}
			
			foreach(T unit in newUnits) {
				cpy.Add(unit);
			}
			
			// The index is rebuilt from the post-update view, so pending units are indexed now and
			// dead ones are dropped.
			bsp.Clear();
			
			foreach(T unit in cpy) {
				bsp.Add(unit, unit.Position);
			}
		}
		
		/// <summary>Resizes the game region to the specified region, and recalculates the spatial hash.</summary>
		/// <param name="region">The new game region.</param>
		/// <seealso cref="UnitManager{T}.UnitManager(Rect, Vector)"/>
		public void ResizeGameRegion(Rect region) {
			this.gameRegion = region;
			// A new tree is needed because cell layout depends on the region; RefreshAll then
			// indexes every unit again.
			this.bsp = new BspTree<T, IShape>(region, bspCellSize);
			
			this.RefreshAll();
		}
		
		/// <summary>Gets the size of the game region.</summary>
		/// <value>The size of the game region.</value>
		/// <returns>The size of the game region.</returns>
		/// <seealso cref="UnitManager{T}.UnitManager(Rect, Vector)"/>
		public Rect GameRegion {
			get {
				return gameRegion;
			}
		}

		/// <summary>Draws the units in this UnitManager.</summary>
		/// <param name="dis">The Display to draw the units on.</param>
		/// <param name="time">The total number of milliseconds passed since an arbitrary point of time.  This value is used for animating visualization for the units.</param>
		public virtual void Draw(Display dis, int time) {
			drawUnits(dis, time, FindOnScreen(dis));
		}

		/// <summary>Gets all of the units at a specified shape in the game.</summary>
		/// <param name="pos">A shape to search for units within.</param>
		/// <returns>An array containing all of the units at the specified shape.</returns>
		public virtual T[] FindAt(IShape pos) {
			return bsp.FindAt(pos).GetObjects();
		}

		/// <summary>Gets all of the units within a specified area.</summary>
		/// <param name="area">An area to search for units within.</param>
		/// <returns>An array containing all of the units within the specified area.</returns>
		/// <seealso cref="Ixmeno.Geometry.IShape.IsWithinRad(IShape,double)"/>
		/// <seealso cref="FindContains"/>
		/// <seealso cref="FindIntersectsWith"/>
		public virtual T[] FindWithin(IShape area) {
			return bsp.FindWithin(area).GetObjects();
		}

		/// <summary>Gets all of the units at least partially contained in a specified area.</summary>
		/// <param name="area">An area to search for units within.</param>
		/// <returns>An array containing all of the units within the specified area.</returns>
		/// <seealso cref="Ixmeno.Geometry.IShape.IsContaining(IShape)"/>
		/// <seealso cref="FindWithin"/>
		/// <seealso cref="FindIntersectsWith"/>
		public virtual T[] FindContains(IShape area) {
			return bsp.FindContains(area).GetObjects();
		}

		/// <summary>Gets all of the units that intersect a specified area.</summary>
		/// <param name="area">An area to search for units within.</param>
		/// <returns>An array containing all of the units within the specified area.</returns>
		/// <seealso cref="Ixmeno.Geometry.IShape.Intersects(IShape)"/>
		/// <seealso cref="FindWithin"/>
		/// <seealso cref="FindContains"/>
		public virtual T[] FindIntersectsWith(IShape area) {
			return bsp.FindIntersectsWith(area).GetObjects();
		}

		/// <summary>Gets all of the units on screen when using the specified display context.</summary>
		/// <param name="dis">The Display context to use to determine which units are on screen.</param>
		/// <returns>An array containing all of the units on screen using the specified display context.</returns>
		/// <seealso cref="Ixmeno.Geometry.IShape.Intersects(IShape)"/>
		/// <seealso cref="FindWithin"/>
		/// <seealso cref="FindContains"/>
		public virtual T[] FindOnScreen(Display dis) {
			Rect screenRect = getScreenRect(dis);

			// The screen corners are mapped back into game coordinates so that the search uses the
			// same space as the unit positions.
			Vector topLeft = (Vector)dis.UntransformVector(screenRect.Point1);
			Vector bottomRight = (Vector)dis.UntransformVector(screenRect.Point4);

			Rect untransformedRect = new Rect() { Left = topLeft.X, Right = bottomRight.X, Top = topLeft.Y, Bottom = bottomRight.Y };

			return FindIntersectsWith(untransformedRect);
		}

		public virtual void CopyTo(T[] array, int arrayIndex) {
			if(updating) {
				List<T> temp = new List<T>(units);

				foreach(T u in deadUnits)
					temp.Remove(u);
				foreach(T u in newUnits)
					temp.Add(u);

				temp.CopyTo(array, arrayIndex);
			} else {
				units.CopyTo(array, arrayIndex);
			}
		}

		public virtual T[] ToArray() {
			if(updating) {
				List<T> temp = new List<T>(units);

				foreach(T u in deadUnits)
					temp.Remove(u);
				foreach(T u in newUnits)
					temp.Add(u);

				return temp.ToArray();
			} else {
				return units.ToArray();
			}
		}

		bool ICollection<T>.IsReadOnly {
			get {
				return false;
			}
		}

		protected virtual Rect getScreenRect(Display dis) {
			// When a clip rectangle is set, only units inside it are found; otherwise the full
			// screen is used.
			return dis.State.Clipper != IntRect.Empty
				? (Rect)dis.State.Clipper
				: new Rect(Vector.Empty, dis.ScreenSize);
		}

		protected virtual void drawUnits(Display dis, int time, T[] drawnUnits) {
			foreach(T unit in drawnUnits) {
				unit.Draw(dis, time);
			}
		}

		protected virtual Rect getNewRegion(Rect oldRegion, Rect unitBound) {
			// By default the new region fits the units' bounds exactly; override this to add a
			// margin.
			return unitBound;
		}
	}
}
