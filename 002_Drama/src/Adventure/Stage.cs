using System;
using System.Collections.Generic;
using Engine;
using Drama;

namespace Adventure
{
    /// <summary>
    /// A stage encapsultes the elements and environment of a plot.
    /// </summary>
    public class Stage : Grammar
    {
        // Content

        /// <summary>
        /// Story paragraphs
        /// </summary>
        public List<Paragraph> story = new List<Paragraph>();

        /// <summary>
        /// A directory to access each sentence by their subject
        /// </summary>
        public IFactSheet directory = Global.NewSheet();

        /// <summary>
        /// The plot being played.
        /// </summary>
        public Plot plot;

        /// <summary>
        /// The ID of the plot being played.
        /// </summary>
        public string plot_id;

        /// <summary>
        /// The cast file for this stage. Should not be editable at runtime.
        /// </summary>
        public string casename;

        /// <summary>
        /// Patterns that have been used already.
        /// </summary>
        public List<string> patterns = new List<string>();

        /// <summary>
        /// The number of pages the thing covers when printed.
        /// </summary>
        public int pagenum;

        /// <summary>
        /// A condition to exclude specific roles.
        /// </summary>
        public Predicate<IMeta> exclude;

        /// <summary>
        /// Strings representing what parts of a given plot an investigator knows.
        /// </summary>
        public Dictionary<string, List<string>> phrases;

        /// <summary>
        /// An index of IDs to the roles on stage.
        /// </summary>
        public Dictionary<string, Role> elements = new Dictionary<string, Role>();

        /// <summary>
        /// The maximum number of clues about a single element to incorporate in a case file.
        /// </summary>
        public int maxclues = 3;

        /// <summary>
        /// The number of clues that can still be revealed.
        /// </summary>
        public int maxnum;

        /// <summary>
        /// Random
        /// </summary>
        public bool random;

        /// <summary>
        /// A program to determine if a given sentence is valid.
        /// </summary>
        public Sentence.Verify verify;

        /// <summary>
        /// Throws if plot is null; stages built by the copy constructor share the parent's plot.
        /// </summary>
        public int max_depth { get { return plot.max_depth; } }

        /// <summary>
        /// Extracts the clues of the speciifc bits kind from a mob's dossier.
        /// </summary>
        public static List<string> CollectBits(Role e, string bits)
        {
            // The collected dossier text is split on commas, so each comma-separated item becomes
            // one clue.
            return new StringList(e.TypeDetailCollect(bits), ',').list;
        }

        /// <summary>
        /// Extracts the clues of the speciifc bits kind from a mob's dossier.
        /// </summary>
        public static List<string> CollectBits(Role e, string bits, out List<string> bittyps)
        {
            // Filled by TypeDetailCollect with a comma list that runs parallel to the clue list,
            // one type per clue.
            string typs = "";
            List<string> l = new StringList(e.TypeDetailCollect(bits, ref typs), ',').list;
            bittyps = new StringList(typs, ',').list;
            return l;
        }

        /// <summary>
        /// Disconnects its content, but stil lives under the older parent.
        /// </summary>
        public Stage Disconnect(bool ptrns = true, bool phrs = true)
        {
            // Only the story list is replaced; the directory and elements stay shared with
            // whatever stage they came from.
            story = new List<Paragraph>();
            if (ptrns) patterns = new List<string>();
            if (phrs) phrases = new Dictionary<string,List<string>>();
            return this;
        }

        /// <summary>
        /// Connects it to be a child of the latter stage. 
        /// </summary>
        public Stage Connect(Stage with)
        {
            // Merges the other stage's known ids without adding duplicates; nothing else is
            // linked.
            foreach (string s in with.known) if (!known.Contains(s)) known.Add(s);
            return this;
        }

        /// <summary>
        /// Child
        /// </summary>
        public Stage(Stage inherit, bool ptrns = true, bool inh = true)
            : base(inherit, false)
        {
            // Fields are copied by reference, so phrases and elements are shared and changes show
            // in both stages.
            plot_id = inherit.plot_id;
            maxnum = inherit.maxnum;
            exclude = inherit.exclude;
            plot = inherit.plot;
            phrases = inherit.phrases;
            elements = inherit.elements;
            random = inherit.random;
            maxclues = inherit.maxclues;
            // When ptrns is true both stages track used patterns in one list, so a pattern used by
            // one is skipped by the other.
            if (ptrns) patterns = inherit.patterns;
            if (inh)
            {
                // When inh is false the child keeps its own fresh story and directory.
                directory = inherit.directory;
                story = inherit.story;
            }
        }

        /// <summary>
        /// Constructs a stage for a given plot.
        /// </summary>
        public Stage(Plot p, int maxn = 10, bool r = false, int maxc = 3)
            : this(p, new Dictionary<string, List<string>>(), maxn, r, maxc)
        {}

