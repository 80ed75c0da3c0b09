/*
 * Models words as objects backed by templates, concrete instances of those templates, and small
 * boolean conditions over them. Every Word, including each Instance and Instance.Part, adds itself
 * to the static Word.Index when built, and each Instance also joins Instance.Index. An Instance
 * first fixes a concrete template, then is filled on demand. OpenAttr and OpenParts build its
 * parts list from the template's parts, Expand turns non-attribute parts into child instances, and
 * AddFeature and SetAttr change attribute values. Is(String) splits a condition string into
 * per-name checks through SyntaxIs, and the Is(Word) overrides decide what counts as a match.
 */
namespace Engine
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;

    public class Word
    {
        public String word;
        public String name;

        protected Word()
        {
            Index.Add(this);
        }

        public static List<Word> Index = new List<Word>();

        /// <summary>
        /// The base versions return null; Instantiate only builds an Instance when a subclass
        /// supplies a template.
        /// </summary>
        public virtual Instance instance { get { return null; } }
        public virtual Template template { get { return null; } }
        public virtual String type { get { return null; } }

        public virtual Instance Instantiate()
        {
            if (template != null) return new Instance(template);
            return null;
        }

        /// <summary>
        /// Rewrites words into symbols: "big and not red or blue" becomes " big and !red or blue",
        /// then " big,!red or blue", then " big,!red|blue", and after Trim "big,!red|blue". The two
        /// later replacements turn a "not " that directly follows a separator into "!".
        /// </summary>
        public static String Syntax(String i)
        {
            i = " " + i;
            i = i.Replace(" not ", " !");
            i = i.Replace(" and ", ",");
            i = i.Replace(" or ", "|");
            i = i.Replace(",not ", ",!");
            i = i.Replace("|not ", "|!");
            return i.Trim();
        }

        /// <summary>
        /// '|' separates alternatives and ',' separates terms that must all hold. A term fails when
        /// foo's result equals inv, the '!' flag Stringer.Mode reports for it. The result is true
        /// as soon as one alternative has no failing term, and it is false when none does; a null
        /// condition is always true.
        /// </summary>
        public static Boolean SyntaxIs(String t, Func<String, bool> foo)
        {
            if (t == null) return true;
            var fl = t.MakeFlags('|');
            foreach (var a in fl)
            {
                bool bol = true;
                var af = a.MakeFlags(',');
                foreach (var b in af)
                {   //whether this is inverted
                    var c = b;
                    var inv = Stringer.Mode(ref c, '!');
                    if (foo(c) == inv) { bol = false; break; }
                }
                if (bol) return true;
            }
            return false;
        }

        /// <summary>
        /// Each name in the condition is resolved with Template(s) and tested through the virtual
        /// Is(Word), so the subclass decides what matches.
        /// </summary>
        public Boolean Is(String t)
        { return Word.SyntaxIs(t, s => Is(Template(s))); }

        public virtual Boolean Is(Word test)
        { return this == test; }

        public static Word Template(String w) { return Engine.Template.Word(w); }
    }

    public class Instance : Word
    {
        public static List<Instance> Index = new List<Instance>();

        public Template tmpl;

        public class Part : Word
        {
            public Template.Part par;
            public Template val;
            public Instance inst;

            public override Instance instance { get { return inst; } }
            public override Template template { get { return val; } }
            public override string type { get { return "part"; } }
            /// <summary>
            /// Against a Template, an expanded part tests its child instance's template and
            /// otherwise its current value; against a Template.Part it matches only the part it was
            /// built from; anything else falls back to identity.
            /// </summary>
            public override bool Is(Word test)
            {
                if (test is Template)
                {
                    if (inst != null) return inst.tmpl.Is(test as Template);
                    else return val.Is(test as Template);
                }
                else if (test is Template.Part)
                    return par == (test as Template.Part);
                return this == test;
            }

            public Boolean isattr { get { return par.freq == "attr"; } }
            public Boolean expanded { get { return inst != null; } }
            /// <summary>
            /// A part counts as a feature once its value no longer equals its template part's
            /// default, as after an OpenAttr reroll or AddFeature.
            /// </summary>
            public Boolean feature { get { return !(par.val == val); } }
            public override String ToString()
            { return par.ToString() + ":" + val; }

            public Part(Template.Part p)
            { par = p; val = p.val; }

            /// <summary>
            /// The child instance is created only once; later calls keep the existing inst.
            /// </summary>
            public void Expand()
            {
                if (!expanded) inst = new Instance(val);
            }
        } //instance.part

        public Instance(String t) : this(Engine.Template.Word(t)) { }
        /// <summary>
        /// An abstract template is replaced by a random concrete one from RndWord on the same word,
        /// and kept if none comes back; word is copied from the chosen template.
        /// </summary>
        public Instance(Template t)
        { tmpl = t.abstr ? Engine.Template.RndWord(t.word) : t; if (tmpl == null) tmpl = t; word = tmpl.word; Index.Add(this); }

        public Boolean open_attr, open_parts;
        public Boolean open { get { return parts != null; } }
        public List<Part> parts;
        public Dictionary<Template, Template> attrs; //other attributes overwriting

        /// <summary>
        /// Besides its own template, a non-abstract target also matches attribute part values and
        /// overriding attrs values, but only once parts has been opened.
        /// </summary>
        public override bool Is(Word w)
        {
            if (w is Template)
            {
                var t = w as Template;
                if (tmpl.Is(t)) return true;
                if (!t.abstr && open)
                {
                    foreach (var p in parts) if (p.isattr && p.val.Is(t)) return true;
                    if (attrs != null) foreach (var v in attrs.Values) if (v.Is(t)) return true;
                }
                return tmpl.Is(w as Template);
            }
            return base.Is(w);
        }

        public String long_name
        {
            get
            {
                // Example: with one qualifying changed part whose value prints as "red" and word
                // "cloak", str becomes " red cloak" and Substring(1) drops the leading space.
                String str = "";
                if (parts != null)
                    foreach (var n in Engine.Template.Noun.parts)
                        foreach (var pp in parts.Where(pp => pp.val != pp.par.val && pp.par.attr.Is(n.attr) && !pp.val.abstr))
                            str = str + " " + pp.val;
                str = str + " " + word;
                return str.Substring(1);
            }
        }

        public override Instance instance { get { return this; } }
        public override Template template { get { return tmpl; } }
        public override String type { get { return "instance"; } }

        public Instance OpenAttr()
        {
            if (!open_attr)
            {
                // parts may already exist from OpenParts, so both open calls share one list.
                if (!open) parts = new List<Part>();
                Template t = tmpl;
                if (t.parts != null) foreach (var tp in t.parts)
                        if (tp.freq == "attr" && tp.val != tp.attr)
                            parts.Add(new Part(tp));
                // Each attribute part whose value is not the attribute itself gets a fresh random
                // value chosen by its value's word.
                foreach (var p in parts) if (p.isattr && p.val != p.par.attr) p.val = Engine.Template.RndWord(p.val.word);
                open_attr = true;
            }
            return this;
        }

        public Instance OpenParts()
        {
            if (!open_parts)
            {
                if (!open) parts = new List<Part>();
                Template t = tmpl;
                // Non-attribute parts are added count times, so a template part with count 2
                // yields two separate Part entries.
                if (t.parts != null) foreach (var tp in t.parts)
                        if (tp.freq != "attr")
                            for (int n = 0; n < tp.count; n++)
                                parts.Add(new Part(tp));
                open_parts = true;
            }
            return this;
        }

        /// <summary>
        /// parts must already be built by OpenAttr, OpenParts or Open, since a foreach over a null
        /// list throws.
        /// </summary>
        public Instance Expand()
        { foreach (var p in parts) if (!p.isattr) p.Expand(); return this; }

        public Instance Open()
        { OpenAttr(); OpenParts(); return this; }

        public override string ToString()
        { return long_name; }

        public IEnumerable<Part> features { get { return parts.Where(w => w.feature); } }

        /// <summary>
        /// lev is depth: 0 changes an attribute on this instance, and each higher level picks a
        /// random non-attribute part, expands it and recurses with lev - 1. With lev 2 the change
        /// lands on an attribute of a grandchild instance.
        /// </summary>
        public void AddFeature(int lev, int dpt = 0, String flt = null)
        {
            if (lev == 0)
            {
                OpenAttr();
                var pl = parts.Where(w => (w.isattr && !w.feature)).ToList();
                // Only attributes still at their default are candidates; a null pick is skipped,
                // and a null from Peer keeps the old value.
                var p = pl.RndSafe();
                if (p != null) p.val = p.val.Peer(dpt, flt) ?? p.val;
            }
            else
            {
                lev--;
                OpenParts();
                var pl = parts.Where(w => (!w.isattr)).ToList();
                var p = pl.RndSafe();
                if (p != null) 
                { p.Expand(); p.inst.AddFeature(lev, dpt, flt); }
            }
        }

        /// <summary>
        /// Only the first attribute part whose attr is a is updated; without one, the pair is
        /// stored in attrs, which Is also consults.
        /// </summary>
        public void SetAttr(Template a, Template v)
        {
            OpenAttr();
            foreach (var p in parts)
                if (p.isattr && p.par.attr == a)
                { p.val = v; return; }
            if (attrs == null) attrs = new Dictionary<Template, Template>();
            attrs.Set(a, v);
        }
    }
}
