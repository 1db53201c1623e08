/*
 * Horizontal layout for a Scrollbar: the less button sits at the left end, the more button at the
 * right, and the paddle slides along X between them. The base class calls these overrides to find
 * the track, size the paddle, place it from Value and read the mouse X. VerticalScrollbar repeats
 * the same math on Y.
 */
using System.Drawing;
using Ixmeno.Geometry.Dim2;
using Point=System.Drawing.Point;
using Rect=Ixmeno.Geometry.Dim2.Rect;
using Size=System.Drawing.Size;
using Vector=Ixmeno.Geometry.Dim2.Vector;
using Ixmeno.Graphics;

namespace Ixmeno.Gui
{
	/// <remarks />
	public class HorizontalScrollbar : Scrollbar
	{
	#region Constructors

		/// <remarks />
		public HorizontalScrollbar(Display dis, ScrollbarSettings settings) : base(dis, settings)
		{
		}

	#endregion
	#region Implementations

		/// <remarks />
		protected override IntRect getUnscaledPaddleArea()
		{
			IntRect absInnerPos=AbsoluteInnerPosition;
			IntRect lessPos, morePos;
			// Button rectangles are relative to the inner area, so they are shifted by its
			// absolute position before serving as track edges.
			getButtonPositions(out lessPos, out morePos);
			morePos.X += absInnerPos.X;
			lessPos.X += absInnerPos.X;
			morePos.Y += absInnerPos.Y;
			lessPos.Y += absInnerPos.Y;

			return IntRect.FromLTRB(lessPos.Right,
				absInnerPos.Top, morePos.Left, absInnerPos.Bottom);
		}

		/// <remarks />
		protected override Size getUnscaledPaddleSize(IntRect unscaledPaddleArea)
		{
			// A square paddle is used only when the track is wider than tall. Otherwise the width
			// comes from PaddleSize.
			if (unscaledPaddleArea.Width>unscaledPaddleArea.Height &&
				PaddleShape==ScrollbarPaddleShape.Square)
				return new Size(unscaledPaddleArea.Height, unscaledPaddleArea.Height);
			else
				return new System.Drawing.Size(PaddleSize, unscaledPaddleArea.Height);
		}

		/// <remarks />
		protected override Size getScaledPaddleSize(Size unscaledPaddleSize,
			IntRect scaledPaddleArea, Vector scale)
		{
			return new Size((int)(unscaledPaddleSize.Width*scale.X), scaledPaddleArea.Height);
		}

		/// <remarks />
		protected override IntRect getScaledValidArea(IntRect scaledPaddleArea,
			Size scaledPaddleSize)
		{
			// Half the paddle width is cut from each end. The valid width is then about the track
			// width minus the paddle width, which is the distance the paddle's left edge can
			// travel.
			return IntRect.FromLTRB(scaledPaddleArea.Left+scaledPaddleSize.Width/2,
				scaledPaddleArea.Top, scaledPaddleArea.Right-scaledPaddleSize.Width/2,
				scaledPaddleArea.Bottom);
		}

		/// <remarks />
		protected override IntRect getScaledPaddlePos(IntRect scaledPaddleArea,
			IntRect scaledValidArea, Size scaledPaddleSize)
		{
			int range=MaxValue-MinValue;
			int x;
			// Example: track left 20, valid width 160, Min 0, Max 10, Value 5 gives
			// x=20+5*160/10=100. At Value 10 the edge is 180, so a 40-wide paddle ends at the
			// track's right end. A zero or negative range pins the paddle left.
			if (range>0)
				x=scaledPaddleArea.Left+(Value-MinValue)*
					scaledValidArea.Width/(range);
			else
				x=scaledPaddleArea.Left;

			return new IntRect(x, scaledPaddleArea.Y,
				scaledPaddleSize.Width, scaledPaddleSize.Height);
		}

		/// <remarks />
		protected override int getScaledValidOffset(IntRect scaledValidArea)
		{
			return scaledValidArea.X;
		}

		/// <remarks />
		protected override int getScaledValidLength(IntRect scaledValidArea)
		{
			return scaledValidArea.Width;
		}

		/// <remarks />
		protected override int getMouseCooord(Point mouseLoc)
		{
			return mouseLoc.X;
		}

		/// <remarks />
		protected override bool checkTooShort()
		{
			IntRect innerPos=InnerPosition;
			// At most twice the height leaves no room for a track between two square end buttons.
			return (innerPos.Width<=innerPos.Height*2);
		}

		/// <remarks />
		protected override void getButtonPositions(out IntRect lessPos, out IntRect morePos)
		{
			IntRect innerPos=InnerPosition;
			if (ShowPaddle && !checkTooShort())
			{
				// With room for a paddle, each button is a square as tall as the bar. Otherwise
				// the two buttons split the width in half.
				lessPos=new IntRect(0, 0, innerPos.Height, innerPos.Height);
				morePos=new IntRect(innerPos.Width-innerPos.Height,
					0, innerPos.Height, innerPos.Height);
			}
			else
			{
				lessPos=new IntRect(0, 0, innerPos.Width/2, innerPos.Height);
				morePos=new IntRect(innerPos.Width/2, 0, innerPos.Width/2, innerPos.Height);
			}
		}

	#endregion
	}
}
