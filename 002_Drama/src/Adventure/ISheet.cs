using System.Collections;
using System.Collections.Generic;
using Drama;

namespace Adventure
{
    /// <summary>
    /// Sheet of data with an owner and indexed by an identifier.
    /// </summary>
    public interface ISheet<I, F>
    {
        /// <summary>
        /// Returns the stored info; one key may hold several entries, listed by Data.
        /// </summary>
        F Add(I ndx, F info);
        IEnumerable<I> Keys { get; }

        IEnumerable<F> Data(I ndx);
        IEnumerable<F> AllData { get; }
    }
}
