using System;
using System.Collections.Generic;
using System.Linq;
using Adventure;
using Drama;
using Engine;
using Meta;

namespace Environment {

    public class ReWriter : StoryWriter {
        public ReWriter(Game.TheatrePlot p) : base(p, null) { }

        /// <summary>
        /// Builds the candidate set eagerly, because this method has no yield, so the set is fixed
        /// at the moment Reveal is called.
        /// </summary>
        IEnumerable<IFact> UnknownFacts(bool rnd = false,
                                Predicate<object> about = null) {
            var data = new HashSet<IFact>();
            foreach (var f in plot.factsheet.AllData.Where(p =>
            !p.Known &&
                (about == null || p.IsAbout(about))
            ))
                data.Add(f);

            if (rnd)
                return data.ToList().RndCount(data.Count);

            return data;
        }

        /// <summary>
        /// Returns a lazy query: facts are marked known, staged and filed only as the result is
        /// enumerated, and cnt lives in the closure, so a second enumeration starts from whatever
        /// count the first one left.
        /// </summary>
        public override IEnumerable<IFact> Reveal(int cnt, bool rnd = false, Predicate<object> about = null, Predicate<IFact> ver = null) {
            return UnknownFacts(rnd, about)
                .Where(a => {
                    // Once cnt reaches zero, the remaining candidates are still walked but every
                    // one is rejected.
                    if (cnt <= 0) return false;
                    // An empty or null bits turns off flag filtering.
                    if (!string.IsNullOrEmpty(bits) && !a.IsAnyFlags(bits)) return false;
                    if (ver != null && !ver((IFact)(a as Sentence))) return false;

                    --cnt;
                    a.Known = true;
                    root_stage.AddParagraph(new Paragraph(a as Sentence));

                    (plot.AsNode() as ICaseFile).AddFact(a);
                    return true;
                } );

        }

    }
}
