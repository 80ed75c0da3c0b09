/*
 * Builds a game's backstory from a Storyteller's list of stories. Each story becomes a plot
 * chained onto the static Plot, and its castings become roles, each with a gender, a workplace and
 * sometimes a creature template. Some roles also get a shared past plot, and characters are linked
 * by relationships. A StoryWriter then reveals clues and story facts up to the Ending plot.
 * NewStory must run first, because it sets Ending, which NewRole(Casting) falls back on. FactSheet
 * is a separate store of facts grouped by a string key.
 */
using Engine;
using Drama;
using Adventure;
using Environment;

using Role = Drama.Role;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    /// <summary>
    /// Plot type used for "episode" kinds; almost everything here is static and drives one shared
    /// backstory build through the Plot, Story, Ending and Before fields.
    /// </summary>
    public class MainStory : TheatrePlot
    {
        /// <summary>
        /// Optional filter; when set, every Sentence fact the writer tries to reveal must pass it
        /// (see verifier), while other facts are not checked.
        /// </summary>
        public static Drama.Sentence.Verify Verifier;

        /// <summary>
        /// Set once, by the first NewStory call while Plot is null; roles with no past plot are
        /// attached here, and WriteStory reveals facts down to this plot's depth.
        /// </summary>
        public static TheatrePlot Ending;

        /// <summary>
        /// Episode kinds get a MainStory and every other kind a plain TheatrePlot; par does not
        /// affect the choice.
        /// </summary>
        public static TheatrePlot NewPlot(TypeElement typ, Element par = null)
        {
            if (typ.IsKind("episode"))
                return new MainStory();
            return new TheatrePlot();
        }

        /// <summary>
        /// Same choice as above, but the new plot is constructed from bck.
        /// </summary>
        public static TheatrePlot NewPlot(TypeElement typ, TheatrePlot bck, Element par = null)
        {
            if (typ.IsKind("episode"))
                return new MainStory(bck);
            return new TheatrePlot(bck);
        }

        /// <summary>
        /// Puts role t alone into a throwaway Plot, stages it with cnt, reveals up to cnt facts of
        /// kind bit under the "role" label, and concatenates each paragraph's rendering; it returns
        /// "" if no paragraph is produced.
        /// </summary>
        public static string Description(Role t, string bit, int cnt)
        {
            Plot story = new Plot();
            story.AddFeature(t);
            Adventure.Stage ss = new Adventure.Stage(story, cnt, true, cnt);
            ss.Reveal(cnt, bit, "role");
            string s = "";
            foreach (Paragraph ph in ss.story)
                s += ph.Render(ss);

            return s;
        }

        /// <summary>
        /// Reads the type's "location.&lt;det&gt;" detail; "office" or "workplace" copies the
        /// role's own detail of that name into det, and any other value picks a random type of that
        /// kind. With no detail or no type found, the role is returned unchanged.
        /// </summary>
        public static Role AddLocation(
            Role pe,
            string det)
        {
            string tmp = "location." + det;
            string loc = pe.element_type.Detail(tmp);
            if (loc != null)
            {
                if (loc == "office" || loc == "workplace")
                    pe.SetDetail(det, pe.Detail(loc));
                else
                {
                    TypeElement l = Rand.RndSafe(Library.Mythos.Type(loc));
                    if (l != null) pe.SetDetailObj(det, l);
                }
            }
            return pe;
        }

        /// <summary>
        /// Fails only a Sentence that Verifier rejects; with Verifier null every fact passes.
        /// </summary>
        private static bool verifier(
            IFact fct)
        {
            if (Verifier != null && fct is Sentence)
                if (!Verifier(fct as Sentence))
                    return false;
            return true;
        }

        public MainStory()
        { }

        public MainStory(TheatrePlot pst)
            : base(pst)
        { }

        public static List<TheatrePlot> Arcs = new List<TheatrePlot>();

        public static List<TheatrePlot> Ends = new List<TheatrePlot>();

        public static List<string> Plots = new List<string>();

        /// <summary>
        /// Maps a single past-story key to its plot, so that later roles with the same past can
        /// join an existing plot instead of creating a new one; filled by NewRole(Casting).
        /// </summary>
        public static Dictionary<string, TheatrePlot> Before = new Dictionary<string, TheatrePlot>();

        public static TheatrePlot NewStory(
            Storyteller prot)
        {
            // The first call creates the "ending" story and makes it both the chain head and
            // Ending; WriteStory then chains every story after it.
            if (Plot == null)
                Ending = Plot = Library.Mythos.NewStory("ending");

            Story = WriteStory(prot);
            return Story;
        }

        /// <summary>
        /// The last written story, or the current chain head if none has been written yet.
        /// </summary>
        public static TheatrePlot Past() => Story ?? Plot;

        public static Role NewRole(
            string job,
            bool male,
            string add = null)
        {
            // Excludes the opposite sex in the template query, e.g. job "social", male true, add
            // "+!dirty" gives "social+!female+!dirty".
            Role r = Library.Mythos.NewRole(
                                            male ? job + "+!female" + add : job + "+!male" + add);

            if (male) r.ResetGender('m');
            else r.ResetGender('f');

            // A random workplace type from the template; the null check below covers the case
            // where no type is given.
            var wls = r.element_type.DetailAsStrings("workplace").Rnd();

            Location l = null;
            List<Location> ls = new List<Location>(Library.Stock.Locations);
            // Ascending worker count, so each FirstOrDefault below picks the least staffed match.
            ls.Sort((x, y) => x.workplace.Count() - y.workplace.Count());

            if (wls != null)
            {
                // Prefers a location of the wanted type that already has workers, then any
                // location of that type, then the least staffed location with workers, then a
                // random location.
                l = ls.FirstOrDefault(
                    l1 => l1.type == wls
                       && l1.workplace.Any());

                if (l == null)
                    l = ls.FirstOrDefault(
                        l1 => l1.type == wls);
            }
            if (l == null)
                l = ls.FirstOrDefault(
                    l1 => l1.workplace.Any());

            if (l == null)
                l = Library.Stock.Locations.Rnd();

            if (l != null)
            {
                var ac = r.node as Actor;
                // The link is recorded on both sides: the location lists the actor, and the actor
                // lists the location and holds it as its workplace.
                l.workplace.Add(ac);
                ac.places.Add(l);
                ac.workplace = l;
            }

            return r;
        }

        public static Role NewRole(Storyteller.Casting r)
        {
            // Gender is random unless the actor is marked man or woman.
            bool bl = Rand.Chance();
            string tmpl = "social";

            if (r.actor.Is("man"))
                bl = true;
            else if (r.actor.Is("woman"))
                bl = false;

            // Married actors get "+!single"; e.g. a clean married scientist yields template
            // "scientist" with "+!dirty+!single".
            bool s = !r.actor.Is("wife|husband");

            bool summoned = false;

            string ad = "";

            // Cultists and thieves are left unconstrained on dirtiness unless explicitly dirty.
            if (r.actor.Is("dirty"))
                ad += "+dirty";
            else if (!r.actor.Is("cultist|thief"))
                ad += "+!dirty";

            if (r.actor.Is("scientist"))
                tmpl = "scientist";

            else if (r.actor.Is("summoned"))
            {
                tmpl = "creature";
                // Summoning counts only when the story itself is a summoning, and it then forces
                // the past to "initiation".
                summoned = r.story.word.Is("summoning");
            }
            else if (r.actor.Is("magnate"))
                ad += "+wealthy";

            if (!s)
                ad += "+!single";


            Role role = NewRole(tmpl, bl, ad);

            // Summoned actors become creatures, monsters changelings, and ghosts phantoms; others
            // keep a plain role.
            string type = tmpl == "creature" ? tmpl :
                          r.actor.Is("monster") ? "changeling" : null;

            if (type == null && r.actor.Is("ghost"))
                type = "phantom";

            TypeElement t = role.element_type;

            if (type != null)
            {
                Library.Creature c = new Library.Creature(type, role.node as Actor);


                // A full creature drops the surname, takes the creature's name and neuter gender,
                // and blocks only outside skirmishes; its template then drives the past lookup
                // below.
                if (type == "creature")
                {
                    role.ClearDetail("surname");
                    role.name = c.name;
                    role.gender = 'n';
                    c.actor.icon.bitmap = Sprites.Bitmap("monster");
                    c.actor.blocking = !Game.World.Skirmishing;
                    c.tmpl.ignore = true;
                    t = c.tmpl;
                }

                // All three creature types merge the creature's kinds into the role.
                role.UnionDetail("kinds", c.tmpl.Detail("kinds"));

                // A changeling keeps its human identity but uses the creature template for its
                // past; a phantom keeps its own template.
                if (type == "changeling")
                {
                    c.tmpl.ignore = true;
                    t = c.tmpl;
                }
            }

            string past = summoned ? "initiation" :
                t.Detail("past");

            // Cultists with no past, or with only "ending", are given an initiation past.
            if (past == null || past == "ending")
            {
                if (r.actor.Is("cultist"))
                    past = "initiation";
            }


            if (past != null)
            {
                // First tries an existing past plot of a matching kind with fewer than 3 roles on
                // stage; failing that, the plot stored under one randomly chosen key; failing
                // that, a new story.
                TheatrePlot Past = Before.Values.Where(s1 => s1.onstage.Count < 3 && s1.IsDetailAny("kinds", past)).Rnd();

                string bk = past.MakeFlags(',').Rnd();

                if (Past == null)
                    Past = Before.Get(bk);

                if (Past == null)
                {
                    Past = Library.Mythos.NewStory(bk, Plot);

                    if (Past != null)
                    {
                        // The new past plot becomes the chain head, so later stories chain after
                        // it.
                        Plot = Past;
                        Before.Add(bk, Past);
                    }
                }

                if (Past != null)
                {
                    Past.AddFeature(role);

                    Actor actor = role.node as Actor;

                    if (actor != null) actor.before = Past;

                    return role;
                }
            }

            // Roles without any past plot are attached to Ending.
            Ending.AddFeature(role);

            return role;
        }

        /// <summary>
        /// When Rand.Chance is true it returns "acquaintance"; otherwise one of six relationship
        /// labels.
        /// </summary>
        private static string acquaintance()
        {
            if (Rand.Chance())
                return "acquaintance";
            return "friend,best friend,old schoolmate,associate,distant relative,cousin"
                                     .MakeFlags(',').Rnd();
        }

        /// <summary>
        /// One of three closer relationship labels.
        /// </summary>
        private static string friend() =>
           "friend,best friend,old schoolmate".MakeFlags(',').Rnd();

        /// <summary>
        /// Each story's plot chains onto the current Plot; the value returned is the final chain
        /// head after revealing, not necessarily the last story.
        /// </summary>
        public static TheatrePlot WriteStory(Storyteller prot)
        {
            TheatrePlot thappast = Plot;

            Dictionary<Storyteller.Actor, Role> allcast = new Dictionary<Storyteller.Actor, Role>();


            foreach (Storyteller.Story st in prot.Stories)
            {
                TheatrePlot trstory = Library.Mythos.NewStory(st.word.word, Plot);
                if (trstory != null)
                {

                    Plot = trstory;

                    foreach (Storyteller.Casting r in st.roles)
                    {
                        // A Storyteller actor seen earlier reuses its stored role, so one
                        // character carries across stories; only a first appearance calls
                        // NewRole(Casting).
                        var actor = allcast.ContainsKey(r.actor) ? allcast[r.actor] : NewRole(r);

                        Role s = Library.Mythos.NewRole(r.role.word, actor);

                        if (s != null)
                        {
                            s.UnionDetail("kinds", s.root.Detail("kinds"));
                            // Replaces the stored role with this story's role, so the next story
                            // builds on the latest one.
                            allcast.Set(r.actor, s);
                            trstory.AddFeature(s);
                            (s.node as RoleNode).prototype = r.actor;
                            (s.node as RoleNode).casting = r;
                        }
                    }

                    trstory.story = st;
                    thappast = trstory;

                    // Late timestamps are dated back from the world time by 31 minus the timestamp
                    // in days: 30 gives one day ago and 8 gives 23 days ago. Earlier timestamps
                    // leave when unset.
                    if (st.timestamp >= 8)
                    {
                        thappast.when = World.time;
                        thappast.when = thappast.when.Subtract(new TimeSpan(31 - st.timestamp, 0, 0, 0));
                    }

                    var ss = st.backstory;

                    // Walks up the backstory chain until one story already has a plot in
                    // TheatrePlot.Index; if none does, backstory ends null.
                    while (ss != null)
                    {
                        if ((thappast.backstory = TheatrePlot.Index.FirstOrDefault(bp => bp.story == ss)) == null)
                            ss = ss.backstory;
                        else ss = null;
                    }


                    // Marriage gives the wife the husband's surname, and birth gives the child the
                    // father's; the parent links are labelled son or daughter from the child's
                    // sex.
                    if (st.word.Is("marriage"))
                    {
                        thappast.Feature("wife").root.SetDetail("surname",
                           thappast.Feature("husband").root.Detail("surname"));

                        thappast.EstablishContact(
                            "wife", "husband",
                            "wife", "husband");
                    }
                    else if (st.word.Is("birth"))
                    {
                        thappast.Feature("child").root.SetDetail("surname",
                            thappast.Feature("father").root.Detail("surname"));

                        bool son = thappast.Feature("child").male;

                        thappast.EstablishContact(
                            "mother", "child",
                            "mother", son ? "son" : "daughter");

                        thappast.EstablishContact(
                            "father", "child",
                            "father", son ? "son" : "daughter");
                    }
                    else if (st.word.Is("bribe"))
                    {
                        // Bribery and the cases below add each optional link independently on a
                        // Rand.Chance.
                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "briber", "bribed",
                                "associate");

                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "briber", acquaintance());

                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "bribed", acquaintance());
                    }
                    else if (st.word.Is("theft"))
                    {
                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "thief", acquaintance());

                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "offended party", acquaintance());
                    }
                    else if (st.word.Is("blackmail"))
                    {
                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "blackmailer", "blackmailed",
                                acquaintance());

                    }
                    else if (st.word.Is("stalking"))
                    {
                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "stalker", "target",
                                acquaintance());

                    }
                    else if (st.word.Is("ripoff"))
                    {
                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "magnate", "associate",
                                "associate");

                    }
                    else if (st.word.Is("affair"))
                    {
                        thappast.EstablishContact(
                            "lover", "cheater", "lover");
                    }
                    else if (st.word.Is("murder"))
                    {

                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "murderer", acquaintance());

                        if (Rand.Chance())
                            thappast.EstablishContact(
                                "witness", "victim", acquaintance());

                    }
                    else if (st.word.Is("revenge"))
                    {
                        // Revenge needs a backstory: the avenger is linked as a friend to that
                        // plot's victim, and a "cold case" role built on the victim is added here.
                        if (thappast.backstory != null)
                        {
                            var cold = thappast.backstory.Feature("victim");

                            Drama.Plot.EstablishContact(
                                thappast.Feature("avenger"),
                                cold, friend());

                            thappast.AddFeature(Library.Mythos.NewRole("cold case", cold));
                        }
                    }

                }
            }

            // Restarts from the chain head, which may be a past plot created by NewRole rather
            // than the last story.
            thappast = Plot;
            if (thappast != null)
            {
                StoryWriter sw = new StoryWriter(thappast);
                new Theatre(thappast) { story = sw.Story };

                // Reveals down to Ending's depth, or to the maximum depth if Ending is not found.
                int fin = sw.DepthOf(Ending);
                if (fin < 0) fin = sw.MaxDepth;

                // For each depth it reveals one random clue, then up to 100 story or shady facts
                // in order; both pass through verifier, and MaxBits is reset to 10 each time.
                for (; sw.Depth <= fin; sw.Depth++)
                {
                    sw.MaxBits = 10;
                    sw.Bits = "clues";
                    sw.RevealRandom(1, verifier);
                    sw.Bits = "story,shady";
                    sw.RevealSequence(100, verifier);
                    var tp = sw.Plot;
                }
            }

            return thappast;
        }

        public void Init()
        { }
    }

    /// <summary>
    /// Keeps facts in per-key lists.
    /// </summary>
    public class FactSheet : Adventure.IFactSheet
    {
        private Dictionary<string, List<IFact>> table =
            new Dictionary<string, List<IFact>>();

        public IEnumerable<string> Keys => table.Keys;

        public IEnumerable<IFact> AllData
        {
            get
            {
                // Builds a new list on every call by merging each key's list with SetAdd.
                List<IFact> f = new List<IFact>();
                foreach (List<IFact> ff in table.Values)
                    f.SetAdd(ff);
                return f;
            }
        }

        public IFact Add(string ndx, IFact info)
        {
            // Appends the fact to the list for ndx and returns that fact for chaining.
            table.Set(ndx).Add(info);
            return info;
        }

        /// <summary>
        /// An unknown key yields a fresh empty list that is not stored in the table.
        /// </summary>
        public IEnumerable<IFact> Data(string ndx) =>
            table.Get(ndx) ?? new List<IFact>();
    }
}
