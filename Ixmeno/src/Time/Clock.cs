using System;

namespace Ixmeno.Time
{
	/// <summary>
	/// A timebase in milliseconds. Time holds the value read by the last Poll, so every reader in
	/// one frame sees the same time.
	/// </summary>
	public abstract class Clock : IDisposable
	{
		/// <summary>Reads the current time into Time.</summary>
		public abstract void Poll();
		/// <summary>Gets or sets the milliseconds since the start, as of the last Poll.</summary>
		public abstract int Time { get; set; }
		/// <summary>Gets or sets the start of the timebase.</summary>
		public abstract int StartTime { get; set; }
		/// <summary>Returns a string that shows the state of the clock.</summary>
		public abstract string GetDebugText();

		/// <summary>The base class holds no resources.</summary>
		public virtual void Dispose()
		{
		}
	}
}
