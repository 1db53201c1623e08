using System;

namespace Ixmeno.Graphics
{
    /// <summary>
    /// Encapsulation of a 4 by 4 matrix of precomputed transform values. These
    /// are stored as a two-dimensional array split into fields.
    /// <para>The Matrix object is immutable, as all operations on it return new
    /// Matrices.</para>
    /// <para>Matrix operations follow row-major order semantics. Row-major
    /// order semantics means that as with normal matrices, the first subscript
    /// represents the row, and the second subscript represents the column.</para>
    /// </summary>
    [Serialization.AutoSerializable]
    public class Matrix : IEquatable<Matrix>
    {
        // ================================
        // PUBLIC FIELDS
        // ================================

        /// <summary>
        /// A matrix that has no transformation.
        /// </summary>
        public static readonly Matrix Empty = new Matrix();

        /// <summary>
        /// A matrix that transforms vectors to have the same coordinates.
        /// </summary>
        public static readonly Matrix Identity = new Matrix(1, 0, 0, 0,
                                                            0, 1, 0, 0,
                                                            0, 0, 1, 0,
                                                            0, 0, 0, 1);

        // ================================
        // AUTO-SERIALIZED DATA FIELDS
        // ================================

        /// <summary>
        /// XX component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float XX;

        /// <summary>
        /// XY component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float XY;

        /// <summary>
        /// XZ component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float XZ;

        /// <summary>
        /// XW component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float XW;

        /// <summary>
        /// YX component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float YX;

        /// <summary>
        /// YY component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float YY;

        /// <summary>
        /// YZ component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float YZ;

        /// <summary>
        /// YW component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float YW;

        /// <summary>
        /// ZX component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float ZX;

        /// <summary>
        /// ZY component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float ZY;

        /// <summary>
        /// ZZ component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float ZZ;

        /// <summary>
        /// ZW component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float ZW;

        /// <summary>
        /// WX component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float WX;

        /// <summary>
        /// WY component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float WY;

        /// <summary>
        /// WZ component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float WZ;

        /// <summary>
        /// WW component of the transform.
        /// </summary>
        [Serialization.Serial]
        public readonly float WW;

        // ================================
        // PRIVATE FIELDS
        // ================================

        private bool hashCodeKnown = false;
        /// <summary>
        /// Computed at most once by GetHashCode. The components it reads are readonly, so the value
        /// cannot go stale.
        /// </summary>
        private int hashCode;

        /// <summary>
        /// Filled on the first call to Transpose or Invert and returned on later calls. An inverse
        /// built by Invert points its own inverse back at this instance.
        /// </summary>
        private Matrix transpose = null;
        private Matrix inverse = null;

        /// <summary>
        /// Filled on the first Determinant read. Invert reads it through that property.
        /// </summary>
        private bool determinantKnown = false;
        private float determinant;

        // ================================
        // CONSTRUCTORS
        // ================================

        /// <summary>
        /// Initializes an empty Matrix whose components are all zero.
        /// </summary>
        public Matrix()
        {
        }

        /// <summary>
        /// Initializes an Matrix from the sixteen defaults for the components.
        /// </summary>
        /// <param name="xx">XX component.</param>
        /// <param name="xy">XY component.</param>
        /// <param name="xz">XZ component.</param>
        /// <param name="xw">XW component.</param>
        /// <param name="yx">YX component.</param>
        /// <param name="yy">YY component.</param>
        /// <param name="yz">YZ component.</param>
        /// <param name="yw">YW component.</param>
        /// <param name="zx">ZX component.</param>
        /// <param name="zy">ZY component.</param>
        /// <param name="zz">ZZ component.</param>
        /// <param name="zw">ZW component.</param>
        /// <param name="wx">WX component.</param>
        /// <param name="wy">WY component.</param>
        /// <param name="wz">WZ component.</param>
        /// <param name="ww">WW component.</param>
        public Matrix(float xx, float xy, float xz, float xw,
                      float yx, float yy, float yz, float yw,
                      float zx, float zy, float zz, float zw,
                      float wx, float wy, float wz, float ww)
        {
            // Arguments run row by row: the first four form the X row. The fourth argument of each
            // row (xw, yw, zw) holds the translation that TransformVector adds.
            XX = xx;
            XY = xy;
            XZ = xz;
            XW = xw;

            YX = yx;
            YY = yy;
            YZ = yz;
            YW = yw;

            ZX = zx;
            ZY = zy;
            ZZ = zz;
            ZW = zw;

            WX = wx;
            WY = wy;
            WZ = wz;
            WW = ww;
        }

