/*
 * Tests that the profiler charges nested sections against a scripted clock.
 */
using Ixmeno.Profiling;
using Ixmeno.Tests.AppTests;
using Xunit;

namespace Ixmeno.Tests
{
	public class ProfilingTests
	{
		[Fact]
		public void ProfilerTimesNestedSections()
		{
			// The clock reads 0, 10, 30, 50 in order: inner spans 10 to 30 and outer 0 to 50, so
			// outer's own time is 50 − 20 = 30.
			Profiler prof = new Profiler(new TestClock { Times = new[] { 0, 10, 30, 50 } });
			Element outer = new Element("outer"), inner = new Element("inner");
			using (prof.Begin(outer))
			using (prof.Begin(inner))
			{
			}
			Assert.Equal(new[] { 50, 30, 1 }, new[] { outer.TotalWithChildren, outer.TotalWithoutChildren, outer.NumCalls });
			Assert.Equal(new[] { 20, 20, 1 }, new[] { inner.TotalWithChildren, inner.TotalWithoutChildren, inner.NumCalls });
		}
	}
}
