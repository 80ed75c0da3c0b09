/*
 * Builds a word hierarchy from two text resources and draws random words from it. Init must run
 * first: it links each parent word to its children in super and sub, stores each word's script
 * lines, compiles every leaf, and then marks the final leaves as concrete. Compile gives each
 * template a list of Part attribute/value pairs inherited from its parents and adjusted by its own
 * script lines, which Parse splits into names, counts and tags. Var, RndVar, Peer and Pattern then
 * pick random concrete words for a given term, caching the candidates per term in the static Vars
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    public class Template : Word
    {
        /// <summary>
        /// Stays true for every template except those still without a sub at the end of Init, so
        /// only those leaves count as concrete words.
        /// </summary>
        public bool abstr = true;
        public string adnoun;
        /// <summary>
        /// Stays null until Compile runs, and the null check there doubles as the compiled-once
        /// flag.
        /// </summary>
        public List<Part> parts;
        /// <summary>
        /// Parents and children in the hierarchy; Init always adds the two links together.
        /// </summary>
        public HashSet<Template> super = new HashSet<Template>();
        public HashSet<Template> sub = new HashSet<Template>();
        public List<string> script = new List<string>();
        /// <summary>
        /// Keyed first by the middle and then by the last template passed to Match.
        /// </summary>
        public Dictionary<Template, Dictionary<Template, Template>> match = new Dictionary<Template, Dictionary<Template, Template>>();
        /// <summary>
        /// Holds the leaves and is recomputed at the end of Init. Var lists built between the two
        /// passes use the first list.
        /// </summary>
        public static List<Template> Endpoint;
        /// <summary>
        /// Interns every template by its text, so each word maps to exactly one object.
        /// </summary>
        public static Dictionary<string, Template> Index = new Dictionary<string, Template>();
        /// <summary>
        /// Caches the candidate endpoints for each lookup text and is filled lazily by AddVars.
        /// </summary>
        public static Dictionary<string, List<Template>> Vars = new Dictionary<string, List<Template>>();
        /// <summary>
        /// Keyed by the owner word plus the value word; once a key is recorded, later parts for it
        /// are not stored.
        /// </summary>
        public static Dictionary<string, Part> Parts = new Dictionary<string, Part>();

        public override Instance instance
        {
            get { return null; }
        }

        public override Template template
        {
            get { return this; }
        }

        public override string type
        {
            get { return "template"; }
        }

        public override string ToString()
        {
            return word;
        }

        public override bool Is(Word w)
        {
            return w is Template && Is(w as Template);
        }

        /// <summary>
        /// Reflexive ancestor test: returns true for null or for itself, and otherwise true when
        /// any parent, walked recursively, is w or descends from it.
        /// </summary>
        public bool Is(Template w)
        {
            if (w == null || w == this) return true;
            foreach (var s in super) if (s.Is(w)) return true;
            return false;
        }

        /// <summary>
        /// Counts super steps up to w, taking the shortest route over all parents; for example, a
        /// grandchild of w gives 2. When there is no path, the 1000000 sentinel (plus any steps)
        /// comes back, and Compile treats that as unrelated.
        /// </summary>
        public int Dis(Template w)
        {
            if (w == this) return 0;
            if (super.Any()) return 1 + super.GetMin(s => s.Dis(w));
            return 1000000;
        }

        public static List<Template> Var(string w)
        {
            if (!Vars.ContainsKey(w)) AddVars(w);
            return Vars[w];
        }

        /// <summary>
        /// Copies the cached list so that removing exclude never changes Vars, then picks one entry
        /// at random from what is left.
        /// </summary>
        public static Template RndVar(string w, Template exclude = null)
        {
            var list = new List<Template>(Var(w));
            if (exclude != null) list.Remove(exclude);
            return Rand.RndSafe(list);
        }

        public static Template Noun;

        /// <summary>
        /// Get-or-create: a new text makes a new abstract template with no links and registers it,
        /// so later calls return the same object.
        /// </summary>
        public static Template Word(string w)
        {
            Template entry = null;
            if (Index.TryGetValue(w, out entry)) return entry;
            entry = new Template { word = w };
            Index.Add(w, entry);
            return entry;
        }

        /// <summary>
        /// A concrete word returns itself, while an abstract one is replaced by a random concrete
        /// word found through Var with its own text.
        /// </summary>
        public static Template RndWord(string w)
        {
            var word = Engine.Template.Word(w);
            if (!word.abstr) return word;
            return RndVar(word.word);
        }

        /// <summary>
        /// First looks for a result stored on a under b and then c. If none is found, it retries
        /// with each parent of a, and only after those with each parent of c, always keeping b
        /// fixed. The first non-null hit wins, and null means nothing was found along either chain.
        /// </summary>
        public static Template Match(Template a, Template b, Template c)
        {
            if (a.match.ContainsKey(b))
            {
                var x = a.match[b];
                if (x.ContainsKey(c)) return x[c];
            }
            foreach (var sa in a.super)
            {
                var v = Match(sa, b, c);
                if (v != null) return v;
            }
            foreach (var sc in c.super)
            {
                var v = Match(a, b, sc);
                if (v != null) return v;
            }
            return null;
        }

        public static Template Match(string a, string b, string c)
        {
            return Match(Word(a), Word(b), Word(c));
        }

        void AddMatch(Template b, Template c, Template d)
        {
            // Records d as the value that Match finds for this template with b and c.
            match.Set(b).Set(c, d);
        }

        /// <summary>
        /// Each resource line is split on commas: the first item is the key, and the rest are its
        /// children (Script.Words) or its script lines (Script.Comp).
        /// </summary>
        public static void Init()
        {
            foreach (var line in Engine.Stringer.LoadResource("Script.Words", "txt"))
            {
                var spl = line.Trim().MakeFlags(',');
                if (spl.Any())
                {
                    var key = spl[0];
                    spl.RemoveAt(0);
                    var p = Word(key);
                    foreach (var w in spl)
                    {
                        var s = Word(w);
                        s.super.Add(p);
                        p.sub.Add(s);
                    }
                }
            }
            foreach (var line in Engine.Stringer.LoadResource("Script.Comp", "txt"))
            {
                var spl = line.Trim().MakeFlags(',');
                if (spl.Any())
                {
                    var key = spl[0];
                    spl.RemoveAt(0);
                    var p = Word(key);
                    foreach (var w in spl) p.script.Add(w);
                }
            }
            Noun = Word("noun");

            // Only leaves are compiled here, because Compile walks up through the parents itself,
            // so every ancestor gets its parts as well.
            Endpoint = Index.Values.Where(w => !w.sub.Any()).ToList();
            foreach (var w in Endpoint) w.Compile();

            // A leaf whose text contains " or " receives every endpoint its alternatives match as
            // subs, so it drops out of the final Endpoint list and stays abstract.
            foreach (var w in Index.Values.Where(w => !w.sub.Any() && (w.word.Contains(" or "))).ToList())
            {
                foreach (var v in Var(w.word)) w.sub.Add(v);
            }

            Endpoint = Index.Values.Where(w => !w.sub.Any()).ToList();
            foreach (var w in Endpoint) w.abstr = false;
        }

        /// <summary>
        /// One attribute/value pair in a template's compiled list; parts copied down the hierarchy
        /// keep their thread id.
        /// </summary>
        public class Part : Word
        {
            /// <summary>
            /// Shared by a part and every copy made from it, which lets Compile keep one copy per
            /// thread.
            /// </summary>
            public int thread;
            /// <summary>
            /// Rises by one for each copy and by the value-to-attribute distance added in AddPart,
            /// so a deeper part is a more specific one.
            /// </summary>
            public int dpth;
            public Template belongs;
            public Part inherits;
            public Template attr;
            public Template val;
            public int count;
            static int gthread;

            public override Template template
            {
                get { return val; }
            }

            public virtual string type
            {
                get { return "concept"; }
            }

            /// <summary>
            /// "attr" is the default tag, and null marks an explicit count set through Count.
            /// </summary>
            public string freq = "attr";

            /// <summary>
            /// Each new root part takes the next thread number from the static counter.
            /// </summary>
            public Part(){ thread = gthread; gthread++; }
            /// <summary>
            /// Copies only attr, thread, count and freq; AddPart sets val and belongs afterwards.
            /// </summary>
            public Part(Part p)
            {
                inherits = p;
                attr = p.attr;
                thread = p.thread;
                dpth = p.dpth + 1;
                count = p.count;
                freq = p.freq;
            }

            public void Count(int c)
            {
                count = c;
                freq = null;
            }

            /// <summary>
            /// For example, attr colour, val red, count 2 and thread 5 give colour=red(2)|5, while
            /// a tag of rare gives colour=red[rare]|5.
            /// </summary>
            public override string ToString()
            {
                var s = attr + "=" + val;
                if (freq == null) s += "(" + count + ")";
                else if (freq != "attr") s += "[" + freq + "]";
                s += "|" + thread;
                return s;
            }
        }

        /// <summary>
        /// Adds a part owned by this template, copied from r when r is given. When a equals v, the
        /// attribute falls back to the inherited one, or to a if there is none. The freq is
        /// replaced only when f is given.
        /// </summary>
        Part AddPart(Part r, Template a, Template v, string f = null)
        {
            var r_ = r == null ? new Part() : new Part(r);
            r_.attr = a != v ? a : r_.attr ?? a;
            r_.val = v;
            r_.belongs = this;
            r_.freq = f ?? r_.freq;
            parts.Add(r_);
            // Adds the number of steps from the value up to the attribute, for example 1 when v is
            // a direct child of a.
            r_.dpth += v.Dis(a);
            // For a leaf value with a distinct attribute, the part passed in as r is registered
            // under "owner value"; if the key already exists, its first entry is kept.
            if (!v.sub.Any() && r_.attr != r_.val)
            {
                var h_ = word + " " + v.word;
                if (!Parts.ContainsKey(h_)) Parts.Add(h_, r);
            }
            return r_;
        }

        /// <summary>
        /// Works like the overload above, then switches the new part to an explicit count.
        /// </summary>
        Part AddPart(Part r, Template a, Template v, int c)
        {
            var r_ = AddPart(r, a, v);
            r_.Count(c);
            return r_;
        }

        /// <summary>
        /// Builds parts once. Parents are compiled first and their parts merged, keeping for each
        /// thread the part with the larger dpth. Each script line then either refines one inherited
        /// part or starts a new thread, and inherited parts that no line touched are copied over
        /// unchanged.
        /// </summary>
        void Compile()
        {
            if (parts == null)
            {
                parts = new List<Part>();
                foreach (var p in super) p.Compile();
                var initial = new Dictionary<int, Part>();
                foreach (var p in super) foreach (var r in p.parts)
                        {
                            if (!initial.ContainsKey(r.thread) || initial[r.thread].dpth < r.dpth)
                                initial.Set(r.thread, r);
                        }
                var h = initial.Values.ToList();
                foreach (var s in script)
                {
                    string v, a, q; int f, t;
                    Parse(s, out a, out v, out q, out f, out t);
                    var vv = Word(a);
                    var aa = Word(v ?? a);
                    Part r = null;
                    // A line with no right side names a single term. It refines the inherited part
                    // whose attribute or value is nearest by Dis; a minimum above 100 means there
                    // is no path, so a new thread starts.
                    if (vv == aa)
                    {
                        int m;
                        r = h.FindMin(j => Math.Min(vv.Dis(j.attr), vv.Dis(j.val)), out m);
                        if (m > 100) r = null;
                    }
                    else
                    {
                        // With a right side, such as colour=red, the part whose value (or, failing
                        // that, whose attribute) is colour is refined to attr colour and val red.
                        r = h.Find(j => j.val == vv);
                        if (r == null) r = h.Find(j => j.attr == vv);
                    }
                    // A numeric or range line leaves q null and so produces a counted part;
                    // otherwise q holds the tag.
                    if (q == null) AddPart(r, vv, aa, f);
                    else AddPart(r, vv, aa, q);
                    // Removing the used part stops it from being copied again at the end or
                    // matched by a later line.
                    if (r != null) h.Remove(r);
                }
                // Passing null keeps each copied part's own freq.
                foreach (var r in h) AddPart(r, r.attr, r.val, null);
            }
        }

        public HashSet<Template> Peers(int dpt = 0)
        {
            var set = new HashSet<Template>();
            // Collects siblings through every parent, then leaves out this template itself.
            foreach (var s in super) foreach (var t in s.sub) set.Add(t);
            set.Remove(this);
            return set;
        }

        /// <summary>
        /// Climbs through random parents while the current template is concrete, at most dpt plus
        /// one times. Because any template with a sub stays abstract, it climbs one step at most.
        /// It then picks a random word under that ancestor, other than this one.
        /// </summary>
        public Template Peer(int dpt = 0, string and = null)
        {
            var s = this;
            // An extra term, when given, is appended after a comma (for example beast,large),
            // which makes it a separate Var key.
            and = and == null ? null : "," + and;
            while (dpt >= 0 && s.super.Any() && !s.abstr)
            {
                dpt--;
                s = Rand.Rnd(s.super.ToList());
            }
            return RndVar(s.word + and, this);
        }

        static void AddVars(string trx)
        {
            // Each " or " alternative is matched separately against Endpoint through the string
            // overload of Is, and the results are joined, so "beast or bird" yields endpoints
            // matching either alternative.
            var tr = trx.Replace(" or ", "|");
            var r = new List<Template>();
            foreach (var trm in tr.Split('|'))
            {
                r.SetAdd(Endpoint.Where(w => w.Is(trm)));
            }
            // Var checks for the key first, so this Add never receives a duplicate from there.
            Vars.Add(trx, r);
        }

        /// <summary>
        /// Wraps the pattern in an Instance and adds two features at index 0, each with a value
        /// from Rand.Rnd(0, 2).
        /// </summary>
        public static Instance Norm(string pat)
        {
            var r = new Instance(pat);
            r.AddFeature(0, Rand.Rnd(0, 2));
            r.AddFeature(0, Rand.Rnd(0, 2));
            return r;
        }

        /// <summary>
        /// Replaces each bracketed term with a random concrete word from Var. A word once used is
        /// excluded for the rest of the call, so the two [noun] slots in Generator get different
        /// words. When no candidate remains, the callback returns null; tst is passed through to
        /// Stringer.Parse.
        /// </summary>
        public static string Pattern(string pat, bool tst = true)
        {
            var elim = new List<Template>();
            return Stringer.Parse(pat, '[', ']',
                (i) =>
                {
                    var m = new List<Template>(Var(i));
                    m.RemoveAll(elim.Contains);
                    var n = Rand.RndSafe(m);
                    if (n != null)
                    {
                        elim.Add(n);
                        return n.word;
                    }
                    return null;
                }, tst);
        }

        /// <summary>
        /// Splits a script line of the form "left=right:freq", where " is " is accepted in place of
        /// "=". For example, size=big:1..3 gives a size, v big, f 1, t 3 and q null; wings:2 gives
        /// v null, f and t 2; and fur:rare gives q rare. With no colon, f and t stay 1 and q stays
        /// "attr".
        /// </summary>
        public static void Parse(string ls, out string a, out string v, out string q, out int f, out int t)
        {
            var spt = ls.Split(':');
            var attr = spt[0].Replace(" is ", "=").Split('=');
            a = attr[0];
            v = attr.Length > 1 ? attr[1] : null;
            f = 1; t = 1; q = "attr";
            if (spt.Length > 1)
            {
                var freq = spt[1].Replace("..", "|").Split('|');
                if (freq.Length > 1)
                {
                    f = freq[0].ToInt(0);
                    t = freq[1].ToInt(0);
                    q = null;
                }
                else if (spt[1].TryInt(ref f)) { t = f; q = null; }
                else q = spt[1];
            }
        }
    }
}
