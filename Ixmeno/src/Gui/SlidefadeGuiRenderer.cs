/*
 * A GUI renderer that slides each newly shown element in from an offset and fades it in, starting
 * at a slightly random time. The position and color hooks look up a start time for each element
 * and record it the first time the element is drawn. At the end of each display frame, elements
 * that were not drawn in that frame are forgotten, so they animate again when they reappear. Reset
 * forgets every element at once.
 */
using System; using System.Linq; using System.Collections.Generic;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Time;
using DorsaTor;

namespace Ixmeno.Gui
{
    public class SlidefadeGuiRenderer : BasicGuiRenderer
    {
        Clock clock;

        Vector slideOffset;
        int slideDuration;
        int fadeDuration;
        int timeVariance;

        private Dictionary<IGui, GuiInfo> renderedGuis = new Dictionary<IGui, GuiInfo>();
        private Dictionary<IGui, object> renderedThisFrame = new Dictionary<IGui, object>();

        public SlidefadeGuiRenderer(Display dis, Clock clock, Vector slideOffset, int slideDuration, int fadeDuration, int timeVariance)
        {
            this.clock = clock;

            this.slideOffset = slideOffset;
            this.slideDuration = slideDuration;
            this.fadeDuration = fadeDuration;
            this.timeVariance = timeVariance;

            dis.FrameEnding += onFrameEnding;
        }

        public void Reset() { renderedGuis.Clear(); }

        protected override IntRect getPosition(IntRect pos, IGui gui) { return new IntRect((System.Drawing.Point)getLoc(pos.Location, gui), pos.Size); }
        private Vector getLoc(Vector loc, IGui gui)
        {
            GuiInfo info = getGuiInfo(gui);
            if (clock.Time < info.StartTime + slideDuration)
            {
                Vector startLoc = loc + slideOffset;
                float animProgress = (float)(clock.Time - info.StartTime) / (float)slideDuration;
                // Moves linearly from loc + slideOffset to loc. Example: with slideDuration 200, a
                // start of 1000 and a time of 1050, progress is 0.25, so three quarters of the
                // offset remains.
                return startLoc * (1f - animProgress) + loc * animProgress;
            }

            return loc;
        }

        protected override IntColor getColor(IntColor color, IGui gui)
        {
            GuiInfo info = getGuiInfo(gui);

            if (clock.Time < info.StartTime + fadeDuration)
            {
                float fade = (float)(clock.Time - info.StartTime) / (float)fadeDuration;
                // The start time can lie up to timeVariance ahead of the clock, which makes fade
                // negative, so it is clamped to the 0–1 range.
                if (fade < 0)
                    fade = 0;
                else if (fade > 1)
                    fade = 1;

                // Only the alpha component follows the fade; the color components stay at 255.
                IntColor fadeColor = new IntColor((byte)(fade * 255), 255, 255, 255);

                return color * fadeColor;
            }
            return color;
        }

        private GuiInfo getGuiInfo(IGui gui)
        {
            // Marks the element as drawn so that onFrameEnding keeps its entry.
            if (!renderedThisFrame.ContainsKey(gui)) renderedThisFrame.Add(gui, null);

            GuiInfo guiInfo;
            if (renderedGuis.ContainsKey(gui))
                guiInfo = renderedGuis[gui];
            else
            {
                // Shifts the start by a random amount between -timeVariance and timeVariance.
                guiInfo = new GuiInfo(clock.Time + Rand.Default.PickInt32(-timeVariance, timeVariance));
                renderedGuis.Add(gui, guiInfo);
            }
            return guiInfo;
        }

        private void onFrameEnding(object sender, EventArgs e)
        {
            //Remove any previously rendered gui from the dictionary that was not rendered this frame
            List<IGui> temp = new List<IGui>();
            // Removals are collected first because the dictionary cannot be changed while its keys
            // are being enumerated.
            foreach (var gui in renderedGuis.Keys) if (!renderedThisFrame.ContainsKey(gui)) temp.Add(gui);
            foreach (var kill in temp) renderedGuis.Remove(kill);

            //Clear out the previously rendered this frame
            renderedThisFrame.Clear();
        }

        private struct GuiInfo { public int StartTime; public GuiInfo(int startTime) { StartTime = startTime; } }
    }
}
