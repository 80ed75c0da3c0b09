using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// A program to handle clicks.
    /// </summary>
    public interface IClickHandler
    {
        /// <summary>
        /// Performs the interaction associated with being selected.
        /// </summary>
        bool Click(int x, int y, int b);
    }

    /// <summary>
    /// An object that knows how to interact with the user.
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// Interactions the actions this object is capable of. May require a previous
        /// connection to a graphics and plot subsystem.
        /// </summary>
        void Interactions(Dictionary<string, IClickHandler> options);
    }
}
