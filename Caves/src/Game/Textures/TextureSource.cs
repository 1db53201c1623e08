/*
 * Two texture origins, Common and Level; Common is the zero default.
 */
namespace Caves.Game.Textures
{
    enum TextureSource
    {
        Common,
        Level
    }
}
