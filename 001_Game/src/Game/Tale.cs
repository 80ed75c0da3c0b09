/*
 * Runs the player's side of an encounter as a static state machine keyed by the Stage string. An
 * encounter is shown, may pass through a stealth step and a battle, ends in "win" or "exit", and
 * then either goes on to the next challenge or sends the player home. Clicks reach Execute through
 * command objects, and Execute dispatches to the static actions. Those actions share the static
 * fields (Player, Target, Instant, Stage, Bonus, SupBonus and the b-prefixed battle modifiers) and
 * reach the current location's Mystery through At, About and Challenge. Battle is reached only
 * through Attack, which fills the modifiers it reads. The same class also schedules delayed busy
 * tasks for avatars (tomes, training, lab, hospital, therapy) and timed screen effects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;
using Library;
using Environment;
using static Game.GUI;
using Engine;
using Drama;
using Adventure;

namespace Game
{
	/// <summary>
	/// Only the constructor is per instance; every other member is static and shared by all
	/// callers.
	/// </summary>
	class Tale: Room, IInteractable
	{
		/// <summary>
		/// Enemy for the current fight; null outside a battle. Show and Hide reset it, so it must
		/// be set after they run.
		/// </summary>
		public static Enemy Target;
		public static Avatar Player;
		/// <summary>
		/// Actor or challenge the player ran into outside a normal encounter; Show and Hide also
		/// clear it.
		/// </summary>
		public static IEncounter Instant;
		/// <summary>
		/// Stage values used here include "encounter", "stealth", "attacked", "press", "continue",
		/// "win", "exit", "triplet" and "follow". Several actions branch on it.
		/// </summary>
		public static string Stage;
		public static string Status;
		/// <summary>
		/// Advantage from surprise or stealth, added to each attack roll in Battle. Attack caps it
		/// at 6 and TakePhoto lowers it by one.
		/// </summary>
		public static int Bonus;
        public static bool PhotoTaken;
        public static bool EnemyWounded;
		/// <summary>
		/// Surprise roll made in Encounter; a negative value means the player may be ambushed.
		/// Attack consumes it and resets it to zero.
		/// </summary>
		public static int SupBonus;
		public static bool SaveComic = true;
		/// <summary>
		/// Every location accessor goes through Player, so Player must be set before any of them is
		/// read.
		/// </summary>
		public static Location At { get { return Player.at; } }
		public static Mystery About { get { return At.marker; } }
		public static Challenge Challenge { get { return About.challenge; } }
		/// <summary>
		/// Log, Story, History and Print attribute their text to this: the Instant one when set,
		/// otherwise the current challenge.
		/// </summary>
		public static IEncounter Encounting { get { return Instant ?? Challenge; } }
		public static bool IsBattleStage { get { return Stage == "encounter" || Stage == "stealth" || Stage == "attacks"; } }
		public static bool IsBattle { get { return IsBattleStage && Target != null; } }
		/// <summary>
		/// True when the target's actor is one of the player's allies; Battle then treats every
		/// round as a win.
		/// </summary>
		public static bool TargetTraitor { get { return Player.allies.Contains(TargetActor); } }
		/// <summary>
		/// Prefers the challenge's actor and falls back to its leader; null when there is no
		/// target.
		/// </summary>
		public static Actor TargetActor { get { return Target == null ? null : Target.challenge.actor ?? Target.challenge.leader; } }
		/// <summary>
		/// Commands is static and Dictionary.Add throws on a duplicate key, so a second Tale built
		/// in the same run would fail here. Several orders share a label, such as "Continue" and
		/// "Office".
		/// </summary>
		public Tale(RoomId oid): base(oid)
		{
			Commands.Add(CombatOrder.TakePhoto, "Take Photo");
			Commands.Add(CombatOrder.Attack, "Engage");
			Commands.Add(CombatOrder.Help, "Engage");
			Commands.Add(CombatOrder.Retreat, "Office");
			Commands.Add(CombatOrder.Investigate, "Investigate");
			Commands.Add(CombatOrder.Exit, "Office");
			Commands.Add(CombatOrder.Press, "Continue");
			Commands.Add(CombatOrder.Sleep, "Sleep");
			Commands.Add(CombatOrder.Continue, "Continue");
			Commands.Add(CombatOrder.ContinueToInvestigate, "Continue");
			Commands.Add(CombatOrder.Purchase, "Equip");
			Commands.Add(CombatOrder.Cancel, "Continue");
			Commands.Add(CombatOrder.Follow, "Follow");
			Commands.Add(CombatOrder.FollowMonster, "Follow");
			Commands.Add(CombatOrder.Hospital, "Hospital");
			Commands.Add(CombatOrder.Therapy, "Therapy");
			Commands.Add(CombatOrder.Laboratory, "Laboratory");
			Commands.Add(CombatOrder.Read, "Read Tome");
			Commands.Add(CombatOrder.Train, "Train Magic");
		}
		public string Desc(Location e)
		{
			return e.desc;
		}
		/// <summary>
		/// The fields from here to threat are battle modifiers. Attack fills them and Battle reads
		/// them, so they only hold meaning between those two calls.
		/// </summary>
		static List<Ability> babil = new List<Ability>();
		/// <summary>
		/// Pool of wound names that Battle picks from when the player is hurt.
		/// </summary>
		static List<string> bhurt = new List<string>();
		static int bcombat;
		static int bshield;
		static int bspeed;
		static int bstealth;
		static int bhorror;
		static int bhealing;
		/// <summary>
		/// Sentence naming a protective spell; Battle extends it into the closing report.
		/// </summary>
		static string bprot;
		static int boost;
		/// <summary>
		/// Captured from the target before Attack rebuilds it, and used for victory points and the
		/// blackout check.
		/// </summary>
		static int threat;
		/// <summary>
		/// True when the fight began with a positive surprise bonus; Battle then adds 5 burglary
		/// and a dot gain or loss.
		/// </summary>
		static bool key;
        /// <summary>
        /// Set by Encounter, EndInvestigation, EndFollow and Battle; this class never clears it.
        /// </summary>
        public static bool SaveSignal;
		public static void Save()
		{
			// Saves only when comic saving is on and the battle panel is visible.
			if (SaveComic && !GUI.Battle.hide)
				GUI.Battle.Save();
		}
		public class command: IClickHandler
		{
			public CombatOrder order;
			public bool fasttime;
			public command(bool ft = false) { fasttime = ft; }
			/// <summary>
			/// Only button 0 runs the order. Other buttons return false and leave the click
			/// unhandled.
			/// </summary>
			public bool Click(int x, int y, int b)
			{
				if (b == 0)
				{
					Tale.Execute(order);
					// Fast time is switched on after the order runs, so it is not undone by the
					// fasttime reset inside Show.
					if (fasttime)
						World.fasttime = true;
					return true;
				}
				return false;
			}
		}
		public static Dictionary<CombatOrder, string> Commands = new Dictionary<CombatOrder, string>();
		/// <summary>
		/// The guide, scroll position and info panel are reset before dispatch, even for orders
		/// that have no case. Most orders that replace the panel call GUI.Paper first.
		/// </summary>
		public static void Execute(CombatOrder o)
		{
			Guide.View(null);
			GUI.Battle.yo = 0;
			GUI.view_info = null;
			switch (o)
			{
				default:
					return;
				case CombatOrder.Attack:
					Guide.Done("encounter");
					Attack();
					break;
				case CombatOrder.Investigate:
					GUI.Paper();
					Investigate();
					break;
				case CombatOrder.Cancel:
					GUI.Paper();
					Cancel();
					break;
				case CombatOrder.Continue:
					GUI.Paper();
					Continue();
					break;
				case CombatOrder.Press:
					GUI.Paper();
					Press();
					break;
				case CombatOrder.Retreat:
					Retreat();
					break;
				case CombatOrder.TakePhoto:
					Guide.Done("stealth");
					GUI.Paper();
					TakePhoto();
					break;
				case CombatOrder.Purchase:
					GUI.Paper();
					Purchase();
					break;
				case CombatOrder.Exit:
					Exit();
					break;
				case CombatOrder.Follow:
					GUI.Paper();
					Follow();
					break;
				case CombatOrder.FollowMonster:
					GUI.Paper();
					FollowMonster();
					break;
				case CombatOrder.Hospital:
					Hospital();
					break;
				case CombatOrder.Sleep:
					Sleep();
					break;
				case CombatOrder.Therapy:
					Therapy();
					break;
				case CombatOrder.Laboratory:
					Laboratory();
					break;
				case CombatOrder.Help:
					Help();
					break;
				case CombatOrder.Read:
					Read();
					break;
				case CombatOrder.Train:
					Train();
					break;
				// This path saves the battle comic before moving on.
				case CombatOrder.ContinueToInvestigate:
					Save();
					GUI.Paper();
					ContinueToInvestigate();
					break;
				// These two orders deliberately do nothing beyond the shared resets.
				case CombatOrder.WinContinue: break;
				case CombatOrder.MaxFastTime: break;
			}
		}
		/// <summary>
		/// Advances an investigation at the player's site. With no active challenge it counts
		/// encounters, and once the count passes max_encounter it tries, in order, ending a parade,
		/// a paranormal event, or a new challenge: a gang, then a supernatural from the stack, then
		/// a random event. If no challenge results, it guards the first unsolved site or evidence
		/// with a barrier, or sends the player home. With an active challenge it only re-encounters
		/// it.
		/// </summary>
		public static void Progress()
		{
			Mystery mm = Player.about;
			if (mm.challenge == null)
			{
				mm.encounters++;
				// Example: with max_encounter 2, the third call after a reset gets past this
				// check.
				if (mm.encounters > mm.max_encounter)
				{
					if (mm.parade != null && EndParade())
						return;
					if (Library.Events.Pick("paranormal"))
					{
						if (Library.Events.Message != null)
							Print(Library.Events.Message);
					}
					else
					{
						// Reset and stage advance happen only when no paranormal event was picked.
						mm.encounters = 0;
						mm.stage++;
						Actor actor = mm.challenge_enemy;
						var gang = actor == null ? null : mm.at.Gang(actor);
						if (gang != null)
							mm.challenge = Challenge.NewGang(mm.at, actor, gang);
						else
						{
							// Pops a supernatural from the stack only if the mystery has none; the
							// popped one is given a lair.
							if (mm.super == null)
								mm.super = Mystery.Pop();

							if (mm.super != null)
							{
								mm.challenge = Challenge.New(mm.at, mm.super);
								mm.super.LairUp();
							}
							else if (Library.Events.Pick("evidence,site,hideout,barrier") && Library.Events.Message != null)
								Print(Library.Events.Message);
						}
					}
					var newpl = Player;
					var enc = mm.challenge;
					if (enc == null)
					{
						if (!About.story_done)
						{
							// Unsolved sites take priority over unsolved evidence.
							var e = About.chapter_sites.FirstOrDefault(s => !s.solved) ?? About.chapter_evidence.FirstOrDefault(s => !s.solved);
							if (e != null)
							{
								e.handle = Challenge.New(At, e);
								int lvl = Episode.Level;
								if (e.owner != null)
									lvl += (e.owner as Actor).power;
								// Barrier level is a roll from 0 to lvl + 6, capped at 3 × (Level
								// + 1) − 1. Example: Level 1 with an owner of power 2 gives lvl 3,
								// a roll up to 9 and a cap of 5.
								enc = About.barrier = About.challenge = Barrier.New(At, Math.Min(3 * (Episode.Level + 1) - 1, Rand.Rnd(0, lvl + 6)));
								// Links the barrier to the challenge it guards; Continue later
								// replaces the barrier with this after a win.
								About.barrier.protects = e.handle;
							}
						}
						if (enc == null)
						{
							string ofh = World.Investigate(At);
							// World.Investigate's text is used as the homecoming line when it is
							// not null.
							newpl.GoHome(ofh ?? "I am done.");
						}
					}
					if (enc != null)
					{
						if (enc.evidence != null)
							Quest.StartChallenge(enc.evidence.enter_quests, mm.at);
						Player = newpl;
						// Runs with the surprise roll on and the battle guide suppressed, because
						// the encounter guide is shown just below.
						Encounter(true, true);
						if (Target != null)
						{
							// Case horror rises by three times the threat; threat 2 adds 6.
							Player.case_horror += Target.threat * 3;
							Target.PrintWarning(false);
							Challenge.Sound();
							Guide.View("encounter");
						}
					}
				}
			}
			else
				Encounter(mm.surprise);
			// Cleared on every path that reaches it, so a surprise flag affects at most one
			// encounter.
			mm.surprise = false;
		}
		/// <summary>
		/// Brings the battle panel to the front, stops fast time and starts a stage with no Target
		/// or Instant. Callers assign those after calling this.
		/// </summary>
		public static void Show(string stg = "encounter")
		{
			if (GUI.Battle.hide)
                GUI.Paper();
            CharSheet.Flip = false;
            GUI.Log.back = true;
			GUI.Battle.hide = false;
			GUI.Battle.yo = 0;
			GUI.FrontVisual = GUI.Battle;
			World.fasttime = false;
			Target = null;
			Instant = null;
			Stage = stg;
		}
		/// <summary>
		/// With no argument the stage becomes null, which no stage check here matches.
		/// </summary>
		public static void Hide(string stg = null)
		{
			GUI.Battle.hide = true;
			GUI.Battle.yo = 0;
			Target = null;
			Instant = null;
			Stage = stg;
		}
		/// <summary>
		/// Starts or restarts the encounter with the current challenge. sup asks for a surprise
		/// roll, and no_cmb_guide skips the battle tutorial. Bonuses and the photo flag reset each
		/// time.
		/// </summary>
		public static void Encounter(bool sup = false, bool no_cmb_guide = false)
		{
			if (World.Simplified && Episode.Level == 0)
				sup = false;
			Show();
            SaveSignal = true;
			Bonus = 0;
			SupBonus = 0;
            PhotoTaken = false;
			Target = null;
			if (Challenge.super != null)
			{
				Challenge.super.scanned = true;
				Challenge.super.handle = Challenge;
			}
			int pd = Player.detection;
			// A null enemy means the challenge is evidence, a site or a phenomenon, so only the
			// matching guide is shown.
			Target = Challenge.NewEnemy();
			if (Target == null)
			{
				Evidence e;
				if (Challenge != null && (e = Challenge.evidence) != null)
				{
					if (e.phenomenon) Guide.View("phenomenon");
					else if (e.site) Guide.View("site");
					else Guide.View("evidence");
				}
			}
			else
			{
				// Barrier fights get no surprise roll.
				if (sup && Challenge.barrier == null)
				{
					// With difficulty above 0 the roll becomes roll + detection − 2 + awareness,
					// and a non-negative result is clamped to 1–5. Example: 3 + 3 − 2 + 2 = 6
					// becomes 5. Example: 3 + 1 − 2 − 4 = −2 stays negative and leads to the
					// ambush check below.
					SupBonus = Rand.Rnd(1, 5); //1-5
					if (World.Difficulty > 0)
					{
						SupBonus += pd - 2 + Target.awareness;
						if (SupBonus >= 0)
							SupBonus = Math.Min(5, Math.Max(1, SupBonus));
					}
				}
				GUI.Wipe(Challenge);
				if (!no_cmb_guide)
				{
					if (Player.about.challenge.barrier == null)
						Guide.View("battle");
					else
						Guide.View(Player.about.challenge.barrier.tutorial);
				}
			}
			GUI.Focus(Challenge);
			Log("encountered");
			// A negative roll ambushes only with probability World.AmbushProb; otherwise it is
			// cleared to 0 and the encounter is neutral.
			if (SupBonus < 0)
			{
				if (Rand.Prob(World.AmbushProb))
				{
					PPrint("was ambushed!", "monster");
				}
				else
					SupBonus = 0;
			}
		}
		public static void ContinueToInvestigate()
		{
			Encounter();
		}
		/// <summary>
		/// Turns the actor met in Instant into a friendly, known ally and joins the fight on its
		/// side. A first relation is added only if it has none. It goes into this mystery's ally
		/// list only if that list is empty, otherwise into its workplace marker's list.
		/// </summary>
		public static void Help()
		{
			Actor f = Instant as Actor;
			if (f != null && !f.friendly)
			{
				f.friendly = true;
				if (!f.relations.Any())
					f.relations.Add(Player, "new ally");
				if (!About.ally.Any())
					About.ally.Add(f);
				else
					f.workplace.marker.ally.Add(f);
			}
			if (f != null)
			{
				f.Known = true;
				f.ally = true;
				Player.allies.Add(f);
			}
			// Encounter calls Show, which sets Stage to "encounter" and clears Instant. Stage
			// therefore has to be set to "attacked" afterwards, so Attack takes its aiding branch
			// and, with nostealth, goes straight to Battle.
			Encounter();
			Stage = "attacked";
			Attack(true);
		}
		public static void ReactTo(IEncounter inst, string stg)
		{
			Show(stg);
			// Assigned after Show, which clears Instant.
			Instant = inst;
			GUI.Focus(inst);
			Log("ran into");
			Guide.View("ran into");
		}
		public static void EndInvestigation()
		{
			Show("press");
            SaveSignal = true;
		}
		/// <summary>
		/// Leaves the current result screen. The "triplet" stage only hides the panel and sets the
		/// world flag. Otherwise a supernatural without a lair that is a changeling or was followed
		/// goes back on the stack, and after a win the challenge is replaced by the one it
		/// protected.
		/// </summary>
		public static void Continue()
		{
			if (Stage == "triplet")
			{
				Hide();
				World.triplet = true;
			}
			else
			{
				SupBonus = 0;
				Player.ClearStash();
				if (At != null && About.super != null && Challenge != null && Challenge.super == About.super && Challenge.super.lair == null && (About.super.stype == "changeling" || Challenge.followed))
				{
					About.challenge = null;
					Mystery.Stack(About.super, true);
					About.super = null;
				}
				// Read before Hide, because Hide resets Stage.
				bool won = Stage == "win";
				Hide();
				if (won)
				{
					var ch = About.challenge;
					GUI.Wipe(ch);
					bool ot = ch.onthefly;
					// After a barrier win this restores the guarded challenge, which is then
					// encountered at once if present.
					About.challenge = ch.protects;
					if (ch.end_task)
						At.NextTask();
					if (Challenge != null)
						Encounter();
					else
					{
						// On-the-fly challenges end quietly; others pick a follow-up event and
						// show the "continue" screen.
						if (!ot)
						{
							Library.Events.Pick("site,evidence,hideout");
							if (Challenge != null && Library.Events.Message != null)
								GUI.PrintHistory(Challenge, Library.Events.Message);
							Show("continue");
						}
					}
				}
			}
		}
		/// <summary>
		/// Ends an encounter. A current barrier is dropped first, then Continue runs and an
		/// evidence investigation fires its exit quests. With press false the player also returns
		/// home after any pending task or ritual starts.
		/// </summary>
		public static void Exit(bool press = false)
		{
			if (At != null && About.barrier != null && About.barrier == Challenge)
				About.challenge = null;
			Continue();
			if (Player.investigate != null)
			{
				if (Challenge != null && Challenge.evidence == Player.investigate)
				{
					About.challenge = null;
					Quest.StartChallenge(Player.investigate.exit_quests, At);
				}
				Player.investigate = null;
			}
			if (!press)
			{
				if (Challenge != null && Challenge.task != null)
				{
					// A task challenge hands over to its after_task challenge before the task is
					// started.
					var t = Challenge.task;
					About.challenge = Challenge.after_task;
					t.Start(At);
				}
				// The challenge hears that the avatar is leaving only when no ritual was started.
				if (Ritual.StartRitual() == null)
					if (About.challenge != null)
						About.challenge.AvatarLeaving(About);
				Player.GoHome("I'm back!");
			}
		}
		/// <summary>
		/// Same as Exit but keeps the player on site.
		/// </summary>
		public static void Press()
		{
			Exit(true);
		}
		public static void Cancel()
		{
			if (GUI.FrontVisual == GUI.Shop)
				GUI.FrontVisual = null;
			GUI.Shop = null;
			// With the battle panel hidden, cancelling falls back to the player's character sheet.
			if (GUI.Battle.hide)
				GUI.ViewChar = Player;
		}
		/// <summary>
		/// Hides the panel, makes the challenge's supernatural the mystery's active one and marks
		/// the challenge as followed, then keeps the player busy for a random 60–180. Samples are
		/// cleared before the follow.
		/// </summary>
		public static void FollowMonster()
		{
			SupBonus = 0;
			Player.ClearStash();
			Hide();
			if (Challenge.super != null)
			{
				Mystery.Unstack(Challenge.super);
				About.super = Challenge.super;
			}
			Challenge.samples.Clear();
			GUI.Wipe(Challenge);
			Challenge.followed = true;
			Player.busy = Rand.Rnd(60, 180);
			// The delayed script carries the same avatar and challenge that the two-argument
			// overload takes.
			Player.busy_script = new Delayed("follow_monster", Player, Challenge);
		}
		public static void FollowMonster(Avatar who, Challenge cha)
		{
			// Player is set first because every static accessor resolves through it.
			Player = who;
			if (Challenge != null && Challenge.super != null)
				Challenge.super.LairUp();
			// Gives the encounter a 50 percent scenario chance of a surprise roll.
			Encounter(Scenario.Chance("hunt ambush", 50));
			Log("followed");
			string rrr = Player.RevealRemains(cha.super.actor, "Following " + cha.subtitle + ", ", " discovered that ");
			if (rrr != null)
				Print(rrr, "win");
		}
		/// <summary>
		/// Starts trailing the actor met in Instant for a random 120–240. The actor is blocked for
		/// 60 + a 0–59 roll more than that, so it stays blocked past the end of the follow.
		/// Example: busy 150 and a roll of 20 blocks it for 230.
		/// </summary>
		public static void Follow()
		{
			Player.follow = Instant as Actor;
			Player.busy = Rand.Rnd(120, 240);
			Player.follow.blocked = 60 + Rand.Rnd(0, 59) + Player.busy;
			Player.action = "follow";
			Log("followed");
			Hide();
			Guide.Done("ran into");
			// A barrier being faced is dropped so the next step does not return to it.
			if (At != null && About.barrier != null && About.barrier == Challenge)
				About.challenge = null;
		}
		/// <summary>
		/// Ends a parade by having a random active monster attack a random active client, and
		/// schedules "end_parade" after 15. It returns true only when both were found. The delay
		/// and the counter reset happen either way.
		/// </summary>
		public static bool EndParade()
		{
			var mmm = About;
			var f = mmm.parade.active_clients.Rnd();
			var mon = mmm.parade.active_monsters.Rnd();
			World.Delay(15, "end_parade", mmm);
			// With encounters at the maximum, the next Progress increment passes the threshold at
			// once.
			mmm.encounters = mmm.max_encounter;
			if (f != null && mon != null)
			{
				Summon(mon);
				ActorAttacked(f);
				return true;
			}
			return false;
		}
		public static void Summon(Library.Supernatural sup)
		{
			// Removes this supernatural from every marker before binding it here, so no two
			// markers hold it.
			World.Markers.Where(m => m.super == sup).Run(m => m.super = null);
			Mystery.Unstack(sup);
			// A different supernatural already at this mystery is pushed back onto the stack, not
			// lost.
			if (About.super != null && About.super != sup)
				Mystery.Stack(About.super, false);
			About.super = sup;
			About.challenge = Challenge.New(At, sup);
		}
		public static void ActorAttacked(Actor f)
		{
			// Stage is set to "attacked" after Show, and Help depends on that value to join the
			// fight.
			Show("continue");
			Instant = f;
			GUI.Focus(f);
			GUI.Wipe(f);
			string txt = f.name + " was attacked by " + About.challenge.astring + ". ";
			About.challenge.Sound();
			Stage = "attacked";
			string sty = About.super.style ?? "monster";
			Guide.View("attacked");
			Print(txt, sty);
			GUI.PrintHistory(Challenge, txt);
		}
		/// <summary>
		/// Resolves a finished follow. The actor's follow_stage grows each time. If the actor is
		/// face-up or dead, or a gang intercepts, the follow ends at once. Otherwise a haunting
		/// supernatural attacks the actor, or an event, reveal or investigation result is reported.
		/// As a last resort a blood sample is taken or nothing is learned.
		/// </summary>
		public static void EndFollow()
		{
			var f = Player.follow;
			if (f != null)
			{
                SaveSignal = true;
                Episode.Followed.Add(f);
				Show("continue");
				Instant = f;
				GUI.Focus(f);
				GUI.Wipe(f);
				string hpr = null;
				string hst = null;
				f.follow_stage++;
				// Only a follow still in progress is resolved; other actions leave the actor shown
				// with no report.
				if (Player.action == "follow")
				{
					string sty = null;
					if (f.faceup || f.dead)
					{
						At.PopGang(f);
						Print("Following the mark, " + Player.sname + " was intercepted. ", "win");
						Player.follow = null;
						return;
					}
					if (About.super != null && About.super.Haunts(f))
					{
						string txt = f.name + " was attacked by " + About.super.AString() + ". ";
						hst = "While being followed, " + txt;
						if (About.challenge == null)
							About.challenge = Challenge.New(At, About.super);
						About.challenge.Sound();
						f.pic1 = About.challenge;
						Stage = "attacked";
						sty = About.super != null && About.super.style != null ? About.super.style : "monster";
						Guide.View("attacked");
						hpr = txt;
					}
					else
					{
						// Interception chance is 40 − 10 × follow_stage + 7 × stealth perk + 4 ×
						// stealth equipment. Example: stage 1, perk 1, equipment 1 gives 41.
						var gg = At.Gang(f, 40 - 10 * f.follow_stage + Player.Perk("stealth") * 7 + Player.EquipStat("stealth") * 4);
						if (gg != null)
						{
							At.PopGang(gg);
							Print("Following the mark, " + Player.sname + " was intercepted. ", "win");
							Player.follow = null;
							return;
						}
						string req = "evidence,site,hideout";
						// Only the first follow of an actor can turn up a barrier.
						if (f.follow_stage == 1)
							req += ",barrier";
						if (Library.Events.Pick(req))
						{
							hst = Library.Events.Message;
							if (About.barrier != null && About.barrier == About.challenge)
							{
								Stage = "follow";
								sty = "win";
								Guide.View("distraction");
							}
						}
						else
						{
							sty = "info";
							hst = f.Reveal();
							if (hst == null)
							{
								hst = Player.Investigate();
								if (hst == null)
								{
									// The second Investigate call is made after the action is
									// cleared.
									Player.action = null;
									hst = Player.Investigate();
								}
								if (hst == null)
									sty = null;
								else
									sty = "win";
							}
							hpr = hst;
							if (hst != null)
								hst = "Following the mark revealed that " + hst;
							else
							{
								// An actor that yields nothing is marked so it is not offered for
								// following again.
								f.no_follow = true;
								var lst = new List<string>();
								// A blood sample is taken only with sample equipment, and only
								// once, since the blood is then marked endless.
								if (Player.EquipStat("sample") > 0 && !f.blood.endless)
								{
									Apothecary.Add(f.blood);
									f.blood.endless = true;
									f.blood.identified = true;
									lst.Add("collected the blood sample");
								}
								if (lst.Any())
									hst = "Following the mark, " + Player.sname + " " + lst.ToListingAnd() + ". ";
								else
								{
									hst = "Following the subject revealed nothing new. ";
									World.DotLose();
								}
							}
						}
					}
					Player.follow = null;
					if (hst != null)
					{
						Print(hst, sty);
						if (Challenge != null)
						{
							GUI.PrintHistory(Challenge, hst);
							if (Challenge.evidence != null)
								GUI.PrintHistory(Challenge.evidence, hst);
							// Pushes the encounter counter to the maximum so the next Progress
							// step starts a new challenge.
							About.encounters = About.max_encounter;
						}
					}
				}
			}
		}
		/// <summary>
		/// Sends the viewed character to study a random tome, taken out of storage. Busy time is
		/// (magic + 1) × 60 plus 0–29; magic 2 gives 180–209. With no tome nothing happens, but the
		/// view is still closed.
		/// </summary>
		public static void Read()
		{
			var who = GUI.ViewChar;
			GUI.ViewChar = null;
			var t = World.Tomes.Rnd();
			if (t != null)
			{
				World.Store(t, -1);
				who.Speak("Ok boss, going to study this " + t.name.Capitalize() + " thoroughly.", true);
				who.busy = (who.magic + 1) * 60;
				who.busy += Rand.Rnd(0, 29);
				who.busy_break = true;
				who.busy_script = new Delayed("study_tome", who, t);
				who.busy_report = "studying";
			}
		}
		public static void Train()
		{
			var who = GUI.ViewChar;
			GUI.ViewChar = null;
			// Costs xp_limit cash and uses the same study time formula; with too little cash the
			// view just closes.
			if (World.Cash >= who.xp_limit)
			{
				World.Cash -= who.xp_limit;
				who.Speak("Ok boss, going to invest $" + who.xp_limit + " into my knowledge of the Arcane.", true);
				who.busy = (who.magic + 1) * 60;
				who.busy += Rand.Rnd(0, 29);
				who.busy_break = true;
				who.busy_script = new Delayed("study_magic", who);
				who.busy_report = "studying";
			}
		}
		public static bool MayLaboratory
		{
			get { return Apothecary.Selection.Any(); }
		}
		/// <summary>
		/// Sends the viewed character to the lab with the selected substances. At least two
		/// substances are needed, and at least one must be magical. The selection is cloned before
		/// removal, and busy time is 30–45 plus 35 per sample; three samples give 135–150.
		/// </summary>
		public static void Laboratory()
		{
			var who = GUI.ViewChar;
			GUI.ViewChar = null;
			if (Apothecary.Selection.Count < 1)
			{
				who.Speak("We need at least two substances for an experiment. Go to the labs to select them.");
				return;
			}
			if (Apothecary.Selection.Count < 2)
			{
				who.Speak("We need at least two substances for an experiment...");
				return;
			}
			if (Apothecary.Selection.Count(s => s.magic) < 1)
			{
				who.Speak("We need at least one supernatural substance for an experiment...");
				return;
			}
			who.Speak("OK boss, taking these samples to analysis...", true);
			who.busy_break = true;
			who.busy_report = "laboratory";
			var smps = Apothecary.Selection.Clone();
			who.busy_script = new Delayed("end_laboratory", who, smps);
			foreach (var f in smps)
				Apothecary.Remove(f);
			Apothecary.Selection.Clear();
			who.busy = Rand.Rnd(30, 45) + smps.Count * 35;
		}
		/// <summary>
		/// Returns the first fact about a's actor that is unknown, unlocked, revealable by both
		/// flasks and about b's actor, or null.
		/// </summary>
		static Sentence Connection(Flask a, Flask b, bool key)
		{
			foreach (var f in a.actor.facts.Cast<Sentence>())
			{
				if (!f.Known && !f.locked && a.MayReveal(f) && b.MayReveal(f) && f.IsAbout(b.actor))
					return f;
			}
			return null;
		}
		/// <summary>
		/// Finishes a lab run. Samples are paired to reveal facts, at most 1 + the number of
		/// non-sample substances. A new substance is then brewed from the strongest spell across
		/// all inputs, with power reduced by random failures.
		/// </summary>
		public static void EndLaboratory(Avatar who, List<Flask> samples)
		{
			var dk = samples.Where(f => f.sample).ToList();
			var pl = samples.Where(f => !f.sample).ToList();
			int rvs = 1 + pl.Count();
			string txt = "";
			Flask k = samples.FirstOrDefault(s => s.sample && !s.mortal);
			who.lab_result = null;
			// If every sample already carries potions, the clue search is skipped.
			if (dk.All(s => s.potions.Any()))
				dk.Clear();
			var fnd = new List<Sentence>();
			int strong = 0;
			// Each pass removes at least one sample, so the loop ends. A pairing found with
			// another sample scores 2 and removes that partner. Otherwise the episode clue lists
			// are tried in order for any fact about the sample's actor. Each revealed fact scores
			// 1 more and uses one reveal.
			while (dk.Count > 1 && rvs > 0)
			{
				var s = dk.First();
				dk.Remove(s);
				Sentence found = null;
				bool str = rvs > 1;
				foreach (var sm in Rand.RndCount(dk, dk.Count))
				{
					found = Connection(s, sm, str);
					if (found == null && str)
						found = Connection(s, sm, false);
					if (found != null)
					{
						strong += 2;
						dk.Remove(sm);
						break;
					}
				}
				if (found == null)
					found = Episode.Clues.Where(f => f.IsAbout(s.actor)).Rnd();
				if (found == null)
					found = Episode.Nonlocked.Where(f => f.IsAbout(s.actor)).Rnd();
				if (found == null)
					found = Episode.AllClues.Where(f => f.IsAbout(s.actor)).Rnd();
				if (found == null)
					found = Episode.Keys.Where(f => f.IsAbout(s.actor)).Rnd();
				if (found != null)
				{
					strong++;
					found.Known = true;
					fnd.Add(found);
					rvs--;
				}
			}
			if (fnd.Any())
				txt += World.Writeup(fnd, World.NewBriefing());
			Flask tt = new Flask();
			tt.potions.Clear();
			foreach (var f in samples)
				foreach (var p in f.potions)
					for (int i = 0; i < p.Value; i++)
						tt.AddPotion(p.Key);
			string spl = Apothecary.ChooseSpell(tt.potions);
			// Power starts at 1 + the number of that spell's potions. There are (start − 2)
			// failure rolls, and each costs 1 when a 0..start roll beats a −1..efi roll. efi is
			// the pairing score plus matching potions from non-sample substances. Example: 4
			// potions gives power 5 and 3 rolls, and a high efi makes losses rare.
			int tsp = 1 + tt.potions.Get(spl);
			int osp = tsp;
			int efi = strong + samples.Where(r => !r.sample).Sum(r => r.potions.Get(spl));
			for (int i = 0; i < osp - 2; i++)
			{
				if (Rand.Rnd(0, osp) > Rand.Rnd(-1, efi))
					tsp -= 1;
			}
			tt.substance = Apothecary.NameSpell(spl);
			tt.name = tt.substance;
			if (k != null)
			{
				tt.name = k.source.tmpl.type + " " + tt.name;
				tt.lab_origin = k.source;
				// Brewed from a creature's sample, the substance can unveil or banish that creature.
				tt.banish = k.actor;
			}
			tt.lab = samples;
			// The combined potions are replaced by the one chosen spell at its final power.
			tt.potions = new Dictionary<string, int>();
			tt.potions.Set(spl, tsp);
			tt.bpower = tsp;
			tt.lab_potion = who.sname + " sythesized a new substance, the " + tt + ". ";
			who.lab_result = tt;
			Apothecary.Add(tt);
			// Laboratory removed every selected substance; only endless ones return to stock.
			foreach (var f in samples)
			{
				f.identified = true;
				if (f.endless)
					Apothecary.Add(f);
			}
			tt.lab_link = txt;
			GUI.ViewInfo = tt;
			GUI.ViewChar = who;
			GUI.Log.back = true;
			GUI.FrontVisual = GUI.Log;
		}
		/// <summary>
		/// First call when Stage is not "stealth": abilities are weakened by the player's perks,
		/// the target is rebuilt, the wound pool and modifiers are set, and stealth is decided. If
		/// the stage becomes "stealth" the player gets one more choice (such as TakePhoto), and the
		/// next Attack goes straight to Battle.
		/// </summary>
		public static void Attack(bool nostealth = false)
		{
			// Followed and barrier challenges never allow sneaking.
			nostealth |= Challenge.followed || Challenge.barrier != null;
            EnemyWounded = false;
            if (Stage != "stealth")
			{
				GUI.Wipe(Challenge);
				bhurt.Clear();
				babil.Clear();
				bprot = "";
				var ert = new Dictionary<string, int>(Player.valid_perks);
				var ert2 = new Dictionary<string, int>(Player.valid_spells);
				var eff = new List<Ability>(Challenge.abilities);
				// Core stats. Perks outside this list only count when some ability names them in
				// cancels.
				var tst = (new string[] { "resolve", "strength", "speed", "toughness", "stealth", "healing" }).ToList();
				var can = new List<string>();
				Library.Trouble.Spell(ert);
				Library.Trouble.Spell(ert2);
				// Pass 0 spends perks that are not core stats, pass 1 spends core stats. Each perk
				// point demotes a cancelled ability one step, and points left over stay in the
				// perk. Example: with chain A → B and a perk of 1, A becomes B and the perk
				// becomes 0. With a perk of 3 the ability vanishes and 1 point remains.
				for (int va = 0; va < 2; va++)
				{
					var aurt = new List<Ability>();
					foreach (var at in eff)
					{
						var tat = at;
						if (at.cancels != null)
						{
							can.SetAdd(at.cancels);
							foreach (var ac in at.cancels.Where(c => tst.Contains(c) != (va == 0)))
							{
								int nm = ert.Get(ac);
								if (nm > 0)
								{
									for (; tat != null && nm > 0; nm--, tat = tat.demote)
										;
									ert.Set(ac, nm);
									if (tat == null)
										break;
								}
							}
						}
						if (tat != null)
							aurt.Add(tat);
					}
					eff = aurt;
				}
				// Captured from the old target before it is rebuilt from the weakened abilities.
				threat = Target.threat;
				boost = Target.Boost();
				Target = Challenge.NewEnemy(eff);

				if (World.Difficulty > 0)
				{
					// When any ability is fatal, only fatal abilities fill the wound pool and
					// equipment adds nothing. "wounded" is dropped whenever there is a choice.
					bool fat = eff.Any(a => a.hurt != null && a.fatality);
					eff.Where(a => a.hurt != null && (!fat || a.fatality)).Run(a => bhurt.AddRange(a.hurt));
					if (!fat)
						Player.all_equipment.Where(e => e.hurt != null).Run(e=>bhurt.AddRange(e.hurt));
					if (bhurt.Count > 1)
						bhurt.Remove("wounded");
				}
				// Empty-pool fallback: rituals give only "injured". Otherwise difficulty 0 gives
				// "injured", difficulty 1 both, and higher difficulty "wounded".
				if (!bhurt.Any())
				{
					if (Target.ritual)
						bhurt.Add("injured");
					else
					{
						if (World.Difficulty <= 1)
							bhurt.Add("injured");
						if (World.Difficulty >= 1)
							bhurt.Add("wounded");
					}
				}
				// The first spell, in random order, that cancels an ability whose wounds are all
				// outside the pool supplies the protection sentence.
				foreach (var p in ert2.Shuffle())
				{
					var sp = Challenge.abilities.Where(a => p.Key.IsContainedIn(a.cancels) && a.hurt != null && !a.hurt.Any(bhurt.Contains)).Rnd();
					if (sp != null)
					{
						string nn = sp.hurt.Where(h => !bhurt.Contains(h)).Rnd();
						bprot = "The " + p.Key + " kept " + Player.sname + " from getting " + nn + ". ";
						break;
					}
				}
				babil.AddRange(eff);
				bhorror = ert.Get("resolve");
				bcombat = ert.Get("strength");
				bspeed = ert.Get("speed");
				bshield = ert.Get("toughness");
				bstealth = ert.Get("stealth");
				bhealing = ert.Get("healing");
				key = SupBonus > 0;
				// Leftover points of non-core perks that some ability cancels add to combat.
				bcombat += ert.Select(e => tst.Contains(e.Key) || !can.Contains(e.Key) ? 0 : e.Value).ToList().SafeSum(i => i);
				bshield += Player.EquipStat("armor");
				bhealing += Player.EquipStat("healing");
				bstealth += Player.EquipStat("stealth");
				bool supre = false;
				// An ambush forbids stealth and skips the usual opening text. A positive surprise
				// bonus becomes Bonus directly. Otherwise stealth is rolled from the stealth stat
				// plus the target's awareness, unless the target is an ally or stealth is
				// forbidden.
				if (SupBonus < 0)
				{
					nostealth = true;
					supre = true;
				}
				else if (SupBonus > 0)
				{
					Bonus = SupBonus;
					nostealth = true;
				}
				else if (TargetTraitor || nostealth)
					Bonus = 0;
				else
				{
					Bonus = Avatar.Roll(Player.stealth + bstealth);
					Bonus += Target.awareness;
				}
				SupBonus = 0;
				// Any perception spell turns a failed sneak into a neutral one.
				if (Bonus < 0 && Player.SpellStat("perception") > 0)
                    Bonus = 0;
				if (Bonus > 0)
				{
					Bonus = Math.Min(Bonus, 6);
					Log("sneaked on");
					string txt = Player.sname;
					if (Player.allies.Any())
						txt += " and " + Player.allies[0].name;
					if (!nostealth)
					{
						var util = Equipment.Useful(Player.all_equipment, "stealth");
						if (util != null)
							txt = "With the help of the " + util.name + ", " + txt;
					}
					
                    Player.case_victory += threat;
                    if (nostealth)
					{
						Story(Player.sname + " had advantage over the adversary.#");
						Print(txt + " had advantage over the adversary.", Target.style_win);
					}
					else
					{
						Story(Player.sname + " managed to surprise the adversary.#");
						Print(txt + " surprised the adversary.", Target.style_win);
					}
					Stage = "stealth";
				}
				else if (Bonus < 0 && Episode.DifBotchStealth)
				{
					Log("attacked");
					Story(Player.sname + " botched a sneak attempt, giving the adversary advantage.#");
					TeamPrint("botched a sneak attempt on the adversary.", Target.style_lost);
					Stage = "stealth";
				}
				else if (Stage == "attacked")
				{
					Bonus = 0;
					Log("attacked");
					Story(Player.sname + " bravely aided the mark against the common adversary.# ");
					PPrint("bravely aided the mark against the common adversary.", "stealth");
					if (nostealth)
						Battle();
					else
						Stage = "stealth";
				}
				else
				{
					Bonus = 0;
					if (Challenge.barrier == null)
					{
						Log("attacked");
						if (!supre)
						{
							string rsn = nostealth ? "met the adversary on equal ground." : "failed to sneak on the adversary.";
							Story(Player.sname + " " + rsn + "# ");
							TeamPrint(rsn, "stealth");
						}
					}
					if (nostealth)
						Battle();
					else
						Stage = "stealth";
				}
				if (Stage == "stealth")
					Guide.View("stealth");
			}
			else
				Battle();
		}
		/// <summary>
		/// Starts investigating the current evidence. Busy time is 20–30 plus 14–16 per point of
		/// analysis and search equipment; 2 points add 28–32.
		/// </summary>
		public static void Investigate()
		{
			Player.investigate = Player.at.marker.challenge.evidence;
			if (Player.investigate.phenomenon)
                Guide.Done("phenomenon");
			else if (Player.investigate.site)
                Guide.Done("site");
			else
                Guide.Done("evidence");
			int kk = Player.EquipStat("analysis") + Player.EquipStat("search");
			Player.busy = Rand.Rnd(20, 30) + kk * Rand.Rnd(14, 16);
			Hide();
		}
		/// <summary>
		/// Opens the shop. With the battle panel hidden, the viewed character becomes Player and
		/// any fight state is cleared. All three branches offer the owned or available equipment;
		/// only the opening tab differs, "analysis" when there is no target in the encounter stage.
		/// Items are sorted by price, cheapest first.
		/// </summary>
		public static void Purchase()
		{
			if (GUI.Battle.hide)
			{
				Player = GUI.ViewChar;
				GUI.ViewChar = null;
				Instant = null;
				Target = null;
			}
			SupBonus = 0;
			Player.ClearStash();
			GUI.Shop  = new Shoppe(Player);
			GUI.FrontVisual = GUI.Shop;
			var inv = new List<Equipment>();
			if (Target != null)
			{
				GUI.Shop.tab = "weapon";
				foreach (var e in Equipment.Index)
				{
					if (Player.equipment.Contains(e) || e.available)
						inv.Add(e);
				}
			}
			else if (Stage == "encounter")
			{
				GUI.Shop.tab = "analysis";
				foreach (var e in Equipment.Index)
				{
					if (Player.equipment.Contains(e) || e.available)
						inv.Add(e);
				}
			}
			else
			{
				GUI.Shop.tab = "weapon";
				foreach (var e in Equipment.Index)
				{
					if (Player.equipment.Contains(e) || e.available)
						inv.Add(e);
				}
			}
			inv.Sort((x, y) => x.price - y.price);
			GUI.Shop.inventory = inv;
		}
		/// <summary>
		/// Resolves the whole fight in one loop of rounds. Each round makes horror rolls, attacks
		/// and takes damage as stress, until the target's count runs out (win) or stress plus
		/// horror passes 115 with no healing left (defeat). It then applies loot, samples, rewards
		/// and a possible blackout, and sets Stage to "win" or "exit".
		/// </summary>
		public static void Battle()
		{
            SaveSignal = true;
			bool win = false;
			// A player who may not engage deals no damage, so only an allied target can be beaten,
			// and "broken" replaces "injured" in the wound pool.
			bool no_flee = !Player.MayEngage(Target.challenge);
			if (no_flee)
			{
				bhurt.RemoveAll(hrt => hrt == "injured");
				bhurt.SetAdd("broken");
			}

			int pp = Player.EquipStat("battle") + Player.EquipStat("battle", Target);
			if (Target.physical)
				pp += Player.EquipStat("combat");
			int ph = Player.EquipStat("horror");
			foreach (var f in Player.allies)
			{
				// Each ally adds its power + 1 to attacks and 1 to horror resistance.
				pp += f.power + 1;
				ph ++;
			}
			Target.max_toughness = Target.toughness;
			string ic = Target.creature != null ? Target.creature.stype : null;
			var ict = Target.creature != null ? Target.creature.tmpl.kinds : new List<string>();
			string vn = Target.challenge.enemy_name;
			Actor fallen = null;
			while (win == false)
			{
				// Each failed horror roll adds 6 × horror_dmg horror.
				for (int th = 0; th < Target.horror_dmg; th++)
				{
					win = Avatar.Roll(Player.will + bhorror + Target.horror_mod + ph) > 0;
					if (win == false)
						Player.horror += Target.horror_dmg * 6;
				}
				int bns = Bonus;
				if (TargetActor != null)
					bns -= TargetActor.bonus;
				if (!no_flee)
				{
					Target.toughness -= Avatar.Roll(Player.fight + Target.combat_mod + bns + bcombat + pp);
					// Speed gives a second attack when a 0–3 roll is below it.
					if (Rand.Rnd(0, 3) < bspeed)
						Target.toughness -= Avatar.Roll(Player.fight + Target.combat_mod + bns + bcombat + pp);
				}
				win = Target.toughness < 0;
				int dmg = Target.combat_dmg;
				// Damage is combat_dmg minus a 0..shield roll, or 0–1 when that is not positive,
				// then ×9 as stress. Example: 3 − 1 = 2 adds 18.
				dmg -= Rand.Rnd(0, bshield);
				if (dmg <= 0)
					dmg = Rand.Rnd(0, 1);
				Player.stress += dmg * 9;

				win |= TargetTraitor;
				if (win)
				{
					World.MonsterScore += Challenge.threat;
					Episode.Gain(At, Challenge.threat * 25);
					Episode.Wins.Add(Challenge);
					Target.count--;
					var ab = Player.about;
					if (ab.super != null)
						foreach (Avatar a in Library.Stock.Avatars.Where(av => av.cursed == ab.super))
						{
							a.curse = null;
							a.cursed = null;
						}
					// A target with more than one count needs further winning rounds; win is reset
					// to false below.
					if (Target.count <= 0)
					{
						bool nssc = true;
						Log("defeated");
						Player.case_victory += threat * 3;
                        // Re-rolled here, this decides "very" or "quite" in the report and whether
                        // a supernatural is wounded or banished below. win is forced back to true
                        // at the end.
                        win = Avatar.Roll(Player.fight + Target.combat_mod + bns + pp) >= Rand.Rnd(0, Target.tough);
                        Guide.View("win");
						if (Player.stress + Player.horror >= Rand.Rnd(25, 60))
						{
							if (ic == "phantom" || Scenario.Chance("horror", 33))
							{
								Player.horror = Math.Max(30, Player.horror + 20);
							}
							else if (!Target.ritual)
							{
								Player.wound = "injured";
								PPrint("is " + Player.wounded + ". ", Target.style_lost);
								Story(Player.sname + " was " + Player.wounded + " during the struggle. ");
							}
						}
						if (ic == "phantom")
						{
							ab.stage = 1;
							ab.challenge.Sample(Player.SampleTubes());
							Print(Player.Conclude(false));
							Story(ab.challenge.actor.name + " was haunting the " + At.name + ", but has been banished. ");
							Log("exorcised");
							TeamPrint("exorcised the ghost!", Target.style_win);
							fallen = ab.challenge.actor;
							Challenge.Banish();
							Audio.Play("oooh", false);
						}
						else if (ic == "zombified" || ic == "spawn")
						{
							Log("banished");
							if (ic == "spawn")
								TeamPrint("sent the vile spawn back to the abyss!", Target.style_win);
							else
								TeamPrint("sent the vile undead back to its grave!", Target.style_win);
							Story(ab.challenge.actor.name + " was harassing the residents of the " + At.name + ", but has been banished by " + Player.sname + ". ");
							ab.stage = 1;
							ab.challenge.Sample(Player.SampleTubes());
							Print(Player.Conclude(false));
							fallen = ab.challenge.actor;
							Challenge.Banish();
							Audio.Play("oooh", false);
						}
						else if (TargetTraitor)
						{
							nssc = false;
							TeamPrint("drove away the " + Target.name + "...", Target.style_win);
							if (TargetActor != null)
								TargetActor.blocked = Rand.Rnd(0,60) + 420;
							Story(Player.sname + " defeated the " + Target.name + " in the " + At.name + ". ");
							Challenge.Banish();
						}
						else if (ic == "sorcerer" && !TargetTraitor)
						{
							Log("arrested");
							TeamPrint("caught and arrested the vile sell-out!", Target.style_win);
							Story(ab.challenge.actor.name + " was harassing the residents of the " + At.name + ", but has been arrested by " + Player.sname + ". ");
							ab.stage = 1;
							ab.challenge.Sample(Player.SampleTubes());
							Print(Player.Conclude(false));
							fallen = ab.challenge.actor;
							Challenge.Banish();
							Audio.Play("oooh", false);
						}
						else if (Challenge.barrier != null)
						{
							Log("eliminated");
							About.barrier_chance /= 2;
							string buh = Challenge.barrier.Banished();
							TeamPrint(buh + ".", Target.style_win);
							Story(Player.sname + " " + buh + ". ");
							Challenge.Banish();
						}
						else
						{
							nssc = false;
							Actor sor = ab.challenge.leader;
							if (sor != null && sor.minions > 0)
								sor.minions--;
							var gang = ab.challenge.gang;
							if (sor != null && gang != null && sor.minions == 0 && sor.creature == null)
							{
								var mtp = gang.Detail("sorcerer");
								if (mtp != null)
								{
									var mm = sor.Spawn(new Creature(mtp,sor));
									mm.stype = "sorcerer";
									Mystery.Stack(mm, false);
								}
							}
							var sprem = ab.challenge.super;
							if (win && sprem != null)
							{
							    Audio.Play("howl",false);
								TargetActor.lives--;
								if (TargetActor.lives >= 0)
								{
									Log("wounded");
                                    EnemyWounded = true;
                                    ab.challenge.Sample(Math.Min(1, Player.SampleTubes()));
									TeamPrint("wounded the " + Target.name + "...", Target.style_win);
									if (TargetActor != null)
										TargetActor.blocked = Rand.Rnd(0, 60) + 840;
								}
								else
								{
									Log("banished");
									TeamPrint("banished the " + Target.name + "...", Target.style_win);
									Print(Player.Conclude(false));
									ab.challenge.Sample(Math.Min(3, Player.SampleTubes()));
									sprem = null;
									Player.case_victory += threat * 5;
								}
								Player.case_victory += threat * 2;
							}
							else
							{
								Audio.Play("growl",false);
                                TeamPrint("drove away the " + Target.name + "...");
								if (TargetActor != null)
									TargetActor.blocked = Rand.Rnd(0, 60) + 420;
							}
							Story(Player.sname + " defeated the " + Target.name + " in the " + At.name + ". ");
							Challenge.Banish();
							// A surviving supernatural comes back one power stronger.
							if (sprem != null)
							{
								sprem.power++;
								Mystery.Stack(sprem, true);
							}
						}
						string pris = win? "very" : "quite";
						var usc = Challenge.Useful(Player.all_equipment);
						var ust = Target.Useful(Player.all_equipment);
						var useful = new List<Equipment>();
						var hlp = Target.Helpful(Player.all_equipment);
						var arm = Equipment.Useful(Player.all_equipment, "armor");
						var uss = Equipment.Useful(Player.all_equipment, "healing");
						// When both apply, armour replaces the healing item in the report in some
						// cases.
						if (arm != null && (uss == null || Rand.Chance(1)))
							uss = arm;
						if (hlp != null)
							useful.Add(hlp);
						if (ust != null)
							useful.Add(ust);
						if (usc != null)
						{
							useful.Add(usc);
							// Added twice so a random pick below favours it.
							useful.Add(usc);
						}
						string rep = "";
						int max = 2;
						var extra = Target.Helpful(Player.all_equipment.Except(useful).ToList());
						if (extra != null)
							useful.Add(extra);
						bool spells = bprot.Length != 0;
						if (usc != null && (bprot.Length == 0 || Rand.Chance(1)))
						{
							var mastered = Challenge.abilities.Where(a => a.alas && a.Canceled(usc)).ToList().FindMax(a => a.level);
							if (mastered != null)
							{
								if (Player.untouched && Player.undisturbed)
									bprot = "The " + mastered.print + " " + vn + " was no challenge for " + Player.name + " and the " + usc.name + ". ";
								else
									bprot = "With the help of the " + usc.name + ", " + Player.name + " managed the " + mastered.print + " " + vn + ". ";
								useful.RemoveAll(e => e == usc);
								max = 1;
								spells = false;
							}
						}
						// bhealing below zero means a healing rescue happened in an earlier round;
						// the report credits the healing item.
						if (uss != null && bhealing < 0)
						{
							rep = Player.sname + " almost failed, but was saved by the " + uss.name + ". ";
							useful.RemoveAll(e => e == uss);
							spells = false;
						}
						else if (bprot.Length > 0)
							rep = bprot;
						else if (bhealing < 0 && Player.valid_spells.Any())
						{
							rep = Player.sname + " would've failed without " + Player.valid_spells.Keys.Rnd() + ". ";
							spells = true;
						}
						else
							spells = false;
						if (rep.Length == 0)
							max = 3;
						max = Math.Min(max, Challenge.max_useful);
						var names = new List<string>();
						// Each pick removes every copy of that item, so names stay unique.
						while (useful.Any() && names.Count < max)
						{
							var u = useful.Rnd();
							useful.RemoveAll(e => e == u);
							names.Add(u.name);
						}
						if (!spells && names.Any())
						{
							var sps = new Dictionary<string, int>(Player.valid_spells);
							Library.Trouble.Spell(sps);
							string hs = Target.Helpful(sps);
							if (hs != null)
								names.Add(hs);
						}
						if (!nssc)
							Target.PrintWarning(true);
						if (!names.Any() && rep.Length == 0)
						{
							var knacks = Player.knack.MakeFlags(',');
							var sps = new Dictionary<string, int>(Player.valid_spells);
							Library.Trouble.Spell(sps);
							string hs = Target.Helpful(sps);
							if (hs != null)
								knacks.Remove(hs);
							names.Add(Player.name + "'s " + knacks.Rnd());
							if (hs != null)
								names.Add(hs);
							rep = names.ToListingAnd() + " proved " + pris + " useful this time. ";
						}
						else if (names.Any())
						{
							if (rep.Length == 0)
								rep = "The ";
							else
								rep += "Also, the ";
							rep = rep + names.ToListingAnd() + " proved " + pris + " useful this time. ";
						}
						if (rep.Length > 0)
							Print(rep, "win");
						win = true;
					}
					else
						win = false;
				}
				if (Player.stress + Player.horror > 115)
				{
					// A 0–5 roll under the healing stat clears stress once. Setting bhealing to −1
					// stops further rescues and marks the rescue for the report.
					if (Rand.Rnd(0, 5) < bhealing)
					{
						bhealing = -1;
						Player.stress = 0;
					}
					else if (win)
					{
						if (!Target.ritual)
						{
							if (ict.Contains("haunter") || Scenario.Chance("horror", 33))
							{
								Player.horror = Math.Max(50, Player.horror + 25);

							}
							else if (Player.wound == null)
							{
								bhurt.Add("injured");
								Player.wound = bhurt.Rnd();
								PPrint("is " + Player.wounded + ". ", Target.style_lost);
								Story(Player.sname + " was " + Player.wounded + " during the struggle. ");
							}
							if (Target.creature != null && Scenario.Chance("phobia", 50))
								Player.phobia = Target.creature.tmpl.type;
						}
					}
					else
					{
						// The loss branch applies a curse, insanity or a wound by creature kind
						// and horror, builds the "too much to handle" sentence, and leaves the
						// loop with win false.
						Episode.Defeats.Add(Challenge);
						Log("defeated by");
						Guide.View("defeated");
						PPrint((Challenge.barrier == null? "was defeated" : Challenge.barrier.Failed()) + ".", "stealth");
						if (ic != null)
							Player.horror += 15;
						Target.PrintWarning(true);
						if (ict.Contains("haunter"))
						{
							Audio.PlayRnd("laugh0,laugh1", false);
							Player.curse = "haunted";
							Player.cursed = Target.creature;
							if (Scenario.Chance("phobia", 50))
								Player.phobia = "phantom";
							PPrint("is being haunted by " + Target.creature.name + ". ", Target.style_lost);
							Story(Player.sname + " was mentally crushed by the phantom. ");
						}
						else if (ict.Contains("zombifier"))
						{
							Audio.Play("sludge2", false);
							Player.curse = "zombified";
							if (Player.horror < 40 && Rand.Chance(1))
								Player.wound = bhurt.Rnd();
							if (Scenario.Chance("phobia", 50))
								Player.phobia = "zombified";
							Player.cursed = Target.creature;
							PPrint("is doomed to become a zombie. ", Target.style_lost);
							Story(Player.sname + " was bitten by the zombie and is cursed to become one. ");
						}
						else if (Player.horror > 85)
						{
							Player.mental = "insane";
							PPrint("has gone insane due to the horror of it all. ", "mental");
							Story(Player.sname + " has gone insane due to the horror of it all. ");
							Audio.Play("crazy", false);
						}
						else if (ic == null || ic == "sorcerer")
						{
							Player.wound = bhurt.Rnd();
							Player.Wounded();
							if (Player.wound == "injured" && Challenge.self_injury)
							{
								PPrint("self inflicts an injury. ", Target.style_lost);
							}
							else
								PPrint("is " + Player.wounded + ". ", Target.style_lost);
							Story(Player.sname + " was " + Player.wounded + " in the fight. ");
						}
						else
						{
							// At difficulty above 1 a heavy hit can add "broken" to the pool.
							if (World.Difficulty > 1 && Rand.Rnd(0, Target.combat_dmg - Target.combat_mod) - 8 > bhealing + bshield)
								bhurt.Add("broken");
							Player.wound = bhurt.Rnd();
							Player.Wounded();
							PPrint("is " + Player.wounded + ". ", Target.style_lost);
							Story(Player.sname + " was " + Player.wounded + " in the fight. ");
							if (Target.creature != null && Scenario.Chance("phobia", 50))
								Player.phobia = Target.creature.tmpl.type;
						}
						var usi = Challenge.Useful(Player.all_equipment) ?? Target.Useful(Player.all_equipment) ?? Target.Helpful(Player.all_equipment);
						babil.RemoveAll(a => a.alas_string == "no");
						// Equipment that causes the player's current wound is not credited as
						// having helped.
						var bof = Player.all_equipment.FirstOrDefault(e => e.hurt != null && e.hurt.Contains(Player.wound));
						if (usi == bof)
							usi = null;
						bool abt = Player.horror > Player.stress;
						if (Player.broken != null)
							abt = false;
						else if (Player.mental != null)
							abt = true;
						
						if (babil.Any())
						{
							var gant = babil.Where(a => a.alas_string == null).ToList();
							var eunt = babil.Where(a => a.alas_string != null).ToList();
							var iunt = eunt.FirstOrDefault(a=>a.hurt != null && a.hurt.Contains(Player.wound));
							var bosld = iunt ?? (!abt? eunt.FindMax(a => a.combat + a.damage + a.toughness) : eunt.FindMax(a => a.horror));
							var eslind = gant.FirstOrDefault(a => a.hurt != null && a.hurt.Contains(Player.wound)) ?? (!abt? gant.FindMax(a => a.combat + a.damage + a.toughness) : gant.FindMax(a => a.horror));
							string lur = (bosld == null ? null : bosld.print) ?? "much";
							string goop = (eslind == null ? null : eslind.print) ?? "";
							string gloum = Player.name;
							if (usi != null)
							{
								if (bprot.Length == 0)
									bprot = "While ";
								else
								{
									bprot += "But while ";
									gloum = Player.female ? "her" : "him";
								}
								bprot += "the " + usi.name + " helped, the ";
							}
							else if (bprot.Length > 0)
							{
								bprot += "Still, the ";
								gloum = Player.female ? "her" : "him";
							}
							else bprot += "The ";
							if (goop.Length > 0)
								goop += " ";
							Print(bprot + goop + vn + " was too " + lur + " for " + gloum + " to handle.");
						}
						else if (usi != null)
						{
							string gloum = Player.name;
							if (bprot.Length == 0)
								bprot = "While ";
							else
							{
								bprot += "But while ";
								gloum = Player.female ? "her" : "him";
							}
							bprot += "the " + usi.name + " helped, the ";
							bprot += vn + " was too much for ";
							Print(bprot + gloum + " to handle.");
						}
						else if (bprot.Length > 0)
							Print(bprot);
						if (bof != null)
						{
							Print(bof.name.Capitalize() + " can be damaging to the user!", "inverse");
						}
						break;
					}
				}
			}
			Bonus = 0;
			int kkk = Player.EquipStat("burglary");
			if (key)
				kkk += 5;
			if ((key || Challenge.followed))
			{
				if (win)
					World.DotGain();
				else
					World.DotLose();
			}
			// Blast, flame, battle gear and the target's starting toughness all raise the chance
			// of a blackout; blast 1 alone adds 15 to the threshold compared with a 10–45 roll.
			int targperk = Player.Perk("blast") * 15 + Player.Perk("flame") * 8 + Player.EquipStat("battle") + Target.max_toughness;
			int sptb = Player.SampleTubes();
			bool auto = Player.allies.Count == 0;
			Player.DropAll(Target);

			Player.ClearStash();
			if (fallen != null)
			{
				foreach (var mk in fallen.equipment)
				{
					// Each item of a fallen actor is stashed when the burglary roll plus the
					// difficulty modifier beats its power.
					if (Avatar.Roll(kkk) + Episode.DifBurglary > fallen.power)
						Player.Stash(mk);
				}
				fallen.equipment.Clear();
			}
			if (win && Challenge.barrier != null && Challenge.protects == null)
                Challenge.barrier.Reward(Challenge, Player);
			if (win && Challenge.super != null && Challenge.super.lair != null)
			{
				Barrier.BarrierReward(Challenge.super.power + Challenge.actor.power, Player, Challenge, true);
			}
			if (win)
			{
				var gan = Challenge.gang;
				bool culp = true;
				// A barrier template stands in for a missing gang and counts as culprit loot,
				// which gives one sample fewer than a gang.
				if (gan == null && Challenge.barrier != null)
				{
					gan = Challenge.barrier.tmpl;
				}
				else
					culp = false;
				if (gan != null)
				{
					
					var tm = gan.DetailAsStrings("items").Rnd();
					var tmx = gan.DetailAsStrings("treasures").Rnd();
					var mnx = gan.DetailAsStrings("money");
					if (tmx != null && Rand.Chance(5))
						tm = tmx;
					if (tm != null)
					{
						Equipment eqq = Equipment.Treasure(tm);
						if (eqq != null)
							Player.Stash(eqq);
					}
					if (mnx != null && mnx.Count > 1)
					{
						int nwe = Rand.Rnd(mnx[0].ToInt(), mnx[1].ToInt());
						if (nwe > 0)
						{
							World.Earn(nwe);
							Player.stash_money = nwe;
							Player.stash = true;
						}
					}
					int sn = 0;
					// Sample count is a roll up to the player's sample tubes, plus 1 for gang
					// loot.
					sn = Rand.Rnd(0, sptb) + (culp ? 0 : 1);
					var bbtmp = gan.DetailAsStrings("samples");
					if (bbtmp != null && bbtmp.Any())
					{
						while (sn > 0)
						{
							sn--;
							var fl = new Flask(bbtmp.Rnd());
							fl.challenge = Challenge;
							Challenge.samples.Add(fl);
							Apothecary.Add(fl);
						}
					}
				}
				// A solo win against a target with boost may give a temporary resolve spell.
				if (auto && boost > 0 && Player.CalmDown())
				{
					Player.boost = new Library.Challenge.Spell() { power = boost, cancels = "resolve" };
					PPrint("gained temporary " + Player.boost.name + " for succesfull single-handed action. ", "sanity");
				}
			}
			if (win)
				Stage = "win";
			else
				Stage = "exit";
			// Rituals and an ongoing blackout never trigger a new one.
			if (!Target.ritual && !RoomBase.blackout && Rand.Rnd(10, 45) < targperk)
			{
				string buh = "";
				if (Episode.DifDamages > 0)
				{
					At.damages = Math.Min(100, At.damages + Episode.DifDamages);
					buh = "#" + At.damages + "% " + At.name + " funds for this Chapter lost on damages.";
				}
				SendBlackout("Damn... The battle was so intense we knocked out a power line..." + buh, 50, 200);
			}
		}
		public static void Retreat()
		{
			if (Target != null)
			{
				Story(Player.name + " decided against engaging the adversary. ");
				PPrint("decided against engaging the adversary. ");
			}

			Exit();
		}
		/// <summary>
		/// Photographs the challenge's actor, its leader or the target, in that order. The photo
		/// costs one point of advantage.
		/// </summary>
		public static void TakePhoto()
		{
			var sbj = Challenge.actor ?? Challenge.leader ?? Target as object;
			if (sbj != null)
				Player.photos.SetAdd(Photo.NewPhoto(sbj, "photo", Challenge.image, Rand.Rnd(1, 3)));
			PhotoTaken = true;
			Bonus--;
		}
		/// <summary>
		/// No cost when unwounded or out of play; otherwise prices rise with the wound kind. An
		/// unnamed broken state costs 750.
		/// </summary>
		public static int cost_firstaid(Avatar r)
		{
			if (r.wounded == null || r.miss_turn != null || r.eliminated != null)
				return 0;
			if (r.broken == null)
				return 25;
			if (r.broken == "wounded")
				return 250;
			if (r.broken == "broken")
				return 1000;
			if (r.broken == "burned" || r.broken == "frost-bitten")
				return 500;
			return 750;
		}
		/// <summary>
		/// Insanity costs 2000. Horror above 25 costs 3 per point, or 5 with a phobia; 40 horror
		/// with a phobia costs 200.
		/// </summary>
		public static int cost_therapy(Avatar r)
		{
			if (r.mental != null)
				return 2000;
			if (r.horror > 25)
				return r.horror * (r.phobia == null ? 3 : 5);
			return 0;
		}
		/// <summary>
		/// Treatment time equals the cost plus 240–320, plus sleep for sleepy characters; a 250
		/// cost gives 490–570. Cash is spent only when it suffices.
		/// </summary>
		public static void Hospital()
		{
			var wo = GUI.ViewChar;
			int cos = cost_firstaid(wo);
			if (World.Cash < cos)
				World.Message("Can't afford the $" + cos + ", unfortunately.");
			else
			{
				wo.Speak("OK boss, gonna get my injuries treated...", true);
				wo.busy_speak = "@Feeling like new!";
				wo.busy_break = true;
				wo.busy = cos;
				wo.busy += Rand.Rnd(240, 320);
				wo.busy_report = "recovering";
				if (wo.sleepy)
					wo.busy += wo.SleepTime();
				wo.busy_script = new Delayed("end_hospital", wo);
				GUI.Curtains(wo);
				World.Spend(cos);
			}
			GUI.ViewChar = null;
		}
		/// <summary>
		/// Same pattern as Hospital, with the extra time being 5–20.
		/// </summary>
		public static void Therapy()
		{
			var wo = GUI.ViewChar;
			int cos = cost_therapy(wo);
			if (World.Cash < cos)
				World.Message("Can't afford the $" + cos + ", unfortunately.");
			else
			{
				wo.Speak("OK boss, gonna get my gears sorted out...", true);
				wo.busy_speak = "@Feeling all stable again!";
				wo.busy_break = true;
				wo.busy_report = "recovering";
				wo.busy = cos;
				wo.busy += Rand.Rnd(5, 20);
				if (wo.sleepy)
					wo.busy += wo.SleepTime();
				wo.busy_script = new Delayed("end_therapy", wo);
				GUI.Curtains(wo);
				World.Spend(cos);
			}
			GUI.ViewChar = null;
		}
		public static void Sleep()
		{
			var wo = GUI.ViewChar;
			wo.Speak("OK boss, see you in the morning...", true);
			wo.Sleep();
			GUI.Curtains(wo);
			GUI.ViewChar = null;
		}
		public static void Log(string enc = "encountered")
		{
			Player.Log(Encounting, enc);
		}
		public static void Story(string enc)
		{
			Player.StoryLog(Encounting, enc);
		}
		public static void History(string msg, string sty = null)
		{
			GUI.PrintHistory(Encounting, msg, sty);
		}
		public static void Print(string msg, string sty = null)
		{
			Player.PrintLog(Encounting, msg, sty);
		}
		/// <summary>
		/// Prefixes the player's short name.
		/// </summary>
		public static void PPrint(string msg, string sty = null)
		{
			Print(Player.sname + " " + msg, sty);
		}
		/// <summary>
		/// Names the first ally before the player when there is one.
		/// </summary>
		public static void TeamPrint(string msg, string sty = null)
		{
			string txt = Player.sname;
			if (Player.allies.Any())
				txt = Player.allies[0].name + " and " + txt;
			Print(txt + " " + msg, sty);
		}
		/// <summary>
		/// Starts a storm or a blood overlay. The message appears after 100 or 1 ticks, and the
		/// blood variant also returns to the main room. The effect ends after 200–299 plus 200 per
		/// power.
		/// </summary>
		public static void SendBeyond(bool storm, string message = null, int power = 0)
		{
			if (storm)
				RoomBase.BeginStorm();
			else
				GUI.screen.blood_drops = 100;
			World.DelayRT(storm ? 100 : 1, oo =>
			{
				if (message != null)
					World.Message(message, true);
				if (!storm)
					World.room = RoomId.Main;
			});
			World.DelayRT(Rand.Rnd(200, 299) + power * 200, oo =>
			{
				if (storm)
					RoomBase.EndStorm();
				else
					GUI.screen.blood_drops = 0;
			});
		}
		public static void SendStorm(string message = null, int power = 0)
		{
			SendBeyond(true, message, power);
		}
		public static void SendBlood(string message = null, int power = 0)
		{
			SendBeyond(false, message, power);
		}
		public static void SendBlackout(string message = null, int msgto = 50, int endto = 200)
		{
			// Begins and ends the blackout only when none is running, so a nested call cannot end
			// an outer blackout early. The message is scheduled either way.
			bool bo = !RoomBase.blackout;
			if (bo)
				RoomBase.BeginBlackout();
			if (message != null)
				World.DelayRT(msgto, o => { World.Message(message, true); });
			if (bo)
				World.DelayRT(endto, o =>
				{
					RoomBase.EndBlackout();
					Audio.PlayRnd("sparks0,sparks1,sparks2", false);
				});
		}
	}
}