        /// <summary>
        /// Initializes a Matrix from a two-dimensional array. The lengths of
        /// both sides of the array must be 4; otherwise, an exception is
        /// thrown.
        /// </summary>
        /// <param name="array">Array of components.</param>
        /// <exception cref="System.ArgumentException">Thrown when the lengths
        /// of the matrix are not 4.</exception>
        public Matrix(float[,] array)
        {
            // The shape is checked before any element is read, so a wrong size throws
            // ArgumentException rather than IndexOutOfRangeException.
            if (array.GetLength(0) != 4 || array.GetLength(1) != 4)
                throw new System.ArgumentException("Width and height of array float["
                                            + array.GetLength(0) + "," + array.GetLength(1)
                                            + "] must have width 4 and height 4.");

            // The first subscript is the row and the second the column: array[0, 3] becomes XW.
            XX = array[0, 0];
            XY = array[0, 1];
            XZ = array[0, 2];
            XW = array[0, 3];
            YX = array[1, 0];
            YY = array[1, 1];
            YZ = array[1, 2];
            YW = array[1, 3];
            ZX = array[2, 0];
            ZY = array[2, 1];
            ZZ = array[2, 2];
            ZW = array[2, 3];
            WX = array[3, 0];
            WY = array[3, 1];
            WZ = array[3, 2];
            WW = array[3, 3];
        }

        /// <summary>
        /// Deserializes a Matrix from a serializer node.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="node">The node.</param>
        /// <param name="progressTracker">The progress-tracking
        /// instance.</param>
        public Matrix(Serialization.Serializer s, TreeData.INode node, Serialization.ProgressTracker progressTracker)
        {
            // It can either be a list serialized as a two-dimensional array,
            // or it can be serialized the old-fashioned way.

            if (node is TreeData.List)
            {
                float[,] ary = s.TreeDeserialize(node, typeof(float[,])) as float[,];

                // A list must be exactly 4 by 4. Any other shape throws DeserializeException
                // naming the node path.
                if (ary.GetLength(0) != 4 || ary.GetLength(1) != 4)
                    throw new Serialization.DeserializeException("Cannot deserialize a Matrix from node at path \""
                                                           + node.FullPath + "\" because its width and/or height "
                                                           + "are not length 4.");

                // Uses the same row-by-column mapping as the array constructor.
                XX = ary[0, 0];
                XY = ary[0, 1];
                XZ = ary[0, 2];
                XW = ary[0, 3];
                YX = ary[1, 0];
                YY = ary[1, 1];
                YZ = ary[1, 2];
                YW = ary[1, 3];
                ZX = ary[2, 0];
                ZY = ary[2, 1];
                ZZ = ary[2, 2];
                ZW = ary[2, 3];
                WX = ary[3, 0];
                WY = ary[3, 1];
                WZ = ary[3, 2];
                WW = ary[3, 3];
            }

            else
                // Serialize the component parts of a Matrix.
                s.TreeFill(this, node, false);
        }

        // ================================
        // PUBLIC METHODS
        // ================================

        /// <summary>
        /// Tests an object for equality to this Matrix.
        /// <para>Requests for equality against non-Matrix objects will always
        /// return false.</para>
        /// </summary>
        /// <param name="obj">The object to test for equality.</param>
        /// <returns>A boolean indicating equality.</returns>
        public override bool Equals(object obj)
        {
            // The is test is false for null, so null never reaches Equals(Matrix) from here.
            return obj is Matrix && Equals(obj as Matrix);
        }

        /// <summary>
        /// Tests a Matrix to determine if it equals this Matrix.
        /// </summary>
        /// <param name="m">The other Matrix.</param>
        /// <returns>A boolean indicating equality.</returns>
        public bool Equals(Matrix m)
        {
            // A matching reference wins before any component is read. This also makes a matrix
            // holding NaN equal to itself.
            if (ReferenceEquals(this, m)) return true;
            if (ReferenceEquals(m, null)) return false;

            // Components compare with float !=, so 0 and -0 count as equal, and NaN never matches
            // another instance.
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    if (this[j, i] != m[j, i]) return false;

            return true;
        }

