/*
 * Builds a matrix that scales only along Y, using the value the base Animatrix interpolates for
 * the given time and keeping X and Z at 1.
 */
using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
	[Ixmeno.Serialization.AutoSerializable]
	[Ixmeno.Serialization.DeserializeOnce]
	public class ScalingYAnimatrix : Animatrix
	{
		/// <summary>
		/// A single value of 1 leaves the Y scale unchanged.
		/// </summary>
		public ScalingYAnimatrix(int duration) : base(duration, new float[] { 1 })
		{ }

		public ScalingYAnimatrix(int duration, float[] values) : base(duration, values)
		{ }

		public override Matrix ComputeMatrix(int time)
		{
			return Matrix.Scaling(1.0f, interpolateValues(time), 1.0f);
		}
	}
}