        /// <summary>
        /// Constructs a stage for a given character list.
        /// </summary>
        public Stage(Plot p, Dictionary<string, List<string>> gi, int maxn = 10, bool r = false, int maxc = 3)
        {
            maxclues = maxc;
            random = r;
            maxnum = maxn;
            plot = p;
            plot_id = p.id;
            pool = plot.onstage;
            phrases = gi;
            
            // The plot id maps to null so RevealName and lookups can tell the plot apart from its
            // roles.
            elements.Add(plot_id, null);
            foreach (Role e in plot.onstage)
            {
                // Duplicate role ids in onstage are skipped; the first role with an id wins.
                if (!elements.ContainsKey(e.id))
                {
                    all.Add(e.id);
                    elements.Add(e.id, e);
                }
            }
            casename = plot.type;
        }

        /// <summary>
        /// Adds the given paragraph to the stage. If it shares a common subject link
        /// with the last paragraph added, it merges the paragraphs.
        /// </summary>
        public Stage AddParagraph(Paragraph p)
        {
            // Empty paragraphs are dropped entirely and never get a context.
            if (p.sentences.Count > 0)
            {
                p.context = this;
                if (story.Count > 0)
                {
                    Paragraph prev = story[story.Count - 1];
                    // Merging is capped at four sentences in total, e.g. a three-sentence
                    // paragraph can absorb only a one-sentence one.
                    if (prev.sentences.Count > 0 && prev.sentences.Count + p.sentences.Count <= 4)
                    {
                        IList<IMeta> lastpg = prev.sentences[prev.sentences.Count - 1].subject_group;
                        IList<IMeta> pgsb = p.sentences[0].subject_group;
                        // Paragraphs merge only when the last subject of the previous one is the
                        // same object as the first subject of the new one.
                        if (lastpg != null && pgsb != null && lastpg.Count > 0 && pgsb.Count > 0 && lastpg[0] == pgsb[0])
                        {
                            prev.sentences.AddRange(p.sentences);
                            return this;
                        }
                    }
                }
                story.Add(p);
            }
            return this;
        }

        /// <summary>
        /// Inserts the given paragraph to the story at the given index.
        /// </summary>
        public Stage InsertParagraph(int ii, Paragraph p)
        {
            // Unlike AddParagraph this never merges; ii must be within 0..story.Count or Insert
            // throws.
            if (p.sentences.Count > 0)
            {
                p.context = this;
                story.Insert(ii, p);
            }
            return this;
        }

        /// <summary>
        /// Starts from the latest revelation to the given depth.
        /// </summary>
        public Stage RevealPast(int dpth)
        {
            Plot p = plot;
            // Stops at the oldest plot when dpth exceeds the history, e.g. depth 5 on a two-step
            // history gives the oldest.
            while (p.past != null && dpth > 0)
            {
                p = p.past;
                dpth--;
            }
            // Returns a new stage with default limits; exclude, phrases and patterns of this stage
            // are not carried over.
            return new Stage(p);
        }

        /// <summary>
        /// Reveals the current plot.
        /// </summary>
        public Stage Reveal(int maxnum, string bits, string report = null)
        {
            return Reveal(plot, maxnum, bits, report);
        }


        /// <summary>
        /// Reveals the given plot.
        /// </summary>
        public Stage Reveal(Plot p, int maxn = 10, string bits = "intro,intro.0", string report = null)
        {
            maxnum = maxn;
            plot = p;
            plot_id = p.id;
            pool = plot.onstage;
            // The plot entry added by the constructor is cleared here too, so afterwards elements
            // holds only roles.
            all.Clear();
            unknown.Clear();
            elements.Clear();
            foreach (Role e in plot.onstage)
            {
                if (!elements.ContainsKey(e.id))
                {
                    all.Add(e.id);
                    elements.Add(e.id, e);
                }
            }

            // Get the features we're going to reveal about.
            List<Role> features = plot.Features(report);
            foreach (Role f in features) unknown.Add(f.id);
            // Shuffles the features before revealing so a limited clue budget picks different
            // roles each time.
            if (random) features = Rand.RndCount(features, features.Count);
            
            // The plot's own paragraph comes first and always runs at least one attempt even when
            // maxnum is already spent.
            AddParagraph(Reveal(bits, null, maxnum));
            foreach (Role o in features)
            {
                // maxnum is decremented inside the paragraph builder, so this stops once the
                // shared budget is used up.
                if (maxnum <= 0) break;
                if (exclude == null || !exclude(o)) AddParagraph(Reveal(bits, o, maxclues));
            }
            if (casename == null)
                casename = plot.type;
            return this;
        }

