/*
 * Holds a looping track of evenly spaced float keyframes over a duration in time units, and turns
 * a time into a transform matrix. The array is copied on the way in and out, so callers cannot
 * change it through a reference they hold; the indexer writes in place. A subclass implements
 * ComputeMatrix, usually by passing interpolateValues' blended value into a transform.
 */
using System;
using System.Collections.Generic;

using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim3;

namespace Ixmeno.Animation
{
    [AutoSerializable, DeserializeOnce]
    public abstract class Animatrix : IEnumerable<Single>
    {
        [Serial, Alias("Duration")]
        protected Int32 duration;

        [Serial, Alias("Values")]
        protected Single[] values;

        public abstract Matrix ComputeMatrix(Int32 time);

        protected Animatrix(Int32 duration, params Single[] values)
        {
            this.duration = duration;
            this.values = (Single[])values.Clone();
        }

        public Single[] GetValues()
        {
            return (Single[])this.values.Clone();
        }

        public void SetValues(params Single[] values)
        {
            this.values = (Single[])values.Clone();
        }

        public IEnumerator<Single> GetEnumerator()
        {
            foreach (Single f in this.values)
                yield return f;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public Int32 ValueCount { get { return this.values.Length; } }
        public Single this[Int32 i] { get { return this.values[i]; } set { this.values[i] = value; } }
        public Int32 Duration { get { return this.duration; } set { this.duration = value; } }

        protected Single interpolateValues(Int32 time)
        {
            if (this.values.Length == 1)
                return this.values[0];

            // Wraps time into [0, duration), negative times included. Example: duration 100,
            // values {0, 10, 20}, time -30: ltime 70, fromInx (int)(0.7 × 2) = 1, k = (70 - 50) /
            // 50 = 0.4, result 10 × 0.6 + 20 × 0.4 = 14.
            Int32 ltime = ((time % this.duration) + this.duration) % this.duration;
            Int32 fromInx = (Int32)((Single)ltime / this.duration * (this.values.Length - 1));
            var k = (ltime - fromInx * (this.duration / (this.values.Length - 1))) / ((Single)this.duration / (this.values.Length - 1));
            return this.values[fromInx] * (1 - k) + this.values[fromInx + 1] * k;
        }
    }
}
