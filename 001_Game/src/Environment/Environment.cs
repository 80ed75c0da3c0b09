/*
 * Models clues and map locations for a mystery game: Evidence records sit in a static registry,
 * and Location roles run quests, gang rolls, upgrade pricing and a shared boon pool. Evidence maps
 * to enter and exit quest names by building scenario parameter keys from its name, type, place,
 * plot and tit. It also holds traces that tie it to source nodes, and it fills a reward stash.
 * Location walks a quest's task list through StartQuest, NextTask and EndQuest. Its Upgrade*
 * methods return -1 when nothing is offered and change state only when their bool argument is
 * true, so SpecialOffer can probe prices first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Adventure;
using Drama;
using Engine;
using Game;
using Library;
using Meta;

namespace Environment {

/*------- EVIDENCE -------*/	

public class Evidence : IEncounter {
	/// <summary>
	/// Every static query below scans this list, and Sites and Phenomena build a new filtered list
	/// on each access.
	/// </summary>
	public static List<Evidence> Index = new List<Evidence>();
	public static IList<Evidence> Sites { get { return Index.Where(e=>e.site).ToList(); } }
	public static IList<Evidence> Phenomena { get { return Index.Where(e=>e.phenomenon).ToList(); } }

	public Pic icon = new Pic();
	public bool Known;
	/// <summary>
	/// Reads and writes the dsc field, which Reveal overwrites.
	/// </summary>
	public new string desc { get { return dsc;} set { dsc = value; } }
	public string type, name, dsc;
	/// <summary>
	/// A missing name shows as "?????".
	/// </summary>
	public string title { get { return this.name ?? "?????"; } }
	/// <summary>
	/// Falls back from tit to type to etype, taking the first one that is not null.
	/// </summary>
	public string subtitle { get { return this.tit ?? type ?? etype; } }
	/// <summary>
	/// An icon without a bitmap shows the error sprite.
	/// </summary>
	public Bitmap image { get { return this.icon.bitmap ?? Sprites.Error; } }
	public Color banner { get { return Color.DarkGray; } }
	public Challenge handle;
	public int solution;
	public List<Adventure.Node> topics = new List<Adventure.Node>();
	public string tit;
	public TheatrePlot solve;
	public Actor reveal;
	public int diff;

	/// <summary>
	/// Phenomena are keyed on tit, while sites are keyed on type.
	/// </summary>
	public bool phenomenon { get { return this.tit == "phenomenon"; } }
	public bool site { get { return this.type == "site"; } }
	/// <summary>
	/// Each evidence's list is rebuilt from scenario parameters on every call, and Distinct removes
	/// names that several entries share.
	/// </summary>
	public static IList<string> EnterQuests { get { return Index.Gather(e=>e.enter_quest_list).Distinct().ToList(); } }
	/// <summary>
	/// Maps each enter quest name to every evidence whose own list contains it, so one evidence can
	/// appear under several names.
	/// </summary>
	public static Dictionary<string,List<Evidence>> EnterQuestsEvidence { get { return EnterQuests.Compendium(k=>Index.Where(e=>e.enter_quest_list.Contains(k)).ToList()); } }
	public static IList<string> ExitQuests  { get { return Index.Gather(e=>e.exit_quest_list).Distinct().ToList(); } }
	public static Dictionary<string,List<Evidence>> ExitQuestsEvidence { get { return ExitQuests.Compendium(k=>Index.Where(e=>e.exit_quest_list.Contains(k)).ToList()); } }
	public IList<string> enter_quest_list { get { return quest_list("enter"); } }
	public IList<string> exit_quest_list { get { return quest_list("exit"); } }
	
