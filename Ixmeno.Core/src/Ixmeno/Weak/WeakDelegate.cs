using System;
using System.Reflection;

namespace Ixmeno.Weak
{
    public abstract class WeakDelegate
    {
        private WeakReference target;
        private MethodInfo method;

        protected WeakDelegate(Delegate d)
        {
            // Only the target is held weakly, so this wrapper does not keep the target object
            // alive. A static method has no target and stays alive.
            target = new WeakReference(d.Target);
            method = d.Method;
        }

        public bool IsAlive
        {
            get { return method.IsStatic || target.IsAlive; }
        }

        /// <summary>
        /// Returns null when the target has been collected, and the method is then not called.
        /// Callers cannot tell that apart from a method that returned null.
        /// </summary>
        protected object invoke(params object[] args)
        {
            object o = target.Target;
            if (o != null || method.IsStatic)
            {
                return method.Invoke(o, args);
            }
            else
            {
                return null;
            }
        }
    }
}
