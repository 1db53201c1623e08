/*
 * Keeps the live particles plus a pending list. Update advances each live particle, then disposes
 * and removes those dead at that time. Only after that are the pending particles moved in, so they
 * are first updated on the next call. Draw and enumeration see only the live list.
 */
using System;
using System.Collections.Generic;

using Ixmeno.Graphics;

namespace Ixmeno.Particles
{
    public class ParticleSystem : IDisposable, IEnumerable<Particle>
    {
        private LinkedList<Particle> particles = new LinkedList<Particle>();
        private LinkedList<Particle> delayedParticles = new LinkedList<Particle>();

        public ParticleSystem()
        {
        }

        ~ParticleSystem()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes the particles in both lists but does not clear the lists.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (Particle p in this.particles)
                p.Dispose();
            foreach (Particle p in this.delayedParticles)
                p.Dispose();
            GC.SuppressFinalize(this);
        }

        public void Add(Particle particle)
        {
            this.particles.AddLast(particle);
        }

        /// <summary>
        /// Adding to particles while Update or Draw is enumerating it would make the LinkedList
        /// enumerator throw. This list holds new particles until the end of the next Update.
        /// </summary>
        public void AddDelayed(Particle particle)
        {
            this.delayedParticles.AddLast(particle);
        }

        public virtual void Update(Int32 time, Int32 nextTime)
        {
            // Dead particles are collected first because removing from particles inside its own
            // foreach would invalidate the enumerator.
            LinkedList<Particle> dead = new LinkedList<Particle>();
            foreach (Particle p in this.particles)
            {
                p.Update(time, nextTime);
                if (p.IsDead(time))
                    dead.AddLast(p);
            }
            foreach (Particle p in dead)
            {
                p.Dispose();
                this.particles.Remove(p);
            }

            // Appended after the dead check, so delayed particles are neither updated nor tested
            // for death in this call.
            foreach (Particle p in this.delayedParticles)
                this.particles.AddLast(p);
            this.delayedParticles.Clear();
        }

        public virtual void Draw(Display dis, Int32 time)
        {
            foreach (Particle p in this.particles)
                p.Draw(dis, time);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<Particle> GetEnumerator()
        {
            return this.particles.GetEnumerator();
        }
    }
}
