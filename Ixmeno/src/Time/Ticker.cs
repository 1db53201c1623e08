namespace Ixmeno.Time
{
	/// <summary>
	/// An object able to schedule an action to occur at a specified time interval.
	/// </summary>
	public class Ticker
	{
		private int initInterval, normInterval;
		private int lastTime;
		/// <summary>
		/// A new ticker fires on its first call and uses that time as the start.
		/// </summary>
		private bool doReset = true;
		private bool initTick = true;

		/// <summary>
		/// Creates a new ticker.
		/// </summary>
		/// <param name="initInterval">The initial duration.</param>
		/// <param name="normInterval">The normal duration.</param>
		public Ticker(int initInterval, int normInterval)
		{
			this.initInterval = initInterval;
			this.normInterval = normInterval;
		}

		/// <summary>
		/// Manipulates the ticker to tell whether the interval has expired.
		/// </summary>
		/// <param name="ticks">The time to tick at.</param>
		/// <returns>Whether the time interval has expired.</returns>
		public bool Tick(int ticks)
		{
			// if liable to reset, reset
			if (doReset)
			{
				this.lastTime = ticks;
				this.doReset = false;
				return true;
			}
			// if on init tick, use init interval
			else if (this.initTick)
			{
				// The first interval after a reset uses initInterval, and every later one uses
				// normInterval. For init 500 and norm 100 with a start at 0, it fires at 0, 500,
				// 600, 700 and so on.
				if (ticks >= lastTime + this.initInterval)
				{
					this.lastTime = ticks;
					this.initTick = false;
					return true;
				}
				else
					return false;
			}
			// use normal interval
			else
			{
				if (ticks >= this.lastTime + normInterval)
				{
					// lastTime becomes the actual tick time, so a late tick pushes every later
					// firing back; skipped intervals are not made up.
					this.lastTime = ticks;
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Forces a reset of the ticker.
		/// </summary>
		public void Reset()
		{
			// The reset takes effect on the next Tick, which fires at once and starts the initial
			// interval again.
			this.doReset = true;
			this.initTick = true;
		}

		/// <summary>
		/// Gets or sets the initial duration of this ticker.
		/// </summary>
		public int InitialDuration
		{
			get { return this.initInterval; }
			set { this.initInterval = value; }
		}

		/// <summary>
		/// Gets or sets the normal duration of this ticker.
		/// </summary>
		public int NormalDuration
		{
			get { return this.normInterval; }
			set { this.normInterval = value; }
		}
	}
}
