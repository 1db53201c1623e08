/*
 * Converts rectangular arrays of any rank to three forms (a binary stream, an XML element tree and
 * an INode tree) and reads them back, passing each element to the Serializer. Every form walks the
 * array recursively: an index list grows by one entry per rank, and once it holds one index per
 * rank the element at that position is written or read, so the last index varies fastest. The
 * binary form writes each rank's length before the elements. The XML and tree forms carry lengths
 * only as child counts, so reading first measures every rank, checks that the shape is
 * rectangular, and then creates and fills the array. The class has no instance fields, and callers
 * use the single Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_Array : ISerializer, IDeserializer {

        public static readonly CSD_Array Instance = new CSD_Array();

        private CSD_Array() { }

        #region ISerializer Members

        /// <summary>
        /// IsSubclassOf is true for every concrete array type, such as int[] or string[,], but
        /// false for System.Array itself.
        /// </summary>
        public bool CanSerialize(Serializer s, Type type) {
            return type.IsSubclassOf(typeof(Array));
        }

        /// <summary>
        /// Binary layout is one Int32 per rank giving its length, then the elements. Example: a 2x3
        /// int array writes 2 and 3, then [0,0], [0,1], [0,2], [1,0], [1,1], [1,2].
        /// </summary>
        public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker) {
            if(!obj.GetType().IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Object must derive from System.Array.");

            Array array = (Array)obj;

            for(int i = 0; i < array.Rank; i++)
                stream.Write(array.GetLength(i));

            // The recursion starts from an empty index list, and the rank count tells it when it
            // has reached a single element.
            dumpArray(stream, array, obj.GetType().GetElementType(), s, new List<int>(), array.Rank, progressTracker);
        }

        /// <summary>
        /// Tree form is nested List nodes, one level per rank, with no separate length header.
        /// </summary>
        public void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker) {
            if(!obj.GetType().IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Object must derive from System.Array.");

            Array array = (Array)obj;

            dumpArray(node, array, obj.GetType().GetElementType(), s, new List<int>(), array.Rank, progressTracker);
        }

        /// <summary>
        /// XML form is nested child elements, one level per rank, with each element's value inside
        /// the innermost level.
        /// </summary>
        public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker) {
            if(!obj.GetType().IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Object must derive from System.Array.");

            Array array = (Array)obj;

            dumpArray(node, array, obj.GetType().GetElementType(), s, new List<int>(), array.Rank, progressTracker);
        }

        #endregion

        #region IDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type.IsSubclassOf(typeof(Array));
        }

        /// <summary>
        /// Reads what the binary Serialize wrote. The rank comes from the requested type, not the
        /// stream, so this type must have the rank that was used when writing.
        /// </summary>
        public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker) {
            if(!type.IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Type must derive from System.Array.");
            int numRanks = type.GetArrayRank();

            int[] dimensions = new int[numRanks];
            // totalLength is the product of all lengths, kept in a long. If a multiplication would
            // overflow, it is pinned at long.MaxValue instead of wrapping. Example: lengths 3 and
            // 4 give 12. A zero length takes the else branch and makes the product 0 for every
            // later rank.
            long totalLength = 1;
            for(int i = 0; i < numRanks; i++) {
                dimensions[i] = stream.ReadInt32();
                // Negative lengths are rejected before anything is allocated.
                if(dimensions[i] < 0)
                    throw new DeserializeException("Invalid array length " + dimensions[i] + " for rank " + i + ".");
                if(dimensions[i] != 0 && totalLength > long.MaxValue / dimensions[i])
                    totalLength = long.MaxValue;
                else
                    totalLength *= dimensions[i];
            }

            Stream baseStream = stream.BaseStream;
            // On a seekable stream, the element count is compared with the bytes left, treating
            // each element as needing at least one byte. Example: a 3x4 array with 10 bytes
            // remaining is rejected. Streams that cannot seek skip this check.
            if(baseStream != null && baseStream.CanSeek && totalLength > baseStream.Length - baseStream.Position)
                throw new DeserializeException("Array of " + totalLength + " elements exceeds the remaining stream data.");

            int[] indices = new int[numRanks];
            for(int i = 0; i < numRanks; i++)
                indices[i] = 0;

            // Every lower bound is zero, so the indices used while filling run from 0 to length-1.
            Array result = Array.CreateInstance(type.GetElementType(), dimensions, indices);

            // The loop bounds come from the lengths read above. Elements are taken from the stream
            // in the same order dumpArray wrote them.
            fillArrayRanks(result, type.GetElementType(), s, stream, new List<int>(), dimensions, progressTracker);

            return result;
        }

        /// <summary>
        /// The XML form has no length header, so each rank's length is taken from child counts.
        /// </summary>
        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker) {
            if(!type.IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Type must derive from System.Array.");
            int numRanks = type.GetArrayRank();

            int[] dimensions = new int[numRanks];
            for(int i = 0; i < numRanks; i++)
                dimensions[i] = -1;

            // getArrayRankSizes takes each rank's length from the first node it meets at that
            // rank. It throws if any later node at the same rank has a different count.
            getArrayRankSizes(node, 0, numRanks, dimensions);
            // Ranks below an empty outer rank are never visited, so they are empty too.
            for(int i = 0; i < numRanks; i++)
                if(dimensions[i] == -1)
                    dimensions[i] = 0;

            int[] indices = new int[numRanks];
            for(int i = 0; i < numRanks; i++)
                indices[i] = 0;

            Array result = Array.CreateInstance(type.GetElementType(), dimensions, indices);

            fillArrayRanks(result, type.GetElementType(), s, node, new List<int>(), numRanks, progressTracker);

            return result;
        }

        /// <summary>
        /// The root must be a List. The same measure-then-fill steps as the XML form follow, using
        /// List counts in place of child-node counts.
        /// </summary>
        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
            if(!type.IsSubclassOf(typeof(Array)))
                throw new ArgumentException("Type must derive from System.Array.");

            List l = node as List;
            if(l == null)
                throw new DeserializeException("Cannot read array from non-List node at path \"" + node.FullPath + "\".");

            int numRanks = type.GetArrayRank();

            int[] dimensions = new int[numRanks];
            for(int i = 0; i < numRanks; i++)
                dimensions[i] = -1;

            getArrayRankSizes(l, 0, numRanks, dimensions);
            // Ranks below an empty outer rank are never visited, so they are empty too.
            for(int i = 0; i < numRanks; i++)
                if(dimensions[i] == -1)
                    dimensions[i] = 0;

            int[] indices = new int[numRanks];
            for(int i = 0; i < numRanks; i++)
                indices[i] = 0;

            Array result = Array.CreateInstance(type.GetElementType(), dimensions, indices);

            fillArrayRanks(result, type.GetElementType(), s, l, new List<int>(), numRanks, progressTracker);

            return result;
        }

        #endregion

        /// <summary>
        /// At the innermost rank the element goes to XmlSerialize on the current node. Above that
        /// rank, each index becomes a new child element.
        /// </summary>
        private static void dumpArray(XmlNode curNode, Array a, Type elementType, Serializer serializer,
                List<int> curIndices, int numRanks, ProgressTracker pt) {
            if(curIndices.Count == numRanks) {
                int[] indices = new int[curIndices.Count];
                for(int i = 0; i < curIndices.Count; i++)
                    indices[i] = curIndices[i];
                serializer.XmlSerialize(curNode, a.GetValue(indices), false, false, pt);
                return;
            }

            // The node's old content is cleared first, because the reader counts children and
            // leftover children would change the lengths read back.
            curNode.RemoveAll();

            // Each level brackets its loop with PushRatio for this rank's length, one Increment
            // per child, and PopRatio afterwards.
            if(pt != null) pt.PushRatio(a.GetLength(curIndices.Count));
            for(int i = 0; i < a.GetLength(curIndices.Count); i++) {
                // Children are named i0, i1 and so on, but the reader uses child position as the
                // index and does not check these names.
                XmlNode newNode = curNode.OwnerDocument.CreateElement("i" + i);
                curNode.AppendChild(newNode);

                // Each child gets a fresh copy of the index list, so sibling branches never share
                // one growing list.
                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                dumpArray(newNode, a, elementType, serializer, newIndices, numRanks, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

        private static void dumpArray(INode curNode, Array a, Type elementType, Serializer serializer,
                List<int> curIndices, int numRanks, ProgressTracker pt) {
            if(curIndices.Count == numRanks) {
                int[] indices = new int[curIndices.Count];
                for(int i = 0; i < curIndices.Count; i++)
                    indices[i] = curIndices[i];
                serializer.TreeSerialize(curNode, a.GetValue(indices), false, false, pt);
                return;
            }

            // Ensure a list is there
            List l = List.Replace(curNode, a.GetLength(curIndices.Count));

            if(pt != null) pt.PushRatio(a.GetLength(curIndices.Count));
            for(int i = 0; i < a.GetLength(curIndices.Count); i++) {
                // l[i] is the i-th slot of the list that List.Replace created with this rank's
                // length.
                INode newNode = l[i];

                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                dumpArray(newNode, a, elementType, serializer, newIndices, numRanks, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

        /// <summary>
        /// Only element data is written here, because Serialize has already written the rank
        /// lengths.
        /// </summary>
        private static void dumpArray(BinaryWriter stream, Array a, Type elementType, Serializer serializer,
                List<int> curIndices, int numRanks, ProgressTracker pt) {
            if(curIndices.Count == numRanks) {
                int[] indices = new int[curIndices.Count];
                for(int i = 0; i < curIndices.Count; i++)
                    indices[i] = curIndices[i];
                serializer.BinarySerialize(stream, a.GetValue(indices), false, false, pt);
                return;
            }
            if(pt != null) pt.PushRatio(a.GetLength(curIndices.Count));
            for(int i = 0; i < a.GetLength(curIndices.Count); i++) {
                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                dumpArray(stream, a, elementType, serializer, newIndices, numRanks, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

        /// <summary>
        /// Walks the XML depth-first and records each rank's ChildNodes count in curSizes, where -1
        /// means the rank has not been seen yet. Example for rank 2: a root with two children
        /// holding 3 and 2 children sets curSizes to [2,3], then throws on the second child.
        /// </summary>
        private static void getArrayRankSizes(XmlNode curNode, int curRank, int numRanks, int[] curSizes) {
            if(curSizes[curRank] != -1 && curNode.ChildNodes.Count != curSizes[curRank])
                throw new DeserializeException("Array size mismatch at node \"" + curNode.Name + "\" for rank " + curRank + ".");
            curSizes[curRank] = curNode.ChildNodes.Count;

            // Children at the innermost rank are the elements themselves, so the recursion stops
            // above them.
            if(curRank < numRanks - 1) {
                foreach(XmlNode subNode in curNode.ChildNodes)
                    getArrayRankSizes(subNode, curRank + 1, numRanks, curSizes);
            }
        }

        /// <summary>
        /// Applies the same count check as the XML version. Every node above the innermost rank
        /// must itself be a List.
        /// </summary>
        private static void getArrayRankSizes(List curNode, int curRank, int numRanks, int[] curSizes) {
            if(curSizes[curRank] != -1 && curNode.Count != curSizes[curRank])
                throw new DeserializeException("Array size mismatch at node at path \"" + curNode.FullPath + "\" for rank " + curRank + ".");
            curSizes[curRank] = curNode.Count;

            if(curRank < numRanks - 1) {
                foreach(INode subNode in curNode) {
                    List subList = subNode as List;
                    if(subList == null)
                        throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");
                    getArrayRankSizes(subList, curRank + 1, numRanks, curSizes);
                }
            }
        }

        /// <summary>
        /// Index i is the child's position in ChildNodes. getArrayRankSizes has already made all
        /// counts at each rank agree, so every index set stays inside the created array.
        /// </summary>
        private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, XmlNode curNode,
                List<int> curIndices, int numRanks, ProgressTracker pt) {
            if(curIndices.Count == numRanks) {
                int[] indices = curIndices.ToArray();
                a.SetValue(serializer.XmlDeserialize(curNode, elementType, false, false, false, pt), indices);
                return;
            }

            if(pt != null) pt.PushRatio(curNode.ChildNodes.Count);
            for(int i = 0; i < curNode.ChildNodes.Count; i++) {
                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                fillArrayRanks(a, elementType, serializer, curNode.ChildNodes[i], newIndices, numRanks, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

        private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, INode curNode,
                List<int> curIndices, int numRanks, ProgressTracker pt) {
            if(curIndices.Count == numRanks) {
                int[] indices = curIndices.ToArray();
                a.SetValue(serializer.TreeDeserialize(curNode, elementType, false, false, false, pt), indices);
                return;
            }

            List l = curNode as List;
            if(l == null)
                throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

            if(pt != null) pt.PushRatio(l.Count);
            for(int i = 0; i < l.Count; i++) {
                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                fillArrayRanks(a, elementType, serializer, l[i], newIndices, numRanks, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

        /// <summary>
        /// Unlike the XML and tree versions, the loop bounds come from the dimensions array rather
        /// than from the data being read.
        /// </summary>
        private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, BinaryReader stream,
                List<int> curIndices, int[] dimensions, ProgressTracker pt) {
            if(curIndices.Count == dimensions.Length) {
                int[] indices = curIndices.ToArray();
                a.SetValue(serializer.BinaryDeserialize(stream, elementType, false, false, pt), indices);
                return;
            }

            if(pt != null) pt.PushRatio(dimensions[curIndices.Count]);
            for(int i = 0; i < dimensions[curIndices.Count]; i++) {
                List<int> newIndices = new List<int>(curIndices);
                newIndices.Add(i);

                fillArrayRanks(a, elementType, serializer, stream, newIndices, dimensions, pt);
                if(pt != null) pt.Increment();
            }
            if(pt != null) pt.PopRatio();
        }

    }
}
