/*
 * A game unit with a type and a position that can be interpolated. Drawing asks the type to render
 * itself at the interpolated position.
 */
using System; using System.Linq; using System.Collections.Generic;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Interpolation;

namespace Ixmeno.Game.Units
{
    public class Unit<T> : IUnit where T : UnitType
    {
        protected T type;
        protected int timeOffset;
        protected TerpRect pos;

        public Unit(Rect pos, T type)
        {
            this.pos = new TerpRect(pos);
            this.type = type;
            // This random offset is added to the draw time, so units of the same type are shifted
            // in their animation time.
            timeOffset = type.GetRandomTimeOffset();
        }

        public virtual void Update() { }

        public virtual void Draw(Display dis, int time)
        {
            type.Draw(dis, pos.Interpolate(time), time + timeOffset, 0);
        }

        /// <summary>
        /// Reports the end value of the interpolation, not the position that is drawn at a given
        /// time.
        /// </summary>
        public virtual Rect Position { get { return pos.EndValue; } }
        IBoundedShape IUnit.Position { get { return pos.EndValue; } }

        public virtual T Type { get { return type; } }
    }
}
