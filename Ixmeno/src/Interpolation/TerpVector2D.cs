using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Interpolation
{
	/// <summary>
	/// Contains values describing the interpolation over time of a two demensional Vector.
	/// </summary>
	public struct TerpVector2D
	{
		/// <summary>
		/// The element of the TerpVector2D controlling the X value over time of the resulting vector.
		/// </summary>
		public TerpDouble X;

		/// <summary>
		/// The element of the TerpVector2D controlling the Y value over time of the resulting vector.
		/// </summary>
		public TerpDouble Y;

		/// <summary>
		/// Creates an unchangeable TerpVector2D from a vector.
		/// </summary>
		/// <param name="val">The value to be unchangeable.</param>
		public TerpVector2D(Vector val)
		{
			// A TerpDouble built from one value has equal start and end values at time zero, so
			// every time yields that value.
			this.X = new TerpDouble(val.X);
			this.Y = new TerpDouble(val.Y);
		}

		/// <summary>
		/// Creates an unchangeable TerpVector2D from the given coordinates.
		/// </summary>
		/// <param name="x">The X value to be unchangeable.</param>
		/// <param name="y">The Y value to be unchangeable.</param>
		public TerpVector2D(float x, float y)
		{
			this.X = new TerpDouble((double)x);
			this.Y = new TerpDouble((double)y);
		}

		/// <summary>
		/// Creates a TerpVector2D with the specified paramaters
		/// </summary>
		public TerpVector2D(Vector startValue, int startTime,
			Vector endValue, int endTime)
		{
			// Each axis is eased on its own with the same start and end times, so both reach their
			// end values together.
			this.X = new TerpDouble(startValue.X, startTime, endValue.X, endTime);
			this.Y = new TerpDouble(startValue.Y, startTime, endValue.Y, endTime);
		}

		/// <summary>
		/// Constructs a TerpVector2D from the specified parameters.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public TerpVector2D(TerpDouble x, TerpDouble y)
		{
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Resets the TerpVector to a constant zero vector.
		/// </summary>
		public void Reset()
		{
			Reset(new Vector(0,0));
		}

		/// <summary>
		/// Resets the TerpVector so it has a constant value.
		/// </summary>
		public void Reset(Vector val)
		{
			// TerpDouble is a struct held in a field, so Reset changes this struct's copy in
			// place; a TerpVector2D copied before the call keeps its old values.
			this.X.Reset(val.X);
			this.Y.Reset(val.Y);
		}

		/// <summary>
		/// COmputes a Vector from the specified time.
		/// </summary>
		/// <param name="time">The time to compute the vector.</param>
		public Vector Interpolate(int time)
		{
			// Each component is clamped by its own time range; before StartTime the start vector
			// comes back, after EndTime the end vector.
			return new Vector(X.Interpolate(time), Y.Interpolate(time));
		}

		/// <summary>
		/// Sets the time range from two points in the given time.
		/// </summary>
		/// <param name="startValue">The value to compute before "startTime"</param>
		/// <param name="startTime">The start time of the TerpVector.</param>
		/// <param name="endValue">The value to compute after "endTime"</param>
		/// <param name="endTime">The end time of the TerpVector.</param>
		public void SetValueRange(Vector startValue, int startTime, Vector endValue, int endTime)
		{
			X.SetValueRange(startValue.X, startTime, endValue.X, endTime);
			Y.SetValueRange(startValue.Y, startTime, endValue.Y, endTime);
		}

		/// <summary>
		/// Sets the current value to interpolate towards a new one in a given time.
		/// </summary>
		/// <param name="now">The time to keep the current value.</param>
		/// <param name="val">The value to interpolate towards.</param>
		/// <param name="time">The time at which the new value is reached.</param>
		public void SetValue(int now, Vector val, int time)
		{
			// Each axis starts from its own value at "now", so a motion already under way carries
			// on without a jump.
			X.SetValue(now, val.X, time);
			Y.SetValue(now, val.Y, time);
		}

		/// <summary>
		/// The value of the vector at the minimum time.
		/// </summary>
		public Vector StartValue
		{
			get
			{
				return new Vector(X.StartValue, Y.StartValue);
			}
			set
			{
				// The setter writes both axes and leaves the times as they are; on a struct held
				// in a read-only place the write lands on a temporary copy.
				X.StartValue = value.X;
				Y.StartValue = value.Y;
			}
		}

		/// <summary>
		/// The value of the vector at the maximum time.
		/// </summary>
		public Vector EndValue
		{
			get
			{
				return new Vector(X.EndValue, Y.EndValue);
			}
			set
			{
				X.EndValue = value.X;
				Y.EndValue = value.Y;
			}
		}
	}

}