        /// <summary>
        /// Computes a consistent hash code for this Matrix regardless of the
        /// ordering of calls to GetHashCode().
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // XOR ignores order. Any value that occurs an even number of times cancels, so
            // Identity (four 1s, twelve 0s) and Empty both hash to 0.
            if (!hashCodeKnown)
            {
                for (int i = 0; i < 4; ++i)
                    for (int j = 0; j < 4; ++j)
                        hashCode ^= this[j, i].GetHashCode();
                hashCodeKnown = true;
            }

            return hashCode;
        }

        /// <summary>
        /// Transforms a vector using the translation, scaling, and rotation
        /// components of this Matrix, returning the result.
        /// </summary>
        /// <param name="v">The vector to transform.</param>
        /// <returns>Transformed vector.</returns>
        public Ixmeno.Geometry.Dim3.Vector TransformVector(Ixmeno.Geometry.Dim3.Vector v)
        {
            var result = new Ixmeno.Geometry.Dim3.Vector();

            // v is treated as a point with w = 1, so the fourth column adds translation.
            result.X = XX * v.X + XY * v.Y + XZ * v.Z + XW * 1;
            result.Y = YX * v.X + YY * v.Y + YZ * v.Z + YW * 1;
            result.Z = ZX * v.X + ZY * v.Y + ZZ * v.Z + ZW * 1;
            // The W row gives the divisor. Only X and Y are divided, and Z keeps its undivided
            // value. A zero divisor gives infinity or NaN in double arithmetic rather than an
            // exception. With Translation(1, 2, 3) the divisor is 1, and (1, 1, 1) becomes (2, 3,
            // 4).
            double div = WX * v.X + WY * v.Y + WZ * v.Z + WW * 1;
            result.X = result.X / div;
            result.Y = result.Y / div;

            return result;
        }

        /// <summary>
        /// Transforms a vector using the inverse transformation of the
        /// translation, scaling, and rotation components of this Matrix,
        /// returning the result.
        /// </summary>
        /// <param name="v">The vector to transform.</param>
        /// <returns>Transformed vector.</returns>
        public Ixmeno.Geometry.Dim3.Vector UntransformVector(Ixmeno.Geometry.Dim3.Vector v)
        {
            // Uses the cached inverse. Throws InvalidOperationException when the determinant is 0,
            // as for any Perspective matrix, whose fourth column is all zero.
            return Invert().TransformVector(v);
        }

        /// <summary>
        /// Produces a two-dimensional array of the components of this matrix.
        /// </summary>
        /// <returns>Array of the components of this matrix.</returns>
        public float[,] ToArray()
        {
            // Same layout as the array constructor, so new Matrix(m.ToArray()) equals m.
            float[,] ret = new float[4, 4];

            ret[0, 0] = XX;
            ret[0, 1] = XY;
            ret[0, 2] = XZ;
            ret[0, 3] = XW;

            ret[1, 0] = YX;
            ret[1, 1] = YY;
            ret[1, 2] = YZ;
            ret[1, 3] = YW;

            ret[2, 0] = ZX;
            ret[2, 1] = ZY;
            ret[2, 2] = ZZ;
            ret[2, 3] = ZW;

            ret[3, 0] = WX;
            ret[3, 1] = WY;
            ret[3, 2] = WZ;
            ret[3, 3] = WW;

            return ret;
        }

        /// <summary>
        /// Produces a new Matrix that puts this transformation into effect in
        /// addition to the transformation given by the specified Matrix.
        /// </summary>
        /// <param name="m">Computed Matrix transformation.</param>
        /// <returns>New composite Matrix.</returns>
        public Matrix AddTransform(Matrix m)
        {
            // TransformVector multiplies the matrix by a column vector, so in m * this the current
            // transform acts first and m second. Translation(1, 0, 0).AddTransform(Scaling(2, 2,
            // 2)) maps the origin to (2, 0, 0).
            return m * this;
        }

        /// <summary>
        /// Produces a new Matrix that puts the specified transformation into
        /// effect before this transformation, returning a Matrix that combines
        /// the result of this transformation with the specified Matrix.
        /// </summary>
        /// <param name="m">Computed Matrix transformation.</param>
        /// <returns>New composite Matrix.</returns>
        public Matrix PushTransform(Matrix m)
        {
            // Here m acts first: Translation(1, 0, 0).PushTransform(Scaling(2, 2, 2)) maps the
            // origin to (1, 0, 0).
            return this * m;
        }

