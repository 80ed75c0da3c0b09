namespace Drama
{
    /// <summary>
    /// Indicates an object that can be multiplicitous. This usually refers to roles. 
    /// Different Permanent objects can share the same timeline. 
    /// </summary>
    public interface IPermanent : IElement
    {
        /// <summary>
        /// The earlier revision of this dramatis personae.
        /// </summary>
        IPermanent past { get; }

        /// <summary>
        /// Returns a role that shares the same root.
        /// </summary>
        IPermanent root { get; }
        /// <summary>
        /// Id of the root, so sharing a timeline can be checked by comparing ids.
        /// </summary>
        string root_id { get; }

        /// <summary>
        /// Returns if this Permantent is the same as another.
        /// </summary>
        bool Same(IPermanent oth);

        /// <summary>
        /// flt selects which kind of dossier details are collected.
        /// </summary>
        string DetailCollectKind(string flt);
    }
}
