/*
 * Wraps one audio file for playback through DirectShow's Quartz filter graph: the constructor
 * renders the file once in a temporary graph only to read its duration, then releases that graph.
 * Each play call creates a Win32QuartzSoundInstance bound to this sound and keeps it in a list
 * until removeInstance drops it, and GetInstances and InstanceCount report that list.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Ixmeno;
using QuartzTypeLib;

namespace Ixmeno.Audio
{
    /// <summary>
    /// A <see cref="Win32Sound"/> that uses Quartz from DirectShow to play sounds.
    /// </summary>
    public class Win32QuartzSound : Win32Sound
    {
        private Win32Squawker squawker;
        private int length;

        private List<Win32QuartzSoundInstance> instances = new List<Win32QuartzSoundInstance>();

        internal Win32QuartzSound(Win32Squawker squawker, AbsolutePath filepath) : base(filepath)
        {
            this.squawker = squawker;

            //figure out the length of the file
            FilgraphManagerClass manager = new FilgraphManagerClass();
            manager.RenderFile((string)filepath);
            // Duration is in seconds, so a 2.5 second file gives 2500; the int cast truncates any
            // fraction of a millisecond.
            length = (int)(manager.Duration * 1000);
            // Releasing the runtime wrapper frees the graph's COM object now rather than whenever
            // the garbage collector finalizes the wrapper.
            if (Marshal.IsComObject(manager)) Marshal.ReleaseComObject(manager);
        }

        ~Win32QuartzSound()
        {
            Dispose();
        }

        public override void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public override SoundInstance[] GetInstances()
        {
            return instances.ToArray();
        }

        public override int InstanceCount
        {
            get { return instances.Count; }
        }

        public override Squawker Squawker
        {
            get { return squawker; }
        }

        public override int Length
        {
            get { return length; }
        }

        internal override Win32SoundInstance play(double volume, double speed, bool loop)
        {
            Win32QuartzSoundInstance instance = new Win32QuartzSoundInstance(this, volume, speed, loop);
            instances.Add(instance);
            return instance;
        }

        internal override void removeInstance(Win32SoundInstance instance)
        {
            // The cast throws InvalidCastException for any other Win32SoundInstance type; an
            // instance that is not in the list is ignored.
            instances.Remove((Win32QuartzSoundInstance)instance);
        }
    }
}
