namespace Engine
{
    /// <summary>
    /// The frame drawn around a leaflet.
    /// </summary>
    public enum LeafletFrame
    {
        /// <summary>
        /// Values are explicit, so reordering members does not change stored numbers.
        /// </summary>
        Border = 0,
        Round = 1,
        Tears = 2,
        Prepogib = 3,
        TrueRound = 4,
        None = 5,
        // Frames that the game names and that draw as a plain border.
        Top, clear, Paper, Simple, Slash, Small, A4,
    }
}
