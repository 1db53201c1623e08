/*
 * Wraps an EventHandler in WeakDelegate, forwarding Invoke to the base invoke, and converts
 * implicitly to an EventHandler bound to Invoke.
 */
using System;

namespace Ixmeno.Weak
{
    public class WeakEventHandler : WeakDelegate
    {
        public WeakEventHandler(EventHandler eh)
            : base(eh) { }

        public void Invoke(object sender, EventArgs e)
        {
            this.invoke(sender, e);
        }

        public static implicit operator EventHandler(WeakEventHandler weh)
        {
            return new EventHandler(weh.Invoke);
        }
    }
}
