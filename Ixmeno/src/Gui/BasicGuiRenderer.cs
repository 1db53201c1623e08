/*
 * Draws GUI pictures and text and narrows clipping on a Display. Every position, scale and colour
 * first passes through one of three protected virtual hooks, and here each hook returns its input
 * unchanged. A subclass can override one hook to alter all drawing at once. The public methods all
 * follow the same order: adjust the inputs through the hooks, set the display state, then draw or
 * clip.
 */
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;

namespace Ixmeno.Gui
{
    public class BasicGuiRenderer : IGuiRenderer
    {
        /// <summary>
        /// Shared default instance; the protected constructor leaves creation of further instances
        /// to subclasses.
        /// </summary>
        public static readonly BasicGuiRenderer Instance = new BasicGuiRenderer();

        protected BasicGuiRenderer() { }

        /// <summary>
        /// DrawTile and DrawPicture have identical bodies here, so each can be overridden on its
        /// own.
        /// </summary>
        public virtual void DrawTile(Display dis, IntRect pos, IPicture pic, IGui gui)
        {
            pos = getPosition(pos, gui);

            dis.State.SetToPicture(pic);
            dis.Draw(new Quad(
                (Rect)pos,
                getColor(pic.Color, gui),
                pic.Source));
        }

        public virtual void DrawPicture(Display dis, IntRect pos, IPicture pic, IGui gui)
        {
            pos = getPosition(pos, gui);

            dis.State.SetToPicture(pic);
            dis.Draw(new Quad(
                (Rect)pos,
                getColor(pic.Color, gui),
                pic.Source));
        }

        public virtual void DrawText(Vector scale, Display dis, TextRenderer tr, GuiTextSettings textAppearance, IntRect pos, IGui gui)
        {
            pos = getPosition(pos, gui);
            scale = getScale(scale, gui);

            // The TextRenderer keeps state between calls, so its scale and colour are saved and
            // restored after drawing. The hook scale therefore multiplies the renderer's own scale
            // only for this one call.
            double oldXScale = tr.XScale;
            double oldYScale = tr.YScale;
            tr.XScale = scale.X * tr.XScale;
            tr.YScale = scale.Y * tr.YScale;

            IntColor oldColor = (IntColor)tr.Color;
            // The text colour is passed through the colour hook, as picture colours are.
            tr.Color = (System.Drawing.Color)getColor(oldColor, gui);

            tr.Position = pos;
            tr.Draw(dis);

            tr.XScale = oldXScale;
            tr.YScale = oldYScale;
            tr.Color = (System.Drawing.Color)oldColor;
        }

        public virtual void Clip(Display dis, IntRect pos, IGui gui)
        {
            pos = getPosition(pos, gui);

            // The new rectangle is intersected with the current clip region rather than replacing
            // it, so nested clips can only shrink.
            dis.State.IntersectClippers(pos);
        }

        protected virtual IntRect getPosition(IntRect pos, IGui gui)
        {
            return pos;
        }

        protected virtual Vector getScale(Vector scale, IGui gui)
        {
            return scale;
        }

        protected virtual IntColor getColor(IntColor color, IGui gui)
        {
            return color;
        }
    }
}
