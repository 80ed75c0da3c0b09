/*
 * Reads and writes the comma-separated string details of IElement through Detail, DetailFlag and
 * SetDetail, and converts them to booleans, numbers, dates, lists and elements looked up by id.
 * Booleans are stored as "yes" and cleared by writing null, and ids are resolved through
 * Element.ElementFromId. Global holds factory delegates that must be assigned before anything
 * calls them, a simulated clock and shared Reality roots. InitLexicon calls NewType, so NewType
 * has to be set before it runs. RuleConnector turns a rule into a Connector whose exits come from
 * solving that rule.
 */
using System;
using System.Collections.Generic;


namespace Drama
{
    using Adventure;
    using System.Linq;
    using Engine;


    // :::::::::::::::
    // ::: ELEMENT :::
    // :::::::::::::::
    /// extensions to read and write details on IElement.
	public static class ElementExtensions
    {
        /// Write
        public static IElement SetDetailBool(this IElement self, string n, bool e = true, char flag=' ', bool add=false) { return self.SetDetail(n, (e ? "yes" : null), flag, add); }
        /// <summary>
        /// A null meta passes null to SetDetail, which clears the detail, or leaves it untouched
        /// when add is set; a meta whose id is null behaves the same way.
        /// </summary>
        public static IElement SetDetailID(this IElement self, string n, IMeta e, char flag=' ', bool add=false) { return self.SetDetail(n, (e == null) ? null : e.id, flag, add); }
        public static IElement SetDetailParse(this IElement self, string n, IMeta e, string str, char flag = ' ', bool add = false) { return self.SetDetail(n, (e == null) ? null : e.Render(str), flag, add); }
        public static IElement SetDetailObj<obj>(this IElement self, string n, obj v, char flag=' ', bool add=false) { return self.SetDetail(n, v.ToString(), flag, add); }
        public static IElement SetDetailList<obj>(this IElement self, string n, IList<obj> v, char flag=' ', bool add=false) { return self.SetDetail(n, (v == null) ? null : v.ToListing<obj>(",", ","), flag, add); }
        /// writes a list of metas rendered with str.
        public static IElement SetDetailList(this IElement self, string n, IList<IMeta> v, string str, char flag = ' ', bool add = false) { return self.SetDetail(n, (v == null) ? null : v.ToListingOp(str, ' ', ",", ","), flag, add); }
        public static IElement SetDetailListID(this IElement self, string n, IList<IMeta> v, char flag=' ', bool add=false) { return SetDetailList(self, n, v, "id", flag, add); }

        /// add methods
        public static IElement AddDetailID(this IElement self, string n, IMeta e, char flag = ' ') { return self.SetDetailID(n, e, flag, true); }
        /// <summary>
        /// With add set, Element.SetDetail appends ",v" to an existing value. When there is no
        /// value yet, it creates the detail with the given flag.
        /// </summary>
        public static IElement AddDetail(this IElement self, string n, string v, char flag=' ') { return self.SetDetail(n, v, flag, true); }
        public static IElement AddDetailObj<obj>(this IElement self, string n, obj v, char flag=' ') { return self.SetDetailObj<obj>(n, v, flag, true); }
        /// typing
        public static IElement AddDetailList<obj>(this IElement self, string n, List<obj> v, char flag=' ') { return self.SetDetailList<obj>(n, v, flag, true); }
        /// adds a list of metas rendered with str.
        public static IElement AddDetailList(this IElement self, string n, IList<IMeta> v, string str, char flag = ' ') { return self.SetDetailList(n, v, str, flag, true); }
        public static IElement AddDetailListID(this IElement self, string n, IList<IMeta> v, char flag=' ') { return self.SetDetailListID(n, v, flag, true); }
        /// adds each comma separated value not yet present, unless the detail is flagged deleted.
        public static IElement UnionDetail(this IElement self, string n, string v, char flag=' ')
        {
            // Element.DetailFlag returns '0' for an unset detail, so only an explicit '-' flag
            // blocks the union.
            if (self.DetailFlag(n) == '-') // has been deleted
                return self;
            var v0 = self.DetailAsStrings(n);
            // For an existing "a,b" and v "b,c", only c is appended, which gives "a,b,c".
            var l = v.Split(',');
            foreach (var v1 in l)
                if (v0 == null || !v0.Contains(v1))
                    self.AddDetail(n, v1);
            return self;
        }

