using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// An event. Something that takes place in the moment.
    /// </summary>
    public interface IEvent : IMeta
    {
        /// <summary>
        /// Returns the actor of this event tied to the given node.
        /// </summary>
        IMeta Actor(INode n);
        IEnumerable<object> Actors(Predicate<object> cnd = null);
    }
}
