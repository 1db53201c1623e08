namespace Ixmeno.Parsing
{
	/// <summary>
	/// A state of a TokenizerFSM: the task done with the character that enters it, and the
	/// transitions to the next state. Targets are state indices, Transition.Return or
	/// Transition.Error.
	/// </summary>
	public class State
	{
		private Task task;
		private int defaultTarget;
		private int endOfStreamTarget;
		private Transition[] transitions;

		/// <param name="task">What the tokenizer does with a character that leads into this state.</param>
		/// <param name="defaultTarget">The target when no transition rule accepts the input.</param>
		/// <param name="endOfStreamTarget">The target at the end of the stream.</param>
		/// <param name="transitions">Transitions tested in order; the first accepting one is taken.</param>
		public State(Task task, int defaultTarget, int endOfStreamTarget, params Transition[] transitions)
		{
			this.task = task;
			this.defaultTarget = defaultTarget;
			this.endOfStreamTarget = endOfStreamTarget;
			this.transitions = transitions;
		}

		public Task Task
		{
			get { return task; }
		}

		/// <summary>
		/// Gets the target for the given input; -1 stands for the end of the stream.
		/// </summary>
		public int GetNextState(int input)
		{
			if (input == -1)
				return endOfStreamTarget;
			foreach (Transition t in transitions)
			{
				if (t.Rule(input))
					return t.Target;
			}
			return defaultTarget;
		}
	}

	/// <summary>
	/// The states of a tokenizer; States[0] is the start state of every token.
	/// </summary>
	public class TokenizerFSM
	{
		private State[] states;

		public TokenizerFSM(State[] states)
		{
			this.states = states;
		}

		public State[] States
		{
			get { return states; }
		}
	}
}
