using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// An activity. A kind of not-so-abstract event. Something game-related. Can have
    /// characters involved.
    /// </summary>
    public interface IActivity
    {
        /// <summary>
        /// A null cnd lists all actors.
        /// </summary>
        IEnumerable<object> Actors(Predicate<object> cnd = null);

        /// <summary>
        /// role is the part the agent plays; Actor(role) looks it up again.
        /// </summary>
        void Join(IActor agent, object role);
        void Leave(IActor agent);
        IActor Actor(object role);
    }
}