		// ### normalized control for fetching of details. ###
		public static string ReadDetail(this IElement self, string n)
        {
            // The type detail is only consulted when the element's own Detail returns null.
            return self.Detail(n) ?? self.TypeDetail(n);
        }

        public static bool DetailBool(this IElement self, string n)
        {
            // Only the exact text "yes" counts as true, which matches what SetDetailBool writes.
            return self.Detail(n) == "yes";
        }
        /// no detail returns default; detail could not be found.
        public static bool DetailBool(this IElement self, string n, bool dflt)
        {
            string s = self.Detail(n);
            // Separates an absent detail, which returns dflt, from a present value other than
            // "yes", which returns false.
            if (s == null) return dflt;
            else return s == "yes";
        }
        /// count of comma separated items
        public static int DetailCount(this IElement self, string det)
        {
            // An absent detail counts 0. An empty value still counts 1, because Split returns one
            // empty item.
            var v = self.DetailAsStrings(det);
            if (v != null)
                return v.Count;
            return 0;
        }
        public static Engine.StringList DetailAsStringList(this IElement self, string n)
        {
            var s = self.Detail(n);
            if (s != null) return new Engine.StringList(s, ',');
            return null;
        }
        public static List<string> DetailAsStrings(this IElement self, string n)
        {
            string s = self.Detail(n);
            if (s == null) return null;
            var ret = new List<string>();
            // Split keeps empty items, so "a,,b" gives three entries.
            var l = s.Split(',');
            foreach (var h in l)
                ret.Add(h);
            return ret;
        }
        /// PermanentElement is used to deref the identifier for the element attribute and returns null or its typed element.
        public static o DetailAs<o>(this IElement self, string n) where o : PermanentElement
        {
            var s = self.Detail(n);
            if (s == null) return null;
            // The stored value is treated as a directory id. An unknown id or an element of
            // another type gives null.
            PermanentElement e = Element.ElementFromId(s);
            if (e == null || !(e is o)) return null;
            return e as o;
        }
        public static PermanentElement DetailAs(this IElement self, string n)
        {
            return self.DetailAs<PermanentElement>(n);
        }
        public static obj[] DetailAsArray<obj>(this IElement self, string n) where obj : PermanentElement
        {
            var v = self.DetailAsStrings(n);
            if (v != null)
            {
                var ob = new obj[v.Count];
                for (var i = 0; i < v.Count; i++)
                    ob[i] = Element.ElementFromId(v[i]) as obj;
                return ob;
            }
            return null;
        }
        public static List<obj> DetailAsList<obj>(this IElement self, string n) where obj : PermanentElement
        {
            var v = self.DetailAsStrings(n);
            if (v != null)
            {
                var ob = new List<obj>();
                for (var i = 0; i < v.Count; i++)
                    ob.Add(Element.ElementFromId(v[i]) as obj);
                return ob;
            }
            return null;
        }
        public static PermanentElement[] DetailAsArray(this IElement self, string n)
        {
            return self.DetailAsArray<PermanentElement>(n);
        }
        public static List<PermanentElement> DetailAsList(this IElement self, string n)
        {
            return self.DetailAsList<PermanentElement>(n);
        }
        /// reads the first comma separated item as an int, or def.
        public static int DetailAsInt(this IElement self, string n, int def = 0)
        {
            string s = self.Detail(n);
            int i = def;
            // A null or empty detail returns def without parsing.
            if (!string.IsNullOrEmpty(s))
            {
                s = s.LeftOf(',');
                try
                {
                    // Convert.ToInt32 throws on non-numeric or overflowing text, and the catch
                    // keeps def. For "12,7" the result is 12.
                    i = Convert.ToInt32(s);
                }
                catch { }
            }
            return i;
        }
        public static DateTime DetailAsTime(this IElement self, string n, DateTime def)
        {
            string s = self.Detail(n);
            DateTime t = def;
            if (!string.IsNullOrEmpty(s))
            {
                s = s.LeftOf(',');
                try
                {
                    // Convert.ToDateTime parses with the current culture, and any failure keeps
                    // def.
                    t = Convert.ToDateTime(s);
                }
                catch { }
            }
            return t;
        }
        public static string DetailCollect(this IElement self, string flt)
        {
            string s = null;
            // Passing null for typs turns off name tracking.
            return self.DetailCollect(flt, ref s);
        }
        public static string DetailCollect(this IElement self, string flt, ref string typs)
        {
            // flt is a comma list of detail names, read in order. Names with no detail are
            // skipped.
            var sl = new StringList(flt, ',');
            string value = "";
            foreach (var fct in sl.list)
            {
                string d = self.Detail(fct);
                if (d != null)
                {
                    if (value.Length > 0)
                    {
                        // The separator is added before every value after the first, and the same
                        // happens for typs, so both lists stay in step.
                        value += ",";
                        if (typs != null) typs += ",";
                    }
                    value += d;
                    if (typs != null)
                    {
                        // typs is appended to and never reset. For flt "size,color" with size
                        // "big" and color "red,blue", value becomes "big,red,blue" and typs gains
                        // "size,color,color".
                        typs += fct;
                        int i = 0; // one more detail name per extra comma separated item.
                        while (i < (d.Where(c => c == ',')).Count())
                        {
                            typs += "," + fct;
                            i++;
                        }
                    }
                }
            }
            if (value != "")
                return value;
            // Returns null rather than an empty string when none of the names had a detail.
            return null;
        }