	/// <summary>
	/// Builds parameter keys by appending " enter" or " exit" to several prefixes; for example,
	/// name "Mill" with trg "enter" gives the key "Mill enter". The place-type and generic "place"
	/// keys apply only when place is set. The story key needs a plot, and the episode key also
	/// needs that plot's episode to be solved. Duplicates are kept here.
	/// </summary>
	private List<string> quest_list(string trg) {
		var result = new List<string>();
		trg = " " + trg;
		result.AddRange(Library.Scenario.Param(this.name+trg).MakeFlags());
		result.AddRange(Library.Scenario.Param(this.type+trg).MakeFlags());
		if (this.place != null) { 
			result.AddRange(Library.Scenario.Param(this.place.type+trg).MakeFlags());
			result.AddRange(Library.Scenario.Param("place"+trg).MakeFlags());
		}
		if (this.solve != null) { 
			result.AddRange(Library.Scenario.Param(this.solve.type+" story"+trg).MakeFlags());
			if (this.solve.episode != null && this.solve.episode.solved) result.AddRange(Library.Scenario.Param(this.solve.type+" episode"+trg).MakeFlags());
		}
		if (phenomenon) result.AddRange(Library.Scenario.Param("phenomenon"+trg).MakeFlags());
		if (this.tit != null) result.AddRange(Library.Scenario.Param(this.tit+trg).MakeFlags());
		return result;
	}
	public string enter_quests { get { return enter_quest_list.ToListing(","); } }
	public string exit_quests { get { return exit_quest_list.ToListing(","); } }

	/// <summary>
	/// Picks one random flag from the icons string, loads that sprite and returns this so calls can
	/// be chained.
	/// </summary>
	public Evidence Icon(string icons) {
		this.icon.bitmap = Sprites.Bitmap(icons.RndFlag());
		return this;
	}

// reveal stuff
    public void Reveal(bool print=true) {
		if (this.died_here!=null) {
            this.died_here.missing = false;
			this.reveal = this.died_here;
            this.desc = this.died_here.name + " was " + this.died_here.death + " here. ";
        } else if (this.hideout!=null) {
            this.hideout.missing = false;
			this.reveal = this.hideout;
            this.desc = this.hideout.name + " was hiding here. ";
        }
    }

	public Actor hideout;
	public bool solved;
	public int spooky;
	public string is_treasure;

    /// <summary>
    /// Fills the caller's stash with treasure drawn from this evidence's place and from the
    /// location's element type, and returns the chemistry count through chemnum.
    /// </summary>
    public void Reward(Location at,List<Equipment> stash,out int chemnum) {
        chemnum = 0;
        // Without a place the stash is left as it is and chemnum stays 0.
        if (place == null)
            return;
        var practicePool = place.DetailAsStrings("chemistry");
        var treasurePool = place.DetailAsStrings("treasure");
        // This list and treasurePool2 default to empty, so the AddRange and Where calls below have
        // something to work on.
        var moreTreasure = place.DetailAsStrings("stash") ?? new List<string>();
        
        var practicePool2 = at.element_type.DetailAsStrings("chemistry");
        var treasurePool2 = at.element_type.DetailAsStrings("treasure") ?? new List<string>();
        var moreTreasure2 = at.element_type.DetailAsStrings("stash");
        
        int min1 = 0;
        int max1 = 0;
        int min2 = 0;
        int max2 = 0;
        // A chemistry range needs at least two entries, min then max; otherwise both bounds stay
        // 0.
        if (practicePool != null && practicePool.Count > 1) {
            min1 = practicePool[0].ToInt();
            max1 = practicePool[1].ToInt();
        }
        if (practicePool2 != null && practicePool2.Count > 1) {
            min2 = practicePool2[0].ToInt();
            max2 = practicePool2[1].ToInt();
        }

        min1 = Rand.Rnd(min1,max1);
        min2 = Rand.Rnd(min2,max2);

        // Negative rolls count as 0, and the +1 before halving rounds up; for example, rolls 4 and
        // 0 give (4+0+1)/2 = 2.
        min1 = Math.Max(0,min1) + Math.Max(0,min2) + 1;
        min1 /= 2;
        
        if (moreTreasure2!=null) moreTreasure.AddRange(moreTreasure2);
        
        // When the place lists treasure, only names that both lists share remain; when it does
        // not, treasurePool stays null.
        if (treasurePool!=null) treasurePool = treasurePool2.Where(treasurePool.Contains).ToList(); // place + location lists overlap

        var artefact = Equipment.Treasure(Rand.RndSafe(treasurePool));
        var standard = Equipment.Treasure(Rand.RndSafe(moreTreasure));
        if (artefact!=null)
            stash.Add(artefact);
        // A standard find adds two separate draws from the same pool, which may differ.
        if (standard!=null) {
            stash.Add(standard);
            stash.Add(Equipment.Treasure(Rand.RndSafe(moreTreasure))); // second copy   
        }
        // This also removes matching items the caller had already put in the stash.
        stash.RemoveAll(ra => ra.rare && ra.player_has_it); // not if owned
        
        var rares = stash.Where(ra=>ra.rare).ToList();
        // With two or more rare items, one random rare item survives and the others are removed.
        if (rares.Count > 1) { // tone down the presence of rare supplies
            rares.Remove(rares.Rnd());
            stash.RemoveAll(rares.Contains);    
        }

        chemnum = min1;
    }

