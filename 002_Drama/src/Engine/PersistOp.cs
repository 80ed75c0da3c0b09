namespace Engine
{
    /// <summary>
    /// Persistence operations.
    /// </summary>
    public enum PersistOp
    {
        /// <summary>
        /// Values are explicit, so renumbering would change what stored values mean.
        /// </summary>
        Create = 0,
        Lock = 1,
        Load = 2,
        Save = 3,
    }
}
