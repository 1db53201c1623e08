/*
 * Gives every application state a do-nothing base. Each IState method is implemented explicitly
 * and passes its arguments straight to a protected virtual hook, so a subclass overrides only the
 * lowercase hooks it needs. Every hook is empty except requestExit, which passes the exit request
 * up through requestParentExit and lets the parent decide on cancel. The default hooks ignore the
 * parent invokers handed to activate, deactivate, input, draw and update; an override chooses
 * whether to call them.
 */
using Ixmeno.Input;
using Ixmeno.Cursors;
using Ixmeno.Graphics;
using Ixmeno.Time;
using Ixmeno.Audio;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Gui;

namespace Ixmeno.Application
{
    public class State : IState
    {
        void IState.Initialize(Controller con)
        {
            this.initialize(con);
        }

        void IState.Uninitialize(Controller con)
        {
            this.uninitialize(con);
        }

        void IState.Activate(Controller con, StateMethodInvoker activateParent)
        {
            this.activate(con, activateParent);
        }

        void IState.Deactivate(Controller con, StateMethodInvoker deactivateParent)
        {
            this.deactivate(con, deactivateParent);
        }

        void IState.Recalc(Controller con)
        {
            this.recalc(con);
        }

        void IState.BeginFrame(Controller con)
        {
            this.beginFrame(con);
        }

        void IState.Input(Controller con, StateMethodInvoker inputParent)
        {
            this.input(con, inputParent);
        }

        void IState.Draw(Controller con, StateMethodInvoker drawParent)
        {
            this.draw(con, drawParent);
        }

        void IState.Update(Controller con, StateMethodInvoker updateParent)
        {
            this.update(con, updateParent);
        }

        void IState.EndFrame(Controller con)
        {
            this.endFrame(con);
        }

        void IState.RequestExit(Controller con, ref bool cancel,
            RequestExitInvoker requestParentExit)
        {
            this.requestExit(con, ref cancel, requestParentExit);
        }



        /// <summary>
        /// The hooks below do nothing by default, so a subclass such as GuiMaster can call the base
        /// version first and then add its own work.
        /// </summary>
        protected virtual void initialize(Controller con)
        {
        }

        protected virtual void uninitialize(Controller con)
        {
        }

        protected virtual void activate(Controller con, StateMethodInvoker activateParent)
        {
        }

        protected virtual void deactivate(Controller con, StateMethodInvoker deactivateParent)
        {
        }

        protected virtual void recalc(Controller con)
        {
        }

        protected virtual void beginFrame(Controller con)
        {
        }

        protected virtual void input(Controller con, StateMethodInvoker inputParent)
        {
        }

        protected virtual void draw(Controller con, StateMethodInvoker drawParent)
        {
        }

        protected virtual void update(Controller con, StateMethodInvoker updateParent)
        {
        }

        protected virtual void endFrame(Controller con)
        {
        }

        /// <summary>
        /// By default the decision goes to the parent. Because cancel is passed by reference,
        /// whatever the parent invoker writes to it is what the caller gets back. An override that
        /// does not call requestParentExit decides on its own.
        /// </summary>
        protected virtual void requestExit(Controller con, ref bool cancel,
            RequestExitInvoker requestParentExit)
        {
            requestParentExit(ref cancel);
        }

    } // class State : IState

} // namespace Ixmeno.Application
