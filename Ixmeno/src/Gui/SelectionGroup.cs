/*
 * Keeps an ordered list of member objects and a second ordered list of the selected ones, with
 * optional upper and lower limits on how many may be selected at once. Add sets each member's
 * Selector to the group, and the ISelector methods cast the member back to T and forward to the
 * typed methods. Every path that changes the selection keeps the old list, either as a copy or by
 * swapping in a new list, and passes old and new to invokeSelectedObjectsChanged. That method
 * raises one group-wide event and then calls the per-object handlers stored in a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Represents a collection of GUI objects that can be selected, such as radio buttons.
	/// </summary>
	public class SelectionGroup<T> : ICollection<T>, ISelector where T : ISelectable
	{
		private List<T> objs = new List<T>();
		/// <summary>
		/// Order matters: when autoDeselect is on and the limit is reached, index 0 (the oldest
		/// selection) is the one dropped.
		/// </summary>
		private List<T> selected = new List<T>();
		private Dictionary<T, EventHandler<SelectionEventArgs>> handlers = new Dictionary<T, EventHandler<SelectionEventArgs>>();
		/// <summary>
		/// With the defaults of int.MaxValue and int.MinValue, neither limit ever blocks a change.
		/// </summary>
		private int maxSelected = int.MaxValue;
		private int minSelected = int.MinValue;
		private bool autoDeselect;

		#region Events

		public event EventHandler<PropertyChangedEventArgs> MaxSelectedChanged;
		public event EventHandler<PropertyChangedEventArgs> MinSelectedChanged;
		public event EventHandler<PropertyChangedEventArgs> AutoDeselectChanged;
		public event EventHandler<PropertyChangedEventArgs> SelectedObjectsChanged;

		#endregion

		#region ObjectList Methods

		public void Add(T obj)
		{
			// Duplicates are rejected, so each object appears once in objs.
			if (this.objs.Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup already contains the specified object.");

			this.objs.Add(obj);
			obj.Selector = this;
		}

		public bool Remove(T obj)
		{
			// Detaches the object and drops its selection state and handlers without raising any
			// change event. The return value is false when the object was not a member.
			obj.Selector = null;
			this.selected.Remove(obj);
			this.handlers.Remove(obj);
			return this.objs.Remove(obj);
		}

		public void Clear()
		{
			// Removes from the end so the list does not shift. The loop runs until Count reaches
			// 0.
			while (this.Count > 0)
				Remove(this.objs[this.objs.Count - 1]);
		}

		public bool Contains(T obj)
		{
			return this.objs.Contains(obj);
		}

		public int Count { get { return this.objs.Count; } }

		public IEnumerator<T> GetEnumerator()
		{
			return this.objs.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ISelectable Methods and Events

		public bool GetSelected(T obj)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

			return this.selected.Contains(obj);
		}

		bool ISelector.GetSelected(ISelectable obj)
		{
			return GetSelected((T) obj);
		}

		/// <summary>
		/// Returns true when the object ends up in the requested state. Returns false when a limit
		/// blocks the change, and then nothing is altered and no events fire.
		/// </summary>
		public bool SetSelected(T obj, bool value)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

			// If the object is already in the requested state, the method returns true and raises
			// no events.
			if (GetSelected(obj) == value)
				return true;

			if (value)
			{
				// A copy is needed because selected is changed in place below, and the diff needs
				// the old contents.
				List<T> previousSelected = new List<T>(this.selected);
				
				// Example: maxSelected is 1 and A is selected. With autoDeselect, selecting B
				// removes A and adds B, so changed is [A, B]. Without autoDeselect, the call
				// returns false.
				if (this.selected.Count >= this.maxSelected)
				{
					if (this.autoDeselect) this.selected.RemoveAt(0);
					else return false;
				}

				this.selected.Add(obj);
				invokeSelectedObjectsChanged(previousSelected, this.selected, PropertyChangedSource.API);
				return true;
			}
			else
			{
				List<T> previousSelected = new List<T>(this.selected);

				// Example: minSelected is 1 and only A is selected, so deselecting A returns
				// false.
				if (this.selected.Count <= this.minSelected)
					return false;

				this.selected.Remove(obj);
				invokeSelectedObjectsChanged(previousSelected, this.selected, PropertyChangedSource.API);
				return true;
			}
		}

		bool ISelector.SetSelected(ISelectable obj, bool value)
		{
			return SetSelected((T) obj, value);
		}

		public void SetSelected(IEnumerable<T> objs, bool value)
		{
			// Copies the input first, because the caller may pass SelectedObjects, which the loop
			// changes. Each object is checked against the limits on its own, and the results are
			// ignored.
			foreach (T obj in new List<T>(objs))
				SetSelected(obj, value);
		}

		/// <summary>
		/// Replaces the whole selection without applying the max, min or autoDeselect rules. Every
		/// object is checked before anything changes, so a bad member leaves the selection as it
		/// was.
		/// </summary>
		public void SetSelected(IEnumerable<T> objs)
		{
			foreach (T obj in objs)
			{
				if (!Contains(obj))
					throw new InvalidOperationException("An object in the specified collection does not belong to the specified SelectionGroup.");
			}

			// No copy is needed here because the field is given a new list rather than changed.
			List<T> previousSelected = this.selected;
			this.selected = new List<T>(objs);
			invokeSelectedObjectsChanged(previousSelected, this.selected, PropertyChangedSource.API);
		}

		public void SelectAll()
		{
			List<T> previousSelected = this.selected;
			this.selected = new List<T>(this.objs);
			invokeSelectedObjectsChanged(previousSelected, this.selected, PropertyChangedSource.API);
		}

		public void SelectNone()
		{
			List<T> previousSelected = this.selected;
			this.selected = new List<T>();
			invokeSelectedObjectsChanged(previousSelected, this.selected, PropertyChangedSource.API);
		}

		/// <summary>
		/// A read-only view over the current list. SetSelected(IEnumerable), SelectAll and
		/// SelectNone install a new list, so a view taken earlier keeps showing the old one.
		/// </summary>
		public ReadOnlyCollection<T> SelectedObjects { get { return this.selected.AsReadOnly(); } }

		public void SubscribeSelectionChanged(T obj, System.EventHandler<SelectionEventArgs> handler)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

			// Further handlers for the same object are combined into one multicast delegate.
			if (this.handlers.ContainsKey(obj))
				this.handlers[obj] += handler;
			else
				this.handlers.Add(obj, handler);
		}

		void ISelector.SubscribeSelectionChanged(ISelectable obj, System.EventHandler<SelectionEventArgs> handler)
		{
			SubscribeSelectionChanged((T) obj, handler);
		}

		public void UnsubscribeSelectionChanged(T obj, System.EventHandler<SelectionEventArgs> handler)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

			if (this.handlers.ContainsKey(obj))
			{
				EventHandler<SelectionEventArgs> handlersForOBJ = this.handlers[obj];
				handlersForOBJ -= handler;

				// When the last handler is removed the entry is deleted. This keeps the dictionary
				// free of null delegates, so invokeSelectedObjectsChanged can call handlers[obj]
				// directly.
				if (handlersForOBJ == null)
					this.handlers.Remove(obj);
				else
					this.handlers[obj] = handlersForOBJ;
			}
		}

		void ISelector.UnsubscribeSelectionChanged(ISelectable obj, System.EventHandler<SelectionEventArgs> handler)
		{
			UnsubscribeSelectionChanged((T) obj, handler);
		}

		#endregion

		/// <summary>
		/// Copies all members, not only the selected ones.
		/// </summary>
		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			this.objs.CopyTo(array, arrayIndex);
		}

		bool ICollection<T>.IsReadOnly { get { return false; } }

		/// <summary>
		/// Changing a limit does not adjust a selection that is already larger or smaller than the
		/// new value.
		/// </summary>
		public int MaxSelected
		{
			get { return this.maxSelected; }
			set { setMaxSelected(value, PropertyChangedSource.API); }
		}

		public int MinSelected
		{
			get { return this.minSelected; }
			set { setMinSelected(value, PropertyChangedSource.API); }
		}

		public bool AutoDeselect
		{
			get { return this.autoDeselect; }
			set { setAutoDeselect(value, PropertyChangedSource.API); }
		}

		private void invokeMaxSelectedChanged(PropertyChangedSource source)
		{
			if (this.MaxSelectedChanged != null)
				this.MaxSelectedChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeMinSelectedChanged(PropertyChangedSource source)
		{
			if (this.MinSelectedChanged != null)
				this.MinSelectedChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeAutoDeselectChanged(PropertyChangedSource source)
		{
			if (this.AutoDeselectChanged != null)
				this.AutoDeselectChanged(this, new PropertyChangedEventArgs(source));
		}

		/// <summary>
		/// Example: old [A, B] and new [B, C] give changed [A, C]. The group event fires once, then
		/// the handlers for A and C run. The Contains check on changed stops an object from being
		/// listed twice.
		/// </summary>
		private void invokeSelectedObjectsChanged(List<T> oldSelected, List<T> newSelected, PropertyChangedSource source)
		{
			// gather changed objects
			List<T> changed = new List<T>();

			foreach (T obj in oldSelected) // removed objects
				if (!newSelected.Contains(obj))
					changed.Add(obj);

			foreach (T obj in newSelected) // added objects
				if (!oldSelected.Contains(obj) && !changed.Contains(obj))
					changed.Add(obj);

			if (changed.Count > 0 && this.SelectedObjectsChanged != null)
				this.SelectedObjectsChanged(this, new PropertyChangedEventArgs(source));

			// invoke handler for each changed object
			foreach (T obj in changed)
				if (this.handlers.ContainsKey(obj))
					this.handlers[obj](this, new SelectionEventArgs(obj));
		}

		/// <summary>
		/// The event is raised only when the value actually differs.
		/// </summary>
		protected void setMaxSelected(int value, PropertyChangedSource source)
		{
			int prev = this.maxSelected;
			this.maxSelected = value;
			if (prev != this.maxSelected)
				invokeMaxSelectedChanged(source);
		}

		protected void setMinSelected(int value, PropertyChangedSource source)
		{
			int prev = this.minSelected;
			this.minSelected = value;
			if (prev != this.minSelected)
				invokeMinSelectedChanged(source);
		}

		protected void setAutoDeselect(bool value, PropertyChangedSource source)
		{
			bool prev = this.autoDeselect;
			this.autoDeselect = value;
			if (prev != this.autoDeselect)
				invokeAutoDeselectChanged(source);
		}
	}

	public class SelectionGroup : SelectionGroup<ISelectable>
	{}
}