	/// <summary>
	/// Null unless someone died here.
	/// </summary>
	public string flag { get {
			return this.died_here == null ? null : this.died_here.death.flag;
	} }
	public bool exterior {
		get { return this.died_here != null && this.died_here.death.exterior; }
	}
	
	public Actor died_here;
    public TypeElement place;
	public string found;
	public TheatrePlot plot;
	
	public Sheet casefile;

	public INode owner;
	public string etype;
	
	/// <summary>
	/// A clue linking its parent evidence to a source node; type groups the clue, tag is the label
	/// shown, and mask is the partial name shown before identification.
	/// </summary>
	public class Trace {
		public Evidence parent;
		public INode from;
		public string tag;
		public string type;
		public string mask;
		public bool known;
		public bool identified;
		public Trace(){}
		/// <summary>
		/// tag defaults to type. A mask is formatted only for unidentified identity traces whose
		/// msk is not "?", and a null msk uses the "initials" format.
		/// </summary>
		public Trace(INode f,string ty,string tg=null,bool k=true,bool i=false, string msk=null) {
			from = f; tag = tg ?? ty; type = ty; known = k;
			identified = i;
			if (!identified && type=="identity" && msk!="?") mask = f.AsThing().ToString(msk ?? "initials");
		}
		/// <summary>
		/// Identified non-identity traces read like "X's fingerprint", and identified identity
		/// traces read like "Sender: X". Unidentified traces show their mask if they have one,
		/// otherwise "an unknown sender".
		/// </summary>
		public override string ToString() {
			bool swatop = !"identity".MakeFlags().Contains(type);
			if (identified) {
				if (swatop)
					return from.ToUniqueName() + "'s " + tag;
				return tag.Capitalize() + ": " + from.ToUniqueName();
			}
			if (mask != null)
				return tag.Capitalize() + ": " + mask;
			return "an unknown " + tag;
		}
	}
    public List<Trace> traces = new List<Trace>();

    internal List<Flask> samples = new List<Flask>();
	
	/// <summary>
	/// Unlike the Trace constructor, known defaults to false here, and parent is set so the trace
	/// can reach this evidence.
	/// </summary>
	public void AddTrace(INode from,string type,string tag,bool known = false,bool idtf = false, string msk = null) {
		this.traces.Add(new Trace(from,type,tag,known,idtf,msk){ parent=this });
	}

