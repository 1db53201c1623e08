/*
 * Plays a list of effects one after another through a Squawker, wrapping from the last effect to
 * the first until stopped. Play starts the sound on a new thread. The starting flag covers the gap
 * before curInstance is set, and Stop, Pause, Resume, Volume and Speed busy-wait until it clears.
 * When a sound finishes, onFinished advances curIndex and calls Play again. curEffect caches the
 * effect being played, so list edits made during playback do not change it.
 */
using System;
using System.Collections.Generic;

using Ixmeno.Animation;
using DorsaTor;

namespace Ixmeno.Audio
{
    public class PlayList : List<IEffect>
    {
        private Squawker squawker;
        private int curIndex;
        private IEffect curEffect;
        private SoundInstance curInstance;
        private Boolean starting = false;

        private Double volume = 1.0;
        private Double speed = 1.0;

        public PlayList(Squawker squawker)
        {
            this.squawker = squawker;
        }

        public PlayList(Squawker squawker, IEnumerable<Sound> sounds)
        {
            this.squawker = squawker;

            foreach (Sound s in sounds)
                this.Add(s);
        }

        public PlayList(Squawker squawker, IEnumerable<IEffect> effects)
            : base(effects)
        {
            this.squawker = squawker;
        }

        /// <summary>
        /// Rebuilds the list by inserting each effect at a random position among those already
        /// placed. curIndex is left as it is, so it may now name a different effect.
        /// </summary>
        public void Randomize(Rand rand)
        {
            List<IEffect> newList = new List<IEffect>(this);
            Int32 rinx;
            base.Clear();
            foreach (IEffect e in newList)
            {
                rinx = rand.PickInt32(0, this.Count);
                this.Insert(rinx, e);
            }
        }

        public void Play()
        {
            if (this.IsPlaying)
                throw new InvalidOperationException("This PlayList is already playing sounds.");

            IEffect effect = this.getCurrentEffect();
            if (effect == null)
                throw new InvalidOperationException("There are no sound effects to play.");

            // Captures the effect chosen before the thread starts. The finished handler is
            // attached right after the sound begins, and then starting is cleared.
            System.Threading.ThreadStart ts = delegate
            {
                this.curInstance = this.squawker.Play(effect.Sound, effect.Volume * this.volume, effect.Speed * this.speed, false);
                this.curInstance.Finished += this.onFinished;
                this.starting = false;
            };
            System.Threading.Thread t = new System.Threading.Thread(ts);
            // Set before Start so that IsPlaying is already true when Play returns.
            this.starting = true;
            t.Start();
        }

        public void Play(Int32 index)
        {
            if (index < 0 | index >= this.Count)
                throw new ArgumentOutOfRangeException("The specified index is out of range.");
            this.curIndex = index;
            this.Play();
        }

        public void GotoNext()
        {
            // Goes through the CurrentEffectIndex setter, which stops and restarts playback. With
            // one effect the index is unchanged and nothing happens. An empty list makes the
            // modulo divide by zero. For GotoPrevious with Count 3 and index 0: (0 - 1 + 3) % 3 =
            // 2.
            this.CurrentEffectIndex = (this.CurrentEffectIndex + 1) % this.Count;
        }

        public void GotoPrevious()
        {
            this.CurrentEffectIndex = (this.CurrentEffectIndex - 1 + this.Count) % this.Count;
        }

        public void Reset()
        {
            this.CurrentEffectIndex = 0;
        }

        public void Stop()
        {
            if (!this.IsPlaying)
                throw new InvalidOperationException("This PlayList is not playing any sounds.");
            while (this.starting) ;
            if (!this.curInstance.IsStopped)
                this.curInstance.Stop();
            // Detaching onFinished and clearing curInstance stops the chain of automatic advances
            // and makes IsPlaying false.
            this.curInstance.Finished -= this.onFinished;
            this.curInstance = null;
        }

        public void Pause()
        {
            if (!this.IsPlaying)
                throw new InvalidOperationException("This PlayList is not playing any sounds and thus may not be paused.");
            else if (this.IsPaused)
                throw new InvalidOperationException("This PlayList is already paused.");
            while (this.starting) ;
            this.curInstance.Pause();
        }

        public void Resume()
        {
            if (!this.IsPaused)
                throw new InvalidOperationException("This PlayList is already playing.");
            while (this.starting) ;
            this.curInstance.Resume();
        }

        public Boolean IsPlaying
        {
            get { return this.curInstance != null || this.starting; }
        }

        public Boolean IsPaused
        {
            get
            {
                // During the starting window curInstance is still null, and nothing is paused yet.
                return this.curInstance != null && this.curInstance.IsPaused;
            }
            set
            {
                if (value && !this.IsPaused)
                    this.Pause();
                else if (!value && this.IsPaused)
                    this.Resume();
            }
        }

        public IEffect CurrentEffect
        {
            get { return this.getCurrentEffect(); }
        }

        public Int32 CurrentEffectIndex
        {
            get
            {
                return this.curIndex;
            }
            set
            {
                // Any new index starts playback, even when the list was idle before. Setting the
                // current index again does nothing.
                if (value != this.curIndex)
                {
                    if (this.IsPlaying)
                        this.Stop();
                    this.Play(value);
                }
            }
        }

        public Double Volume
        {
            get { return this.volume; }
            set
            {
                this.volume = value;
                if (this.curInstance != null)
                {
                    while (this.starting) ;
                    // The effective level is the effect's own volume times the list volume, for
                    // example 0.5 × 0.8 = 0.4. With no live instance the new value is stored and
                    // used by the next Play.
                    this.curInstance.Volume = this.curEffect.Volume * this.volume;
                }
            }
        }

        public Double Speed
        {
            get { return this.speed; }
            set
            {
                this.speed = value;
                if (this.curInstance != null)
                {
                    while (this.starting) ;
                    // Speed multiplies the same way as Volume.
                    this.curInstance.Speed = this.curEffect.Speed * this.speed;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty list. It throws if curIndex falls outside the list, for
        /// example after items are removed. While playing it returns the cached effect; otherwise
        /// it re-reads the list at curIndex.
        /// </summary>
        private IEffect getCurrentEffect()
        {
            if (this.Count > 0)
            {
                if (this.curIndex < 0 || this.curIndex >= this.Count)
                    throw new ArgumentOutOfRangeException("Current index is out of range: " + this.curIndex);
                else if (this.curEffect == null || !this.IsPlaying)
                    this.curEffect = this[this.curIndex];
                return this.curEffect;
            }
            else return null;
        }

        /// <summary>
        /// Runs on whichever thread raises Finished. Example: with Count 3 and curIndex 2, the next
        /// index wraps to 0.
        /// </summary>
        private void onFinished(Object sender, EventArgs e)
        {
            this.curInstance = null;
            this.curEffect = null;
            this.curIndex = (this.curIndex + 1) % this.Count;
            this.Play();
        }
    }
}
