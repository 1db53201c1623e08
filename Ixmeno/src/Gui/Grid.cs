using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Ixmeno.Input;
using Ixmeno.Time;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using System.Collections;
using Ixmeno.Audio;

namespace Ixmeno.Gui
{
	/// <summary>
	/// A grid is a layout widget that displays its children in a grid pattern, in columns and rows. It
	/// has a minimum cell size depending on the sizes of its children, but will stretch cells if there
	/// is extra room available. It's ideal for a game's inventory window, taking advantage
	/// of its auto-scrolling capabilities. It is recommended that each cell have the same size, for
	/// simplicity's sake, but you can also achieve effects like item stacking by having a grid that has cells
	/// two wide or two tall (creates a 2-item stack) or four wide and four tall (creates a 4-item stack). The
	/// implementation is templated to allow the child type to be determined at compile time.
	/// </summary>
	public class Grid<TChild> : Control, IParent, IAutoSizeable, IGrid
		where TChild : class, IGui, IArrangeable
	{
		/// <summary>
		/// Occurs when a new child is added.
		/// </summary>
		public event EventHandler<GridChildEventArgs<TChild>> ChildAdded;

		/// <summary>
		/// Occurs when a child is removed.
		/// </summary>
		public event EventHandler<GridChildEventArgs<TChild>> ChildRemoved;

		/// <summary>
		/// Occurs when a column is added.
		/// </summary>
		public event EventHandler<GridColumnEventArgs> ColumnAdded;

		/// <summary>
		/// Occurs when a column is removed.
		/// </summary>
		public event EventHandler<GridColumnEventArgs> ColumnRemoved;

		/// <summary>
		/// Occurs when a column is resized.
		/// </summary>
		public event EventHandler<GridColumnEventArgs> ColumnResized;

		/// <summary>
		/// Occurs when a row is added.
		/// </summary>
		public event EventHandler<GridRowEventArgs> RowAdded;

		/// <summary>
		/// Occurs when a row is removed.
		/// </summary>
		public event EventHandler<GridRowEventArgs> RowRemoved;

		/// <summary>
		/// Occurs when a row is resized.
		/// </summary>
		public event EventHandler<GridRowEventArgs> RowResized;

		/// <summary>
		/// Occurs when the included border padding changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> BorderPaddingChanged;

		/// <summary>
		/// Occurs when the control padding changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ControlPaddingChanged;

		/// <summary>
		/// Occurs when the AutoScrollbars property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoScrollbarsChanged;

		/// <summary>
		/// Occurs when the UseStencil property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> UseStencilChanged;
		
		/// <summary>
		/// Occurs when the UseMouseWheel property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> UseMouseWheelChanged;

		/// <summary>
		/// Occurs when the scroll location changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ScrollLocChanged;

		/// <summary>
		/// Occurs when the AutoSize property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;

		/// <summary>
		/// Occurs when the MinSize property's value changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

		/// <summary>
		/// Occurs when the MaxSize property's value changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

		/// <summary>
		/// Occurs when the Bounds property's value changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> BoundsChanged;
		private Grid.GridSettings settings;
		private List<List<TChild>> children = new List<List<TChild>>();
		private List<TChild> visibleChildren = new List<TChild>();
		private List<int> colWidths = new List<int>();
		private List<int> rowHeights = new List<int>();
		private BorderPadding borderPadding = new BorderPadding(0, 0, 0, 0);
		private ControlPadding controlPadding = new ControlPadding(0, 0);
		private bool autoScrollbars;
		private bool useStencil;
		private bool useMouseWheel = true;
		private bool autoSize;
		private Size minSize = Size.Empty;
		private Size maxSize = Size.Empty;
		private IntRect bounds = IntRect.Empty;
		private State clientState;
		private bool needArrange = false;
		private bool handlingChildren;

		private HorizontalScrollbar sbh;
		private VerticalScrollbar sbv;

		/// <summary>
		/// Constructs a grid.
		/// </summary>
		/// <param name="dis">The display to use.</param>
		/// <param name="settings">The settings to populate the control with.</param>
		public Grid(Display dis, Grid.GridSettings settings) : base(settings.ControlSettings)
		{
			this.settings = settings;

			// tell gui manager that we're big and need redrawing a lot
			this.Static = true;

			// create scrollbars
			sbh = new HorizontalScrollbar(dis, settings.HorizontalScrollbarSettings);
			sbh.DrawFlags = settings.HorizontalScrollbarDrawFlags;
			sbh.Holdable = settings.HorizontalScrollbarHoldable;
			sbh.IncrementCount = settings.HorizontalScrollbarIncrementCount;
			sbh.Visible = false;
			// Custom shape lets arrangeScrollbars set PaddleSize from the visible fraction.
			sbh.PaddleShape = ScrollbarPaddleShape.Custom;
			// Both bars feed onScrolled, so any scroll rebuilds the visible-children list at once.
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

			// The first Input or Draw always runs a full arrange.
			needArrange = true;
			// A resize changes the viewport, so scrollbars and the visible set must be recomputed.
			SizeChanged += onArrangeForced;
		}

		/// <summary>
		/// Reads input for zero or more frames, then updates state and sounds appropriately.
		/// </summary>
		/// <param name="scale">A vector with which to scale positions, used in screen-res independence.</param>
		/// <param name="mouse">The mouse to use for input.</param>
		/// <param name="kb">The kb to use for input.</param>
		/// <param name="clock">A clock to use to time double clicks.</param>
		/// <param name="cm">A cursor manager to use to set cursors.</param>
		/// <param name="squawker">A squawker to use to set sounds.</param>
		public override void Input(Vector scale, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume)
		{
			// Layout is brought up to date before input, so picking uses current cell positions
			// and the current visible list.
			arrange();
			base.Input(scale, mouse, kb, clock, cm, squawker, volume);
		}

		/// <summary>
		/// Draws.
		/// </summary>
		/// <param name="scale">A scale with which to multiply dimensions, for screen-resolution independence.</param>
		/// <param name="dis">The display to draw to.</param>
		/// <param name="clock">The clock to use to time events.</param>
		public override void Draw(Vector scale, Display dis, Clock clock)
		{
			// Layout is brought up to date before drawing for the same reason; changes made since
			// the last input are applied here.
			arrange();
			base.Draw(scale, dis, clock);
		}

		/// <summary>
		/// Adds a column to the grid with the specified initial width.
		/// </summary>
		/// <param name="width">The width of the column.</param>
		public void AddColumn(int width)
		{
			InsertColumn(ColumnCount, width);
		}

		/// <summary>
		/// Adds a range of columns to the grid with the specified initial widths.
		/// </summary>
		/// <param name="widths">The column widths to add.</param>
		public void AddColumnRange(IEnumerable<int> widths)
		{
			foreach (int width in widths)
				AddColumn(width);
		}

		/// <summary>
		/// Inserts a new column at the specified position, growing the sizes of columns that follow.
		/// </summary>
		/// <param name="index">The column to insert before.</param>
		/// <param name="width">The width of the new column.</param>
		public virtual void InsertColumn(int index, int width)
		{
			// Widths go in first, so the RowCount used below is unchanged and ColumnCount already
			// counts the new column.
			colWidths.Insert(index, width);

			// insert into each child row
			children.Insert(index, new List<TChild>(RowCount));
			for (int row = 0; row < RowCount; row++)
				children[index].Add(null);

			invokeColumnAdded(index);
			needArrange = true;
		}

		/// <summary>
		/// Removes a specified column, shrinking the size of columns that follow. Any children that
		/// had been in that column will be removed and orphaned.
		/// </summary>
		/// <param name="index">The index of the column to remove.</param>
		public virtual void RemoveColumnAt(int index)
		{
			// dispose of any children in that column
			for (int row = 0; row < RowCount; row++)
				this[index, row] = null;

			colWidths.RemoveAt(index);
			children.RemoveAt(index);

			invokeColumnRemoved(index);
			needArrange = true;
		}

		/// <summary>
		/// Gets the width of the specified column.
		/// </summary>
		/// <param name="col">The column to get the width of.</param>
		/// <returns>The width of the column.</returns>
		public int GetColumnWidth(int col)
		{
			return colWidths[col];
		}

		/// <summary>
		/// Sets the width of the specified column.
		/// </summary>
		/// <param name="col">The column to set the width of.</param>
		/// <param name="width">The new width of the column.</param>
		public void SetColumnWidth(int col, int width)
		{
			// Changing a size here sets needArrange and raises ColumnResized;
			// children move to their new cells at the next arrange.
			colWidths[col] = width;
			invokeColumnResized(col);
			needArrange = true;
		}

		/// <summary>
		/// Adds a new row to the grid with the specified initial height.
		/// </summary>
		/// <param name="height">The initial height of the new row.</param>
		public void AddRow(int height)
		{
			InsertRow(RowCount, height);
		}

		/// <summary>
		/// Adds a range of rows to the grid with the specified initial heights.
		/// </summary>
		/// <param name="heights">The row heights to add.</param>
		public void AddRowRange(IEnumerable<int> heights)
		{
			foreach (int height in heights)
				AddRow(height);
		}

		/// <summary>
		/// Inserts a new row at the specified position, growing the sizes of rows that follow.
		/// </summary>
		/// <param name="index">The row to insert before.</param>
		/// <param name="height">The height of the row.</param>
		public virtual void InsertRow(int index, int height)
		{
			rowHeights.Insert(index, height);
			// Every column list gets a null at the new row index so the column lists stay aligned
			// with rowHeights.
			for (int col = 0; col < ColumnCount; col++)
				children[col].Insert(index, null);

			invokeRowAdded(index);
			needArrange = true;
		}

		/// <summary>
		/// Removes a specified row, shrinking the size of rows that follow. Any children that
		/// had been in that row will be removed and orphaned.
		/// </summary>
		/// <param name="index">The index of the row to remove.</param>
		public virtual void RemoveRowAt(int index)
		{
			// dispose of any children in that row
			for (int col = 0; col < ColumnCount; col++)
				this[col, index] = null;

			rowHeights.RemoveAt(index);
			for (int col = 0; col < ColumnCount; col++)
				children[col].RemoveAt(index);

			invokeRowRemoved(index);
			needArrange = true;
		}

		/// <summary>
		/// Gets the height of the specified row.
		/// </summary>
		/// <param name="row">The row to get the height of.</param>
		/// <returns>The height of the row.</returns>
		public int GetRowHeight(int row)
		{
			return rowHeights[row];
		}

		/// <summary>
		/// Sets the height of the specified row.
		/// </summary>
		/// <param name="row">The row to set the height of.</param>
		/// <param name="height">The new height of the row.</param>
		public void SetRowHeight(int row, int height)
		{
			// As with columns, this sets needArrange and raises RowResized.
			rowHeights[row] = height;
			invokeRowResized(row);
			needArrange = true;
		}

		/// <summary>
		/// Removes all rows and columns from the grid at once. Any child widgets in
		/// the grid will get orphaned.
		/// </summary>
		public virtual void Clear()
		{
			// Columns are removed from the end so indices stay valid. Once there are no columns,
			// removing rows only trims rowHeights, since no cells are left.
			while (ColumnCount > 0)
				RemoveColumnAt(ColumnCount - 1);

			while (RowCount > 0)
				RemoveRowAt(RowCount - 1);
		}

		/// <summary>
		/// Gets the number of columns in the grid.
		/// </summary>
		public int ColumnCount
		{
			get { return colWidths.Count; }
		}

		/// <summary>
		/// Gets the number of rows in the grid.
		/// </summary>
		public int RowCount
		{
			get { return rowHeights.Count; }
		}

		/// <summary>
		/// Gets the position of a cell within the grid.
		/// </summary>
		/// <param name="col">The column of the cell.</param>
		/// <param name="row">The row of the cell.</param>
		/// <returns>The position of the cell, relative to the grid's full content.</returns>
		public IntRect GetCellPosition(int col, int row)
		{
			// Each cell before this one adds one ControlPadding gap; e.g. column 2 with widths
			// 40,50, padding 4 and border left 3 starts at x = 3 + 8 + 90 = 101.
			int x = borderPadding.Left + col * controlPadding.X;
			int y = borderPadding.Top + row * controlPadding.Y;
			int width = colWidths[col];
			int height = rowHeights[row];

			// now adjust x, y, width, and height based on rows and columns
			for (int a = 0; a < col; a++)
				x += colWidths[a];

			for (int a = 0; a < row; a++)
				y += rowHeights[a];

			return new IntRect(x, y, width, height);
		}

		/// <summary>
		/// Centers the grid on the specified cell.
		/// </summary>
		/// <param name="col">The column of the cell to center on.</param>
		/// <param name="row">The row of the cell to center on.</param>
		public void CenterOn(int col, int row)
		{
			// Arranging first makes sure scrollbar visibility and ranges match the current cells
			// before the value is set.
			if (needArrange)
				arrange();

			// find position of cell
			Point center = GetCellPosition(col, row).Center;
			// Both centering and scrolling only touch visible bars; without a bar along an axis
			// the scroll value on that axis stays as it is.
			if (sbv.Visible)
				sbv.Value = center.Y - this.Position.Height / 2;

			if (sbh.Visible)
				sbh.Value = center.X - this.Position.Width / 2;
		}

		/// <summary>
		/// Scrolls the grid to the specified cell.
		/// </summary>
		/// <param name="col">The column of the cell to scroll to.</param>
		/// <param name="row">The row of the cell to scroll to.</param>
		public void ScrollTo(int col, int row)
		{
			if (needArrange)
				arrange();

			Point scrollTo = GetCellPosition(col, row).Point1;
			if (sbv.Visible)
				sbv.Value = scrollTo.Y;

			if (sbh.Visible)
				sbh.Value = scrollTo.X;
		}

		/// <summary>
		/// Gets the visible children of the grid.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<TChild> VisibleChildren
		{
			get { return visibleChildren.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the child of the grid at the specified position, or
		/// sets a child of the grid. Children are automatically shown
		/// when added, no special code calls are needed to show them.
		/// </summary>
		/// <param name="col">The column position to get the child at.</param>
		/// <param name="row">The row position to get the child at.</param>
		/// <returns>The child at the specified position, or null if there is none.</returns>
		public TChild this[int col, int row]
		{
			get { return children[col][row]; }
			set
			{
				TChild oldChild = children[col][row];
				if (oldChild != null)
				{
					// The old child is unparented and its handlers removed before ChildRemoved
					// fires, so handlers see it already detached.
					oldChild.Parent = null;
					if (oldChild is IArrangeable)
					{
						IArrangeable arrange = (IArrangeable)oldChild;
						arrange.PositionChanged -= onArrangeForced;
						arrange.VisibleChanged -= onArrangeForced;
					}
					invokeChildRemoved(oldChild, col, row);
					children[col][row] = null;
				}
				
				if (value != null)
				{
					// The new child's move or visibility change marks the grid for rearrange.
					// Setting null on an empty cell does nothing and raises no event.
					value.Parent = this;
					if (value is IArrangeable)
					{
						IArrangeable arrange = (IArrangeable)value;
						arrange.PositionChanged += onArrangeForced;
						arrange.VisibleChanged += onArrangeForced;
					}
					invokeChildAdded(value, col, row);
					// Handlers run before the child is stored, so reading this cell during
					// ChildAdded still returns null.
					needArrange = true;
					children[col][row] = value;
				}
			}
		}

		/// <summary>
		/// Automatically resizes to fit its children.
		/// </summary>
		public void DoAutoSize()
		{
			IntRect pos = Position;
			doAutoSize(ref pos);
			setPosition(pos, PropertyChangedSource.API);
		}

		/// <summary>
		/// Gets or sets the padding between the edges of the control and its children.
		/// </summary>
		[Optional]
		[Serial]
		public BorderPadding BorderPadding
		{
			get { return borderPadding; }
			set { setBorderPadding(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the padding between cells of the grid. This has
		/// no effect on resizing.
		/// </summary>
		[Optional]
		[Serial]
		public ControlPadding ControlPadding
		{
			get { return controlPadding; }
			set { setControlPadding(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether scrollbars will be automatically shown when
		/// content doesn't all fit in the window.
		/// </summary>
		[Optional]
		[Serial]
		public bool AutoScrollbars
		{
			get { return autoScrollbars; }
			set { setAutoScrollbars(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether gridded rendering will use the stencil buffer
		/// instead of scissors. Scissors only work along exactly horizontal and vertical axes,
		/// thus if you rotate a child (say a picture or textual), you'll have to use
		/// the stencil buffer for the scroll bars to work correctly. This is more
		/// expensive but can always be set safely. Controls are re-drawn twice
		/// if you set this.
		/// </summary>
		[Optional]
		[Serial]
		public bool UseStencil
		{
			get { return useStencil; }
			set { setUseStencil(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether the mouse wheel will be used to automatically
		/// scroll the grid.
		/// </summary>
		[Optional]
		[Serial]
		public bool UseMouseWheel
		{
			get { return useMouseWheel; }
			set { setUseMouseWheel(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the scrolling position of the grid.
		/// </summary>
		[Optional]
		[Serial]
		public Point ScrollLoc
		{
			get { return new Point(sbh.Value, sbv.Value); }
			set { setScrollLoc(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets the minimum and maximum range of the scrolling area.
		/// </summary>
		public IntRect ScrollRange
		{
			get { return IntRect.FromLTRB(sbh.MinValue, sbv.MinValue, sbh.MaxValue, sbv.MaxValue); }
		}

		/// <summary>
		/// Gets or sets whether the grid will automatically resize to fit
		/// the overal size of its children. If not, scrollbars will appear
		/// if needed.
		/// </summary>
		[Optional]
		[Serial]
		public bool AutoSize
		{
			get { return autoSize; }
			set { setAutoSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the minimum size of the control. This value is only used if AutoSize
		/// it set to true.
		/// </summary>
		[Optional]
		[Serial]
		public Size MinSize
		{
			get { return minSize; }
			set { setMinSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the maximum size of the control. This value is only used if AutoSize
		/// it set to true.
		/// </summary>
		[Optional]
		[Serial]
		public Size MaxSize
		{
			get { return maxSize; }
			set { setMaxSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the maximum bounds of the control. This value is only used if AutoSize
		/// it set to true.
		/// </summary>
		[Optional]
		[Serial]
		public IntRect Bounds
		{
			get { return bounds; }
			set { setBounds(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets the offset to be applied to children, as they will be drawn offset by the
		/// scissors window.
		/// </summary>
		Point IParent.ChildOffset
		{
			get
			{
				// Children get the scroll offset only while the grid is feeding them input,
				// drawing them or picking them. At all other times, including layout, their
				// positions stay relative to the unscrolled content.
				Point off = AbsoluteInnerPosition.Location;

				// don't offset children just because we're doing non-scissors
				// calcs
				if (handlingChildren)
				{
					if (sbh.Visible)
						off.X -= sbh.Value;

					if (sbv.Visible)
						off.Y -= sbv.Value;
				}
				return off;
			}
		}

		/// <summary>
		/// Gets the abstract state of the client rect of the control (which can differ
		/// from the overall state of the control)
		/// </summary>
		State IParent.ClientState
		{
			get
			{
				// While children are being handled they see the client-area state, which is None
				// when the mouse is over a scrollbar or border and not the cell area.
				if (handlingChildren)
					return clientState;
				else
					return getState();
			}
		}

		/// <summary>
		/// Gets whether any child reacted since the last call to update, ignoring the
		/// scrollbars and the child specified in "stop" (so you can pass null here
		/// and it will be ignored).
		/// </summary>
		bool IParent.CheckChildReacted(IGui stop)
		{
			for (int i = 0; i < ColumnCount; i++)
				for (int j = 0; j < RowCount; j++)
				{
					IGui child = this[i, j];
					if (child == null)
						continue;
					// Reaching stop ends the search and returns false, so only children that come
					// before stop in column-major order, and then the scrollbars, are checked.
					if (child == stop)
						return false;
					if (child.Reacted)
						return true;
				}

			if (stop != sbh)
			{
				if (((IGui)sbh).Reacted)
					return true;

				// sbv is checked only when stop is not sbh. If stop is sbh, the search stops
				// before sbv.
				return stop != sbv && ((IGui)sbv).Reacted;
			}

			return false;
		}

		/// <summary>
		/// Gets the settings used to build this control.
		/// </summary>
		public Grid.GridSettings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Gets the client rect of the control, in screen coordinates.
		/// </summary>
		protected IntRect getClientRect(Vector scale)
		{
			// get a rectangle that reflects the area where our children should go
			IntRect absInnerPos = AbsoluteInnerPosition;
	
			// see if we have the horizontal and vertical scrollbars and adjust
			// this rectangle to reflect their size as necessary
			if (sbh.Visible)
			{
				IntRect scrollbarPos = sbh.AbsolutePosition;
				// The client area ends where a visible bar starts, so it shrinks by the bar's
				// on-screen size.
				absInnerPos.Bottom = scrollbarPos.Top;
			}
			
			if (sbv.Visible)
				absInnerPos.Right = sbv.AbsolutePosition.Left;

			return scaled(absInnerPos, scale);
		}

		/// <summary>
		/// Gets the region used by the gui manager to determine whether this widget
		/// is being hovered over.
		/// </summary>
		/// <returns>The region that should cause Reacted to become true.</returns>
		protected override IntRect getAutoHideZone()
		{
			// The hover zone leaves out the scrollbars, so hovering a bar doesn't count as
			// hovering the content.
			return getClientRect(new Vector(1, 1));
		}

		/// <summary>
		/// Updates the state of the widget based on input from the mouse and keyboard.
		/// </summary>
		/// <param name="scale">A vector with which to scale positions, used in screen-res independence.</param>
		/// <param name="pos">The area occupied by the widget.</param>
		/// <param name="innerPos">The inner area occupied by the widget.</param>
		/// <param name="mouse">The mouse to use for input.</param>
		/// <param name="kb">The keyboard to use for input.</param>
		/// <param name="clock">A clock to use to time double clicks.</param>
		/// <param name="cm">A cursor manager to use to set cursors.</param>
		/// <param name="squawker">A squawker to use to set sounds.</param>
		protected override void updateState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Ixmeno.Input.Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, out State state, out bool reacted)
		{
			base.updateState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, out state, out reacted);
			updateClientState(scale, pos, innerPos, mouse, kb, clock, cm, squawker, state, out clientState);
			updateChildren(scale, pos, innerPos, mouse, kb, clock, cm, squawker, volume, ref reacted);
		}


		/// <summary>
		/// Updates the client area of the widget based on input from the mouse and keyboard.
		/// </summary>
		/// <param name="scale">A vector with which to scale positions, used in screen-res independence.</param>
		/// <param name="pos">The area occupied by the widget.</param>
		/// <param name="innerPos">The inner area occupied by the widget.</param>
		/// <param name="mouse">The mouse to use for input.</param>
		/// <param name="kb">The keyboard to use for input.</param>
		/// <param name="clock">A clock to use to time double clicks.</param>
		/// <param name="cm">A cursor manager to use to set cursors.</param>
		/// <param name="squawker">A squawker to use to set sounds.</param>
		/// <param name="widgetState">The state of the whole widget, used by what we've calculated
		/// for it in updateState.</param>
		/// <param name="clientState">The state we calculated.</param>
		protected virtual void updateClientState(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Ixmeno.Input.Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, State state, out State clientState)
		{
			// Disabled carries down to the client area; Over or Down carries down only while the
			// mouse is inside the client rect.
			if (state == State.Disabled)
			{
				clientState = State.Disabled;
				return;
			}

			if (state == State.Over || state == State.Down)
			{
				IntRect absInnerPos = getClientRect(scale);
				if (absInnerPos.Contains(mouse.Location))
				{
					clientState = state;
					return;
				}
			}
			clientState = State.None;
		}
		
		/// <summary>
		/// Updates the child area of the widget (not including scrollbars) based on input
		/// from the mouse and keyboard.
		/// </summary>
		/// <param name="scale">A vector with which to scale positions, used in screen-res independence.</param>
		/// <param name="pos">The area occupied by the widget.</param>
		/// <param name="innerPos">The inner area occupied by the widget.</param>
		/// <param name="mouse">The mouse to use for input.</param>
		/// <param name="kb">The keyboard to use for input.</param>
		/// <param name="clock">A clock to use to time double clicks.</param>
		/// <param name="cm">A cursor manager to use to set cursors.</param>
		/// <param name="squawker">A squawker to use to set sounds.</param>
		/// <param name="reacted">Whether we reacted.</param>
		protected virtual void updateChildren(Vector scale, IntRect pos, IntRect innerPos, Mouse mouse, Ixmeno.Input.Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume, ref bool reacted)
		{
			// The state is read before the children and scrollbars update, so the wheel check uses
			// this frame's state for the whole grid.
			State state = getState();

			// want children handled on top of lower ones
			handlingChildren = true;
			// Children are handled in reverse draw order, so the one drawn last (on top) gets the
			// mouse first.
			for (int i = visibleChildren.Count - 1; i >= 0; i--)
			{
				TChild child = visibleChildren[i];
				child.Input(scale, mouse, kb, clock, cm, squawker, volume);
				// reacted only ever turns true here; once any child reacts the grid reports that
				// it reacted too.
				reacted = reacted || visibleChildren[i].Reacted;
			}

			handlingChildren = false;

			// update scrollbars
			sbh.Input(scale, mouse, kb, clock, cm, squawker, volume);
			sbv.Input(scale, mouse, kb, clock, cm, squawker, volume);

			// check for mouse wheel usage
			if ((useMouseWheel) &&
				((state == State.Over) ||
				(state == State.Down)))
			{
				// The wheel scrolls vertically by preference and falls back to horizontal only
				// when there is no vertical bar. A wheel up (positive) moves toward the start, one
				// IncrementCount per frame whatever the size of the delta.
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

		/// <summary>
		/// Draws the widget and then its children.
		/// </summary>
		/// <param name="scale">A scale with which to multiply dimensions, for screen-resolution independence.</param>
		/// <param name="pos">The area occupied by the widget.</param>
		/// <param name="innerPos">The inner area occupied by the widget.</param>
		/// <param name="dis">The display in which to draw.</param>
		/// <param name="clock">A clock to use to time events.</param>
		protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
		{
			base.draw(scale, pos, innerPos, dis, clock);
			drawChildren(scale, pos, innerPos, dis, clock);
		}

		/// <summary>
		/// Draws the graphics in the center of the widget, stretched to
		/// fit the full area. This is a noop because drawChildren handles
		/// this.
		/// </summary>
		/// <param name="dis">The display in which to draw.</param>
		/// <param name="pos">The position at which to draw.</param>
		/// <param name="pic">The picture to draw.</param>
		protected override void drawCenter(Display dis, IntRect pos, IPicture pic)
		{
			// noop
		}

		/// <summary>
		/// Draws the picture of the widget. This is a noop because drawChildren
		/// draws the picture within the client area, behind the children.
		/// </summary>
		/// <param name="dis">The display in which to draw.</param>
		/// <param name="pos">The position at which to draw.</param>
		/// <param name="pic">The picture to draw.</param>
		protected override void drawPicture(Display dis, IntRect pos, IPicture pic)
		{
			// noop
		}

		/// <summary>
		/// Draws the children.
		/// </summary>
		/// <param name="scale">A scale with which to multiply dimensions, for screen-resolution independence.</param>
		/// <param name="dis">The display in which to draw.</param>
		/// <param name="clock">A clock to use to time events.</param>
		protected virtual void drawChildren(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
		{
			IntRect clip = getClientRect(scale);

			dis.PushState();

			// The clip is the client rect, without the area under visible scrollbars, so children
			// never draw under a bar.
			dis.State.IntersectClippers(clip);
			int oldStencilRef = dis.State.StencilReference;
			bool oldStencilWrite = dis.State.StencilWritingEnable;
			bool oldStencilTest = dis.State.StencilTestingEnable;
			// In stencil mode the buffer is cleared to 0 and everything drawn writes 1, marking
			// the pixels the children cover.
			if (useStencil)
			{
				dis.ClearStencilBuffer(0);
				dis.State.StencilReference = 1;
				dis.State.StencilWritingEnable = true;
			}

			// NOTE: if we're using scissors, we always need to draw this before children or scissors clipping
			// will prevent children from being drawn at all.
			if (!useStencil)
			{
				if ((DrawFlags & DrawFlags.Center) != 0)
					base.drawCenter(dis, clip, getCurAppearance().Center);

				if (getCurPicture() != null)
					base.drawPicture(dis, clip, getCurPicture());
			}

			handlingChildren = true;
			for (int i = 0; i < visibleChildren.Count; i++)
			{
				TChild child = visibleChildren[i];
				child.Draw(scale, dis, clock);
			}
			handlingChildren = false;

			if (useStencil)
			{
				// NOTE: We need to draw the main widget appearance again since setting what parts of main
				// widget showed through (e.g. image) will be prevented from happening by the stencil buffer, and
				// children will be promoted to the foreground because they wrote first even if they had a lower Z.
				if ((DrawFlags & DrawFlags.Center) != 0)
				{
					// The background is drawn after the children with stencil testing on, so it
					// shows only where no child has written. This keeps children in front even
					// though they were drawn first.
					dis.State.StencilWritingEnable = oldStencilWrite;
					dis.State.StencilTestingEnable = true;

					if ((DrawFlags & DrawFlags.Center) != 0)
						base.drawCenter(dis, clip, getCurAppearance().Center);

					if (getCurPicture() != null)
						base.drawPicture(dis, clip, getCurPicture());

					// The stencil reference and testing flag are restored here. PopState below
					// also restores the display state that PushState saved.
					dis.State.StencilReference = oldStencilRef;
					dis.State.StencilTestingEnable = oldStencilTest;
				}
			}

			// The scrollbars are drawn after PopState, so the client clip does not apply to them.
			// That matters because the clip ends at the scrollbars' edges.
			dis.PopState();

			// draw scrollbars
			sbh.Draw(scale, dis, clock);
			sbv.Draw(scale, dis, clock);
		}

		/// <summary>
		/// Arranges the grid if it's needed, including scrollbars and children.
		/// </summary>
		protected virtual void arrange()
		{
			// see if we need a rearrange
			if (needArrange)
			{
				// Order matters: children need their cell positions first, scrollbars depend on
				// the content size, and the visible test depends on scrollbar values and
				// visibility.
				arrangeChildren();
				arrangeScrollbars();
				findVisibleChildren();

				needArrange = false;
				// A finished arrange can change the content size, so auto-size and auto-position
				// are asked to run again.
				setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Arranges grid children such that they are each positioned in their appropriate cell.
		/// </summary>
		protected virtual void arrangeChildren()
		{
			for (int a = 0; a < ColumnCount; a++)
			{
				for (int b = 0; b < RowCount; b++)
				{
					if (this[a, b] != null)
					{
						IntRect cellPos = GetCellPosition(a, b);
						TChild child = this[a, b];
						child.Position = cellPos;
					}
				}
			}
		}

		/// <summary>
		/// Gets the overall child area.
		/// </summary>
		private IntRect getChildRelativeBounds()
		{
			// find total width
			int width = borderPadding.Left + borderPadding.Right + (ColumnCount - 1) * controlPadding.X;
			for (int i = 0; i < ColumnCount; i++)
				width += colWidths[i];

			// find total height
			int height = borderPadding.Top + borderPadding.Bottom + (RowCount - 1) * controlPadding.Y;
			for (int i = 0; i < RowCount; i++)
				height += rowHeights[i];
			
			return new IntRect(0, 0, width, height);
		}

		/// <summary>
		/// Arranges appropriate scrollbars if needed.
		/// </summary>
		protected virtual void arrangeScrollbars()
		{
			// only show scroll bars if they're automatic
			if (autoScrollbars)
			{
				// get our bounding rectangle
				IntRect ourBounds = InnerPosition;

				// A zero or negative inner area can't show anything, so both bars are hidden and
				// their ranges zeroed to keep scroll values at 0.
				if (ourBounds.Width <= 0 || ourBounds.Height <= 0)
				{
					// view port can't be viewed
					sbh.Visible = false;
					sbh.MinValue = 0;
					sbh.MaxValue = 0;
					sbv.Visible = false;
					sbv.MinValue = 0;
					sbv.MaxValue = 0;
					return;
				}

				// get full area of children content
				IntRect childBounds = getChildRelativeBounds();

				int leftOver = childBounds.Left;
				// Content runs from 0 to its full width, so rightOver is how far it overhangs the
				// viewport; e.g. content 500 wide in a 300 wide inner area gives 200, the
				// horizontal scroll range 0..200.
				int rightOver = childBounds.Right - ourBounds.Width;
				int topOver = childBounds.Top;
				int bottomOver = childBounds.Bottom - ourBounds.Height;

				// see if we need a horizontal bar
				if (leftOver < 0 || rightOver > 0 || (bottomOver > topOver && rightOver > -settings.VerticalScrollbarWidth))
				{
					sbh.Visible = true;
					sbh.MinValue = leftOver;
					sbh.MaxValue = rightOver;
					sbh.Position = new IntRect(0, ourBounds.Height - settings.HorizontalScrollbarHeight, ourBounds.Width, settings.HorizontalScrollbarHeight);
				}
				else
				{
					sbh.Visible = false;
					sbh.MinValue = 0;
					sbh.MaxValue = 0;
				}

				// now vertical bar
				if (topOver < 0 || bottomOver > 0 || (rightOver > leftOver && bottomOver > -settings.HorizontalScrollbarHeight))
				{
					sbv.Visible = true;
					sbv.MinValue = topOver;
					sbv.MaxValue = bottomOver;
					sbv.Position = new IntRect(ourBounds.Width - settings.VerticalScrollbarWidth, 0, settings.VerticalScrollbarWidth, ourBounds.Height);
				}
				else
				{
					sbv.Visible = false;
					sbv.MinValue = 0;
					sbv.MaxValue = 0;
				}

				// see if we need to resize to remove space taken by both scroll bars
				if (sbh.Visible && sbv.Visible)
				{
					// add area taken up by scroll bar locations to range so that scroll bars can always go all the way to the bottom
					sbh.MaxValue += settings.VerticalScrollbarWidth;
					sbv.MaxValue += settings.HorizontalScrollbarHeight;
					ourBounds.Width = ourBounds.Width - settings.VerticalScrollbarWidth;
					ourBounds.Height = ourBounds.Height - settings.HorizontalScrollbarHeight;
					sbh.Position = new IntRect(sbh.Position.X, sbh.Position.Y,
						sbh.Position.Width - settings.VerticalScrollbarWidth, sbh.Position.Height);
					sbv.Position = new IntRect(sbv.Position.X, sbv.Position.Y,
						sbv.Position.Width, sbv.Position.Height - settings.HorizontalScrollbarHeight);
				}

				// size up scroll bar paddles as appropriate
				if (sbh.Visible)
					sbh.PaddleSize = (int)(((float)ourBounds.Width / (float)childBounds.Width) * (float)sbh.PaddleArea.Width);

				if (sbv.Visible)
					sbv.PaddleSize = (int)(((float)ourBounds.Height / (float)childBounds.Height) * (float)sbv.PaddleArea.Height);

			}
			else
			{
				// scroll bars should never be shown
				sbh.Visible = false;
				sbv.Visible = false;
				sbh.MinValue = 0;
				sbv.MinValue = 0;
				sbv.MaxValue = 0;
				sbh.MaxValue = 0;
			}
		}

		/// <summary>
		/// Automatically positions the widget on screen. This call is only useful
		/// if AutoPosition is set to true. It is called automatically periodically
		/// during layout operations.
		/// </summary>
		protected override void autoPosition(ref IntRect pos)
		{
			// do auto sizing
			if (autoSize && Parent != null)
				doAutoSize(ref pos);
		}

		/// <summary>
		/// Does the work of resizing the control for AutoSize.
		/// </summary>
		protected virtual void doAutoSize(ref IntRect pos)
		{
			// update first since children positions are used in the calculations below
			arrange();

			// calculate the overall rect with borders and padding factored in
			IntRect relBounds = getChildRelativeBounds();
			// The outer size is the content plus the control's own border sizes at a scale of 1.
			// Content already includes BorderPadding.
			pos.Width = relBounds.Width + getBorderSizeLeft(1) + getBorderSizeRight(1);
			pos.Height = relBounds.Height + getBorderSizeTop(1) + getBorderSizeBottom(1);
		
			// factor in scrollbars
			if (sbv.Visible)
				pos.Width += settings.VerticalScrollbarWidth;

			if (sbh.Visible)
				pos.Height += settings.HorizontalScrollbarHeight;

			// clamp values to min, max, and bounds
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

			// Bounds only caps the right and bottom edges; the left and top of pos are never
			// moved.
			if (bounds != IntRect.Empty)
			{
				if (pos.Right > bounds.Right)
					pos.Right = bounds.Right;

				if (pos.Bottom > bounds.Bottom)
					pos.Bottom = bounds.Bottom;
			}
		}

		/// <summary>
		/// Finds the visible grid cells based on the grid and scrolling position. Used
		/// for some calculations.
		/// </summary>
		protected virtual void findVisibleChildren()
		{
			// see which children are showing (also, important for picking)
			IntRect innerPos = AbsoluteInnerPosition;
			visibleChildren.Clear();
			// ChildOffset subtracts the scroll values only while handlingChildren is true, so this
			// flag must be set before reading AbsolutePosition, or every child would be tested at
			// its unscrolled place.
			handlingChildren = true; // so child positions include the scroll offset

			// loop through each child and see if part of it was within the inner client area
			// that's visible
			for (int a = 0; a < ColumnCount; a++)
				for (int b = 0; b < RowCount; b++)
				{
					TChild child = this[a, b];
					// A child counts as visible when any part of it overlaps the inner area. Only
					// children in this list get input and get drawn, so hidden or scrolled-off
					// cells cost nothing.
					if (child != null && child.Visible && child.AbsolutePosition.IntersectsWith(innerPos))
						visibleChildren.Add(child);
				}

			handlingChildren = false;
		}

		private void onArrangeForced(object sender, EventArgs e)
		{
			onArrangeForced();
		}

		/// <summary>
		/// Called when we need a rearrange of our child layout. For example,
		/// if one of that child's properties is changed and it needs to be
		/// repositioned in its cell, this method will be called. (Don't have to
		/// directly call child.Position = to cause this).
		/// </summary>
		protected virtual void onArrangeForced()
		{
			needArrange = true;
		}

		private void onScrolled(object sender, PropertyChangedEventArgs args)
		{
			onScrolled(args.Source);
		}

		/// <summary>
		/// Called when a scrollbar is moved. This will re-arrange the visible
		/// children collection.
		/// </summary>
		protected virtual void onScrolled(PropertyChangedSource source)
		{
			findVisibleChildren();
			// A source of None is treated as an internal change and raises no ScrollLocChanged.
			if (source != PropertyChangedSource.None)
				invokeScrollLocChanged(source);
		}

		private void invokeChildAdded(TChild child, int col, int row)
		{
			if (ChildAdded != null)
				ChildAdded(this, new GridChildEventArgs<TChild>(child, col, row));
		}

		private void invokeChildRemoved(TChild child, int col, int row)
		{
			if (ChildRemoved != null)
				ChildRemoved(this, new GridChildEventArgs<TChild>(child, col, row));
		}

		private void invokeColumnAdded(int col)
		{
			if (ColumnAdded != null)
				ColumnAdded(this, new GridColumnEventArgs(col));
		}

		private void invokeColumnRemoved(int col)
		{
			if (ColumnRemoved != null)
				ColumnRemoved(this, new GridColumnEventArgs(col));
		}

		private void invokeColumnResized(int col)
		{
			if (ColumnResized != null)
				ColumnResized(this, new GridColumnEventArgs(col));
		}

		private void invokeRowAdded(int row)
		{
			if (RowAdded != null)
				RowAdded(this, new GridRowEventArgs(row));
		}

		private void invokeRowRemoved(int row)
		{
			if (RowRemoved != null)
				RowRemoved(this, new GridRowEventArgs(row));
		}

		private void invokeRowResized(int row)
		{
			if (RowResized != null)
				RowResized(this, new GridRowEventArgs(row));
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

		/// <summary>
		/// Sets the border padding around the edges of the grid.
		/// </summary>
		protected void setBorderPadding(BorderPadding value, PropertyChangedSource source)
		{
			BorderPadding old = borderPadding;
			borderPadding = value;
			if (old != borderPadding)
				invokeBorderPaddingChanged(source);
		}

		/// <summary>
		/// Sets the padding between cells in the grid.
		/// </summary>
		protected void setControlPadding(ControlPadding value, PropertyChangedSource source)
		{
			ControlPadding old = controlPadding;
			controlPadding = value;
			if (old != controlPadding)
				invokeControlPaddingChange(source);
		}

		/// <summary>
		/// Sets whether scrollbars will be automatically shown.
		/// </summary>
		protected void setAutoScrollbars(bool value, PropertyChangedSource source)
		{
			bool old = autoScrollbars;
			autoScrollbars = value;
			if (old != autoScrollbars)
			{
				invokeAutoScrollbarsChanged(source);
				needArrange = true;
			}
		}

		/// <summary>
		/// Sets whether gridded rendering will use the stencil buffer.
		/// </summary>
		protected void setUseStencil(bool value, PropertyChangedSource source)
		{
			bool old = useStencil;
			useStencil = value;
			if (old != useStencil)
				invokeUseStencilChanged(source);
		}

		/// <summary>
		/// Sets whether the mouse wheel will be used to automatically scroll.
		/// the grid.
		/// </summary>
		protected void setUseMouseWheel(bool value, PropertyChangedSource source)
		{
			bool old = useMouseWheel;
			useMouseWheel = value;
			if (old != useMouseWheel)
				invokeUseMouseWheelChanged(source);
		}

		/// <summary>
		/// Sets the scroll loc.
		/// </summary>
		protected void setScrollLoc(Point value, PropertyChangedSource source)
		{
			// The event fires only if clamping by the scrollbars leaves an actual change in value.
			Point oldScrollLoc = ScrollLoc;
			sbh.Value = value.X;
			sbv.Value = value.Y;
			if (oldScrollLoc != ScrollLoc)
				invokeScrollLocChanged(source);
		}

		/// <summary>
		/// Sets whether auto size will be applied.
		/// </summary>
		protected void setAutoSize(bool value, PropertyChangedSource source)
		{
			bool old = autoSize;
			autoSize = value;
			if (old != autoSize)
			{
				// Size limits only matter through auto-positioning, so each change asks for that
				// to run again.
				invokeAutoSizeChanged(source);
				setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the minimum size.
		/// </summary>
		protected void setMinSize(Size value, PropertyChangedSource source)
		{
			Size old = minSize;
			minSize = value;
			if (old != minSize)
			{
				invokeMinSizeChanged(source);
				setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the maximum size.
		/// </summary>
		protected void setMaxSize(Size value, PropertyChangedSource source)
		{
			Size old = maxSize;
			maxSize = value;
			if (old != maxSize)
			{
				invokeMaxSizeChanged(source);
				setNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the bounds for the auto size operation.
		/// </summary>
		protected void setBounds(IntRect value, PropertyChangedSource source)
		{
			IntRect old = bounds;
			bounds = value;
			if (old != bounds)
			{
				invokeBoundsChanged(source);
				setNeedAutoPosition();
			}
		}
	}
}
