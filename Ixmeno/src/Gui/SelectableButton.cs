/*
 * Button whose clicks toggle a Selected flag. The flag is stored locally, or delegated to an
 * ISelector once one is attached. Attaching or detaching a selector carries the current value
 * across, so Selected does not jump. Change notifications from the selector come back through
 * onSelectionChanged as Auto changes. Direct calls to setSelected hide those notifications and
 * raise SelectedChanged themselves.
 */
using System;
using Ixmeno;
using Ixmeno.Input;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using DorsaTor;
using Ixmeno.Audio;
using Ixmeno.Time;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A Button that can also be selected.
    /// </summary>
    public class SelectableButton : Button, ISelectable
    {
        private ISelector selector;
        /// <summary>
        /// Only used while no selector is attached. Otherwise the selector holds the value.
        /// </summary>
        private bool selected;

        /// <summary>
        /// An event is raised when the button's selector changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SelectorChanged;

        /// <summary>
        /// An event is raised when the selection state of the Selectable changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SelectedChanged;

        public SelectableButton(Display dis, ButtonSettings settings)
            : base(dis, settings)
        {
            // Each click toggles the selection through onClicked, with source User.
            Clicked += onClicked;
        }

        public ISelector Selector
        {
            get
            {
                return selector;
            }
        }

        /// <summary>
        /// A selector can be attached only when none is set, and it can always be set to null.
        /// Moving straight from one selector to another throws InvalidOperationException.
        /// </summary>
        ISelector ISelectable.Selector
        {
            get
            {
                return selector;
            }
            set
            {
                if (selector != null && value != null)
                {
                    throw new InvalidOperationException("If a SelectableButton's selector is not null then " +
                        "it may only be set to null.");
                }
                else
                {
                    setSelector(value, PropertyChangedSource.API);
                }
            }
        }

        /// <summary>
        /// Read from the selector when one is attached, otherwise from the local field.
        /// </summary>
        [Serial, Optional]
        public bool Selected
        {
            get
            {
                if (selector != null)
                {
                    return selector.GetSelected(this);
                }
                else
                {
                    return selected;
                }
            }
            set
            {
                setSelected(value, PropertyChangedSource.API);
            }
        }

        private void onClicked(object sender, EventArgs e)
        {
            onClicked();
        }

        protected virtual void onClicked()
        {
            setSelected(!Selected, PropertyChangedSource.User);
        }

        private void onSelectionChanged(object sender, EventArgs e)
        {
            onSelectionChanged();
        }

        /// <summary>
        /// Raised whenever the selector reports a change, without checking whether this button's
        /// own value changed.
        /// </summary>
        protected virtual void onSelectionChanged()
        {
            invokeSelectedChanged(PropertyChangedSource.Auto);
        }

        private void invokeSelectorChanged(PropertyChangedSource source)
        {
            if (SelectorChanged != null)
            {
                SelectorChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void invokeSelectedChanged(PropertyChangedSource source)
        {
            if (SelectedChanged != null)
            {
                SelectedChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        protected void setSelector(ISelector value, PropertyChangedSource source)
        {
            ISelector oldSelector = selector;
            // Read before the switch, so this is the value from the old selector, or from the
            // local field.
            bool oldSelected = Selected;
            selector = value;
            if (oldSelector != selector)
            {
                invokeSelectorChanged(source);
                if (oldSelector != null)
                {
                    oldSelector.UnsubscribeSelectionChanged(this, onSelectionChanged);
                }
                if (selector != null)
                {
                    // Pushes the old value into the new selector. The check after it detects when
                    // the selector stores a different result.
                    selector.SetSelected(this, oldSelected);
                    if (oldSelected != Selected)
                    {
                        invokeSelectedChanged(PropertyChangedSource.Auto);
                    }
                    // The subscription is made after the initial SetSelected, so that call is not
                    // reported back through onSelectionChanged.
                    selector.SubscribeSelectionChanged(this, onSelectionChanged);
                }
                else
                {
                    // When the selector is detached, the last value is kept locally.
                    selected = oldSelected;
                }
            }
        }

        /// <summary>
        /// Raises SelectedChanged at most once, with the caller's source, and only when the value
        /// read back through Selected has changed.
        /// </summary>
        protected void setSelected(bool value, PropertyChangedSource source)
        {
            bool old = Selected;
            if (selector != null)
            {
                // The subscription is removed around SetSelected, so a notification from the
                // selector during this call does not also raise an Auto SelectedChanged.
                selector.UnsubscribeSelectionChanged(this, onSelectionChanged);
                selector.SetSelected(this, value);
                selector.SubscribeSelectionChanged(this, onSelectionChanged);
            }
            else
            {
                selected = value;
            }
            if (old != Selected)
            {
                invokeSelectedChanged(source);
            }
        }
    }
}
