/*
 * Holds a fixed sequence of pictures shown one after another, each for a set number of time units,
 * and maps an elapsed time to the frame to show. GetPictureFromTime indexes the frames with
 * GetFrameFromTime, which divides the time by the interval and wraps the result by the frame
 * count.
 */
using System.Collections.Generic; using System; using System.Linq;
using Ixmeno.Serialization;
using Ixmeno.Graphics;

namespace Ixmeno.Animation
{
    /// <summary>
    /// An efficient way to store a related series of pictures.  Grants framerate independence.
    /// </summary>
    [AutoSerializable, DeserializeOnce]
    public class AnimatedPicture : IEnumerable<Picture>
    {
        [Alias("Frames"), Serial]
        private Picture[] frames;
        [Alias("Interval"), Serial]
        private int interval;

        public AnimatedPicture(Picture[] frames, int interval) { this.frames = frames; this.interval = interval; }

        public void SetFrames(Picture[] frames) { this.frames = (Picture[])frames.Clone(); }

        public Picture[] GetFrames() { return (Picture[])frames.Clone(); }

        public int GetFrameFromTime(int time)
        {
            if (frames.Length == 1) return 0;
            // Example: with interval 100 and 4 frames, time 950 gives 9 % 4 = frame 1. A single
            // frame returns before this division, so its interval may be zero.
            return (time / interval) % frames.Length;
        }

        public Picture GetPictureFromTime(int time)
        {
            return frames[GetFrameFromTime(time)];
        }

        public IEnumerator<Picture> GetEnumerator() { foreach (var frame in frames) yield return frame; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public int FrameCount { get { return frames.Length; } }

        public int Interval { get { return interval; } set { interval = value; } }

        public Picture this[int index] { get { return frames[index]; } set { frames[index] = value; } }
    }
}
