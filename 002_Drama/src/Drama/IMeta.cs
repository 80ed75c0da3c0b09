using System.Collections;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// Anything to anything. Known to a man since the 1960s. :)
    /// </summary>
    public interface IMeta
    {
        /// <summary>
        /// Flags used when rendering and filtering.
        /// </summary>
        IList<string> flags { get; }
        string id { get; }
        INode node { get; }
        IMeta parent { get; }

        /// <summary>
        /// The top of the parent chain.
        /// </summary>
        IMeta metaroot { get; }

        /// <summary>
        /// op and mode choose the form of output; ctx is the context it is rendered in.
        /// </summary>
        string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ');
    }
}
