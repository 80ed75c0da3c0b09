using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// Anything that represents an enumerable sequence.
    /// </summary>
    public interface ISequence : IThing, IMeta
    {
        /// <summary>
        /// A null cnd returns every item of type O.
        /// </summary>
        IEnumerable<O> AsList<O>(Predicate<O> cnd = null);
    }
}