	public void AddIdentityTrace(INode f,string tag,string msk = null) {
		// The trace counts as identified exactly when no mask is given.
		this.AddTrace(f,"identity",tag,true,msk==null,msk);
	}
	/// <summary>
	/// The default "?" stops a mask from being formatted, so the trace prints as "an unknown" plus
	/// the tag.
	/// </summary>
	public void AddUnknownIdentityTrace(INode f,string tag,string msk = "?") {
		this.AddTrace(f,"identity",tag,true,false,msk);
	}
	public void AddSender(INode f,string msk=null) {
		this.AddIdentityTrace(f,"sender",msk);
	}
	public void AddReceiver(INode f,string msk=null) {
		this.AddIdentityTrace(f,"receiver",msk);
	}
	/// <summary>
	/// These helpers add unknown, unidentified traces that print as "an unknown fingerprint" and so
	/// on until their flags change.
	/// </summary>
	public void AddFingerprint(INode f) {
		this.AddTrace(f,"trace","fingerprint");
	}
	public void AddFootprint(INode f) {
		this.AddTrace(f,"trace","footprint");
	}
	public void AddSignature(INode f) {
		this.AddTrace(f,"identifier","signature");
	}
	public void AddAddress(INode f) {
		this.AddTrace(f,"identifier","address");
	}
	public void AddHandwriting(INode f) {
		this.AddTrace(f,"identifier","handwriting");
	}
	public void AddTypewriter(INode f) {
		this.AddTrace(f,"identifier","typewriter");
	}

	public override string ToString() { return this.title; }
}

/*------- LOCATION -------*/

public class Location : Role {
	public int x;
	public int y;
	public Bitmap picture;
    public Mystery marker;
	public LocMarker special;
	public bool show;
	public Equipment artefact;
    public List<string> upgraded = new List<string>();

	public List<Actor> workplace = new List<Actor>();
	public List<Evidence> sites = new List<Evidence>();
    public List<Evidence> evidence = new List<Evidence>();
	public List<TypeElement> gangs_home = new List<TypeElement>();
	public List<TypeElement> gangs = new List<TypeElement>();
	public List<Task> quest = new List<Task>();
	/// <summary>
	/// A shared boon reserve that counts only toward PoolLoc's boon; Spend pushes any overdraft
	/// into it.
	/// </summary>
	public static int Pool;
	public static Location PoolLoc;
    public bool gang_cleared;
    public Quest open_quest;
    public int next_idle;
	public Avatar last_who;
	public bool visited;
    public bool prop;
    public bool always;
    public bool business;

	public Location() {}
	public Location(string n) : base('n',n){}
	public Location(Location pst,bool d=true) : base(pst,d){}
	
	// empty of people, like shutdown things or skirmish
	public bool does_business { get {
		// While skirmishing, membership in World.EmptyLocations decides; otherwise the business
		// field does.
		return World.Skirmishing ? World.EmptyLocations.Contains(this) : business;
	} }
	
	public Color pincolor { get { return last_who==null ? Color.White : last_who.color; } }

	/// <summary>
	/// Gathers every (upgrade key, target) pair that has a price by probing with up=false, then
	/// stores one at random in the spec_* fields. When nothing qualifies, the previous offer stays.
	/// </summary>
	public void SpecialOffer(Actor act) {
		var offers = new List<KeyValuePair<string,object>>();
		// Training offers are made only to avatars that the contact has relations with, one check
		// per training type listed for this location.
		if (act.relations.Keys.Any()) {
			var trained = element_type.DetailAsStrings("training");
			if (trained!=null) foreach (var ava in act.relations.Keys) {
				foreach (var type in trained) {
					if (UpgradeAvatar(type,ava,false)>=0) offers.Add(new KeyValuePair<string,object>(type,ava));
				}
			}
		}
		foreach (var eqp in Equipment.Index) {
			if (UpgradeEquipment("offer",eqp,false)>=0) offers.Add(new KeyValuePair<string,object>("offer",eqp));
		}
		foreach (var eqp in Equipment.Artefacts) {
			if (UpgradeEquipment("artefact",eqp,false)>=0) offers.Add(new KeyValuePair<string,object>("artefact",eqp));
		}

		if (offers.Any()) {
			var pair = Rand.Rnd(offers);
			spec_object = pair.Value;
			spec_upgrade = pair.Key;
			spec_contact = act;
		}
	}

	/// OPTIONS ///
	public string spec_upgrade;
	public object spec_object;
	public Actor spec_contact;
	
