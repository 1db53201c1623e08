using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Event data about a single child; the child is stored as given, with no null check.
    /// </summary>
    public class ChildEventArgs<T> : EventArgs where T : IGui
    {
        private T child;

        public ChildEventArgs(T child)
        {
            this.child = child;
        }

        /// <summary>
        /// Gets the child that this event is about.
        /// </summary>
        public T Child { get { return child; } }
    }

    /// <summary>
    /// Event arguments for events where one grid child is involved.
    /// </summary>
    public class GridChildEventArgs<T> : ChildEventArgs<T> where T : IGui, IArrangeable
    {
        /// <summary>
        /// Column and row are passed through unchecked; their range is whatever the raiser
        /// supplies.
        /// </summary>
        private int col, row;

        /// <summary>
        /// Creates a new grid child event.
        /// </summary>
        /// <param name="child">The button that this event is about.</param>
        /// <param name="col">The column.</param>
        /// <param name="row">The row.</param>
        public GridChildEventArgs(T child, int col, int row)
            : base(child)
        {
            this.col = col;
            this.row = row;
        }

        /// <summary>
        /// Gets the column for the child.
        /// </summary>
        public int Column { get { return col; } }

        /// <summary>
        /// Gets the row for the child.
        /// </summary>
        public int Row { get { return row; } }
    }
    
    /// <summary>
    /// Arguments for events regarding a generic column.
    /// </summary>
    public class GridColumnEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only an index and no child, so it derives from EventArgs directly.
        /// </summary>
        private int col;

        /// <summary>
        /// Creates a new grid column event.
        /// </summary>
        /// <param name="col"></param>
        public GridColumnEventArgs(int col)
        {
            this.col = col;
        }
        
        /// <summary>
        /// Gets the column.
        /// </summary>
        public int Column { get { return col; } }
    }

    /// <summary>
    /// Arguments for events regarding a generic row.
    /// </summary>
    public class GridRowEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given; no range check.
        /// </summary>
        private int row;

        /// <summary>
        /// Creates a new grid row event.
        /// </summary>
        /// <param name="row"></param>
        public GridRowEventArgs(int row)
        {
            this.row = row;
        }
        
        /// <summary>
        /// Gets the row.
        /// </summary>
        public int Row { get { return row; } }
    }
}
