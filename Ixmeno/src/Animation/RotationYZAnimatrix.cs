using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Animation
{
	/// <summary>
	/// An animatrix that performs a YZ axis rotation.
	/// </summary>
	[AutoSerializable, DeserializeOnce]
	public class RotationYZAnimatrix : Animatrix
	{
		/// <summary>
		/// Constructs a RotationYZAnimatrix
		/// </summary>
		/// <param name="duration"></param>
		public RotationYZAnimatrix(int duration) : base(duration, new float[1]) { }
		/// <summary>
		/// Constructs a RotationYZAnimatrix
		/// </summary>
		/// <param name="duration"></param>
		/// <param name="values"></param>
		public RotationYZAnimatrix(int duration, float[] values) : base(duration, values) { }
		/// <summary>
		/// Generates a YZ rotation matrix.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override Matrix ComputeMatrix(int time)
		{
			// The value eased from the values array is cast to Angle and turned into a YZ
			// rotation; the one-argument constructor gives a single zero value, which is a zero
			// angle.
			return Matrix.RotationYZ((Angle)interpolateValues(time));
		}
	}
}
