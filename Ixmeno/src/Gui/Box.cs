using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixmeno.Time;
using Ixmeno.Input;
using Ixmeno.Cursors;
using Ixmeno.Graphics;
using Ixmeno.Audio;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
	/// <summary>Represents a generic container capable of housing and controlling various <see cref="BoxChild"/> objects.</summary>
	/// <typeparam name="TChild">The <see cref="BoxChild"/> type to contain.</typeparam>
	public class Box<TChild> : Control, IParent, IList<TChild>, IAutoSizeable, IBox where TChild : IGui
	{
		/// <summary>Occurs when a new child is added to this <see cref="Box&lt;TChild&gt;"/>.</summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildAdded;

		/// <summary>Occurs when a child is removed from this <see cref="Box&lt;TChild&gt;"/>.</summary>
		public event EventHandler<ChildEventArgs<TChild>> ChildRemoved;

		/// <summary>Occurs when the order of the children in this <see cref="Box&lt;TChild&gt;"/> changes either by adding or removing children or by moving a child within the box.</summary>
		public event EventHandler<EventArgs> OrderChanged;

		/// <summary>Occurs when the children of this box are rearranged.</summary>
		public event EventHandler<EventArgs> ChildrenArranged;

		/// <summary>Occurs when the LayoutMode property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> LayoutModeChanged;

		/// <summary>Occurs when the LayoutStretchedMode property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> LayoutStretchedModeChanged;

		/// <summary>Occurs when the LayoutTiledMode property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> LayoutTiledModeChanged;

		/// <summary>Occurs when the LayoutTiledWrap property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> LayoutTiledWrapChanged;

		/// <summary>Occurs when the BorderPadding property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> BorderPaddingChanged;

		/// <summary>Occurs when the ControlPadding property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> ControlPaddingChanged;

		/// <summary>Occurs when the AutoScrollbars property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> AutoScrollbarsChanged;

		/// <summary>Occurs when the UseStencil property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> UseStencilChanged;

		/// <summary>Occurs when the UseMouseWheel property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> UseMouseWheelChanged;

		/// <summary>Occurs when the ScrollLoc property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> ScrollLocChanged;

		/// <summary>Occurs when the AutoSize property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;

		/// <summary>Occurs when the MinSize property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

		/// <summary>Occurs when the MaxSize property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

		/// <summary>Occurs when the Bounds property changes.</summary>
		public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

		/// <summary>Creates a new instance of the <see cref="Box&lt;TChild&gt;"/> class.</summary>
		/// <param name="dis">The display to drawn the control with.</param>
		/// <param name="settings">Contains all initial property settings for this control.</param>
		public Box(Ixmeno.Graphics.Display dis, Box.BoxSettings settings) : base(settings.ControlSettings)
		{
			// The settings object is kept for scrollbar thickness during layout.
			this.settings = settings;
			Static = true;
			
			sbh = new HorizontalScrollbar(dis, settings.HorizontalScrollbarSettings);
			sbh.DrawFlags = settings.HorizontalScrollbarDrawFlags;
			sbh.Holdable = settings.HorizontalScrollbarHoldable;
			sbh.IncrementCount = settings.HorizontalScrollbarIncrementCount;
			// Both bars start hidden with custom paddles. Visibility and ranges are decided by
			// arrangeScrollbars.
			sbh.Visible = false;
			sbh.PaddleShape = ScrollbarPaddleShape.Custom;
			// Any scroll, from input or from code, rebuilds the visible set.
			sbh.ValueChanged += onScrolled;
			((IGui)sbh).Parent = this;

			sbv = new VerticalScrollbar(dis, settings.VerticalScrollbarSettings);
			sbv.DrawFlags = settings.VerticalScrollbarDrawFlags;
			sbv.Holdable = settings.VerticalScrollbarHoldable;
			sbv.IncrementCount = settings.VerticalScrollbarIncrementCount;
			sbv.Visible = false;
			sbv.PaddleShape = ScrollbarPaddleShape.Custom;
			sbv.ValueChanged += onScrolled;
			((IGui)sbv).Parent = this;

			// Starting dirty makes the first Input or Draw perform a layout. Size changes also
			// force one.
			needArrange = true;
			SizeChanged += onArrangeForced;
			// The scrollbars are not in the child list, so renderer changes have to be copied to
			// them by hand.
			GuiRendererChanged += onGuiRendererChanged;
		}

		/// <summary>Gets the settings used to define this <see cref="Box&lt;TChild&gt;"/>.</summary>
		public Box.BoxSettings Settings { get { return settings; } }

		/// <summary>Handles all input for this control and all children in the box.</summary>
		/// <param name="scale">The relative scale of the game window.</param>
		/// <param name="mouse">The current <see cref="Mouse"/> object.</param>
		/// <param name="kb">The current <see cref="Keyboard"/> object.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		/// <param name="cm">The current <see cref="CursorManager"/> object.</param>
		/// <param name="squawker">The current <see cref="Squawker"/> used to play the sound.</param>
		/// <param name="volume">The volume between 0.0 and 1.0.</param>
		public override void Input(Vector scale, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume)
		{
			// Arranges before input so that hit testing uses current child positions.
			arrange();
			base.Input(scale, mouse, kb, clock, cm, squawker, volume);
		}

		/// <summary>Draws the control and all visible children in the box.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="dis">The display to draw with.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		public override void Draw(Vector scale, Ixmeno.Graphics.Display dis, Clock clock)
		{
			arrange();
			base.Draw(scale, dis, clock);
		}

		/// <summary>Adds a child to this box.</summary>
		/// <param name="gui">The child to add to the box.</param>
		public void Add(TChild gui)
		{
			// Appending at Count places the new child on top of the draw order.
			Insert(Count, gui);
		}

		/// <summary>Adds a range of children to this box.</summary>
		/// <param name="guis">The set of children to add to the box.</param>
		public void AddRange(IEnumerable<TChild> guis)
		{
			foreach (TChild gui in guis)
				Add(gui);
		}

		/// <summary>Inserts a child into this box at a specific index.</summary>
		/// <param name="index">The index into which the gui will be inserted.</param>
		/// <param name="gui">The child to insert into this box.</param>
		public virtual void Insert(int index, TChild gui)
		{
			// The child is put into the list before Parent is set and before the events fire, so
			// handlers already see it in the box. Duplicates are not rejected.
			children.Insert(index, gui);
			gui.Parent = this;
			if (gui is IArrangeable)
			{
				IArrangeable arrangeable = (IArrangeable)gui;
				// Moving a child or changing its visibility forces a rearrange. These
				// subscriptions are removed in RemoveAt.
				arrangeable.PositionChanged += onArrangeForced;
				arrangeable.VisibleChanged += onArrangeForced;
			}
			invokeChildAdded(gui);
			needArrange = true;
		}

		/// <summary>Remove a child from this box.</summary>
		/// <param name="gui">The child to remove.</param>
		/// <returns>True if the child is found and removed. Or false if not.</returns>
		public bool Remove(TChild gui)
		{
			if (Contains(gui))
			{
				RemoveAt(IndexOf(gui));
				return true;
			}
			return false;
		}

		/// <summary>Removes the child at the specified index from this box.</summary>
		/// <param name="index">The index of the child to remove.</param>
		public virtual void RemoveAt(int index)
		{
			TChild gui = children[index];
			// The child is removed and unparented before ChildRemoved fires. RemoveAt raises no
			// OrderChanged event.
			children.RemoveAt(index);
			gui.Parent = null;
			if (gui is IArrangeable)
			{
				IArrangeable arrangeable = (IArrangeable)gui;
				arrangeable.PositionChanged -= onArrangeForced;
				arrangeable.VisibleChanged -= onArrangeForced;
			}
			invokeChildRemoved(gui);
			needArrange = true;
		}

		/// <summary>Clears all children from this box.</summary>
		public virtual void Clear()
		{
			// Removing from the end avoids shifting the list. ChildRemoved fires once per child,
			// from last to first.
			while (children.Count > 0)
				RemoveAt(children.Count - 1);
		}

		/// <summary>Determines whether or not the box contains a specific child.</summary>
		/// <param name="gui">The child to look for.</param>
		/// <returns>True if the child is found. False if not.</returns>
		public bool Contains(TChild gui)
		{
			return children.Contains(gui);
		}

		/// <summary>Determines the index of a specific child in this box.</summary>
		/// <param name="gui">The child whose index you wish to determine.</param>
		/// <returns>The index of the child. -1 if the child is not found in this box.</returns>
		public int IndexOf(TChild gui)
		{
			return children.IndexOf(gui);
		}

		/// <summary>Gets the number of children stored in this box.</summary>
		public int Count
		{
			get { return children.Count; }
		}

		void ICollection<TChild>.CopyTo(TChild[] array, int arrayIndex)
		{
			children.CopyTo(array, arrayIndex);
		}

		bool ICollection<TChild>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>Moves the specified child to the top position.</summary>
		/// <param name="gui">The child to move to the top position.</param>
		/// <exception cref="InvalidOperationException">Thrown when the specified box does not contain the <see cref="BoxChild"/>.</exception>
		public void Raise(TChild gui)
		{
			if (!Contains(gui))
				throw new InvalidOperationException("The specified box does not contain the specified gui.");
			
			// Removing the child and then inserting at Count makes it the last child, which is the
			// top of the draw order. Events fire only when the index actually changed, so raising
			// the top child does nothing.
			int startIndex = IndexOf(gui);
			children.Remove(gui);
			children.Insert(children.Count, gui);
			int endIndex = IndexOf(gui);
			if (startIndex != endIndex)
			{
				invokeOrderChanged();
				needArrange = true;
			}
		}

		/// <summary>Moves the specified child to the bottom position.</summary>
		/// <param name="gui">The specified child to move to the bottom position.</param>
		/// <exception cref="InvalidOperationException">Thrown when the specified box does not contain the <see cref="BoxChild"/>.</exception>
		public void Lower(TChild gui)
		{
			if (!Contains(gui))
				throw new InvalidOperationException("The specified box does not contain the specified gui.");
			
			int startIndex = IndexOf(gui);
			children.Remove(gui);
			// Index 0 is the bottom of the draw order.
			children.Insert(0, gui);
			int endIndex = IndexOf(gui);
			if (startIndex != endIndex)
			{
				invokeOrderChanged();
				needArrange = true;
			}
		}
		
		/// <summary>Sorts the items in this box using the default comparer.</summary>
		public void Sort()
		{
			// The order event fires even when the sort leaves the order unchanged.
			children.Sort();
			invokeOrderChanged();
			needArrange = true;
		}
		
		/// <summary>Sorts the items in this box using a specific comparer.</summary>
		/// <param name="comparer">The comparer to use for this sort.</param>
		public void Sort(IComparer<TChild> comparer)
		{
			children.Sort(comparer);
			invokeOrderChanged();
			needArrange = true;
		}
		
		/// <summary>Sorts the items in this box using a specific comparer and within a specific region.</summary>
		/// <param name="index">The zero-based starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">The comparer to use for this sort.</param>
		public void Sort(int index, int count, IComparer<TChild> comparer)
		{
			children.Sort(index, count, comparer);
			invokeOrderChanged();
			needArrange = true;
		}
		
		/// <summary>Sorts the items in this box using a specific comparison method.</summary>
		/// <param name="comparison">The comparison method to use for this sort.</param>
		public void Sort(Comparison<TChild> comparison)
		{
			children.Sort(comparison);
			invokeOrderChanged();
			needArrange = true;
		}
		
		/// <summary>Centers the box's child scrollbars on a specific child.</summary>
		/// <param name="gui">The child to center on.</param>
		/// <exception cref="InvalidOperationException">Thrown when the specified box does not contain the <see cref="BoxChild"/>.</exception>
		/// <exception cref="ArgumentException">Throw when the specified child does not support position.</exception>
		public void CenterOn(TChild gui)
		{
			if (!Contains(gui))
				throw new InvalidOperationException("The specified box does not contain the specified gui.");
			// Centering needs a Control position. Other child types are rejected after the
			// containment check.
			if (gui is Control == false)
				throw new ArgumentException("Cannot center on the specified item because it is not of type Control.");

			// Arranges first so that positions and scrollbar visibility are current.
			if (needArrange)	
				arrange();
				
			Control control = (Control)(object)gui;
			Point center = control.Position.Center;
			if (sbv.Visible)
				sbv.Value = center.Y - this.Position.Height / 2;
			if (sbh.Visible)
				sbh.Value = center.X - this.Position.Width / 2;
		}
		
		/// <summary>Scrolls the box's child scrollbars to a specific child.</summary>
		/// <param name="gui">The child to scroll to.</param>
		/// <exception cref="InvalidOperationException">Thrown when the specified box does not contain the <see cref="BoxChild"/>.</exception>
		/// <exception cref="ArgumentException">Throw when the specified child does not support position.</exception>
		public void ScrollTo(TChild gui)
		{
			if (!Contains(gui))
				throw new InvalidOperationException("The specified box does not contain the specified gui.");
			if (gui is Control == false)
				throw new ArgumentException("Cannot scroll to the specified item because it is not of type Control.");

			if (needArrange)
				arrange();
			
			Control control = (Control)(object)gui;
			if (sbv.Visible)
			{
				// Vertical scrolling is minimal: the view moves only far enough to bring the
				// child's top or bottom into the client height. Horizontal scrolling always aligns
				// to the child's left edge.
				if (control.Position.Top < sbv.Value)
					sbv.Value = control.Position.Top;
				else if (control.Position.Bottom > (sbv.Value + getClientRect(new Vector(1.0, 1.0)).Height))
					sbv.Value = control.Position.Bottom - getClientRect(new Vector(1.0, 1.0)).Height;
			}
			if (sbh.Visible)
				sbh.Value = control.Position.X;
		}

		/// <summary>Gets an enumerator with which to enumerate the contents of the box.</summary>
		public IEnumerator<TChild> GetEnumerator()
		{
			// Returning the list enumerator boxes it. Changing the children while
			// enumerating fails like any List enumeration.
			return children.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>Gets a read-only, sorted, list of children currently visible.</summary>
		public ReadOnlyCollection<TChild> VisibleChildren
		{
			// This is the set computed by the last arrange or scroll, in draw order, not a live
			// query.
			get { return visibleChildren.AsReadOnly(); }
		}

		/// <summary>Gets a <see cref="BoxChild"/> at a specified index.</summary>
		/// <param name="index">The index of the BoxChild to retrieve.</param>
		/// <returns>The <see cref="BoxChild"/> at the specified index.</returns>
		public TChild this[int index]
		{
			get { return children[index]; }
			// Setting by index is a removal followed by an insertion, so ChildRemoved and
			// ChildAdded fire, with no OrderChanged.
			set { RemoveAt(index); Insert(index, value); }
		}

		#region IAutoSizeable members
		/// <summary>Resizes the control based on its child objects.</summary>
		public void DoAutoSize()
		{
			// Works on a copy of the position and applies it with the API source, so size change
			// events follow.
			IntRect pos = Position;
			doAutoSize(ref pos);
			setPosition(pos, PropertyChangedSource.API);
		}
		#endregion

		#region IArrangeable members
		/// <summary>Gets or sets the mode used to arrange the children within the box.</summary>
		[Serial]
		[Optional]
		public LayoutMode LayoutMode
		{
			get { return layoutMode; }
			set { setLayoutMode(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets the stretched layout mode used to arrange the children within the box.</summary>
		[Serial]
		[Optional]
		public LayoutStretchedMode LayoutStretchedMode
		{
			get { return layoutStretchedMode; }
			set { setLayoutStretchedMode(value, PropertyChangedSource.API); }
		}
		#endregion

		#region ILayoutTiledControl members
		/// <summary>Gets or sets the tiled layout mode used to arrange the children within the box.</summary>
		[Serial]
		[Optional]
		public LayoutTiledMode LayoutTiledMode
		{
			get { return layoutTiledMode; }
			set { setLayoutTiledMode(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a value indicating whether or not the child will wrap.</summary>
		[Serial]
		[Optional]
		public bool LayoutTiledWrap
		{
			get { return layoutTiledWrap; }
			set { setLayoutTiledWrap(value, PropertyChangedSource.API); }
		}
		#endregion

		#region ICompoundGui members
		/// <summary>Gets or sets the amount of relative padding between the border and the children contained within the box.</summary>
		[Serial]
		[Optional]
		public BorderPadding BorderPadding
		{
			get { return borderPadding; }
			set { setBorderPadding(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets the absolute distance that will be kept between each child contained within the box.</summary>
		[Serial]
		[Optional]
		public ControlPadding ControlPadding
		{
			get { return controlPadding; }
			set { setControlPadding(value, PropertyChangedSource.API); }
		}
		#endregion

		#region IBox members
		/// <summary>Gets or sets a value indicating whether or not the box will use scroll bars to move through the children contained within the box.</summary>
		[Serial]
		[Optional]
		public bool AutoScrollbars
		{
			get { return autoScrollbars; }
			set { setAutoScrollbars(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a value indicating whether or not the box will use a stencil when drawing the child objects.</summary>
		[Serial]
		[Optional]
		public bool UseStencil
		{
			get { return useStencil; }
			set { setUseStencil(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a value indicating whether or not the mouse wheel action in this control will scroll the child objects contained within the box.</summary>
		[Serial]
		[Optional]
		public bool UseMouseWheel
		{
			get { return useMouseWheel; }
			set { setUseMouseWheel(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a point that contains the scroll location of the box when auto-scroll bars are used.</summary>
		[Serial]
		[Optional]
		public Point ScrollLoc
		{
			// Reads the live scrollbar values. A hidden bar reads whatever value it was left at.
			get { return new Point(sbh.Value, sbv.Value); }
			set { setScrollLoc(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets the absolute rectangle in which the box uses to scroll the child objects contained within the box.</summary>
		public IntRect ScrollRange
		{
			// Left/Top are the bar minimums and Right/Bottom the maximums. With both bars hidden,
			// every value is 0.
			get { return IntRect.FromLTRB(sbh.MinValue, sbv.MinValue, sbh.MaxValue, sbv.MaxValue); }
		}
		#endregion

		#region IAutoSizeable members
		/// <summary>Gets or sets a value indicating whether or not to auto size this box based on its child objects.</summary>
		[Serial]
		[Optional]
		public bool AutoSize
		{
			get { return autoSize; }
			set { setAutoSize(value, PropertyChangedSource.API); }
		}
		#endregion

		#region IGui members
		/// <summary>Gets or sets a size that specifies the minimum size of this control.</summary>
		[Serial]
		[Optional]
		public Size MinSize
		{
			get { return minSize; }
			set { setMinSize(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a size that specified the maximum size of this control.</summary>
		[Serial]
		[Optional]
		public Size MaxSize
		{
			get { return maxSize; }
			set { setMaxSize(value, PropertyChangedSource.API); }
		}

		/// <summary>Gets or sets a <see cref="IntRect"/> that defines the restricting bounds of this <see cref="Control"/>.</summary>
		[Serial]
		[Optional]
		public IntRect Bounds
		{
			get { return bounds; }
			set { setBounds(value, PropertyChangedSource.API); }
		}
		#endregion

		#region IParent members
		Point IParent.ChildOffset
		{
			get
			{
				Point p = AbsoluteInnerLocation;
				if (handlingChildren)
				{
					if (sbh.Visible)
						p.X -= sbh.Value;
					if (sbv.Visible)
						p.Y -= sbv.Value;
				}
				return p;
			}
		}
		
		/// <summary>
		/// Children see the client state, which is limited to the client rectangle. Anything asking
		/// outside the child pass gets the whole control's state.
		/// </summary>
		State IParent.ClientState
		{
			get { return (handlingChildren ? clientState : getState()); }
		}
		
		/// <summary>
		/// Walks children from the topmost (last) down to the bottom and reports whether any child
		/// above the given one reacted. Reaching the given child ends the check with false. When
		/// the given child is not in the list, the scrollbars are checked after the children,
		/// horizontal first.
		/// </summary>
		bool IParent.CheckChildReacted(IGui stop)
		{
			for (int i = children.Count - 1; i >= 0; i--)
			{
				IGui child = children[i];
				if (child == stop)
					return false;
				if (child.Reacted)
					return true;
			}

			// When the asking gui is the horizontal scrollbar, neither scrollbar is checked. When
			// it is the vertical one, only the horizontal is checked.
			if (stop != sbh)
			{
				if (((IGui)sbh).Reacted)
					return true;
				return stop != sbv && ((IGui)sbv).Reacted;
			}
				
			return false;
		}
		#endregion

		#region Overrides from Control
		/// <summary>Get the client rectangle which is the absolute inner rectangle minus the scroll bars.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <returns>The client rectangle.</returns>
		protected IntRect getClientRect(Vector scale)
		{
			// The client area is the absolute inner rectangle with the visible scrollbars' strips
			// removed. It is then scaled into display space.
			IntRect absIR = AbsoluteInnerPosition;
			if (sbh.Visible)
			{
				IntRect hsbp = sbh.AbsolutePosition;
				absIR.Bottom = hsbp.Top;
			}
			if (sbv.Visible)
			{
				absIR.Right = sbv.AbsolutePosition.Left;
			}
			return scaled(absIR, scale);
		}

		/// <summary>Gets the area in which a control can be hidden without affecting the control's visibility.</summary>
		/// <returns>The auto-hide zone.</returns>
		protected override IntRect getAutoHideZone()
		{
			// Uses unit scale, so the zone is in unscaled coordinates.
			return getClientRect(new Vector(1.0, 1.0));
		}

		/// <summary>Calculates the state first at the control level followed by the state of the children.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="pos">The absolute position of the control.</param>
		/// <param name="innerPos">The absolute inner position of the control.</param>
		/// <param name="mouse">The current <see cref="Mouse"/> object.</param>
		/// <param name="kb">The current <see cref="Keyboard"/> object.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		/// <param name="cm">The current <see cref="CursorManager"/> object.</param>
		/// <param name="squawker">The current <see cref="Squawker"/> used to play the sound.</param>
		/// <param name="volume">The volume between 0.0 and 1.0.</param>
		/// <param name="state">The new state object.</param>
		/// <param name="reacted">True if the control reacted, false if not.</param>
		protected override void updateState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, out State state, out bool reacted)
		{
			// Order matters. The client state must exist before the children run, because they
			// read it through IParent.ClientState.
			base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);
			updateClientState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, state, out clientState);
			updateChildren(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, ref reacted);
		}

		/// <summary>Calculates the client state relative to the control state and mouse over the inner client rectangle.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="pos">The current absolute position of the control.</param>
		/// <param name="innerPos">The current absolute inner position of the control.</param>
		/// <param name="mouse">The current <see cref="Mouse"/> object.</param>
		/// <param name="kb">The current <see cref="Keyboard"/> object.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		/// <param name="cm">The current <see cref="CursorManager"/> object.</param>
		/// <param name="squawker">The current <see cref="Squawker"/> used to play the sound.</param>
		/// <param name="state">The current state object.</param>
		/// <param name="clientState">The new client state object.</param>
		protected virtual void updateClientState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, State state, out State clientState)
		{
			if (state == State.Disabled)
			{
				clientState = State.Disabled;
				return;
			}

			// The client state follows the control state only for Over or Down, and only when the
			// mouse is inside the client rectangle. Anything else gives None, apart from Disabled,
			// which always carries through.
			if (state == State.Over || state == State.Down)
			{
				if (getClientRect(scale).Contains(mouse.Location))
				{
					clientState = state;
					return;
				}
			}

			clientState = State.None;
		}

		/// <summary>Updates the logic for the child objects contained within the box.</summary>
		/// <remarks>The difference between this method and <see cref="Control.updateState"/> is that this method does not override the control's state or client state.</remarks>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="pos">The absolute position of the control.</param>
		/// <param name="innerPos">The absolute inner position of the control.</param>
		/// <param name="mouse">The current <see cref="Mouse"/> object.</param>
		/// <param name="kb">The current <see cref="Keyboard"/> object.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		/// <param name="cm">The current <see cref="CursorManager"/> object.</param>
		/// <param name="squawker">The current <see cref="Squawker"/> used to play the sound.</param>
		/// <param name="volume">The volume between 0.0 and 1.0.</param>
		/// <param name="reacted">True if the control reacted, false if not.</param>
		protected virtual void updateChildren(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, ref bool reacted)
		{
			// The state is read before the children run, so wheel scrolling reflects the box's
			// state from before the children's input.
			State currentState = getState();
			handlingChildren = true;
			// Input goes from the topmost child (last in the list) downward, the reverse of draw
			// order, so the child drawn on top gets the input first.
			for (int i = visibleChildren.Count - 1; i >= 0; i--)
			{
				TChild gui = visibleChildren[i];
				gui.Input(scale, mouse, kb, clock, cm, squawker, volume);
				reacted |= visibleChildren[i].Reacted;
			}
			handlingChildren = false;
			// The scrollbars get input after the children and outside the scrolled offset.
			sbh.Input(scale, mouse, kb, clock, cm, squawker, volume);
			sbv.Input(scale, mouse, kb, clock, cm, squawker, volume);
			// Each frame moves at most one increment, whatever the wheel delta. When both bars are
			// visible, only the vertical one scrolls.
			if (useMouseWheel && (currentState == State.Over || currentState == State.Down))
			{
				if (sbv.Visible)
				{
					if (mouse.RelativeWheelPos > 0)
						sbv.Value -= sbv.IncrementCount;
					else if (mouse.RelativeWheelPos < 0)
						sbv.Value += sbv.IncrementCount;
				}
				else if (sbh.Visible)
				{
					if (mouse.RelativeWheelPos > 0)
						sbh.Value -= sbh.IncrementCount;
					else if (mouse.RelativeWheelPos < 0)
						sbh.Value += sbh.IncrementCount;
				}
			}			
		}

		/// <summary>Draws the control and all visible children within the client rectangle.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="pos">The absolute position of the control.</param>
		/// <param name="innerPos">The absolute inner position of the control.</param>
		/// <param name="dis">The display to draw with.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Ixmeno.Graphics.Display dis, Clock clock)
		{
			base.draw(scale, pos, innerPos, dis, clock);
			drawChildren(scale, pos, innerPos, dis, clock);
		}

		// remove the base drawing to make the drawChildren work
		/// <summary>Ignored.</summary>
		/// <param name="dis">The display to draw with.</param>
		/// <param name="pos">The current absolute position of the control.</param>
		/// <param name="pic">Ignored.</param>
		protected override void drawCenter(Ixmeno.Graphics.Display dis, IntRect pos, IPicture pic)
		{
		}

		/// <summary>Ignored.</summary>
		/// <param name="dis">The display to draw with.</param>
		/// <param name="pos">The current absolute position of the control.</param>
		/// <param name="pic">Ignored.</param>
		protected override void drawPicture(Ixmeno.Graphics.Display dis, IntRect pos, IPicture pic)
		{
		}

		/// <summary>Draws the child objects clipped within the client rectangle.</summary>
		/// <param name="scale">The scale of the display in pixels.</param>
		/// <param name="pos">The absolute position of the control.</param>
		/// <param name="innerPos">The absolute inner position of the control.</param>
		/// <param name="dis">The display to draw with.</param>
		/// <param name="clock">The current <see cref="Clock"/> object.</param>
		protected virtual void drawChildren(Vector scale, IntRect pos, IntRect innerPos, Ixmeno.Graphics.Display dis, Clock clock)
		{
			// set clip rect
			IntRect clientRect = getClientRect(scale);
			// The state is pushed so the clip and stencil changes made here are undone by PopState
			// before the scrollbars are drawn.
			dis.PushState();
			GuiRenderer.Clip(dis, clientRect, this);

			// setup stencil
			int origRef = dis.State.StencilReference;
			bool origStencilWrite = dis.State.StencilWritingEnable;
			bool origStencilTest = dis.State.StencilTestingEnable;
			if (useStencil)
			{
				// With the stencil enabled, the stencil is cleared to 0 and children write
				// reference 1 wherever they draw.
				dis.ClearStencilBuffer(0);
				dis.State.StencilReference = 1;
				dis.State.StencilWritingEnable = true;
			}

			// draw center, picture
			if (!useStencil)
			{
				if ((this.DrawFlags & DrawFlags.Center) != 0)
					base.drawCenter(dis, clientRect, getCurAppearance().Center);
				if (getCurPicture() != null)
					base.drawPicture(dis, clientRect, getCurPicture());
			}

			// draw children
			handlingChildren = true;
			// Children draw from first to last, so later children appear on top. This is the order
			// Raise and Lower change.
			for (int i = 0; i < visibleChildren.Count; i++)
				visibleChildren[i].Draw(scale, dis, clock);
			handlingChildren = false;

			// enable recent stencil
			if (useStencil)
			{
				// draw center, picture, set stencil test
				if ((this.DrawFlags & DrawFlags.Center) != 0)
				{
					dis.State.StencilWritingEnable = origStencilWrite;
					dis.State.StencilTestingEnable = true;
					if ((this.DrawFlags & DrawFlags.Center) != 0)
						base.drawCenter(dis, clientRect, getCurAppearance().Center);
					if (getCurPicture() != null)
						base.drawPicture(dis, clientRect, getCurPicture());

					// reset stenciling
					dis.State.StencilReference = origRef;
					dis.State.StencilTestingEnable = origStencilTest;
				}
			}

			// reset state
			dis.PopState();

			// draw scroll bars
			sbh.Draw(scale, dis, clock);
			sbv.Draw(scale, dis, clock);
		}
		#endregion

		#region Protected methods
		/// <summary>Arranges the children and scrollbars if needed.</summary>
		protected virtual void arrange()
		{
			// Layout is lazy. Any change only sets needArrange, and the work runs here once before
			// the next input, draw, centering or auto-size. The order matters: scrollbar ranges
			// depend on the child positions just set, and the visible set depends on both.
			if (needArrange == true)
			{
				arrangeChildren();
				arrangeScrollbars();
				findVisibleChildren();
				needArrange = false;
				// Runs after needArrange is cleared, so a resize caused by auto-positioning raises
				// SizeChanged and marks the box for another arrange on a later call instead of
				// inside this one.
				setNeedAutoPosition();
				invokeChildrenArranged();
			}
		}

		/// <summary>Arranges the children based on the value of the LayoutMode property.</summary>
		protected virtual void arrangeChildren()
		{
			switch (layoutMode)
			{
				case LayoutMode.Docking:
					arrangeChildrenDocking();
					break;
				case LayoutMode.Positioned:
					arrangeChildrenPositioned();
					break;
				case LayoutMode.Stretched:
					arrangeChildrenStretched(autoScrollbars, false);
					break;
				case LayoutMode.Tiled:
					arrangeChildrenTiled(autoScrollbars, autoScrollbars, false, false);
					break;
				case LayoutMode.Linear:
					// Docked children take their strips; the undocked ones are stacked by the
					// LayoutStretchedMode.
					arrangeChildrenDocking();
					arrangeChildrenStretched(autoScrollbars, false);
					break;
				case LayoutMode.None:
					// do nothing
					break;
				default:
					throw new NotImplementedException("LayoutMode '" + layoutMode + "' not supported.");
			}
		}

		/// <summary>Arranges the children using the docking layout method.</summary>
		protected virtual void arrangeChildrenDocking()
		{
			// Only the size of the inner position is used. The work area is relative to the inner
			// origin and is shrunk by the border padding.
			IntRect pos = InnerPosition;
			IntRect workArea = new IntRect(new Point(0, 0), pos.Size);
			workArea.Left += borderPadding.Left;
			workArea.Top += borderPadding.Top;
			workArea.Right -= borderPadding.Right;
			workArea.Bottom -= borderPadding.Bottom;
			// Docking follows list order. Each docked child takes a strip from the remaining area,
			// so earlier children claim the outer edges. Invisible and non-arrangeable children
			// take no space.
			foreach (TChild gui in this)
			{
				IArrangeable arrangeable;
				if (gui is IArrangeable == false)
					continue;

				arrangeable = (IArrangeable)gui;
				if (arrangeable.Visible == false)
					continue;

				switch (arrangeable.DockMode)
				{
					case DockMode.None:
						// do nothing
						break;
					case DockMode.Left:
						arrangeable.Position = new IntRect(
							workArea.X, workArea.Y,
							arrangeable.Position.Width, workArea.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							// An auto-sized child is capped to its strip, then sized, then snapped
							// back to the strip. Only its free dimension comes from its own size.
							if (autoSizeable.AutoSize)
							{
								autoSizeable.MaxSize = new Size(
									arrangeable.Position.Width, workArea.Height);
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									workArea.X, workArea.Y,
									arrangeable.Position.Width, workArea.Height);
							}
						}
						// Example: a work area starting at X 5, a left-docked child 50 wide and
						// padding X 4 move the next left edge to 59.
						workArea.Left += arrangeable.Position.Width + controlPadding.X;
						break;
					case DockMode.Top:
						arrangeable.Position = new IntRect(
							workArea.X, workArea.Y,
							workArea.Width, arrangeable.Position.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.MaxSize = new Size(
									workArea.Width, arrangeable.Position.Height);
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									workArea.X, workArea.Y,
									workArea.Width, arrangeable.Position.Height);
							}
						}
						workArea.Top += arrangeable.Position.Height + controlPadding.Y;
						break;
					case DockMode.Right:
						arrangeable.Position = new IntRect(
							workArea.Right - arrangeable.Position.Width, workArea.Y,
							arrangeable.Position.Width, workArea.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.MaxSize = new Size(
									arrangeable.Position.Width, workArea.Height);
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									workArea.Right - arrangeable.Position.Width, workArea.Y,
									arrangeable.Position.Width, workArea.Height);
							}
						}
						workArea.Right -= arrangeable.Position.Width + controlPadding.X;
						break;
					case DockMode.Bottom:
						arrangeable.Position = new IntRect(
							workArea.X, workArea.Bottom - arrangeable.Position.Height,
							workArea.Width, arrangeable.Position.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.MaxSize = new Size(
									workArea.Width, arrangeable.Position.Height);
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									workArea.X, workArea.Bottom - arrangeable.Position.Height,
									workArea.Width, arrangeable.Position.Height);
							}
						}
						workArea.Bottom -= arrangeable.Position.Height + controlPadding.Y;
						break;
					case DockMode.Fill:
						// Fill takes everything left. Any later docked child then gets a zero work
						// area.
						arrangeable.Position = workArea;
						workArea = new IntRect(0, 0, 0, 0);
						break;
				}
			}
		}

		/// <summary>Arranges the children using the positioned layout method.</summary>
		protected virtual void arrangeChildrenPositioned()
		{
			// Positioned mode passes the padded inner rectangle to each child. Visibility is not
			// checked, so hidden children are positioned too.
			IntRect borderRect = new IntRect(new Point(0, 0), InnerSize);
			borderRect.Left += borderPadding.Left;
			borderRect.Right -= borderPadding.Right;
			borderRect.Top += borderPadding.Top;
			borderRect.Bottom -= borderPadding.Bottom;
			foreach (TChild gui in this)
			{
				if (gui is IArrangeable == false)
					continue;
				IArrangeable arrangeable = (IArrangeable)gui;
				arrangeable.DoPosition(borderRect);
			}
		}

		/// <summary>Arranges the children using the stretched layout method.</summary>
		/// <param name="checkScrolling">True to adjust if any of the children exceed the bounds of the control.</param>
		/// <param name="forceScrollbar">True to force account for the scroll bar in the arrangement.</param>
		protected virtual void arrangeChildrenStretched(bool checkScrolling, bool forceScrollbar)
		{
			// update this control's position
			IntRect pos = InnerPosition;
			// loc is the running edge where the next child is placed, measured from the inner
			// origin.
			int loc;

			// perform action based on layout
			switch (layoutStretchedMode)
			{
				case LayoutStretchedMode.TopToBottom:
					if (forceScrollbar)
						pos.Width -= settings.VerticalScrollbarWidth;
					// Children span the full padded width, keep their own height, and are stacked
					// with controlPadding.Y between them.
					loc = borderPadding.Top;
					foreach (TChild gui in this)
					{
						if (gui is IArrangeable == false)
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (arrangeable.Visible == false || isDockedInLinear(arrangeable))
							continue;
						arrangeable.Position = new IntRect(
							borderPadding.Left, loc,
							pos.Width - borderPadding.Left - borderPadding.Right,
							arrangeable.Position.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									borderPadding.Left, loc,
									pos.Width - borderPadding.Left - borderPadding.Right,
									arrangeable.Position.Height);
							}
						}
						loc += arrangeable.Position.Height + controlPadding.Y;
						if (checkScrolling)
						{
							if (arrangeable.Position.Bottom + borderPadding.Bottom > pos.Height)
							{
								// Overflow found. The whole list is redone once with the vertical
								// scrollbar width taken from the usable width, and with checking
								// off so it cannot recurse again. The break leaves this pass; the
								// inner pass has already placed every child.
								arrangeChildrenStretched(false, true);
								break;
							}
						}
					}
					break;
				case LayoutStretchedMode.BottomToTop:
					if (forceScrollbar)
						pos.Width -= settings.VerticalScrollbarWidth;
					// Children stack upward from the bottom padding. The first child is at the
					// bottom.
					loc = pos.Height - borderPadding.Bottom;
					foreach (TChild gui in this)
					{
						if (gui is IArrangeable == false)
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (arrangeable.Visible == false || isDockedInLinear(arrangeable))
							continue;
						arrangeable.Position = new IntRect(
							borderPadding.Left, loc - arrangeable.Position.Height,
							pos.Width - borderPadding.Left - borderPadding.Right,
							arrangeable.Position.Height);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									borderPadding.Left, loc - arrangeable.Position.Height,
									pos.Width - borderPadding.Left - borderPadding.Right,
									arrangeable.Position.Height);
							}
						}
						loc -= arrangeable.Position.Height + controlPadding.Y;
						if (checkScrolling)
						{
							if (arrangeable.Position.Top - borderPadding.Top < 0)
							{
								// Same single re-layout as top-to-bottom, triggered when a child
								// crosses the top padding.
								arrangeChildrenStretched(false, true);
								break;
							}
						}
					}
					break;
				case LayoutStretchedMode.LeftToRight:
					if (forceScrollbar)
						pos.Height -= settings.HorizontalScrollbarHeight;
					// Children span the full padded height and keep their own width.
					loc = borderPadding.Left;
					foreach (TChild gui in this)
					{
						if (gui is IArrangeable == false)
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (arrangeable.Visible == false || isDockedInLinear(arrangeable))
							continue;
						arrangeable.Position = new IntRect(
							loc, borderPadding.Top,
							arrangeable.Position.Width,
							pos.Height - borderPadding.Top - borderPadding.Bottom);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									loc, borderPadding.Top,
									arrangeable.Position.Width,
									pos.Height - borderPadding.Top - borderPadding.Bottom);
							}
						}
						loc += arrangeable.Position.Width + controlPadding.X;
						if (checkScrolling)
						{
							if (arrangeable.Position.Right + borderPadding.Right > pos.Width)
							{
								// Re-layout with the horizontal scrollbar height reserved.
								// Checking is off, so there is at most one extra pass.
								arrangeChildrenStretched(false, true);
								break;
							}
						}
					}
					break;
				case LayoutStretchedMode.RightToLeft:
					if (forceScrollbar)
						pos.Height -= settings.HorizontalScrollbarHeight;
					// Children stack leftward from the right padding. The first child is
					// rightmost.
					loc = pos.Width - borderPadding.Right;
					foreach (TChild gui in this)
					{
						if (gui is IArrangeable == false)
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (arrangeable.Visible == false || isDockedInLinear(arrangeable))
							continue;
						arrangeable.Position = new IntRect(
							loc - arrangeable.Position.Width, borderPadding.Top,
							arrangeable.Position.Width,
							pos.Height - borderPadding.Top - borderPadding.Bottom);
						if (arrangeable is IAutoSizeable)
						{
							IAutoSizeable autoSizeable = (IAutoSizeable)arrangeable;
							if (autoSizeable.AutoSize)
							{
								autoSizeable.DoAutoSize();
								arrangeable.Position = new IntRect(
									loc - arrangeable.Position.Width, borderPadding.Top,
									arrangeable.Position.Width,
									pos.Height - borderPadding.Top - borderPadding.Bottom);
							}
						}
						loc -= arrangeable.Position.Width + controlPadding.X;
						if (checkScrolling)
						{
							if (arrangeable.Position.Left - borderPadding.Left < 0)
							{
								// Same single re-layout as left-to-right, triggered when a child
								// crosses the left padding.
								arrangeChildrenStretched(false, true);
								break;
							}
						}
					}
					break;
				default:
					throw new NotImplementedException("LayoutStretchedMode '" + layoutStretchedMode + "' not supported.");
			}
		}

		/// <summary>In the linear layout docked children are placed by docking, not stacked.</summary>
		private bool isDockedInLinear(IArrangeable arrangeable)
		{
			return layoutMode == LayoutMode.Linear && arrangeable.DockMode != DockMode.None;
		}

		/// <summary>Arranges the children using the tiled layout method.</summary>
		/// <param name="checkHScrolling">True to check if children go beyond the horizontal bounds of the inner rectangle.</param>
		/// <param name="checkVScrolling">True to check if children go beyond the vertical bounds of the inner rectangle.</param>
		/// <param name="forceHScrollbar">True to force the horizontal scrollbar to show.</param>
		/// <param name="forceVScrollbar">True to force the vertical scrollbar to show.</param>
		protected virtual void arrangeChildrenTiled(bool checkHScrolling, bool checkVScrolling, bool forceHScrollbar, bool forceVScrollbar)
		{
			// update this control's position
			IntRect pos = InnerPosition;
			// A forced pass reserves scrollbar space before any child is placed.
			if (forceHScrollbar)
				pos.Height -= settings.HorizontalScrollbarHeight;
			if (forceVScrollbar)
				pos.Width -= settings.VerticalScrollbarWidth;
			Point loc;
			int value;

			// perform action based on layout
			switch (layoutTiledMode)
			{
				case LayoutTiledMode.TopLeftHorizontal:
					loc = new Point(borderPadding.Left, borderPadding.Top);
					value = 0;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							// value holds the lowest bottom edge of the current row, so a wrapped
							// row starts below the tallest child. Example: children 40 and 60 high
							// on a row at Y 0, with padding Y 5, start the next row at Y 65.
							if (loc.Y + arrangeable.Position.Height > value)
								value = loc.Y + arrangeable.Position.Height;
							// The wrap test runs before placement. A child wider than the whole
							// row still goes at the left edge of a new row and overflows from
							// there.
							if (loc.X + arrangeable.Position.Width + borderPadding.Right > pos.Width)
							{
								loc.X = borderPadding.Left;
								loc.Y = value + controlPadding.Y;
							}
						}
						arrangeable.Position = new IntRect(loc, arrangeable.Position.Size);
						loc.X += arrangeable.Position.Width + controlPadding.X;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Bottom + borderPadding.Bottom > pos.Height)
							{
								// Vertical overflow. The layout is redone with the vertical bar
								// width reserved and vertical checking turned off, while the
								// horizontal check is kept. Each axis can therefore add at most
								// one nested pass, giving at most three passes in all.
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Right + borderPadding.Right > pos.Width)
							{
								// Horizontal overflow. The horizontal bar height is reserved and
								// horizontal checking is turned off. Any vertical force already
								// decided is carried forward.
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.TopLeftVertical:
					loc = new Point(borderPadding.Left, borderPadding.Top);
					value = 0;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							// In vertical tiling, value holds the right edge of the widest child
							// in the current column, and the next column starts past it.
							if (loc.X + arrangeable.Position.Width > value)
								value = loc.X + arrangeable.Position.Width;
							if (loc.Y + arrangeable.Position.Height + borderPadding.Bottom > pos.Height)
							{
								loc.X = value + controlPadding.X;
								loc.Y = borderPadding.Top;
							}
						}
						arrangeable.Position = new IntRect(loc, arrangeable.Position.Size);
						loc.Y += arrangeable.Position.Height + controlPadding.Y;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Bottom + borderPadding.Bottom > pos.Height)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Right + borderPadding.Right > pos.Width)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.TopRightHorizontal:
					loc = new Point(pos.Width - borderPadding.Right, borderPadding.Top);
					value = 0;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							if (loc.Y + arrangeable.Position.Height > value)
								value = loc.Y + arrangeable.Position.Height;
							// Right-anchored rows wrap when the next child would cross the left
							// padding.
							if (loc.X - arrangeable.Position.Width - borderPadding.Left < 0)
							{
								loc.X = pos.Width - borderPadding.Right;
								loc.Y = value + controlPadding.Y;
							}
						}
						arrangeable.Position = new IntRect(loc.X - arrangeable.Position.Width, loc.Y,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.X -= arrangeable.Position.Width + controlPadding.X;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Bottom + borderPadding.Bottom > pos.Height)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Left - borderPadding.Left < 0)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.TopRightVertical:
					loc = new Point(pos.Width - borderPadding.Right, borderPadding.Top);
					// Right-anchored modes track the leftmost edge reached, so they start from the
					// full width and shrink it.
					value = pos.Width;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							if (loc.X - arrangeable.Position.Width < value)
								value = loc.X - arrangeable.Position.Width;
							// Columns wrap when the next child would cross the bottom padding. The
							// next column then starts left of the narrowest left edge reached.
							if (loc.Y + arrangeable.Position.Height + borderPadding.Bottom > pos.Height)
							{
								loc.X = value - controlPadding.X;
								loc.Y = borderPadding.Top;
							}
						}
						arrangeable.Position = new IntRect(loc.X - arrangeable.Position.Width, loc.Y,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.Y += arrangeable.Position.Height + controlPadding.Y;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Bottom + borderPadding.Bottom > pos.Height)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Left - borderPadding.Left < 0)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.BottomLeftHorizontal:
					loc = new Point(borderPadding.Left, pos.Height - borderPadding.Bottom);
					// Bottom-anchored modes track the topmost edge reached, so they start from the
					// full height and shrink it.
					value = pos.Height;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							if (loc.Y - arrangeable.Position.Height < value)
								value = loc.Y - arrangeable.Position.Height;
							if (loc.X + arrangeable.Position.Width + borderPadding.Right > pos.Width)
							{
								loc.X = borderPadding.Left;
								loc.Y = value - controlPadding.Y;
							}
						}
						arrangeable.Position = new IntRect(loc.X, loc.Y - arrangeable.Position.Height,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.X += arrangeable.Position.Width + controlPadding.X;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Top - borderPadding.Top < 0)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Right + borderPadding.Right > pos.Width)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.BottomLeftVertical:
					loc = new Point(borderPadding.Left, pos.Height - borderPadding.Bottom);
					value = 0;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;
						if (layoutTiledWrap)
						{
							if (loc.X + arrangeable.Position.Width > value)
								value = loc.X + arrangeable.Position.Width;
							// Upward columns wrap when a child would cross the top padding.
							if (loc.Y - arrangeable.Position.Height - borderPadding.Top < 0)
							{
								loc.X = value + controlPadding.X;
								loc.Y = pos.Height - borderPadding.Bottom;
							}
						}
						arrangeable.Position = new IntRect(loc.X, loc.Y - arrangeable.Position.Height,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.Y -= arrangeable.Position.Height + controlPadding.Y;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Top - borderPadding.Top < 0)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Right + borderPadding.Right > pos.Width)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.BottomRightHorizontal:
					loc = new Point(pos.Width - borderPadding.Right, pos.Height - borderPadding.Bottom);
					value = pos.Height;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;

						if (layoutTiledWrap)
						{
							if (loc.Y - arrangeable.Position.Height < value)
								value = loc.Y - arrangeable.Position.Height;
							if (loc.X - arrangeable.Position.Width - borderPadding.Left < 0)
							{
								loc.X = pos.Width - borderPadding.Right;
								loc.Y = value - controlPadding.Y;
							}
						}
						arrangeable.Position = new IntRect(
							loc.X - arrangeable.Position.Width, loc.Y - arrangeable.Position.Height,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.X -= arrangeable.Position.Width + controlPadding.X;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Top - borderPadding.Top < 0)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Left - borderPadding.Left < 0)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				case LayoutTiledMode.BottomRightVertical:
					loc = new Point(pos.Width - borderPadding.Right, pos.Height - borderPadding.Bottom);
					value = pos.Width;
					foreach (TChild gui in this)
					{
						if (!(gui is IArrangeable))
							continue;
						IArrangeable arrangeable = (IArrangeable)gui;
						if (!arrangeable.Visible)
							continue;
						if (layoutTiledWrap)
						{
							if (loc.X - arrangeable.Position.Width < value)
								value = loc.X - arrangeable.Position.Width;
							if (loc.Y - arrangeable.Position.Height - borderPadding.Top < 0)
							{
								loc.X = value - controlPadding.X;
								loc.Y = pos.Height - borderPadding.Bottom;
							}
						}
						arrangeable.Position = new IntRect(
							loc.X - arrangeable.Position.Width, loc.Y - arrangeable.Position.Height,
							arrangeable.Position.Width, arrangeable.Position.Height);
						loc.Y -= arrangeable.Position.Height + controlPadding.Y;
						if (checkVScrolling)
						{
							if (arrangeable.Position.Top - borderPadding.Top < 0)
							{
								arrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
								break;
							}
						}
						if (checkHScrolling)
						{
							if (arrangeable.Position.Left - borderPadding.Left < 0)
							{
								arrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
								break;
							}
						}
					}
					break;
				default:
					throw new NotImplementedException("LayoutTiledMode '" + layoutTiledMode + "' not supported.");
			}
		}

		/// <summary>Gets the bounds of the child objects.</summary>
		private IntRect getChildRelativeBounds()
		{
			IntRect totalBounds = new IntRect(0, 0, 0, 0);
			foreach (TChild child in this)
			{
				// Only visible Control children count toward the bounds. Each is grown by the
				// border padding, so the padding is kept as scrollable margin.
				if (child is Control && ((Control)(object)child).Visible)
				{
					IntRect childBounds = ((Control)(object)child).Position;
					childBounds.Left -= borderPadding.Left;
					childBounds.Right += borderPadding.Right;
					childBounds.Top -= borderPadding.Top;
					childBounds.Bottom += borderPadding.Bottom;
					totalBounds = totalBounds.Union(childBounds);
				}
			}
			return totalBounds;
		}

		/// <summary>Arranges the scrollbars based on the bounds of the child objects if AutoScrollbars is true.</summary>
		protected virtual void arrangeScrollbars()
		{
			if (autoScrollbars)
			{
				// update options
				IntRect pos = InnerPosition;
				// A collapsed or negative inner area hides both bars and zeroes their ranges
				// instead of computing a paddle size from it.
				if (pos.Width <= 0 || pos.Height <= 0)
				{
					sbh.Visible = false;
					sbh.MinValue = 0;
					sbh.MaxValue = 0;
					sbv.Visible = false;
					sbv.MinValue = 0;
					sbv.MaxValue = 0;
					return;
				}
				// Bounds are relative to the inner area and include the border padding. Because
				// they start from an empty rect at the origin, they always contain (0, 0).
				IntRect relBounds = getChildRelativeBounds();
				int boundsLeft = relBounds.Left;
				// A positive value is how far the content runs past the right edge. Example: inner
				// width 200 and content right edge 300 give 100, so sbh ranges 0..100.
				int boundsRight = relBounds.Right - pos.Width;
				int boundsTop = relBounds.Top;
				int boundsBottom = relBounds.Bottom - pos.Height;

				// update visibility of the scroll-bars
				if ((boundsLeft < 0) || (boundsRight > 0) || ((boundsBottom > boundsTop) && (boundsRight > -settings.VerticalScrollbarWidth)))
				{
					sbh.Visible = true;
					sbh.MinValue = boundsLeft;
					sbh.MaxValue = boundsRight;
					sbh.Position = new IntRect(0, pos.Height - settings.HorizontalScrollbarHeight, pos.Width, settings.HorizontalScrollbarHeight);
				}
				else
				{
					sbh.Visible = false;
					sbh.MinValue = 0;
					sbh.MaxValue = 0;
				}
				// Mirror of the horizontal test. Content within one horizontal bar height of the
				// bottom forces the vertical bar when the horizontal one is likely.
				if ((boundsTop < 0) || (boundsBottom > 0) || ((boundsRight > boundsLeft) && (boundsBottom > -settings.HorizontalScrollbarHeight)))
				{
					sbv.Visible = true;
					sbv.MinValue = boundsTop;
					sbv.MaxValue = boundsBottom;
					sbv.Position = new IntRect(pos.Width - settings.VerticalScrollbarWidth, 0, settings.VerticalScrollbarWidth, pos.Height);
				}
				else
				{
					sbv.Visible = false;
					sbv.MinValue = 0;
					sbv.MaxValue = 0;
				}
				// With both bars shown, each one covers part of the other's axis. Each range is
				// extended by the other bar's thickness, and each bar is shortened so the two do
				// not overlap in the corner.
				if (sbh.Visible && sbv.Visible)
				{
					sbh.MaxValue += settings.VerticalScrollbarWidth;
					sbv.MaxValue += settings.HorizontalScrollbarHeight;
					pos.Width -= settings.VerticalScrollbarWidth;
					pos.Height -= settings.HorizontalScrollbarHeight;
					sbh.Position = new IntRect(sbh.Position.X, sbh.Position.Y, sbh.Position.Width - settings.VerticalScrollbarWidth, sbh.Position.Height);
					sbv.Position = new IntRect(sbv.Position.X, sbv.Position.Y, sbv.Position.Width, sbv.Position.Height - settings.HorizontalScrollbarHeight);
				}

				// update each scroll-bars paddle size
				if (sbh.Visible)
					sbh.PaddleSize = (int)(((float)(pos.Width) / (float)(relBounds.Width)) * (float)sbh.PaddleArea.Width);
				if (sbv.Visible)
					sbv.PaddleSize = (int)(((float)(pos.Height) / (float)(relBounds.Height)) * (float)sbv.PaddleArea.Height);
			}
			else
			{
				sbh.Visible = false;
				sbv.Visible = false;
				sbh.MinValue = 0;
				sbv.MinValue = 0;
				sbh.MaxValue = 0;
				sbv.MaxValue = 0;
			}
		}
		/// <summary>Performs the actual auto positioning.</summary>
		/// <param name="pos">The current position of the control relative to its parent.</param>
		protected override void autoPosition(ref IntRect pos)
		{
			// Auto-size is applied only while the box has a parent. Without one, DoAutoSize must
			// be called directly.
			if (autoSize && this.Parent != null)
				doAutoSize(ref pos);
		}

		/// <summary>Performs the actual auto-size.</summary>
		/// <param name="pos">The position of the control.</param>
		protected virtual void doAutoSize(ref IntRect pos)
		{
			// Forces any pending layout first, so the size is measured from current child
			// positions.
			arrange();
			IntRect relBounds = getChildRelativeBounds();
			// Example: children spanning 150x80 including padding, with borders of 2 on each side,
			// give 154x84. A visible vertical bar then adds its width.
			pos.Width = relBounds.Width + getBorderSizeLeft(1.0) + getBorderSizeRight(1.0);
			pos.Height = relBounds.Height + getBorderSizeTop(1.0) + getBorderSizeBottom(1.0);
			if (sbv.Visible)
				pos.Width += settings.VerticalScrollbarWidth;
			if (sbh.Visible)
				pos.Height += settings.HorizontalScrollbarHeight;
			// Size.Empty disables the minimum clamp. The minimum is applied before the maximum, so
			// when the two conflict the maximum wins.
			if (minSize != Size.Empty)
			{
				if (pos.Width < minSize.Width)
					pos.Width = minSize.Width;
				if (pos.Height < minSize.Height)
					pos.Height = minSize.Height;
			}
			if (maxSize != Size.Empty)
			{
				if (pos.Width > maxSize.Width)
					pos.Width = maxSize.Width;
				if (pos.Height > maxSize.Height)
					pos.Height = maxSize.Height;
			}
			// Bounds only trims the right and bottom edges by moving them inward. The left and top
			// edges are never adjusted.
			if (bounds != IntRect.Empty)
			{
				if (pos.Right > bounds.Right)
					pos.Right = bounds.Right;
				if (pos.Bottom > bounds.Bottom)
					pos.Bottom = bounds.Bottom;
			}
		}
		
		/// <summary>Finds all the children that are currently visible within the inner client rectangle.</summary>
		protected virtual void findVisibleChildren()
		{
			IntRect innerIR = AbsoluteInnerPosition;
			visibleChildren.Clear();

			// Set so that each child's AbsolutePosition includes the current scroll offset, and
			// the test is made against what is actually on screen.
			handlingChildren = true;
			foreach (TChild child in children)
				if (child is IArrangeable)
				{
					IArrangeable arrangeable = (IArrangeable)child;
					if (arrangeable.Visible)
						if (arrangeable.AbsolutePosition.IntersectsWith(innerIR))
							visibleChildren.Add(child);
				}
				else
					visibleChildren.Add(child);
			handlingChildren = false;
		}


		/// <summary>
		/// Shared handler for size, position and visibility changes, which all only mark the layout
		/// dirty.
		/// </summary>
		private void onArrangeForced(object sender, EventArgs e)
		{
			onArrangeForced();
		}

		protected virtual void onArrangeForced()
		{
			needArrange = true;
		}

		/// <summary>
		/// Keeps the scrollbars drawing with the same renderer as the box.
		/// </summary>
		private void onGuiRendererChanged(object sender, PropertyChangedEventArgs e)
		{
			sbh.GuiRenderer = GuiRenderer;
			sbv.GuiRenderer = GuiRenderer;
		}

		private void onScrolled(object sender, PropertyChangedEventArgs e)
		{
			onScrolled(e.Source);
		}

		protected virtual void onScrolled(PropertyChangedSource source)
		{
			// The visible set depends on the scroll offset, so it is rebuilt on every scroll
			// without a full rearrange.
			findVisibleChildren();
			// Changes made with the Invoke source raise no ScrollLocChanged.
			if (source != PropertyChangedSource.Invoke)
				invokeScrollLocChanged(source);
		}
		#endregion

		#region Invokers
		private void invokeChildAdded(TChild child)
		{
			if (ChildAdded != null)
				ChildAdded(this, new ChildEventArgs<TChild>(child));
		}

		private void invokeChildRemoved(TChild child)
		{
			if (ChildRemoved != null)
				ChildRemoved(this, new ChildEventArgs<TChild>(child));
		}

		private void invokeOrderChanged()
		{
			if (OrderChanged != null)
				OrderChanged(this, EventArgs.Empty);
		}

		private void invokeChildrenArranged()
		{
			if (ChildrenArranged != null)
				ChildrenArranged(this, EventArgs.Empty);
		}

		private void invokeLayoutModeChanged(PropertyChangedSource source)
		{
			if (LayoutModeChanged != null)
				LayoutModeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeLayoutStretchedModeChanged(PropertyChangedSource source)
		{
			if (LayoutStretchedModeChanged != null)
				LayoutStretchedModeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeLayoutTiledModeChanged(PropertyChangedSource source)
		{
			if (LayoutTiledModeChanged != null)
				LayoutTiledModeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeLayoutTiledWrapChanged(PropertyChangedSource source)
		{
			if (LayoutTiledWrapChanged != null)
				LayoutTiledWrapChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeBorderPaddingChanged(PropertyChangedSource source)
		{
			if (BorderPaddingChanged != null)
				BorderPaddingChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeControlPaddingChange(PropertyChangedSource source)
		{
			if (ControlPaddingChanged != null)
				ControlPaddingChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeAutoScrollbarsChanged(PropertyChangedSource source)
		{
			if (AutoScrollbarsChanged != null)
				AutoScrollbarsChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeUseStencilChanged(PropertyChangedSource source)
		{
			if (UseStencilChanged != null)
				UseStencilChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeUseMouseWheelChanged(PropertyChangedSource source)
		{
			if (UseMouseWheelChanged != null)
				UseMouseWheelChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeScrollLocChanged(PropertyChangedSource source)
		{
			if (ScrollLocChanged != null)
				ScrollLocChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeAutoSizeChanged(PropertyChangedSource source)
		{
			if (AutoSizeChanged != null)
				AutoSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeMinSizeChanged(PropertyChangedSource source)
		{
			if (MinSizeChanged != null)
				MinSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeMaxSizeChanged(PropertyChangedSource source)
		{
			if (MaxSizeChanged != null)
				MaxSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void invokeBoundsChanged(PropertyChangedSource source)
		{
			if (BoundsChanged != null)
				BoundsChanged(this, new PropertyChangedEventArgs(source));
		}
		#endregion

		#region Setters
		protected void setLayoutMode(LayoutMode value, PropertyChangedSource source)
		{
			LayoutMode oldValue = layoutMode;
			layoutMode = value;
			// Events fire only on an actual change. Every layout mode change forces a rearrange.
			if (oldValue != layoutMode)
			{
				invokeLayoutModeChanged(source);
				needArrange = true;
			}
		}

		protected void setLayoutStretchedMode(LayoutStretchedMode value, PropertyChangedSource source)
		{
			LayoutStretchedMode oldValue = layoutStretchedMode;
			layoutStretchedMode = value;
			if (oldValue != layoutStretchedMode)
			{
				invokeLayoutStretchedModeChanged(source);
				// A stretched sub-mode change forces a rearrange only when that mode is active.
				// Tiled changes follow the same rule.
				if (layoutMode == LayoutMode.Stretched || layoutMode == LayoutMode.Linear)
					needArrange = true;
			}
		}

		protected void setLayoutTiledMode(LayoutTiledMode value, PropertyChangedSource source)
		{
			LayoutTiledMode oldValue = layoutTiledMode;
			layoutTiledMode = value;
			if (oldValue != layoutTiledMode)
			{
				invokeLayoutTiledModeChanged(source);
				if (layoutMode == LayoutMode.Tiled)
					needArrange = true;
			}
		}

		protected void setLayoutTiledWrap(bool value, PropertyChangedSource source)
		{
			bool oldValue = layoutTiledWrap;
			layoutTiledWrap = value;
			if (oldValue != layoutTiledWrap)
			{
				invokeLayoutTiledWrapChanged(source);
				if (layoutMode == LayoutMode.Tiled)
					needArrange = true;
			}
		}

		protected void setBorderPadding(BorderPadding value, PropertyChangedSource source)
		{
			BorderPadding oldValue = borderPadding;
			borderPadding = value;
			if (oldValue != borderPadding)
			{
				invokeBorderPaddingChanged(source);
				// Padding does not matter with LayoutMode.None, so no rearrange is needed then.
				if (layoutMode != LayoutMode.None)
					needArrange = true;
			}
		}

		protected void setControlPadding(ControlPadding value, PropertyChangedSource source)
		{
			ControlPadding oldValue = controlPadding;
			controlPadding = value;
			if (oldValue != controlPadding)
			{
				invokeControlPaddingChange(source);
				if (layoutMode != LayoutMode.None)
					needArrange = true;
			}
		}

		protected void setAutoScrollbars(bool value, PropertyChangedSource source)
		{
			bool oldValue = autoScrollbars;
			autoScrollbars = value;
			if (oldValue != autoScrollbars)
			{
				invokeAutoScrollbarsChanged(source);
				needArrange = true;
			}
		}

		protected void setUseStencil(bool value, PropertyChangedSource source)
		{
			bool oldValue = useStencil;
			useStencil = value;
			// The stencil only affects drawing, so no rearrange is needed.
			if (oldValue != useStencil)
				invokeUseStencilChanged(source);
		}

		protected void setUseMouseWheel(bool value, PropertyChangedSource source)
		{
			bool oldValue = useMouseWheel;
			useMouseWheel = value;
			if (oldValue != useMouseWheel)
				invokeUseMouseWheelChanged(source);
		}

		protected void setScrollLoc(Point value, PropertyChangedSource source)
		{
			// Both bars are set, but at most one event is raised for the pair. The bars' own
			// ValueChanged also reaches onScrolled, which can raise ScrollLocChanged as well.
			Point oldValue = ScrollLoc;
			sbh.Value = value.X;
			sbv.Value = value.Y;
			if (oldValue != ScrollLoc)
				invokeScrollLocChanged(source);
		}

		protected void setAutoSize(bool value, PropertyChangedSource source)
		{
			bool oldValue = autoSize;
			autoSize = value;
			if (oldValue != autoSize)
			{
				invokeAutoSizeChanged(source);
				// The size limits only take effect through auto-positioning, so a change only
				// requests one.
				setNeedAutoPosition();
			}
		}

		protected void setMinSize(Size value, PropertyChangedSource source)
		{
			Size oldValue = minSize;
			minSize = value;
			if (oldValue != minSize)
			{
				invokeMinSizeChanged(source);
				setNeedAutoPosition();
			}
		}

		protected void setMaxSize(Size value, PropertyChangedSource source)
		{
			Size oldValue = maxSize;
			maxSize = value;
			if (oldValue != maxSize)
			{
				invokeMaxSizeChanged(source);
				setNeedAutoPosition();
			}
		}

		protected void setBounds(IntRect value, PropertyChangedSource source)
		{
			IntRect oldValue = bounds;
			bounds = value;
			if (oldValue != bounds)
			{
				invokeBoundsChanged(source);
				setNeedAutoPosition();
			}
		}
		#endregion

		#region Fields
		private Box.BoxSettings settings;
		private List<TChild> children = new List<TChild>();
		private List<TChild> visibleChildren = new List<TChild>();
		private LayoutMode layoutMode;
		private LayoutStretchedMode layoutStretchedMode;
		/// <summary>
		/// Tiled mode defaults to wrapping rows from the top left, and the mouse wheel is on by
		/// default.
		/// </summary>
		private LayoutTiledMode layoutTiledMode = LayoutTiledMode.TopLeftHorizontal;
		private bool layoutTiledWrap = true;
		private bool autoScrollbars;
		private bool useStencil;
		private bool useMouseWheel = true;
		private bool autoSize;
		private BorderPadding borderPadding = new BorderPadding(0, 0, 0, 0);
		private ControlPadding controlPadding = new ControlPadding(0, 0);
		private State clientState;
		/// <summary>
		/// Size.Empty and IntRect.Empty mean "no limit" in doAutoSize.
		/// </summary>
		private Size minSize = Size.Empty;
		private Size maxSize = Size.Empty;
		private IntRect bounds = IntRect.Empty;
		/// <summary>
		/// True means child positions, scrollbar ranges and the visible set are stale.
		/// </summary>
		private bool needArrange;
		/// <summary>
		/// Set only during child input, child drawing and the visibility pass. It switches
		/// ChildOffset and ClientState to their child-facing values.
		/// </summary>
		private bool handlingChildren;
		private HorizontalScrollbar sbh;
		private VerticalScrollbar sbv;
		#endregion
	}
}