	public int boon { get {
		if (this == PoolLoc)
			return Pool + this._boon;
		return this._boon;
	} }
	/// <summary>
	/// An overdraft moves into the shared Pool; for example, _boon 3 and Spend(5) give _boon -2, so
	/// Pool drops by 2 and _boon is set to 0.
	/// </summary>
	public void Spend(int b) {
		this._boon -= b;
		if (this._boon < 0) {
			Pool += this._boon;
			this._boon = 0;
		}
	}
	public int damages;
	public int _boon;

    public bool IsOf(Sentence sen) {
        // True only when the sentence's plot is a TheatrePlot set at this location.
        return sen != null && sen.plot != null && (sen.plot as TheatrePlot).at == this;
    }

	/// <summary>
	/// Recomputed on each access; marking troubles inverted does not change active_quest, so
	/// EndQuest sees the same set each time.
	/// </summary>
	public IList<Trouble> quest_troubles { get { return Trouble.Index.Values.Where(t=>t.active_quest == this).ToList(); } }
	/// <summary>
	/// The marker's challenge is cleared only while a quest is open, but the pending task list is
	/// always emptied.
	/// </summary>
	public void StopQuest() {
		if (open_quest != null) {
			marker.challenge = null;
			open_quest = null;
		}
		quest.Clear();
	}
	
	/// <summary>
	/// An empty sequence leaves any running quest untouched; otherwise the old quest is stopped
	/// before the first new task starts.
	/// </summary>
	public void StartQuest(Quest q) {
		var seq = q.Sequence();
		if (seq.Any()) {
			this.StopQuest();
			World.Enable(this);
			this.quest = seq;
			this.open_quest = q;
			this.NextTask();
		}
	}
	
	/// <summary>
	/// Takes tasks from the front; a task whose Start returns null is dropped and the next one is
	/// tried, and an emptied list ends the quest.
	/// </summary>
	public void NextTask() {
		while (this.quest.Any()) {
			var task = this.quest[0];
			this.quest.RemoveAt(0);
			if (task.Start(this) != null)
				return; // else skip it
		}
		this.EndQuest();
	}

	/// <summary>
	/// Reverts the troubles tied to this quest, refreshes scripts and records the quest as
	/// complete. Unlike StopQuest, it does not touch the marker's challenge.
	/// </summary>
	public void EndQuest() {
		World.DotGain();
		if (quest_troubles.Any()) {
			if (quest_troubles.Any()) {
				quest_troubles.Run(t=>t.inverted = true);
				var names = quest_troubles.Select(t=>t.name.CapitalizeAll()).ToListingAnd();
				names = "\""+names+"\" reverted!";
				World.Message(names,true);
			}
			Script.Index.Run(s=>s.Refresh());
			GUI.ViewInfo = Script.Index.FirstOrDefault();
			GUI.Info.savesignal = true;
		}
		var script = Script.Index.FirstOrDefault();
		if (script!=null && script.quest == this) {
			World.Delay(5,"stop_script",script); // so you can see the end
		}
		if (open_quest!=null) {
			Library.Scenario.Complete.Add(open_quest);
			open_quest = null;
			if (World.Skirmishing && Library.Scenario.Done)
				World.Delay(5,"print_issue");
		}
	}

	public void PopGang(Actor a=null) {
		var gt = a==null ? Gang() : Gang(a);
		PopGang(gt,a);
	}
	
	/// <summary>
	/// Sets gang_cleared, places a new on-the-fly gang challenge on the marker, then starts the
	/// encounter.
	/// </summary>
	public void PopGang(TypeElement gang,Actor a=null) {
		this.gang_cleared = true;
		this.marker.challenge = Challenge.NewGang(this,a,gang);
		this.marker.challenge.onthefly = true;
		Tale.Encounter();
	}

	/// <summary>
	/// For example, with off 0, a superior actor running the gang with power 3 and super power 2,
	/// and a world count of 4, off becomes 9: home gangs get 18, resident gangs 9, and others 9/16
	/// = 0 by integer division.
	/// </summary>
	public int GangPower(TypeElement g,int off=0) {
		if (marker.super != null && marker.super.actor != null && marker.super.actor.gangs.Contains(g)) 
			off += marker.super.actor.power + marker.super.power;
		off += World.Gangs.Get(g); // upgrade by your activity elsewhere
		if (gangs_home.Contains(g)) return 2*off;
		if (gangs.Contains(g)) return off;
		return off/16;
	}