        /// <summary>
        /// Creates a new Matrix that is the transpose of this Matrix.
        /// </summary>
        /// <returns>Transposed Matrix.</returns>
        public Matrix Transpose()
        {
            // Built once and reused. Unlike Invert, the result is not linked back, so transposing
            // it again builds another Matrix.
            if (transpose == null)
            {
                float[,] t = new float[4, 4];
                for (int i = 0; i < 4; ++i)
                    for (int j = 0; j < 4; ++j)
                        t[j, i] = this[i, j];
                transpose = new Matrix(t);
            }

            return transpose;
        }

        /// <summary>
        /// Creates a new Matrix that is the inverse of this Matrix.
        /// </summary>
        /// <returns>Inverse of this Matrix.</returns>
        public Matrix Invert()
        {
            if (inverse == null)
            {
                float[,] matrix = new float[4, 4];
                // Read through the property so the cached value is shared.
                float det = Determinant;

                // Only an exact zero is rejected. A determinant near zero still yields an inverse
                // with very large entries.
                if (det == 0) throw new InvalidOperationException("Cannot invert a matrix whose determinant is 0.");

                for (int i = 0; i < 4; ++i)
                    for (int j = 0; j < 4; ++j)
                    {
                        // The minor leaves out row i and column j. Indices at or past them shift
                        // up by one.
                        float[,] minor = new float[3, 3];

                        for (int x = 0; x < 3; ++x)
                            for (int y = 0; y < 3; ++y)
                                minor[x, y] = this[x >= i ? x + 1 : x, y >= j ? y + 1 : y];

                        // Cofactor divided by the determinant. Math.Pow(-1, i + j) is +1 when i +
                        // j is even and -1 otherwise.
                        matrix[i, j] = getDeterminant(minor) / det * (float)Math.Pow(-1, i + j);
                    }

                // Transposing the cofactor matrix gives the adjugate over the determinant. Linking
                // the result back means Invert().Invert() returns this same instance without
                // recomputation.
                inverse = (new Matrix(matrix)).Transpose();
                inverse.inverse = this;
            }

            return inverse;
        }

        /// <summary>
        /// Computes the determinant of this Matrix.
        /// </summary>
        /// <returns>Determinant of this Matrix.</returns>
        public float Determinant
        {
            get
            {
                if (!determinantKnown)
                {
                    // Full cofactor expansion of the 4 by 4 array, done once per instance.
                    determinant = getDeterminant(ToArray());
                    determinantKnown = true;
                }

                return determinant;
            }
        }

        /// <summary>
        /// Access a component of this Matrix by subscript.
        /// </summary>
        /// <param name="i">The first subscript.</param>
        /// <param name="j">The second subscript.</param>
        /// <returns>The component.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when a
        /// subscript is outside of the valid range 0..3.</exception>
        public float this[int i, int j]
        {
            get
            {
                // i selects the row (X, Y, Z, W), and j selects the column in the same order.
                switch (i)
                {
                    case 0:
                        switch (j)
                        {
                            case 0: return XX;
                            case 1: return XY;
                            case 2: return XZ;
                            case 3: return XW;

                            default:
                                throw new System.ArgumentOutOfRangeException("Invalid dimension-two matrix index: " + j);
                        }

                    case 1:
                        switch (j)
                        {
                            case 0: return YX;
                            case 1: return YY;
                            case 2: return YZ;
                            case 3: return YW;

                            default:
                                throw new System.ArgumentOutOfRangeException("Invalid dimension-two matrix index: " + j);
                        }

                    case 2:
                        switch (j)
                        {
                            case 0: return ZX;
                            case 1: return ZY;
                            case 2: return ZZ;
                            case 3: return ZW;

                            default:
                                throw new System.ArgumentOutOfRangeException("Invalid dimension-two matrix index: " + j);
                        }

                    case 3:
                        switch (j)
                        {
                            case 0: return WX;
                            case 1: return WY;
                            case 2: return WZ;
                            case 3: return WW;

                            default:
                                throw new System.ArgumentOutOfRangeException("Invalid dimension-two matrix index: " + j);
                        }
                }

                // Reached only when i is outside 0..3. The inner defaults catch a bad j.
                throw new System.ArgumentOutOfRangeException("Invalid dimension-one matrix index: " + i);
            }
        }

        /// <summary>
        /// Produces a new matrix that is the sum of two Matrix arguments.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Sum(Matrix m1, Matrix m2)
        {
            var matrix = new float[4, 4];

            // Element-wise. A null argument throws NullReferenceException at the first index.
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    matrix[i, j] = m1[i, j] + m2[i, j];

            return new Matrix(matrix);
        }

