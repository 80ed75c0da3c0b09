using Engine;

namespace Drama
{
    /// <summary>
    /// Represents an high-level behavior. E.g., detective, victim, confessor.
    /// </summary>
    public interface IRole : IMeta
    {
        /// <summary>
        /// ovr, when given, is the node used instead of a new one.
        /// </summary>
        INode NewNode(INode ovr = null);
    }
}
