/*
 * Wraps an event handler in the WeakDelegate base, routes calls through that base's invoke, and
 * converts the wrapper back into ordinary delegate types.
 */
using System;
using System.ComponentModel;
namespace Ixmeno.Weak
{
    public class WeakEventHandler<TEventArgs> : WeakDelegate where TEventArgs : EventArgs
    {
        public WeakEventHandler(EventHandler<TEventArgs> eh)
            : base(eh)
        {
        }

        public void Invoke(object sender, TEventArgs e)
        {
            invoke(sender, e);
        }

        /// <summary>
        /// The returned delegate is bound to this wrapper's Invoke, so every call still passes
        /// through the base class.
        /// </summary>
        public static implicit operator EventHandler<TEventArgs>(WeakEventHandler<TEventArgs> weh)
        {
            return new EventHandler<TEventArgs>(weh.Invoke);
        }
    }

    internal class WeakCancelEventHandler : WeakEventHandler<CancelEventArgs>
    {
        public WeakCancelEventHandler(EventHandler<CancelEventArgs> eh)
            : base(eh)
        {
        }

        /// <summary>
        /// Lets the cancel variant be attached wherever the non-generic CancelEventHandler type is
        /// required.
        /// </summary>
        public static implicit operator CancelEventHandler(WeakCancelEventHandler handler)
        {
            return new CancelEventHandler(handler.Invoke);
        }
    }
}
