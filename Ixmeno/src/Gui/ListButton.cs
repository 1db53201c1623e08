/*
 * Button for list drop-downs that draws a selected item as pressed and draws hover like the idle
 * state. Its draw override picks a control appearance and a picture from the Disabled state and
 * the Selected flag, then draws the text with Button's per-state renderer.
 */
using Ixmeno;
using Ixmeno.Input;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using DorsaTor;
using Ixmeno.Audio;
using Ixmeno.Time;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A button that is made to be placed in an ListDropDown with the
    /// ISelector.
    /// </summary>
    public class ListButton : SelectableButton
    {
        public ListButton(Display dis, ButtonSettings settings)
            : base(dis, settings)
        {
            // Centered drawing is set once here. Nothing else in this class changes it.
            DrawFlags = DrawFlags.Center;
        }

        private GuiAppearanceSettings getCurAppearance()
        {
            State state = getState();
            // Disabled takes priority over selection, so a selected item that is disabled still
            // looks disabled.
            if (state == State.Disabled)
            {
                return Settings.ControlSettings.StateDisabledAppearance;
            }
            // A selected item uses the Down appearance, so it looks pressed.
            if (Selected)
            {
                return Settings.ControlSettings.StateDownAppearance;
            }
            return base.getCurAppearance();
        }

        private IPicture getCurPicture()
        {
            State state = getState();
            if (state == State.Disabled)
            {
                return StateDisabledPicture;
            }
            if (Selected)
            {
                return StateDownPicture;
            }
            else
            {
                // Unselected items always show the None picture. The Over and Down pictures are
                // never used here.
                return StateNonePicture;
            }
        }

        protected override void draw(Vector scale, IntRect pos, IntRect innerPos,
            Display dis, Clock clock)
        {
            // Uses the draw overload that takes an appearance and a picture, and not Button.draw,
            // so that the selection-based look is what gets drawn.
            draw(scale, pos, innerPos, dis, getCurAppearance(), getCurPicture());
            drawText(scale, pos, innerPos, dis);
        }
    }
}
