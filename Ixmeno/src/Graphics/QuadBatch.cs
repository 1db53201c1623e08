using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A collection of quads.
	/// </summary>
	public class QuadBatch : IDisposable, IList<Quad>
	{
		/// <summary>
		/// Capacity given to the buffer when no initial capacity is passed.
		/// </summary>
		private const int initBatchSize = 25;
		/// <summary>
		/// Growth factor applied to the required count, so adding to a full batch of 25 resizes the
		/// buffer to (int)(26 * 1.5) = 39.
		/// </summary>
		private const float bufferResizeRatio = 1.5f;

		private QuadBuffer quads;
		private int numQuads;

		/// <summary>
		/// Constructs a new <see cref="QuadBatch"/> with a small default buffer.
		/// </summary>
		public QuadBatch(Display dis)
		{
			this.quads = dis.CreateQuadBuffer(initBatchSize);
		}
		/// <summary>
		/// Constructs a new <see cref="QuadBatch"/> with a buffer size specified by the client.
		/// </summary>
		public QuadBatch(Display dis, int initialCapacity)
		{
			this.quads = dis.CreateQuadBuffer(initialCapacity);
		}

		/// <summary>
		/// Finalizer only runs when Dispose was never called, because Dispose suppresses
		/// finalization.
		/// </summary>
		~QuadBatch()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			this.quads.Dispose();
			GC.SuppressFinalize(this);
		}

		/// <returns>The index at which the quad is stored.</returns>
		public int Add(Quad quad)
		{
			// Grows the buffer only when the new quad would not fit; otherwise the quad is written
			// into already-allocated space.
			if (this.numQuads + 1 > this.quads.Size)
			{
				this.quads.Resize((int)((this.numQuads + 1) * bufferResizeRatio));
			}
			this.quads.Write(this.numQuads, quad);
			this.numQuads++;

			return this.numQuads - 1;
		}
		void ICollection<Quad>.Add(Quad quad)
		{
			this.Add(quad);
		}

		public bool Remove(Quad quad)
		{
			bool success = false;
			// Walks backwards so that removals shift only elements already checked; every matching
			// quad is removed, not just the first.
			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this[i] == quad)
				{
					this.RemoveAt(i);
					success = true;
				}
			}
			return success;
		}
		public void RemoveAt(int index)
		{
			this.RemoveRange(index, 1);
		}
		public void RemoveRange(int index, int count)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index", "Index of first triangle must not be negative.");
			}
			if (count < 1)
			{
				throw new ArgumentOutOfRangeException("Specified triangle count must be positive.");
			}
			if (index + count > this.numQuads)
			{
				throw new ArgumentException("Index of last triangle must not be past the end of the buffer.");
			}

			// Shifts the tail left by count; slots past the new end keep stale data, which Count
			// hides.
			for (int i = index; i < this.numQuads - count; i++)
			{
				this.quads[i] = this.quads[i + count];
			}
			this.numQuads -= count;
		}

		public void Insert(int index, Quad quad)
		{
			this.InsertRange(index, new Quad[1] { quad } );
		}
		public void InsertRange(int index, params Quad[] quads)
		{
			if (index < 0 || index > this.numQuads)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			if (this.numQuads + quads.Length > this.quads.Size)
			{
				this.quads.Resize((int)((this.numQuads + quads.Length) * bufferResizeRatio));
			}

			// Count is raised before shifting so the loop below can address the newly grown end of
			// the buffer.
			this.numQuads += quads.Length;
			// Copies from the back toward the insertion point so no element is overwritten before
			// it is moved.
			for (int i = this.numQuads - 1; i >= index + quads.Length; i--)
			{
				this.quads[i] = this.quads[i - quads.Length];
			}

			for (int i = 0; i < quads.Length; i++)
			{
				this.quads[index + i] = quads[i];
			}
		}

		public bool Contains(Quad quad)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] == quad)
				{
					return true;
				}
			}
			return false;
		}

		public int IndexOf(Quad quad)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] == quad)
				{
					return i;
				}
			}
			return -1;
		}

		public IEnumerator<Quad> GetEnumerator()
		{
			for (int i = 0; i < this.Count; i++)
			{
				yield return this[i];
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public Quad Read(int index)
		{
			return this.quads.Read(index);
		}
		public void Write(int index, Quad quad)
		{
			this.quads.Write(index, quad);
		}

		public Quad this[int index]
		{
			get { return this.Read(index); }
			set { this.Write(index, value); }
		}

		/// <summary>
		/// Removes all quads from the batch. Does not zero-out the data stored within the batch.
		/// </summary>
		public void Clear()
		{
			// Only resets the count; the buffer keeps its size and old contents.
			this.numQuads = 0;
		}
		
		public int Count
		{
			get { return this.numQuads; }
		}

		public void Draw(Display dis)
		{
			// Passes numQuads as the count argument, so this draws every quad the batch holds.
			this.Draw(dis, 0, this.numQuads);
		}
		public void Draw(Display dis, int index, int count)
		{
			// An empty batch draws nothing and never reaches the display.
			if (this.numQuads == 0)
			{
				return;
			}
			dis.Draw(this.quads, index, count);
		}

		/// <summary>
		/// Copies the quad batch into a pre-existing quad buffer.
		/// </summary>
		public void CopyTo(QuadBuffer array, int arrayIndex)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// The destination must have room for Count entries starting at arrayIndex.
				array[i + arrayIndex] = this[i];
			}
		}
		/// <summary>
		/// Copies the quad batch into a pre-existing standard array of quads.
		/// </summary>
		public void CopyTo(Quad[] array, int arrayIndex)
		{
			for (int i = 0; i < this.Count; i++)
			{
				array[i + arrayIndex] = this[i];
			}
		}

		public QuadBuffer ToTriangleArray(Display dis)
		{
			QuadBuffer output = dis.CreateQuadBuffer(this.Count);
			this.CopyTo(output, 0);
			return output;
		}
		public Quad[] ToSystemArray()
		{
			Quad[] output = new Quad[this.Count];
			this.CopyTo(output, 0);
			return output;
		}

		bool ICollection<Quad>.IsReadOnly
		{
			get { return false; }
		}
	}
}
