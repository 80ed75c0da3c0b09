/*
 * Models one person in the game world: story counters, facts, equipment, relations and trace
 * images, plus views computed from them for display, combat and availability. The Drama.Role
 * constructor draws three random trace bitmaps. Cap then fills in job, gender, appearance,
 * equipment, contacts, facts, flag counters and a blood sample from the role metadata, and it must
 * run before anything that reads job, facts or blood. Die records a death and may attach a
 * creature and mark the actor missing. The friendly setter reveals hidden info the first time it
 * turns true. Costs, availability and relationship lists are recomputed from World and Stock
 * indexes on every read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Drama;
using Game;
using Engine;
using Library;
using Adventure;
using Meta;
using Environment;

namespace Environment
{
public partial class Actor : RoleNode, IEncounter
{
public Episode lead;
public IEncounter pic0;
public IEncounter pic1;
public bool retainer, dirty, missing, cultist, ally;
/// <summary>
/// Counts of facts carrying each flag, filled by Cap through CountFlagged; intrigue sums all of
/// them except evil.
/// </summary>
public int survivor, witness, hunter, sorcerer, suspect, framed, evil, hit, loon, lover;
/// <summary>
/// Cap sets minions to power, plus one for cultists; AddMeta sets blocked to -1 for hidden roles,
/// while heldup only treats values above zero as busy.
/// </summary>
public int minions, power, bonus, blocked;
/// <summary>
/// Any non-null text makes the actor unavailable and is shown capitalized as the reason.
/// </summary>
public string busy;
public bool no_follow;
public int follow_stage;
public bool masked;
public int importance;
/// <summary>
/// Backing field for friendly, whose setter runs its reveal steps only on a false-to-true change.
/// </summary>
private bool _friendly;
public bool helpful;
/// <summary>
/// -1 means not scanned; Roles shows power_scan + 1, so a value of 0 reads "Power 1".
/// </summary>
public int power_scan = -1;
public Creature creature;
public Death death;
public Evidence death_scene;
public TheatrePlot death_plot;
public TheatrePlot before;
public Location workplace;
public TypeElement job;
public List<TypeElement> gangs = new List <TypeElement> { };
public List<string> journal = new List<string> { };
public List<IFact> facts = new List<IFact> { };
public List<Location>
	places = new List <Location> { };
public List <Actor>
	associates = new List <Actor> { },
	hates = new List <Actor> { };
/// <summary>
/// Keys become public roles when revealed; in the values a "*" is replaced by the name plus " is "
/// or " was ".
/// </summary>
public Dictionary <string, string>hidden_info = new Dictionary <string, string> { };
public List <Equipment>equipment = new List <Equipment> { };
/// <summary>
/// The three trace bitmaps are painted by the constructor, and one of them is picked as trace.
/// </summary>
public Bitmap fingerprint = new Bitmap (48, 64);
public Bitmap footprint = new Bitmap (70, 80);
public Bitmap cigbutt = new Bitmap (70, 80);
public Pic trace = new Pic ();
/// <summary>
/// When non-empty, Roles lists these avatar relations in place of the title line.
/// </summary>
public Dictionary <Avatar, string> relations = new Dictionary <Avatar, string> ();
public string haircolor, hairstyle, gender, feature, age;
/// <summary>
/// Set by Cap and overwritten by every sample method, so it holds the most recently made sample.
/// </summary>
internal Flask blood;

#region BIO
/// <summary>
/// Adds a line only for positive counts, e.g. f = 2 and "witness" gives "Witness: 2".
/// </summary>
void role_flag (List <TextLine> tls, int f, string nam) {if (f > 0 )tls.Add (new TextLine () {text = nam.Capitalize () + ": " + f, style="role"} );}
/// <summary>
/// Builds display lines: a title (creature type for an identified humanoid creature, else Deceased,
/// Missing, or a power scan and ally label), then a missing or death line, then one line per public
/// role.
/// </summary>
public List <TextLine> Roles {get {
	var r = new List <TextLine> () ;
	string t = null;
	var m = missing;
	var sty = "actor";
	if (creature != null && humanoid && identified) {
		t = creature.tmpl.type.Capitalize ();
		sty = creature.stype + ".role";
	} else if (dead) t = "Deceased";
	else if (m) {t = "Missing"; m = false;}
	else {
		// t stays null unless scanned or an ally; null plus "Contact" yields "Contact", and a null
		// t falls back to "Person of Interest".
		if (power_scan >= 0 ) t = "Power " + (1 + power_scan) + " " ;
		if (ally ) {
			if (friendly) t += "Contact"; else t += "Retainer";
			sty = "ally";
		}
	}
	
	// Relations replace the title line entirely, one line per related avatar.
	if (relations.Any() ) {
		foreach (var grv in relations ) r.Add (new TextLine () {text = grv.Key.name + "'s " + grv.Value, style="ally"} );
	} else r.Add(new TextLine () {text = t ?? "Person of Interest", style=sty});

	if (m) r.Add(new TextLine () {text = "Missing!", style="role"});
	else if (dead) r.Add(new TextLine () {text = death.ToString().Capitalize () + ".", style="death"});
	
	foreach (var rl in public_role ) r.Add(new TextLine () {text = rl.Capitalize () , style="role"});
	return r;
}}

public override bool plural {get {return creature != null && creature.stype == "vermin";}}
/// <summary>
/// Null when no script locks this actor; otherwise the script's lock text.
/// </summary>
public string story_locked {get {var s = Script.Locked (this); return s == null ? null : s.actor_locked ;}}
public Script story_involved {get {return Script.Involved (this);}}
/// <summary>
/// Each fact is read as a Sentence, and the distinct plots behind the facts form the history.
/// </summary>
public IList <TheatrePlot> history {get {return facts.Select (f => (f as Sentence).plot as TheatrePlot).Distinct ().ToList ();}}
public Equipment Healing (string aff) {return equipment.FirstOrDefault (eq => eq.healings != null && eq.healings.Contains (aff));}
public IList <string> healings {get {
	var a = new List <string> ();
	foreach (var eq in equipment) if (eq.healings != null) a.SetAdd (eq.healings);
	// Healing types from the job come from its comma-separated "healings" detail.
	if (job != null) a.SetAdd (job.Detail ("healings").MakeFlags (',') );
	return a;
}}
/// <summary>
/// Maps each "lemonade" role type to the strings in its "actor" detail that are also story flags of
/// this actor; types with no match are dropped.
/// </summary>
public Dictionary <TypeElement, List <string>> lemonades {get {
	var pl = Mythos.Roles ("lemonade", false, false, false).Compendium (te => {
		var lms = te.DetailAsStrings ("actor");
		var lmonades = new List <string> ();
		if (lms != null) lmonades.SetAdd (lms.Where (story_flags.Contains));
		return lmonades;
		});
	var res = new Dictionary <TypeElement, List <string>> ();
	foreach (var kvp in pl) if (kvp.Value.Any () ) res.Add (kvp.Key, kvp.Value);
	return res;
}}

public IList <string> active_lemonades {get {
	// Keeps only entries that Script.Valid accepts and that share a flag with story_flags,
	// returning their type names.
	return lemonades.Where (IsActiveLemonade).Select (v => v.Key.name).ToList ();	
}}

public IList <string> Flags (IFact f) {return (f as Sentence).Flags (this);}
/// <summary>
/// Creature kinds are checked first, then job and history kinds through IsPlot.
/// </summary>
public bool Is (string knd) {
	if (creature != null && creature.Is (knd)) return true;
	return IsPlot (knd);
}
public bool IsPlot (string knd) {	
	if (job != null && job.Test (knd, "kinds")) return true;
	if (history.Any (h => h.Test (knd, "kinds") ) ) return true;
	return false;
}
public bool IsFlag (IFact f, string flg) {return  Flags (f).Contains (flg);}
public bool IsMonsterFlag (string flg) {return creature != null && creature.Is (flg);}
public IList <Plot> LemonadePlots (string flg) {
	// Monster flags yield every plot of the episode this actor leads; other flags come from
	// story_plots, or an empty list when the flag is absent.
	if (IsMonsterFlag (flg) && episode_lead != null) return new List <Plot> (episode_lead.story);
	return story_plots.Get (flg) ?? new List <Plot> ();
}
public Episode episode_lead {get {return Episode.Index.FirstOrDefault (e => e.lead == this);}}
public int intrigue {get {return survivor + witness + hunter + suspect + sorcerer + loon + lover + framed + hit;}}
public int CountFlagged (string flag) {
	// Counts facts whose flags for this actor pass TestFlagsAll for the given flag.
	return facts.Count( f => f.Flags (this).TestFlagsAll (flag) );
}
#endregion BIO

#region meta
	public bool dead {get {return death != null;}}
	/// <summary>
	/// A dead actor who is also missing is offstage but not rip; Reveal uses rip to choose " was ".
	/// </summary>
	public bool rip {get {return dead && !missing;}}
	public bool offstage {get {return dead || missing;}}
	/// <summary>
	/// gender is set only by Cap from the meta's male or female marks, so actors without either are
	/// not humanoid.
	/// </summary>
	public bool humanoid {get {return gender != null;}}
	public List <Evidence> evidence {get {return Evidence.Index.Where (s => !s.Known && s.owner == this).ToList ();}}
	public bool incognito {get {return masked & !identified;}}
	/// <summary>
	/// A masked actor counts as identified once the "incognito" detail equals the real name. Cap
	/// sets that detail to the name but overwrites it with the creature name for changelings, so
	/// they start unidentified. Non-humanoids are always identified; humanoids need a creature
	/// marked done.
	/// </summary>
	public bool identified {
		get {
			if (masked) return name == meta.Detail ("incognito");
			if (!humanoid) return true;
			return creature != null && creature.done;
		}
		// Only assigning true has an effect: masked actors write their name back into "incognito",
		// otherwise the creature is marked done and its handle is tied to death_plot.
		set {
			if (value) {
				if (masked) meta.SetDetail ("incognito", name);
				else if (creature != null) {
					creature.done = true;
					creature.handle.plot = death_plot;
				}
			}
		}
	}
	public IEncounter img_super {get {return creature != null && identified ? creature.handle : null;}}
	/// <summary>
	/// Prefers a solved death plot, then a solved death scene, else null.
	/// </summary>
	public IEncounter img_death {get {return (death_plot != null && death_plot.solved) ? (IEncounter)death_plot :  (IEncounter)(death_scene != null && death_scene.solved ? death_scene : null);}}
	public bool generic {get {return equipment.All (e => e.generic);}}
	/// <summary>
	/// Counts key facts that are about this actor.
	/// </summary>
	public int Fate (Actor b) {return facts.Cast <Sentence> ().Sum (f => f.key && f.IsAbout (this) ? 1 : 0);}
	public bool KnownFate (Actor b) {return facts.Cast <Sentence> ().Any (f => f.key && f.Known && f.IsAbout (this) );}
	/// <summary>
	/// Zero when no useful equipment applies to the target. Friendly actors cost 50 plus the base,
	/// halved by integer division when paired with a related avatar (base 30 gives 80/2 = 40).
	/// Others cost 150 plus twice the cost of all their equipment, e.g. costs 20 and 30 give 250.
	/// </summary>
	public int CombatCost (Avatar with, Enemy tgt) {
		var b = CombatBaseCost (tgt); if (b == 0) return 0;
		if (friendly) return (50 + b ) / (relations.Keys.Contains (with) ? 2 : 1);
		else return 150 + equipment.Sum (e => e.cost) * 2;
	}
	public int CombatBaseCost (Enemy tgt) {
		if (equipment.Any() ) {
			// With no target all useful equipment counts; with a target it must also pass
			// ValidEnemy.
			if (tgt == null) return equipment.Sum (e => e.useful ? e.cost : 0);
			else return equipment.Sum (e => e.useful && e.ValidEnemy (tgt) ? e.cost : 0);
		} return 0;
	}
	public int base_cost {get {return 50 + CombatBaseCost (null); }}
	public int combat_cost {get {return CombatCost (Tale.Player, Tale.Target);}}
	public string title {get {return name;}}
	public string subtitle {get {return Description ();}}
	public Bitmap image {get {return icon.bitmap ?? Sprites.Error;}}
	public Color banner {get {return Color.Gray;}}
	
	public bool mayruninto {get {return unavailable == null;}}
	/// <summary>
	/// available adds the current target's protection check to the conditions that mayruninto
	/// already applies.
	/// </summary>
	public bool available {get {return unavailable == null && prevented == null;}}
	public bool faceup {get {return creature != null && World.Challenges.Any (c => c.super == creature);}}
	public bool heldup {get {return blocked > 0 || faceup;}}
	/// <summary>
	/// Returns the first reason found, in the order busy, story lock, disablement, then held up;
	/// null means free.
	/// </summary>
	public string unavailable {get {
		if( busy != null ) return busy.Capitalize ();
		if (story_locked != null) return story_locked.Capitalize ();
		if (disabled != null ) return disabled.printed;
		if (heldup) return "busy elsewhere";
		return null;
	}}
	public string prevented {get {return Tale.Target == null ? null : Tale.Target.ProtectedString (this);}}
	public Trouble disabled {get {return Trouble.Disabled (this);}}
	/// <summary>
	/// Lives live on the creature when there is one, otherwise in power.
	/// </summary>
	public int lives {
		get {return creature == null ? power : creature.lives;}
		set {if (creature == null ) power = value; else creature.lives = value;}
	}
#endregion meta

public Actor Journal (string s) {journal.Add (s); return this;}
/// <summary>
/// Links creature and actor both ways and picks stype and name; the phantom test comes before the
/// zombie test. Names use job.type, so job must already be set.
/// </summary>
public Creature Spawn (Creature cre) {
	creature = cre; cre.actor = this;
	if (cre.Is ("phantom")) {
		creature.stype = "phantom";	
		creature.name = "phantom " + job.type;
	} else if (cre.IsAny ("zombifier,zombified")) {
		creature.stype = "zombified";
		creature.name = "zombie " + job.type;
	} else {
		creature.stype = "spawn";
		creature.name = creature.tmpl.type + " " + job.type;
	}
	return cre;
}
public Creature Spawn (string cre) {
	return Spawn (new Creature (cre, null));
}
	public bool friendly {
		get {return _friendly;}
		set {
			// The first switch to friendly also marks ally, reveals hidden entries until Reveal
			// returns null, makes background facts known, reprints, and resets the last position
			// of every ally InfoCard. Any other assignment only stores the value, so setting false
			// leaves ally as it was.
			if ( ! _friendly && value) {
				_friendly = true; ally = true;
				while (Reveal () != null);
				facts.Where (f => f.Flags (this).TestFlagsAll ("background") ).Run (f => f.Known = true);
				base.Print ();
				World.Allies.Run (a => {if (a.card as InfoCard != null) (a.card as InfoCard).lastx = (a.card as InfoCard).lasty = 0;});
			} else _friendly = value;
		}
	}
	/// <summary>
	/// Records the death and returns a new death-site evidence, or null when ns is true.
	/// </summary>
	public Evidence Die (Death d, bool ns = false) {
		death = d;
		// Threat is power plus the number of hated actors; above 1, or with any facts, a
		// creature-less actor may rise again.
		var threat = power + hates.Count;
		var spkind = death.Spawn ();
		if (spkind != null) {
			Spawn (spkind);
			missing = true;
		}
		if (creature == null ) {
			if ( facts.Any () || threat > 1) {
				// A zombifiable death spawns a zombified creature unless Rand.Chance(4) succeeds;
				// otherwise Rand.Chance(1) may spawn a phantom. Only the zombie marks the actor
				// missing.
				if (death.zombifiable && !Rand.Chance ( 4) ) {
					Spawn (new Creature (Scenario.Flag ("zombified"), null));
					missing = true;
				} else if (Rand.Chance (1))
					Spawn (new Creature (Scenario.Flag ("phantom"), null) );
			}
		}
		
		if (!missing) {
			if (death.blasted != null || Rand.Chance (1) ) missing = true;
		}
		// A body that is not missing gives up its blood, which Cap created, to the apothecary.
		if (!missing) {
			blood.identified = true; 
			Rooms.apothecary1.AddFlask (blood);
		}
		if (!ns ) {
			var ev = Library.EvidenceFactory.NewEvidence (
				typ:"site", nam:"death site");
			ev.AddIdentityTrace (this, "victim");
			ev.icon.bitmap = Sprites.Bitmap ( "murder") ;
			death_scene = ev;
			ev.died_here = this;
			// Spookiness is 1 by default, 5 for a blasted death and 3 for a maimed one.
			ev.spooky = 1;
			if (death.blasted != null) ev.spooky = 5 ;
			else if (death.maimed != null) ev.spooky = 3;
			return ev;
		}
		return null;
	}
	
	public void Hate (Actor a, bool mutual = false) {
		// Entries are not deduplicated, and each entry adds to the threat counted in Die.
		hates.Add (a);
		if (mutual) a.hates.Add (this);
	}
	#region relationships
	public bool invisible {get {return this.DetailBool ("invisible");} set {this.SetDetailBool ("invisible", value);}}
	public IEnumerable <Actor> contacts {get {var lst = new List <Actor> (); lst.SetAdd (associates) ; lst.SetAdd (neighbours); return lst;}}
	/// <summary>
	/// Coworkers are read from the workplace's own workplace list, so workplace must be set.
	/// </summary>
	public IEnumerable <Actor> neighbours {get {return new List <Actor> (workplace.workplace.Where (a => a != this));}}
	public IList <string> active_story_flags {get {return story_plots.Where (v => v.Value.Count > 0).Select (v => v.Key).ToList ();}}
	/// <summary>
	/// Creatures take the flags their creature is; others take flags found on any fact, plus those
	/// their job is also a kind of.
	/// </summary>
	public IList <string> story_flags {get {
		if (creature != null) return Script.LemonadeFlags.Where (creature.Is).ToList ();
		var rs = Script.LemonadeFlags.Where (flg => facts.Any (fct => IsFlag (fct, flg) ) ).ToList ();
		if (job != null) rs.SetAdd (Script.LemonadeFlags.Where (job.IsAlsoKind) );
		return rs;
	}}
	public IList <string> tags {get {
		// Union of fact flags, job kinds, creature template kinds, history plot types and the
		// actor's own kinds.
		var ls = Script.LemonadeFlags.Where (flg => facts.Any (fct => IsFlag (fct, flg) ) ).ToList ();
		if (job != null) ls.SetAdd (job.kinds) ;
		if (creature != null) ls.SetAdd (creature.tmpl.kinds);
		foreach (var plt in history) ls.SetAdd (plt.type);
		ls.SetAdd (kinds);
		return ls;
	}}
	public Dictionary <string, List <Plot>> story_plots {get {
		return story_flags.Compendium (k => {
			if (creature != null && creature.Is (k) && episode_lead != null)
				return new List <Plot> (episode_lead.story);
			else return facts.Where (f => IsFlag (f, k)).Select (f => (f as Sentence).plot).Distinct ().ToList ();
		});
	}}
	/// <summary>
	/// For each of the four relation words, the avatars whose Contacts for this actor include it.
	/// </summary>
	Dictionary <string, List <Avatar>> rltnshps {get {return "mate,relative,schoolmate,friend".MakeFlags (',').Compendium (tst => Stock.Avatars.Where (a => a.Contacts (this).Contains (tst)).ToList () );}}
	/// <summary>
	/// Because Cap sets minions to power plus one for cultists, a non-cultist qualifies only with
	/// power 0.
	/// </summary>
	public bool cnd_ally {get {return creature == null && job != null && !dead && (cultist || minions == 0);}}
	/// <summary>
	/// A retainer also needs a "retainer" job kind and no existing retainer with the same job.
	/// </summary>
	public bool cnd_retainer {get {return cnd_ally && job.IsAlsoKind ("retainer") && !missing && World.Retainers.All (c => c.job != job);}}
	public bool cnd_friendly {get {return cnd_ally && evil == 0 && !missing && World.Contacts.All (c => c.job != job) && Stock.Avatars.Any (a => a.Contacts(this).Any () );}}
	public bool cnd_contact {get {return cnd_friendly || cnd_retainer;}}
	/// <summary>
	/// Each avatar is paired only with avatars after it in Stock.Avatars order, since it is removed
	/// from avas before its pass, so each pair is tried once. Every contact word is combined with
	/// every word of the later avatars; when none of those pairs is valid, a one-avatar
	/// relationship is added instead.
	/// </summary>
	public IList <Relationship> relationships {get {
		var rl = new List <Relationship> ();
		var avas = Stock.Avatars.ToList ();
		foreach (var ava in Stock.Avatars) {
			avas.Remove (ava);
			foreach (var sa in ava.Contacts (this)) {
				var aent = true;
				foreach (var ava2 in avas) foreach (var sa2 in ava2.Contacts (this)) {
					var r = new Relationship () {actor=this, ava=ava, avb=ava2, rla=sa, rlb=sa2};
					if (r.valid ) {rl.Add (r); aent = false;}
				}
				if (aent) {
					var r = new Relationship () {actor=this, ava=ava, rla=sa};
					rl.Add (r);
				}
			}
		}
		return rl;
	}}
	public class Relationship
	{
		public Actor actor;
		public Avatar ava;
		public string rla;
		public Avatar avb;
		public string rlb;
		/// <summary>
		/// One-avatar relationships are always valid. Identical words and the relative and
		/// schoolmate mix are rejected, and between Avatar_5 and Avatar_6 an rla of "relative" is
		/// rejected whenever rlb differs.
		/// </summary>
		public bool valid {get {
			if (avb == null) return true;
			if (rla == rlb ) return false;
			if (rla == "relative" && rlb == "schoolmate") return false;
			if (rlb == "relative" && rla == "schoolmate") return false;
			if ((ava == Stock.Avatar_5 && avb == Stock.Avatar_6) || (avb == Stock.Avatar_5 && ava == Stock.Avatar_6)) {
				if (rla == "relative" && rla != rlb) return false;
			}
			return true;
		}}
		/// <summary>
		/// True only when both words are "mate"; the avatar arguments do not enter the test.
		/// </summary>
		bool test (Avatar ava, Avatar avb, string rla, string rlb) {
			if (rla == "mate" && rla == rlb) return true;
			return false;
		}
		/// <summary>
		/// A relationship disables another for the same actor, or when any of the four word
		/// pairings is mate with mate. A missing second avatar has a null word and never matches.
		/// </summary>
		public bool does_disable (Relationship oth) {
			if (actor == oth.actor) return true;
			if (test (ava, oth.ava, rla, oth.rla) ) return true;
			if (test (ava, oth.avb, rla, oth.rlb) ) return true;
			if (test (avb, oth.ava, rlb, oth.rla) ) return true;
			if (test (avb, oth.avb, rlb, oth.rlb) ) return true;
			return false;
		}
		/// <summary>
		/// The same-actor case never applies here because the filter keeps only other actors.
		/// </summary>
		public IList <Relationship> disables {get {return World.Relationships.Where (r => r.actor != actor && does_disable (r)).ToList ();}}
	}
	#endregion relationships
	/// <summary>
	/// The "?" flag hides the name behind prefix (the job type after Cap) or "unknown person"; "P"
	/// appends "s", so the result is "unknown persons"; "long" appends the public roles.
	/// </summary>
	public string ActorName (Location from, string disp, string flags) {
		var r = name;  var pl = flags.Contains ("P");
		if (flags.Contains ("?")) {
			r = prefix ?? "unknown person";	if (pl) r += "s";
		} else {
			if (pl) r += "s";
			if (disp == "long") r += ", " + public_role.ToListingAnd().Capitalize ();
		}
		return r;
	}
		
public Actor () {}
/// <summary>
/// Paints the three trace bitmaps, then picks one at random as this actor's trace.
/// </summary>
public Actor (Drama.Role e) : base(e) {
	CreateFingerprint ();
	CreateFootprint ();
	CreateCigButt ();
	trace.bitmap = new List <Bitmap> () {fingerprint, footprint, cigbutt}.Rnd ();
}
/// <summary>
/// Paints a flat 100x50 strip (filter colour offset by cw, a black 10-pixel tip, ash specks), wraps
/// it onto a cylinder, then draws it rotated 45 degrees about (35,40) into cigbutt.
/// </summary>
void CreateCigButt () {
	var col = Rand.Rnd (new List <Color> (){Color.Orange, Color.Chocolate, Color.Coral, Color.SaddleBrown, Color.SandyBrown,});
	var ash = Rand.Rnd (new List <Color> () {Color.LightGray, Color.Yellow, Color.LightYellow, Color.LightGoldenrodYellow, Color.Linen});
	var cap = new Bitmap (100, 50);
	using (Graphics c = Graphics.FromImage (cap)) {
		c.Clear (Color.White);
		var cw = Rand.Rnd (0,5);
		c.FillRectangle (new SolidBrush (col), 20 + cw, 0, 80, 50);
		c.FillRectangle (Brushes.Black, 0, 0, 10, 50);
		var smin = Rand.Rnd (1,3);
		var smax = smin + Rand.Rnd (1,3);
		var ddst = Rand.Rnd (30,40);
		// Ash gets alpha 150 so the specks let the filter colour show through.
		ash = Color.FromArgb (150, ash.R, ash.G, ash.B);
		for (var i = 0; i < ddst; i++) {
			var x = Rand.Rnd (21 + cw, 80);
			var y = Rand.Rnd (0, 50);
			c.FillEllipse (new SolidBrush (ash), x, y, Rand.Rnd (smin, smax), Rand.Rnd (smin, smax));
			// These near-transparent bands are redrawn on every speck pass, so over 30 to 40
			// passes they build up, darkest below y = 31 where all three overlap.
			var wis = new SolidBrush (Color.FromArgb (2, 0, 0, 0));
			c.FillRectangle (wis, 0, 22, 100, 50);
			c.FillRectangle (wis, 0, 26, 100, 50);
			c.FillRectangle (wis, 0, 31, 100, 50);
		}
	}
	var cap2 = new Bitmap (100, 50);
	using (Graphics d = Graphics.FromImage (cap2)) Engine.Drawing.DrawCylinder3D (d, cap, new Rectangle (-10, 0, 100, 25), 8);
	using (Graphics c = Graphics.FromImage (cigbutt)) {
		// mv moves the drawn strip up by the same amount it adds to its height.
		var mv = Rand.Rnd (0,3);
		c.Clear (Color.Transparent);
		c.RotateAround (35, 40, 45);
		c.DrawImage (cap2, 5, 33 - mv, 60, 14 + mv);
 	 }
}
void CreateFingerprint () {
	using (Graphics g = Graphics.FromImage (fingerprint))  {
		// Copies a random 48x64 window of the fingerprint sheet; the ranges keep the window inside
		// the sheet.
		g.DrawImage ( Sprites.FingerPrints, new Rectangle (0, 0, 48, 64), new Rectangle (Rand.Rnd (0,  Sprites.FingerPrints.Width - 48 ), Rand.Rnd (0, Sprites.FingerPrints.Height - 64), 48, 64), GraphicsUnit.Pixel);
		g.DrawImageMask ( Sprites.FingerMask, 0, 0, Color.Magenta);
	}
	SpriteLib.ImageTransparent (fingerprint);
}

/// <summary>
/// Builds a sole shape from clipped ellipses, composes sole and heel into toe1, mirrors it into
/// toe2, and draws the left and right prints into footprint.
/// </summary>
void CreateFootprint () {
	var toe = new Bitmap (100, 180);
	using (Graphics g = Graphics.FromImage (toe))  {
		g.Clear (Color.Transparent);
		g.SetClip (new Rectangle (0,0,50,200));
		// The left half is a narrower ellipse with a white bite at the bottom; the right half is a
		// taller one, giving an uneven outline.
		g.FillEllipse (Brushes.Black, 20, 0, 80, Rand.Rnd (200, 220));
		var o = Rand.Rnd (0,10);
		g.FillEllipse (Brushes.White, -10, Rand.Rnd (140, 160), 50 + o, 100 + o * 2);
		g.SetClip (new Rectangle (50,0,50,200));
		g.FillEllipse (Brushes.Black, 0, 0, 95, Rand.Rnd (280, 320));
	}
	var toe1 = new Bitmap (60, 150);
	using (Graphics g = Graphics.FromImage (toe1))  {
		g.Clear (Color.Transparent);
		var hight = Rand.Rnd (75,90);
		var width = Rand.Rnd (45, 55);
		var y = 100;
		var x = 30;
		g.RotateAround (x, y, -Rand.Rnd (2f,6f));
		g.DrawImage (toe, new Rectangle (x - width/2, y - hight, width, hight));
		g.ResetTransform ();
		y+= Rand.Rnd (5, 15);
		g.RotateAround (x, y, Rand.Rnd (1f,4f));
		// The heel is a smaller copy, e.g. width 50 becomes 37 and height 80 becomes 26.
		width *= 3; width /= 4; hight /= 3;
		x += 5;
		// Three destination points place the upper-left corner below the lower-left, so this copy
		// is flipped vertically.
		g.DrawImage (toe, new Point [] {new Point (x - width/2, y + hight), new Point (x + width/2, y + hight), new Point (x - width/2, y)});
 	}
	var toe2 = new Bitmap (60, 150);
	// The upper-left point at x = 60 flips toe1 horizontally to form the other foot.
	using (Graphics g = Graphics.FromImage (toe2)) g.DrawImage (toe1, new Point [] {new Point (60, 0), new Point (0, 0), new Point (60, 150)});
	using (Graphics g = Graphics.FromImage (footprint)) {
		g.Clear (Color.White);
		g.DrawImage (toe1, new Rectangle (35, -5, 30, 75));
		g.RotateAround (55, 70, -30);
		g.DrawImage (toe2, new Rectangle (25, 0, 30, 75));
	}

	SpriteLib.ImageTransparent (footprint);
}

/// <summary>
/// Derives the actor from its role meta. Order matters: gender before the humanoid checks, job
/// before equipment, facts before the flag counts, and blood last, since MonsterBlood needs the
/// creature. Facts are appended, not replaced, on every call.
/// </summary>
public void Cap () {
	if (before != null) {
		if ( before.IsType ("global") ) public_role.Add ("recently arrived");
		else if (before.type == "career") public_role.Add ("famous");
		else if ( "local,murky past".MakeFlags (',').Contains (before.type)) public_role.Add (before.type);
	}
	
	minions = power;
	if (cultist) minions ++;
	var mt = meta;
	// Defaulting "incognito" to the name keeps identified true except for changelings, whose
	// creature name is stored instead.
	mt.SetDetail ("incognito", name);
	if (creature != null && creature.stype == "changeling") {
		mt.SetDetail ("incognito", creature.name);
		masked = true;
	}
	if (creature != null) mt.SetDetail ("monster", "the " + creature.name + (creature.stype == "vermin" ? "s" : "") );
	if (desc == null ) desc = MainStory.Description (mt, "desc", 3);
	job = mt.element_type;
	if (mt.male) gender = "man";
	else if (mt.female) gender = "woman";
	

	if (job != null) {
		var art = job.DetailAsStrings ("artefact");
		if (art != null && Rand.Chance (1) ) {
			var awi = Equipment.Artefacts.Where (ax => art.Contains (ax.origin)).Rnd ();
			if (awi != null) equipment.Add (awi);
		}
	}
	// First fills up to two items with non-generic gear that fits the job, then lets generic gear
	// fill any gap; each loop stops when nothing is left.
	while (equipment.Count < 2) {
		var ewi = Equipment.Index.Where (e => !e.generic && !equipment.Contains (e) && e.Fits (job)).ToList().Rnd();
		if (ewi != null) equipment.Add (ewi);
		else break;
	}
	while (equipment.Count < 2) {
		var ewi = Equipment.Index.Where (e => ! equipment.Contains (e) && e.Fits (job)).ToList().Rnd();
		if (ewi != null) equipment.Add (ewi);
		else break;
	}


	
	// The gender type supplies defaults, and a value drawn from the job replaces them when one is
	// found; prefix and the job values read job directly.
	if (humanoid) {var jj = TypeElement.Types [gender];
		age = jj.DetailAsStrings ("age").Rnd ();
		age = job.DetailAsStrings ("age").Rnd () ?? age;
		
		haircolor = jj.DetailAsStrings ("hair color").Rnd ();
		hairstyle = jj.DetailAsStrings ("hairstyle").Rnd ();
		haircolor = job.DetailAsStrings ("hair color").Rnd () ?? haircolor;
		hairstyle = job.DetailAsStrings ("hairstyle").Rnd () ?? hairstyle;
		if (Rand.Chance (1) ) {
			feature = jj.DetailAsStrings ("feature").Rnd ();
			feature = job.DetailAsStrings ("feature").Rnd () ?? feature;
		}
	}
	
	
	prefix = job.type;
	
	// Each contact row is an element id and a relation word. Actor nodes become associates, and
	// every relation except "lover" adds a public role such as "X's friend", even when the element
	// is not an actor.
	foreach (var cn in mt.root.Matrix ("contact")) {
		var c = Element.ElementFromId (cn[0]);
		var em = (c as Element).AsNode () as Actor;
		if (em != null) associates.Add (em);
			if (!"lover".MakeFlags (',').Contains (cn[1])) {
				var cna = c.ToUniqueName ();
				public_role.SetAdd (cna + "'s " + cn[1]);
			}
		
	}

	foreach ( var plt in TheatrePlot.Index) {
		facts.AddRange (plt.factsheet.AllData .Where (f => f.IsAbout (this) ) );
	}
	survivor = CountFlagged ("survivor");
	witness = CountFlagged ("witness");
	hunter = CountFlagged ("hunter");
	sorcerer = CountFlagged ("sorcerer");
	suspect = CountFlagged ("suspect");
	framed = CountFlagged ("framed");
	evil = CountFlagged ("evil");
	loon = CountFlagged ("loon");
	hit = CountFlagged ("hit");
	lover = CountFlagged ("lover");
	// Reveal later turns this into "Name is a sorcery practitioner. ".
	if (sorcerer > 0) hidden_info.Set ("sorcery practitioner", "*a sorcery practitioner");
	
	if (survivor > 0 || hunter > 0 || sorcerer > 0) {
		// Only non-evil survivors, hunters or sorcerers can gain a special role; the random flag
		// forces the non-civilian branches.
		if (evil == 0) MakeSpeshul (Rand.Chance (1));
	}
	
	blood = humanoid ? MortalSample () : MonsterBlood ();	
}

/// <summary>
/// Takes the first matching branch, adds a role and marks the actor a retainer; no match returns
/// without either. When frc is true, civ is false, so only the tome, invention, alien and rare
/// branches can apply.
/// </summary>
public void MakeSpeshul (bool frc = false) {
	if (retainer ) return;
	var civ = !frc && job.IsAlsoKind ("civillian");
	var mys = job.IsAlsoKind ("occultist") || job.IsAlsoKind ("spiritualist") || job.IsAlsoKind ("librarian");
	var rich = job.IsAlsoKind ("rich") || job.IsAlsoKind ("wealthy");
	if (civ && equipment.Any (e => !e.generic && e.perks.Contains ("blessing"))) {
		public_role.Add ("exorcist,demon hunter".RndFlag ());
	} else if (civ && equipment.Any (e => !e.generic && e.targets.TestFlagsAny ("demonic,folklore monster", ','))) {
		public_role.Add ("demon hunter".RndFlag ());
	} else if (civ && equipment.Any (e => !e.generic && e.targets.TestFlagsAny ("haunter,aetheric", ','))) {
		public_role.Add ("ghost hunter".RndFlag ());
	} else if (civ && !rich && gender == "man" && equipment.Any (e => e.name != "pistol" && e.cls == "weapon" ) && Rand.Chance (1) ) {
		public_role.Add ("monster hunter,thug,body guard,security expert".RndFlag ());
	} else if (!mys && equipment.Any (e => e.origin == "tome")) {
		public_role.Add ("mystic,collector".RndFlag ());
	} else if ( equipment.Any (e => e.origin == "invention")) {
		public_role.Add ("inventor,inventor,collector".RndFlag ());
	} else if ( equipment.Any (e => e.origin == "alien")) {
		public_role.Add ("alien hunter,collector".RndFlag ());
	} else if (!mys && equipment.Any (e => e.rare )) {
		public_role.Add ("mystic,vigilante,demon hunter,collector".RndFlag ());
	} else if (civ && equipment.Any (e => !e.generic && e.stats.Get ("analysis") > 0)) {
		public_role.Add ("investigator,ghost hunter,collector".RndFlag ());
	} else if (civ && equipment.Any (e => !e.generic && e.stats.Get ("burglary") > 0)) {
		public_role.Add ("investigator,burglar,security expert".RndFlag ());
	} else if (civ && !rich && gender == "man" && equipment.Any (e => e.name != "pistol" && e.cls == "weapon" ) ) {
		public_role.Add ("monster hunter,thug,body guard,security expert".RndFlag ());
	} else return;
	retainer = true;
}
#region samples
/// <summary>
/// Replaces blood with a new identified flask of this actor's blood, clearing its potions unless
/// strip is false.
/// </summary>
internal Flask MortalSample (string bltype = "blood", string blname = "blood", bool strip = true) {
	bltype = bltype.CapitalizeAll ();
	blname = blname.CapitalizeAll ();
	blood = new Flask (bltype) ;
	blood.substance = blname;
	blood.actor = this;
	blood.identified = true;
	if (strip) blood.potions.Clear ();
	return blood;
}
/// <summary>
/// The type prefers the template's "blood" entry, then a "samples" entry, then "blood". The name
/// takes the sample value only when there is no blood entry.
/// </summary>
internal Flask MonsterBlood (Challenge typ = null) {
	string b = "blood";
	string sa = "blood";
	var ba = creature.tmpl.DetailAsStrings ("blood").Rnd ();
	var sb = creature.tmpl.DetailAsStrings ("samples").Rnd ();
	b = ba ?? sb ?? "blood";
	if (ba == null && sb != null ) { sa = sb; }
	return MonsterSample (b, sa, typ);
}
/// <summary>
/// Draws from the blood and sample names together and falls back to MonsterBlood when both are
/// empty. The name equals the type only when the draw is in the samples list; potions are kept.
/// </summary>
internal Flask MonsterSample (Challenge typ = null) {
	string bltype = "blood";
	string blname = "blood";
	var altypes = creature.tmpl.DetailAsStrings ("blood") ?? new List <string> () ;
	var alnames = creature.tmpl.DetailAsStrings ("samples");
	if (alnames != null) altypes.AddRange (alnames);
	if (!altypes.Any ()) return MonsterBlood (typ);
	bltype = altypes.Rnd ();
	if (alnames != null && alnames.Contains (bltype) ) blname = bltype;
	return MonsterSample (bltype, blname, typ, false);
}
/// <summary>
/// Copies the potion counts from the challenge, or from the creature's handle when there is none or
/// it has no super. Each count then rises by level + power, and random units are removed until the
/// revealed amount is left. For example, at level 4 and power 1, a count of 2 becomes 7; if reveal
/// is 3 in hidden mode, dilute is 7 - 3 = 4, leaving 3.
/// </summary>
internal Flask MonsterSample (string bltype, string blname, Challenge typ = null, bool strip = true) {
	bltype = bltype.CapitalizeAll ();
	blname = blname.CapitalizeAll ();
	blood = new Flask (bltype) ;
	blood.substance = blname;
	blood.actor = this;
	blood.identified = true;
	blood.source = creature;
	if (strip) blood.potions.Clear ();
	// Hidden mode, with no challenge or no challenge evidence, raises the lower bound of reveal to
	// half the level and keeps at least 2 units instead of 1.
	bool hidden = typ == null || typ.evidence == null;
	if (typ != null && typ.super == null) typ = null;
	typ = typ ?? creature.handle;
	foreach (var pp in typ.potions) for (var i = 0; i < pp.Value; i ++) blood.AddPotion (pp.Key, 1);	
	var deluted = creature.level + power;
	foreach (var pl in blood.potions.Keys.ToList () ) blood.potions.Gain (pl, deluted);
	var reveal = Rand.Rnd (hidden ? creature.level / 2 : 0, creature.level);
	var dilute = blood.potions.Values.Sum () - Math.Max ( hidden ? 2 : 1, reveal);
	for (var i = 0; i < dilute; i++) {
		var v = blood.potions.Keys.Rnd ();
		// Emptied potions are removed so later draws only pick keys that still hold units.
		if (blood.potions.Gain (v, -1) <= 0) blood.potions.Remove (v);
	}
	return blood;
}
#endregion samples
#region info-desc
	public override string RoleString (string op, char mode = ' ') {
		// Only the "death" query is answered, and only for dead actors.
		if (op == "death" && dead) return death.ToString ();
		return null;
	}
	/// <summary>
	/// importance counts every call, even non-Role objects. A "hidden" role marks the actor missing
	/// and sets blocked to -1 only once; cultist and dirty never reset.
	/// </summary>
	public override void AddMeta ( object o) {
		importance++;
		var r = o as Drama.Role;
		if (r == null) return;
		base.AddMeta (o);
		if (!missing) {
			missing = r.kinds.Contains ("hidden");
			if (missing) blocked = -1;
		}
		cultist = cultist || r.kinds.Contains ("cultist");
		dirty = dirty || r.kinds.Contains ("dirty");
		card.Print ();
	}
	/// <summary>
	/// Moves one random hidden entry to the public roles and returns its sentence. An entry with a
	/// null value returns null and stays, which also ends the reveal loop in friendly.
	/// </summary>
	public string Reveal () {
		if (hidden_info.Any () ) {
			var hi = hidden_info.Keys.Rnd ();
			var ho = hidden_info.Get (hi);
			if (ho != null) {
				hidden_info.Remove (hi);
				ho = ho.Replace ("*", name + (rip ? " was " : " is ") ) + ". ";
				public_role.SetAdd (hi);
				return ho;
			}
		}
		return null;
	}
	public string Briefing (bool shrt = true) {
		string s = null;
		// s starts null, and null + "Missing!" gives "Missing!".
		if (missing) s += "Missing!";
		else if (dead) s += death.ToString().Capitalize () + ". ";
		// The long form puts the capitalized job type first, followed by ", " and any status.
		if (!shrt && job != null) s = job.type.Capitalize () + (s == null ?  null : ", " + s);
		return s;
	}
	/// <summary>
	/// Yields the public roles, then the workplace type or just ". ", then the death for
	/// non-missing dead, e.g. "Missing! roles, type. ".
	/// </summary>
	public override string Description () {
		string s = public_role .ToListingAnd ();
		if (missing) s = "Missing! " + s;
		string ex = ". ";
		if (workplace != null) ex = ", " + workplace.type + ". ";
		if (!missing && death != null)ex += death + ". ";
		return s + ex;
	}
	
	public override string ToString () {
		var r = base.ToString ();
		if (job != null) r += ", " + job.type ;
		if (workplace != null) r += ", "  + workplace.type;
		if (cultist) r += ", cultist";
		if (creature != null) r += ", "  +creature.name;
		// A dead missing actor is printed as "!+..."; the trailing numbers are associates and
		// coworkers.
		if (dead) r = "+" + r;
		if (missing) r = "!" + r;
		r = r + " " + associates.Count () + "/" + (workplace == null ? 0 : neighbours.Count ());
		return r;
	}
#endregion info-desc

/// <summary>
/// A "lemonade" entry is active when Script.Valid accepts its type and at least one of its strings
/// is a current story flag.
/// </summary>
bool IsActiveLemonade (KeyValuePair <TypeElement, List <string>> l) {return Script.Valid (l.Key) && l.Value.Any (story_flags.Contains);}
}

}
