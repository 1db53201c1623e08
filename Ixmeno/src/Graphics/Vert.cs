using System;
using Ixmeno.Geometry.Dim3;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
    // Represents a vertex.
    [AutoSerializable]
    public struct Vert : IEquatable<Vert>
    {
        // The flat normal.
        public static readonly Vec3 FlatNormal = new Vec3(0f, 0f, -1f);


        [Serial]
        public Vec3 Pos;    // 3D position.
        [Serial]
        public Vec3 Norm;   // Position normal.
        [Serial]
        public IntColor Col;// Vertex color.
        [Serial]
        public Vec2 Tex;    // Texture coordinates.

        /// <summary>
        /// Creates a new vertex.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="col"></param>
        /// <param name="tex"></param>
        public Vert(Vec3 pos, IntColor col, Vec2 tex)
        {
            this.Pos = pos;
            // Vertices built without a normal get (0, 0, -1).
            this.Norm = FlatNormal;
            this.Col = col;
            this.Tex = tex;
        }

        /// <summary>
        /// Creates a new vertex.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="col"></param>
        /// <param name="tex"></param>
        public Vert(Vec3 pos, Vec3 norm, IntColor col, Vec2 tex)
        {
            this.Pos = pos;
            this.Norm = norm;
            this.Col = col;
            this.Tex = tex;
        }

        /// <summary>
        /// Compares this vertex to another object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only a boxed Vert can compare equal.
            return obj is Vert && Equals((Vert)obj);
        }

        /// <summary>
        /// Compares this vertex to another.
        /// </summary>
        public bool Equals(Vert vertex)
        {
            // Positions and normals compare exactly per float through Vec3 equality.
            return Pos == vertex.Pos
                && Norm == vertex.Norm
                && Col == vertex.Col
                && Tex == vertex.Tex;
        }

        /// <summary>
        /// Returns a hash built from all of the vertex's properties.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of parts: equal vertices hash equally, but swapping Pos and Norm gives the same
            // hash. Vec3 also XORs its coordinates, so (1,2,3) and (3,2,1) collide.
            return Pos.GetHashCode() ^ Norm.GetHashCode()
                ^ Col.GetHashCode() ^ Tex.GetHashCode();
        }

        /// <summary>
        /// Determines whether the given vertices are equal.
        /// </summary>
        public static bool operator ==(Vert v1, Vert v2) { return v1.Equals(v2); }

        /// <summary>
        /// Determines whether the given vertices are inequal.
        /// </summary>
        public static bool operator !=(Vert v1, Vert v2) { return !v1.Equals(v2); }
    }
}
