/*
 * A serializable value that names a sound to play with a volume and a speed. The explicit
 * interface members expose these public fields through IEffect.
 */
using Ixmeno.Serialization;
using DorsaTor;

namespace Ixmeno.Audio
{
    [AutoSerializable]
    public struct Effect : IEffect
    {
        [Serial, Optional]
        public Sound Sound;
        [Serial, Optional(1f)]
        public double Volume;
        [Serial, Optional(1f)]
        public double Speed;

        Sound IEffect.Sound { get { return Sound; } }
        double IEffect.Volume { get { return Volume; } }
        double IEffect.Speed { get { return Speed; } }
    }
}
