/*
 * Keeps objects in circular singly linked rings: each node's next pointer leads around its ring
 * and back to itself, and a new node is a ring of one. Connect swaps the next pointers of two
 * nodes, which merges two separate rings into one or splits a shared ring in two. CircularRun,
 * CircularTest and circular walk the ring from this node until they return to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Base for any object that can be chained; subclasses only call the protected constructor,
    /// which starts the ring.
    /// </summary>
    public abstract class Circular
    {
        private Circular next;

        public IEnumerable<Circular> circular
        {
            get 
            {
                List<Circular> res = new List<Circular>();
                // Builds a fresh list on every read, so later Connect calls do not change a list
                // already returned.
                CircularRun(res.Add);
                return res;
            }
        }

        public void CircularRun(Action<Circular> refresh, bool skip = false)
        {
            // With skip set, only the other members are visited; on a ring of one, nothing is.
            if (!skip)
            {
                refresh(this);
            }
            Circular c = this;
            while ((c = c.next) != this)
            {
                refresh(c);
            }
        }

        public bool CircularTest(Func<Circular, bool> refresh, bool skip = false)
        {
            // Stops at the first member that fails; returns true when every visited member passes,
            // including when none are visited.
            if (!skip && !refresh(this))
            {
                return false;
            }
            Circular c = this;
            while ((c = c.next) != this)
            {
                if (!refresh(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both branches swap next with c.next. Example: lone A and lone B give A→B→A;
        /// Connect(this) changes nothing.
        /// </summary>
        public void Connect(Circular c)
        {
            if (next == this)
            {
                next = c.next;
                c.next = this;
            }
            else
            {
                Circular n = next;
                next = c.next;
                c.next = n;
            }
        }

        public bool connected
        {
            get
            {
                return next != this;
            }
        }

        protected Circular()
        {
            next = this;
        }
    }
}