	public TypeElement RunIntoGang(int prob,int off=0) {
		// A parade's gangs replace the probability roll.
		if (marker.parade == null) return Gang(prob,off);
		return marker.parade.gangs.Rnd();
	}

	public TypeElement Gang(int prob, int off=0) {
		// Each gang passes if its power beats its own random roll between 0 and prob, so a higher
		// prob lets fewer gangs through; one passing gang is picked at random.
		return World.Gangs.Keys.Where(g=>GangPower(g,off)>Rand.Rnd(0,prob)).Rnd();
	}
	
	public TypeElement Gang(Actor act,int prob) {
		// Only the actor's own gangs are rolled, with the actor's power as the offset.
		return act.gangs.Where(g=>GangPower(g,act.power)>Rand.Rnd(0,prob)).Rnd();
	}
	public TypeElement Gang(Actor act) {
		return act.gangs.Rnd() ?? Gang();
	}

	public TypeElement Gang() {
		// Falls back from home gangs to resident gangs to any gang in the world.
		return gangs_home.Rnd() ?? gangs.Rnd() ?? World.Gangs.Keys.Rnd();
	}

	/// OPTIONS ///
	public int Upgrade(string upg,object obj, bool c) {
		if (obj is Equipment)
			return UpgradeEquipment (upg,obj as Equipment,c);
		if (obj is Avatar)
			return UpgradeAvatar (upg,obj as Avatar,c);
		if (obj is Actor)
			return UpgradeActor (upg,obj as Actor,c);
		return -1;
	}
	public List<string> resources { get { return element_type.DetailAsStrings("resources") ?? element_type.DetailAsStrings("stash"); } }
	public List<string> upgrades { get { return element_type.DetailAsStrings("upgrades"); } }

	/// <summary>
	/// Returns -1 when the location lists no upgrades or does not list the avatar's pending item;
	/// for example, a weapon with base price 50 costs 100+2*50 = 200. Applying it clears both
	/// pending upgrades.
	/// </summary>
	public int UpgradeAvatar(string typ,Avatar ava,bool up) {
		int cost = -1;
		var upgs = this.upgrades;
		if (upgs != null)
			switch (typ) {
				case "weapon":
					if (upgs.Contains(ava.weapon_upg)) {
						cost = 100 + 2*(Equipment.Find(ava.weapon_upg).base_price);
						if (up) {
							ava.weapon = Equipment.Find(ava.weapon_upg);
							ava.weapon_upg = null;
							ava.utility_upg = null;
						}
					}
					break;
				case "utility":
					if (upgs.Contains(ava.utility_upg)) {
						cost = 100 + 2*(Equipment.Find(ava.utility_upg).base_price);
						if (up) {
							ava.utility = Equipment.Find(ava.utility_upg);
							ava.weapon_upg = null;
							ava.utility_upg = null;
						}
					}
					break;
				// Any other type sells a spell that cancels that type, only to an avatar without
				// an ability, for a flat 2500.
				default:
					if (ava.ability==null) {
						cost = 2500;
						if (up) ava.ability = new Challenge.Spell{cancels=typ,power=1};
					}
					break;
			}
		return cost;
	}

