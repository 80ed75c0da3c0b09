namespace Drama
{
    /// <summary>
    /// Something that is held inside a container.
    /// </summary>
    public interface IContained
    {
        /// <summary>
        /// The container that holds this object.
        /// </summary>
        IContainer Where { get; }
    }
}
