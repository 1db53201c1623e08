/*
 * Holds a rectangle as four separately interpolated components and passes each operation on to all
 * four, in the order X, Y, Width, Height. The constructors build those components from a fixed
 * Rect, a location and size pair, raw floats, a start and end Rect with their times, or four
 * ready-made components. Interpolate samples every component at one time and packs the results
 * into a new Rect. Because TerpRect is a struct, Reset, SetValueRange, SetValue and the property
 * setters change only the instance they are called on, so calling them on a copy leaves the
 * original as it was.
 */
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Interpolation
{
    /// <summary>
    /// A rectangular value that can be interpolated; its components are all <see cref="TerpDouble"/>s.
    /// <para>This is a struct with public data fields to allow it to be both struct-copied and property-mutable.</para>
    /// </summary>
    public struct TerpRect
    {
        // ================================
        // PUBLIC DATA FIELDS
        // ================================

        public TerpDouble X, Y, Width, Height;

        // ================================
        // CONSTRUCTORS
        // ================================

        public TerpRect(Rect val)
        {
            X = new TerpDouble(val.X);
            Y = new TerpDouble(val.Y);
            Width = new TerpDouble(val.Width);
            Height = new TerpDouble(val.Height);
        }

        public TerpRect(Vector loc, Vector size)
        {
            // The location fills X and Y, while the size vector's X and Y become Width and Height.
            X = new TerpDouble(loc.X);
            Y = new TerpDouble(loc.Y);
            Width = new TerpDouble(size.X);
            Height = new TerpDouble(size.Y);
        }

        public TerpRect(float x, float y, float width, float height)
        {
            X = new TerpDouble(x);
            Y = new TerpDouble(y);
            Width = new TerpDouble(width);
            Height = new TerpDouble(height);
        }

        public TerpRect(Rect startValue, int startTime, Rect endValue, int endTime)
        {
            // All four components get the same start and end times, so they share one timeline
            // even though each has its own pair of values.
            X = new TerpDouble(startValue.X, startTime, endValue.X, endTime);
            Y = new TerpDouble(startValue.Y, startTime, endValue.Y, endTime);
            Width = new TerpDouble(startValue.Width, startTime, endValue.Width, endTime);
            Height = new TerpDouble(startValue.Height, startTime, endValue.Height, endTime);
        }

        public TerpRect(TerpDouble x, TerpDouble y, TerpDouble width, TerpDouble height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        // ================================
        // PUBLIC METHODS
        // ================================

        public void Reset()
        {
            // Resets to a zero rectangle at the origin through the Rect overload.
            Reset(new Rect(0, 0, 0, 0));
        }

        public void Reset(Rect val)
        {
            X.Reset(val.X);
            Y.Reset(val.Y);
            Width.Reset(val.Width);
            Height.Reset(val.Height);
        }

        public Rect Interpolate(int time)
        {
            // Each component is sampled at the same time, so the returned Rect holds one
            // consistent moment of all four values.
            return new Rect(X.Interpolate(time), Y.Interpolate(time), Width.Interpolate(time), Height.Interpolate(time));
        }

        public void SetValueRange(Rect startValue, int startTime, Rect endValue, int endTime)
        {
            X.SetValueRange(startValue.X, startTime, endValue.X, endTime);
            Y.SetValueRange(startValue.Y, startTime, endValue.Y, endTime);
            Width.SetValueRange(startValue.Width, startTime, endValue.Width, endTime);
            Height.SetValueRange(startValue.Height, startTime, endValue.Height, endTime);
        }

        public void SetValue(int now, Rect val, int time)
        {
            // The same now and time go to every component, which keeps the four transitions in
            // step.
            X.SetValue(now, val.X, time);
            Y.SetValue(now, val.Y, time);
            Width.SetValue(now, val.Width, time);
            Height.SetValue(now, val.Height, time);
        }

        // ================================
        // PUBLIC PROPERTIES
        // ================================

        public Rect StartValue
        {
            get
            {
                // Builds a new Rect on every read, so changing the returned Rect does not change
                // this TerpRect.
                return new Rect(X.StartValue, Y.StartValue, Width.StartValue, Height.StartValue);
            }

            set
            {
                // Writes each component's start separately; use the setter on the stored TerpRect
                // itself, not on a copy, for the change to last.
                X.StartValue = value.X;
                Y.StartValue = value.Y;
                Width.StartValue = value.Width;
                Height.StartValue = value.Height;
            }
        }

        public Rect EndValue
        {
            get
            {
                return new Rect(X.EndValue, Y.EndValue, Width.EndValue, Height.EndValue);
            }

            set
            {
                X.EndValue = value.X;
                Y.EndValue = value.Y;
                Width.EndValue = value.Width;
                Height.EndValue = value.Height;
            }
        }
    }
}
