/*
 * Runs weighted random events for the player's current investigation. Init registers each event
 * name with a handler and a weight; Pick keeps the events named in its filter whose handler,
 * called with chk true, says it can run, draws one in proportion to weight, clears Buffer, then
 * calls the winner with chk false to apply its effects and queue text. Handlers read shared game
 * state through the player, mystery and location properties below, and Message joins the queued
 * text. Handlers that only return false never enter a draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drama;
using Engine;
using Environment;
using Game;

namespace Library {
	public static class Events {
		public static List<string> Buffer = new List<string>();
		/// <summary>
		/// With chk true a handler only reports whether it could run; with false it performs the
		/// event, so check mode must not change game state.
		/// </summary>
		delegate bool eventfunc(bool chk);

		class Event {
			public eventfunc func;
			public string name;
			public int fq;
		}
		static List<Event> index = new List<Event>();

		/// <summary>
		/// fq is a weight: the event is added to the draw that many times.
		/// </summary>
		static Event AddEvent(string s, eventfunc f, int fq = 1) {
			var ev = new Event();
			ev.name = s;
			ev.func = f;
			ev.fq = fq;
			index.Add(ev);
			return ev;
		}

		/// <summary>
		/// Each call appends a full set of entries to index, so calling it twice doubles every
		/// event.
		/// </summary>
		public static void Init() {
			AddEvent("meet", Meet, 1);
			AddEvent("sighting", Sighting, 4);
			AddEvent("paranormal", Paranormal, 2);
			AddEvent("assist", Assist, 1);
			AddEvent("stalked", Stalked, 1);
			AddEvent("eavesdrop", Eavesdrop, 2);
			AddEvent("traces", Traces, 1);
			AddEvent("barrier", Barrier, 1);
			AddEvent("guard", Guard, 1);
			AddEvent("contact", Contact, 2);
			AddEvent("recruit", Recruit, 1);
			AddEvent("ambush", Ambush, 1);
			AddEvent("treasure", Treasure, 1);
			AddEvent("evidence", Evidence, 1);
			AddEvent("site", Site, 1);
			AddEvent("info", Info, 4);
			AddEvent("horror", Horror, 1);
			AddEvent("wounded", Wounded, 1);
			AddEvent("healing", Healing, 1);
			AddEvent("blessing", Blessing, 1);
			AddEvent("cursed", Cursed, 1);
			AddEvent("theft", Theft, 1);
			AddEvent("tome", Tome, 1);
			AddEvent("mistaken", Mistaken, 1);
			AddEvent("mugged", Mugged, 1);
			AddEvent("exiled", Exiled, 1);
			AddEvent("pressure", Pressure, 1);
			AddEvent("hideout", FindHideout, 1);
		}

		/// <summary>
		/// Example: filter "sighting,info" with both possible puts 4 + 4 entries in dice, a 50%
		/// chance each; the null check covers an empty draw, and clearing Buffer before the run
		/// leaves only the chosen event's text in Message.
		/// </summary>
		public static bool Pick(string flt) {
			var f = flt.MakeFlags();
			List<Event> dice = new List<Event>();
			foreach(var i in index.Where((i) => f.Contains (i.name) && i.func(true))) {
				for(var ii = 0; ii < i.fq; ++ii)
					dice.Add(i);
			}
			var t = dice.Rnd ();
			Buffer.Clear();
			return t != null && t.func (false);
		}

		public static string Message { get {
			if(!Buffer.Any())
				return null;
			return Buffer.ToListing(" ", " ");
		} }

		static Location at { get { return player.at; } }
		static Mystery about { get { return player.about; } }
		static Avatar player { get { return Game.Tale.Player; } }
		static Actor follow { get { return player.follow; } }
		static Enemy target { get { return Game.Tale.Target; } }
		static string stage { get { return Game.Tale.Stage; } set { Game.Tale.Stage = value; } }
		static string status { get { return Game.Tale.Status; } set { Game.Tale.Status = value; } }

		static void Print(string s) {
			Buffer.Add(s);
		}

		/// <summary>
		/// While following a mark the line is prefixed with "Following the mark,"; otherwise it
		/// starts with the player's name.
		/// </summary>
		static void PPrint(string s) {
			if(follow != null) {
				Print ("Following the mark, " + player.sname + " " + s);
				return;
			}
			Print(player.sname + " " + s);
		}

		static bool Sighting(bool chk) {
			if (about.super == null)
				return false;
			if (!chk)
				PPrint("saw something odd from afar. ");
			return true;
		}

		static bool Pressure(bool chk) {
			if (!about.villain.Any())
				return false;
			if (!chk)
				Print("Henchmen attack from " + ((Element)about.villain.Rnd()).name + ". ");
			return true;
		}

		static bool Paranormal(bool chk) {
			if (about.super == null)
				return false;
			// The check and the run each draw independently, so the site found may differ from the
			// one checked, though both come from the same unknown phenomenon sites.
			Evidence e = at.sites.Where((Evidence s) => !s.Known).ToList().Where((Evidence p) => p.phenomenon).Rnd();
			if (e == null)
				return false;
			if (!chk) {
				e.Known = true;
				// The new challenge is stored as both the evidence handle and the mystery's
				// current challenge before it gets focus.
				GUI.Focus(e.handle = about.challenge = Challenge.New(at, e));
				if (player.follow != null)
					player.follow.pic1 = e;
				else if (e.owner is Actor)
					(e.owner as Actor).pic1 = e;
				PPrint("found a " + e.tit + ". ");
				Tale.Story(player.sname + " found a " + e.tit + ". ");
				// Spookiness above 5 plays a spooky sound and 4 or 5 a thriller sound.
				if (e.spooky > 5)
					Game.Audio.Rnd(0, "spooky0,spooky1,spooky2,spooky3,spooky4,spooky5,spooky6,spooky7,spooky8");
				else if (e.spooky > 3)
					Game.Audio.Rnd(2, "thriller0,thriller1,thriller3");
			}
			return true;
		}

		static bool Assist(bool chk) {
			return false;
		}

		static bool Stalked(bool chk) {
			if (about.super == null && !about.villain.Any())
				return false;
			if (!chk)
				PPrint("was being followed. ");
			return true;
		}

		static bool Eavesdrop(bool chk) {
			return false;
		}

		static bool Traces(bool chk) {
			if (about.super == null)
				return false;
			if (!chk) {
				Flask f = new Flask();
				Game.Apothecary.Add(f);
				PPrint("found some " + f.substance + ". ");
			}
			return true;
		}

		static bool Barrier(bool chk) {
			if (about.challenge != null)
				return false;
			if (chk) {
				// The check also rolls dice: without a mark the second roll is 15%, and following
				// a mark of power 2 with no barrier yet it is 2 * 10 + 40 = 60%.
				if (!Rand.Prob(about.barrier_chance))
					return false;
				if (!Rand.Prob((follow == null ? 0 : follow.power) * 10 + (follow != null && about.barrier == null ? 40 : 15)))
					return false;
			} else {
				// Example: episode level 1 and mark power 2 give r = 3, so the barrier level is
				// Rand.Rnd(0, 9) capped at 3 * 2 - 1 = 5.
				var r = Episode.Level;
				if (follow != null)
					r += follow.power;
				about.challenge = about.barrier = about.barrier ?? Library.Barrier.New(at, Math.Min(3 * (Episode.Level + 1) - 1, Rand.Rnd(0, r + 6)));
				// Without a mark the barrier is dropped from the mystery so the next one is new,
				// while about.challenge still holds it.
				if (follow == null)
					about.barrier = null;
				PPrint("found a " + about.challenge.title + ". ");
			}
			return true;
		}

		static bool Guard(bool chk) {
			if (about.super == null && !about.villain.Any())
				return false;
			if (!chk)
				Print("Something or someone is on guard, you cannot pass. ");
			return true;
		}

		static bool Contact(bool chk) {
			return false;
		}

		static bool Recruit(bool chk) {
			return false;
		}

		static bool Ambush(bool chk) {
			return false;
		}

		static bool Treasure(bool chk) {
			return false;
		}

		static bool Evidence(bool chk) {
			// Unknown evidence is drawn from the followed actor's holdings, otherwise from the
			// current chapter's evidence.
			IEnumerable<Evidence> pe = null;
			if (player.follow != null)
				pe = player.follow.evidence.Where((Evidence s) => !s.Known).ToList();
			else
				pe = about.chapter_evidence.Where((Evidence s) => !s.Known).ToList();
			Evidence e = pe.Rnd();
			if (e == null)
				return false;
			if (!chk)
			{
				if (player.follow != null)
					player.follow.pic1 = e;
				else if (e.owner is Actor)
					(e.owner as Actor).pic1 = e;
				player.evidence.Add(e);
				e.Known = true;
				string s = "found a " + e.name;
				// Evidence taken from the followed actor names its owner and grants one DotGain.
				if (e.owner != null && e.owner == player.follow)
				{
					s += " in " + (e.owner as Actor).name + "'s posession" ;
					Game.World.DotGain(1);
				}
				s += ". ";
				Tale.Story(player.sname + " " + s);
				GUI.Focus(e.handle = about.challenge = Challenge.New(at, e));
				PPrint(s);
			}
			return true;
		}

		static bool Info(bool chk) {
			if (!chk)
				PPrint("gained some intelligence. ");
			return true;
		}

		static bool Horror(bool chk) {
			return false;
		}

		static bool Site(bool chk) {
			// Only sites of the current chapter not yet known are candidates.
			Evidence e = about.chapter_sites.Where((Evidence s) => !s.Known).Rnd();
			if (e == null)
				return false;
			if (!chk) {
				e.Known = true;
				GUI.Focus(e.handle = about.challenge = Challenge.New(at, e));
				if (player.follow != null)
					player.follow.pic1 = e;
				else if (e.owner is Actor)
					(e.owner as Actor).pic1 = e;
				PPrint("found a " + e.tit + ". ");
				Tale.Story(player.sname + " found a " + e.tit + ". ");
				if (e.spooky > 5)
					Game.Audio.Rnd(0, "spooky0,spooky1,spooky2,spooky3,spooky4,spooky5,spooky6,spooky7,spooky8");
				else if (e.spooky > 3)
					Game.Audio.Rnd(0, "thriller1,thriller3");
			}
			return true;
		}

		static bool FindHideout(bool chk) {
			// A site qualifies when it is unknown, has a hideout, and that hideout is listed in
			// the mystery's hiding set.
			Evidence e = at.sites.Where((Evidence s) => !s.Known && s.hideout != null && about.hiding.Contains (s.hideout)).ToList().Rnd();
			if (e == null)
				return false;
			if (!chk) {
				e.Known = true;
				GUI.Focus(e.handle = about.challenge = Challenge.New(at, e));
				if (player.follow != null)
					player.follow.pic1 = e;
				else if (e.owner is Actor)
					(e.owner as Actor).pic1 = e;
				e.Reveal (true);
				PPrint ("found " + e.hideout.name + "'s hideout. ");
				Tale.Story (player.sname + " found a " + e.tit + ". ");
			}
			return true;
		}

		static bool Wounded(bool chk) {
			return false;
		}

		static bool Healing(bool chk) {
			return false;
		}

		static bool Blessing(bool chk) {
			return false;
		}

		static bool Cursed(bool chk) {
			return false;
		}

		static bool Theft(bool chk) {
			return false;
		}

		static bool Tome(bool chk) {
			return false;
		}

		static bool Mistaken(bool chk) {
			return false;
		}

		static bool Mugged(bool chk) {
			return false;
		}

		static bool Exiled(bool chk) {
			return false;
		}

		static bool Meet(bool chk) {
			return false;
		}

		static bool Nothing(bool chk) {
			return true;
		}
	}

}
