/*
 * A state that adds no behavior of its own. Every override only calls the invoker it is given, so
 * activation, input, drawing, updating and exit requests pass straight through to the parent's
 * handling.
 */
using System; using System.Collections.Generic; using System.Text; 
using Ixmeno.Graphics; 

namespace Ixmeno.Application
{
    public class TransparentState : State
    {
        protected override void activate(Controller con, StateMethodInvoker activateParent)
        {
            activateParent();
        }

        protected override void deactivate(Controller con, StateMethodInvoker deactivateParent)
        {
            deactivateParent();
        }

        protected override void input(Controller con, StateMethodInvoker inputParent)
        {
            inputParent();
        }

        protected override void draw(Controller con, StateMethodInvoker drawParent)
        {
            drawParent();
        }

        protected override void update(Controller con, StateMethodInvoker updateParent)
        {
            updateParent();
        }

        protected override void requestExit(Controller con, ref bool cancel, RequestExitInvoker requestParentExit)
        {
            // cancel is passed on by reference, so whatever the parent sets reaches this method's
            // caller.
            requestParentExit(ref cancel);
        }
    }
}
