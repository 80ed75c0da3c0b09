using System.Collections;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// A meta object that holds knowledge ABOUT something.
    /// </summary>
    public interface INode : IMeta
    {
        // The facts about this node
        IList<IFact> facts { get; }

        /// <summary>
        /// The meta this node holds knowledge about.
        /// </summary>
        IMeta root { get; }

        bool Known { get; set; }
        bool Blocking { get; }

        /// <summary>
        /// A null role returns facts regardless of role.
        /// </summary>
        IList<IFact> Facts(IMeta role = null);

        /// <summary>
        /// Same signature as IMeta.Render, so a node renders like any meta.
        /// </summary>
        string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ');
    }
}
