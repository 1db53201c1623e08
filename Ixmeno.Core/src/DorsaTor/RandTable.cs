namespace DorsaTor
{
    /// <summary>
    ///     Some common entropy tables.
    /// </summary>
    public class RandTable
    {
        /// <summary>
        /// Both tables are filled once when constructed, so repeated reads of an index always
        /// return the same value.
        /// </summary>
        private int[] ints;
        private double[] doubles;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="count">
        ///     How many integers and doubles to generate.
        /// </param>
        /// <param name="rand">
        ///     A Rand object to generate random integers and doubles.
        /// </param>
        public RandTable(int count, Rand rand)
        {
            // Integers are drawn before doubles; the same Rand state always gives the same tables
            // only if this order is kept.
            ints = new int[count];
            for (int i = 0; i < ints.Length; i++)
                ints[i] = rand.PickInt32();

            doubles = new double[count];
            for (int i = 0; i < doubles.Length; i++)
                doubles[i] = rand.PickDouble(0, 1);
        }

        /// <summary>
        ///     Some saved random integer.
        /// </summary>
        /// <param name="index">
        ///     An index.
        /// </param>
        /// <returns>
        ///     The same random integer every index for every time this structure
        ///     was instantiated.
        /// </returns>
        public int GetInt(int index)
        {
            // An index outside 0..Count-1 throws IndexOutOfRangeException.
            return ints[index];
        }

        /// <summary>
        ///     Some saved random double.
        /// </summary>
        /// <param name="index">
        ///     An index.
        /// </param>
        /// <returns>
        ///     The same random double every index for every time this structure
        ///     was instantiated.
        /// </returns>
        public double GetDouble(int index)
        {
            return doubles[index];
        }

        /// <summary>
        ///     How many elements in the table there are.
        /// </summary>
        public int Count { get { return ints.Length; } }
    }
}
