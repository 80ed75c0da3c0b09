/*
 * Builds supernatural creatures from a randomly drawn role template and keeps every creature made
 * by the parameterized constructor in the static Index, which Alive and Monsters filter. The
 * constructor resolves a requested type to a template, copies its details (chapter, counts, spawn
 * values, spells), derives a display name and description, then creates a Challenge handle through
 * which threat values are read. Lair choice draws from lairs recorded in the linked actor's
 * history, skipping those in the shared LairsSpent list, and LairUp marks a lair spent before
 * starting its challenge. Phenomenon turns a random template phenomenon into a report pattern with
 * bracketed alternatives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Drama;
using Engine;
using Environment;

using D = Game.World;

namespace Library {
	public class Creature : Supernatural {
		public static List<Creature> Index = new List<Creature>();

		/// <summary>
		/// A creature counts as alive while lives is zero or more, so one with lives -1 drops out;
		/// each read builds a new list.
		/// </summary>
		public static IList<Creature> Alive { get {
				return Index.Where((c) => c.lives >= 0).ToList();
			} }

		/// <summary>
		/// A null filter is ignored, but when both are null the result is empty rather than every
		/// living creature; Monsters("vermin") returns living creatures matching Is("vermin")
		/// whatever their plot.
		/// </summary>
		public static List<Creature> Monsters (string monster_type, string monster_plot = null)
		{
			if (monster_type == null && monster_plot == null)
				return new List<Creature> ();
			return Alive.Where ((c) => 
			    (monster_type == null || c.Is (monster_type)) && 
			    (monster_plot == null || c.IsPlot (monster_plot))).ToList ();
		}

		/// <summary>
		/// This constructor does not add the creature to Index and sets no template, name or
		/// handle.
		/// </summary>
		public Creature () { }
		public Creature (string typ = null, Actor ac = null) {
			Index.Add(this);
			actor = ac;
			if (ac != null) {
				ac.creature = this;
				// A creature tied to an actor starts at power 0, which level then raises only
				// through threat.
				power = 0;
			}
			// type holds the requested value only until the template's own type replaces it below.
			type = typ;
			if (typ == null || typ == "creature")
				typ = Scenario.Chance("vermin", 50) ? "vermin" : "infester+!vermin";
			tmpl = Mythos.Roles(typ).Rnd();
			if(tmpl == null)
				tmpl = Mythos.Roles("infester").Rnd();
			// stype becomes the broad kind, testing vermin, then inhuman, then infester; a
			// template matching none keeps the requested value, so a "changeling" request stays
			// "changeling" and the changeling property holds.
			if (tmpl.IsAlsoKind("vermin"))
				typ = "vermin";
			else if(tmpl.IsAlsoKind("inhuman"))
				typ = "inhuman";
			else if(tmpl.IsAlsoKind("infester"))
				typ = "infester";
			stype = typ;
			type = tmpl.type;
			name = type;
			chapter = tmpl.DetailAsInt("chapter");
			count = tmpl.DetailAsStrings("counts").Rnd();
			string ad = tmpl.DetailAsStrings("adjectives").Rnd();
			string pr = tmpl.DetailAsStrings("prefixes").Rnd();
			spawns = tmpl.DetailAsStrings("spawns");
			// The current field values are the defaults, so a template without these details gives
			// blast 0, maim 0 and kill 100.
			spawn_blast = tmpl.DetailAsInt("spawn blast", spawn_blast);
			spawn_maim = tmpl.DetailAsInt("spawn maim", spawn_maim);
			spawn_kill = tmpl.DetailAsInt("spawn kill", spawn_kill);
			// Spells from the template and the scenario-wide "creature spells" parameter both go
			// into powers.
			SuperPower.Powers(tmpl.Detail("spells"), powers);
			SuperPower.Powers(Scenario.Param("creature spells"), powers);
			if (ad != null)
				name = ad + " " + name;
			// desc is built before pluralising: adjective "giant" and type "rat" give desc "giant
			// rat" (or prefix plus that), and with a count set name becomes "giant rats".
			desc = name;
			if (pr != null)
				desc = pr + " " + name;
			if(count != null)
				name += "s";
			// The handle comes last; until it exists threat reads as 0 and threat_color as white.
			handle = Challenge.New (null, this);
		}

		public bool monster { get { return actor == null || !actor.humanoid || changeling; } }
		public bool changeling { get { return stype == "changeling"; } }
		/// <summary>
		/// Example: power 2 with threat 12 gives 2 + 12 / 5 = 4; power 0 with threat 3 gives 0,
		/// raised to the minimum 1.
		/// </summary>
		public int level { get { return Math.Max (1, power + threat / 5); } }
		/// <summary>
		/// Each read calls handle.NewEnemy(null) again rather than storing the result.
		/// </summary>
		public int threat { get { return handle == null ? 0 : handle.NewEnemy (null).threat; } }
		public string threat_string { get { return handle == null ? null : handle.NewEnemy (null).threat_string; } }
		public Color threat_color { get { return handle == null ? Color.White : handle.NewEnemy (null).threat_color; } }
		public string count;
		public string size;
		public int lives;
		/// <summary>
		/// Empty unless the template lists lairs and an actor is linked; lairs from the actor's
		/// history are gathered without duplicates, spent ones are removed, and only those the
		/// template allows remain.
		/// </summary>
		public IList<string> lairs { get { var res = new List<string>();
				var spl = tmpl.DetailAsStrings ("lairs");
				if (spl != null && actor != null) {
					actor.history.Select((tp) => tp.lairs).NotNull().Run((la) => res.SetAdd (la));
					res.RemoveAll (LairsSpent.Contains);
					res.RemoveAll ((string la) => !spl.Contains (la));
				}
				return res;
			} }
		public List<string> spawns;
		public int spawn_maim, spawn_blast, spawn_kill = 100;

		/// <summary>
		/// Runs only for a creature with lives below 1 when difficulty is above 0; an already
		/// chosen lair is reused, and recording it in LairsSpent first keeps other creatures from
		/// drawing it.
		/// </summary>
		public override void LairUp() {
			if (lives < 1 && D.Difficulty > 0) {
				lair = lair ?? lairs.Rnd ();
				if (lair != null) {
					LairsSpent.SetAdd (lair);
					Quest.StartChallenge (lair, at);
				}
			}
		}

		public override string Encounter () { return tmpl.DetailAsStrings ("encounters").Rnd (); }

		/// <summary>
		/// Shared by all creatures, so a lair spent by one is excluded from every creature's lairs.
		/// </summary>
		public static List<string> LairsSpent = new List<string> ();
		public bool huge { get { var a = tmpl.DetailAsStrings ("abilities"); return a != null && a.TestFlagsAny ("huge,gargantuan,titanic", ','); } }

		public override string ToString () {
			return name;
		}

		public override string AString() {
			return stype == "vermin" ? name : "a " + name;
		}

		/// <summary>
		/// ext starts true and becomes false only for rats or when a fix is given for a case that
		/// can take one; e.g. "slime" with fix "the car" gives "traces of ... slime on the car"
		/// with ext false, an unlisted value "ash" gives "ash reports", and a template without
		/// phenomena returns null.
		/// </summary>
		public override string Phenomenon(Location at, string fix, out bool ext)
		{
			string p = tmpl.DetailAsStrings("phenomena").Rnd();
			ext = true;
			if (p != null) {
				var found = " [$found|discovered]";

				var nfix = fix == null ? found : " on " + fix;
				var adj = this.huge ? "large " : "[$strange|odd|weird|unidentified] ";
				switch (p) {
				case "tissue":
					ext = fix == null;
					return "[$strange|odd|inhuman|weird] tissue" + nfix;
				case "howls":
					return "[$odd|horrific|blood-freezing|terrifying] howls reported";
				case "noise":
					return "[$odd|strange|weird|unnatural] noises reported";
				case "skins":
					return "stacks of human skin" + found;
				case "husk":
					return "husks of [$odd|weird|unnatural] shedded skin" + found;
				case "blood":
					return "pools of inhuman blood";
				case "slime":
					ext = fix == null;
					return "traces of [$strange|odd|weird] slime" + nfix;
				case "venom":
					ext = fix == null;
					return "traces of [$lethal|venomous] substance" + nfix;
				case "web":
					ext = fix == null;
					return "traces of [$strange|odd|weird] webbing" + nfix;
				case "dust":
					ext = fix == null;
					return "traces of [$strange|odd|unnatural] dust" + nfix;
				case "zoo":
					return "[$strange|odd|weird] behavior of [$birds|crows|dogs|cats] reported";
				case "dogs":
					return "[$strange|odd|weird] behavior of dogs reported";
				case "symbols":
					return "[$strange|odd|weird|unidentified|occult] symbols" + found;
				case "religion":
					return "religious hysteria cases reported";
				case "cultism":
					return "cultist hysteria cases reported";
				case "madness":
					return "people hearing voices in their heads";
				case "radio noise":
					return "radio emitting static";
				case "headache":
					return "unbearable headache reports";
				case "nightmares":
					return "[$bizarre|horrific|odd|strange] nightmares reported";
				case "scales":
					return adj + "scales" + found;
				case "tech":
					return "[$pieces|parts|traces] of unknown technology" + found;
				case "pawprints":
					return adj + "pawprints" + found;
				case "footprints":
					return adj + "footprints" + found;
				case "bitemarks":
					ext = fix == null;
					return adj + "bitemarks" + nfix;
				case "scratchmarks":
					ext = fix == null;
					return adj + "[$clawmarks|scratchmarks]" + nfix;
				case "stench":
					return "[$odd|strange|gruesome|revolting] stench reported";
				case "rats":
					ext = false;
					return "rat infestation";
				case "plague":
					return "plague symptoms reported";
				case "song":
					return "[$odd|hypnotic|otherworldly] singing in the distance reported";
				case "not my":
					return "'[$my son is not my son|my daughter is not my daughter|my father is not my father|my mother is not my mother|my husband is not my husband|my wife is not my wife]'";
				default:
					return p + " reports";
				}
			}
			return p;
		}
	}
}
