using System;
using System.Collections.Generic;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Stores a list of quads.
	/// </summary>
	public abstract class QuadBuffer : IDisposable, IEnumerable<Quad>
	{
		/// <summary>
		/// Changes the size of the QuadBuffer.  May lose information.
		/// </summary>
		/// <param name="size"></param>
		public abstract void Resize(int size);

		/// <summary>
		/// Gets a quad from the buffer.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public abstract Quad Read(int index);

		/// <summary>
		/// Stores a quad into the buffer.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="quad"></param>
		public abstract void Write(int index, Quad quad);

		/// <summary>
		/// Gets the size of the buffer.
		/// </summary>
		public abstract int Size { get; }

		/// <summary>
		/// Deallocates memory used by the buffer if necessary.
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Iterator for foreach loops.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<Quad> GetEnumerator()
		{
			// Size is read again on every step, so a Resize during the loop changes how many quads
			// are returned.
			for (int i = 0; i < Size; i++)
				yield return Read(i);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Copies the quads in this buffer to another.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(QuadBuffer array, int arrayIndex)
		{
			// The loop goes over this buffer's Size, so the target must hold at least arrayIndex +
			// Size quads.
			for (int i = 0; i < Size; i++)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Copies the quads in this buffer to a .Net array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(Quad[] array, int arrayIndex)
		{
			for (int i = 0; i < Size; i++)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Creates a .Net array containing the quads in this buffer.
		/// </summary>
		/// <returns></returns>
		public Quad[] ToSystemArray()
		{
			Quad[] outVal = new Quad[Size];
			this.CopyTo(outVal, 0);
			return outVal;
		}

		/// <summary>
		/// Creates an array containing the quads in this buffer.
		/// </summary>
		/// <returns></returns>
		public Quad[] ToArray()
		{
			Quad[] outVal = new Quad[Size];
			for (int i = 0; i < outVal.Length; i++)
				outVal[i] = this[i];
			return outVal;
		}

		/// <summary>
		/// Gets or sets the quad at a given buffer index.
		/// </summary>
		public Quad this[int i]
		{
			get { return Read(i); }
			set { Write(i, value); }
		}
	}
}
