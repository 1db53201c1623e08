/*
 * Stores objects paired with 2D shape positions in a binary space partition over a fixed
 * rectangle, so searches by position or area can skip whole subregions. BspTree owns a root
 * BspNode whose constructor builds every level up front by repeatedly halving the longer side of
 * its rectangle. The public methods only pick relation testers, either the defaults or the
 * caller's, and pass them to the matching recursive node method. Each object sits in the deepest
 * node on its path whose child regions do not fully contain its position. Every node keeps a count
 * of all objects in its subtree, so empty branches are skipped. Remove, Contains and FindAt follow
 * the same path as Add, so they must be given the same contains tester that was used when the
 * object was added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Ixmeno.Geometry.Dim2;
using Geo = Ixmeno.Geometry;

namespace Ixmeno.Geometry.Containers.Dim2
{
    /// <summary>
    /// An implementation of the Binary Space Partition (BSP) tree.
    /// </summary>
    /// <remarks>
    /// This implementation of a BSP tree allows the use of any shape type (inheriting <see cref="IShape"/>
    /// as long as a certain relationship can be determined through delegates of type <see cref="ShapeRelationTester"/>.
    /// The <b>add</b>, <b>remove</b> and <b>find</b> methods which require relation tester delegates
    /// must be used carefully in order to maintain validity. Usually there is no need to alter the
    /// behaviour of the relation tester from one method call to the next.
    /// <para>
    /// It is possible to use any shape as the bounds as long as it supports a relational test
    /// to see if it contains another shape (using <see cref="IShape.Contains(IShape)"/> and
    /// to see if it is equivalent to another shape (using <see cref="IShape.Equals(object)"/>.
    /// </para>
    /// </remarks>
    public class BspTree<TObj, TPos> : IContainer<TObj, TPos>, ICollection<GeoObject<TObj, TPos>>
        where TPos : IShape
    {
        #region Inner elements

        #region Static functions and fields

        /// <summary>
        /// Rounds log2 of the field-to-cell ratio on each axis and adds the two results, since each
        /// level halves one axis. Example: a 1024x512 field with 32x32 cells gives round(log2 32) +
        /// round(log2 16) = 5 + 4 = 9.
        /// </summary>
        private static int calcNumBspLevels(Geo.Dim2.Vector playingFieldSize, Geo.Dim2.Vector cellSize)
        {
            return (int)(Math.Log(playingFieldSize.X / cellSize.X, 2) + 0.5) + (int)(Math.Log(playingFieldSize.Y / cellSize.Y, 2) + 0.5);
        }

        /// <summary>
        /// Default testers used by the overloads that take none; each calls the matching method on
        /// the first shape with the second as its argument.
        /// </summary>
        private static readonly ShapeRelationTester containsTest
            = (shape1, shape2) => shape1.Contains(shape2);

        private static readonly ShapeRelationTester intersectsTest
            = (shape1, shape2) => shape1.IntersectsWith(shape2);

        private static readonly ShapeRelationTester equalsTest
            = (shape1, shape2) => shape1.Equals(shape2);

        #endregion

        /// <summary>
        /// One cell of the partition. It holds the objects whose positions fit its region but
        /// neither child region, or, when it is a leaf, every object routed to it.
        /// </summary>
        private class BspNode
        {
            // FIELDS -------------------------------------------------------------------------------

            private Geo.Dim2.Rect region;
            /// <summary>
            /// Both children are created together and only when level is above zero, so every
            /// method checks level before touching them.
            /// </summary>
            private BspNode child1, child2;
            /// <summary>
            /// Number of further splits below this node; zero marks a leaf.
            /// </summary>
            private int level;
            /// <summary>
            /// Size of this node's own list plus the counts of all descendants. Every add and
            /// remove updates it, so empty subtrees can be skipped and CopyTo can compute array
            /// offsets.
            /// </summary>
            private int count;

            private GeoObjectList<TObj, TPos> objects = new GeoObjectList<TObj, TPos>();

            // CONSTRUCTOR --------------------------------------------------------------------------

            public BspNode(Geo.Dim2.Rect region, int numLevels)
            {
                this.region = region;
                level = numLevels;
                // A level of zero or below makes this node a leaf, so a tree built with numLevels
                // of 1 or less keeps everything in the root's list.
                if (numLevels > 0)
                {
                    // Splits across the longer side, with ties cut horizontally, so cells stay
                    // close to square. Example: a 1024x512 region splits at its middle x into two
                    // 512x512 halves, and each of those then splits at its middle y into 512x256.
                    if (region.Height >= region.Width)
                    {
                        double midY = (region.Top + region.Bottom) / 2;
                        child1 = new BspNode(Geo.Dim2.Rect.FromLTRB(region.Left, region.Top, region.Right, midY), numLevels - 1);
                        child2 = new BspNode(Geo.Dim2.Rect.FromLTRB(region.Left, midY, region.Right, region.Bottom), numLevels - 1);
                    }
                    else
                    {
                        double midX = (region.Left + region.Right) / 2;
                        child1 = new BspNode(Geo.Dim2.Rect.FromLTRB(region.Left, region.Top, midX, region.Bottom), numLevels - 1);
                        child2 = new BspNode(Geo.Dim2.Rect.FromLTRB(midX, region.Top, region.Right, region.Bottom), numLevels - 1);
                    }
                }
            }

            // METHODS ------------------------------------------------------------------------------

            public void Add(GeoObject<TObj, TPos> obj, ShapeRelationTester contains)
            {
                // Routes the object to the first child whose region contains its position. child1
                // is tested first, so a position both children accept goes to child1. A position
                // that fits neither child, such as one straddling the midline, stays in this
                // node's list.
                if (level > 0)
                {

                    if (contains(child1.region, obj.Position))
                        child1.Add(obj, contains);
                    else if (contains(child2.region, obj.Position))
                        child2.Add(obj, contains);
                    else
                        objects.Add(obj);

                }
                else
                {
                    objects.Add(obj);
                }
                // Incremented at every node on the path, keeping each count equal to its own list
                // plus its children's counts.
                count++;
            }

            public bool Remove(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                // True when the recursive count below reports at least one entry taken out.
                return remove(obj, contains, equals) > 0;
            }

            /// <summary>
            /// Follows the same child choice as Add and returns how many entries were taken out.
            /// Every node on the way back subtracts that number from its count.
            /// </summary>
            private int remove(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                int old = 0;
                // An empty subtree cannot hold the object, so the walk stops here and returns
                // zero.
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (contains(child1.region, obj.Position))
                            old = child1.remove(obj, contains, equals);
                        else if (contains(child2.region, obj.Position))
                            old = child2.remove(obj, contains, equals);
                        else
                        {

                            // Measures the number removed as the drop in the list's size across
                            // the call.
                            old = objects.Count;
                            objects.Remove(obj, equals);
                            old -= objects.Count;

                        }

                    }
                    else
                    {
                        old = objects.Count;
                        objects.Remove(obj, equals);
                        old -= objects.Count;
                    }
                }

                count -= old;
                return old;
            }

            public bool RemoveObject(TObj obj)
            {
                return removeObject(obj) > 0;
            }

            /// <summary>
            /// An object alone gives no clue to its location, so this visits every non-empty
            /// subtree and removes matches at every node, summing the drops.
            /// </summary>
            private int removeObject(TObj obj)
            {
                int old = 0;
                if (count > 0)
                {
                    if (level > 0)
                    {

                        old += child1.removeObject(obj);
                        old += child2.removeObject(obj);

                    }

                    // This node's own list is checked at every level, after the children.
                    old += objects.Count;
                    objects.RemoveObject(obj);
                    old -= objects.Count;
                }

                count -= old;
                return old;
            }

            public bool RemovePosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                return removePosition(pos, contains, equals) > 0;
            }

            /// <summary>
            /// Takes the same path and counts the same way as remove, but matches entries by
            /// position alone, using the equals tester in the node the path reaches.
            /// </summary>
            private int removePosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                int old = 0;
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (contains(child1.region, pos))
                            old = child1.removePosition(pos, contains, equals);
                        else if (contains(child2.region, pos))
                            old = child2.removePosition(pos, contains, equals);
                        else
                        {

                            old = objects.Count;
                            objects.RemovePosition(pos, equals);
                            old -= objects.Count;

                        }

                    }
                    else
                    {
                        old = objects.Count;
                        objects.RemovePosition(pos, equals);
                        old -= objects.Count;
                    }
                }

                count -= old;
                return old;
            }

            public void Clear()
            {
                // Skips subtrees that are already empty. Nodes and regions are kept; only lists
                // and counts are reset.
                if (count > 0)
                {
                    objects.Clear();
                    if (level > 0)
                    {
                        child1.Clear();
                        child2.Clear();
                    }
                    count = 0;
                }
            }

            public int Count
            {
                get { return count; }
            }

            /// <summary>
            /// Descends into the child whose region contains the position and returns its answer
            /// without checking this node's list. Add with the same tester would not have left such
            /// an object here.
            /// </summary>
            public bool Contains(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {
                        if (contains(child1.region, obj.Position))
                            return child1.Contains(obj, contains, equals);

                        if (contains(child2.region, obj.Position))
                            return child2.Contains(obj, contains, equals);

                        // Reached only when neither child contains the position, which is where
                        // Add keeps straddling objects.
                        return objects.Contains(obj, equals);
                    }
                    return objects.Contains(obj, equals);
                }
                return false;
            }

            /// <summary>
            /// Like Contains, but only asks whether some entry in the reached node has a position
            /// equal to pos.
            /// </summary>
            public bool ContainsPosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {
                        if (contains(child1.region, pos))
                            return child1.ContainsPosition(pos, contains, equals);

                        if (contains(child2.region, pos))
                            return child2.ContainsPosition(pos, contains, equals);

                        return objects.ContainsPosition(pos, equals);
                    }
                    return objects.ContainsPosition(pos, equals);
                }
                return false;
            }

            /// <summary>
            /// Lazily yields child1's subtree, then child2's, then this node's own list; CopyTo
            /// uses the same order.
            /// </summary>
            public IEnumerator<GeoObject<TObj, TPos>> GetEnumerator()
            {
                if (count > 0)
                {

                    if (level > 0)
                    {

                        foreach (GeoObject<TObj, TPos> obj in child1)
                            yield return obj;

                        foreach (GeoObject<TObj, TPos> obj in child2)
                            yield return obj;

                    }

                    for (int i = 0; i < objects.Count; i++)
                        yield return objects[i];
                }
            }

            /// <summary>
            /// Walks the single path that a position equal to pos would have taken on Add. Only the
            /// final node's list is scanned, for entries whose position equals pos; nodes passed on
            /// the way are not scanned.
            /// </summary>
            public void FindAt(IShape pos, GeoObjectList<TObj, TPos> found, ShapeRelationTester contains, ShapeRelationTester equals)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (contains(child1.region, pos))
                        {
                            child1.FindAt(pos, found, contains, equals);
                        }
                        else if (contains(child2.region, pos))
                        {
                            child2.FindAt(pos, found, contains, equals);
                        }
                        else
                        {
                            foreach (GeoObject<TObj, TPos> obj in objects)
                                if (equals(obj.Position, pos))
                                    found.Add(obj);
                        }
                    }
                    else
                    {
                        foreach (GeoObject<TObj, TPos> obj in objects)
                            if (equals(obj.Position, pos))
                                found.Add(obj);
                    }
                }
            }

            /// <summary>
            /// Collects objects whose position lies fully inside area. A child is entered only if
            /// its region intersects area, because a subtree's positions lie inside its region.
            /// Each visited node's own list is tested as well.
            /// </summary>
            public void FindWithin(IShape area, GeoObjectList<TObj, TPos> found, ShapeRelationTester contains, ShapeRelationTester intersects)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (intersects(child1.region, area))
                            child1.FindWithin(area, found, contains, intersects);

                        if (intersects(child2.region, area))
                            child2.FindWithin(area, found, contains, intersects);

                    }

                    foreach (GeoObject<TObj, TPos> obj in objects)
                        if (contains(area, obj.Position))
                            found.Add(obj);
                }
            }

            /// <summary>
            /// Collects objects whose position contains area. A child is entered only if its region
            /// contains area, because a position held inside that region can only contain an area
            /// that also fits in it.
            /// </summary>
            public void FindContains(IShape area, GeoObjectList<TObj, TPos> found, ShapeRelationTester contains)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (contains(child1.region, area))
                            child1.FindContains(area, found, contains);
                        if (contains(child2.region, area))
                            child2.FindContains(area, found, contains);

                    }

                    foreach (GeoObject<TObj, TPos> obj in objects)
                        if (contains(obj.Position, area))
                            found.Add(obj);
                }
            }

            /// <summary>
            /// Collects objects whose position intersects area. Only children whose region
            /// intersects area are entered, since positions in a child lie inside its region.
            /// </summary>
            public void FindIntersectsWith(IShape area, GeoObjectList<TObj, TPos> found, ShapeRelationTester intersects)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {

                        if (intersects(child1.region, area))
                            child1.FindIntersectsWith(area, found, intersects);

                        if (intersects(child2.region, area))
                            child2.FindIntersectsWith(area, found, intersects);

                    }

                    foreach (GeoObject<TObj, TPos> obj in objects)
                        if (intersects(obj.Position, area))
                            found.Add(obj);

                }
            }

            /// <summary>
            /// Writes child1's subtree at arrayIndex, then child2's right after it, then this
            /// node's list, matching the enumeration order. Example: children holding 3 and 2
            /// objects plus 1 own object, starting at index 0, fill slots 0-2, 3-4 and 5. The
            /// offsets rely on each child's count being exact.
            /// </summary>
            public void CopyTo(GeoObject<TObj, TPos>[] array, int arrayIndex)
            {
                if (count > 0)
                {
                    if (level > 0)
                    {
                        child1.CopyTo(array, arrayIndex);
                        arrayIndex += child1.Count;

                        child2.CopyTo(array, arrayIndex);
                        arrayIndex += child2.Count;
                    }

                    objects.CopyTo(array, arrayIndex);
                }
            }
        }

        #endregion

        // FIELDS -----------------------------------------------------------------------

        private BspNode root;

        private Geo.Dim2.Rect region;
        private int numLevels;

        // CONSTRUCTOR ------------------------------------------------------------------

        public BspTree(Geo.Dim2.Rect region, int numLevels)
        {
            this.region = region;
            this.numLevels = numLevels;
            // The root takes numLevels - 1 because the root itself counts as the first level. With
            // 9 levels there are 8 splits and 2^8 = 256 leaves.
            this.root = new BspNode(region, numLevels - 1);
        }

        /// <summary>
        /// Derives the level count from the ratio of region size to cell size. Example: a 1024x512
        /// region with 32x32 cells gets 9 levels, and halving the longer side 8 times gives 64x32
        /// leaves.
        /// </summary>
        public BspTree(Geo.Dim2.Rect region, Geo.Dim2.Vector cellSize) : this(region, calcNumBspLevels(region.Size, cellSize)) { }

        /// <summary>
        /// Adds the initial objects with the default contains tester once the empty tree has been
        /// built.
        /// </summary>
        public BspTree(Geo.Dim2.Rect region, Geo.Dim2.Vector cellSize, IEnumerable<GeoObject<TObj, TPos>> objects) :
            this(region, cellSize) { AddRange(objects); }

        public BspTree(Geo.Dim2.Rect region, int numLevels, IEnumerable<GeoObject<TObj, TPos>> objects) :
            this(region, numLevels) { AddRange(objects); }

        // METHODS ------------------------------------------------------------------------

        #region Add

        /// <summary>
        /// Adds an object and its current position to the tree.
        /// </summary>
        public void Add(GeoObject<TObj, TPos> obj) { root.Add(obj, containsTest); }

        /// <summary>
        /// Adds an object and its current position to the tree.
        /// </summary>
        public void Add(TObj obj, TPos pos) { Add(new GeoObject<TObj, TPos>(obj, pos)); }

        /// <summary>
        /// Keep this tester consistent: Remove, Contains and FindAt only find the object when their
        /// tester routes it the same way.
        /// </summary>
        public void Add(GeoObject<TObj, TPos> obj, ShapeRelationTester contains) { root.Add(obj, contains); }

        public void Add(TObj obj, TPos pos, ShapeRelationTester contains) { Add(new GeoObject<TObj, TPos>(obj, pos), contains); }

        /// <summary>
        /// The interface supplies three testers, but adding needs only contains, so intersects and
        /// equals are ignored.
        /// </summary>
        void IContainer<TObj, TPos>.Add(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals) { Add(obj, pos, contains); }

        void IContainer<TObj, TPos>.Add(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals) { Add(obj, contains); }

        public void AddRange(IEnumerable<GeoObject<TObj, TPos>> objects) { AddRange(objects, containsTest); }

        public void AddRange(IEnumerable<GeoObject<TObj, TPos>> objects, ShapeRelationTester contains)
        {
            // Each object is routed on its own from the root; a failure partway leaves the earlier
            // objects added.
            foreach (GeoObject<TObj, TPos> obj in objects) Add(obj, contains);
        }

        void IContainer<TObj, TPos>.AddRange(IEnumerable<GeoObject<TObj, TPos>> objects, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            AddRange(objects, contains);
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removed a specific object from its specific bounds. This avoids traversing the whole structure.
        /// Required to be faster than <see cref="RemoveObject(TObj)"/> and <see cref="RemovePosition(TPos)"/>.
        /// </summary>
        /// <returns><see langword="true"/> if found and removed.</returns>
        public bool Remove(GeoObject<TObj, TPos> obj) { return Remove(obj, containsTest, equalsTest); }

        /// <summary>
        /// Removed a specific object from its specific bounds. This avoids traversing the whole structure.
        /// Required to be faster than <see cref="RemoveObject(TObj)"/> and <see cref="RemovePosition(TPos)"/>.
        /// </summary>
        /// <returns><see langword="true"/> if found and removed.</returns>
        public bool Remove(TObj obj, TPos pos) { return Remove(new GeoObject<TObj, TPos>(obj, pos)); }

        /// <summary>
        /// Looks only along the path Add took, so an object added with a different contains tester
        /// may not be found.
        /// </summary>
        public bool Remove(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester equals) { return root.Remove(obj, contains, equals); }

        public bool Remove(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester equals) { return Remove(new GeoObject<TObj, TPos>(obj, pos), contains, equals); }

        bool IContainer<TObj, TPos>.Remove(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals) { return Remove(obj, pos, contains, equals); }

        bool IContainer<TObj, TPos>.Remove(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals) { return Remove(obj, contains, equals); }

        /// <summary>
        /// Removes all elements equal to a specific object from the tree.
        /// </summary>
        /// <returns><see langword="true"/> if the object was found and removed.</returns>
        public bool RemoveObject(TObj obj)
        {
            // Unlike Remove, this walks every non-empty subtree, since no position is given to
            // narrow the search.
            return root.RemoveObject(obj);
        }

        /// <summary>
        /// Removes all elements at a specific position from the tree.
        /// </summary>
        /// <returns><see langword="true"/> if anything was removed.</returns>
        public bool RemovePosition(TPos pos)
        {
            return RemovePosition(pos, containsTest, equalsTest);
        }

        /// <summary>
        /// Removes all elements at a specific position from the tree.
        /// </summary>
        public bool RemovePosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
        {
            // Follows one path by pos, so only entries in the node that path reaches are removed.
            return root.RemovePosition(pos, contains, equals);
        }

        bool IContainer<TObj, TPos>.RemovePosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return RemovePosition(pos, contains, equals);
        }

        /// <summary>
        /// Empties every list but keeps the built partition, so the tree can be refilled without
        /// rebuilding nodes.
        /// </summary>
        public void Clear()
        {
            root.Clear();
        }

        #endregion

        #region Find

        /// <summary>
        /// Determines if a specific object exists in the tree.
        /// </summary>
        public bool Contains(GeoObject<TObj, TPos> obj)
        {
            // Uses the same default testers as Add and Remove, so objects added without a custom
            // tester are found.
            return Contains(obj, containsTest, equalsTest);
        }

        /// <summary>
        /// Determines if a specific object exists in the tree.
        /// </summary>
        public bool Contains(TObj obj, TPos pos)
        {
            return Contains(new GeoObject<TObj, TPos>(obj, pos));
        }

        public bool Contains(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester equals)
        {
            return root.Contains(obj, contains, equals);
        }

        public bool Contains(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
        {
            return Contains(new GeoObject<TObj, TPos>(obj, pos), contains, equals);
        }

        bool IContainer<TObj, TPos>.Contains(TObj obj, TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return Contains(obj, pos, contains, equals);
        }

        bool IContainer<TObj, TPos>.Contains(GeoObject<TObj, TPos> obj, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return Contains(obj, contains, equals);
        }

        /// <summary>
        /// Determines if an object occures anywhere in the tree.
        /// </summary>
        public bool ContainsObject(TObj obj)
        {
            // A linear scan over every stored object through the enumerator, stopping at the first
            // match; the partition cannot narrow a search by object.
            foreach (TObj o in Objects)
                if (obj.Equals(o))
                    return true;
            return false;
        }

        /// <summary>
        /// Determines if any object exists at a specifically specified position anywhere in the tree.
        /// </summary>
        public bool ContainsPosition(TPos pos)
        {
            return ContainsPosition(pos, containsTest, equalsTest);
        }

        /// <summary>
        /// Determines if any object exists at a specifically specified position anywhere in the tree.
        /// </summary>
        public bool ContainsPosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester equals)
        {
            return root.ContainsPosition(pos, contains, equals);
        }

        bool IContainer<TObj, TPos>.ContainsPosition(TPos pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return ContainsPosition(pos, contains, equals);
        }

        /// <summary>
        /// Gets an object enumerator for the whole tree.
        /// </summary>
        public IEnumerator<GeoObject<TObj, TPos>> GetEnumerator()
        {
            return root.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an enumeration of every stored object.
        /// </summary>
        public IEnumerable<TObj> Objects
        {
            get
            {
                foreach (GeoObject<TObj, TPos> bspObj in this)
                    yield return bspObj.Object;
            }
        }

        /// <summary>
        /// Gets an enumeration of every stored position (may contain duplicates).
        /// </summary>
        public IEnumerable<TPos> Positions
        {
            get
            {
                foreach (GeoObject<TObj, TPos> bspObj in this)
                    yield return bspObj.Position;
            }
        }

        public int Count
        {
            // The root's count covers the whole tree, so no traversal is needed.
            get { return root.Count; }
        }

        #endregion

        #region Search methods

        /// <summary>
        /// Finds every object at a certain position.
        /// </summary>
        public GeoObjectList<TObj, TPos> FindAt(IShape pos)
        {
            return FindAt(pos, containsTest, equalsTest);
        }

        public GeoObjectList<TObj, TPos> FindAt(IShape pos, ShapeRelationTester contains, ShapeRelationTester equals)
        {
            // Each call fills a fresh list owned by the caller.
            var found = new GeoObjectList<TObj, TPos>();
            root.FindAt(pos, found, contains, equals);
            return found;
        }

        GeoObjectList<TObj, TPos> IContainer<TObj, TPos>.FindAt(IShape pos, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return FindAt(pos, contains, equals);
        }

        /// <summary>
        /// Finds all objects located within a certain area.
        /// </summary>
        /// <param name="area">The <b>area</b> whose bounds are used to determine if objects should be returned.</param>
        /// <returns>A <see cref="GeoObjectList{TObj, TPos}"/> of all the objects that were found.</returns>
        public GeoObjectList<TObj, TPos> FindWithin(IShape area)
        {
            // Area searches pair contains, which tests each object against the area, with
            // intersects, which prunes child regions.
            return FindWithin(area, containsTest, intersectsTest);
        }

        public GeoObjectList<TObj, TPos> FindWithin(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            var found = new GeoObjectList<TObj, TPos>();
            root.FindWithin(area, found, contains, intersects);
            return found;
        }

        GeoObjectList<TObj, TPos> IContainer<TObj, TPos>.FindWithin(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return FindWithin(area, contains, intersects);
        }

        public GeoObjectList<TObj, TPos> FindContains(IShape area)
        {
            return FindContains(area, containsTest);
        }

        public GeoObjectList<TObj, TPos> FindContains(IShape area, ShapeRelationTester contains)
        {
            var found = new GeoObjectList<TObj, TPos>();
            root.FindContains(area, found, contains);
            return found;
        }

        GeoObjectList<TObj, TPos> IContainer<TObj, TPos>.FindContains(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return FindContains(area, contains);
        }

        public GeoObjectList<TObj, TPos> FindIntersectsWith(IShape area)
        {
            return FindIntersectsWith(area, intersectsTest);
        }

        public GeoObjectList<TObj, TPos> FindIntersectsWith(IShape area, ShapeRelationTester intersects)
        {
            var found = new GeoObjectList<TObj, TPos>();
            root.FindIntersectsWith(area, found, intersects);
            return found;
        }

        GeoObjectList<TObj, TPos> IContainer<TObj, TPos>.FindIntersectsWith(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects, ShapeRelationTester equals)
        {
            return FindIntersectsWith(area, intersects);
        }

        #endregion

        #region FixedSizeCollection Implementation

        /// <summary>
        /// Copies the contents of the BspTree into an array.
        /// </summary>
        public void CopyTo(GeoObject<TObj, TPos>[] array, int arrayIndex)
        {
            root.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the contents of the BspTree into a new array.
        /// </summary>
        public GeoObject<TObj, TPos>[] ToArray()
        {
            // Sized from Count, which must match the number of stored objects for CopyTo to fill
            // the array exactly.
            var array = new GeoObject<TObj, TPos>[Count];
            CopyTo(array, 0);
            return array;
        }

        bool ICollection<GeoObject<TObj, TPos>>.IsReadOnly
        {
            get { return false; }
        }

        #endregion
    }
}
