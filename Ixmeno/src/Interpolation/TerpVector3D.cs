using Ixmeno.Geometry.Dim3;

namespace Ixmeno.Interpolation
{
	/// <summary>
	/// Contains values describing the interpolation over time of a three demensional Vector.
	/// </summary>
	public class TerpVector3D
	{
		/// <summary>
		/// The element of the TerpVector3D controlling the X value over time of the resulting vector.
		/// </summary>
		public TerpDouble X;

		/// <summary>
		/// The element of the TerpVector3D controlling the Y value over time of the resulting vector.
		/// </summary>
		public TerpDouble Y;

		/// <summary>
		/// The element of the TerpVector3D controlling the Z value over time of the resulting vector.
		/// </summary>
		public TerpDouble Z;

		/// <summary>
		/// Creates an unchangeable TerpVector3D from a vector.
		/// </summary>
		/// <param name="val">The value to be unchangeable.</param>
		public TerpVector3D(Vector val)
		{
			// A TerpDouble built from one value has equal start and end values at time zero, so
			// every time yields that value.
			this.X = new TerpDouble(val.X);
			this.Y = new TerpDouble(val.Y);
			this.Z = new TerpDouble(val.Z);
		}

		/// <summary>
		/// Creates an unchangeable TerpVector3D from the given coordinates.
		/// </summary>
		/// <param name="x">The X value to be unchangeable.</param>
		/// <param name="y">The Y value to be unchangeable.</param>
		/// <param name="z">The Z value to be unchangeable.</param>
		public TerpVector3D(float x, float y, float z)
		{
			this.X = new TerpDouble((double)x);
			this.Y = new TerpDouble((double)y);
			this.Z = new TerpDouble((double)z);
		}

		/// <summary>
		/// Creates a TerpVector3D with the specified paramaters
		/// </summary>
		public TerpVector3D(Vector startValue, int startTime,
			Vector endValue, int endTime)
		{
			// Each axis is eased on its own with the same start and end times, so all three reach
			// their end values together.
			this.X = new TerpDouble(startValue.X, startTime, endValue.X, endTime);
			this.Y = new TerpDouble(startValue.Y, startTime, endValue.Y, endTime);
			this.Z = new TerpDouble(startValue.Z, startTime, endValue.Z, endTime);
		}

		/// <summary>
		/// Constructs a TerpVector3D from the specified parameters.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		public TerpVector3D(TerpDouble x, TerpDouble y, TerpDouble z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		/// <summary>
		/// Resets the TerpVector to a constant zero vector.
		/// </summary>
		public void Reset()
		{
			Reset(new Vector(0,0,0));
		}

		/// <summary>
		/// Resets the TerpVector so it has a constant value.
		/// </summary>
		public void Reset(Vector val)
		{
			// TerpVector3D is a class, so each Reset changes its TerpDouble fields in place, and
			// the change is seen by every reference to this object.
			this.X.Reset(val.X);
			this.Y.Reset(val.Y);
			this.Z.Reset(val.Z);
		}

		/// <summary>
		/// COmputes a Vector from the specified time.
		/// </summary>
		/// <param name="time">The time to compute the vector.</param>
		public Vector Interpolate(int time)
		{
			// Each component is clamped by its own time range; before StartTime the start vector
			// comes back, after EndTime the end vector.
			return new Vector(X.Interpolate(time), Y.Interpolate(time), Z.Interpolate(time));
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
			Z.SetValueRange(startValue.Z, startTime, endValue.Z, endTime);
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
			Z.SetValue(now, val.Z, time);
		}

		/// <summary>
		/// The value of the vector at the minimum time.
		/// </summary>
		public Vector StartValue
		{
			get
			{
				return new Vector(X.StartValue, Y.StartValue, Z.StartValue);
			}
			set
			{
				// The setter writes the values only; the times of each axis are left as they are.
				X.StartValue = value.X;
				Y.StartValue = value.Y;
				Z.StartValue = value.Z;
			}
		}

		/// <summary>
		/// The value of the vector at the maximum time.
		/// </summary>
		public Vector EndValue
		{
			get
			{
				return new Vector(X.EndValue, Y.EndValue, Z.EndValue);
			}
			set
			{
				X.EndValue = value.X;
				Y.EndValue = value.Y;
				Z.EndValue = value.Z;
			}
		}
	}
}
