using System;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Serialization;
using System.Drawing;
using Ixmeno.Time;
using DorsaTor;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A selectable button that draws a check picture on one side of its inner area and keeps the
    /// text out of that space.
    /// </summary>
    public class CheckButton : SelectableButton
    {
        private CheckButtonSettings settings;
        private CheckPosition checkPosition;

        public event EventHandler<PropertyChangedEventArgs> CheckPositionChanged;

        /// <summary>
        /// Constructor that takes a Settings object
        /// </summary>
        public CheckButton(Display dis, CheckButtonSettings settings)
            : base(dis, settings.ButtonSettings)
        {
            this.settings = settings;
        }
        /// <summary>
        /// Pictures for each mouse state, one set for selected and one for deselected. All of them
        /// are expected to be set, since a null is drawn as-is.
        /// </summary>
        [AutoSerializable]
        [DeserializeOnce]
        public class CheckButtonSettings
        {

            /// <summary>
            /// Settings for the normal button
            /// </summary>
            [Serial]
            public Button.ButtonSettings ButtonSettings;

            /// <summary>
            /// The size of the check picture
            /// </summary>
            [Serial]
            public Size CheckSize;

            /// <summary>
            /// The picture to draw the button when the mouse is not over it, and the check is selected
            /// </summary>
            [Serial]
            public Picture StateNoneSelectedPicture;

            /// <summary>
            /// The picture to draw the button when the mouse is over it, and the check is selected
            /// </summary>
            [Serial]
            public Picture StateOverSelectedPicture;

            /// <summary>
            /// The picture to draw the button when it is being pressed, and the check is selected
            /// </summary>
            [Serial]
            public Picture StateDownSelectedPicture;

            /// <summary>
            /// The picture to draw the button when it is disabled, and the check is selected
            /// </summary>
            [Serial]
            public Picture StateDisabledSelectedPicture;

            /// <summary>
            /// The picture to draw the button when the mouse is not over it, and the check is not selected
            /// </summary>
            [Serial]
            public Picture StateNoneDeselectedPicture;

            /// <summary>
            /// The picture to draw the button when the mouse is over it, and the check is not selected
            /// </summary>
            [Serial]
            public Picture StateOverDeselectedPicture;

            /// <summary>
            /// The picture to draw the button when it is being pressed, and the check is not selected
            /// </summary>
            [Serial]
            public Picture StateDownDeselectedPicture;

            /// <summary>
            /// The picture to draw the button when it is disabled, and the check is not selected
            /// </summary>
            [Serial]
            public Picture StateDisabledDeselectedPicture;
        }
        [Serial]
        [Optional]
        public CheckPosition CheckPosition { get { return checkPosition; } set { setCheckPosition(value, PropertyChangedSource.API); } }
        [Serial]
        public CheckButtonSettings Settings { get { return settings; } }
        /// <summary>
        /// The base is drawn first, so the check is painted over the button.
        /// </summary>
        protected override void draw(Vector scale, IntRect pos, IntRect innerPos, Display dis, Clock clock)
        {
            base.draw(scale, pos, innerPos, dis, clock);
            drawCheckbox(scale, pos, innerPos, dis);
        }
        protected virtual void drawCheckbox(Vector scale, IntRect pos, IntRect innerPos, Display dis)
        {
            drawCheckbox(dis, getCurCheckboxPicture(), getCurCheckboxPos(scale, innerPos));
        }
        protected virtual void drawCheckbox(Display dis, Picture pic, IntRect pos)
        {
            drawTile(dis, pos, pic);
        }
        /// <summary>
        /// Selection chooses the picture set and the mouse state chooses the entry. Any other state
        /// throws.
        /// </summary>
        private Picture getCurCheckboxPicture()
        {
            State state = getState();
            if (Selected)
                switch (state)
                {
                    case State.None: return settings.StateNoneSelectedPicture;
                    case State.Over: return settings.StateOverSelectedPicture;
                    case State.Down: return settings.StateDownSelectedPicture;
                    case State.Disabled: return settings.StateDisabledSelectedPicture;
                    default: throw new NotImplementedException("Unknown state '" + state + "'.");
                }
            else
                switch (state)
                {
                    case State.None: return settings.StateNoneDeselectedPicture;
                    case State.Over: return settings.StateOverDeselectedPicture;
                    case State.Down: return settings.StateDownDeselectedPicture;
                    case State.Disabled: return settings.StateDisabledDeselectedPicture;
                    default: throw new NotImplementedException("Unknown state '" + state + "'.");
                }
        }
        /// <summary>
        /// The check size is scaled, and the fraction is truncated toward zero. It is centred along
        /// the other axis, and the integer division rounds odd gaps toward the top or left. For
        /// example, an inner height of 31 with a check height of 20 gives a top offset of 5.
        /// </summary>
        protected virtual IntRect getCurCheckboxPos(Vector scale, IntRect innerPos)
        {
            Size checkSize = new Size((int)(settings.CheckSize.Width * scale.X), (int)(settings.CheckSize.Height * scale.Y));
            switch (checkPosition)
            {
                case CheckPosition.Left:
                    return new IntRect(
                        innerPos.Left,
                        innerPos.Top + (innerPos.Height - checkSize.Height) / 2,
                        checkSize.Width,
                        checkSize.Height);
                case CheckPosition.Top:
                    return new IntRect(
                        innerPos.Left + (innerPos.Width - checkSize.Width) / 2,
                        innerPos.Top,
                        checkSize.Width,
                        checkSize.Height);
                case CheckPosition.Right:
                    return new IntRect(
                        innerPos.Right - checkSize.Width,
                        innerPos.Top + (innerPos.Height - checkSize.Height) / 2,
                        checkSize.Width,
                        checkSize.Height);
                case CheckPosition.Bottom:
                    return new IntRect(
                        innerPos.Left + (innerPos.Width - checkSize.Width) / 2,
                        innerPos.Bottom - checkSize.Height,
                        checkSize.Width,
                        checkSize.Height);
                default: throw new NotImplementedException("Unknown check position '" + checkPosition + "'.");
            }
        }
        /// <summary>
        /// Takes the same scaled check size off the matching side, so the text and the check never
        /// overlap.
        /// </summary>
        protected override IntRect getCurTextPos(Vector scale, IntRect innerPos)
        {
            Size checkSize = new Size((int)(settings.CheckSize.Width * scale.X), (int)(settings.CheckSize.Height * scale.Y));
            switch (checkPosition)
            {
                case CheckPosition.Left:
                    return IntRect.FromLTRB(
                        innerPos.Left + checkSize.Width,
                        innerPos.Top,
                        innerPos.Right,
                        innerPos.Bottom);
                case CheckPosition.Top:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top + checkSize.Height,
                        innerPos.Right,
                        innerPos.Bottom);
                case CheckPosition.Right:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top,
                        innerPos.Right - checkSize.Width,
                        innerPos.Bottom);
                case CheckPosition.Bottom:
                    return IntRect.FromLTRB(
                        innerPos.Left,
                        innerPos.Top,
                        innerPos.Right,
                        innerPos.Bottom - checkSize.Height);
                default: throw new NotImplementedException("Unknown check position '" + checkPosition + "'.");
            }
        }
        private void invokeCheckPositionChanged(PropertyChangedSource source)
        {
            if (CheckPositionChanged != null)
                CheckPositionChanged(this, new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// The change event is raised only when the value really changes. Setting the same position
        /// raises nothing.
        /// </summary>
        protected void setCheckPosition(CheckPosition value, PropertyChangedSource source)
        {
            CheckPosition oldValue = checkPosition;
            checkPosition = value;
            if (oldValue != checkPosition)
                invokeCheckPositionChanged(source);
        }
    }
}
