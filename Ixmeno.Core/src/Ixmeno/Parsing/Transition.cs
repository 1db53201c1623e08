namespace Ixmeno.Parsing
{
	/// <summary>A single transition from one parser state to another.</summary>
	public struct Transition
	{
		/// <summary>A special target where the parser should cease parsing the input and return to its calling rule.</summary>
		public const int Return = -1;
		/// <summary>A special target where the parser should stop parsing the input and throw an error.</summary>
		public const int Error = -2;

		private TransitionRule rule;
		/// <summary>
		/// Holds either a state index or one of the negative specials, Return or Error. A default
		/// Transition has a null rule and a target of 0.
		/// </summary>
		private int target;

		/// <summary>Initializes a Transition with the specified parameters.</summary>
		/// <param name="rule">The rule to check before transition.</param>
		/// <param name="target">The target index for the transition.</param>
		public Transition( TransitionRule rule, int target )
		{
			this.rule = rule;
			this.target = target;
		}

		/// <summary>Gets the rule to check before transition.</summary>
		public TransitionRule Rule { get { return rule; } }
		/// <summary>Gets the target index for the transition.</summary>
		public int Target { get { return target; } }
	}
}
