namespace Drama
{
    /// <summary>
    /// The verb of an action.
    /// </summary>
    public interface IVerb
    {
    }

    /// <summary>
    /// The time at which an action happens.
    /// </summary>
    public interface ITime
    {
    }
}
