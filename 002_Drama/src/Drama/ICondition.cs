using System;

namespace Drama
{
    /// <summary>
    /// A condition that can be used to match objects. Used for filtering.
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// True when t passes this condition.
        /// </summary>
        bool Match(Object t);
    }
}
