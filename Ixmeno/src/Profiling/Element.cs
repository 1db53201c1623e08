namespace Ixmeno.Profiling
{
	/// <summary>Contains statistical profiling information for a single profiling element.</summary>
	public class Element
	{
		/// <summary>The name assigned to this element.</summary>
		public readonly string Name;
		/// <summary>The total time spent between calls to Enter and Exit.</summary>
		public int TotalWithChildren;
		/// <summary>The number of milliseconds during which the appliaction was running these
		/// calls to Enter and Exit, not counting time spent running child elements.</summary>
		public int TotalWithoutChildren;
		/// <summary>The number of times this element has been called.</summary>
		public int NumCalls;
		/// <summary>Constructor.
		/// </summary>
		/// <param name="name">The name this element should be assigned.</param>
		public Element(string name)
		{
			Name = name;
		}

		/// <summary>Returns the average time spent per call</summary>
		public int AverageWithChidlren
		{
			// A zero call count gives 0 instead of a divide by zero; integer division drops the
			// remainder, so 7 ms over 2 calls averages 3.
			get { return NumCalls <= 0 ? 0 : TotalWithChildren / NumCalls; }
		}

		/// <summary>Returns the average time spent per call</summary>
		public int AverageWithoutChildren
		{
			// Same zero-call guard and truncating division as the average with children.
			get { return NumCalls <= 0 ? 0 : TotalWithoutChildren / NumCalls; }
		}

		/// <summary>Returns a string containing all the information about this element.</summary>
		public override string ToString()
		{
			return Name + ": NumCalls=" + NumCalls + " TotalWithChildren=" + TotalWithChildren
				+ " TotalWithoutChildren=" + TotalWithoutChildren
				+ " AverageWithChildren=" + AverageWithChidlren
				+ " AverageWithoutChildren=" + AverageWithoutChildren;
		}
	}
}
