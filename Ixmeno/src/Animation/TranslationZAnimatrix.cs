using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
	[Ixmeno.Serialization.AutoSerializable]
	[Ixmeno.Serialization.DeserializeOnce]
	public class TranslationZAnimatrix : Animatrix
	{
		/// <summary>
		/// The single value 0 gives no offset. X and Y are always 0.
		/// </summary>
		public TranslationZAnimatrix(int duration) : base(duration, new float[] {0})
		{ }

		public TranslationZAnimatrix(int duration, float[] values) : base(duration, values)
		{ }

		public override Matrix ComputeMatrix(int time)
		{
			return Matrix.Translation(0, 0, interpolateValues(time));
		}
	}
}
