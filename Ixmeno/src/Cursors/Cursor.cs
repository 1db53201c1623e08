using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Point=System.Drawing.Point;

namespace Ixmeno.Cursors
{
	/// <summary>
	/// A mouse pointer drawn as a picture, placed so that its hotspot lies on the mouse location.
	/// </summary>
	[AutoSerializable]
	public class Cursor
	{
		/// <summary>The picture of the pointer.</summary>
		[Serial]
		public Picture Picture;
		/// <summary>The point within the picture that marks the mouse location.</summary>
		[Serial, Optional]
		public Point HotSpot;

		/// <summary>Draws the cursor with its hotspot at loc, in the display's current state.</summary>
		public void Draw(Point loc, Display dis)
		{
			dis.State.SetToPicture(Picture);
			dis.Draw(new Quad(new Rect(loc.X-HotSpot.X, loc.Y-HotSpot.Y, Picture.Size.X, Picture.Size.Y),
				Picture.Color, Picture.Source));
		}
	}
}
