using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// A set of partitioned components. A piecemeal version of a node.
    /// </summary>
    public interface ICompound : IMeta
    {
        /// <summary>
        /// Returns the component of this compound tied to the given node.
        /// </summary>
        IMeta Component(INode node);
        IEnumerable<object> Components(Predicate<object> cnd = null);
    }
}
