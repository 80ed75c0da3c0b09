/*
 * Builds the clue objects for generated mystery plots, and then ties them to the plot, its
 * location and its motive. CreateEvidence is the entry point. It fills in a missing backstory,
 * then switches on the plot type to one of the lower-case scene methods. Those methods call the
 * element builders (NewEvidence, NewDocument, Journal, SecretLetter and so on) to create evidence
 * and set owners, samples and traces. Every builder ends up in NewEvidence, which appends to the
 * shared Evidence.Index list. CreateEvidence relies on that: it collects everything appended after
 * its starting count and assigns it to the plot, turning site evidence into places. Many branches
 * depend on Rand, so repeated calls give different clues.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Drama;
using Engine;
using Environment;
using Game;
using Meta;

namespace Library
{
    // each plot gets a number of unique evidence items 
    static class EvidenceFactory
    {
        #region elements

        /// <summary>
        /// Root constructor that every other builder here goes through. When nam is null the name
        /// falls back to the type, so NewEvidence("site") is named "site". The item is appended to
        /// Evidence.Index at once. CreateEvidence finds a plot's new evidence by the index range it
        /// grew by, so evidence made without this method would not be attached to the plot.
        /// </summary>
        public static Evidence NewEvidence(string typ, string nam = null)
        {
            var ev = new Evidence (); 

            ev.type = typ;
            ev.name = nam ?? ev.type;

            Evidence.Index.Add(ev);
            return ev;
        }

        public static Evidence NewDocument(string typ, string nam = null)
        {
            // Only clippings get a default name other than their type. Every other type keeps the
            // type as its name when nam is null, for example "journal".
            if (nam == null && typ == "clipping") nam = "recent article";
            var ev = NewEvidence(typ, nam);

            if (ev != null)
            {
                // Each document gets the etype "document" and an icon chosen by type. Icon
                // receives one sprite name or a comma-separated list of names. Unknown types such
                // as "record", "documents" or "testament" fall through to "document0", and callers
                // like LastTestament override the icon afterwards.
                ev.etype = "document";
                if (ev.type == "journal") ev.Icon("book0");
                else if (ev.type == "clipping") ev.Icon("article0,article1");  
                else if (ev.type == "manuscript") ev.Icon("manu0,manu1");             
                else if (ev.type == "letter") ev.Icon("blackmail");
                else if (ev.type == "note") ev.Icon("blackmail");
                else if (ev.type == "spellbook") ev.Icon("book1,book2");
                else if (ev.type == "photo") ev.Icon("photos");
                else if (ev.type == "map") ev.Icon("map0");
                else ev.Icon("document0");  
                return ev;
            }
            return null;       
        }

        public static Evidence MakePlace(Evidence ev, TypeElement pl)
        {
            // Turns an evidence item into a place. The old name moves to tit, and the name becomes
            // the place element's type. For example, evidence named "hideout" placed at an element
            // of type "warehouse" gets tit "hideout" and name "warehouse", or "<dark word>
            // warehouse" when the element lists "dark" variants.
            ev.tit = ev.name;
            ev.name = pl.type;
            var dk = pl.DetailAsStrings("dark").Rnd();
            if (dk != null) ev.name = dk + " " + ev.name;
            ev.place = pl;
            // Spookiness adds up rather than being replaced, so any spooky value already on the
            // evidence is kept and raised by the place's "spooky" detail (0 when absent).
            ev.spooky += pl.DetailAsInt("spooky", 0);
            var icon = pl.Detail("icon");
            // The place's icon is used only when Sprites.Bitmap returns a bitmap. Otherwise the
            // evidence keeps the icon it was built with.
            if (icon != null) ev.icon.bitmap = Sprites.Bitmap(icon) ?? ev.icon.bitmap; 
            return ev;
        }

        /// <summary>
        /// Set by CreateEvidence to the plot being processed.
        /// </summary>
        static Plot curPlot;

        /// <summary>
        /// Picks a random place from the candidates, preferring places whose "events" detail passes
        /// plot.Test on "kinds". If no candidate matches, the filter is dropped and the full list
        /// is used, so a plot with no fitting place still gets a place.
        /// </summary>
        public static Evidence MakePlace(Evidence ev, List<TypeElement> cnd, TypeElement plot = null)
        {
            if (plot != null)
            {
                // select events that match the plot
                var sel = cnd.Where(f => { var e = f.Detail("events");  return e != null && plot.Test(e, "kinds"); }).ToList();
                if (sel.Any()) cnd = sel;
            }
        
            return MakePlace(ev, cnd.Rnd());
        }

        /// <summary>
        /// Gets candidate place elements from Mythos.Roles for the filter string flt. When flg is
        /// given, only candidates whose "flags" detail contains flg are kept. A null flg keeps
        /// every candidate.
        /// </summary>
        public static List<TypeElement> FlagSelect(string flt, string flg = null)
        {
            var cnd = Mythos.Roles(flt, false, false, false);
            if (flg != null)
            {
                cnd.RemoveAll(pl => { return !(flg.IsContainedIn(pl.Detail("flags"))); });
            }
            return cnd;
        }

        /// <summary>
        /// Tries three candidate sets in order. First the location's "places" with the evidence
        /// flag, then its "surplaces" with the flag, and last its "places" with the flag ignored.
        /// The last step means a flag no place carries still yields a place, as long as the
        /// location lists any "places".
        /// </summary>
        public static Evidence MakePlace(Evidence ev, Location at, TypeElement plot = null)
        {
            var loc = at.element_type.Detail("places");
            var cnd = FlagSelect(loc, ev.flag);
            if (!cnd.Any())
            {
                cnd = FlagSelect(at.element_type.Detail("surplaces"), ev.flag);
                if (!cnd.Any()) cnd = FlagSelect(loc);
            }
            return MakePlace(ev, cnd, plot);
        }

        /// <summary>
        /// Builds a "site" evidence named "phenomenon" for a phenomenon and places it among the
        /// places of the phenomenon's location.
        /// </summary>
        public static Evidence NewPhenomenon(Phenomenon ph)
        {
            var ep = Library.EvidenceFactory.NewEvidence("site", "phenomenon");
            ep.desc = ph.personal;
            ep.icon.bitmap = Sprites.Bitmap("serial");
            ep.tit = ep.name;
            var cnd = Mythos.Roles(ph.about.at.element_type.Detail("places"), false, false, false);
            // Indoor phenomena are limited to candidates marked "interior". If none exists, the
            // location's "office" detail is used as a fallback, or the type named "office" when
            // that detail is missing, so the candidate list is never left empty.
            if (!ph.exterior)
            {
                cnd = cnd.Where(c => { return c.DetailBool("interior"); }).ToList();
                var off = ph.about.at.element_type.Detail("office") ?? "office";
                if (!cnd.Any()) cnd.Add(TypeElement.Types[off]);
            }
            return MakePlace(ep, cnd);
        }

        /// <summary>
        /// Adds a suspect trace for a random group of onstage persons plus the perpetrator. The
        /// others are drawn from persons who are not the perpetrator, victim or offended party, and
        /// their number comes from Rand.Rnd(min - 1, max - 1). With the defaults that is
        /// Rand.Rnd(2, 3), and the perpetrator makes one more.
        /// </summary>
        public static Evidence AddSuspectList(Evidence ev, TheatrePlot p, int min = 3, int max = 4)
        {
            var sh = Rand.RndCount(Element.Collect("!perpetrator+person+!victim+!offended party", p.onstage, "kinds"), Rand.Rnd(min - 1, max - 1)).ToList();
            // The perpetrator is added after the random draw, so the list always includes them
            // whatever the draw returned.
            sh.Add(p.Feature("perpetrator"));
            foreach (var sp in Rand.RndFloat(sh, 1))
            {
                // Each suspect is recorded either by the full trace (null detail) or only by
                // initials, chosen at random.
                ev.AddIdentityTrace(sp.AsNode(), "suspect", Rand.Chance(1) ? null : "initials");
            }
            return ev;
        }

        /// <summary>
        /// Builds a guest list in the same way as AddSuspectList, but with two featured persons a
        /// and b always added. The random draw takes min - 2 to max - 2 other persons, so the
        /// defaults give Rand.Rnd(2, 4) others plus a and b. Every guest gets an initials identity
        /// trace and a signature.
        /// </summary>
        public static Evidence AddHotelRegistry(Evidence ev, TheatrePlot p, string a, string b, int min = 4, int max = 6)
        {
            var sh = Rand.RndCount(Element.Collect("!" + a + "+!" + b + "+person", p.onstage, "kinds"), Rand.Rnd(min - 2, max - 2)).ToList();
            sh.Add(p.Feature(a));
            sh.Add(p.Feature(b));
            foreach (var sp in Rand.RndFloat(sh, 1))
            {
                ev.AddIdentityTrace(sp.AsNode(), "guest", "initials");
                ev.AddSignature(sp.AsNode());
            }
            return ev;
        }

        /// <summary>
        /// Builds a will, with the testator's identity and signature and the heir's identity. The
        /// owner is either party at random, so the will may turn up with either of them.
        /// </summary>
        public static Evidence LastTestament(INode f, INode t, string n)
        {
            var wl = Library.EvidenceFactory.NewDocument("testament", n);
            // Replaces the icon that NewDocument gave the unknown "testament" type.
            wl.Icon("testament,documents0");
            wl.AddTrace(f, "identity", "will");
            wl.AddTrace(f, "identifier", "signature");
            wl.AddTrace(t, "identity", "heir");
            if (Rand.Chance(1)) wl.owner = f; else wl.owner = t;
            return wl;
        }

        /// <summary>
        /// An open letter: sender, receiver, handwriting, signature and address are all shown.
        /// Sometimes a fingerprint from either party is added. The receiver always holds it.
        /// </summary>
        public static Evidence PersonalLetter(INode f, INode t, string n)
        {
            var lp = Library.EvidenceFactory.NewDocument("letter", n);
            lp.AddSender(f);
            lp.AddReceiver(t);
            lp.AddHandwriting(f);
            lp.AddSignature(f);
            lp.AddAddress(t);
            if (Rand.Chance(1)) { if (Rand.Chance(1)) lp.AddFingerprint(f); else lp.AddFingerprint(t); }
            lp.owner = t;
            return lp;
        }

        /// <summary>
        /// A secret letter hides its origin more than PersonalLetter does. Sender and receiver each
        /// appear only sometimes, and only as one or more initials. There is no signature, and it
        /// is either handwritten or typed. The address of the receiver is always present.
        /// </summary>
        public static Evidence SecretLetter(INode f, INode t, string n)
        {
            var ev = Library.EvidenceFactory.NewDocument("letter", n);
            if (Rand.Chance(1)) ev.AddSender(f, Rand.Chance(1) ? "initial" : "initials");
            if (Rand.Chance(1)) ev.AddReceiver(t, Rand.Chance(1) ? "initial" : "initials");
            if (Rand.Chance(1)) ev.AddHandwriting(f); else ev.AddTypewriter(f);
            ev.AddAddress(t);
            if (Rand.Chance(1)) { if (Rand.Chance(1)) ev.AddFingerprint(f); else ev.AddFingerprint(t); }
            ev.owner = t;
            return ev;
        }

        public static Evidence Journal(INode f, string n)
        {
            var ev = Rand.Chance(2) ? Library.EvidenceFactory.NewDocument("journal") : Library.EvidenceFactory.NewDocument("letter", "personal letter");
            ev.desc = "\"..." + n + "...\"";
            ev.AddHandwriting(f);
            ev.owner = f;
            return ev;
        }

        /// <summary>
        /// A silver keepsake given by f to t. The item list depends on whether the giver's Role is
        /// male. The engravings of either party and t's fingerprint are each added at random. The
        /// item is owned by the receiver.
        /// </summary>
        public static Evidence Gift(INode f, INode t)
        {
            var val = (f.AsRole() as Role);
            string itm; 
            if (val.male) itm = "tobacco box,pocket watch,pen knife,ring,wrist watch".MakeFlags().Rnd();
            else itm = "medallion,ring,necklace,wrist watch".MakeFlags().Rnd();
            itm = "silver " + itm;
            var ev = Library.EvidenceFactory.NewEvidence("gift", itm);
            if (Rand.Chance(1)) ev.AddIdentityTrace(f, "engraving", Rand.Chance(1) ? "initial" : "initials");
            if (Rand.Chance(1)) ev.AddIdentityTrace(t, "engraving", Rand.Chance(1) ? "initial" : "initials");
            if (Rand.Chance(1)) ev.AddFingerprint(t);
            ev.owner = t;
            // etype is set here because NewEvidence leaves it unset, while documents get theirs in
            // NewDocument.
            ev.etype = "item";
            return ev;
        }

        #endregion


        #region plot structure

        /// <summary>
        /// Two random items of the blackmailed person's evidence pass to the blackmailer. The
        /// victim hates the blackmailer, receives a secret letter, and writes a journal entry
        /// naming the blackmailer by initials.
        /// </summary>
        public static void blackmail(TheatrePlot plot)
        {
            plot.is_motive = true;
            var cr = plot.Actor("blackmailer");
            var ed = plot.Actor("blackmailed");
            foreach (var ev in Rand.RndCount(ed.evidence, 2)) ev.owner = cr;
            ed.Hate(cr);
            var le = SecretLetter(cr, ed, "blackmail letter");
            le.icon.bitmap = Sprites.Bitmap("blackmail");
            // solve links the clue to the plot it reveals. The entry written by ed.Journal (an
            // Actor method) sets no solve here.
            le.solve = plot;
            var ss = cr.meta.ToString("initial", ' ');
            ed.Journal(ss + " is blackmailing me");
        }

        /// <summary>
        /// Both lovers write journal entries about each other. The single solving clue is either a
        /// gift or a secret love letter from the lover to the cheater. The spouse actor is looked
        /// up but not used here.
        /// </summary>
        public static void affair(TheatrePlot plot)
        {
            plot.is_motive = true;
            var at = plot.Actor("lover");
            var ed = plot.Actor("cheater");
            var sp = plot.Actor("spouse");
            var ss = ed.meta.ToString("initial", ' ');
            var tt = at.meta.ToString("initial", ' ');
            at.Journal(ss + " is the love of my life");
            ed.Journal(tt + " is the love of my life");
            if (Rand.Chance(1))
            {
                var gf = Gift(at, ed).Icon("gift");
                gf.solve = plot;
            }
            else
            {
                var lv = SecretLetter(at, ed, "love letter");
                lv.icon.bitmap = Sprites.Bitmap("blackmail");
                lv.solve = plot;
                // Only the love-letter branch sets solution, to 1.
                lv.solution = 1;
            }
        }
            
        /// <summary>
        /// The avenger hates the prey. If a "cold case" actor exists, two of its evidence items
        /// pass to the avenger. The solving clue is the avenger's own journal naming the prey by
        /// initials.
        /// </summary>
        public static void revenge(TheatrePlot plot)
        {
            plot.is_motive = true;
            var cr = plot.Actor("avenger");
            var vc = plot.Actor("prey");
            var cm = plot.Actor("cold case");
            cr.Hate(vc);
            if (cm != null)
                foreach (var ev in Rand.RndCount(cm.evidence, 2)) ev.owner = cr;

            var jp = Journal(cr, "I will have my revenge on " + vc.ToString("initials", ' '));
            jp.solve = plot;
        }

        /// <summary>
        /// The will from LastTestament is the solving clue. Its icon is then set again to the
        /// single "testament" sprite.
        /// </summary>
        public static void inheritance(TheatrePlot plot)
        {
            plot.is_motive = true;
            var cr = plot.Actor("willmaker");
            var vc = plot.Actor("heir");
            var wl = LastTestament(cr, vc, "last testament");
            wl.Icon("testament");
            wl.solve = plot;
        }

        /// <summary>
        /// The solving clue is the cleaner's journal naming the target. The format string passed to
        /// ToString is "initials knows too much...".
        /// </summary>
        public static void coverup(TheatrePlot plot)
        {
            plot.is_motive = true;
            var cr = plot.Actor("cleaner");
            var vc = plot.Actor("target");
            var jp = Journal(cr, vc.ToString("initials knows too much...", ' '));
            jp.solve = plot;
        }        

        public static void falsevictim(TheatrePlot plot)
        {
        }


        // SCENES

        static void VerifyMotive(TheatrePlot plot, string m, string w, bool keep = false)
        {
            var me = plot.Actor(m);
            var we = plot.Actor(w);
            plot.no_motive = true;
            // With keep, the direct backstory is used as it is: the backstory itself if it is a
            // motive plot, else its own motive. The chain walk below runs only when that gives
            // null.
            if (keep && plot.backstory != null)
            {
                if (plot.backstory.is_motive)
                    plot.motive = plot.backstory;
                else plot.motive = plot.backstory.motive;
                if (plot.motive != null) return; 
            }

            // The plot parameter is reused as the cursor walking the backstory chain, so np keeps
            // the original plot that receives the motive. The nearest ancestor whose actors
            // include both me and we wins. If none does, motive is left as it was.
            var np = plot;
            while ((plot = plot.backstory) != null)
            {
                var cp = plot.Actors();
                if (cp.Contains(me) && cp.Contains(we))
                {
                    np.motive = plot;
                    return;
                }
            }
        }

        /// <summary>
        /// Marks a scene with one trace per candidate: a fingerprint, else a footprint, else
        /// cigarette butts, chosen at random. Each candidate leaves exactly one trace. The list is
        /// drawn again through Rand.RndCount with its full count, so the traces follow the order
        /// that call returns.
        /// </summary>
        static void TraceScene(Evidence ms, List<Actor> cand)
        {
            cand = Rand.RndCount(cand, cand.Count).ToList();
            // Sets the base difficulty. MurderScene raises it to 2 after this call, so the order
            // of those two steps matters.
            ms.diff = 1;
            foreach (var cm in cand)
            {
                if (Rand.Chance(1)) ms.AddFingerprint(cm);
                else if (Rand.Chance(1)) ms.AddFootprint(cm);
                else ms.AddTrace(cm, "trace", "cigarette butts", false, false);
            }            
        }

        /// <summary>
        /// The candidates who leave traces are the witness, living staff of the plot location and
        /// the victim's living associates. These are cut down to a random number from Rand.Rnd(4,
        /// 6).
        /// </summary>
        static void MurderScene(TheatrePlot plot, Evidence ms, Actor we, Actor ma = null, Actor wi = null)
        {
            var cand = new List<Actor>();
            if (wi != null) cand.Add(wi);
            if (plot.at != null) cand.AddRange(plot.at.workplace.Where(c => !c.dead));
            cand.AddRange(we.associates.Where(c => !c.dead));
            cand = Rand.RndCount(cand, Rand.Rnd(4, 6)).ToList();
            // The killer is removed and then appended, so they appear exactly once and always
            // leave a trace, even when the random cut dropped them or they were never a candidate.
            if (ma != null) { cand.Remove(ma); cand.Add(ma); }
            TraceScene(ms, cand);
            ms.solve = plot;
            ms.diff = 2;
        }

        /// <summary>
        /// Kills the victim, adds a trace scene at the place of death, and hands two of the
        /// victim's evidence items to the killer. The serial flag is not read in this method.
        /// </summary>
        public static void murder(TheatrePlot plot, bool serial)
        {
            plot.is_motive = true;
            var we = plot.Actor("victim");
            var ma = plot.Actor("killer");
            var wi = plot.Actor("witness");
            ma.power += 1;
            we.Hate(ma);
            if (wi != null)
            {
                // A witness becomes a target of the killer. Their journal is the solving clue that
                // points at this plot.
                ma.Hate(wi, true);
                var jp = Journal(wi, "I saw a murder");
                jp.solve = plot;
            }

            // A killer with a creature kills through that creature. Otherwise the death gets a
            // random value from Rand.Rnd(1, 2).
            if (ma != null && ma.creature != null)
                we.Die(new Death(ma.creature));
            else
                we.Die(new Death(Rand.Rnd(1, 2)));

            we.death_plot = plot;
            if (we.death_scene != null)
            {
                MurderScene(plot, we.death_scene, we, ma, wi);
                // The victim's blood is always sampled at the scene, while the killer's blood is
                // added only sometimes.
                we.death_scene.samples.Add(we.blood);
                if (Rand.Chance(3))
                    we.death_scene.samples.Add(ma.blood);
            }

            foreach (var ev in Rand.RndCount(we.evidence, 2)) ev.owner = ma;
            var nd = plot.node as Adventure.Node;
            // A masked killer's creature image becomes the plot node's icon, except in
            // self-defense plots.
            if (ma.masked && plot.type != "self defense") nd.icon.bitmap = ma.creature.image;
        }

        /// <summary>
        /// Handles a non-violent death. A corpse that is already dead is left untouched. A
        /// "disease" actor gives a disease death, and otherwise the death gets the value 0.
        /// </summary>
        public static void death(TheatrePlot plot)
        {
            var we = plot.Actor("corpse");
            if (!we.dead)
            {
                var ds = plot.Actor("disease");
                var wi = plot.Actor("witness");
                if (ds != null)
                    we.Die(new Death("disease"));
                else 
                    we.Die(new Death(0));

                // The death belongs to the backstory when there is one, so the death is tied to
                // the story that caused it.
                we.death_plot = plot.backstory ?? plot;
                if (we.death_scene != null)
                {

                    MurderScene(plot, we.death_scene, we, null, null);
                    we.death_scene.samples.Add(we.blood);
                    if (ds != null) we.death_scene.samples.Add(new Flask());
                    // Overrides the solve that MurderScene set to plot, so the scene solves the
                    // same plot as death_plot.
                    we.death_scene.solve = we.death_plot;
                }
            }
        }
            
        /// <summary>
        /// A creature kills the victim. With a summoner, the victim's evidence goes to the summoner
        /// and a spellbook treasure is the solving clue. Without one, the evidence goes to the
        /// creature and VerifyMotive looks for an earlier plot linking creature and victim.
        /// </summary>
        public static void slaughter(TheatrePlot plot)
        {
            var we = plot.Actor("victim");
            var ma = plot.Actor("creature");
            var wi = plot.Actor("witness");
            var sm = plot.Actor("summoner");
            foreach (var ev in Rand.RndCount(we.evidence, 2)) ev.owner = sm ?? ma;
            if (sm != null)
            {
                var sb = NewDocument("spellbook");
                sb.is_treasure = "tome";
                sb.owner = sm;
                sb.solve = plot;
            }
            else
                VerifyMotive(plot, "creature", "victim");

            ma.power += 1;
            we.Die(new Death(ma.creature));
            if (wi != null)
            {
                ma.Hate(wi);
                if (Rand.Chance(1))
                {
                    var jp = Journal(wi, "I saw something horrible.");
                    jp.solve = plot;
                }
            }

            we.death_plot = plot; 
            if (we.death_scene != null)
            {
                MurderScene(plot, we.death_scene, we, null, wi);
                we.death_scene.samples.Add(we.blood);
                // Samples at the scene are the victim's blood, the creature's blood and one Flask.
                we.death_scene.samples.Add(ma.blood);
                we.death_scene.samples.Add(new Flask());
            }
            var nd = plot.node as Adventure.Node;
            // The plot node shows the creature's image.
            nd.icon.bitmap = ma.creature.image;
        }

        /// <summary>
        /// Die returns the death-scene evidence, and it is kept as ma. Cultist blood samples,
        /// traces and samples are all added to it.
        /// </summary>
        public static void sacrifice(TheatrePlot plot)
        {
            plot.is_motive = true;
            var we = plot.Actor("victim");
            var wi = plot.Actor("witness");
            var ma = we.Die(new Death(Checks.mayhem));
            // Every cultist gains power and is hated by the victim. Each cultist hates the
            // witness, sometimes leaves blood at the scene, and receives one of the victim's
            // evidence items.
            foreach (var ci in plot.Actors("cultist"))
            {
                ci.power += 1;
                we.Hate(ci);
                if (wi != null) ci.Hate(wi);
                if (Rand.Chance(2)) ma.samples.Add(ci.blood);
                foreach (var ev in Rand.RndCount(we.evidence, 1)) ev.owner = ci;
            }
            if (wi != null)
            {
                var jp = Journal(wi, "I saw a sacrifice");
                jp.solve = plot;
            }

            // Only one randomly drawn cultist leaves a trace at the scene.
            TraceScene(ma, Rand.RndCount(plot.Actors("cultist"), 1).ToList());
            ma.solve = plot;
            we.death_plot = plot;
            ma.samples.Add(new Flask());
            ma.samples.Add(we.blood);
        }

        /// <summary>
        /// Shows the creature on the plot node. A spectator is hated by the creature and sometimes
        /// leaves a journal entry that solves the plot.
        /// </summary>
        public static void sighting(TheatrePlot plot)
        {
            var ma = plot.Actor("creature");
            var wi = plot.Actor("spectator");
            var nd = plot.node as Adventure.Node;
            nd.icon.bitmap = ma.creature.image;
            if (wi != null)
            {
                ma.Hate(wi);
                if (Rand.Chance(2))
                {
                    var jp = Journal(wi, "I saw a monster");
                    jp.solve = plot;
                }
            }
            nd.icon.bitmap = ma.creature.image;
        }

        /// <summary>
        /// Shows the stalker's creature image on the plot node, and makes the stalker hate the
        /// target when a target exists.
        /// </summary>
        public static void stalking(TheatrePlot plot)
        { 
            var cr = plot.Actor("stalker");
            var vc = plot.Actor("target");
            var nd = plot.node as Adventure.Node;
            nd.icon.bitmap = cr.creature.image;
            if (vc != null) cr.Hate(vc);
        }

        /// <summary>
        /// The offended party hates the thief. The solving clue is one of three, chosen at random:
        /// a suspect list naming the offended party and some suspects with the stolen item as a
        /// topic, a valuable, or a case held by the thief.
        /// </summary>
        public static void theft(TheatrePlot plot)
        {
            plot.is_motive = true;
            var io = plot.Actor("stolen item");
            var vc = plot.Actor("offended party");
            var cr = plot.Actor("thief");
            vc.Hate(cr, true);

            if (Rand.Chance(1))
            {
                var wi = NewDocument("record", "suspect list");
                wi.solve = plot;
                wi.AddIdentityTrace(vc, "offended party", null);
                AddSuspectList(wi, plot, 3, 4);
                wi.topics.Add(io);
                // Repeats the etype that NewDocument already set.
                wi.etype = "document";
            }
            else if (Rand.Chance(1))
            {
                var wi = NewEvidence("diamond,gemstone,jewelry".RndFlag());
                wi.Icon("diamond");
                wi.solve = plot;
                wi.owner = cr;
            }
            else
            {
                var wi = NewEvidence("suitcase,briefcase".RndFlag());
                wi.Icon("suitcase");
                wi.solve = plot;
                wi.owner = cr;
            }
        }

        public static void haunting(TheatrePlot plot)
        {
        }

        /// <summary>
        /// The solving clue is either an expedition photo or an expedition map.
        /// </summary>
        public static void expedition(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ep = NewDocument("photo", "expedition photo");
                ep.solve = plot;
            }
            else
            {
                var ep = NewDocument("map", "expedition map");
                ep.solve = plot;
            }
        }

        /// <summary>
        /// The solving clue is a signature ring.
        /// </summary>
        public static void conspiracy(TheatrePlot plot)
        {
            var ps = NewEvidence("item", "signature ring");
            ps.solve = plot;
        }

        /// <summary>
        /// A ritual site where every cultist gains power. Up to two drawn cultists leave traces,
        /// one random cultist's blood is sampled, and two flasks are added.
        /// </summary>
        public static void ritual(TheatrePlot plot)
        {
            var ms = NewEvidence("site", "ritual site");
            ms.icon.bitmap = Sprites.Bitmap("ritual2");
            foreach (var ci in plot.Actors("cultist")) ci.power += 1;
            TraceScene(ms, Rand.RndCount(plot.Actors("cultist"), 2).ToList());
            ms.samples.Add(plot.Actors("cultist").Rnd().blood);
            ms.solve = plot;
            ms.samples.Add(new Flask());
            ms.samples.Add(new Flask());
        }

        /// <summary>
        /// The solving clue is either a spellbook treasure or a summoning circle with summoner
        /// traces and blood from the summoned creature and one summoner.
        /// </summary>
        public static void summoning(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var bk = NewDocument("spellbook");
                bk.solve = plot;
                bk.is_treasure = "tome";
            }
            else
            {
                var ms = NewEvidence("site", "summoning circle");
                ms.icon.bitmap = Sprites.Bitmap("circle");
                foreach (var ci in plot.Actors("summoner")) ci.power += 1;
                TraceScene(ms, Rand.RndCount(plot.Actors("summoner"), 2).ToList());
                ms.solve = plot;
                ms.samples.Add(plot.Actor("summoned").blood);
                ms.samples.Add(plot.Actors("summoner").Rnd().blood);
            }
            (plot.Actor("summoned").creature.cause as IList<Actor>).SetAdd(plot.Actors("summoner"));
        }

        /// <summary>
        /// A laboratory site with traces from up to four drawn scientists and two flasks.
        /// </summary>
        public static void experiment(TheatrePlot plot)
        {
            var ms = NewEvidence("site", "laboratory");
            ms.icon.bitmap = Sprites.Bitmap("laboratory");
            TraceScene(ms, Rand.RndCount(plot.Actors("scientist"), 4).ToList());
            ms.solve = plot;
            ms.samples.Add(new Flask());
            ms.samples.Add(new Flask());
         }

        /// <summary>
        /// Creates blueprints only. No solve is set, so the document still joins the plot through
        /// CreateEvidence but solves nothing.
        /// </summary>
        public static void discovery(TheatrePlot plot)
        {
            var ma = NewDocument("documents", "blueprints");
        }

        /// <summary>
        /// Blueprints that solve the plot and count as an "invention" treasure.
        /// </summary>
        public static void invention(TheatrePlot plot)
        {
            var ma = NewDocument("documents", "blueprints");
            ma.solve = plot;
            ma.is_treasure = "invention";
        }

        public static void infestation(TheatrePlot plot)
        {
            var ma = NewDocument("documents", "odd traces report");
            ma.solve = plot;
        }

        public static void outbreak(TheatrePlot plot)
        {
            var ma = NewDocument("documents", "outbreak observation report");
            ma.solve = plot;
        }

        /// <summary>
        /// Sometimes creates medical files named after the "infected" feature. No branch of
        /// CreateEvidence calls this method.
        /// </summary>
        public static void infection2(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("documents", plot.Feature("infected").unique_name + "'s medical files");
                ma.solve = plot;
            };
        }

        public static void patientzero(TheatrePlot plot)
        {
            // ---'s medical files
            var ma = NewDocument("documents", plot.Feature("patient zero").unique_name + "'s medical files");
            ma.solve = plot;
        }

        /// <summary>
        /// The solving clue is a journal with the default name "journal".
        /// </summary>
        public static void hunting(TheatrePlot plot)
        {
            plot.is_motive = true;
            var ma = NewDocument("journal", null);
            ma.solve = plot;
        }

        /// <summary>
        /// The solving clue is either an alien artefact treasure or a UFO photo.
        /// </summary>
        public static void landing(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewEvidence("artefact", "alien artefact").Icon("artefact");
                ma.solve = plot;
                ma.is_treasure = "alien";
            }
            else
            {
                var ma = NewDocument("photo", "UFO photo");
                ma.Icon("ufo");
                ma.solve = plot;
            }
        }

        /// <summary>
        /// The therapy files solve the backstory when there is one, so the madness points to what
        /// caused it.
        /// </summary>
        public static void insanity(TheatrePlot plot)
        {
            plot.is_motive = true;
            var ma = NewDocument("documents", plot.Feature("lunatic").unique_name + "'s therapy files");
            ma.solve = plot.backstory ?? plot;
        }

        public static void bodyswap(TheatrePlot plot)
        {
            var ma = NewDocument("documents", "weird obduction report");
            ma.solve = plot;
        }

        /// <summary>
        /// The solving clue is either a journal or an old article.
        /// </summary>
        public static void embrace(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("journal");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("clipping", "old article");
                ma.solve = plot;
            }
        }

        /// <summary>
        /// Picks a ship log, then an exotic photo, then a newspaper clip. journey below gives the
        /// same three options with the last two in reverse order.
        /// </summary>
        public static void abroad(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("journal", "ship log");
                ma.solve = plot;
            }
            else if (Rand.Chance(1))
            {
                var ma = NewDocument("photo", "exotic photo");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("clipping", "newspaper clip");
                ma.solve = plot;
            }
        }

        public static void journey(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("journal", "ship log");
                ma.solve = plot;
            }
            else if (Rand.Chance(1))
            {
                var ma = NewDocument("clipping", "newspaper clip");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("photo", "exotic photo");
                ma.solve = plot;
            }
        }

        /// <summary>
        /// The solving clue is either a travel map or an exotic photo.
        /// </summary>
        public static void adventure(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("map", "travel map");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("photo", "exotic photo");
                ma.solve = plot;
            }
        }

        /// <summary>
        /// A plot with any "supernatural" feature always gets a manuscript. Otherwise the clue is
        /// an old article or an old photo, at random.
        /// </summary>
        public static void curse(TheatrePlot plot)
        {
            if (plot.Features("supernatural", ' ').Any())
            {
                var ma = NewDocument("manuscript");
                ma.solve = plot;
            }
            else if (Rand.Chance(1))
            {
                var ma = NewDocument("clipping", "old article");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("photo", "old photo");
                ma.solve = plot;
            }
        }

        /// <summary>
        /// The solving clue is either a journal or an old article.
        /// </summary>
        public static void initiation(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("journal");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("clipping", "old article");
                ma.solve = plot;
            }
            // "newspaper clippings, private journals" 
        }

        /// <summary>
        /// The solving clue is a suicide letter.
        /// </summary>
        public static void suicide(TheatrePlot plot)
        {
            var ma = NewDocument("letter", "suicide letter");
            ma.solve = plot;
        }        

        /// <summary>
        /// Called for the "infection" plot type. It gives the same medical records as patient.
        /// </summary>
        public static void infection(TheatrePlot plot)
        {
            var ma = NewDocument("record", "medical records");
            ma.solve = plot;
        }

        /// <summary>
        /// Called for "patient zero", instead of patientzero.
        /// </summary>
        public static void patient(TheatrePlot plot)
        {
            var ma = NewDocument("record", "medical records");
            ma.solve = plot;
        }

        public static void gateway(TheatrePlot plot)
        {
        }

        /// <summary>
        /// Excavation reports use the map icon in place of the generic document icon. Otherwise the
        /// clue is an excavation photo.
        /// </summary>
        public static void excavation(TheatrePlot plot)
        {
            if (Rand.Chance(1))
            {
                var ma = NewDocument("documents", "excavation reports");
                ma.Icon("map0");
                ma.solve = plot;
            }
            else
            {
                var ma = NewDocument("photo", "excavation photo");
                ma.solve = plot;
            }
        }

        #endregion

        /// <summary>
        /// Entry point for one plot. The evidence index size is recorded first, and every item
        /// appended after that by the chosen branch belongs to this plot. Motive flags are set
        /// before the scene methods run: is_motive marks this plot as a possible motive for later
        /// plots, and no_motive stops the linking at the end. VerifyMotive also sets no_motive.
        /// </summary>
        public static void CreateEvidence(TheatrePlot plot)
        {
            // Snapshot of Evidence.Index before any evidence is created for this plot.
            var oe = Evidence.Index.Count;

            curPlot = plot;

            // With no backstory, the first onstage role that has a past supplies it. That past's
            // plot is used as a TheatrePlot, and the scene methods and motive linking then read
            // it.
            if (plot.backstory == null) // backstory involved just-linked personal past stories?
            {
                foreach (var ro in plot.onstage)
                {
                    if (ro.past != null)
                    {
                        plot.backstory = ro.past.plot as TheatrePlot;
                        break;
                    }
                }
            }

            switch (plot.type)
            {
                case "adventure": plot.no_motive = true; adventure(plot); break;
                case "infection": plot.no_motive = true; infection(plot); break;
                case "patient zero": plot.no_motive = true; patient(plot); break;
                case "excavation": plot.no_motive = true; excavation(plot); break;
                case "journey": plot.no_motive = true; journey(plot); break;
                case "abroad": plot.no_motive = true; abroad(plot); break;
                case "initiation": plot.no_motive = true; initiation(plot); break;
                case "family curse": plot.no_motive = true; curse(plot); break;
                // These background plot types share one clue, an old article or photo, which
                // solves the backstory when there is one.
                case "family history": case "scholarship": case "local": case "murky past":
                    plot.no_motive = true; 
                    var bs = Rand.Chance(1) ? NewDocument("clipping", "old article") : NewDocument("photo", "old photo");
                    bs.solve = plot.backstory ?? plot; break;
                case "ritual": plot.no_motive = true; ritual(plot); break;
                case "summoning": plot.no_motive = true; plot.is_motive = true; summoning(plot); break;
                case "insanity": plot.is_motive = true; insanity(plot); break;
                case "infestation": infestation(plot); break;
                case "body swap": bodyswap(plot); break;
                case "expedition": plot.no_motive = true; expedition(plot); break;
                case "experiment": plot.no_motive = true; plot.is_motive = true; experiment(plot); break;
                case "landing": plot.no_motive = true; plot.is_motive = true; landing(plot); break;
                case "invention": plot.no_motive = true; plot.is_motive = true; invention(plot); break;
                case "fortune": plot.no_motive = true; plot.is_motive = true; break;
                case "discovery": plot.no_motive = true; plot.is_motive = true; discovery(plot); break;
                case "outbreak": plot.no_motive = true; plot.is_motive = true; outbreak(plot); break;
                case "embrace": plot.no_motive = true; plot.is_motive = true; embrace(plot); break;
                case "conspiracy": plot.no_motive = true; plot.is_motive = true; conspiracy(plot);break;
                case "affair": plot.is_motive = true; VerifyMotive(plot, "cheater", "lover"); affair(plot); break;
                case "blackmail": plot.is_motive = true;  blackmail(plot); break;
                case "revenge": plot.is_motive = true;  revenge(plot); break;
                case "hunting": plot.is_motive = true; hunting(plot); break;
                case "coverup": plot.is_motive = true; coverup(plot); break;
                case "inheritance": plot.is_motive = true; VerifyMotive(plot, "heir", "magnate"); inheritance(plot); break;
                case "false victim": falsevictim(plot); break;
                // Murder and self defense share one handler. It is called with serial set to
                // false.
                case "murder": case "self defense": plot.is_motive = true; murder(plot, false); break; // motive by way of next plot
                case "slaughter": plot.is_motive = true; slaughter(plot); break;
                case "sighting": plot.is_motive = true; VerifyMotive(plot, "creature", "spectator"); sighting(plot); break;
                case "sacrifice": plot.is_motive = true; VerifyMotive(plot, "cultist", "victim"); sacrifice(plot); break;
                case "suicide": suicide(plot); break;
                case "death": plot.no_motive = true; death(plot); break;
                // A bribe keeps the direct backstory as its motive when one exists, then adds a
                // business letter or an incriminating photo.
                case "bribe": plot.is_motive = true; VerifyMotive(plot, "heir", "magnate", true); 
                    var em = Rand.Chance(1) ? NewDocument("letter", "business letter") : NewDocument("photo", "incriminating photo");
                    em.solve = plot;
                    break;
                case "hit": plot.is_motive = true; break;
                // Handled like bribe, but the alternative clue is a journal or a clipping.
                case "ripoff": plot.is_motive = true; VerifyMotive(plot, "heir", "magnate", true);
                    var rem = Rand.Chance(1) ? NewDocument("letter", "business letter") : NewDocument(Rand.Chance(1) ? "journal" : "clipping");
                    rem.solve = plot;
                    break;
                case "cult" : plot.no_motive = true; plot.is_motive = true; ritual(plot); break;
                case "stalking": plot.is_motive = true; VerifyMotive(plot, "stalker", "target");  stalking(plot); break;
                // A hideout site whose hideout is the "hidden" actor and where every hidden actor
                // leaves a trace. Like the other site evidence it becomes a place in the
                // assignment loop below, provided the plot has a location.
                case "hiding out":
                    var ms = NewEvidence("site", "hideout");
                    ms.icon.bitmap = Sprites.Bitmap("hideout");
                    ms.solve = plot.backstory ?? plot;
                    ms.hideout = plot.Actor("hidden");
                    TraceScene(ms, plot.Actors("hidden"));
                    break;
                case "theft": plot.is_motive = true; VerifyMotive(plot, "thief", "offended party"); theft(plot); break;
                // Marriage only looks for a motive link and creates no evidence. Any type without
                // a case creates nothing.
                case "marriage": VerifyMotive(plot, "husband", "wife"); break;
            }

            // assign evidence
            for (var i = oe; i < Evidence.Index.Count; i++)
            {
                // Everything in the index from the snapshot onward was created for this plot in
                // this call, including items from nested builders.
                var ev = Evidence.Index[i];
                ev.plot = plot;
                plot.evidence.Add(ev);
                if (plot.at != null)
                {
                    // Site evidence is renamed by MakePlace and added to the location's places
                    // instead of its evidence. Without a location, evidence stays only on the
                    // plot.
                    if (ev.site) plot.at.sites.Add(MakePlace(ev, plot.at, plot.element_type)); // sites, not evidence
                    else plot.at.evidence.Add(ev);
                }
            }

            // link motives
            if (!plot.no_motive && plot.backstory != null)
            {
                // The motive is the backstory itself if it is a motive plot, otherwise the
                // backstory's own motive, which may be null.
                if (plot.backstory.is_motive)
                    plot.motive = plot.backstory;
                else plot.motive = plot.backstory.motive;
            }
        
        }
    }
}
