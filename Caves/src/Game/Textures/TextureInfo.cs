using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;

namespace Caves.Game.Textures
{
    /// <summary>
    /// A texture bundled with its outline polygon, its draw offset and the physics shape built for
    /// it.
    /// </summary>
    class TextureInfo
    {
        public Texture Texture { get; set; }
        public Polygon Polygon { get; set; }
        public Vector Offset { get; set; }
        /// <summary>
        /// Fully qualified so it is not confused with the Ixmeno shape types.
        /// </summary>
        public Physics2DDotNet.Shapes.IShape Shape { get; set; }

        public TextureInfo(Texture texture, Polygon polygon, Vector offset, Physics2DDotNet.Shapes.IShape shape)
        {
            Texture = texture;
            Polygon = polygon;
            Offset = offset;
            Shape = shape;
        }
    }
}
