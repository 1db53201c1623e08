using System;

namespace Ixmeno.Vcr
{
	/// <summary>
	/// Carries the cause of a value change.
	/// </summary>
	public class ValueChangedEventArgs : EventArgs
	{
		private ValueChangedCause cause;

		public ValueChangedEventArgs(ValueChangedCause cause)
		{
			this.cause = cause;
		}

		public ValueChangedCause Cause
		{
			get { return cause; }
		}
	}
}
