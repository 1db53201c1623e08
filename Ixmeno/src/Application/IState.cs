namespace Ixmeno.Application
{
    /// <summary>Runs the same state method on the state below.</summary>
    public delegate void StateMethodInvoker();

    /// <summary>Asks the state below whether to cancel an exit.</summary>
    public delegate void RequestExitInvoker(ref bool cancel);

    /// <summary>
    /// A state on the Controller's stack. The methods with an invoker are called on the top state;
    /// the invoker runs the same method on the state below it.
    /// </summary>
    public interface IState
    {
        /// <summary>Called when the state enters the stack.</summary>
        void Initialize(Controller con);
        /// <summary>Called when the state leaves the stack.</summary>
        void Uninitialize(Controller con);
        /// <remarks />
        void Activate(Controller con, StateMethodInvoker activateParent);
        /// <remarks />
        void Deactivate(Controller con, StateMethodInvoker deactivateParent);
        /// <summary>Called on every state when the display mode changes.</summary>
        void Recalc(Controller con);
        /// <remarks />
        void BeginFrame(Controller con);
        /// <remarks />
        void Input(Controller con, StateMethodInvoker inputParent);
        /// <remarks />
        void Draw(Controller con, StateMethodInvoker drawParent);
        /// <remarks />
        void Update(Controller con, StateMethodInvoker updateParent);
        /// <remarks />
        void EndFrame(Controller con);
        /// <summary>Called when the window is closed; setting cancel keeps the program running.</summary>
        void RequestExit(Controller con, ref bool cancel, RequestExitInvoker requestParentExit);
    }
}
