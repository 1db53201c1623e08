using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Animation
{
	/// <summary>
	/// An animatrix that performs an XZ axis rotation.
	/// </summary>
	[AutoSerializable, DeserializeOnce]
	public class RotationXZAnimatrix : Animatrix
	{
		/// <summary>
		/// Constructs a RotationXZAnimatrix
		/// </summary>
		/// <param name="duration"></param>
		public RotationXZAnimatrix(int duration) : base(duration, new float[1]) { }
		/// <summary>
		/// Constructs a RotationXZAnimatrix
		/// </summary>
		/// <param name="duration"></param>
		/// <param name="values"></param>
		public RotationXZAnimatrix(int duration, float[] values) : base(duration, values) { }
		/// <summary>
		/// Generates an XZ rotation matrix.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override Matrix ComputeMatrix(int time)
		{
			// The value eased from the values array is cast to Angle and turned into an XZ
			// rotation; the one-argument constructor gives a single zero value, which is a zero
			// angle.
			return Matrix.RotationXZ((Angle)interpolateValues(time));
		}
	}
}
