/*
 * Builds a matrix that moves only along Y, by the value the base Animatrix interpolates for the
 * given time, with X and Z offsets at 0.
 */
using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
	[Ixmeno.Serialization.AutoSerializable]
	[Ixmeno.Serialization.DeserializeOnce]
	public class TranslationYAnimatrix : Animatrix
	{
		/// <summary>
		/// A single value of 0 means no movement.
		/// </summary>
		public TranslationYAnimatrix(int duration) : base(duration, new float[] {0})
		{ }

		public TranslationYAnimatrix(int duration, float[] values) : base(duration, values)
		{ }

		public override Matrix ComputeMatrix(int time)
		{
			return Matrix.Translation(0, interpolateValues(time), 0);
		}
	}
}
