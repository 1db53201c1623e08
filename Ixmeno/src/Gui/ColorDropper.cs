using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A dropdown menu of colors, from which only one color can be selected.
    /// </summary>
    public class ColorDropper : ListDropper<DataButton<IntColor>, DataBox<IntColor>>
    {
        /// <summary>
        /// Creates a new color dropper.
        /// </summary>
        public ColorDropper(Display dis, DropButton.DropButtonSettings settings)
            : base(dis, settings) { }

        // Draws the button's body.
        protected override void drawCenter(Display dis, IntRect pos, IPicture pic)
        {
            // With a selection, the body is filled with the first selected item's color; with
            // none, the base picture is used.
            if (Target.SelectedChildren.Count > 0)
                GuiRenderer.DrawTile(dis, pos,
                    new Picture(null, TextureMode.Point, Target.SelectedChildren[0].Data, Vector.Empty, Rect.Empty), this);
            else
                base.drawCenter(dis, pos, pic);
        }
    }
}
