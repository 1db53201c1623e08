/*
 * Holds a cursor, its screen location and a visibility flag, and each property setter raises its
 * change event only when the value actually differs. Draw saves the display state and swaps in
 * identity world and view transforms with the default orthogonal projection. The cursor is
 * therefore placed in screen pixels whatever camera transform is active. The saved state is then
 * restored.
 */
using System;
using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Point=System.Drawing.Point;

namespace Ixmeno.Cursors
{
	/// <summary>
	/// An encapsulation of all the logic needed to keep track of what the mouse pointer
	/// should look like given whatever current state, and helps with
	/// controlling application flow.
	/// </summary>
	public class CursorManager : IRenderable
	{
		/// <remarks />
		public event EventHandler<EventArgs> CursorChanged;
		/// <remarks />
		public event EventHandler<EventArgs> VisibilityChanged;
		/// <remarks />
		public event EventHandler<EventArgs> LocationChanged;

		private Ixmeno.Cursors.Cursor cursor;
		private Point loc=new Point(0, 0);
		private bool show=true;

		/// <remarks />
		public CursorManager()
		{
		}

		/// <remarks />
		public CursorManager(Ixmeno.Cursors.Cursor cursor)
		{
			this.cursor=cursor;
		}

		/// <remarks />
		public CursorManager(Ixmeno.Cursors.Cursor cursor, Point loc, bool show)
		{
			this.cursor=cursor;
			this.loc=loc;
			this.show=show;
		}

		/// <remarks />
		public void Draw(Display dis)
		{
			// PushState must stay paired with the PopState below. The transforms set in this block
			// are dropped when the state is popped.
			dis.PushState();
			{
				dis.State.WorldTransform=Matrix.Identity;
				dis.State.ViewTransform=Matrix.Identity;
				dis.State.ProjectionTransform=dis.DefaultOrthogonalProjection;
			}

			// A null cursor or a hidden one draws nothing, but the state is still popped.
			if (cursor!=null && show)
				cursor.Draw(loc, dis);

			dis.PopState();
		}

		/// <remarks />
		public Cursor Cursor
		{
			get
			{
				return cursor;
			}
			set
			{
				Cursor oldCursor=cursor;
				cursor=value;

				// Compared by reference: a different but equal cursor object still raises
				// CursorChanged, while reassigning the same object raises nothing.
				if (!ReferenceEquals(cursor, oldCursor))
					invokeCursorChanged();
			}
		}
		/// <remarks />
		public Point Location
		{
			get
			{
				return loc;
			}
			set
			{
				Point oldLoc=loc;
				loc=value;

				// Point equality compares X and Y, so setting the same coordinates raises no
				// LocationChanged.
				if (loc!=oldLoc)
					invokeLocationChanged();
			}
		}
		/// <remarks />
		public bool Show
		{
			get
			{
				return show;
			}
			set
			{
				bool oldShow=show;
				show=value;
				if (show!=oldShow)
					invokeVisibilityChanged();
			}
		}

		private void invokeCursorChanged()
		{
			if (CursorChanged!=null)
				CursorChanged(this, EventArgs.Empty);
		}

		private void invokeLocationChanged()
		{
			if (LocationChanged!=null)
				LocationChanged(this, EventArgs.Empty);
		}

		private void invokeVisibilityChanged()
		{
			if (VisibilityChanged!=null)
				VisibilityChanged(this, EventArgs.Empty);
		}
	}
}
