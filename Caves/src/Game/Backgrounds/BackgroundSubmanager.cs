/*
 * Spatial unit manager for the backgrounds of one parallax level. Queries arrive in world
 * coordinates and are shifted by the level's parallax offset before they reach the base grid. Only
 * point containment and rectangle intersection are handled; other query kinds throw
 * NotSupportedException.
 */
using System;
using Ixmeno.Game.Units;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.Vcr;

namespace Caves.Game.Backgrounds
{
    internal class BackgroundSubmanager : UnitManager<Background>
    {
        #region Members

        private Game game;
        private App app;
        private int level;

        #endregion

        public BackgroundSubmanager(Game game, int level)
            : base(getGameRegion(), getCellSize())
        {
            this.game = game;
            this.app = game.App;
            this.level = level;

            growRegionThreshold = 1;
            shrinkRegionThresholdFactor = 0.99;
        }

        #region UnitManager

        public override Background[] FindAt(IShape pos)
        {
            throw new NotSupportedException();
        }
        public override Background[] FindWithin(IShape area)
        {
            throw new NotSupportedException();
        }
        public override Background[] FindContains(IShape area)
        {
            if (area is Vector)
            {
                Vector v = (Vector)area;
                // Shifts the point by ViewCenter minus ViewCenter divided by the level's parallax
                // factor. With ViewCenter (1000, 0) and a factor of 2 the offset is (500, 0), so a
                // query at (1200, 0) is looked up at (700, 0).
                v -= (game.ViewCenter - game.ViewCenter / Background.GetParallaxFactor(level));
                return base.FindContains(v);
            }
            else
                throw new NotSupportedException("Background contains shape type '" + area.GetType().Name + "' not supported.");
        }
        public override Background[] FindIntersectsWith(IShape area)
        {
            if (area is Rect)
            {
                Rect r = (Rect)area;
                // Same parallax shift as FindContains, applied to the rectangle's location only;
                // its size is unchanged.
                r.Location -= (game.ViewCenter - game.ViewCenter / Background.GetParallaxFactor(level));
                return base.FindIntersectsWith(r);
            }
            else
                throw new NotSupportedException("Background intersection with shape type '" + area.GetType().Name + "' not supported.");
        }
        public override Background[] FindOnScreen(Display dis)
        {
            // The world transform is reset to identity before the base visibility query.
            dis.State.WorldTransform = Matrix.Identity;
            return base.FindOnScreen(dis);
        }

        #endregion

        private static Rect getGameRegion()
        {
            return Rect.Empty;
        }
        /// <summary>
        /// Grid cells are 1000 by 1000, and the managed region starts empty.
        /// </summary>
        private static Vector getCellSize()
        {
            return new Vector(1000, 1000);
        }
    }
}
