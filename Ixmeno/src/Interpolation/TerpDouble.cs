namespace Ixmeno.Interpolation
{
	/// <summary>
	/// Contains values describing the interpolation over time of a double.
	/// </summary>
	public struct TerpDouble
	{
		/// <summary>
		/// The value of the double at the minimum time.
		/// </summary>
		public double StartValue;

		/// <summary>
		/// The minimum time.
		/// </summary>
		public int StartTime;

		/// <summary>
		/// The value of this structure's double at the maximum time.
		/// </summary>
		public double EndValue;

		/// <summary>
		/// The maximum time.
		/// </summary>
		public int EndTime;

		/// <summary>
		/// Creates a read-only TerpDouble from the given value.
		/// </summary>
		/// <param name="val"></param>
		public TerpDouble(double val)
		{
			this.StartValue = val;
			this.StartTime = 0;
			this.EndValue = val;
			this.EndTime = 0;
		}

		/// <summary>
		/// Creates a TerpDouble from the specified values.
		/// </summary>
		/// <param name="startValue"></param>
		/// <param name="startTime"></param>
		/// <param name="endValue"></param>
		/// <param name="endTime"></param>
		public TerpDouble(double startValue, int startTime, double endValue, int endTime)
		{
			this.StartValue = startValue;
			this.StartTime = startTime;
			this.EndValue = endValue;
			this.EndTime = endTime;
		}

		/// <summary>
		/// Resets the TerpDouble to a constant value of zero.
		/// </summary>
		public void Reset()
		{
			Reset(0);
		}

		/// <summary>
		/// Resets the TerpDouble so it has a constant value.
		/// </summary>
		public void Reset(double val)
		{
			this.StartValue = val;
			this.StartTime = 0;
			this.EndValue = val;
			this.EndTime = 0;
		}

		/// <summary>
		/// Calculates the interpolated value at the specified time.
		/// </summary>
		/// <param name="time">The time to calculate the value at.</param>
		public double Interpolate(int time)
		{
			// EndTime is checked first, so when StartTime equals EndTime the end value is returned
			// and there is no divide by zero. If EndTime is less than StartTime, the end value is
			// returned up to EndTime and the start value from there up to StartTime.
			if (time >= EndTime)
				return EndValue;
			if (time <= StartTime)
				return StartValue;
			// Straight line: start 10 at time 0, end 20 at time 100, time 25 gives 10 + 10 * 0.25
			// = 12.5.
			return StartValue + (EndValue - StartValue) * ((double)(time - StartTime) / (double)(EndTime - StartTime));
		}

		/// <summary>
		/// Sets the time range from two points in the given time.
		/// </summary>
		/// <param name="startValue">The value to compute before "startTime"</param>
		/// <param name="startTime">The start time of the TerpDouble.</param>
		/// <param name="endValue">The value to compute after "endTime"</param>
		/// <param name="endTime">The end time of the TerpDouble.</param>
		public void SetValueRange(double startValue, int startTime, double endValue, int endTime)
		{
			this.StartValue = startValue;
			this.StartTime = startTime;
			this.EndValue = endValue;
			this.EndTime = endTime;
		}

		/// <summary>
		/// Sets the current value to interpolate towards a new one in a given time.
		/// </summary>
		/// <param name="now">The time to keep the current value.</param>
		/// <param name="val">The value to interpolate towards.</param>
		/// <param name="time">The time at which the new value is reached.</param>
		public void SetValue(int now, double val, int time)
		{
			// The start value is read before StartTime is changed, because Interpolate uses the
			// old range.
			StartValue = Interpolate(now);
			StartTime = now;
			EndValue = val;
			EndTime = time;
		}
	}
}
