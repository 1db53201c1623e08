using System;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Interpolation
{
	/// <summary>
	/// Turns between two directions over a time span, going the shorter way round the circle.
	/// </summary>
	public struct TerpDirection
	{
		public Direction StartValue;
		public int StartTime;
		public Direction EndValue;
		public int EndTime;

		/// <summary>Sets both the start value and the end value to some direction.</summary>
		public TerpDirection(Direction val)
		{
			// Both times are zero, so Interpolate returns the fixed value at any time of zero or
			// more.
			StartValue = val;
			StartTime = 0;
			EndValue = val;
			EndTime = 0;
		}

		/// <summary>Sets the start and end values and associated time.</summary>
		public TerpDirection(Direction startValue, int startTime, Direction endValue, int endTime)
		{
			StartValue = startValue;
			StartTime = startTime;
			EndValue = endValue;
			EndTime = endTime;
		}

		/// <summary>Resets the start and end values to a direction of zero.</summary>
		public void Reset()
		{
			Reset((Direction)0.0);
		}

		/// <summary>Sets both the start value and the end value to some direction.</summary>
		public void Reset(Direction val)
		{
			StartValue = val;
			StartTime = 0;
			EndValue = val;
			EndTime = 0;
		}
		
		/// <summary>Tells the interpolator what to return, based on real time.</summary>
		/// <param name="time">The current time.</param>
		/// <returns>The value to be used now.</returns>
		public Direction Interpolate(int time)
		{
			// Times outside the range clamp to the end values, which also avoids dividing by a
			// zero-length span.
			if (time >= EndTime)
				return EndValue;
			else if (time <= StartTime)
				return StartValue;
			else if ((double)EndValue == (double)StartValue)
				return EndValue;
			else if ((double)EndValue > (double)StartValue)
				if ((double)(EndValue - StartValue) <= (double)(StartValue + ((Direction)(Math.PI * 2.0) - EndValue)))
					return StartValue + (Direction)((double)(EndValue - StartValue) * ((float)(time - StartTime) / (EndTime - StartTime)));
				else
					return StartValue + (Direction)(2.0f * (float)Math.PI)
						+ (Direction)((double)(EndValue - (StartValue + (Direction)(2.0f * (float)Math.PI))) * ((float)(time - StartTime) / (EndTime - StartTime)));
			else if ((double)(StartValue - EndValue) <= (double)(EndValue + ((Direction)(Math.PI * 2.0) - StartValue)))
				return StartValue + (Direction)((double)(EndValue - StartValue) * ((float)(time - StartTime) / (EndTime - StartTime)));
			else
				return StartValue + (Direction)((double)(EndValue + (Direction)(2.0f * (float)Math.PI) - StartValue) * ((float)(time - StartTime) / (EndTime - StartTime)));
		}
		
		/// <summary>Sets the start and end values to be returned sometime between the startTime and the endTime.</summary>
		/// <param name="startValue">The start value that should be used at the start time.</param>
		/// <param name="startTime">The time in which to start using the start value, and moving to the end value.</param>
		/// <param name="endValue">The end value that should be used at the end time.</param>
		/// <param name="endTime">The time in which to stop using the start value, and just use the end value.</param>
		public void SetValueRange(Direction startValue, int startTime, Direction endValue, int endTime)
		{
			StartValue = startValue;
			StartTime = startTime;
			EndValue = endValue;
			EndTime = endTime;
		}
		
		/// <summary>Changes the end value and the end time.</summary>
		/// <param name="now">The current time, which so happens to be the starting time.</param>
		/// <param name="val">The final value for the return value.</param>
		/// <param name="time">The time in which the final value will be used.</param>
		public void SetValue(int now, Direction val, int time)
		{
			// Starts from the value at the current time, so changing the target mid-turn continues
			// without a jump.
			StartValue = Interpolate(now);
			StartTime = now;
			EndValue = val;
			EndTime = time;
		}
	}
}
