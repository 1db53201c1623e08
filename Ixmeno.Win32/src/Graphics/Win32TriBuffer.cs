using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Ixmeno.Graphics;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A direct3d specific triangle buffer.
	/// </summary>
	public class Win32TriBuffer : TriBuffer
	{
		//Microsoft Properties
		private VertexBuffer vBuffer;

		//buffer
		private int size;

		//misc
		private Win32Display dis;
		private Device dev;

		//lockbuffer info
		private GraphicsStream gs;
		private bool locked;

		internal Win32TriBuffer(int size, Win32Display dis)
		{
			//save buffer dimensions
			this.size = size;

			//save display reference
			this.dis = dis;
			dev = dis.Device;

			createBuffer();
		}

		~Win32TriBuffer()
		{
			//make sure buffers are destroyed when setting to garbage
			Dispose();
		}

		public override void Dispose()
		{
			if(vBuffer != null)
			{
				vBuffer.Dispose();
			}

			System.GC.SuppressFinalize(this);
		}

		public override void Resize(int size)
		{
			//ensure the current contents of the buffer are not lost
			Tri[] tris = new Tri[this.size];
			for(int i = 0; i < this.size; i++)
				tris[i] = Read(i);

			//destroy buffer
			if(vBuffer != null)
				vBuffer.Dispose();
			// Set to null so lockBuf skips if the new size is zero and no buffer is created.
			vBuffer = null;

			//save new size and create buffer
			this.size = size;
			createBuffer();

			//restore current buffer contents
			for(int i = 0; i < size && i < tris.Length; i++)
				Write(i, tris[i]);
		}

		/// <summary>
		/// Lazily locks the whole buffer on first access; it stays locked until
		/// prepareForRendering. No bounds check on index.
		/// </summary>
		public override unsafe Tri Read(int index)
		{
			if(!locked) lockBuf();

			return ((Tri*)gs.InternalDataPointer)[index];
		}

		public override unsafe void Write(int index, Tri tri)
		{
			if(!locked) lockBuf();

			((Tri*)gs.InternalDataPointer)[index] = tri;
		}

		public override int Size
		{
			get
			{
				return size;
			}
		}

		internal void prepareForRendering()
		{
			if(locked) unlockBuf();
		}

		internal VertexBuffer getVertexBuffer()
		{
			return vBuffer;
		}

		//locks the data buffer for reading and writing
		private void lockBuf()
		{
			//skip if buffer not created
			if(vBuffer == null) return;

			// Zero offset and size lock the entire buffer.
			gs = vBuffer.Lock(0, 0, LockFlags.None);
			locked = true;
		}

		//unlocks the data buffer so geometry can be rendered using it
		private void unlockBuf()
		{
			//skip if buffer not created
			if(vBuffer == null) return;

			// The stream is released before Unlock, so the raw pointer is no longer used
			// afterwards.
			gs.Dispose();
			gs = null;
			vBuffer.Unlock();
			locked = false;
		}

		//used when the buffers need to be recreated, for example after resizing
		private void createBuffer()
		{
			if(size > 0)
			{
				// Three vertices per triangle; a size of zero or less leaves no buffer.
				vBuffer = new VertexBuffer(typeof(Vert), size * 3, dev, 0, VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Texture1, Pool.Managed);
			}

			// Any old lock died with the old buffer, so the flag must be reset.
			locked = false;
		}
	}
}
