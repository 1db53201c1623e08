/*
 * An animated rotation in the XY plane: the base Animatrix interpolates the stored values at a
 * given time, and ComputeMatrix turns that result into a rotation matrix.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using DorsaTor;

namespace Ixmeno.Animation
{
    [AutoSerializable, DeserializeOnce]
    public class RotationXYAnimatrix : Animatrix
    {
        /// <summary>
        /// Starts with a single value of zero.
        /// </summary>
        public RotationXYAnimatrix(int duration) : base(duration, new float[1]) { }
        public RotationXYAnimatrix(int duration, float[] values) : base(duration, values) { }
        
        public override Matrix ComputeMatrix(int time)
        {
            return Matrix.RotationXY(interpolateValues(time));
        }
    }
}
