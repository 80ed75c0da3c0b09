/*
 * Declares a theatre's settings (depth, bit limits, report, role exclusion) and its queries:
 * revealing a count of facts, and reading the resulting story and plot.
 */
using System;
using System.Collections.Generic;
using Drama;

namespace Adventure
{
    /// <summary>
    /// Interface for the Theater.
    /// </summary>
    public interface ITheatre
    {
        int Depth { get; set; }
        int MaxBits { get; set; }
        string Bits { get; set; }
        string Report { get; set; }

        Predicate<IMeta> Exclude { get; set; }

        /// <summary>
        /// Optional filters default to null.
        /// </summary>
        IEnumerable<IFact> Reveal(int cnt, bool rnd = false, Predicate<object> about = null, Predicate<IFact> ver = null);

        int MaxDepth { get; }

        IEnumerable<Paragraph> Story { get; }
        IMeta Plot { get; }
    }

}
