/*
 * Tests that an AnimatrixList combines its entries' matrices in order at a given time, loops times
 * outside its range, and keeps its entry types and values through a binary round trip.
 */
using System.IO;
using Ixmeno.Animation;
using Ixmeno.Serialization;
using Xunit;
using V3 = Ixmeno.Geometry.Dim3.Vector;

namespace Ixmeno.Tests
{
	public class AnimationTests
	{
		[Fact]
		public void AnimatrixListAppliesEntriesInOrder()
		{
			AnimatrixList list = new AnimatrixList
			{
				new ScalingXAnimatrix(100, new float[] { 1, 3 }),
				new TranslationZAnimatrix(100, new float[] { 4 })
			};
			// At time 50 the x scale is halfway, 2; the translation follows the scaling.
			V3 v = list.Compute(50).TransformVector(new V3(1, 1, 1));
			// Traced: x 1*2 = 2, y stays 1, z 1+4 = 5. The Close comparer allows a small rounding
			// error.
			Assert.Equal(new[] { 2.0, 1, 5 }, new[] { v.X, v.Y, v.Z }, new Close());
			// A time before the start loops back as well.
			Assert.Equal(list.Compute(50), list.Compute(-50));
		}

		[Fact]
		public void AnimatrixListReadsBackFromBinary()
		{
			AnimatrixList list = new AnimatrixList { new ScalingXAnimatrix(100, new float[] { 1, 3 }), new TranslationZAnimatrix(100, new float[] { 4 }) };
			byte[] data = Serializer.Default.BinarySerialize(list);
			AnimatrixList back = Serializer.Default.BinaryDeserialize<AnimatrixList>(new BinaryReader(new MemoryStream(data)));
			Assert.IsType<ScalingXAnimatrix>(back[0]);
			Assert.IsType<TranslationZAnimatrix>(back[1]);
			// Equal matrices at time 50 show that the keyframe values came back along with the
			// types.
			Assert.Equal(list.Compute(50), back.Compute(50));
		}
	}

	/// <summary>
	/// Compares doubles within 1e-4. GetHashCode returns 0 for every value, so values counted as
	/// equal never hash apart.
	/// </summary>
	class Close : System.Collections.Generic.IEqualityComparer<double>
	{
		public bool Equals(double a, double b) { return System.Math.Abs(a - b) < 1e-4; }
		public int GetHashCode(double d) { return 0; }
	}
}
