/*
 * An immutable set of four flags for which kinds of editor objects are shown normally;
 * Background.Draw reads Backgrounds to pick its draw color.
 */
using Ixmeno.Vcr;

namespace Caves.Editor
{
    class FilterSettings
    {
        public readonly bool Polyjects;
        public readonly bool Characters;
        public readonly bool Backgrounds;
        public readonly bool Pins;
        /// <summary>
        /// Every flag is on by default, and the readonly fields cannot change after construction.
        /// </summary>
        public FilterSettings()
        {
            Polyjects = true;
            Characters = true;
            Backgrounds = true;
            Pins = true;
        }

        public FilterSettings(bool polyjects, bool characters, bool backgrounds, bool pins)
        {
            Polyjects = polyjects;
            Characters = characters;
            Backgrounds = backgrounds;
            Pins = pins;
        }
    }
}
