using System;
using System.Collections.Generic;
using Ixmeno.Geometry.Dim2;
using Math = System.Math;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Represents a collection of triangles that can be drawn.
	/// </summary>
	public class TriBatch : IDisposable, IList<Tri>
	{
		const int initBatchSize = 25;
		// 3/2 looks like a good value
		const float bufferResizeRatio = 1.5F;

		TriBuffer tris;
		int numTris;

        #region C'tors and D'tor

		/// <summary>
		/// Create the batch.
		/// </summary>
		public TriBatch(Display dis)
		{
			tris = dis.CreateTriBuffer(initBatchSize);
		}

		/// <summary>
		/// Create the batch.
		/// </summary>
		/// <param name="initialCapacity">
		/// The number of triangles this buffer will allow to be added before
		/// it automatically reallocates. This should be an optimal value for
		/// this buffer; it will operate just as well if it is too small; it
		/// will just allocate again as soon as that number is exceed. However,
		/// choosing a good initial value will speed up these reallocations,
		/// which could be important if performance is an issue.
		/// </param>
		public TriBatch(Display dis, int initialCapacity)
		{
			tris = dis.CreateTriBuffer(initialCapacity);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~TriBatch()
		{
			Dispose();
		}

		public void Dispose()
		{
			this.tris.Dispose();
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Add, Remove and Insert
		/// <summary>
		/// Add a triangle to this buffer.
		/// </summary>
		/// <param name="tri">The triangle to add.</param>
		/// <returns>The index of the item to be added to this buffer.</returns>
		public int Add(Tri tri)
		{
			// Grows to 1.5 times the needed count, so a full buffer of 10 becomes 16 on the next
			// add and most adds after a resize skip reallocation.
			if (this.numTris + 1 > this.tris.Size)
				this.tris.Resize((int)((this.numTris + 1) * bufferResizeRatio));

			// The write goes at numTris, not Size; slots past Count are spare capacity and may
			// hold stale triangles.
			this.tris.Write(numTris, tri);
			this.numTris++;

			return this.numTris - 1;
		}

		void ICollection<Tri>.Add(Tri triangle)
		{
			this.Add(triangle);
		}

		/// <summary>
		/// Removes every occurrence of a triangle from this buffer.
		/// </summary>
		/// <param name="triangle">The triangle to remove.</param>
		/// <returns>
		/// True if item is successfully removed; otherwise, false. This method
		/// also returns false if triangle was not found in this buffer.
		/// </returns>
		public bool Remove(Tri triangle)
		{
			// Every match is removed, not just the first, so found stays true once any one is
			// taken out.
			bool found = false;

			// Loop backward because we are removing from the collection we are iterating over
			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this[i] == triangle)
				{
					this.RemoveAt(i);
					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Removes the element at the specified index of this buffer.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the element to remove.
		/// </param>
		public void RemoveAt(int index)
		{
			this.RemoveRange(index, 1);
		}

		/// <summary>
		/// Removes a range of elements from this batch.
		/// </summary>
		/// <param name="index">The index of the first element to remove.</param>
		/// <param name="count">The number of elements to remove.</param>
		public void RemoveRange(int index, int count)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index",
					"Index of first triangle must not be negative.");

			if (count < 1)
				throw new ArgumentOutOfRangeException(
					"Specified triangle count must be positive.");

			if (index + count > this.numTris)
				throw new ArgumentException(
					"Index of last triangle must not be past the end of the buffer.");

			// Shifts the tail down over the removed range; the last count slots keep old data but
			// fall outside Count.
			for (int i = index; i < this.numTris - count; i++)
			{
				this.tris[i] = this.tris[i + count];
			}

			// Capacity never shrinks here; only the logical count drops.
			this.numTris -= count;
		}

		/// <summary>
		/// Inserts an element into this buffer at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which triangle should be inserted.</param>
		/// <param name="triangle">The triangle to insert.</param>
		public void Insert(int index, Tri triangle)
		{
			this.InsertRange(index, new Tri[] { triangle });
		}

		/// <summary>
		/// Inserts the elements of a triangle array into this batch at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index at which the new elements should be inserted.
		/// </param>
		/// <param name="triangles">
		/// The array whose elements should be inserted into the list. The array
		/// itself cannot be null but it may contain elements that are null.
		/// </param>
		public void InsertRange(int index, params Tri[] triangles)
		{
			if (index < 0 || index > this.numTris)
				throw new ArgumentOutOfRangeException("index");

			// Resizes before the count grows, so the shifting loop below always has room for the
			// new tail.
			if (this.numTris + triangles.Length > this.tris.Size)
				this.tris.Resize((int)((this.numTris + triangles.Length) *
					bufferResizeRatio));

			// The count is raised first so the loop below can start from the new last index.
			this.numTris += triangles.Length;

			// Copies from the end backward so no element is overwritten before it moves; for index
			// 2 and 3 new triangles, slot 4 moves to 7 before slot 7 is read.
			for (int i = this.numTris - 1; i >= index + triangles.Length; i--)
			{
				this.tris[i] = this.tris[i - triangles.Length];
			}

			// A zero-length array leaves the batch unchanged apart from a possible resize.
			for (int i = 0; i < triangles.Length; i++)
			{
				this.tris[index + i] = triangles[i];
			}
		}
		#endregion

		#region Contains and IndexOf
		/// <summary>
		/// Determines whether an triangle is in this batch.
		/// </summary>
		/// <param name="triangle">The triangle to locate.</param>
		/// <returns>
		/// True if the buffer contains the specified value; otherwise, false.
		/// </returns>
		public bool Contains(Tri triangle)
		{
			for (int i = 0; i < this.Count; i++)
				if (this[i] == triangle)
					return true;

			return false;
		}

		/// <summary>
		/// Searches for the specified triangle and returns the zero-based index of
		/// the first occurrence within the entire batch.
		/// </summary>
		/// <param name="triangle">The triangle to locate.</param>
		/// <returns>
		/// The zero-based index of the first occurrence of triangle within the
		/// entire batch, if found; otherwise, -1.
		/// </returns>
		public int IndexOf(Tri triangle)
		{
			for (int i = 0; i < this.Count; i++)
				if (this[i] == triangle)
					return i;

			return -1;
		}
		#endregion

		#region IEnumerator<T> and IEnumerable<T> Members
		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public IEnumerator<Tri> GetEnumerator()
		{
			// Yields only the first Count slots, never the spare capacity behind them.
			for (int i = 0; i < this.Count; i++)
				yield return this[i];
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region Indexer
		/// <summary>
		/// Reads a triangle from this buffer at the specified index.
		/// </summary>
		/// <param name="index">The index at which to read.</param>
		/// <returns>The triangle that is found at the specified index.</returns>
		public Tri Read(int index)
		{
			return this.tris.Read(index);
		}

		/// <summary>
		/// Writes a triangle to a specified index in this buffer.
		/// </summary>
		/// <param name="index">The index at which to write.</param>
		/// <param name="triangle">The triangle to write.</param>
		public void Write(int index, Tri triangle)
		{
			this.tris.Write(index, triangle);
		}

		public Tri this[int index]
		{
			get
			{
				return this.Read(index);
			}
			set
			{
				this.Write(index, value);
			}
		}
		#endregion

		/// <summary>
		/// Clears all entries in this batch.
		/// </summary>
		public void Clear()
		{
			// Only resets the count; the buffer keeps its capacity and old contents, which later
			// writes overwrite.
			this.numTris = 0;
		}

		/// <summary>
		/// Gets the number of triangles stored in this buffer.
		/// </summary>
		public int Count
		{
			get { return numTris; }
		}

		public void Draw(Display dis)
		{
			// With an empty batch this passes -1 as the last index, which the overload below turns
			// into an early return.
			Draw(dis, 0, numTris - 1);
		}

		public void Draw(Display dis, int firstIndex, int lastIndex)
		{
			// Nothing is drawn when the batch is empty, whatever range was asked for.
			if (numTris == 0)
				return;
			dis.Draw(tris, firstIndex, lastIndex - firstIndex + 1);
		}

		#region CopyTo and ToArray
		/// <summary>
		/// Copies the entire list to a compatible one-dimensional array,
		/// starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional TriBuffer that is the destination of the
		/// triangles copied from the batch.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in array at which copying begins.
		/// </param>
		public void CopyTo(TriBuffer array, int arrayIndex)
		{
			// The target must have room for Count entries starting at arrayIndex; this loop does
			// not check.
			for (int i = 0; i < this.Count; i++)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Copies the entire list to a compatible one-dimensional array,
		/// starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional System.Array that is the destination of the
		/// triangles copied from the batch.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in array at which copying begins.
		/// </param>
		public void CopyTo(Tri[] array, int arrayIndex)
		{
			for (int i = 0; i < this.Count; i++)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Copy the elements of this batch to a new TriBuffer.
		/// </summary>
		/// <returns>A new TriBuffer containing elements copied from this batch.</returns>
		public TriBuffer ToTriangleArray(Display dis)
		{
			// Sized exactly to Count, so the copy fills it with no spare slots.
			TriBuffer array = dis.CreateTriBuffer(Count);
			this.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Copy the elements of this batch to a new System.Array.
		/// </summary>
		/// <returns>A new System.Array containing elements copied from this batch.</returns>
		public Tri[] ToSystemArray()
		{
			Tri[] array = new Tri[Count];
			this.CopyTo(array, 0);
			return array;
		}

        #endregion
        #region ICollection<T> Members
        bool ICollection<Tri>.IsReadOnly
        {
            get { return false; }
        }
        #endregion
 	}
}
