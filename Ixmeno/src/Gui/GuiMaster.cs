/*
 * Hosts a GUI tree as an application state. It holds one root control plus a list of drop targets
 * drawn above it, and it forwards the state's input and draw hooks to Input and Draw. Both use one
 * scale vector, worked out from ScaleMode, Scale and the display's screen size. positionRoot lays
 * out the root in the matching virtual size on initialize and on recalc. Input visits drop targets
 * from the last added to the first and then the root, while Draw paints the root first and then
 * the drop targets in list order. As a result, the control drawn on top is the first to see input.
 * Each settable property raises its change event only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixmeno.Application;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Cursors;
using Ixmeno.Time;
using Ixmeno.Audio;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Gui
{
    public class GuiMaster : Ixmeno.Application.State, IParent
    {
        ////////////////////////////////////////////////////////////
        // Fields

        // Events
        public event EventHandler<PropertyChangedEventArgs> RootChanged; /* State Chgd */
        public event EventHandler<PropertyChangedEventArgs> ScaleModeChanged; /* State Chgd*/
        public event EventHandler<PropertyChangedEventArgs> ScaleChanged; /* State Chgd*/
        public event EventHandler<PropertyChangedEventArgs> AutoClearChanged; /* State Chgd*/

        // This
        private IGui root; /* State Chgd */
        /// <summary>
        /// Controls shown above the root. AddDropTarget makes this master the Parent of each one.
        /// </summary>
        private List<IGui> dropTargets = new List<IGui>();
        private ScaleMode scaleMode; /* State Chgd */
        /// <summary>
        /// The virtual screen size used by ScaleMode.Scale and ScaleMode.Downscale; ScaleMode.None
        /// ignores it.
        /// </summary>
        private Size scale = new Size(800, 600); /* State Chgd */
        private bool autoClear; /* State Chgd */

        // Resources
        protected readonly Display dis;
        protected readonly Mouse mouse;
        protected readonly Keyboard kb;
        protected readonly Clock clock;
        protected readonly CursorManager cm;
        protected readonly Squawker squawker;
        protected readonly IVolumeController volController;


        ////////////////////////////////////////////////////////////
        // Starter functions

        public GuiMaster(Display dis, Mouse mouse, Keyboard kb, Clock clock,
            CursorManager cm, Squawker squawker, IVolumeController volController)
        {
            this.dis = dis;
            this.mouse = mouse;
            this.kb = kb;
            this.clock = clock;
            this.cm = cm;
            this.squawker = squawker;
            this.volController = volController;
        }

        ////////////////////////////////////////////////////////////
        // Other functions

        public virtual void Input()
        {
            for (int i = dropTargets.Count; i-->0; )
            {
                // Controls get full volume, 1.0, when no volume controller was supplied. The
                // volume is read again for each control, so a change made during the loop is seen
                // by the controls that follow.
                double ctrlVolume = (volController != null) ?
                    volController.Volume : 1.0;
                dropTargets[i].Input(this.getScaleVector(), mouse, kb, clock, cm,
                    squawker, ctrlVolume);
            }

            if (root != null)
            {
                double ctrlVolume = (volController != null) ?
                    volController.Volume : 1.0;
                root.Input(this.getScaleVector(), mouse, kb, clock, cm,
                    squawker, ctrlVolume);
            }
        }

        public virtual void Draw()
        {
            if (autoClear)
            {
                dis.Clear();
            }

            if (root != null)
            {
                // The projection is reset to the default orthogonal one and the view and world
                // transforms to identity, so the root starts from screen pixels before scaling.
                // PushState and PopState restore the caller's display state afterwards.
                dis.PushState();

                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.WorldTransform = Matrix.Identity;

                // The root will auto-handle scaling
                root.Draw(this.getScaleVector(), dis, clock);

                dis.PopState();
            }

            // Drawn after the root and in list order, so the last-added drop target ends up on
            // top.
            if (dropTargets.Count > 0)
            {
                dis.PushState();

                dis.State.ProjectionTransform =
                    dis.DefaultOrthogonalProjection;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.WorldTransform = Matrix.Identity;

                for (int i = 0; i < dropTargets.Count; i++)
                {
                    dropTargets[i].Draw(this.getScaleVector(),
                        dis, clock);
                }

                dis.PopState();
            }
        }

        public void Recalc(Display dis)
        {
            this.positionRoot(dis);
        }

        public IGui Root
        {
            get
            {
                return root;
            }
            set
            {
                this.setRoot(value, PropertyChangedSource.API);
            }
        }

        public List<IGui> DropTargets
        {
            get
            {
                return dropTargets;
            }
        }

        public void AddDropTarget(IGui gui)
        {
            // DropTargets returns this live list, so anything added to it directly skips this
            // Parent assignment.
            gui.Parent = this;
            dropTargets.Add(gui);
        }

        [Serialization.Optional]
        [Serialization.Serial]
        public ScaleMode ScaleMode
        {
            get
            {
                return scaleMode;
            }
            set
            {
                this.setScaleMode(value, PropertyChangedSource.API);
            }
        }

        [Serialization.Serial]
        [Serialization.Optional]
        public Size Scale
        {
            get
            {
                return scale;
            }
            set
            {
                this.setScale(value, PropertyChangedSource.API);
            }
        }

        public bool AutoClear
        {
            get
            {
                return autoClear;
            }
            set
            {
                this.setAutoClear(value, PropertyChangedSource.API);
            }
        }

        /// <summary>
        /// Children of the master are placed from the screen origin.
        /// </summary>
        Point IParent.ChildOffset
        {
            get
            {
                return new Point(0, 0);
            }
        }

        State IParent.ClientState
        {
            get
            {
                // Reports Down while the left mouse button is held and Over otherwise.
                if (mouse.ButtonIsDown(MouseButton.Left))
                {
                    return State.Down;
                }
                else
                {
                    return State.Over;
                }
            }
        }

        bool IParent.CheckChildReacted(IGui stop)
        {
            return this.checkChildReacted(stop);
        }



        protected override void initialize(Controller con)
        {
            base.initialize(con);
            this.positionRoot(con.Display);
        }

        protected override void recalc(Controller con)
        {
            base.recalc(con);
            this.positionRoot(con.Display);
        }

        /// <summary>
        /// Lays out the root in the virtual size that matches ScaleMode. A root that is not
        /// IArrangeable is left as it is.
        /// </summary>
        protected void positionRoot(Display dis)
        {
            if (Root is IArrangeable)
            {
                Size sz;

                switch (this.ScaleMode)
                {
                    case ScaleMode.None:
                        sz = dis.ScreenSize;
                        break;

                    case ScaleMode.Scale:
                        sz = this.Scale;
                        break;

                    // Takes the larger of screen and Scale on each axis. Example: a 640x480 screen
                    // with Scale 800x600 gives 800x600, which getScaleVector then shrinks by 0.8;
                    // a 1024x768 screen gives 1024x768 at factor 1.
                    case ScaleMode.Downscale:
                        int x = ((dis.ScreenSize.Width >= this.Scale.Width) ?
                            dis.ScreenSize.Width : this.Scale.Width);
                        int y = ((dis.ScreenSize.Height >= this.Scale.Height) ?
                            dis.ScreenSize.Height : this.Scale.Height);
                        sz = new Size(x, y);
                        break;

                    default:
                        throw new NotImplementedException("Unknown " +
                            "scale mode '" + this.ScaleMode + "'.");
                }

                ((IArrangeable)Root).DoPosition(new IntRect(
                    new Point(0, 0), sz));
            }
        }

        protected virtual bool checkChildReacted(IGui stop)
        {
            // Searches the drop targets from the topmost down. Reaching stop first returns false,
            // because only controls above stop count. The root lies below every drop target, so it
            // is checked last, and not at all when it is stop.
            for (int i = dropTargets.Count; i-- > 0; )
            {
                if (dropTargets[i] == stop)
                {
                    return false;
                }
                if (dropTargets[i].Reacted)
                {
                    return true;
                }
            }

            if (stop == root || root == null)
            {
                return false;
            }

            return root.Reacted;
        }

        protected override void input(Controller con, StateMethodInvoker inputParent)
        {
            // inputParent and drawParent are not called here; only this master's own Input and
            // Draw run.
            this.Input();
        }

        protected override void draw(Controller con, StateMethodInvoker drawParent)
        {
            this.Draw();
        }

        /// <summary>
        /// Gives the factor from virtual to screen pixels. In Scale mode, a 1600x1200 screen with
        /// Scale 800x600 gives (2.0, 2.0). Downscale only ever shrinks: on any axis where the
        /// screen is at least as large as Scale, the factor stays 1.0.
        /// </summary>
        protected Vector getScaleVector()
        {
            switch (scaleMode)
            {
                case ScaleMode.None:
                    return new Vector(1.0, 1.0);

                case ScaleMode.Scale:
                    return new Vector(
                        ((float)dis.ScreenSize.Width / (float)scale.Width),
                        ((float)dis.ScreenSize.Height / (float)scale.Height));

                case ScaleMode.Downscale:
                    float x = (dis.ScreenSize.Width < scale.Width) ?
                        ((float)dis.ScreenSize.Width / (float)scale.Width) : 1.0f;
                    float y = (dis.ScreenSize.Height < scale.Height) ?
                        ((float)dis.ScreenSize.Height / (float)scale.Height) : 1.0f;
                    return new Vector(x, y);

                default:
                    throw new NotImplementedException("Unknown scale mode '" +
                        scaleMode + "'.");
            }
        }

        private void invokeRootChanged(PropertyChangedSource source)
        {
            if (RootChanged != null)
            {
                RootChanged(this, new PropertyChangedEventArgs(
                    source));
            }
        }

        private void invokeScaleModeChanged(PropertyChangedSource source)
        {
            if (ScaleModeChanged != null)
            {
                ScaleModeChanged(this, new PropertyChangedEventArgs(
                    source));
            }
        }

        private void invokeScaleChanged(PropertyChangedSource source)
        {
            if (ScaleChanged != null)
            {
                ScaleChanged(this, new PropertyChangedEventArgs(
                    source));
            }
        }

        private void invokeAutoClearChanged(PropertyChangedSource source)
        {
            if (AutoClearChanged != null)
            {
                AutoClearChanged(this,
                    new PropertyChangedEventArgs(source));
            }
        }

        protected void setRoot(IGui value, PropertyChangedSource source)
        {
            // The old root is detached before the new one is attached. Assigning the current root
            // again therefore detaches and reattaches it, but raises no RootChanged.
            if (root != null)
            {
                root.Parent = null;
            }

            IGui old = root;
            root = value;
            if (root != null)
            {
                root.Parent = this;
            }

            if (old != root)
            {
                this.invokeRootChanged(source);
            }
        }

        protected void setScaleMode(ScaleMode value, PropertyChangedSource source)
        {
            // The setters below share one pattern: store the value, then raise the event only when
            // old and new differ, passing source on to listeners unchanged.
            ScaleMode old = scaleMode;
            scaleMode = value;

            if (old != scaleMode)
            {
                this.invokeScaleModeChanged(source);
            }
        }

        protected void setScale(Size value, PropertyChangedSource source)
        {
            Size old = scale;
            scale = value;

            if (old != scale)
            {
                this.invokeScaleChanged(source);
            }
        }
        protected void setAutoClear(bool value, PropertyChangedSource source)
        {
            bool old = autoClear;
            autoClear = value;

            if (old != autoClear)
            {
                this.invokeAutoClearChanged(source);
            }
        }

    } // class GuiMaster : State, IParent

} // namespace Ixmeno.Gui
