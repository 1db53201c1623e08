/*
 * A list button that holds a color and draws its center as a tile filled with that color, with no
 * texture, instead of a picture.
 */
using System; using System.Linq; using System.Collections.Generic;
using Ixmeno.Graphics; using DorsaTor;
using Ixmeno.Geometry; using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Color = System.Drawing.Color;

namespace Ixmeno.Gui
{
    public class ColorButton : DataButton<IntColor>
    {
        public ColorButton(Display dis, Button.ButtonSettings settings, Color color) : base(dis, settings, color) { }
        /// <summary>
        /// default(Color) is the empty color, with all components zero.
        /// </summary>
        public ColorButton(Display dis, Button.ButtonSettings settings) : this(dis, settings, default(Color)) { }

        /// <summary>
        /// Converts between System.Drawing.Color and the IntColor stored in Data.
        /// </summary>
        [Serial, Optional]
        public Color Color { get { return Data; } set { Data = value; } }

        protected override void drawCenter(Display dis, IntRect pos, IPicture pic)
        {
            GuiRenderer.DrawTile(dis, pos, new Picture(null, TextureMode.Point, Color, Vector.Empty, Rect.Empty), this);
        }
    }
}