        public static List<string> DetailCross(this IElement self, string det, string vals)
        {
            var ss = self.DetailAsStrings(det);
            var rr = new List<string>();
            if (ss == null) return rr;
            // The result follows the order of vals and keeps only items found in the detail. An
            // absent detail gives an empty list, not null.
            foreach (var v in vals.Split(','))
                if (ss.Contains(v))
                    rr.Add(v);
            return rr;
        }

        public static string TagsAsString(this IElement self, List<string> atribs = null, List<string> states = null)
        {
            return self.Tags(atribs, states).ToListing(",", ",");
        }
        public static List<string> Tags(this IElement self, List<string> atribs = null, List<string> states = null)
        {
            // Tags merges the values of each attribute detail with the names of the state details
            // whose value is "yes".
            var tags = new List<string>();
            if (atribs != null)
                foreach (var ap in atribs)
                    tags.SetAdd(self.DetailAsStrings(ap));
            if (states != null)
                foreach (var hag in states)
                    if (self.DetailBool(hag))
                        tags.SetAdd(hag);
            return tags;
        }

        /// kind=flag is kind type and not string match.
        public static bool IsType(this IElement self, string type)
        {
            return self.kinds.Contains(type);
        }

        /// flag=det is string comparison.
        public static bool IsDetail(this IElement self, string det, string val)
        {
            var l = self.DetailAsStrings(det);
            // Matches whole comma items only, so "red" matches "blue,red" but not "reddish".
            if (l != null && l.Contains(val))
                return true;
            return false;
        }

        public static bool IsDetailAny(this IElement self, string det, string val)
        {
            var l = self.DetailAsStrings(det);
            if (l == null) return false;
            // True as soon as any one value in val is present. For example, val "a,b" against the
            // detail "b" is true.
            foreach (var hd in val.Split(','))
            {
                if (l.Contains(hd))
                    return true;
            }
            return false;
        }

        public static bool IsDetailAll(this IElement self, string det, string val)
        {
            var l = self.DetailAsStrings(det);
            if (l == null) return false;
            // Every value in val must be present. An absent detail is false.
            foreach (var hd in val.Split(','))
            {
                if (!l.Contains(hd))
                    return false;
            }
            return true;
        }

