using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
	[Ixmeno.Serialization.AutoSerializable]
	[Ixmeno.Serialization.DeserializeOnce]
	public class ScalingZAnimatrix : Animatrix
	{
		/// <summary>
		/// The single value 1 leaves the scale unchanged. X and Y stay at 1.
		/// </summary>
		public ScalingZAnimatrix(int duration) : base(duration, new float[] { 1 })
		{ }

		public ScalingZAnimatrix(int duration, float[] values) : base(duration, values)
		{ }

		public override Matrix ComputeMatrix(int time)
		{
			return Matrix.Scaling(1.0f, 1.0f, interpolateValues(time));
		}
	}
}
