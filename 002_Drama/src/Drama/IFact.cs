using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// Knowledge about one or more nodes.
    /// </summary>
    public interface IFact : IMeta
    {
        /// <summary>
        /// Whatever objects (roles, events, other facts) this involves.
        /// </summary>
        IList<IMeta> about { get; }

        /// <summary>
        /// List of nodes involved in this fact.
        /// </summary>
        IList<INode> about_nodes { get; }

        /// <summary>
        /// If this is a known fact.
        /// </summary>
        bool Known { get; set; }

        /// <summary>
        /// True is this fact has clues into something.
        /// </summary>
        bool Solved { get; set; }

        /// <summary>
        /// Are any of the nodes it's about blocking?
        /// </summary>
        bool Blocking { get; }

        /// <summary>
        /// Obtains the flags that pertain to this fact with respect to a given meta.
        /// </summary>
        IList<string> Flags(IMeta r = null, string flt = null);

        /// <summary>
        /// Returns all the object in this fact that match the given flags.
        /// </summary>
        IList<IMeta> About(string flags = null);
    }
}
