namespace Adventure
{
    /// <summary>
    /// A card that can be opened and printed.
    /// </summary>
    public interface ICard
    {
        /// <summary>
        /// Opens the card for display, separate from printing.
        /// </summary>
        void Open();
        void Print();
    }
}
