/*
 * Keeps a selection over a box's children within a maximum and a minimum count. The selected list
 * holds the chosen children in the order they were picked. Every change goes through
 * invokeSelectedChildrenChanged, which compares the old and new lists, raises
 * SelectedChildrenChanged once and then calls the handler of each changed child from the handlers
 * dictionary. A child's Selector property is set to the box on insert and cleared on removal. The
 * ISelector members cast to TChild and forward to the typed ones, and the non-generic ListBox
 * fixes the child type to SelectableButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Time;
using Ixmeno.Input;
using Ixmeno.Cursors;
using Ixmeno.Audio;
using Ixmeno.Application;

namespace Ixmeno.Gui
{
    public class ListBox<TChild> : Box<TChild>, ISelector
        where TChild : IGui, ISelectable
    {
        public event EventHandler<PropertyChangedEventArgs> MaxSelectedChanged; /* State Chgd*/
        public event EventHandler<PropertyChangedEventArgs> MinSelectedChanged; /* State Chgd */
        public event EventHandler<PropertyChangedEventArgs> AutoDeselectChanged; /* State Chgd */
        public event EventHandler<PropertyChangedEventArgs> SelectedChildrenChanged; /* Colln Chgd */

        /* Colln Chgd */ private List<TChild> selected = new List<TChild>();
        /// <summary>
        /// Holds one combined delegate per child. An entry exists only while at least one handler
        /// is subscribed.
        /// </summary>
        private Dictionary<TChild, EventHandler<SelectionEventArgs>> handlers =
            new Dictionary<TChild, EventHandler<SelectionEventArgs>>();

        /// <summary>
        /// The defaults of 1, 1 and true mean that picking a child replaces the current one and
        /// that the last selected child cannot be deselected.
        /// </summary>
        private int maxSelected = 1;
        private int minSelected = 1;
        private bool autoDeselect = true;

        public ListBox(Display dis, Box.BoxSettings settings)
            : base(dis, settings)
        {
            this.LayoutMode = LayoutMode.Stretched;
            this.LayoutStretchedMode = LayoutStretchedMode.TopToBottom;

            this.AutoScrollbars = true;
            this.UseMouseWheel = true;
        }

        public override void Insert(int index, TChild gui)
        {
            base.Insert(index, gui);
            gui.Selector = this;
        }

        public override void RemoveAt(int index)
        {
            TChild gui = this[index];
            // The copy is needed because selected is changed in place; comparing the list with
            // itself would find no change. Removal here drops the child from the selection
            // regardless of MinSelected.
            List<TChild> oldSel = new List<TChild>(selected);
            selected.Remove(gui);
            invokeSelectedChildrenChanged(oldSel, selected,
                PropertyChangedSource.API);
            gui.Selector = null;
            // The handler is dropped only after the change event, so the removed child's handler
            // still hears of its deselection.
            handlers.Remove(gui);

            base.RemoveAt(index);
        }

        public override void Clear()
        {
            while (this.Count > 0)
            {
                // Removing from the end keeps each index valid and sends every child through
                // RemoveAt's selection and handler cleanup.
                this.RemoveAt(this.Count - 1);
            }
        }

        public bool GetSelected(TChild gui)
        {
            if (!this.Contains(gui))
            {
                throw new InvalidOperationException("The specified " +
                    "ListBox does not contain the specfied gui.");
            }
            return selected.Contains(gui);
        }

        bool ISelector.GetSelected(ISelectable obj)
        {
            return this.GetSelected((TChild)obj);
        }

        public bool SetSelected(TChild gui, bool value)
        {
            if (!this.Contains(gui))
            {
                throw new InvalidOperationException("The specified " +
                    "ListBox does not contain the specfied gui.");
            }
            // Returns true when the state already matches or the change is made, and false when a
            // limit refuses it. Only a real change raises events.
            if (this.GetSelected(gui) == value)
            {
                return true; // already right
            }

            // Can we comply?
            if (value)
            {
                // Trying to select while too many selected?
                List<TChild> oldSel = new List<TChild>(selected);
                // Example with MaxSelected 2, AutoDeselect on and selection [A, B]: selecting C
                // drops A, the oldest, giving [B, C], and the handlers for A and C run.
                if (selected.Count >= maxSelected)
                {
                    if (autoDeselect)
                    {
                        selected.RemoveAt(0);
                    }
                    else
                    {
                        return false;
                    }
                }
                selected.Add(gui);
                invokeSelectedChildrenChanged(oldSel, selected,
                    PropertyChangedSource.API);
                return true;
            }
            else
            {
                // Trying to deselect while too few selected?
                List<TChild> oldSel = new List<TChild>(selected);
                // Example with MinSelected 1 and selection [A]: deselecting A returns false and
                // nothing changes.
                if (selected.Count <= minSelected)
                {
                    return false;
                }
                selected.Remove(gui);
                invokeSelectedChildrenChanged(oldSel, selected,
                    PropertyChangedSource.API);
                return true;
            }
        }

        bool ISelector.SetSelected(ISelectable obj, bool value)
        {
            return this.SetSelected((TChild)obj, value);
        }

        public void SetSelected(IEnumerable<TChild> guis, bool value)
        {
            // The input is copied first, so passing SelectedChildren, a live view of the list
            // being changed, does not break the loop. Each item goes through the limits in turn,
            // and refusals are ignored.
            foreach (TChild gui in new List<TChild>(guis))
            {
                this.SetSelected(gui, value);
            }
        }

        public void SetSelected(IEnumerable<TChild> guis)
        {
            foreach (TChild gui in guis)
            {
                if (!this.Contains(gui))
                {
                    throw new InvalidOperationException("A gui " +
                        "in the specified collection does not " +
                        "belong to the specified ListBox.");
                }
            }
            // The old list is replaced rather than changed, so it needs no copy for the
            // comparison. The new selection is taken as given, with no MaxSelected or MinSelected
            // check.
            List<TChild> oldSel = selected;
            selected = new List<TChild>(guis);
            invokeSelectedChildrenChanged(oldSel, selected,
                PropertyChangedSource.API);
        }

        public void SelectAll()
        {
            List<TChild> oldSel = selected;
            // Selects every child in box order, regardless of MaxSelected.
            selected = new List<TChild>(this);
            invokeSelectedChildrenChanged(oldSel, selected,
                PropertyChangedSource.API);
        }

        public void SelectNone()
        {
            List<TChild> oldSel = selected;
            selected = new List<TChild>();
            invokeSelectedChildrenChanged(oldSel, selected,
                PropertyChangedSource.API);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<TChild>
            SelectedChildren
        {
            get
            {
                return selected.AsReadOnly();
            }
        }

        public void SubscribeSelectionChanged(TChild gui,
            EventHandler<SelectionEventArgs> handler)
        {
            if (!this.Contains(gui))
            {
                throw new InvalidOperationException("The specified " +
                    "ListBox does not contain the specified gui.");
            }
            // Handlers are combined with +=, so subscribing the same handler twice makes it run
            // twice.
            if (handlers.ContainsKey(gui))
            {
                handlers[gui] += handler;
            }
            else
            {
                handlers.Add(gui, handler);
            }
        }

        void ISelector.SubscribeSelectionChanged(ISelectable obj,
            EventHandler<SelectionEventArgs> handler)
        {
            this.SubscribeSelectionChanged((TChild)obj, handler);
        }

        public void UnsubscribeSelectionChanged(TChild gui,
            EventHandler<SelectionEventArgs> handler)
        {
            if (!this.Contains(gui))
            {
                throw new InvalidOperationException("The specified " +
                    "ListBox does not contain the specified gui.");
            }
            if (handlers.ContainsKey(gui))
            {
                EventHandler<SelectionEventArgs> h;
                h = handlers[gui];
                // Removing the last handler leaves a null delegate, which is when the entry is
                // dropped.
                h -= handler;
                if (h == null)
                {
                    handlers.Remove(gui);
                }
                else
                {
                    handlers[gui] = h;
                }
            }
        }

        void ISelector.UnsubscribeSelectionChanged(ISelectable obj,
            EventHandler<SelectionEventArgs> handler)
        {
            this.UnsubscribeSelectionChanged((TChild)obj, handler);
        }

        [Serialization.Optional]
        [Serialization.Serial]
        public int MaxSelected
        {
            get
            {
                return maxSelected;
            }
            set
            {
                // Changing a limit leaves the current selection as it is; the limit applies from
                // the next single SetSelected call.
                this.setMaxSelected(value, PropertyChangedSource.API);
            }
        }

        [Serialization.Serial]
        [Serialization.Optional]
        public int MinSelected
        {
            get
            {
                return minSelected;
            }
            set
            {
                this.setMinSelected(value, PropertyChangedSource.API);
            }
        }

        [Serialization.Optional]
        [Serialization.Serial]
        public bool AutoDeselect
        {
            get
            {
                return autoDeselect;
            }
            set
            {
                this.setAutoDeselect(value, PropertyChangedSource.API);
            }
        }

        private void invokeMaxSelectedChanged(PropertyChangedSource source)
        {
            if (MaxSelectedChanged != null)
            {
                MaxSelectedChanged(this,
                    new PropertyChangedEventArgs(source));
            }
        }

        private void invokeMinSelectedChanged(PropertyChangedSource source)
        {
            if (MinSelectedChanged != null)
            {
                MinSelectedChanged(this,
                    new PropertyChangedEventArgs(source));
            }
        }

        private void invokeAutoDeselectChanged(PropertyChangedSource source)
        {
            if (AutoDeselectChanged != null)
            {
                AutoDeselectChanged(this,
                    new PropertyChangedEventArgs(source));
            }
        }

        private void invokeSelectedChildrenChanged(
            List<TChild> oldSelected, List<TChild> newSelected,
            PropertyChangedSource source)
        {
            // Example: old [A, B] and new [B, C] give the changed list [A, C]. The Contains check
            // lists a child only once, even if newSelected holds it twice.
            List<TChild> changedList = new List<TChild>();

            // Determine which changed
            foreach (TChild gui in oldSelected)
            {
                if (!newSelected.Contains(gui))
                {
                    changedList.Add(gui);
                }
            }
            foreach (TChild gui in newSelected)
            {
                if (!oldSelected.Contains(gui) &&
                    !changedList.Contains(gui))
                {
                    changedList.Add(gui);
                }
            }

            if (changedList.Count > 0)
            {
                if (SelectedChildrenChanged != null)
                {
                    SelectedChildrenChanged(this,
                        new PropertyChangedEventArgs(source));
                }

                // For each changed child, call the EventHandler
                foreach (TChild gui in changedList)
                {
                    if (handlers.ContainsKey(gui))
                    {
                        handlers[gui].Invoke(this,
                            new SelectionEventArgs(gui));
                    }
                }
            }
        }

        protected void setMaxSelected(int value,
            PropertyChangedSource source)
        {
            int old = maxSelected;

            maxSelected = value;
            if (old != maxSelected)
            {
                this.invokeMaxSelectedChanged(source);
            }
        }

        protected void setMinSelected(int value,
            PropertyChangedSource source)
        {
            int old = minSelected;

            minSelected = value;
            if (old != minSelected)
            {
                this.invokeMinSelectedChanged(source);
            }
        }

        protected void setAutoDeselect(bool value,
            PropertyChangedSource source)
        {
            bool old = autoDeselect;

            autoDeselect = value;
            if (old != autoDeselect)
            {
                this.invokeAutoDeselectChanged(source);
            }
        }

    } // class ListBox<TChild> : Box<TChild>, ISelector

    /// <summary>
    /// Because this type is not generic, AutoMenu's "Ixmeno.Gui." + name lookup can resolve it from
    /// the plain name ListBox.
    /// </summary>
    public class ListBox : ListBox<SelectableButton>
    {
        public ListBox(Display dis, Box.BoxSettings settings)
            : base(dis, settings)
        {
        }

    }

} // namespace Ixmeno.Gui
