/*
 * Two pin kinds, Nail and Hinge; Nail is the zero default.
 */
namespace Caves.Game.Pins
{
    enum PinType
    {
        Nail,
        Hinge,
    }
}
