/*
 * Tests that TerpDouble runs linearly between values over a time span and, when retargeted, starts
 * from the value reached at that moment.
 */
using Ixmeno.Interpolation;
using Xunit;

namespace Ixmeno.Tests
{
	public class InterpolationTests
	{
		[Fact]
		public void TerpDoubleInterpolatesAndRetargetsFromTheCurrentValue()
		{
			TerpDouble t = new TerpDouble(10, 0, 20, 100);
			Assert.Equal(12.5, t.Interpolate(25));
			Assert.Equal(20, t.Interpolate(500));
			// At time 50 the value is 15; the new target is 0 at 150, so time 100 is halfway: 7.5.
			t.SetValue(50, 0, 150);
			Assert.Equal(15, t.Interpolate(0));
			Assert.Equal(7.5, t.Interpolate(100));
		}
	}
}
