using System;

namespace Ixmeno.Vcr
{
    /// <summary>
    /// Represents a value that is recorded by a vcr
    /// </summary>
    /// <typeparam name="T">The type that is recorded</typeparam>
    public class RecordedValue<T> : ICloneable
    {
        private EventHandler<ValueChangedEventArgs> valueChanged;
        private Vcr undoVcr, redoVcr;
        private T value;

        /// <summary>
        /// Constructs a new instance of the RecordedValue class
        /// </summary>
        /// <param name="undoVcr">The Vcr to use as the undo vcr</param>
        /// <param name="redoVcr">The Vcr to use as the redo vcr</param>
        /// <param name="initValue">The initial value</param>
        public RecordedValue(Vcr undoVcr, Vcr redoVcr, T initValue)
        {
            this.undoVcr = undoVcr;
            this.redoVcr = redoVcr;
            this.value = initValue;
        }

        /// <summary>
        /// Constructs a new instance of the RecordedValue class
        /// </summary>
        /// <param name="undoVcr">The Vcr to use as the undo vcr</param>
        /// <param name="redoVcr">The Vcr to use as the redo vcr</param>
        public RecordedValue(Vcr undoVcr, Vcr redoVcr)
        {
            this.undoVcr = undoVcr;
            this.redoVcr = redoVcr;
        }

        /// <summary>
        /// Constructs a new instance of the RecordedValue class
        /// </summary>
        /// <param name="vcr">The Vcr to use as the undo vcr (and its linked vcr as the redo vcr)</param>
        /// <param name="initValue">The initial value</param>
        public RecordedValue(Vcr vcr, T initValue)
        {
            this.undoVcr = vcr;
            // A null vcr leaves both Vcrs null, and changes are then not recorded.
            this.redoVcr = vcr != null ? vcr.LinkedVcr : null;
            this.value = initValue;
        }

        /// <summary>
        /// Constructs a new instance of the RecordedValue class
        /// </summary>
        /// <param name="vcr">The Vcr to use as the undo vcr (and its linked vcr as the redo vcr)</param>
        public RecordedValue(Vcr vcr)
        {
            this.undoVcr = vcr;
            this.redoVcr = vcr != null ? vcr.LinkedVcr : null;
        }

        /// <summary>
        /// Occurs when the value is changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            // Synchronized locks this instance, so concurrent subscribe and unsubscribe calls do
            // not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { valueChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { valueChanged -= value; }
        }

        /// <summary>
        /// Gets or sets the value, reports this get/set and undo/redo commands to the recording vcr
        /// </summary>
        public T Value
        {
            get
            {
                return this.value;
            }
            set
            {
                T prevVal = this.value;

                // Setting an equal value does nothing: no undo entry and no ValueChanged event.
                if (!object.Equals(prevVal, value))
                {
                    // Declared before undo so the undo closure can capture it; it is assigned
                    // below, before undo can run. Undo queues redo and redo queues undo, so the
                    // pair alternates indefinitely.
                    VcrAction redo = null;
                    VcrAction undo = new VcrAction((Vcr vcr) =>
                        {
                            // prevVal and value are captured per set, so each undo restores that
                            // set's own previous value.
                            this.value = prevVal;
                            if (redoVcr != null)
                                redoVcr.AddActionLast(redo);
                            invokeValueChanged(ValueChangedCause.VcrUndo);
                        });

                    redo = new VcrAction((Vcr vcr) =>
                        {
                            this.value = value;
                            undoVcr.AddActionLast(undo);
                            invokeValueChanged(ValueChangedCause.VcrRedo);
                        });

                    // The undo entry is queued before the new value is applied and listeners are
                    // notified.
                    if (undoVcr != null)
                        undoVcr.AddActionLast(undo);

                    this.value = value;
                    invokeValueChanged(ValueChangedCause.PropertySet);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Vcr to use as the undo Vcr
        /// </summary>
        public Vcr UndoVcr
        {
            get { return undoVcr; }
            set { undoVcr = value; }
        }

        /// <summary>
        /// Gets or sets the Vcr to use as the redo Vcr
        /// </summary>
        public Vcr RedoVcr
        {
            get { return redoVcr; }
            set { redoVcr = value; }
        }

        /// <summary>
        /// Clones the RecordedValue
        /// </summary>
        /// <returns>The cloned RecordedValue</returns>
        public RecordedValue<T> Clone()
        {
            // Shares the same Vcrs, but ValueChanged subscribers are not carried over.
            return new RecordedValue<T>(undoVcr, redoVcr, value);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        private void invokeValueChanged(ValueChangedCause cause)
        {
            if (valueChanged != null)
                valueChanged(this, new ValueChangedEventArgs(cause));
        }
    }
}
