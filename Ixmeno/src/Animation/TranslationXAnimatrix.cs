/*
 * Animates a shift along X: the value interpolated for a time becomes the X offset of a
 * translation, with Y and Z at zero.
 */
using System;

using Ixmeno.Serialization;
using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
    [AutoSerializable, DeserializeOnce]
    public class TranslationXAnimatrix : Animatrix
    {
        /// <summary>
        /// Starts with the single value 0, so it shows no movement until values are set.
        /// </summary>
        public TranslationXAnimatrix(Int32 duration)
            : base(duration, 0)
        {
        }

        public TranslationXAnimatrix(Int32 duration, Single[] values)
            : base(duration, values)
        {
        }

        public override Matrix ComputeMatrix(Int32 time)
        {
            return Matrix.Translation(this.interpolateValues(time), 0, 0);
        }
    }
}