        // match this element against a Collect script.
        public static bool Test(this IElement self, string script, string det = "kinds")
        {
            // The element is wrapped in a one-item source for Collect. An empty script returns all
            // of src, so it makes Test true.
            var x = new List<IElement> { self };
            var y = Element.Collect<IElement>(script, x, det);
            return y.Count > 0;
        }

        /// Returns this element followed by each past element in turn.
        public static IEnumerable<O> History<O>(this O self) where O : PermanentElement
        {
            // The list is built eagerly. The walk ends at a null past or at a past element that is
            // not an O, since the as cast yields null.
            var l = new List<O>();
            while (self != null)
            {
                l.Add(self);
                self = self.past as O;
            }
            return l;
        }
    }
    /// Global holds the factory delegates that subclasses register, and shared state.
    public static class Global
	{
        /// Global definitions
        public delegate INode NewNodeFunc(Object root);
        /// <summary>
        /// These delegates stay null until assigned, and calling one earlier throws a
        /// NullReferenceException.
        /// </summary>
        public static NewNodeFunc NewNode = null;
        public delegate TypeElement NewTypeFunc(string t, string s=null, bool nopub=false);
        public static NewTypeFunc NewType = null;
        public delegate Role NewRoleFunc(string scr, Element par=null);
        public static NewRoleFunc NewRole = null;
        public delegate ICard NewInfoCard(INode node);
        public static NewInfoCard NewCard = null;
        public delegate IFactSheet NewFactSheet();
        public static NewFactSheet NewSheet = null;
        public delegate string DetailerFunc(Element e, string d);
        public static DetailerFunc Overrider = null;

        /// exports from Reality to Global.
        public static Rules Rules = Reality.Rules;
        /// in situ clock
        public static DateTime Now = new DateTime();
        /// root objects.
        public static RealityRoot Root = Reality.Root;
        public static MetaReality Meta = Reality.Meta;

        /// Parser variables
        public static Lexicon Lexicon = new Lexicon();

		/// ======================================
		/// ### subclass and system utilities ###
		/// ======================================
		public static void Progress()
		{
			// Each call advances the clock by one minute from the default DateTime value it starts
			// at.
			Now = Now.AddMinutes(1);
		}
        /// registers the basic words of the lexicon.
        public static void InitLexicon()
        {
            // NewType must already be assigned. "be" and "have" are created with "word" as their
            // second argument.
            TypeElement wt = NewType("word");
            // "be" = is,are,was,were,am
            var be = NewType("be", "word");
            var have = NewType("have", "word");
            //
            Lexicon.Assign("word", wt);

            // Inflected forms are assigned to the same TypeElement as their base word, along with
            // a tag string, so several words share one type.
            Lexicon.Assign("words", "plural", wt, false);
            Lexicon.Assign("be", be);
            Lexicon.Assign("is", "singular", be, false);
            Lexicon.Assign("are", "plural", be, false);
            Lexicon.Assign("was", "past singular", be, false);
            Lexicon.Assign("were", "past", be, false);
            Lexicon.Assign("am", "I", be, false);
            //
            Lexicon.Assign("have", have);
            Lexicon.Assign("has", "singular", have, false);
            Lexicon.Assign("had", "past", have, false);
        }

        /// Rule connector used with semantic prolog rules
        public static OConnector RuleConnector(string rule)
        {
            // Each exit from loc is found by solving the rule for loc. Every exit uses the default
            // cost of 1, so a path's cost counts rule steps.
            return new OConnector((loc) =>
            {
                var ret = new List<Connector<Object, Object>.Exit>();
                foreach (var rel in Prolog.SolveB(loc, rule).AsList)
                {
                    // The destination is the relation's B, and the rule string itself serves as
                    // the exit label.
                    ret.Add(new Connector<Object, Object>.Exit(loc, rule, rel.B));
                }
                return ret;
            });
        }
	}
}