	public int UpgradeEquipment(string typ,Equipment eqp,bool up) { int cost = -1;
		switch (typ) {
			// Only equipment without a resource qualifies: chance 1 if it unlocks this location's
			// type, 3 if it is listed as a resource here. For example, cost 40 with chance 3 gives
			// 3*40*3/4 = 90, and buying stores chance copies.
			case "offer":
				int chance = 0;
				if (eqp.resource == null) {
					if (eqp.Unlocks(type)) chance = 1;
					else if (resources!=null && resources.Contains(eqp.name)) chance = 3;
				}
				if (chance > 0) {
					cost = chance*eqp.cost*3/4;
					if (up) Game.World.Store(eqp,chance);
				}
				break;
			case "unlock":
				// For example, base price 50 gives (250+50)/2 = 150, and buying makes this
				// location the provider.
				if (eqp.Unlocks(type)) {
					cost = (250+eqp.base_price)/2;
					if (up) eqp.provider = this;
				} break;
			case "resource":
				// Only standard equipment that has no resource yet can be bound to this location.
				if (eqp.resource == null && eqp.standard) {
					cost = 50+2*eqp.base_price;
					if (up) eqp.resource = this;
				} break;
			case "artefact":
				if (eqp == artefact) {
					cost = artefact.cost;
					// The special-offer discount applies only when spec offers are enabled and
					// this artefact is the current offer.
					if (GUI.Upgrade.spec_offers && eqp == this.spec_object && spec_upgrade == "artefact")
						cost = cost*3/4;
					if (up) { World.Store(artefact,1); artefact = null; }
				}
				break;
		}
		return cost;
	}
	public int UpgradeActor(string typ,Actor act,bool up) { int cost = -1;
		// Any actor can be hired for a flat 150.
		if (typ == "hire") {
			cost = 150;
			if (up) act.friendly = true;
		}
		return cost;
	}
	
// values   
	public string plural {get{return Detail("plural name");} set{SetDetail("plural name",value);}}
	public string short_name {get{return Detail("short name");} set{SetDetail("short name",value);}}
	public string short_plural {get{return Detail("short plural name");} set{SetDetail("short plural name",value);}}
	public string numbered {get{return Detail("numbered");}set{SetDetail("numbered",value);}}

	/// <summary>
	/// Uses "in" when the event's element type lists this location's type under "locations",
	/// otherwise "near".
	/// </summary>
	public string Localize(string evnt,TypeElement et) {
		if (et != null && et.IsDetailAny("locations",type)) {
			return evnt+" in "+name;
		} else {
			return evnt+" near "+name;
		}
	}
	
   	/// <summary>
   	/// Resolves the roles named in the element type's "things" detail; fixtures keeps those that
   	/// are also of kind "fixture".
   	/// </summary>
   	public List<TypeElement> things { get {
		return Mythos.Roles(element_type.Detail("things"));
	} }
	public List<TypeElement> fixtures { get {
		return things.Where(t=>t.IsAlsoKind("fixture")).ToList();
	} }

	public void Clear() {
	}

	/// <summary>
	/// A marker is created and registered in World.Markers only once.
	/// </summary>
	public void NewMarker() {
		if (this.marker == null) {
			this.marker = new Mystery(this);
			World.Markers.Add(this.marker);
		}
	}

	/// <summary>
	/// Places the location at a random map position. Skirmishes always get an artefact; otherwise
	/// more treasure entries raise the chance, and the artefact is always taken from the first
	/// entry.
	/// </summary>
	public void InitLocation() {
		this.x = Rand.Rnd(0,215);
		this.y = Rand.Rnd(15,240);
		var treasurePool = this.element_type.DetailAsStrings("treasure");
		if (treasurePool != null && treasurePool.Any()) {
			if (World.Skirmishing || Rand.Rnd(0,10) < treasurePool.Count) {
				this.artefact = Equipment.Artefact(treasurePool[0]);
			}
		}
		this.desc = "";
	}

	public void DrawEventOnMap(Graphics g,Mystery e,int xoff=0,int yoff=0) {
		// Saving and restoring the graphics state keeps the marker's drawing changes from
		// affecting later drawing.
		var state = g.Save();
		e.Draw(g,x+xoff,y+yoff,0,false);
		g.Restore(state);
	}

	/// <summary>
	/// Keeps dst in ascending y order: the location goes before the first entry with a greater y,
	/// after any with equal y, or at the end.
	/// </summary>
	public void SortIn(List<Location> dst) {
		for (int i=0;i<dst.Count;i++) {
			if (dst[i].y > this.y) { dst.Insert(i,this); return; }
		}
		dst.Add(this);
	}

	public override string ToString() { return this.name; }
	
	public void Progress() {
	}
}

}
