/*
 * Non-generic grid for plain Control children. Its GridSettings bundle the base control settings
 * with per-axis scrollbar settings, size, draw flags, holdability and increment count, each marked
 * for serialization. The constructor passes these settings unchanged to Grid<Control>.
 */
using Ixmeno;
using Ixmeno.Graphics;
using Ixmeno.Input;
using DorsaTor;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
	public class Grid : Grid<Control>
	{
		[AutoSerializable, DeserializeOnce]
		public class GridSettings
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

		public Grid(Display dis, GridSettings settings) : base(dis, settings)
		{
		}
	}
}