        /// <summary>
        /// Reveals the clues in the bits named after a given node ID
        /// </summary>
        public Paragraph RevealName(string bits, string ndx, int maxclues)
        {
            // The plot id is checked before the role index because the plot has no Role entry.
            if (ndx == plot_id)
                return Reveal(bits, null, maxclues);
            else
            {
                Role role;
                if (elements.TryGetValue(ndx, out role))
                    return Reveal(bits, role, maxclues);
            }
            // Returns null for unknown ids, so callers must handle that before AddParagraph.
            return null;
        }

        /// <summary>
        /// Reveals clues about a given feature of the plot.
        /// </summary>
        public Paragraph Reveal(string bits, Role abt, int maxclues)
        {
            List<string> typs;
            if (abt == null)
            {
                List<string> bitx = CollectBits(plot, bits, out typs);
                return Reveal(bits, bitx, typs, null, plot_id, maxclues);
            }
            else
            {
                List<string> typx;
                List<string> bitx = CollectBits(abt, bits, out typx);
                return Reveal(bits, bitx, typx, abt, abt.id, maxclues);
            }
        }

        /// <summary>
        /// Reveals a given number of clues for the specific feature/element.
        /// </summary>
        public Paragraph Reveal(string bits, List<string> clues, List<string> ctyps, Role abt, string ndx, int maxclues)
        {
            // Cloned so adding the plot below does not alter the shared pool.
            List<Role> onstg = pool.Clone();
            onstg.Add(plot); // can speak about itself, too (don't use up stage slots).

            Paragraph g = new Paragraph();
            g.context = this;
            List<string> pats;
            // Used patterns are tracked per plot id, so repeats are blocked across all paragraphs
            // of the same plot.
            if (!phrases.TryGetValue(plot_id, out pats))
                phrases.Add(plot_id, pats = new List<string>());

            bool first = true;
            // The first clue is always attempted even with no budget left; later ones need maxnum
            // above zero.
            while (clues.Count > 0 && (first || maxnum > 0))
            {
                first = false;

                // Randomize
                int cndx = random ? Rand.Rnd(0, clues.Count - 1) : 0;
                string clue = clues[cndx];
                string ctyp = ctyps[cndx];
                // Clues and types are removed together to keep both lists aligned by index.
                clues.RemoveAt(cndx);
                ctyps.RemoveAt(cndx);

                // Thing we're going to say
                bool pb, pg, sb;
                int eql = clue.IndexOf('@');
                string ptrn = "";
                // With "ab@text" the whole part before '@' becomes the pattern;
                // a leading '@' gives an empty pattern.
                if (eql >= 0) // explicit pattern
                {
                    ptrn = clue.Substring(0, eql);
                    clue = clue.Substring(eql + 1);
                }
                else
                    ptrn = Parse(clue);
                
                string t = Paragraph.Unwrap(clue, out pb, out pg, out sb);

                // Is this a valid clue?
                bool rpt = ctyp != "clues"; // Don't repeat clues
                // Rejected clues still consume the clue but not the maxnum budget.
                if (ptrn == null) continue;
                if (!rpt && patterns.Contains(ptrn)) continue;
                if (pats.Contains(ptrn)) continue;

                Sentence s = new Sentence(t, onstg, sb ? null : abt, exclude, verify);
                // Rejects sentences whose text was already produced anywhere, since
                // Sentence.Strings is static.
                if (!s.valid || Sentence.Strings.Contains(s.ToString())) continue;

                // Say the clue
                s.break_before = pb || sb;
                s.break_after = pg || (Rand.Chance(1));
                s.pattern = Sentence.Patterns.Link(ptrn, s);
                s.template = Sentence.Templates.Link(clue, s);
                s.plot = plot;
                s.SetFlag(ctyp);
                
                g.AddSentence(s);
                pats.Add(ptrn);
                // Patterns starting with '$' are never recorded globally, so they stay reusable.
                if (!rpt && (ptrn.Length == 0 || ptrn[0] != '$')) patterns.Add(ptrn);
                maxnum--;
                Sentence.Index.Add(s);

                if (g.sentences.Count >= maxclues) break;
                if (maxnum <= 0) break;
            }

            // index it
            foreach (Sentence s in g.sentences)
            {
                if (s.subject != null)
                    if (!s.locked || s.subject_group.Count == 1)
                        directory.Add(s.subject_group[0].id, s);
                    else // Handle shared headers
                    {
                        directory.Add(s.subject.id, s);
                        foreach (IMeta m in s.subject_group)
                        {
                            Sentence cp = new Sentence(s);
                            cp.SingleOut(m, true);
                            directory.Add(m.id, cp);
                            Sentence.Index.Add(cp);
                        }
                    }
                else
                    directory.Add(plot_id, s);
            }
            return g;
        }
    }
}
