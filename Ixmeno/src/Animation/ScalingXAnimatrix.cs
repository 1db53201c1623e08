using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
	[Ixmeno.Serialization.AutoSerializable]
	[Ixmeno.Serialization.DeserializeOnce]
	public class ScalingXAnimatrix : Animatrix
	{
		/// <summary>
		/// The single value 1 leaves the scale unchanged. Y and Z stay at 1.
		/// </summary>
		public ScalingXAnimatrix(int duration) : base(duration, new float[] { 1 })
		{ }

		public ScalingXAnimatrix(int duration, float[] values) : base(duration, values)
		{ }

		public override Matrix ComputeMatrix(int time)
		{
			return Matrix.Scaling(interpolateValues(time), 1.0f, 1.0f);
		}
	}
}
