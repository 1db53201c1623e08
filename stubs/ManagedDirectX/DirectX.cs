// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX): the matrix and vector math, the graphics stream
// over locked resource memory and the base exception; only the members the project calls.
using System;
using System.IO;

namespace Microsoft.DirectX
{
	/// <summary>
	/// Row-vector matrix: a point transforms as v * M, and M41..M43 hold the translation.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = new Matrix();
			m.M11 = x; m.M22 = y; m.M33 = z; m.M44 = 1;
			return m;
		}

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Scaling(1, 1, 1);
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			float[] x = a.toArray(), y = b.toArray(), r = new float[16];
			for(int i = 0; i < 4; i++)
			{
				for(int j = 0; j < 4; j++)
				{
					for(int k = 0; k < 4; k++)
					{
						r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
					}
				}
			}
			return new Matrix { M11 = r[0], M12 = r[1], M13 = r[2], M14 = r[3], M21 = r[4], M22 = r[5], M23 = r[6], M24 = r[7],
				M31 = r[8], M32 = r[9], M33 = r[10], M34 = r[11], M41 = r[12], M42 = r[13], M43 = r[14], M44 = r[15] };
		}

		private float[] toArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x; Y = y; Z = z;
		}
	}

	/// <summary>
	/// A stream over locked resource memory. Disposing it leaves the memory to its resource.
	/// </summary>
	public class GraphicsStream : UnmanagedMemoryStream
	{
		private unsafe byte* data;

		public unsafe GraphicsStream(byte* data, long length) : base(data, length, length, FileAccess.ReadWrite)
		{
			this.data = data;
		}

		public unsafe void* InternalDataPointer { get { return data; } }
	}

	public class DirectXException : Exception
	{
		public DirectXException(string message) : base(message) {}
	}
}
