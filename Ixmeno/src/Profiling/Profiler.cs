namespace Ixmeno.Profiling
{
	using System.Collections.Generic;

	using Ixmeno.Time;

	/// <summary>
	/// A simple profiler for collecting data on a game's performance.
	/// This profiler is a stack-based profile, where processes are separated by scopes.
	/// </summary>
	public class Profiler
	{
		private Clock clock;
		private Ender ender;
		/// <summary>
		/// Each entry is one open scope; the top of the stack is the innermost scope being timed.
		/// </summary>
		private Stack<ElementInfo> stack = new Stack<ElementInfo>(100);

		/// <summary>
		/// Creates a new Profiler.
		/// </summary>
		/// <param name="clock">The clock that the profiler will get time information from.</param>
		public Profiler(Clock clock)
		{
			this.clock = clock;
			this.ender = new Ender(this);
		}

		/// <summary>
		/// Begins a process, creating a new scope to end in time.
		/// </summary>
		/// <param name="element">The process element to begin.</param>
		public Ender Begin(Element element)
		{
			// Time spent in the parent up to now is credited to its own-time total before the
			// child starts.
			int ticks = this.getTime();

			if (this.stack.Count > 0)
			{
				ElementInfo prev = this.stack.Peek();
				prev.Element.TotalWithoutChildren += (ticks - prev.TimeWithoutChildren);
			}

			ElementInfo info = new ElementInfo(element, ticks, ticks);
			this.stack.Push(info);
			element.NumCalls++;

			return this.ender;
		}

		/// <summary>
		/// Ends a process.
		/// Be sure to end all scopes, in order.
		/// </summary>
		public void End()
		{
			// Begin and End must pair in strict nesting order, because End always pops the
			// innermost scope.
			int ticks = this.getTime();
			ElementInfo info = this.stack.Pop();
			info.Element.TotalWithChildren += (ticks - info.TimeWithChildren);
			info.Element.TotalWithoutChildren += (ticks - info.TimeWithoutChildren);

			if (this.stack.Count > 0)
			{
				ElementInfo parent = this.stack.Peek();
				// The parent resumes its own-time count from now, so the child's time is left out
				// of the parent's own-time total.
				parent.TimeWithoutChildren = ticks;
			}
		}

		private int getTime()
		{
			this.clock.Poll();
			return this.clock.Time;
		}

		private class ElementInfo
		{
			public Element Element;
			public int TimeWithChildren, TimeWithoutChildren;

			public ElementInfo(Element element, int timeWithChildren, int timeWithoutChildren)
			{
				this.Element = element;
				this.TimeWithChildren = timeWithChildren;
				this.TimeWithoutChildren = timeWithoutChildren;
			}
		}
	}
}
