/*
 * Millisecond clock based on the Windows performance counter. Poll computes the time elapsed since
 * startTime under a lock and caches it. Time returns that cached value, so it advances only when
 * Poll is called.
 */
using System.Runtime.InteropServices;

namespace Ixmeno.Time
{
	public class Win32Clock : Clock
	{
		#region Constructors
	
		public Win32Clock()
		{
			this.Poll();
		}

		#endregion

		#region Poller

		public override void Poll()
		{
			lock(lockSync)
			{
				// Converts ticks to milliseconds: at 10,000,000 ticks per second, 25,000,000
				// elapsed ticks give 2500. The int result covers about 24.8 days.
				time = (int)((double)(getPerformanceCounter() - startTime) / (double)frequency * 1000.0);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Setting Time moves startTime back by that many milliseconds' worth of ticks, then polls.
		/// The nested lock in Poll is allowed because C# locks are re-entrant.
		/// </summary>
		public override int Time { get { return time; } set { lock(lockSync) { startTime = getPerformanceCounter() - (long)((double)value * (double)frequency / 1000.0); this.Poll(); } } }
		public override int StartTime { get { return (int)((double)startTime / (double)frequency * 1000.0); } set { lock(lockSync) { startTime = (long)((double)value * (double)frequency / 1000.0); this.Poll(); } } }

		#endregion

		#region Debugging

		public override string GetDebugText()
		{
			System.Text.StringBuilder g = new System.Text.StringBuilder("");
			g.Append(this.GetType().Name + "\n");
			g.Append("  time: " + ((float)this.Time / 1000.0f).ToString(".00") + "\n");
			return g.ToString();
		}

		#endregion

		#region Private members

		private int time;

		[DllImport("kernel32")]
		static extern bool QueryPerformanceFrequency(ref long frequency);
		[DllImport("kernel32")]
		static extern bool QueryPerformanceCounter(ref long counter);

		private long startTime = getPerformanceCounter();
		private object lockSync = new object();

		private static long frequency = getPerformanceFrequency();

		private static long getPerformanceFrequency()
		{
			long temp = 0;
			QueryPerformanceFrequency(ref temp);
			return temp;
		}
		private static long getPerformanceCounter()
		{
			long temp = 0;
			QueryPerformanceCounter(ref temp);
			return temp;
		}

 		#endregion
	}
}
