/*
 * Abstract triangle storage where subclasses supply only Resize, Read, Write and Size. The
 * indexer, enumeration, both CopyTo overloads and the array conversions all walk indices 0 to
 * Size-1. They go through Read, so every helper sees a subclass's storage the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixmeno.Graphics
{
	/// <remarks />
	public abstract class TriBuffer : IDisposable, IEnumerable<Tri>, IEnumerable
	{
		/// <remarks />
		public virtual void Dispose()
		{
		}

		/// <remarks />
		public IEnumerator<Tri> GetEnumerator()
		{
			// Size is read on every step, so a Resize during enumeration changes how many
			// triangles are produced.
			for (int i=0; i<Size; i++)
			{
				yield return Read(i);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <remarks />
		public abstract void Resize(int size);
		/// <remarks />
		public abstract Tri Read(int index);
		/// <remarks />
		public abstract void Write(int index, Tri tri);
		/// <remarks />
		public abstract int Size { get; }

		/// <remarks />
		public void CopyTo(TriBuffer array, int arrayIndex)
		{
			for (int i=0; i<this.Size; i++)
			{
				// The target needs at least arrayIndex+Size slots, and each write goes through its
				// indexer and so its Write.
				array[i+arrayIndex]=this[i];
			}
		}

		/// <remarks />
		public void CopyTo(Tri[] array, int arrayIndex)
		{
			for (int i=0; i<Size; i++)
			{
				array[i+arrayIndex]=this[i];
			}
		}

		/// <remarks />
		public Tri[] ToSystemArray()
		{
			Tri[] array=new Tri[Size];
			CopyTo(array, 0);
			return array;
		}

		/// <remarks />
		public Tri[] ToArray()
		{
			Tri[] array=new Tri[Size];
			for (int i=0; i<array.Length; i++)
			{
				array[i]=this[i];
			}
			return array;
		}

		/// <remarks />
		public Tri this[int i]
		{
			get
			{
				return Read(i);
			}
			set
			{
				Write(i, value);
			}
		}
	}
}
