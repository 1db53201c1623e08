using System.Collections.Generic;

namespace Ixmeno.Serialization
{
	/// <summary>
	/// Tracks the progress of nested work as a fraction from 0 to 1. PushRatio splits the current
	/// step into sub-steps, Increment advances one step and PopRatio returns to the parent range.
	/// Progress may be read from another thread while the work runs.
	/// </summary>
	public class ProgressTracker
	{
		private class Range
		{
			public double Start, Size;
			public int Steps, Done;
		}

		private readonly Stack<Range> ranges = new Stack<Range>();
		private readonly object sync = new object();
		private double progress;

		public ProgressTracker()
		{
			ranges.Push(new Range { Start = 0, Size = 1, Steps = 1 });
		}

		/// <summary>
		/// Splits the current step into the given number of steps.
		/// </summary>
		public void PushRatio(int steps)
		{
			PushRatio(steps, 1);
		}

		/// <summary>
		/// Splits the next weight steps of the current range into the given number of steps.
		/// </summary>
		public void PushRatio(int steps, int weight)
		{
			lock (sync)
			{
				Range top = ranges.Peek();
				double step = top.Steps > 0 ? top.Size / top.Steps : 0;
				double start = top.Start + step * top.Done;
				double size = step * weight;
				if (start + size > top.Start + top.Size)
					size = top.Start + top.Size - start;
				ranges.Push(new Range { Start = start, Size = size < 0 ? 0 : size, Steps = steps });
			}
		}

		/// <summary>
		/// Advances the current range by one step.
		/// </summary>
		public void Increment()
		{
			lock (sync)
			{
				Range top = ranges.Peek();
				if (top.Done < top.Steps)
					top.Done++;
				double p = top.Steps > 0 ? top.Start + top.Size * top.Done / top.Steps : top.Start + top.Size;
				if (p > progress)
					progress = p;
			}
		}

		/// <summary>
		/// Returns to the parent range; the outermost range is never removed.
		/// </summary>
		public void PopRatio()
		{
			lock (sync)
			{
				if (ranges.Count > 1)
					ranges.Pop();
			}
		}

		/// <summary>
		/// Gets the fraction of the work done, from 0 to 1.
		/// </summary>
		public double Progress
		{
			get { lock (sync) return progress; }
		}
	}
}