        /// <summary>
        /// Produces a new matrix containing the difference between m2 and m1.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Difference(Matrix m1, Matrix m2)
        {
            var matrix = new float[4, 4];

            // The operands are reversed: the result is m2 minus m1. Operator - passes its operands
            // in the same order, so Identity - Empty yields the negated Identity.
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    matrix[i, j] = m2[i, j] - m1[i, j];

            return new Matrix(matrix);
        }

        /// <summary>
        /// Produces a new matrix product of two Matrix arguments.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Product(Matrix m1, Matrix m2)
        {
            var matrix = new float[4, 4];

            // Entry (j, i) is row j of m1 dotted with column i of m2. Applied to a vector, m2 acts
            // before m1.
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    matrix[j, i] = m1[j, 0] * m2[0, i]
                                 + m1[j, 1] * m2[1, i]
                                 + m1[j, 2] * m2[2, i]
                                 + m1[j, 3] * m2[3, i];

            return new Matrix(matrix);
        }

        /// <summary>
        /// Produces a new Matrix from the scalar product of a Matrix and a
        /// scalar value.
        /// </summary>
        /// <param name="m1">Matrix.</param>
        /// <param name="scalar">Scalar value.</param>
        /// <returns>New Matrix.</returns>
        public static Matrix ScalarProduct(Matrix m1, float scalar)
        {
            var matrix = new float[4, 4];

            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    matrix[i, j] = m1[i, j] * scalar;

            return new Matrix(matrix);
        }

