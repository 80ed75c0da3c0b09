using System;

namespace Drama
{
    /// <summary>
    /// An action taken by a specific agent against something. The end result of an
    /// evaluation occuring at a specific time.
    /// </summary>
    public interface IAction : IContained
    {
        /// <summary>
        /// Who acts and To is the target actor; What is the affected object.
        /// </summary>
        IActor Who { get; }
        IActor To { get; }
        IVerb Verb { get; }
        IMeta What { get; }

        ITime Started { get; }

        void Start();
        void End();

        /// <summary>
        /// Returns the result of attempting the action.
        /// </summary>
        IMeta Try();

        bool IsVerb(String flt);
    }
}
