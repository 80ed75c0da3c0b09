using System;
using System.Collections.Generic;
using Adventure;

namespace Adventure
{
    /// <summary>
    /// A location and its characters. 
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// A null cnd lists all locations or agents.
        /// </summary>
        IEnumerable<object> Locations(Predicate<object> cnd = null);
        IEnumerable<object> Agents(Predicate<object> cnd = null);
    }
}
