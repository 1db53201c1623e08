/*
 * Vertical layout for a Scrollbar: the less button sits at the top, the more button at the bottom,
 * and the paddle slides along Y between them. The base class calls these overrides to find the
 * track, size the paddle, place it from Value and read the mouse Y. HorizontalScrollbar mirrors
 * this on X.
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
	public class VerticalScrollbar : Scrollbar
	{
	#region Constructors

		/// <remarks />
		public VerticalScrollbar(Display dis, ScrollbarSettings settings) : base(dis, settings)
		{
		}

	#endregion
	#region Methods

		/// <remarks />
		protected override IntRect getUnscaledPaddleArea()
		{
			IntRect absInnerPos=AbsoluteInnerPosition;
			IntRect lessPos, morePos;
			// Button rectangles are relative to the inner area and are shifted by its absolute
			// position. The track then runs from the less button's bottom to the more button's
			// top.
			getButtonPositions(out lessPos, out morePos);
			morePos.X+=absInnerPos.X;
			lessPos.X+=absInnerPos.X;
			morePos.Y+=absInnerPos.Y;
			lessPos.Y+=absInnerPos.Y;

			return IntRect.FromLTRB(absInnerPos.Left,
				lessPos.Bottom, absInnerPos.Right, morePos.Top);
		}

		/// <remarks />
		protected override Size getUnscaledPaddleSize(IntRect unscaledPaddleArea)
		{
			// A square paddle is used only when the track is taller than wide. Otherwise its
			// height is PaddleSize.
			if (unscaledPaddleArea.Height>unscaledPaddleArea.Width &&
				PaddleShape==ScrollbarPaddleShape.Square)
				return new Size(unscaledPaddleArea.Width, unscaledPaddleArea.Width);
			else
				return new Size(unscaledPaddleArea.Width, PaddleSize);
		}

		/// <remarks />
		protected override Size getScaledPaddleSize(Size unscaledPaddleSize,
			IntRect scaledPaddleArea, Vector scale)
		{
			return new Size(scaledPaddleArea.Width, (int)(unscaledPaddleSize.Height*scale.Y));
		}

		/// <remarks />
		protected override IntRect getScaledValidArea(IntRect scaledPaddleArea,
			Size scaledPaddleSize)
		{
			// Half the paddle height is cut from the top and from the bottom. The valid height is
			// then about the distance the paddle's top edge can travel.
			return IntRect.FromLTRB(scaledPaddleArea.Left,
				scaledPaddleArea.Top+scaledPaddleSize.Height/2,
				scaledPaddleArea.Right, scaledPaddleArea.Bottom-scaledPaddleSize.Height/2);
		}

		/// <remarks />
		protected override IntRect getScaledPaddlePos(IntRect scaledPaddleArea,
			IntRect scaledValidArea, Size scaledPaddleSize)
		{
			int range=MaxValue-MinValue;
			int y;
			// Example: track top 10, valid height 100, Min 0, Max 4, Value 1 gives
			// y=10+1*100/4=35, with the multiply done before the integer divide. A zero or
			// negative range keeps the paddle at the top.
			if (range>0)
				y=scaledPaddleArea.Top+(Value-MinValue)*
					scaledValidArea.Height/(range);
			else
				y=scaledPaddleArea.Top;

			return new IntRect(scaledPaddleArea.X, y,
				scaledPaddleSize.Width, scaledPaddleSize.Height);
		}

		/// <remarks />
		protected override int getScaledValidOffset(IntRect scaledValidArea)
		{
			return scaledValidArea.Y;
		}

		/// <remarks />
		protected override int getScaledValidLength(IntRect scaledValidArea)
		{
			return scaledValidArea.Height;
		}

		/// <remarks />
		protected override int getMouseCooord(System.Drawing.Point mouseLoc)
		{
			return mouseLoc.Y;
		}

		/// <remarks />
		protected override bool checkTooShort()
		{
			IntRect innerPos=InnerPosition;
			// At most twice the width means two square end buttons would leave no track.
			return (innerPos.Height<=innerPos.Width*2);
		}

		/// <remarks />
		protected override void getButtonPositions(out IntRect lessPos, out IntRect morePos)
		{
			IntRect innerPos=InnerPosition;
			if (ShowPaddle && !checkTooShort())
			{
				// With room for a paddle, each button is a square as wide as the bar. Otherwise
				// the two buttons split the height in half.
				lessPos=new IntRect(0, 0, innerPos.Width, innerPos.Width);
				morePos=new IntRect(0, innerPos.Height-innerPos.Width,
					innerPos.Width, innerPos.Width);
			}
			else
			{
				lessPos=new IntRect(0, 0, innerPos.Width, innerPos.Height/2);
				morePos=new IntRect(0, innerPos.Height/2, innerPos.Width, innerPos.Height/2);
			}
		}

	#endregion
	}
}
