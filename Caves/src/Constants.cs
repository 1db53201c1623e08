/*
 * Holds fixed limits, data folder paths and the volume conversion shared across the game; every
 * value is either constant or static, so no setup is needed before use.
 */
using System;

using Ixmeno.Graphics;

namespace Caves
{
    public static class Constants
    {
        public const int MinResolutionWidth = 800;
        public const int MinResolutionHeight = 600;
        public const int MinResolutionDepth = 15;
        public const int MinVolume = 0;
        public const int MaxVolume = 100;

        /// <summary>
        /// Turns a volume on the MinVolume to MaxVolume scale into a fraction by dividing by 100.0,
        /// so 50 gives 0.5; values outside that range are not clamped.
        /// </summary>
        public static double GetVolumeFactor(int volume)
        {
            return volume / 100.0;
        }

        public static readonly string Version = "pre-alpha";
        public static readonly string TexturesPath = "Data\\Textures";
        public static readonly string LevelsPath = "Data\\Levels";
        public static readonly string ObjectsPath = "Data\\Objects";
        public static readonly string DefaultTextureImportPath = ".";
    }
}
