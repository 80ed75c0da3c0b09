/*
 * Challenge wraps one thing the player faces on the map: a person, a gang, a barrier, a
 * supernatural being or a piece of evidence, created by the static New and NewGang factories. Each
 * factory fills the matching field, may add abilities and mutations, then calls InitPhoto to pick
 * a picture and colour and place a clickable marker; the barrier and supernatural factories then
 * read casting flags from their templates. Display properties such as title, type, enemy_name and
 * threat test evidence, barrier, super, actor and gang in a fixed order, so the first non-null
 * field decides. Abilities drive cancels, potions and the spell lists, and NewEnemy copies them
 * onto a combat Enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Engine;
using Game;
using Drama;
using Environment;
using Adventure;

namespace Library {

public class Challenge: IEncounter {
	
	public string name;
	public List<SuperPower> spec_powers = new List<SuperPower>();
	public bool cast_self = true;
	public bool cast_else = true;
	public Supernatural super;
	public Actor actor;
	public Actor leader;
	public Leaflet leaflet;
	public LocMarker marker;
	public TheatrePlot plot;
	public bool followed;
	public Barrier barrier;
	public Evidence evidence;
	public bool cast_gang = true;
	public bool cast_creature = true;
	public string subtitle => evidence?.subtitle ?? barrier?.name ?? name;
	/// <summary>
	/// A supernatural shows its actor's name only once that actor is identified; until then it
	/// shows the template type.
	/// </summary>
	public string title => evidence?.title ?? barrier?.name ?? (super != null? (super.actor?.identified == true? super.actor.name : super.tmpl.type) : name);
	public string astring =>
		super != null? ( super.actor?.identified == true? super.actor.name : super.AString() ) : title;
	public string desc => evidence?.desc ?? ( abilities.Any()? abilities.Select(a => a.print).ToListingAnd() : null );
	/// <summary>
	/// Evidence flagged as a site reads "site"; a supernatural with an actor reads "monster", one
	/// without reads "supernatural".
	/// </summary>
	public string type => evidence != null? (evidence.site? "site" : "evidence") : 
		super != null? (actor != null? "monster" : "supernatural") :
		actor != null? "actor" : gang != null? "gang" : barrier != null? "barrier" : "challenge";
	public Bitmap image { get => pic.bitmap; set { pic.bitmap = value; } }
	public TypeElement gang;
	public Color color = Color.Black;
	public bool onthefly;
	public Color banner => color;
	/// <summary>
	/// For a creature its own threat is used; otherwise power p gives (p+1)*3, so an actor of power
	/// 2 scores 9 and a gang with no "power" detail scores 3.
	/// </summary>
	public int threat => super is Creature ? (super as Creature).threat : (actor != null? (actor.power+1) * 3 : (gang != null? (gang.DetailAsInt("power", 0) + 1) * 3 : 0));
	/// <summary>
	/// Null for non-creatures, and "unknown" until the creature is scanned.
	/// </summary>
	public string threat_string => super is Creature && super.scanned ? (super as Creature).threat_string : (super is Creature)? "unknown" : null;
	public Color threat_color => super is Creature && super.scanned? (super as Creature).threat_color : Color.White;
	public string enemy_name => barrier != null? barrier.print : (super==null? "adversary" : (super.stype == null || super.stype == "vermin"? "adversary" : 
		super.stype == "sorcerer"? "adversary" : super.stype == "phantom"? "phantom" : super.stype == "zombified"? "zombie" : super.stype == "changeling"? "adversary" : "creature" ) );
	public bool is_enemy => evidence == null;
	public Mystery at => marker?.at.marker;

	/// <summary>
	/// Links challenges into a chain; after_task and end_task walk it to find where a task's run
	/// ends.
	/// </summary>
	public Challenge protects;

	public Task task;
	public Script quest => barrier != null? Script.Quest(this) : actor?.story_involved;
	
	public bool cast_barrier;
	/// <summary>
	/// Once any ritual uses this challenge as a pillar it is false; otherwise only an aethereal or
	/// haunting being that has not yet had a ritual qualifies.
	/// </summary>
	public bool may_ritual => rituals.Any()? false : (super != null? ( (super.Is("aethereal") || super.Is("haunting")) ? !super.had_ritual : false) : false);
	public IList<Ritual> rituals => Ritual.Index.Where(r => r.pillars.Contains(this)).ToList();
	/// <summary>
	/// Empty when World.Difficulty is zero or less; powers from super and barrier pass through
	/// MayCast, while spec_powers are added unfiltered.
	/// </summary>
	public IList<SuperPower> powers {
		get {
			var respow = new List<SuperPower>();
			if (World.Difficulty > 0) {
				if (super != null)
					respow.AddRange(super.powers.Where(MayCast));
				if (barrier != null)
					respow.AddRange(barrier.powers.Where(MayCast));
				respow.AddRange(spec_powers);
			}
			return respow;
		}
	}
	public Pic pic = new Pic();

	public int max_useful => barrier?.tmpl != null? barrier.tmpl.DetailAsInt("max useful", 10) : 10;
	public bool self_injury => "self" == barrier?.tmpl?.Detail("injured");

	/// <summary>
	/// Starts from the world's receivers for the power and removes groups by flag: cast_else false
	/// leaves only this challenge, cast_barrier false drops anything with neither super nor gang.
	/// </summary>
	public IList<Challenge> Receivers(SuperPower pow) {
		var res = World.Receivers(pow).Clone();
		if (!cast_self)
			res.Remove(this);
		if (!cast_else)
			res.RemoveAll(t => t != this);
		if (!cast_barrier)
			res.RemoveAll(t => t.inanimate);
		if (!cast_gang)
			res.RemoveAll(t => t.gang != null);
		if (!cast_creature)
			res.RemoveAll(t => t.super != null);
		return res;
	}
	
	/// <summary>
	/// A random allowance is subtracted from the power's level: an actor of power 1 can cast a
	/// level 4 power only when the roll is 3 or more. The power also needs at least one receiver.
	/// </summary>
	public bool MayCast(SuperPower pow) {
		if (actor != null && actor.power < pow.power_level - Rand.Rnd(0, World.Difficulty * 3))
			return false;
		return Receivers(pow).Any();
	}
	
	/// <summary>
	/// Evidence plays nothing; enemies play a random shock sound, widened by any "sounds" listed in
	/// the supernatural's template.
	/// </summary>
	public void Sound() {
		if (is_enemy) {
			var stype = "shock0,shock1,shock2,shock3,shock4,shock5,shock6";
			if (super != null) {
				var x = super.tmpl.Detail("sounds");
				if (x != null)
					stype += ","+x;
			}
			Audio.Rnd(1, stype );
		}
	}

	/// <summary>
	/// Setting super.handle makes sample_view true; the mystery's super is cleared only if it still
	/// points at this being.
	/// </summary>
	public void Banish() {
		if (super != null) {
			super.handle = this;
			if (at != null && at.super == super)
				at.super = null;
		}
		Ritual.Banish(this, true);
		if (quest != null)
			Script.StopScript(quest);
	}

	/// <summary>
	/// Casts one random power if any is available, then sends the supernatural back to its lair.
	/// </summary>
	public void AvatarLeaving(Mystery f) {
		var pow = powers.Rnd();
		if (pow != null)
			pow.Cast(this);
		if (super != null)
			super.LairUp();
	}


	/// <summary>
	/// Template details override the given defaults; gang and creature targeting default to true.
	/// </summary>
	void init_cast(TypeElement g, bool s, bool e, bool b) {
		// A plain wall has no template, so it keeps the defaults.
		if (g == null) { cast_self = s; cast_else = e; cast_barrier = b; return; }
		cast_self = g.DetailBool("cast on self", s);
		cast_else = g.DetailBool("cast on else", e);
		cast_barrier = g.DetailBool("cast on barrier", b);
		cast_gang = g.DetailBool("cast on gang", true);
		cast_creature = g.DetailBool("cast on creature", true);
	}
	
	/// <summary>
	/// Follows protects past every challenge sharing this task and returns the first with a
	/// different task, or null at the chain's end.
	/// </summary>
	public Challenge after_task {
		get {
			var after = protects;
			while (after != null && after.task == task)
				after = after.protects;
			return after;
		}
	}

	/// <summary>
	/// True for the last challenge of its task in the protects chain.
	/// </summary>
	public bool end_task => task != null && (protects == null || protects.task != task);

	public int power => actor != null? actor.power : leader != null? leader.power : 0;

	public bool sample_view => super != null && super.handle == this;

	/// <summary>
	/// Gathers equipment that any ability cancels, so an item cancelled by two abilities appears
	/// twice and is likelier to be picked; a rare item is preferred when present.
	/// </summary>
	public Equipment Useful(IList<Equipment> all) {
		var res = new List<Equipment>();
		foreach (var na in abilities)
			res.AddRange(all.Where(e => na.Canceled(e)));
		return res.Where(r => r.rare).Rnd() ?? res.Rnd();
	}


	public List<Ability> abilities = new List<Ability>();
	public List<Ability> mutations = new List<Ability>();

	/// <summary>
	/// Evidence yields no enemy; otherwise barrier, then creature, then gang decides the source,
	/// and abi replaces the stored abilities when given.
	/// </summary>
	public Enemy NewEnemy(List<Ability> abi = null) {
		var sup = super as Creature;
		if (evidence != null)
			return null;
		if (barrier != null) {
			var en = new Enemy(barrier) { challenge = this };
			en.Apply(abi ?? abilities);
			return en;;
		}
		if (sup != null) {  // a changed avatar
			var en = new Enemy(sup) { challenge = this };
			en.Apply(abi ?? abilities);
			return en;
		}
		var res= new Enemy(gang) { challenge = this };
		res.Apply(abi ?? abilities);
		return res;
	}

	internal List<Flask> samples = new List<Flask>();

	/// <summary>
	/// Chooses picture and colour with the same precedence as the display properties; for any
	/// supernatural the template's "icon" sets the picture, and Sprites.Error is the last fallback.
	/// </summary>
	void InitPhoto(Location at) {
		var bmp = default(Bitmap);
		if (evidence != null) {
			bmp = evidence.icon.bitmap ?? Sprites.Bitmap("notebook");
		} else if (barrier != null) {
			bmp = barrier.image.bitmap;
			color = barrier.color;
		} else if (gang != null) {
			bmp = Sprites.Bitmap(gang);
			color = World.ColorByName(gang.Detail("color"), Color.Gray);
		} else if (super == null) {
			// then just an event like a rite that has a pic
			bmp = Sprites.Bitmap("ritual");
			color = Color.Gray;
		} else if (super.Is("haunter") || super.Is("aethereal")) {
			color = Color.DarkTurquoise;
		} else if (super.Is("aethereal")) {
			color = Color.Indigo;
		} else if (super.Is("folklore monster")) {
			color = Color.Maroon;
		} else if (super.Is("zombifier")) {
			color = Color.DarkGreen;
		}
		if (super != null) {
			var pic = super.tmpl.Detail("icon");
			if (pic != null)
				bmp = Sprites.Bitmap(pic);
			else
				bmp = Sprites.Error;
		}
		bmp = bmp ?? Sprites.Error;
		image = bmp;
		if (at != null) {
			marker = new LocMarker(at);
			// Places the marker at a random point inside the location's drawing area.
			marker.x = Rand.Rnd(0, 215);
			marker.y = Rand.Rnd(15, 240);
		}
		InitLeaflets();
	}

	/// <summary>
	/// Does nothing without a marker; the leaflet draws the image at 14,12 scaled to (46-4)*8 by
	/// (40-4)*8, that is 336 by 288.
	/// </summary>
	public void InitLeaflets() {
		if (marker != null) {
			leaflet = new Leaflet(LeafletStyle.character, LeafletFrame.clear);
			leaflet.c0 = Color.White;
			var w = 46;
			var h = 40;
			leaflet.w = w;
			leaflet.h = h;
			leaflet.back =
				(l, g, f) =>
					g.DrawImage(image, 14, 12, (w - 4) * 8, (h-4) * 8);
			marker.leaflet = leaflet;
			leaflet.clickable = marker;
		}
	}
	
	static public Challenge New(Location at, Actor l) {
		var res = new Challenge { name = l.name, actor = l };
		// Mutation budget is twice the actor's power, so power 3 allows mutations totalling level
		// 6.
		res.Mutate(l.power * 2);
		res.InitPhoto(at);
		return res;
	}

	static public Challenge NewGang(Location at, Actor l, TypeElement g) {
		var res = new Challenge { name = g.type, gang = g, leader = l };
		if (Scenario.TroubleMutates(g))
			Trouble.ApplyMutations(res);
		res.InitPhoto(at);
		return res;
	}

	static public Challenge New(Location at, Barrier r) {
		var res = new Challenge { name = "magic vortex", barrier = r };
		r.Mutate(res);
		res.InitPhoto(at);
		// A barrier may by default target itself and other inanimate challenges but not the rest.
		res.init_cast(r.tmpl, true, false, true);
		return res;
	}


	static public Challenge New(Location at, Supernatural s) {
		var res = new Challenge { name = s.name,  super = s, actor = s.actor };
		var named = s.tmpl.DetailAsStrings("abilities");
		var mutnamed = s.tmpl.DetailAsStrings("mutations");
		// Ability names missing from Ability.Index are skipped.
		if (named != null)
			foreach (var ab in named) {
				var abi = Ability.Index.Get(ab);
				if (abi != null)
					res.Apply(abi);
			}
		// Mutation only happens for a placed supernatural with an actor; with Difficulty 2, supow
		// 1 and actor power 1, the budget is 2*3=6 and at most min(2,2)=2 mutations.
		if (at != null && s.actor != null) {
			s.actor.blocking = false;
			var supow = s.power + Scenario.Stat(s.type + " power", 0);
			var mutc = World.Difficulty * (1 + supow + s.actor.power);
			var maxc = Math.Min(World.Difficulty, supow + s.actor.power);
			if (mutnamed != null && mutnamed.Any())
				res.Mutate(mutnamed, mutc, maxc);
			if (Scenario.TroubleMutates(s))
				Trouble.ApplyMutations(res);
		}
		res.InitPhoto(at);
		res.init_cast(s.tmpl, true, true, false);
		return res;
	}

	static public Challenge New(Location at, Evidence e) {
		var res = new Challenge { name = e.name, evidence = e };
		res.InitPhoto(at);
		return res;
	}

	/// <summary>
	/// Ignored when an existing ability overrides the new one; otherwise abilities it overrides are
	/// removed first, and the mutations list mirrors this when mutation is set.
	/// </summary>
	public void Apply(Ability ar, bool mutation = false) {
		if (!abilities.Any(a => a.Overrides(ar))) {
			abilities.RemoveAll(ar.Overrides);
			abilities.Add(ar);
			if (mutation) {
				mutations.RemoveAll(ar.Overrides);
				mutations.Add(ar);
			}
		}
	}


	/// <summary>
	/// Spends the budget on random unused mutations no higher than what remains: budget 5 may take
	/// a level 3, leaving 2. maxc caps the count; the default -1 never reaches zero, so there is no
	/// cap.
	/// </summary>
	public void Mutate(int mut, int maxc = -1) {
		while (mut > 0 && maxc != 0) {
			maxc--;
			var r = Ability.Index.Values.Where(t => t.mutation && t.level <= mut && !mutations.Contains(t)).Rnd();
			if (r == null)
				break;
			mut -= r.level;
			Apply(r, true);
		}
	}

	/// <summary>
	/// Same budget rule, limited to mutations named in opt.
	/// </summary>
	public void Mutate(List<string> opt, int mut, int maxc = -1) {
		while (mut > 0 && maxc != 0) {
			maxc--;
			var r = Ability.Index.Values.Where(t => opt.Contains(t.name) && t.level <= mut && !mutations.Contains(t)).Rnd();
			if (r == null)
				break;
			mut -= r.level;
			Apply(r, true);
		}
	}


	public bool inanimate => super == null && gang == null;
	public bool phantom => super != null && super.Is("aethereal");
	public bool horror => phantom || (super != null && super.stype != "zombified");



	/// <summary>
	/// Base cancels depend on barrier and phantom status; ability cancels are merged in with
	/// SetAdd.
	/// </summary>
	public List<string> cancels {
		get {
			var res = new List<string>();
			if (barrier == null)
				res.Add("stealth");
			if (!phantom) {
				res.Add("toughness");
				res.Add("strength");
				res.Add("speed");
				res.Add("healing");
			}
			res.Add("resolve");
			foreach (var ab in abilities)
				if (ab.cancels != null)
					foreach (var a in ab.cancels)
						res.SetAdd(a);
			return res;
		}
	}

	/// <summary>
	/// Counts how many abilities list each potion.
	/// </summary>
	public Dictionary<string, int> potions {
		get {
			var res = new Dictionary<string, int>();
			foreach (var ab in abilities)
				if (ab.potions != null)
					foreach (var a in ab.potions)
						res.Set(a, res.Get(a) + 1);
			return res;
		}
	}

	public class Spell {
		public string cancels;
		public int power;
		internal Flask flask;
		public string name => Name(cancels, power);
		/// <summary>
		/// Appends power-1 plus signs, so power 3 turns "fire" into "Fire++".
		/// </summary>
		public static string Name(string res, int power) {
			for (int i = 1; i < power; i++)
				res += "+";
			return res.Capitalize();
		}
		public override string ToString() => flask.ToString();
	}

	public List<Spell> spells => Apothecary.ListSpells(cancels, 0, 1000000);
	public List<Spell> Spells(int limpow = 1, bool vortex = true) => Apothecary.ListSpells(cancels, vortex? Ritual.Vortex : 0, limpow);
	public bool ValidSpell(Spell spell) => cancels.Contains(spell.cancels);

	public void SampleReward(int cnt) {
		while (cnt > 0) {
			cnt--;
			var sample = new Flask();
			samples.Add(sample);
			Apothecary.Add(sample);
		}
	}

	/// <summary>
	/// Evidence samples are taken first and marked identified, using up cnt; what remains, capped
	/// at 3, is the number of monster samples drawn. Always returns true.
	/// </summary>
	public bool Sample(int cnt, Supernatural super = null) {
		if (evidence != null) {
			foreach (var a in evidence.samples) {
				if (cnt <= 0)
					break;
				cnt--;
				a.identified = true;
				samples.Add(a);
				Apothecary.Add(a);
			}
		}
		super = super ?? this.super;
		cnt = Math.Min(cnt, 3);
		if (super != null && super.actor != null) {
			for (int i = 0; i < cnt; i++) {
				var sample = super.actor.MonsterSample(this);
				sample.challenge = this;
				samples.Add(sample);
				Apothecary.Add(sample);
			}
		}
		return true;
	}

}
}
