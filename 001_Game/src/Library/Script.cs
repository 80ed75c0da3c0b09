/*
 * Runs scripted events as Encounters, each built from a randomly chosen valid template of a
 * requested role and kept in the static Index while active. The private constructor rolls the
 * script's troubles, target location, lock roles and parade. Start then binds an actor and an
 * avatar, prints and caches the history text, switches the troubles on, and ties the script to
 * either a parade at its location or a newly started quest. Refresh reprints the cached text, and
 * Stop undoes what Start set up. The static lookups search Index for the script holding a given
 * actor, avatar, challenge, plot or episode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Drama;
using Engine;
using Game;
using Environment;

namespace Library
{
    public partial class Script : Encounter
    {
        // ---- Local (to a particular script)

        public string at;
        /// <summary>
        /// Picked from empty locations matching the template; if there is no parade, Start replaces
        /// it with the quest location.
        /// </summary>
        public Location loc;
        public Avatar avatar;
        /// <summary>
        /// Non-null means the avatar role is locked; the value comes from one random flag of the
        /// "avatar lock" detail, and it separates Locked from Involved lookups.
        /// </summary>
        public string avatar_locked;
        public Parade parade;
        /// <summary>
        /// The marker whose parade field Start set, remembered so Stop can clear it.
        /// </summary>
        public Mystery parade_at;
        public Location quest;

        public Actor actor;
        public string actor_role;   // Witness->Source (for this script run)
        public string actor_locked; // set if actor role change is locked (needed for ending)
        public Episode episode;     // some scripts need to know if a plot or an episode is involved
        public TheatrePlot plot;
        public Challenge challenge;

        /// <summary>
        /// These hold the exact lines Start printed, so Refresh can rebuild the history without
        /// rolling again.
        /// </summary>
        private string txt_preface;
        private string txt_actor;
        private string txt_role;
        private string txt_desc;

        /// <summary>
        /// Trouble names, with the headline first when the template has one.
        /// </summary>
        public List<string> troubles = new List<string>();
        /// <summary>
        /// Only troubles that Trouble.OnOff actually returned when switched on.
        /// </summary>
        private List<Trouble> active_troubles = new List<Trouble>();

        // ---- Global (Master for this type)

        public static List<Script> Index = new List<Script>();

        public Script()
        {
        }

        /// <summary>
        /// Decides whether a template may be picked by StartScript.
        /// </summary>
        public static bool Valid(TypeElement te)
        {
            if (te.ignore) return false;

            // parade role?
            string pa = te.Detail("parade");
            // A template tied to a parade is rejected while that parade is not valid.
            if (pa != null && !Parade.Index.Get(pa).valid) return false;

            string locs = te.Detail("locations");
            // When the template names location kinds, at least one free location of those kinds
            // must exist.
            if (locs != null && !Game.World.FreeLocations.Any(m => m.IsTypeAnyKind(locs))) return false;

            return true;
        }

        /// <summary>
        /// With no place set, the subtitle depends on whether an actor is bound: none gives "Global
        /// event", one gives "Personal event".
        /// </summary>
        public override string subtitle { get { return at==null ? (actor==null?"Global event":"Personal event") : at.Capitalize(); } }
        /// <summary>
        /// Without a "color" detail the running scenario's banner is used; failing that,
        /// ColorByName falls back to Indigo.
        /// </summary>
        public override Color banner { get { string s=tmpl.Detail("color"); if (s==null && Scenario.Running!=null) return Scenario.Running.banner; return Game.World.ColorByName(s, Color.Indigo); } }

        public string name { get { return tmpl.type; } }

        public Challenge quest_challenge { get { return quest==null ? null : quest.marker.challenge; } }
        /// <summary>
        /// Uses the bound quest's challenge image and falls back to the scenario's next quest.
        /// </summary>
        public Bitmap quest_image { get { return q_i(quest_challenge) ?? q_i(Scenario.NextQuest); } }

        // ------------------------------------

        private Script(TypeElement t)
        {
            tmpl = t;
            // One random flag of the headline always becomes the first trouble when present.
            var hl = tmpl.Detail("headline").RndFlag();
            if (hl != null) troubles.Add(hl);
            List<string> ts = tmpl.DetailAsStrings("troubles");
            // Difficulty sets how many extra troubles are drawn; at difficulty 0 only the headline
            // is used, and the headline is removed from the pool first so it cannot repeat.
            if (ts != null && Game.World.Difficulty > 0)
            {
                ts.Remove(hl);
                troubles.SetAdd(ts.RndCount(Game.World.Difficulty));
            }

            string locs = tmpl.Detail("locations");
            if (locs != null)
            {
                loc = World.EmptyLocations.Where(m => m.IsTypeAnyKind(locs)).Rnd();
                // When no matching empty location exists, at still names a kind from the detail,
                // so the subtitle shows a place name.
                if (loc==null)
                    at = locs.RndFlag();
                else at = loc.name;
            }
            avatar_locked = tmpl.Detail("avatar lock");
            actor_locked = tmpl.Detail("actor lock");
            if (avatar_locked!=null) avatar_locked = avatar_locked.RndFlag();
            if (actor_locked!=null) actor_locked = actor_locked.RndFlag();

            string pa = tmpl.Detail("parade");
            if (pa != null) parade = Parade.Index.Get(pa);
        }

        // ---- Process

        public Script Start(Actor act=null, Avatar ava=null)
        {
            GUI.ClearHistory(this);
            // Outside a campaign the template is marked ignored, so Valid rejects it for later
            // picks.
            tmpl.ignore = Game.World.Campaign == null;

            string act_name = "";
            bool msk = true;

            string pre = tmpl.Detail("act");
            // Clears cached text from an earlier run so Refresh never replays it.
            txt_preface = txt_actor = txt_desc = txt_role = null;
            active_troubles.Clear();

            if (act!=null)
            {
                // msk stays true only if the actor has a creature matching the "actor" detail; in
                // that case the creature's name is shown in place of the actor's.
                msk &= act.creature != null;
                string hasc = tmpl.Detail("actor");
                if (msk) msk = hasc != null && act.creature.IsAny(hasc);
                if (msk) act_name = act.creature.name.CapitalizeAll();
                else act_name = act.name;

                string avan = "somebody";

                // Prefers an unbound avatar the actor already has a relation with.
                if (ava==null && act.relations.Any())
                    ava = act.relations.Keys.Where(a => !a.bound).Rnd();

                if (ava==null && avatar_locked!=null) ava = Stock.Avatars.Where(a => !a.bound).Rnd();
                // A random avatar is also needed when the preface has a "$" slot to fill.
                if (ava==null && pre!=null && pre.Contains("$")) ava = Stock.Avatars.Where(a => !a.bound).Rnd();

                if (ava != null)
                {
                    avan = ava.name;
                    if (avatar_locked!=null) ava.GoHome();
                }

                if (pre!=null)
                    GUI.PrintHistory(this, txt_preface = (pre.Replace("*",act_name).Replace("$",avan).Capitalize() + "."));

                if (act.creature==null)
                {
                    string cret = tmpl.Detail("creature");
                    // An actor without a creature receives one made from the template, is marked
                    // identified, and is stacked as a mystery.
                    if (cret != null) { Creature crt = new Creature(cret, act); act.identified = true; Mystery.Stack(crt, false); }
                }
            }
            else
            {
                if (pre!=null)
                    GUI.PrintHistory(this, txt_preface = pre.Capitalize() + ".");
            }

            actor = act;
            avatar = ava;

            // Switches each trouble on, then keeps and prints the ones that returned a Trouble.
            troubles.Select(t => Trouble.OnOff(t, true)).NotNull().Run(tro => { active_troubles.Add(tro); tro.Print(this); });

            if (act!=null)
            {
                string ds = act_name;
                // If the avatar is related to the actor, the actor is described through that
                // relation.
                if (ava!=null && act.relations.ContainsKey(ava)) ds = ava.name + "'s " + act.relations[ava];

                GUI.PrintHistory(this, txt_actor=ds, "actor");

                List<String> ap = tmpl.DetailAsStrings("actor");
                // Picks one of the template's actor flags that the actor currently holds, or null.
                string flg = ap == null ? null : ap.Where(f => act.active_story_flags.Contains(f)).Rnd();
                // A masked actor links the script to the actor's lead episode; otherwise a
                // matching story flag links it to a plot.
                if (msk) episode=act.episode_lead;
                else if (flg.IsContainedIn("witness,hit,framed,suspect"))
                    plot = act.LemonadePlots(flg).Rnd().plot as TheatrePlot;

                string file = "";
                if (flg!=null)
                {
                    // "hit" and "framed" are both shown as " - Witness"; other flags are shown
                    // capitalised.
                    if (flg=="hit" || flg=="framed") file = " - Witness";
                    else file = " - " + flg.Capitalize();
                }

                if (!msk)
                    GUI.PrintHistory(this, txt_role=(act.job.type.Capitalize() + file), "role");

                if (msk || flg!=null)
                {
                    // find a typesentence in facts, fill in the actor name (if needed) and print them out
                    List<Sentence> sens = act.facts.OfType<Sentence>()
                        .Where(f=> msk ? f.Masked(act) : f.Flags(act).Contains(flg)).ToList();

                    // Locked facts stay hidden until known, and every remaining fact becomes known
                    // once it is written up.
                    sens.RemoveAll(f => f.locked && !f.Known);
                    sens.Run(f => f.Known = true);
                    string sen = World.Writeup(sens, true, act, true);
                    if (sen!=null) GUI.PrintHistory(this, txt_desc = sen);
                }
            }

            // A quest is started only for scripts without a parade.
            if (parade==null)
                quest = Library.Quest.Start(quests.Rnd(), null);

            if (loc!=null && parade!=null)
            {
                // The location is enabled and its marker carries the parade until Stop.
                World.Enable(loc);
                parade_at = loc.marker;
                loc.marker.parade = parade;
            }
            else if (quest!=null)
            {
                // The quest becomes the script's location and place name.
                loc = quest;
                at = quest.name;
            }

            return this;
        }

        /// <summary>
        /// Reprints in the same order Start used: preface, troubles, actor, role, description.
        /// </summary>
        public Script Refresh()
        {
            GUI.ClearHistory(this);
            if (txt_preface!=null) GUI.PrintHistory(this, txt_preface);
            active_troubles.Run(tro => tro.Print(this));
            if (txt_actor!=null) GUI.PrintHistory(this, txt_actor, "actor");
            if (txt_role!=null) GUI.PrintHistory(this, txt_role, "role");
            if (txt_desc!=null) GUI.PrintHistory(this, txt_desc);
            return this;
        }

        public Script Stop()
        {
            // Switches off every trouble name, not only the ones that were active.
            troubles.Run(t => Trouble.OnOff(t, false));
            actor = null;
            avatar = null;
            challenge=null;
            plot=null;
            episode = null;
            if (quest!=null) quest.StopQuest();
            if (parade_at!=null) parade_at.parade = null;
            parade_at = null;
            loc = null;
            parade = null;

            World.Message(subtitle + " \"" + title + "\" concluded.", true);
            return this;
        }

        public static Script StartScript(string t, Actor act=null, Avatar ava=null)
        {
            Scenario.Begin();

            // Picks one random template of the role that passes Valid; returns null if none does.
            var tmpl = Mythos.Roles(t).Where(Valid).Rnd();
            if (tmpl==null) return null;

            Script s = new Script(tmpl);
            // The script joins Index before Start runs.
            Index.Add(s);
            s.Start(act, ava);
            GUI.ViewInfo = s;
            GUI.Info.savesignal = true;

            return s;
        }

        public static void StopScript()
        {
            // Iterates a copy, because StopScript removes entries from Index.
            Index.Clone().Run(s => { StopScript(s); });
        }

        public static Script StopScript(Script scr)
        {
            // Scripts not in Index are returned untouched, so repeated stops do nothing.
            if (Index.Contains(scr))
            {
                Index.Remove(scr);
                scr.Stop();
                World.fasttime = false;
                GUI.ViewInfo = scr;
            }
            return scr;
        }

        /// <summary>
        /// Locked finds scripts with a locked role, and Involved finds scripts where that role is
        /// free.
        /// </summary>
        public static Script Locked(Actor act) { return Index.FirstOrDefault(t => t.actor == act && t.actor_locked != null); }
        public static Script Locked(Avatar act) { return Index.FirstOrDefault(t => t.avatar == act && t.avatar_locked != null); }
        public static Script Involved(Actor act) { return Index.FirstOrDefault(t => t.actor == act && t.actor_locked == null); }
        public static Script Involved(Avatar act) { return Index.FirstOrDefault(t => t.avatar == act && t.avatar_locked == null); }
        /// <summary>
        /// Scripts are matched by reference to the challenge, plot or episode they hold.
        /// </summary>
        public static Script Quest(Challenge q) { return Index.FirstOrDefault(t => t.challenge == q); }
        public static Script Quest(Drama.Plot q) { return Index.FirstOrDefault(t => t.plot == q); }
        public static Script Quest(Episode q) { return Index.FirstOrDefault(t => t.episode == q); }

        public static IList<string> LemonadeFlags
        {
            // Collects, without duplicates, the actor flags of every lemonade or gang template.
            get { List<string> lst = new List<string>(); Mythos.Roles("lemonade|gang").Run(te => { var lf = te.DetailAsStrings("actor"); if (lf != null) lst.SetAdd(lf); }); return lst; }
        }

        public static Script StartScript(IList<Actor> cnd)
        {
            // Picks a random candidate with active lemonades and starts one of those roles for it.
            Actor act = cnd.Where(a => a.active_lemonades.Any()).Rnd();
            if (act != null) return StartScript(act.active_lemonades.Rnd(), act);
            return null;
        }
    }
}
