/*
 * Keeps every background in one submanager per parallax level, indexed by the level, from 0 up to
 * Background.MaxParallaxLevel. Update moves any background whose ParallaxLevel has changed into
 * the matching submanager, then updates the levels. Draw and enumeration go from the highest level
 * down to 0. Add and Remove run through the game's VCR as paired undo and redo actions, so each
 * change can be replayed or reversed. The lookups that take a single background use its current
 * ParallaxLevel to choose the submanager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixmeno;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Vcr;

namespace Caves.Game.Backgrounds
{
    class BackgroundManager:IEnumerable<Background>
    {
        Game game;
        App app;

        /// <summary>
        /// Slot i holds the backgrounds filed at level i, so the array needs MaxParallaxLevel + 1
        /// entries.
        /// </summary>
        BackgroundSubmanager[] managers = new BackgroundSubmanager[Background.MaxParallaxLevel + 1];

        public BackgroundManager(Game game)
        {
            this.game = game;
            this.app = game.App;

            for (int i = 0; i < managers.Length; ++i)
                managers[i] = new BackgroundSubmanager(game, i);
        }


        public void Update()
        {
            // Moves are gathered first and applied after the loop, because adding to or removing
            // from a submanager while it is being enumerated would break the enumeration.
            Dictionary<Background, int> TouchedParallaxLevels = new Dictionary<Background, int>();
            for (int i = 0; i < managers.Length; ++i)
                foreach (Background bg in managers[i])
                    if (bg.ParallaxLevel != i)
                        TouchedParallaxLevels.Add(bg, i);

            foreach (KeyValuePair<Background, int> pair in TouchedParallaxLevels)
            {
                // The key is the background and the value is the level it was filed under. For
                // example, a background in managers[2] whose ParallaxLevel is now 0 is removed
                // from managers[2] and added to managers[0].
                managers[pair.Value].Remove(pair.Key);
                managers[pair.Key.ParallaxLevel].Add(pair.Key);
            }

            for (int i = managers.Length - 1; i >= 0; --i)
                managers[i].Update();
        }
        public void Draw()
        {
            for (int i = managers.Length - 1; i >= 0; --i)
                managers[i].Draw(app.Display, app.Clock.Time);
        }

        public void Add(Background bg)
        {
            // Each action applies its change and then queues the opposite action on the LinkedVcr
            // of the VCR it is given, so undo and redo keep handing off to each other.
            VcrAction undo = null, redo = null;

            undo = vcr =>
            {
                removeInternal(bg);
                vcr.LinkedVcr.AddActionLast(redo);
            };

            redo = vcr =>
            {
                addInternal(bg);
                vcr.LinkedVcr.AddActionLast(undo);
            };

            // The redo action runs at once, so the background is added right away and its undo is
            // queued.
            redo(game.Vcr.LinkedVcr);
        }
        public void AddRange(IEnumerable<Background> range)
        {
            foreach (Background bg in range) this.Add(bg);
        }
        public bool Remove(Background bg)
        {
            bool ret = false;
            VcrAction undo = null, redo = null;

            undo = vcr =>
            {
                addInternal(bg);
                vcr.LinkedVcr.AddActionLast(redo);
            };

            redo = vcr =>
            {
                // ret is captured by the closure. Only this first, immediate run can affect the
                // value returned below; later replays change ret after the method has already
                // returned.
                ret = removeInternal(bg);
                vcr.LinkedVcr.AddActionLast(undo);
            };

            redo(game.Vcr.LinkedVcr);
            return ret;
        }
        public void Refresh(Background bg)
        {
            // Uses the background's current level, which may not be the submanager holding it
            // until the next Update has moved it.
            managers[bg.ParallaxLevel].Refresh(bg);
        }

        public IEnumerator<Background> GetEnumerator()
        {
            for (int i = managers.Length - 1; i >= 0; --i)
                foreach (Background bg in managers[i])
                    yield return bg;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        public int Count
        {
            get
            {
                int count = 0;
                foreach (BackgroundSubmanager manager in managers)
                    count += manager.Count;

                return count;
            }
        }
        public bool Contains(Background bg)
        {
            return managers[bg.ParallaxLevel].Contains(bg);
        }

        public Background[] FindAt(IShape pos)
        {
            List<Background> ret = new List<Background>();
            // Results are appended level by level, starting at level 0.
            foreach (BackgroundSubmanager manager in managers)
                ret.AddRange(manager.FindAt(pos));

            return ret.ToArray();
        }
        public Background[] FindWithin(IShape area)
        {
            List<Background> ret = new List<Background>();
            foreach (BackgroundSubmanager manager in managers)
                ret.AddRange(manager.FindWithin(area));

            return ret.ToArray();
        }
        public Background[] FindContains(IShape area)
        {
            List<Background> ret = new List<Background>();
            foreach (BackgroundSubmanager manager in managers)
                ret.AddRange(manager.FindContains(area));

            return ret.ToArray();
        }
        public Background[] FindIntersectsWith(IShape area)
        {
            List<Background> ret = new List<Background>();
            foreach (BackgroundSubmanager manager in managers)
                ret.AddRange(manager.FindIntersectsWith(area));

            return ret.ToArray();
        }

        public Background[] ToArray()
        {
            Background[] ret = new Background[this.Count];
            int i = 0;
            foreach (BackgroundSubmanager manager in managers)
            {
                // Each submanager's backgrounds go right after the previous one's, so the array
                // runs from level 0 upward, the reverse of enumeration order.
                manager.CopyTo(ret, i);
                i += manager.Count;
            }
            return ret;
        }

        void addInternal(Background bg)
        {
            managers[bg.ParallaxLevel].Add(bg);
        }
        bool removeInternal(Background bg)
        {
            return managers[bg.ParallaxLevel].Remove(bg);
        }
    }
}
