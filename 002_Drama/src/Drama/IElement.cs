using System;
using System.Collections.Generic;

namespace Drama
{
    /// <summary>
    /// A name-valued mapping.
    /// </summary>
    public interface IElement : IMeta
    {
        /// <summary>
        /// Kinds the element belongs to; type is its primary kind.
        /// </summary>
        List<string> kinds { get; }
        string type { get; }

        string name { get; set; }
        IElement root { get; }

        // Collection of string-valued dossier items
        List<string> Details { get; }

        IElement ClearDetail(String n);
        /// <summary>
        /// flag marks the entry; add presumably appends rather than replaces.
        /// </summary>
        IElement SetDetail(String n, String v, Char flag = ' ', Boolean add = false);
        /// <summary>
        /// DetailFlag returns the flag set by SetDetail for that detail.
        /// </summary>
        Char DetailFlag(String n);
        String Detail(String n);
        String TypeDetail(String det);
        /// <summary>
        /// The ref overload also returns a comma list of types parallel to the collected values,
        /// which Stage.CollectBits splits.
        /// </summary>
        String TypeDetailCollect(String flt, ref String typs);
        String TypeDetailCollect(String flt);
        /// <summary>
        /// Reads a detail as a boolean.
        /// </summary>
        Boolean TypeBool(String det);
    }

    public interface IDynamic
    {
        // Progresses on its own time by its own nature.
        void Progress();

        // Facts related to the forcing dynamic. The parameter may be null.
        void Pause(IMeta p);
        void Resume();
        IMeta Paused { get; }
    }

    /// <summary>
    /// A node in the results of the Grammar, or a directory.
    /// </summary>
    public interface IThing
    {
        /// <summary>
        /// Long, short and op-driven forms of the same text.
        /// </summary>
        string ToLongString();
        string ToShortString();
        string ToString(string op, char mode = ' ');
    }
}
