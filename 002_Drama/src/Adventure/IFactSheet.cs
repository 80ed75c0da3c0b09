using Drama;

namespace Adventure
{
    /// <summary>
    /// A sheet of facts indexed by the id of their subject.
    /// </summary>
    public interface IFactSheet : ISheet<string, IFact>
    {
    }
}
