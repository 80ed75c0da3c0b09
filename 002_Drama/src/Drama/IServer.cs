using System.Collections;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// A server that builds conditions from scripts and selects objects by them.
    /// </summary>
    public interface IServer<T, C>
    {
        /// <summary>
        /// Builds a condition from a script, to pass to Select.
        /// </summary>
        C Condition(string script);
        /// <summary>
        /// tst optionally narrows the selection further.
        /// </summary>
        IEnumerable<U> Select<U>(C cnd, string tst = null);
    }
}
