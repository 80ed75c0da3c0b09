using System.Collections.Generic;
using Drama;

namespace Adventure
{
    /// <summary>
    /// Interface to a Case File
    /// </summary>
    public interface ICaseFile : INode
    {
        /// <summary>
        /// Facts returns what was added via AddFact.
        /// </summary>
        void AddFact(IFact fact);
        IEnumerable<IFact> Facts { get; }
    }
}