        /// <summary>
        /// Produces a matrix that translates a vector by the given x, y and z
        /// coordinate increments.
        /// </summary>
        /// <param name="x">Translation x.</param>
        /// <param name="y">Translation y.</param>
        /// <param name="z">Translation z.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Translation(float x, float y, float z)
        {
            // The translation sits in the fourth column, which TransformVector multiplies by w =
            // 1.
            return new Matrix(1, 0, 0, x,
                              0, 1, 0, y,
                              0, 0, 1, z,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Produces a matrix that translates a vector by the given vector
        /// coordinate increments.
        /// </summary>
        /// <param name="v">Translation vector.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Translation(Ixmeno.Geometry.Dim3.Vector v)
        {
            // Components are cast to float to fit the matrix storage.
            return Matrix.Translation((float)v.X, (float)v.Y, (float)v.Z);
        }

        /// <summary>
        /// Produces a matrix that scales a vector by the specified coordinate
        /// factors.
        /// </summary>
        /// <param name="w">Scaling factor in X-coordinate.</param>
        /// <param name="h">Scaling factor in Y-coordinate.</param>
        /// <param name="d">Scaling factor in Z-coordinate.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Scaling(float w, float h, float d)
        {
            // WW stays 1, so scaling leaves the divisor in TransformVector unchanged.
            return new Matrix(w, 0, 0, 0,
                              0, h, 0, 0,
                              0, 0, d, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Produces a matrix that scales a vector by the given vector.
        /// </summary>
        /// <param name="v">Scaling vector.</param>
        /// <returns>New matrix.</returns>
        public static Matrix Scaling(Ixmeno.Geometry.Dim3.Vector v)
        {
            return Matrix.Scaling((float)v.X, (float)v.Y, (float)v.Z);
        }

        /// <summary>
        /// Produces a matrix that rotates a vector in the (x, y) plane around
        /// the Z-axis by the specified angle.
        /// </summary>
        /// <param name="a">Angle.</param>
        /// <returns>New matrix.</returns>
        public static Matrix RotationXY(Ixmeno.Geometry.Angle a)
        {
            // Math.Cos and Math.Sin take the converted double as radians. A quarter turn maps (1,
            // 0, 0) to (0, 1, 0).
            return new Matrix((float)Math.Cos((double)a), -(float)Math.Sin((double)a), 0, 0,
                              (float)Math.Sin((double)a), (float)Math.Cos((double)a), 0, 0,
                              0, 0, 1, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Produces a matrix that rotates a vector in the (x, z) plane around
        /// the Y-axis by the specified angle.
        /// </summary>
        /// <param name="a">Angle.</param>
        /// <returns>New matrix.</returns>
        public static Matrix RotationXZ(Ixmeno.Geometry.Angle a)
        {
            // The sine signs sit opposite to the other two rotations. A quarter turn maps (1, 0,
            // 0) to (0, 0, -1) and (0, 0, 1) to (1, 0, 0).
            return new Matrix((float)Math.Cos((double)a), 0, (float)Math.Sin((double)a), 0,
                              0, 1, 0, 0,
                              -(float)Math.Sin((double)a), 0, (float)Math.Cos((double)a), 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Produces a matrix that rotates a vector in the (y, z) plane around
        /// the X-axis by the specified angle.
        /// </summary>
        /// <param name="a">Angle.</param>
        /// <returns>New matrix.</returns>
        public static Matrix RotationYZ(Ixmeno.Geometry.Angle a)
        {
            // A quarter turn maps (0, 1, 0) to (0, 0, 1).
            return new Matrix(1, 0, 0, 0,
                              0, (float)Math.Cos((double)a), -(float)Math.Sin((double)a), 0,
                              0, (float)Math.Sin((double)a), (float)Math.Cos((double)a), 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Produces a matrix that rotates a vector in space around the axes by
        /// the specified angles.
        /// </summary>
        /// <param name="v">Vector consisting of the angles by which to rotate
        /// around (x, y, z).</param>
        /// <returns>New matrix.</returns>
        public static Matrix Rotation(Ixmeno.Geometry.Dim3.Vector v)
        {
            // Each AddTransform acts after the previous one, so the rotation about X is applied
            // first, then Y, then Z. The rotations do not commute, so reordering these lines
            // changes the result.
            Matrix rot = Identity;
            rot = rot.AddTransform(Matrix.RotationYZ((Ixmeno.Geometry.Angle)v.X));
            rot = rot.AddTransform(Matrix.RotationXZ((Ixmeno.Geometry.Angle)v.Y));
            rot = rot.AddTransform(Matrix.RotationXY((Ixmeno.Geometry.Angle)v.Z));
            return rot;
        }

        /// <summary>
        /// Produces a matrix that induces perspective from a distance <c>dist</c>
        /// along the Z-axis. This does not project the Z-axis to [0, 1]; instead,
        /// it sets it to the input.
        /// </summary>
        /// <param name="d">Distance from the camera (not the same as the view
        /// frustum distance; rather, the distance that an object appears to
        /// appear before being clipped away.).</param>
        public static Matrix Perspective(float d)
        {
            // The Z row copies the input Z, and the fourth column is zero, so the matrix cannot be
            // inverted. The W row makes the divisor z / d: with d = 10, a point at z = 20 has X
            // and Y halved. An infinite d leaves WZ at 0, and d = 0 gives an infinite WZ.
            return new Matrix(1, 0, 0, 0,
                              0, 1, 0, 0,
                              0, 0, 1, 0,
                              0, 0, (d == float.PositiveInfinity || d == float.NegativeInfinity) ? 0 : (1 / d), 0);
        }

        /// <summary>
        /// Produces a matrix that transforms a vector by the specified scaling,
        /// rotation center, rotation, and translation factors.
        /// </summary>
        /// <param name="scaling">Scaling factors for each dimension.</param>
        /// <param name="rotationCenter">Rotation center in [0, 1].</param>
        /// <param name="rotation">Angle to rotate by in (x, y, z).</param>
        /// <param name="translation">Factors by which to translate each
        /// dimension.</param>
        /// <returns>Transformation matrix.</returns>
        public static Matrix Transformation(Ixmeno.Geometry.Dim3.Vector scaling,
            Ixmeno.Geometry.Dim3.Vector rotationCenter, Ixmeno.Geometry.Dim3.Vector rotation, Ixmeno.Geometry.Dim3.Vector translation)
        {
            // Order matters: scale, move rotationCenter to the origin, rotate, move it back, then
            // translate. The center is subtracted after scaling, so it is in scaled coordinates.
            // With scaling (2, 2, 1), center (1, 0, 0), no rotation and no translation, (1, 0, 0)
            // maps to (2, 0, 0).
            Matrix trans = Identity;
            trans = trans.AddTransform(Matrix.Scaling(scaling));
            trans = trans.AddTransform(Matrix.Translation(-rotationCenter));
            trans = trans.AddTransform(Matrix.Rotation(rotation));
            trans = trans.AddTransform(Matrix.Translation(rotationCenter));
            trans = trans.AddTransform(Matrix.Translation(translation));
            return trans;
        }

        /// <summary>
        /// Produces a matrix that transforms a vector for camera/view
        /// coordinates. Every transformation this method performs is reversed,
        /// but in reverse order.
        /// </summary>
        /// <param name="rotation">Angle by which to rotate in (x, y, z).</param>
        /// <param name="translation">Factors by which to translate each
        /// dimension.</param>
        /// <returns>Transformation matrix.</returns>
        public static Matrix View(Ixmeno.Geometry.Dim3.Vector rotation, Ixmeno.Geometry.Dim3.Vector translation)
        {
            Matrix trans = Identity;
            // Translation comes first so the rotation turns the scene about the camera position.
            // Both inputs are negated, which moves the camera position to the origin before
            // turning.
            trans = trans.AddTransform(Matrix.Translation(-translation));
            trans = trans.AddTransform(Matrix.RotationXY((Ixmeno.Geometry.Angle)(-rotation.Z)));
            trans = trans.AddTransform(Matrix.RotationXZ((Ixmeno.Geometry.Angle)(-rotation.Y)));
            trans = trans.AddTransform(Matrix.RotationYZ((Ixmeno.Geometry.Angle)(-rotation.X)));
            return trans;
        }

        /// <summary>
        /// Produces a matrix that projects a vector to the screen, originating
        /// from an observer at the nearby origin and projected onto the plane z
        /// = near.
        /// </summary>
        /// <param name="viewWidth">Horizontal field of view width in view space.</param>
        /// <param name="viewHeight">Vertical field of view height in view space.</param>
        /// <param name="near">The near plane to project onto.</param>
        /// <param name="far">The far plane to clip to 0.</param>
        /// <returns>Transformation matrix.</returns>
        public static Matrix ProjectionFovPerspective(float viewWidth, float viewHeight, float near, float far)
        {
            // The view width and height at distance near map to 2 units: viewWidth 2 and near 1
            // give a scale of 1.
            float x = 2 * near / (viewWidth);
            float y = 2 * near / (viewHeight);
            // The Z row yields z * (Z - near): 0 on the near plane and far on the far plane. With
            // near 1 and far 101, z is 1.01, and a point at Z = 101 gets 101. far equal to near
            // divides by zero.
            float z = far / (far - near);

            // The W row copies the input Z into the divisor, so X and Y shrink with distance.
            return new Matrix(x, 0, 0, 0,
                              0, y, 0, 0,
                              0, 0, z, -z * near,
                              0, 0, 1, 0);
        }

        /// <summary>
        /// Produces a matrix that projects a vector orthogonally to the unit
        /// square.
        /// </summary>
        /// <param name="width">Width of view interval.</param>
        /// <param name="height">Height of view interval.</param>
        /// <param name="depth">Depth of view interval.</param>
        /// <returns>Transformation matrix.</returns>
        public static Matrix ProjectionOrthogonal(float width, float height, float depth)
        {
            Matrix trans = Identity;
            // Maps x from 0..width to -1..1 and y from 0..height to 1..-1, flipping y. z is
            // divided by depth. With width 800, x values of 0, 400 and 800 land on -1, 0 and 1. A
            // zero width, height or depth gives infinite factors.
            trans = trans.AddTransform(Matrix.Scaling(1 / (width / 2), -1 / (height / 2), 1 / depth));
            trans = trans.AddTransform(Matrix.Translation(-1, 1, 0));
            return trans;
        }

        /// <summary>
        /// Produces a matrix that projects a vector orthogonally to the unit
        /// square based on the given display. The distance scale factor can be
        /// specified; this corresponds to the largest square that fits into
        /// view.
        /// </summary>
        /// <param name="dis">Display on which to project.</param>
        /// <param name="scale">Distance scale factor.</param>
        /// <param name="depth">Depth of view interval.</param>
        /// <returns>Transformation matrix.</returns>
        public static Matrix ProjectionOrthogonal(Display dis, float scale, float depth)
        {
            float width, height;
            width = dis.ScreenSize.Width;
            height = dis.ScreenSize.Height;
            // The longer screen side gets scale, and the shorter side gets a proportional share
            // that keeps the aspect ratio. A 1600 by 900 screen with scale 10 gives 10 by 5.625.
            if (width > height)
                return ProjectionOrthogonal(scale, (height / width) * scale, depth);
            else
                return ProjectionOrthogonal((width / height) * scale, scale, depth);
        }

        // ================================
        // PUBLIC OPERATORS
        // ================================

        /// <summary>
        /// Computes a Matrix that is the sum of two Matrix arguments and
        /// returns it.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>Matrix sum of m1 and m2.</returns>
        public static Matrix operator +(Matrix m1, Matrix m2)
        {
            return Sum(m1, m2);
        }

        /// <summary>
        /// Computes a Matrix that is the difference of two Matrix arguments and
        /// returns it.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>Matrix difference of m1 and m2 (m2 - m1).</returns>
        public static Matrix operator -(Matrix m1, Matrix m2)
        {
            return Difference(m1, m2);
        }

        /// <summary>
        /// Computes a Matrix that is the product of two Matrix arguments and
        /// returns it.
        /// </summary>
        /// <param name="m1">First Matrix argument.</param>
        /// <param name="m2">Second Matrix argument.</param>
        /// <returns>Matrix product of m1 and m2.</returns>
        public static Matrix operator *(Matrix m1, Matrix m2)
        {
            return Product(m1, m2);
        }

        /// <summary>
        /// Computes a Matrix that is the product of a matrix as its first
        /// argument and a scalar as its second argument and returns it.
        /// </summary>
        /// <param name="m1">Matrix argument.</param>
        /// <param name="scalar">Scalar argument.</param>
        /// <returns>Scalar product of m1 and scalar.</returns>
        public static Matrix operator *(Matrix m1, float scalar)
        {
            return ScalarProduct(m1, scalar);
        }

        /// <summary>
        /// Computes a Matrix that is the product of a scalar as its first
        /// argument and a matrix as its second argument and returns it.
        /// </summary>
        /// <param name="scalar">Scalar argument.</param>
        /// <param name="m1">Matrix argument.</param>
        /// <returns>Scalar product of m1 and scalar.</returns>
        public static Matrix operator *(float scalar, Matrix m1)
        {
            return ScalarProduct(m1, scalar);
        }

        /// <summary>
        /// Computes a Matrix that is the product of a matrix as its first
        /// argument and the multiplicative inverse of a scalar as its second
        /// argument and returns it.
        /// </summary>
        /// <param name="m1">Matrix argument.</param>
        /// <param name="scalar">Scalar argument.</param>
        /// <returns>m1 divided by scalar.</returns>
        public static Matrix operator /(Matrix m1, float scalar)
        {
            // Dividing by 0 gives infinite entries, and NaN wherever a component is 0.
            return ScalarProduct(m1, 1 / scalar);
        }

        /// <summary>
        /// Compares two Matrices for equality.
        /// </summary>
        /// <param name="m1">First Matrix.</param>
        /// <param name="m2">Second Matrix.</param>
        /// <returns>Equality boolean.</returns>
        public static bool operator ==(Matrix m1, Matrix m2)
        {
            // A null on the left is handled here. Two nulls compare equal, and one null compares
            // unequal.
            return (ReferenceEquals(m1, null)) ? ReferenceEquals(m2, null) : m1.Equals(m2);
        }

        /// <summary>
        /// Compares two Matrices for inequality.
        /// </summary>
        /// <param name="m1">First Matrix.</param>
        /// <param name="m2">Second Matrix.</param>
        /// <returns>Inequality boolean.</returns>
        public static bool operator !=(Matrix m1, Matrix m2)
        {
            return !(m1 == m2);
        }

        // ================================
        // PRIVATE METHODS
        // ================================

        private static float getDeterminant(float[,] m)
        {
            // Every caller in this class passes a square array: 4 by 4 or a smaller minor of one.
            if (m.GetLength(0) != m.GetLength(1))
                throw new Exception("Internal error: determinants can only be calculated for "
                                   + "square matrices.");

            // The recursion ends at 1 by 1.
            if (m.GetLength(0) == 1)
                return m[0, 0];
            else
            {
                // One buffer is reused for every j. Each pass fills all of it before recursing,
                // and each recursion level allocates its own.
                float[,] minor = new float[m.GetLength(0) - 1, m.GetLength(1) - 1];
                float det = 0;

                for (int j = 0; j < m.GetLength(1); ++j)
                {
                    // The minor drops row j and column 0. Here y is the row and x the column.
                    for (int x = 0; x < minor.GetLength(0); ++x)
                        for (int y = 0; y < minor.GetLength(1); ++y)
                            minor[y, x] = m[y >= j ? y + 1 : y, x + 1];

                    // Expansion down column 0, with signs alternating +, -, +, -.
                    det += getDeterminant(minor) * m[j, 0] * (float)Math.Pow(-1, j);
                }

                return det;
            }
        }
    }
}
