/*
 * Contract for an object tied to a Game: it exposes bounds and centroid, can be translated and
 * rotated about itself or a point, clones itself into a chosen game, and reports the texture keys
 * it uses.
 */
using System.Collections.Generic;
using Ixmeno.Geometry.Dim2;
using Caves.Game.Textures;

namespace Caves.Game
{
    interface IGameObject
    {
        Game Game { get; }
        Rect BoundingRect { get; }
        Vector Centroid { get; }

        void Translate(Vector v);
        void Rotate(Ixmeno.Geometry.Angle r);
        void RotateAround(Vector v, Ixmeno.Geometry.Angle r);

        IGameObject Clone(Game into = null);

        IEnumerable<TextureKey> UsedTextures { get; }
    }
}
