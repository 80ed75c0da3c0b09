using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// Something that holds other objects.
    /// </summary>
    public interface IContainer : IMeta
    {
        /// <summary>
        /// A null cnd lists everything held.
        /// </summary>
        IEnumerable<object> Contained(Predicate<object> cnd = null);
    }
}
