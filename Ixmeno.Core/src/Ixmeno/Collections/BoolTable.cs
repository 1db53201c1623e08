using System.Collections.Generic;
using System.Linq;

namespace Ixmeno.Collections
{
    /// <summary>
    /// Stores the true indices as a sorted list of disjoint inclusive ranges; every index outside
    /// them reads as false. Setting 3, 4, 5 and 9 gives the ranges [3..5] and [9..9].
    /// </summary>
    public class BoolTable
    {
        private class BoolRange
        {
            public int Low = 0;
            public int High = 0;
        }

        /// <summary>
        /// Kept in ascending order of Low with no overlaps, which lets getValue stop at the first
        /// range whose Low is above the index.
        /// </summary>
        private List<BoolRange> ranges = new List<BoolRange>();

        public BoolTable() { }
        public BoolTable(params int[] initialPositives)
        {
            foreach (int index in initialPositives)
            {
                setValue(index, true);
            }
        }

        public void SetValues(int[] indices, bool val)
        {
            foreach (int index in indices)
            {
                setValue(index, val);
            }
        }
        /// <summary>
        /// Sets each index in turn, so the cost grows with high - low; when low is greater than
        /// high nothing changes.
        /// </summary>
        public void SetRange(int low, int high, bool val)
        {
            for (int i = low; i <= high; i++)
            {
                setValue(i, val);
            }
        }

        public bool this[int index]
        {
            get { return getValue(index); }
            set { setValue(index, value); }
        }

        private bool getValue(int index)
        {
            for (int i = 0; i <= ranges.Count - 1; i++)
            {
                BoolRange range = ranges[i];

                // The ranges are sorted, so once the index is below a range's Low it cannot lie in
                // any later range.
                if (index < range.Low)
                {
                    return false;
                }
                else if (index <= range.High)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps ranges sorted and joins neighbours whenever that is possible, so adjacent true
        /// indices form one range instead of several.
        /// </summary>
        private void setValue(int index, bool val)
        {
            if (val) //setting a range index to true
            {
                for (int i = 0; i < ranges.Count; i++)
                {
                    BoolRange range = ranges[i];
                    if (index < range.Low) //index is inside a gap between ranges
                    {
                        if (i > 0) //if it's not especially low...
                        {
                            //see if you can combine it with the range before to form just one lump
                            BoolRange prev = ranges[i - 1];
                            // When the index fills the only gap between prev and range, the two
                            // merge into one. With [1..3], [5..7] and index 4, prev grows to
                            // [1..7] and range is dropped.
                            if (prev.High == index - 1)
                            {
                                if (range.Low == index + 1)
                                {
                                    prev.High = range.High;
                                    ranges.RemoveAt(i);
                                }
                                else
                                {
                                    prev.High = index;
                                }

                                return;
                            }
                        }


                        // Extending the next range downward is tried only after no join with the
                        // previous range was possible.
                        if (range.Low == index + 1) //if you can pull the lower range up to the index...
                        {
                            range.Low = index;
                        }
                        else //get a new range from the index position
                        {
                            BoolRange newRange = new BoolRange();
                            newRange.Low = index;
                            newRange.High = index;
                            ranges.Insert(i, newRange);
                        }
                        return;
                    }
                    else if (index <= range.High) //index is inside an existing range
                    {
                        return;
                    }
                }

                //At this point, the index is above the highest range we have.
                if (ranges.Count > 0)
                {
                    BoolRange maxRange = ranges[ranges.Count - 1];
                    // An index right after the last range extends it. With [1..3] and index 4 the
                    // range becomes [1..4].
                    if (maxRange.High == index - 1) //see if you can just push that above-the-range number onto the highest range...
                    {
                        maxRange.High = index;
                        return;
                    }
                }

                //if you still need to make a new range...
                BoolRange addRange = new BoolRange();
                addRange.Low = index;
                addRange.High = index;
                ranges.Add(addRange);
            }
            else //setting a range index to false
            {
                // Clearing an index that is not in any range leaves the list as it is.
                for (int i = 0; i < ranges.Count; i++)
                {
                    BoolRange range = ranges[i];
                    if (index < range.Low)
                    {
                        return;
                    }
                    else if (index <= range.High) //it's in this range and we need to get rid of it!
                    {
                        if (range.Low == range.High) //remove range entirely
                        {
                            ranges.RemoveAt(i);
                            return;
                        }
                        else if (index == range.Low) //raise the lower range
                        {
                            range.Low = index + 1;
                            return;
                        }
                        else if (index == range.High) //lower the upper range
                        {
                            range.High = index - 1;
                            return;
                        }
                        else //fork into two ranges
                        {
                            // Splits a range around the index. With [2..8] and index 5, [2..4]
                            // goes in front and the old range becomes [6..8], so the order stays
                            // ascending.
                            BoolRange lower = new BoolRange();
                            lower.Low = range.Low;
                            lower.High = index - 1;

                            ranges.Insert(i, lower);
                            range.Low = index + 1;
                        }
                    }
                }
            }
        }
    }
}
