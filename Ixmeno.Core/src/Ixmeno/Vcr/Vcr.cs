/*
 * Holds a bounded, double-ended list of VcrAction objects. Actions can be added at either end, and
 * once the count passes MaxActions, entries are trimmed from the opposite end. DoFirstAction and
 * DoLastAction remove an action, invoke it with this Vcr, and then raise the matching event. While
 * the suppression counter is above zero, adds are ignored. The public constructor also creates a
 * partner Vcr whose LinkedVcr points back to this one.
 */
using System;
using System.Collections.Generic;

namespace Ixmeno.Vcr
{
    public class Vcr : IEnumerable<VcrAction>
    {
        public event EventHandler<EventArgs> FirstActionPerformed;
        public event EventHandler<EventArgs> LastActionPerformed;

        LinkedList<VcrAction> actions = new LinkedList<VcrAction>();

        /// <summary>
        /// The partner is built with createLinked false, so it does not create a partner of its
        /// own, which would otherwise recurse without end. The partner starts with MaxActions 0, so
        /// anything added to it is trimmed at once until MaxActions is raised: adding one action
        /// makes the count 1, which is more than 0, so it is removed again.
        /// </summary>
        public Vcr(int MaxActions)
            : this(MaxActions, true)
        { }
        private Vcr(int maxActions, bool createLinked)
        {
            this.MaxActions = maxActions;
            unsuppressor = new Unsuppressor(this);
            if (createLinked)
            {
                LinkedVcr = new Vcr(0, false);
                LinkedVcr.LinkedVcr = this;
            }
        }

        public void AddActionFirst(VcrAction action)
        { 
            if ((action == null) || (suppressCount > 0)) { return; }
            actions.AddFirst(action);
            // Trims from the end opposite the insert. Example: with MaxActions 3 and [a,b,c],
            // adding d first gives [d,a,b,c], and RemoveLast leaves [d,a,b].
            while (actions.Count > MaxActions)
            {
                actions.RemoveLast();
            }
        }
        public void AddActionLast(VcrAction action)
        {
            if ((action == null) || (suppressCount > 0)) { return; }
            actions.AddLast(action);
            while (actions.Count > MaxActions)
            {
                actions.RemoveFirst();
            }
        }
        public VcrAction PeekFirstAction()
        {
            if (actions.First != null)
            {
                return actions.First.Value;
            }
            else
            {
                return null;
            }
        }
        public VcrAction PeekLastAction()
        {
            if (actions.Last != null)
            {
                return actions.Last.Value;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Walks lazily from the last node back through Previous, so an empty list yields nothing.
        /// </summary>
        public IEnumerable<VcrAction> Reversed
        {
            get
            {
                if (actions.Count > 0)
                {
                    LinkedListNode<VcrAction> cur = actions.Last;
                    while (cur != null)
                    {
                        yield return cur.Value;
                        cur = cur.Previous;
                    }
                }
            }
        }
        public bool DoFirstAction()
        {
            if (actions.Count == 0) { return false; }
            // The action is removed before Invoke, so the list no longer holds it while it runs.
            // If Invoke throws, the action is already gone and the event is not raised.
            VcrAction action = actions.First.Value;
            actions.RemoveFirst();
            action.Invoke(this);
            if (FirstActionPerformed != null)
            {
                FirstActionPerformed(this, EventArgs.Empty);
            }
            return true;
        }
        public bool DoLastAction()
        {
            if (actions.Count == 0) { return false; }
            VcrAction action = actions.Last.Value;
            actions.RemoveLast();
            action.Invoke(this);
            if (LastActionPerformed != null)
            {
                LastActionPerformed(this, EventArgs.Empty);
            }
            return true;
        }
        public int ActionCount 
        { 
            get 
            {
                return actions.Count;
            }
        }
        public void Clear()
        {
            actions.Clear();
        }
        public IEnumerator<VcrAction> GetEnumerator()
        {
            return actions.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int MaxActions { get; set; }
        private int suppressCount = 0;
        /// <summary>
        /// Calls nest: two calls need two Dispose or UnsuppressRecording calls before recording
        /// resumes. Every call returns the same Unsuppressor, and each Dispose lowers the count by
        /// one.
        /// </summary>
        public IDisposable SuppressRecording()
        {
            suppressCount++;
            return unsuppressor;
        }
        public void UnsuppressRecording()
        {
            suppressCount--;
        }
        public Vcr LinkedVcr { get; set; }
        Unsuppressor unsuppressor = null;
        private class Unsuppressor : IDisposable
        {
            private Vcr vcr;
            public Unsuppressor(Vcr vcr) { this.vcr = vcr; }
            public void Dispose()
            {
                vcr.UnsuppressRecording();
            }
        }
    }
}
