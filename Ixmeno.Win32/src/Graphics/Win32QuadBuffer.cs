using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Ixmeno.Graphics;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A direct3d specific quad buffer.
	/// </summary>
	public class Win32QuadBuffer : QuadBuffer
	{
		//Microsoft Properties
		private VertexBuffer vBuffer;
		private IndexBuffer iBuffer;

		//buffer
		private int size;

		//misc
		private Win32Display dis;
		private Device dev;

		//lockbuffer info
		private GraphicsStream gs;
		private bool locked;

		internal Win32QuadBuffer(int size, Win32Display dis)
		{
			//save buffer dimensions
			this.size = size;

			//save display reference
			this.dis = dis;
			dev = dis.Device;

			createBuffers();
		}

		~Win32QuadBuffer()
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

			if(iBuffer != null)
			{
				iBuffer.Dispose();
			}

			System.GC.SuppressFinalize(this);
		}

		public override void Resize(int size)
		{
			//ensure the current contents of the buffer are not lost
			Quad[] quads = new Quad[this.size];
			for(int i = 0; i < this.size; i++)
				quads[i] = Read(i);

			//destroy buffer
			if(vBuffer != null)
				vBuffer.Dispose();
			vBuffer = null;
			// The index buffer exists only with index buffer support; otherwise it stays null.
			if(dis.supportsIndexBuffers)
			{
				if(iBuffer != null)
					iBuffer.Dispose();
				iBuffer = null;
			}

			//save new size and create buffer
			this.size = size;
			createBuffers();

			//restore current buffer contents
			for(int i = 0; i < size && i < quads.Length; i++)
				Write(i, quads[i]);
		}

		public override unsafe Quad Read(int index)
		{
			if(!locked) lockBuf();

			if(dis.supportsIndexBuffers)
				return ((Quad*)gs.InternalDataPointer)[index];
			else
			{
				// Without index buffers each quad is stored as two triangles; V4 is the middle
				// vertex of the second one.
				Tri tri1 = ((Tri*)gs.InternalDataPointer)[index * 2], tri2 = ((Tri*)gs.InternalDataPointer)[index * 2 + 1];
				return new Quad(tri1.V1, tri1.V2, tri1.V3, tri2.V2);
			}
		}

		public override unsafe void Write(int index, Quad quad)
		{
			if(!locked) lockBuf();

			if(dis.supportsIndexBuffers)
				((Quad*)gs.InternalDataPointer)[index] = quad;
			else
			{
				// Second triangle is V2, V4, V3, matching the index order 1, 3, 2 used with index
				// buffers.
				Tri tri1 = new Tri(quad.V1, quad.V2, quad.V3), tri2 = new Tri(quad.V2, quad.V4, quad.V3);
				((Tri*)gs.InternalDataPointer)[index * 2]		= tri1;
				((Tri*)gs.InternalDataPointer)[index * 2 + 1] = tri2;
			}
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

		internal IndexBuffer getIndexBuffer()
		{
			return iBuffer;
		}

		//locks the data buffer for reading and writing
		private void lockBuf()
		{
			//skip if buffer not created
			if(vBuffer == null) return;

			gs = vBuffer.Lock(0, 0, LockFlags.None);
			locked = true;
		}

		//unlocks the data buffer so geometry can be rendered using it
		private void unlockBuf()
		{
			//skip if buffer not created
			if(vBuffer == null) return;

			gs.Dispose();
			gs = null;
			vBuffer.Unlock();
			locked = false;
		}

		//used when the buffers need to be recreated, for example after resizing
		private unsafe void createBuffers()
		{
			if(size > 0)
			{
				// Four shared vertices per quad with indices, six unshared vertices without.
				vBuffer = new VertexBuffer(typeof(Vert), dis.supportsIndexBuffers ? size * 4 : size * 6, dev, 0, VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Texture1, Pool.Managed);

				if(dis.supportsIndexBuffers)
				{
					iBuffer = new IndexBuffer(typeof(int), size * 6, dev, 0, Pool.Managed);
					// This local stream shadows the field, so the vertex lock state is untouched.
					GraphicsStream gs = iBuffer.Lock(0, 0, LockFlags.None);

					//precalculate constant indices
					int* indices = (int*)gs.InternalDataPointer;
					for(int i = 0; i < size; i++)
					{
						// Quad i uses indices 6i..6i+5 over vertices 4i..4i+3; quad 2 writes
						// 8,9,10,9,11,10 at indices 12 to 17.
						int a = i * 6, b = i * 4;
						indices[a+0] = b + 0;
						indices[a+1] = b + 1;
						indices[a+2] = b + 2;
						indices[a+3] = b + 1;
						indices[a+4] = b + 3;
						indices[a+5] = b + 2;
					}

					// The index data never changes after this, so the buffer is unlocked at once.
					gs.Dispose();
					gs = null;
					iBuffer.Unlock();
				}
			}

			locked = false;
		}
	}
}
