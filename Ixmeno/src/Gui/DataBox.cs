using System.Collections.Generic;
using Ixmeno.Graphics;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A List box whose items are data buttons.
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public class DataBox<TData> : ListBox<DataButton<TData>>
    {
        /// <summary>
        /// Creates a new data box.
        /// </summary>
        public DataBox(Display dis, Box.BoxSettings settings)
            : base(dis, settings) { }

        /// <summary>
        /// Gets the data that was selected for all children.
        /// </summary>
        public TData[] GetSelectedData()
        {
            // Results follow the order of SelectedChildren; the array is empty when nothing is
            // selected.
            var list = new List<TData>(SelectedChildren.Count);
            foreach (var child in SelectedChildren)
                list.Add(child.Data);
            return list.ToArray();
        }

        /// <summary>
        /// Gets all array items that have the given data.
        /// </summary>
        public DataButton<TData>[] GetItems(TData data)
        {
            var list = new List<DataButton<TData>>();
            // Linear scan using item.Data.Equals, so an item whose Data is null throws
            // NullReferenceException. Returns an empty array when nothing matches.
            foreach (var item in this)
                if (item.Data.Equals(data))
                    list.Add(item);
            return list.ToArray();
        }
    }
}
