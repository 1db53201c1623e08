/*
 * A list button that carries a data value, takes that value's text form as its label, and compares
 * to other buttons by the value.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Gui
{
    public class DataButton<TData> : ListButton, IComparable<DataButton<TData>>
    {
        private TData data;

        public DataButton(Display dis, ButtonSettings settings, TData data)
            : base(dis, settings)
        {
            this.data = data;
            // Text is set only here, so later changes to Data leave the label unchanged. A null
            // reference value makes ToString throw.
            Text = data.ToString();
        }

        int IComparable<DataButton<TData>>.CompareTo(DataButton<TData> other)
        {
            // Uses the default comparer for TData.
            return Comparer<TData>.Default.Compare(data, other.data);
        }

        [Serial, Optional]
        public TData Data { get { return data; } set { data = value; } }
    }
}
