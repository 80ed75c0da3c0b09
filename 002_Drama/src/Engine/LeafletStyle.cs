namespace Engine
{
    /// <summary>
    /// The kind of leaflet.
    /// </summary>
    public enum LeafletStyle
    {
        /// <summary>
        /// First and Last alias Card and Audio so callers can loop over the whole range.
        /// </summary>
        First = 0,
        Card = 0,
        Obituary = 1,
        Ticket = 2,
        Leaf = 3,
        Audio = 4,
        Last = 4,
        // Styles that the game names and that draw as plain paper.
        HandWriting, PureEvidence, None, character, Folded, Info, plain, Plain, char_sheet, dashed1,
    }
}
