/*
 * Gives Box<IGui> a non-generic form and a serializable settings class. The settings class holds
 * the base control settings plus separate height or width, draw flags, holdability and increment
 * count for the horizontal and vertical scrollbars. The constructor passes the display and the
 * settings to the base unchanged.
 */
using Ixmeno.Serialization;
using Ixmeno.Graphics;

namespace Ixmeno.Gui
{
	public class Box : Box<IGui>
	{
		[AutoSerializable]
		[DeserializeOnce]
		public class BoxSettings
		{
			[Serial] public Control.ControlSettings ControlSettings;
			
			[Serial] public Scrollbar.ScrollbarSettings HorizontalScrollbarSettings;
			[Serial] public int HorizontalScrollbarHeight;
			[Serial] public DrawFlags HorizontalScrollbarDrawFlags;
			[Serial] public bool HorizontalScrollbarHoldable;
			[Serial] public int HorizontalScrollbarIncrementCount;

			[Serial] public Scrollbar.ScrollbarSettings VerticalScrollbarSettings;
			[Serial] public int VerticalScrollbarWidth;
			[Serial] public DrawFlags VerticalScrollbarDrawFlags;
			[Serial] public bool VerticalScrollbarHoldable;
			[Serial] public int VerticalScrollbarIncrementCount;
		}

		public Box(Display dis, BoxSettings settings) : base(dis, settings) {}
	}
}
