using System.Drawing;

using Engine;

namespace Engine
{
    /// <summary>
    /// An element that can be presented by the user.
    /// </summary>
    public interface IVisual
    {
        /// <summary>
        /// Draws the element on the given graphics.
        /// </summary>
        void Draw(Graphics g);

        /// <summary>
        /// Causes the given element to be made visible or invisible.
        /// </summary>
        bool hide { get; set; }
    }
}
