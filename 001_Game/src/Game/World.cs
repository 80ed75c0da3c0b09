/*
 * Holds the global state of one game run as static fields: in-game time, money and scores, stored
 * equipment, actor lists, a 3 by 3 grid of visible locations with an overflow stack, queued
 * delayed actions and the generated story. Init runs once to read settings, register styles and
 * fonts and start every subsystem. InitWorld then builds a new storyline behind a loading
 * cutscene, ties plots, creatures and episodes to locations, and fills the grid. Progress is the
 * tick: each call adds one minute and handles defeat, printing, the end of a snooze, idle chatter,
 * avatar actions, delayed actions and solved cases. The counters noevent and next_idle and the
 * blocking, popup and fasttime flags decide how much of a tick runs.
 */
#pragma warning disable 169
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Media;
using System.Linq;
using Engine;
using Adventure;
using Drama;
using Environment;
using Library;

namespace Game
{
	static internal class World
	{
		
		/// <summary>
		/// Read-only view of the player's clock; Progress is what moves it forward, one minute per
		/// call.
		/// </summary>
		static public DateTime time { get { return Player.time; } }
		
		public static bool Demo = false;
        public static bool Debug = false;
		/// <summary>
		/// Side length of Grid. Cells are encoded as y * MapDim + x when AddLocation picks a free
		/// one, so this value must match the literal size Grid is created with.
		/// </summary>
		public const int MapDim = 3;
		static public Dictionary<string, Color> Colors;
		static public string Release = "Editor's Edition";
		static public string Version = "1.0";
		/// <summary>
		/// Hour, taken modulo 12, whose minute 59 triggers printing in Progress; with 1 the issue
		/// goes to press at 1:59 and at 13:59.
		/// </summary>
		static public int PrintingTime = 1;
		static internal Account User = new Account();
		/// <summary>
		/// -1 means no game has started; GameStarted tests for zero or more, and initWorld stores
		/// the chosen level here.
		/// </summary>
		static public int Difficulty = -1;
		static public Library.Scenario Skirmish { get { return GameMenu.Skirmish; }}
		static public bool Skirmishing { get { return Skirmish != null; }}
		/// <summary>
		/// Null whenever no skirmish is selected, which makes Progress and initWorld take their
		/// non-campaign script paths.
		/// </summary>
		static public string Campaign { get { if (!Skirmishing) return null; return Skirmish.campaign; } }
		static public bool GameStarted { get { return Difficulty >= 0; } }
		/// <summary>
		/// True only while Difficulty is set but did_init is not; initWorld sets both, Difficulty
		/// first.
		/// </summary>
		static public bool GameWaiting { get { return GameStarted && !did_init; } }
		static public bool GameRunning { get { return GameOver == null && GameStarted && !GameWaiting; } }
		static public string GameOver = null;
		/// <summary>
		/// Stock count per equipment item. Store adds to it, Equip takes one from it before paying,
		/// and Power and Tomes read it.
		/// </summary>
		static internal Dictionary<Equipment, int> Inventory = new Dictionary<Equipment, int>();
		static internal List<Mystery> Markers = new List<Mystery>();
		internal static List<Actor> Actors = new List<Actor>();
		/// <summary>
		/// Alive holds humanoid actors that are not dead, and Active holds every actor that is not
		/// dead; initWorld fills both, sorted by importance, highest first.
		/// </summary>
		static public List<Actor> Alive = new List<Actor>();
		static public List<Actor> Active = new List<Actor>();
        static public int Cash = 0;
		static public int MonsterScore = 0;
		static public int CashScore = 0;
		static public int LevelScore = 0;
		static public int Dots = 0;
		
		static public Dictionary<Actor, string> Breakup;
		static public TheatrePlot Story;
		
		/// <summary>
		/// A running script, taken as the first entry of Script.Index, wins over the running
		/// scenario.
		/// </summary>
		static public IEncounter Window
		{
			get
			{
				var script = Library.Script.Index.FirstOrDefault();
				if (script != null)
					return script;
				return Scenario.Running;
			}
		}
		
		static internal void DotGain(int g = 1) { Dots += g; }
		/// <summary>
		/// Clamped at zero: with Dots at 2, losing 5 gives -3, which becomes 0.
		/// </summary>
		static internal void DotLose(int g = 1) { Dots -= g; Dots = Math.Max(Dots, 0); }
		/// <summary>
		/// Cash is not checked here, so callers decide whether a purchase is allowed; the episode's
		/// spending total rises along with it.
		/// </summary>
		static internal void Spend(int cash) { Cash -= cash; Episode.Spent += cash; }
		/// <summary>
		/// One gain feeds three totals: the score, the wallet and the current episode's earnings.
		/// </summary>
		static internal void Earn(int cash) { CashScore += cash; Cash += cash; Episode.Cash += cash; }
		

        public static bool Simplified = false;
        /// <summary>
        /// In a skirmish the run ends once Episode.Level reaches the chapter count (three chapters,
        /// level 3, concluded); otherwise the episode decides.
        /// </summary>
        public static bool Concluded { get { if (Skirmish != null) return Episode.Level >= Skirmish.chapters.Count; return Episode.Concluded; } } 
		
		/// <summary>
		/// Acts only on a location that is not already on the grid. It takes the location off
		/// LocStack first so it is never held in both places. If the grid is full, AddLocation puts
		/// it back on the stack, and its phenomena are still set up. Null passes straight through.
		/// </summary>
		static internal Location Enable(Location l)
		{
            if (l != null && !Locations.Contains(l))
            {
                LocStack.Remove(l);
                AddLocation(l);

                l.marker.InitPhenomena();
            }
			return l;
		}
		
		/// <summary>
		/// Picks one of FreeLocations at random and makes sure it is on the grid.
		/// </summary>
		static internal Location FreeLocation()
		{
			return Enable(FreeLocations.Rnd());
		}


		/// <summary>
		/// The grid holds at most MapDim * MapDim (9) locations, so fewer than 9 means a cell is
		/// open.
		/// </summary>
		static internal bool FreeGrid { get { return Locations.Count < 9; } }
		/// <summary>
		/// On-grid locations whose marker has neither a challenge nor a parade.
		/// </summary>
		static internal IList<Location> EmptyLocations { get { return Locations.Where(l => l.marker.challenge == null && l.marker.parade == null).ToList(); } }
		/// <summary>
		/// With the grid full, only empty on-grid locations qualify; otherwise stacked locations
		/// are offered too, since Enable can still place them.
		/// </summary>
		static internal IList<Location> FreeLocations { get { if (!FreeGrid) return EmptyLocations; var res = EmptyLocations.Concat(LocStack).ToList(); return res; } }
		/// <summary>
		/// Scans the grid column by column; SetAdd keeps a location listed once even if it sat in
		/// two cells.
		/// </summary>
		static internal IList<Location> Locations { get { var res = new List<Location>(); for (var x = 0; x < MapDim; x ++) for (var y = 0; y < MapDim; y ++) if (Grid[x,y] != null) res.SetAdd(Grid[x,y]); return res; } }
		/// <summary>
		/// Every marked location, on or off the grid.
		/// </summary>
		static internal IList<Location> AllLocations { get { return Markers.Select(m => m.at).ToList(); } }
		static internal IList<Challenge> Challenges { get { return Locations.Where(l => l.marker.challenge != null).Select(l => l.marker.challenge).ToList(); } }
		
		/// <summary>
		/// Keeps the on-grid challenges this power can target. An inanimate challenge rejects any
		/// ability power. For barrier powers it also rejects one that protects something or already
		/// carries a barrier of the same template. Any challenge with an ability that overrides the
		/// power's ability rejects it, and a gang power cannot target a challenge that already has
		/// a gang.
		/// </summary>
		static internal IList<Challenge> Receivers(SuperPower power)
		{
			return Challenges.Where(ch => {
				if (ch.inanimate)
				{
					if (power.ability != null)
						return false;
					
					if (power.barrier != null)
					{
						if (ch.protects != null)
							return false;
						
						if (ch.barrier != null && ch.barrier.tmpl == power.barrier)
							return false;
					}
				}
				
				if (power.ability != null)
				{
					if (ch.abilities.Any(ab => ab.Overrides(power.ability)))
						return false;
				}
				
				if (ch.gang != null && power.gang != null)
					return false;
				
				return true;
			}).ToList();
		}
		
		/// <summary>
		/// Prefers the first stacked location whose marker is not done, then the first whose super
		/// is not done, and moves it onto the grid. It returns null when the stack offers neither.
		/// </summary>
		static internal Location NextLocation()
		{
			var loc = LocStack.FirstOrDefault(t => !t.marker.done);
			
			if (loc == null)
				loc = LocStack.FirstOrDefault(t => !t.marker.super_done);
			
			if (loc != null)
			{
				LocStack.Remove(loc);
				AddLocation(loc);
                loc.marker.InitPhenomena();
			}
			return loc;
		}
		
		/// <summary>
		/// Clears the grid cell holding the location. It gives the marker a super mystery from
		/// Mystery.Pop if it has none, so the location comes back with one, then stacks it; SetAdd
		/// avoids a duplicate stack entry.
		/// </summary>
		static internal void HideLocation(Location loc)
		{
			for (var x = 0; x < MapDim; x ++)
			for (var y = 0; y < MapDim; y ++)
				if (Grid[x,y] == loc)
				{
					Grid[x,y] = null;
					break;
				}
			
			if (loc.marker.super == null)
				loc.marker.super = Mystery.Pop(null);
			
			LocStack.SetAdd(loc);
		}
		
		/// <summary>
		/// Collects every empty cell, places the location in a random one and falls back to the end
		/// of LocStack when none is free.
		/// </summary>
		static internal void AddLocation(Location loc)
		{
			var free = new List<int>();
			
			for (var x = 0; x < MapDim; x ++)
				for (var y = 0; y < MapDim; y ++)
				if (Grid[x,y] == null)
					free.Add(y * MapDim + x);
			
			if (free.Any())
			{
				int choice = Rand.Rnd(free);
				// Decodes the cell index; with MapDim 3, index 7 gives x = 7 % 3 = 1 and y = 7 / 3
				// = 2.
				int cx = choice % MapDim;
				int cy = choice / MapDim;
				Grid[cx,cy] = loc;
			}
			else
				LocStack.Add(loc);
		}
		
		/// <summary>
		/// Makes MapDim * MapDim (9) attempts. Once the grid is full, each further attempt takes a
		/// location off the stack, re-initialises its phenomena and appends it to the end of
		/// LocStack.
		/// </summary>
		static internal void NextLocations()
		{
			for (var i = 0; i < MapDim * MapDim; i ++)
				NextLocation();
		}
		
		/// <summary>
		/// Clears every actor's blocked countdown before the grid is refilled for the new case.
		/// </summary>
		static internal void NextCase()
		{
			Actors.Run(a => { a.blocked = 0; });
			NextLocations();
		}

		/// <summary>
		/// Uses one stored item if any are left; otherwise it charges the item's price.
		/// </summary>
		internal static void Equip(Equipment e) { if (Count(e) > 0) Store(e, -1); else Spend(e.price); }
		/// <summary>
		/// Looks the item up by exact name; LINQ First throws InvalidOperationException when no
		/// item has that name.
		/// </summary>
		internal static void Store(string e, int cnt = 1) { Store(Equipment.Index.First(i => i.name == e), cnt); }
		/// <summary>
		/// Adds to the stored count, so a negative cnt removes items. It also registers the item in
		/// Equipment.Index, so a stored item is always listed there.
		/// </summary>
		internal static void Store(Equipment e, int cnt = 1) { cnt += Inventory.Get(e); Inventory.Set(e, cnt); Equipment.Index.SetAdd(e); }
		internal static int Count(Equipment e) { return Inventory.Get(e); }
		/// <summary>
		/// Items held in at least one copy that are flagged as tomes; MayRead is true when there is
		/// any.
		/// </summary>
		internal static IList<Equipment> Tomes { get { return Inventory.Where(i => i.Value > 0 && i.Key.tome).Select(i => i.Key).ToList(); } }
		internal static bool MayRead { get { return Tomes.Any(); } }
		
		/// <summary>
		/// Sum of power times count over the stock: three items of power 10 give 30.
		/// </summary>
		internal static int Power
		{
			get
			{
				int pow = 0;
				Inventory.Run(itm => { pow += itm.Key.power * itm.Value; });
				return pow;
			}
		}
		
		/// <summary>
		/// Percent chance that falls as Power grows, floored at zero: Power 30 gives 70, Power 120
		/// gives 0.
		/// </summary>
		internal static int AmbushProb { get { return Math.Max(0, 100 - Power); } }
		
		static internal void Message(string s, bool log = true) { Stock.Player.Speak(s, log); }
		/// <summary>
		/// Does nothing while the framework is paused, after a game over, or before a difficulty is
		/// chosen.
		/// </summary>
		static internal void Progress()
		{
			if (Engine.FrameworkForm.pause || GameOver != null || !GameStarted)
				return;
			
			var oldalert = alert;
			
			Player.time = Player.time.AddMinutes(1);
			
			if (alert && !oldalert)
			{
				fasttime = false;
				Message("We should get the issue ready for press, it's almost time...", false);
			}

            if (GameOver == null && GameStarted)
			{
				// Once every avatar is out, the game is lost. The cutscene aborts the save file,
				// and the early return stops this tick; later ticks stop at the GameOver check at
				// the top.
				if (Stock.Avatars.All(a => a.gameover))
				{
					GameOver = "lost";
					Audio.Play("4", false);
					Library.Cutscenes.Load(() => SaveGame.Abort("dc.sav"), 2, 
					                       "All your reporters are out of comission, it's gonna take weeks before they recover. This game is over.", 1000);
					return;
				}
			}
			
			// noevent counts down once per tick, and each active actor's blocked counter does the
			// same.
			if (noevent > 0) noevent --;
			foreach (var z in Active.Where(a => a.blocked > 0)) z.blocked --;

            if (time.Hour == 23) if (time.Minute == 59) Audio.Play("bell0", false);

            // Printing time: at 13:59, 13 % 12 gives 1, which matches a PrintingTime of 1.
            if (time.Hour % 12 == PrintingTime)
                if (time.Minute == 59)
                {
                    var issue = Issue.CurrentIssue;

                    // Readiness is checked before Print, and the cash difference around Print is
                    // what the issue earned.
                    var s = Cash;
                    var ready = issue.Ready();

                    issue.Print();
                        s = Cash - s;

                        var profit = "We earned $" + s + ".";

                    if (ready)
                                Message("Ok the last issue went to the press, everything is fine. " + profit, true);
                    else
                        Message("Damn the last issue went to the press unfinished. But we had to meet the deadline. " + profit, true);
                    Break();

                    Audio.Play("press", false);
                    // Holds off avatar actions, delayed actions and case checks for the next five
                    // ticks after printing.
                    noevent = 5;
                }
			
			// While snoozing, only delayed actions run and Player.home counts down; the tick
			// always returns here. The block below runs on the tick where that decrement ends the
			// snooze.
			if (Player.snoozing)
			{
				UpdateDelayed();
				Player.home --;
				if (!Player.snoozing)
				{
					if (!Guide.Enabled) Achievement("REPJUNIOR");
					
					noevent = 10;

					SpecialOffers();

                    if (Campaign != null)
                    {
                        if (Library.Script.StartScript(Campaign) != null)
                            room = RoomId.Main;
                    }
                    else
                    {
                        // Outside a campaign, odd levels try creature and contact scripts and even
                        // levels try creature and global ones. For level 3 the first attempt is
                        // (creatures, contacts); for level 2 it is (creatures, global). Later
                        // attempts widen to all sources except retainers, then to all four. Every
                        // outcome lands in the Main room.
                        var congregation = Episode.Level % 2 == 1;
                        
                        if (StartScript( true, false, congregation, !congregation) != null)
                            room = RoomId.Main;
                        else
                            if (StartScript( true, false, true, true) != null)
                                room = RoomId.Main;
                            else
                                if (StartScript( true, true, true, true) != null)
                                    room = RoomId.Main;
                            else
                                        room = RoomId.Main;
                    }

					Delay(60, "occult");
					
					// Counted in real-time updates; music is only started if none is playing, with
					// the track chosen from the episode level.
					DelayRT(375, o => { if (!Audio.MusicPlaying) Audio.Play("" + (Episode.Level + 2), false); });
				}
				return;
			}
			
			Idle();
			
			// Avatars act in order until noevent turns positive. If any avatar leaves the UI
			// blocking, noevent is set to 5, and the avatars after it skip this tick.
			foreach (var a in Stock.Avatars)
			{
				if (noevent > 0)
					break;
				a.Progress();

				if (blocking)
					noevent = 5;
			}

			// Tutorial step: once every avatar is assigned and unavailable, the guide moves from
			// "assign all" to the clock.
			if (Guide.Topic == "assign all")
			if (Stock.Avatars.All(ava => !ava.available))
            {
					Guide.Done("assign all", "*");
                    Guide.Topic = "clock";
                    Guide.View("clock", false);
                }

			// Modal screens and the noevent countdown hold back delayed actions and case checks.
			if (blocking || noevent > 0) return;
			
			UpdateDelayed();
			
			// Episode.Check gives the solved case's name or null. A skirmish only marks the first
			// solved but unfinished episode as saved. Otherwise fast time stops, the player is
			// sent to the Files room, and the tutorial pages shown depend on whether the episode
			// stalled.
			var solved = Episode.Check();
			
			if (solved != null)
				if (Skirmishing)
				{
                    var sk = Episode.Index.FirstOrDefault(e => e.solved && !e.done);
                    if (sk != null)
                        sk.saved = true;
				}
				else
					{
					noevent = 5;
					Break();
					Message("Ok, we're done with \"The " + solved.CapitalizeAll() + "\" Case!", true);
	
					room = RoomId.Files;
					if (Episode.Stalled)
					{
						Guide.Topic = "speced";
						Guide.View("speced.files", RoomId.Files);
						Guide.View("speced.main", RoomId.Main);
						Guide.View("speced.map", RoomId.Map);
					}
					else
					{
						Guide.Topic = "close";
						Guide.View("close.files", RoomId.Files);
						Guide.View("close.main", RoomId.Main);
						Guide.View("close.map", RoomId.Map);
					}
	}
		}
		
		static internal void Check()
		{
		}
		
		static internal List<IEncounter> TripletHistory = new List<IEncounter>();
		
		static public List<IEncounter> Triplet = null;
		static public Actor TripletActor = null;
		static public IEncounter TripletGuess = null;
		static public bool triplet = false;
		/// <summary>
		/// Clicking the last entry, which is the subject, only asks for a choice. Clicking one of
		/// the three options decides: a match with TripletGuess is positive. The actor is then
		/// blocked for 120 to 160 ticks and a "triplet" delayed action fires 30 to 60 ticks later.
		/// It carries the actor, the guess as a Flask (null for a death-site guess) and "OK" or
		/// "NO".
		/// </summary>
		static internal void TripletEnd(IEncounter clk)
		{
			if (clk == Triplet.Last())
			{
				Message("Select one of the three choices.", false);
				GUI.ViewInfo = clk;
				return;
			}
			
			var positive = clk == TripletGuess;
			var act = TripletActor;
			
			act.blocked = Rand.Rnd(120,160);
			Flask flask = TripletGuess as Flask;
			Delay( Rand.Rnd(30,60), "triplet", act, flask, positive ? "OK" : "NO");

            Message(act.name + ": \"Ok I will check that out!\"", false);
			
			Triplet = null;
			triplet = false;
		}
		
		static internal Dictionary<string, List<Actor>> Tagged;
		static internal Dictionary<string, int> Factions;
		
		static internal Dictionary<TypeElement, int> Gangs;

        /// <summary>
        /// Result of a triplet guess. A right guess either identifies the flask and adds it to the
        /// Apothecary or pays a random $50 to $150. A wrong guess marks the actor busy with a
        /// reason that leaves them unavailable.
        /// </summary>
        static internal void VerifyTriplet(bool correct, Actor act, Flask fls)
        {
            if (correct)
            {
                string extra = "";

                if (fls != null)
                {
                    extra = "As a reward, you can keep that sample!";
                    fls.identified = true;
                    Apothecary.Add(fls);
                }
                else
                {
                    var cash = Rand.Rnd(50, 150);
                    extra = "As a reward, you collect $" + cash + "!";

                    Earn(cash);
                }
                Message("You sent " + act.name + " on the right trail! " + extra, true);

            }
            else
                {
                Message("You sent " + act.name + " on the wrong trail! " + act.name + " is lost for the rest of the chapter.", true);
                act.busy = "lost on the wrong trail";
            }
            Break();
        }

        /// <summary>
        /// Builds a four-entry list: three shuffled options, then the subject. Creature samples are
        /// tried first; death sites are used when the samples fall short of four entries or
        /// Rand.Chance(1) succeeds. If neither source yields four, Triplet stays null.
        /// </summary>
        static internal void TripletBegin()
        {
            Triplet = null;
            triplet = false;
            
            var choice = TripletSamples();
            
            if (choice == null || choice.Count < 4 || Rand.Chance(1))
            {
                var option = TripletSites();
                if (option != null && option.Count >= 4)
                    choice = option;
            }

            if (choice != null && choice.Count >= 4)
			{
				// choice[0] is the right answer before the shuffle. History records the creature
				// handle for a sample triplet and the death site for a site triplet, so neither
				// subject is offered again.
				TripletGuess = choice[0];
                if (TripletGuess is Flask)
                    TripletHistory.Add(choice[3]);
                else
                    TripletHistory.Add(choice[0]);

                Triplet = new List<IEncounter>();
                Triplet.AddRange(choice.Take(3).Shuffle());
				Triplet.Add(choice[3]);
			}
		}
		
		/// <summary>
		/// Clears offers on every marked location, then lets each contact with a workplace make
		/// one. The empty-slot check means only the first contact at a shared workplace sets the
		/// upgrade.
		/// </summary>
		static internal void SpecialOffers()
		{
			foreach (var loc in Markers)
            {
				loc.at.spec_object = null;
                loc.at.spec_upgrade = null;
                loc.at.spec_contact = null;
            }
			
			foreach (var ctc in Contacts)
			if (ctc.workplace != null)
			if (ctc.workplace.spec_upgrade == null)
				ctc.workplace.SpecialOffer(ctc);
		}
		
		/// <summary>
		/// Grants a fresh reagent flask only at difficulty 0; the argument is not used.
		/// </summary>
		static internal void OccultReward(object dummy = null)
		{
			if (Difficulty == 0)
			{
				var sample = new Flask();
				GUI.ViewInfo = sample;
				Message("The Occultist Society rewarded our efforts with a precious reagent!", true);
				Apothecary.Add(sample);
			}
        }
		
        /// <summary>
        /// Tries script sources in a fixed order: creatures, contacts, retainers, global events.
        /// Each flag enables one source, and the first script started wins. The global pool filters
        /// defaults through "script+!campaign+!lemonade".
        /// </summary>
        static internal Script StartScript( bool crea = true, bool ret = false, bool con = true, bool glo = true)
        {
            Script res = null;

            if (res == null && crea)
                res = Library.Script.StartScript(Library.Creature.Alive.Select(c => c.actor).ToList());


            if (res == null && con)
                res = Library.Script.StartScript(Contacts);

            if (res == null && ret)
                res = Library.Script.StartScript(Retainers);

            if (res == null && glo)
                res = Library.Script.StartScript(Scenario.Default("events", "script+!campaign+!lemonade"));

            return res;
        }

        /// <summary>
        /// Marks the fact known. When a candidate list is given, it may pair the fact with a random
        /// other one (not the fact itself or its parent) that shares an about-node. It marks that
        /// one known and writes both as one text; without such a partner it returns the fact's
        /// brief. A null fact gives null.
        /// </summary>
        static internal string Reveal(Sentence f, IList<Sentence> cnd = null)
        {
            string res = null;
            if (f != null)
            {
                f.Known = true;
                
                var about = f.AboutNodes();
                
                var alt = cnd == null ? null : cnd.Where(ff => ff != f && ff != f.parent_fact && ff.AboutNodes().Any(about.Contains)).Rnd();

                if (alt == null)
                    res = World.Brief(f);
                else
                {
                    alt.Known = true;
                    var spot = about.Where(alt.AboutNodes().Contains).OfType<Actor>().Rnd();
                    res = Writeup(new List<Sentence>{f, alt}, true, null, false, true);
                    res = res.TrimEnd();
                }

            }
            return res;
        }
		
        /// <summary>
        /// A plain investigation takes clues about the actor, and an interview takes clues not
        /// about the actor. If an interview finds none, and always when following, unlocked keys
        /// filtered the same way are added. Following adds locks about the actor as well. Since
        /// &amp; binds tighter than ||, the key step runs when (no clues and interview) or follow.
        /// </summary>
        static internal string Investigate(Actor investigate, string action = null)
        {
            var follow = action == "follow";
            var intv = action == "interview";
            var list = new List<Sentence>();

            if (!follow)
                list.AddRange(Episode.Clues.Where(k => k.IsAbout(investigate) != intv));
            
            if (!list.Any() & intv || follow)
            list.AddRange(Episode.Keys.Where(k => !k.locked).Where(k => k.IsAbout(investigate) != intv));
			
            if (follow)
                list.SetAdd(Episode.Locks.Where(k => k.IsAbout(investigate) != intv));
            
            return Reveal(list.Rnd(), list);
        }
		
		/// <summary>
		/// Keys and locks tied to the location come first; if there are none, every key and lock is
		/// a candidate.
		/// </summary>
		static internal string Investigate(Location loc)
		{
			var list = new List<Sentence>();
			list.AddRange(Episode.Keys.Where(loc.IsOf));
			list.AddRange(Episode.Locks.Where(loc.IsOf));
			if (!list.Any())
			{
				list.AddRange(Episode.Keys);
				list.AddRange(Episode.Locks);
			}
			return Reveal(list.Rnd(), list);
		}
        
        /// <summary>
        /// alert is any modal or info view; progress stays true while snoozing even if one is open.
        /// blocking covers the screens that halt events in Progress, and popup covers the info
        /// views.
        /// </summary>
        static internal bool alert { get { return blocking || popup; } }
		static internal bool progress { get { return Player.snoozing || (!blocking && !popup); } }
		static internal bool popup { get { return GUI.ViewInfo != null || GUI.ViewChar != null || !GUI.Menu.hide || !GUI.Upgrade.hide || GUI.screen.focFile != null || GUI.screen.focEvent != null || GUI.screen.focIssue != null; } }
		static internal bool blocking { get { return triplet || room == RoomId.LabDevice || GUI.Shop != null || !GUI.Message.hide || !GUI.Battle.hide || !GUI.Report.hide; } }
		
		/// <summary>
		/// Drops fast time; called after printing, solved cases and triplet results so the player
		/// sees them.
		/// </summary>
		static internal void Break() { fasttime = false; }
		static private RoomId _roomid = RoomId.Main;
		/// <summary>
		/// Changes only on a real change. In a skirmish, Files is refused with a message and the
		/// room stays as it is. Otherwise the new room's tutorial page is shown if it has one; if
		/// not, the current topic is re-viewed.
		/// </summary>
		static internal RoomId room
		{
			get
			{
				return _roomid;
			}
			set
			{
				if (_roomid != value)
                {
                    if (Skirmishing && value == RoomId.Files)
                        Message("Nobody reads the special edition in such dire times, the public only follows the recent news...", false);
                    else
                    {
                        if (_roomid == RoomId.Outside)
                        {
                            var b = GUI.screen.blood_drops;
                            GUI.screen.blood_drops = 0; GUI.screen.blood_drops = b;
                        }
                        _roomid = value;

                        if (GUI.tutorial[(int)_roomid] != null)
                            Guide.View(GUI.tutorial[(int)_roomid], true);
                        else
                            Guide.View(Guide.Topic, false);
                    }
				}
			}
		}
		
		/// <summary>
		/// Reads true while the keyboard flag is set or the player snoozes, so setting it false
		/// during a snooze still reads true. Switching it on from off clears every avatar's pending
		/// speech.
		/// </summary>
		static internal bool fasttime
		{
			get
			{
				return GUI.keyboard[6] || Player.snoozing;
			}
			set
			{
				if (value && !GUI.keyboard[6])
				{
					foreach (var ava in Stock.Avatars)
						ava.speaks = null;
				}
				GUI.keyboard[6] = value;
			}
		}
		
		static public Color ColorByName(string color)
		{
			return ColorByName(color, Color.White);
		}
		
		/// <summary>
		/// Null or unknown names give the fallback. Colors must be filled by Init before any call.
		/// </summary>
		static public Color ColorByName(string color, Color dflt)
		{
			if (color != null && Colors.ContainsKey(color))
				return Colors[color];
			return dflt;
		}
		
		/// <summary>
		/// One-time startup. The settings file holds comma-separated audio on/off, volume and
		/// fullscreen on/off, and is used only when it has at least three entries. A missing or
		/// unreadable file is ignored and the defaults stay.
		/// </summary>
		static internal void Init()
		{
            try
            {
            var cfg = System.IO.File.ReadAllText("dc.cfg");
            if (!string.IsNullOrEmpty(cfg))
            {
                var entries = cfg.Split(',');
                if (entries.Length >= 3)
                {
                    Audio.On = entries[0] != "off";
                    Audio.Volume = entries[1].ToInt(100);
                    Engine.FrameworkForm.FullScreen = entries[2] != "off";
                }

            }
            }
            catch
            {
            
            }

            SpriteLib.ExternalDirectory = "mods";
			
			// Colors is filled first because ColorByName reads it; InitSimulation installs the
			// sentence-reveal and darkness callbacks.
			Colors = Core.InitColors();
			InitSimulation();
			
			// Named text styles: foreground, background and size.
			GUI.AddStyle("damage", Color.White, Color.DarkRed, 10);
			GUI.AddStyle("zombified", Color.White, Color.DarkGreen, 10);
			GUI.AddStyle("mental", Color.White, Color.Indigo, 10);
			GUI.AddStyle("phantom", Color.White, Color.DarkTurquoise, 10);

			GUI.AddStyle("win", Color.Black, Color.Orange, 10);
			GUI.AddStyle("winwin", Color.Black, Color.LightGray, 10);
			GUI.AddStyle("sanity", Color.White, Color.Indigo, 10);
			GUI.AddStyle("stealth", Color.White, Color.Gray, 10);
			GUI.AddStyle("monster", Color.White, Color.Gray, 10);
			GUI.AddStyle("spawn", Color.White, Color.Gray, 10);
			GUI.AddStyle("info", Color.Black, Color.White, 10);
			GUI.AddStyle("puzzle", Color.White, Color.Gray, 10);
			GUI.AddStyle("inverse", Color.White, Color.Black, 10);
			
			GUI.AddStyle("zombified.role", Color.White, Color.DarkGreen, 12);
			GUI.AddStyle("sorcerer.role", Color.White, Color.Black, 12);
			GUI.AddStyle("spawn.role", Color.White, Color.Black, 12);
			GUI.AddStyle("phantom.role", Color.White, Color.DarkTurquoise, 12);

			GUI.AddStyle("changeling.role", Color.White, Color.Indigo, 12);
			
			GUI.AddStyle("zombified.wow", Color.DarkGreen, Color.Gray, 12);
			GUI.AddStyle("phantom.wow", Color.LightGray, Color.DarkTurquoise, 12);
			GUI.AddStyle("monster.wow", Color.Gray, Color.White, 12);
			GUI.AddStyle("title", Color.White, Color.Black, 12);
			
			GUI.AddStyle("tutorial", Color.Gray, Color.White, 10);
			GUI.AddStyle("tutorial.title", Color.White, Color.Gray, 12);
			GUI.AddStyle("tutorial.link", Color.White, Color.Gray, 10);
			GUI.AddStyle("grayed", Color.Gray, Color.White, 10);
			GUI.AddStyle("grayed.title", Color.White, Color.Gray, 12);
			GUI.AddStyle("magic.title", Color.White, Color.OrangeRed, 12);
			GUI.AddStyle("death", Color.DarkGray, Color.Black, 10);
			GUI.AddStyle("actor", Color.LightGray, Color.Gray, 12);
			GUI.AddStyle("ally", Color.White, Engine.Drawing.Gray(64), 12);
			GUI.AddStyle("friend", Color.Black, Color.Orange, 12);
			
			GUI.AddStyle("role", Color.Black, Color.DarkGray, 10);
			
			Core.Surface = new ClickableSurface(700, 500);
			
			// libgdiplus (Mono) cannot measure fonts loaded from memory, so there the installed
			// families stand in for the embedded ones.
			Fonts.DisableFonts = Type.GetType("Mono.Runtime") != null;
			Fonts.AddFont("title0");
			Fonts.AddFont("title1");
			Fonts.AddFont("note0");
			Fonts.AddFont("note1");

            FancyText.Title0 = Fonts.Font("title0", 30);
            FancyText.Title1 = Fonts.Font("title1", 30);
            FancyText.DC =     Fonts.Font("title1", 37);
            FancyText.DC0 =    Fonts.Font("title1", 15);
            FancyText.Note3 =  Fonts.Font("note0", 22);
            FancyText.Note2 =  Fonts.Font("note0", 16);
            FancyText.Note1 =  Fonts.Font("note0", 10);
            FancyText.Note0 =  Fonts.Font("note0", 8);
			
			// Link installs the Global factory delegates before the subsystem initializers run.
			Link();
			Template.Init();
			Factories.Init();
			Universe.Init();
			Tutorial.Init();
			Rooms.Init();
			Guide.Init();
			Environment.Ability.Init();
			Equipment.Init();
			Task.Init();
			Quest.Init();
			Parade.Init();
    		Trouble.Init();
			Events.Init();
            Library.Scenario.Init();
            
            Sprites.Init();
			InitLocations();
			InitAvatars();

			
			InitPopupMenu();
			GUI.screen = new Screen();
			GUI.screen.Init();
			
			// All panels start hidden; popup and blocking read these flags to decide whether the
			// game ticks.
			GUI.Battle.hide = true;
			GUI.Report.hide = true;
			GUI.Upgrade.hide = true;
			GUI.Message.hide = true;
			GUI.Manual.hide = true;
			GUI.Logger.hide = true;
			
		}
		
		/// <summary>
		/// Menu entries appear in the order they are added; the empty labels with null targets sit
		/// between groups.
		/// </summary>
		static internal void InitPopupMenu()
		{

			Screen.AddMenu("Call contacts & upgrades", GUI.Phone);
			Screen.AddMenu("Accelerate time", GUI.Clock);
			Screen.AddMenu("", null);
			
			Screen.AddMenu("View the message log", GUI.DrawerM);
			Screen.AddMenu("View the last issue", GUI.DrawerL);
			Screen.AddMenu("View the global event", GUI.Window);
			Screen.AddMenu("", null);

			foreach (var ava in Stock.Avatars)
				Screen.AddMenu(ava.fullname, ava);

			Screen.AddMenu("", null);
			Screen.AddMenu("Read the manual booklet", GUI.DrawerB);
            Screen.AddMenu("Open the game menu", GUI.Cupboard);
		}
		
		/// <summary>
		/// Resets the stock. Simplified multiplies each count by 20 (3 lockpicks become 60) and
		/// adds 30 each of three extra items.
		/// </summary>
		static internal void InitOffice()
		{
			var multiply = Simplified ? 20 : 1;

			Inventory.Clear();
			Store("dog", 1 * multiply);
			Store("first aid kit", 2 * multiply);
			Store("lockpick", 3 * multiply);
			Store("sample tube", 3 * multiply);
			Store("crowbar", 3 * multiply);
			Store("pistol", 2 * multiply);
			Store("disguise", 3 * multiply);
			Store("holy cross", 2 * multiply);
			Store("brass knuckles", 2 * multiply);
			Store("ecto recorder", 3 * multiply);
			Store("whiskey bottle", 1 * multiply);
			if (Simplified)
			{
				Store("dynamite", 30);
				Store("holy bible", 30);
				Store("gasoline", 30);
			}
		}
		
		/// <summary>
		/// Each avatar gets two equipment pairs and, per relation kind, a list of the roles its
		/// contacts may have.
		/// </summary>
		static internal void InitAvatars()
		{
			Stock.InitAvatars();

			Stock.Avatar_1.Equip("shotgun", "elephant rifle");
			Stock.Avatar_1.Equip("lockpick", "burglary kit");
			Stock.Avatar_1.Contact("mate", "actor,musician,magnate,aristocrat,maid,singer,adventurer,fortune teller,ballerina");
			Stock.Avatar_1.Contact("relative", "magnate,aristocrat,priest,adventurer,playboy");
			Stock.Avatar_1.Contact("schoolmate", "aristocrat,doctor,lawyer,adventurer,playboy");
			Stock.Avatar_1.Contact("friend", "aristocrat,adventurer,magnate,lawyer,politician,priest,playboy,barman,sailor,strongman,acrobat,ringmaster");
			
			Stock.Avatar_2.Equip("holy cross", "tarot cards");
			Stock.Avatar_2.Equip("sample tube", "forensic kit");
			Stock.Avatar_2.Contact("mate", "actor,musician,doctor,magnate,aristocrat,maid,singer,adventurer,playboy,lawyer,businessman");
			Stock.Avatar_2.Contact("relative", "magnate,doctor,priest,aristocrat,adventurer,playboy,occultist,spiritualist,scientist,fortune teller");
			Stock.Avatar_2.Contact("schoolmate", "aristocrat,doctor,adventurer,playboy,occultist,spiritualist");
			Stock.Avatar_2.Contact("friend", "aristocrat,doctor,adventurer,playboy,barman,scientist,occultist,spiritualist,clown,fortune teller,ringmaster,acrobat");
			
			Stock.Avatar_3.Equip("pistol", "tommy gun");
			Stock.Avatar_3.Equip("lockpick", "burglary kit");
			Stock.Avatar_3.Contact("mate", "actor,musician,magnate,aristocrat,maid,singer,adventurer,secretary");
			Stock.Avatar_3.Contact("relative", "laborer,doctor,strongman,ringmaster,barman,priest,detective,journalist,policeman,maid,secretary,cook,sailor,maid,butler,servant,laborer");
			Stock.Avatar_3.Contact("schoolmate", "barman,detective,journalist,policeman,conductor,politician,businessman,lawyer");
			Stock.Avatar_3.Contact("friend", "laborer,butler,servant,priest,adventurer,playboy,barman,detective,journalist,policeman");
			
			Stock.Avatar_4.Equip("shotgun", "elephant rifle");
			Stock.Avatar_4.Equip("ecto recorder", "ectogun");
			Stock.Avatar_4.Contact("relative", "adventurer,nurse,priest,doctor,occultist,spiritualist,scientist,playboy,adventurer,maid");
			Stock.Avatar_4.Contact("schoolmate", "aristocrat,priest,doctor,adventurer,occultist,spiritualist,scientist,lawyer,businessman,magnate");
			Stock.Avatar_4.Contact("friend", "adventurer,doctor,scientist,occultist,spiritualist,barman,detective,journalist,policeman,businessman,lawyer");
			
			Stock.Avatar_5.Equip("pistol", "shotgun");
			Stock.Avatar_5.Equip("ecto recorder", "ecto trap");
			Stock.Avatar_5.Contact("relative", "adventurer,priest,doctor,nurse,occultist,spiritualist,scientist,journalist,detective,businessman,policeman,politician,lawyer");
			Stock.Avatar_5.Contact("schoolmate", "ballerina,occultist,doctor,nurse,spiritualist,scientist,journalist,detective,businessman,policeman,politician,lawyer");
			Stock.Avatar_5.Contact("friend", "occultist,doctor,nurse,maid,cook,spiritualist,scientist,journalist,barman,laborer,detective,businessman,policeman,politician,lawyer");
			
			Stock.Avatar_6.Equip("dog", "mutt");
			Stock.Avatar_6.Equip("holy cross", "holy bible");
			Stock.Avatar_6.Contact("mate", "actor,musician,policeman,singer,adventurer,detective,sailor,playboy");
			Stock.Avatar_6.Contact("relative", "fortune teller,adventurer,priest,doctor,maid,cook,nurse,occultist,spiritualist,scientist,journalist,detective,businessman,policeman,politician,lawyer");
			Stock.Avatar_6.Contact("friend", "occultist,spiritualist,nurse,journalist,barman,sailor,detective,policeman,playboy");

		}
		
		static internal void InitLocations()
		{
			Stock.InitLocations();
		}
		
		/// <summary>
		/// Generation runs inside a loading cutscene so the waiting message shows first.
		/// </summary>
		static internal void InitWorld(int dif)
		{
            Library.Cutscenes.Load(() => initWorld(dif), 0, "Please wait, generating the storyline...", 0);
        }

		static private void initWorld(int dif)
		{
			Difficulty = dif;
			
			// ignore is only ever OR-ed in below, so it is cleared first to keep a previous run's
			// exclusions from carrying over.
			TypeElement.Types.Values.Run(t => { t.ignore = false; });
			AudioAnalyzer.disabled[0] = false;
			AudioAnalyzer.disabled[1] = Difficulty == 0;
			AudioAnalyzer.disabled[2] = false;
			GUI.Menu.hide = true;
			
			did_init = true;
			
			if (Guide.Enabled)
			{
				Guide.Unlocked_Tutorial = false;
				GUI.ShowManual();
				Guide.View("manual", false);
			}

			if (Skirmishing)
				Cash = Scenario.Stat("cash", 25000);
			
			
			var Simplified = Difficulty > 0;
			// Derived values for Difficulty 2: stealth botches on, photo botches off, burglary -2
			// (0 in a skirmish), monster power cap 4, damages 80.
			Episode.DifBotchStealth = Difficulty > 1;
			Episode.DifBotchPhoto = Difficulty > 2;
			Episode.DifBurglary = Skirmishing ? 0 : -1 * Difficulty;
			Episode.DifMaxMonsterPower = Difficulty * 2;
			Episode.DifDamages = Difficulty * 40;
			
			InitOffice();
			
			Stock.Locations = Stock.AllLocations.Shuffle();
			Stock.Locations.Run(l => { l.InitLocation(); });
			
			// A supernatural role is skipped unless Difficulty lies within its "difficulty" and
			// "difficulty max" details: a role with difficulty 2 is skipped at Difficulty 1.
			foreach (var sup in Mythos.Roles("supernatural"))
			{
				var level = sup.DetailAsInt("difficulty", 0);
				sup.ignore |= level > Difficulty;
				level = sup.DetailAsInt("difficulty max", 1000000);
				sup.ignore |= level < Difficulty;
			}
			
			// Skeleton cast for the story: a beginning, then groups of persons with two lucky ones
			// and a magnate. At difficulty above 0 one more person is constrained to be a monster.
			var stories = new Stories("Stories");
			var require = new Storyteller();
            var story = require.NewStory(Template.Word("beginning"));
			
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			
			story.Add(require, Template.Word("lucky"));
			
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			
			story.Add(require, Template.Word("lucky"));
			
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("magnate"));
			
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			story.Add(require, Template.Word("person"));
			
			if (dif > 0)
			story.Add(require, Template.Word("person")).actor.AddConstraint(Template.Word("monster"));
			
			// Story types that may occur only once; the scenario can replace the light, dark and
			// crime defaults.
			require.Once = "connection,birth,cult,experiment,outbreak,patient zero,embrace".MakeFlags();
            require.Once.SetAdd(Scenario.Default("light once", "invention,inheritance,fortune,affair").MakeFlags());
            require.Once.SetAdd(Scenario.Default("dark once", "coverup,bribe,insanity,revenge").MakeFlags());
            require.Once.SetAdd(Scenario.Default("crime once", "theft,blackmail,hit,ripoff,robbery").MakeFlags());
			
			stories.Disable("embrace|hunting|haunting|funeral|body theft");
			stories.Disable("stalking|slaughter|infection|hiding out");
			stories.Enable("connection");
            // A scenario "disable" parameter names the story types to turn off; without it, 4
            // random types from the list are disabled.
            var disable = Scenario.Param("disable");
            if (disable == null)
                "patient zero,ripoff,experiment,inheritance,affair,revenge,bribe,blackmail,sacrifice".MakeFlags().Shuffle().Take(4)
                         .Run(stories.Disable);
            else
                disable.MakeFlags().Run(stories.Disable);

			// Runs to_mystery + 10 rounds, each fitting at least two stories. With the guide on,
			// rounds run 0 to 22. Round 7 switches to trap stories, round 13 to death, motive and
			// murder only, and round 18 to death and hiding out.
			int to_mystery = Guide.Enabled ? 13 : 25;
            int to_trap = 7;

			for (int d = 0; d < to_mystery + 10; d ++)
			{
				for (var i = Math.Max(2, Rand.Rnd(0,3)); i > 0; i --)
					stories.Fit(require, Rand.Rnd(2,3));
				
				if (d == to_trap)
				{
					stories.Disable("engagement|fortune|birth");
					stories.Enable("stalking|slaughter|infection");
				}
				
				if (d == to_mystery)
				{
					stories.Disable();
					stories.Enable("death|motive|murder");
				}
				if (d == to_mystery + 5)
				{
					stories.Disable();
					stories.Enable("death|hiding out");
				}
				require.Progress(1);
			}
			
			// On the first run there is no previous story. Then the chain of past plots gets
			// nodes, and the writer starts from the root plot's depth.
			var prev = Story;
			Story = MainStory.NewStory(require);
			var sht = Story.NewNode(null) as Sheet;

            var writer = new Theatre(Story);
            writer.writer = new StoryWriter(Story);
			
			var root_depth = writer.DepthOf(TheatrePlot.Plot);
			
			if (prev == null)
			{
				Roster.AddNode(Story.root);
				
				for (var p = TheatrePlot.Plot; p != null && p != p.root; p = p.past as TheatrePlot)
					p.NewNode(null);

				Roster.AddNode(TheatrePlot.Plot.root);
				Roster.AddNode(TheatrePlot.Plot as TheatrePlot);
				TheatrePlot.Plot.AsNode();
				
				writer.Depth = root_depth;
			}
			
			Roster.AddNode(Story);
            Roster.AddEventCast(Story);

            // The first run walks to the writer's maximum depth; later runs stop one level above
            // the previous story.
            var Plot_Depth = prev == null ? writer.MaxDepth : writer.DepthOf(prev) - 1;

            var prs = sht;
			writer.Depth = 0;

			// A casefile plot opens a new sheet, and later plots attach to the current sheet until
			// the next casefile. Depth 0 reuses the sheet made above.
			while (writer.Depth <= Plot_Depth)
			{
				var plot = writer.Plot as TheatrePlot;
				if (writer.Depth > 0)
				{
					if (plot.TypeBool("casefile"))
						prs = plot.NewNode(null) as Sheet;
					else
						plot.NewNode(prs);
				}
				Roster.AddNode(plot);
				Roster.AddEventCast(plot);
				
				writer.Depth ++;
			}
						
			for (int p = 0; p < 5; p ++)
			{
				var rack = MainStory.NewRole("social", Rand.Chance(1));
				Roster.AddNode(rack);
			}
			
			foreach (var a in Roster.Actors)
				a.Cap();
			
			// Places plots from the deepest up. The place comes from the plot type's location
			// list, else from the places of its onstage actors, else from the backstory's place,
			// else from an actor's workplace. If no stock location has the listed type, the null
			// entry sends it to the later fallbacks.
			writer.Depth = Plot_Depth;
			while (writer.Depth >= 0)
			{
				
				var locs = new List<Location>();
				
				var plot = writer.Plot as TheatrePlot;

                var plc = plot.element_type.DetailAsStrings("locations").RndSafe();
                if (plc != null)
					locs.Add(Library.Stock.Locations.FirstOrDefault(l => l.type == plc));
				else
				foreach (var role in plot.onstage.Select(o => o.node as Actor))
				{
					if (role != null && role.places.Any())
						locs.Add(role.places.Rnd());
				}

				var loc = locs.Rnd();
				if (loc == null && plot.backstory != null)
					loc = plot.backstory.at;
				var acts = plot.Actors();

				if (loc == null)
					loc = acts.Select(a => a.workplace).Rnd();
				// Every actor in the plot gains the chosen place, the location gets a marker if it
				// lacks one, and the plot is logged on that marker.
				if (loc != null)
					foreach (var act in acts)
					act.places.SetAdd(loc);
				
				if (loc != null)
				if (loc.marker == null)
					loc.NewMarker();

				if (loc != null)
					loc.marker.events.Add(plot);
				
				plot.at = loc;
				Library.EvidenceFactory.CreateEvidence(plot);
				writer.Depth --;
			}
			
			// Links each sentence's rendered text so it can be found again by that text.
			foreach (var s in Sentence.Index)
				s.tail = Sentence.Tails.Link(s.Render(null, false), s);

            // Evidence held by an unmasked creature is taken from it and left at one of its
            // places.
            foreach (var e in Evidence.Index.Where(ev => ev.owner != null))
            {
                var oa = e.owner as Actor;
                if (oa.creature != null && !oa.masked)
                {
                    e.owner = null;
                    oa.places.Rnd().evidence.Add(e);
                }
            }
			
			foreach (var plot in TheatrePlot.Index)
				if (plot.backstory != null)
                    plot.backstory.branches.Add(plot);
			
			// Death branches that end a plot are removed.
			foreach (var plot in TheatrePlot.Index)
				plot.branches.RemoveAll( b => b.type == "death" && b.ending);
			
			writer.Depth = 0;
			
			foreach (var run in Roster.Nodes)
			{
				var act = run as Actor;
				if (act != null && act.root is Person && act.creature != null && act.creature.monster)
                {
                    // Lives are capped by the difficulty's power cap: at Difficulty 2 the cap is
                    // 4, so power 3 keeps 3 lives. Threat uses integer division, so 25 becomes 1 +
                    // 2 = 3.
                    act.creature.lives = Math.Min(Episode.DifMaxMonsterPower, act.power);
                    var changeling = (act.creature.changeling == true);

                var creature = act.creature.handle.NewEnemy();
                var threat = 1 + creature.threat / 10;

				act.masked |= changeling;
				
				if (changeling)
					TheatrePlot.Changeling = act;
				
				
				// A changeling stays hidden as the episode's masked actor. Other monsters take the
				// first episode location without a super; if there is none, they go on the mystery
				// stack.
				var ep = Episode.New(act.creature.type, act, threat);
				
				if (ep != null)
				{
					act.lead = ep;
					if (changeling)
						ep.masked = act;
					else
					{
						var loc = ep.locations.FirstOrDefault(l => l.marker.super == null);
						if (loc == null)
							Mystery.Stack(act.creature, true);
						else
							loc.marker.Super(act.creature);
					}
				}
				}
			}
			
			// Event and motive chains pair up by index, and each pair becomes an episode named
			// after its last motive.
			TheatrePlot.InitChains();
			for (int c = 0; c < TheatrePlot.EventChains.Count; c ++)
			{
				var event_chain = TheatrePlot.EventChains[c];
				var motive_chain = TheatrePlot.MotiveChains[c];
				Episode.New(motive_chain.Last().printed_name, event_chain, motive_chain, 1);
			}

			Episode.New("infection", "patient zero|infection", 1);
			Episode.New("science report", "expedition|excavation|scholarship|experiment|invention", 1);
			Episode.New("occult report", "initiation|cult|summoning|sacrifice", 1);
			Episode.New("world report", "adventure|journey|abroad", 0);
			Episode.New("astronomy", "landing|celestial", 1);

            // Plots left without an episode, apart from deaths and marriages, are collected into a
            // local news episode.
            var untagged = TheatrePlot.Index.Where(s => s.episode == null && s.type != "death" && s.type != "marriage").ToList();
			if (untagged.Any())
                Episode.New("local news", untagged, null, 0);
			

            var used_locations = new List<Location>();
			foreach (var e in Episode.Index)
				foreach (var l in e.locations)
					used_locations.SetAdd(l);
			
			var unused_locations = new List<Location>(Stock.Locations);
			foreach (var l in used_locations)
				unused_locations.Remove(l);
			
			// A creature with no location takes a used location free of a super. Failing that, it
			// takes a fresh unused one, which gets a marker; failing both, it goes to the mystery
			// stack.
			foreach (var act in Roster.Actors)
			{
				if (act.creature != null && act.creature.at == null)
				{
					var loc = used_locations.Where(l => l.marker.super == null).Rnd();
					if (loc == null)
					{
						loc = unused_locations.Rnd();
						if (loc != null)
						{
							unused_locations.Remove(loc);
							loc.NewMarker();
						}
					}
					
					if (loc == null)
						Mystery.Stack(act.creature, true);
					else
						loc.marker.Super(act.creature);
				}
				
				if (act.death_scene != null)
					act.death_scene.desc = "Somebody was " + act.death + " here. ";
			}

				Actors.AddRange(Roster.Actors.Where(a => a.humanoid));
			// Sorted by importance, highest first: y - x orders descending.
			Actors.Sort((x,y) => y.importance - x.importance);
			
			Alive.AddRange(Roster.Actors.Where(a => !a.dead && a.humanoid));
			Alive.Sort((x,y) => y.importance - x.importance);
			
			Active.AddRange(Roster.Actors.Where(a => !a.dead));
			Active.Sort((x,y) => y.importance - x.importance);

            foreach (var loc in Markers)
                loc.InitMysteries();

			// Up to three passes over the markers, calling InitAllies, until there are more than 2
			// contacts and more than 3 retainers, or no alive non-ally is a contact candidate.
			// Each break leaves only the inner loop, so the next pass checks again and stops at
			// once.
			for (int pass = 0; pass < 3; pass ++)
			foreach (var loc in Markers)
			{
				if (Contacts.Count > 2 && Retainers.Count > 3)
					break;
				
				if (!Alive.Any(a => !a.ally && a.cnd_contact))
					break;
				
				loc.InitAllies(pass == 0);
			}

            // Relationships are chosen in three rounds with looser filters. The first allows only
            // two-avatar ones with no disables, the second any two-avatar one, the third any. Each
            // pick removes the relationships it disables from the pool, so a contact can gain one
            // per round.
            var relas = new List<Actor.Relationship>();
            var fracs = Relationships.Clone();
            foreach (var ctc in Contacts)
            {
                var fr = fracs.Where(c => (c.actor == ctc) && c.avb != null && !c.disables.Any()).Rnd();
                if (fr != null)
                {
                    relas.Add(fr);
                    fracs.RemoveAll(fr.does_disable);
                }
            }

                foreach (var ctc in Contacts)
			{
                    var fr = fracs.Where(c => c.actor == ctc && c.avb != null).Rnd();
								if (fr != null)
								{
                        relas.Add(fr);
                        fracs.RemoveAll(fr.does_disable);
                    }
                }
            foreach (var ctc in Contacts)
            {
                var fr = fracs.Where(c => c.actor == ctc).Rnd();
                if (fr != null)
            {
                    relas.Add(fr);
                    fracs.RemoveAll(fr.does_disable);
                }
            }

            foreach (var fr in relas)
			{

				// A single-avatar relationship always sets the first relation; a two-avatar one
				// sets it only when Rand.Chance(3) succeeds, and the second is always set.
				if (fr.avb == null || Rand.Chance(3))
                    fr.actor.relations.Set(fr.ava, fr.rla);
				
					if (fr.avb != null)
                    fr.actor.relations.Set(fr.avb, fr.rlb);
            }

            // Contacts left without any relation stop being friendly, which drops them from
            // Contacts.
            Contacts.Where(tst => !tst.relations.Any()).Run(tst => { tst.friendly = false; });

			// Every marked location starts on the stack before the grid is filled.
			LocStack = Markers.Select(t => t.at).ToList();
			
			NextLocations();
			
			// Tops the grid up to 7 - Difficulty locations, each with a barrier: at Difficulty 1
			// with 4 placed, 2 more are added.
			for (int total = 7 - Difficulty, missing = total - Locations.Count; missing > 0; missing --)
			{
				var choice = LocStack.Rnd();
				if (choice != null)
				{
					LocStack.Remove(choice);
					AddLocation(choice);
					Library.Barrier.New(choice, Rand.Rnd(0,2));
				}
			}

            TheatrePlot.Force = true;
            Breakup = Episode.BreakupStrings;
            TheatrePlot.Force = false;

			// Keyed by location name; Dictionary.Add throws ArgumentException on a repeated name.
			foreach (var loc in AllLocations)
				Districts.Add(loc.name, loc);
			
			// Actors per lemonade tag. A faction's strength counts 1 plus power for each tagged
			// actor: powers 2 and 3 give 3 + 4 = 7.
			Tagged = Library.Script.LemonadeFlags.Compendium(Select);
			Factions = Tagged.Keys.Compendium(t => Tagged[t].Sum(a => 1 + a.power));
			
			Gangs = Library.Mythos.Roles(Scenario.Default("gangs", "gang+encounter")).Compendium(t => { return t.DetailAsInt("power", 0); });
			Gangs.Keys.Run(g => 
			{
				// Tags listed under a gang's "actor" detail are read through Tagged's indexer,
				// which throws KeyNotFoundException for a tag it lacks. Unknown district names are
				// skipped.
				g.DetailAsStrings("actor").Run(t => { Tagged[t].Run(a => { a.gangs.SetAdd(g); }); });
				g.DetailAsStrings("home").Run(t => { var district = Districts.Get(t); if (district != null) district.gangs_home.Add(g); });
				g.DetailAsStrings("locations").Run(t => { var district = Districts.Get(t); if (district != null) district.gangs.Add(g); });
			});
			
			
			SpecialOffers();
			
            // A campaign starts its own script. Otherwise, at higher difficulty or in a skirmish,
            // only the global event pool is tried.
            if (Campaign != null)
            {
                Library.Script.StartScript(Campaign);
            }
            else if (Difficulty > 0 || Skirmishing)
			{
				StartScript(false, false, false, true);
			}
			
			var lst = new List<string>();
			
			var deaths = Actors.Count(a => a.dead && !a.missing);
			var missings = Actors.Count(a => a.missing);
			
			// Deaths and disappearances make the headline only when there is more than one of each
			// kind.
			if (deaths > 1 || missings > 1)
			{
				var message = new List<string>();
				if (deaths > 1)
					message.Add(deaths + " mysterious deaths");

				if (missings > 1)
					message.Add(missings + " missing people");
				
				lst.Add("Today, " + message.ToListing(", ", ", ") + "!");
			}
			
			var cool = Locations.Select(m => m.marker).Where(m => m.paranormal != null).Rnd();
			
			if (cool != null)
				lst.Add(cool.Parse(cool.paranormal).Capitalize() + "!");
			
			lst.Add(Sentence.Parse("Just another [$foggy|misty|dark|crisp|cold] morning in the town..."));
			
			lst.Add("");
			lst.Add("Your office awaits, your reporters ready to investigate!");
			lst.Add("");
			lst.Add("Click to continue...");
			
			if (lst.Any())
			{
				if (Skirmishing)
					GUI.Message.header = Skirmish.title.CapitalizeAll() + "!";
				else
					GUI.Message.header = "Extra! Extra!";
				
				// Shows the opening message and darkens the room until the player continues.
				GUI.Message.lines = lst;
				GUI.Message.hide = false;
				light = false;
				RoomBase.blackout = true;
				
				if (!Audio.MusicPlaying)
					Audio.Play("2", true);
			}
		}
		
		/// <summary>
		/// Built fresh on each read from the current contacts' relationships.
		/// </summary>
		static public IList<Actor.Relationship> Relationships
		{
			get
			{
				var rels = new List<Actor.Relationship>();
				Contacts.Run(c => { rels.AddRange(c.relationships); });
				return rels;
			}
		}
		
		/// <summary>
		/// Total power of all roster actors carrying the tag; 0 when none do.
		/// </summary>
		static public int TagPower(string tag)
		{
			var lst = Roster.Actors.Where(a => a.tags.Contains(tag)).ToList();
			if (lst.Any())
				return lst.Sum(a => a.power);
			return 0;
		}
		
		static public Dictionary<string, int> Influence { get { return Library.Script.LemonadeFlags.Compendium(s => TagPower(s)); } }
		
		/// <summary>
		/// Contacts are friendly living actors, Retainers are allies who are not friendly, and
		/// Allies are both.
		/// </summary>
		static public IList<Actor> Contacts { get { return Alive.Where(a => a.friendly).ToList(); } }
		static public IList<Actor> Retainers { get { return Alive.Where(a => a.ally && !a.friendly).ToList(); } }
		static public IList<Actor> Allies { get { return Alive.Where(a => a.ally).ToList(); } }
		
		static public IList<Equipment> PresentEquipment { get { return Equipment.Index.Concat(Equipment.Artefacts).Where(e => e.present).ToList(); } }
		static public IList<Equipment> AvailableEquipment { get { return Equipment.Index.Concat(Equipment.Artefacts).Where(e => e.available).ToList(); } }
		
		static public IList<Evidence> DeathSites { get { return Roster.Actors.Select(a => a.death_scene).NotNull().ToList(); } }
		
		
		/// <summary>
		/// Needs at least three creatures not used before. It returns a sample of one chosen
		/// creature, samples of two others of different types, then the chosen creature's handle.
		/// With fewer than two left after removing its type, the list is shorter than four and
		/// TripletBegin rejects it.
		/// </summary>
		static internal List<IEncounter> TripletSamples()
		{
			var options = Creature.Index.Where(t => !TripletHistory.Contains(t.handle)).ToList();
			if (options.Count >= 3)
			{
				var choice = options.Rnd();
				if (choice != null)
				{
					var res = new List<IEncounter>{choice.actor.MonsterSample()};

					options.RemoveAll(c => c.type == choice.type);
					
					res.AddRange(Rand.RndCount(options, 2).Select(c => c.actor.MonsterSample()));
					res.Add(choice.handle);
					return res;
				}
			}
			return null;
		}
		
		static internal List<IEncounter> TripletSite()
		{
            var options = DeathSites.Where(s => !s.Known && !TripletHistory.Contains(s)).ToList();

			if (options.Select(c => c.solve.cause_of_death).Distinct().ToList().Count >= 3)
			{
				var choice = options.Where(c => c.solve.cause_of_death != "sickness").Rnd();
				
				if (choice != null)
				{
					var res = new List<IEncounter>{choice.solve};
					
					options.RemoveAll(c => c.solve.cause_of_death == choice.solve.cause_of_death);
					
					var other = options.Rnd();
					res.Add(other.solve);
					
					options.RemoveAll(c => c.solve.cause_of_death == other.solve.cause_of_death);
					
					other = options.Rnd();
					res.Add(other.solve);
					
					res.Add(choice);
					return res;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Needs unknown death sites with at least three distinct causes, and the chosen site must
		/// not be sickness. The result is the chosen site, two others with a different cause and
		/// description, then the chosen site's solution.
		/// </summary>
		static internal List<IEncounter> TripletSites()
		{
            var options = DeathSites.Where(s => !s.Known && !TripletHistory.Contains(s)).ToList();

			if (options.Select(c => c.solve.cause_of_death).Distinct().ToList().Count >= 3)
			{
				var choice = options.Where(c => c.solve.cause_of_death != "sickness").Rnd();
				
				if (choice != null)
				{
					var res = new List<IEncounter>{choice};
					
					options.RemoveAll(c => c.solve.cause_of_death == choice.solve.cause_of_death || c.desc == choice.desc);
                    res.AddRange(Rand.RndCount(options, 2));

					res.Add(choice.solve);
					return res;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// DelayedRT is counted by UpdateDelayedRT calls, and Delayed by game ticks in Progress.
		/// </summary>
		static internal List<delayed> DelayedRT = new List<delayed>();
		static internal List<Delayed> Delayed = new List<Delayed>();
		
		static internal void UpdateDelayedRT()
		{
			UpdateDelayed(DelayedRT);
		}
		
		/// <summary>
		/// A queued real-time callback; valid only while its timeout is still above zero.
		/// </summary>
		internal class delayed
		{
			public bool valid { get { return timeout > 0; } }
			public Action<object> act;
			public object obj;
			public int timeout;
			public bool insleep;
		}

        /// <summary>
        /// Counts every entry down, then runs at most one entry that reached zero, the first in the
        /// list. Two entries that hit zero together run on consecutive calls, because the second
        /// stays at zero.
        /// </summary>
        static private void UpdateDelayed(List<delayed> Delayed)
        {
            Delayed.Run(d =>
            {
                if (d.valid)
                    d.timeout--;
            });

            var pick = Delayed.FirstOrDefault(d => d.timeout == 0);
            if (pick != null)
            {
                Delayed.Remove(pick);
                pick.act(pick.obj);
            }
        }

        /// <summary>
        /// Same scheme for game-time actions: one expired action runs per update, and an action
        /// queued with 0 runs on the next update.
        /// </summary>
        static internal void UpdateDelayed()
        {
            Delayed.Run(d => { if (d.to > 0) d.to --; });
            
			var pick = Delayed.FirstOrDefault(d => d.to == 0);
			if (pick != null)
			{
				Delayed.Remove(pick);
				pick.Execute();
			}
		}
		
		static internal void DelayRT(int to, Action<object> act, object obj = null)
		{
			DelayedRT.Add(new delayed{act = act, obj = obj, timeout = to});
		}
		
		static internal void Delay(int to, string c, object o = null, object p = null, string s = null)
		{
			Delayed.Add(new Delayed(c, o, p, s){to = to});
		}
		
		/// <summary>
		/// A null client filter gives an empty list.
		/// </summary>
		static internal List<Actor> Clients(string clientelle)
		{
			if (clientelle == null)
				return new List<Actor>();
			
			return Alive.Where(c => c.Is(clientelle)).ToList();
		}
		
		/// <summary>
		/// Roster actors carrying at least one of the tags.
		/// </summary>
		static internal List<Actor> Select(string tags)
		{
			var flg = tags.MakeFlags();
			return Roster.Actors.Where(a => a.tags.Any(flg.Contains)).ToList();
		}
		
		/// <summary>
		/// Recorded only in the Steam build; the stats are stored right away.
		/// </summary>
		static internal void Achievement(string ach)
		{
			if (ach != null)
			if (Engine.Program.IsSteam)
			{
				Steamworks.SteamUserStats.SetAchievement(ach);
				Steamworks.SteamUserStats.StoreStats();
			}
		}
		
		/// <summary>
		/// Installs the factories Global uses: plots become sheets, persons become actors, and
		/// anything else becomes a plain node.
		/// </summary>
		static internal void Link()
		{
            Global.Overrider = Scenario.Overrider;

            Global.NewNode = root =>
                {
                    if (root is TheatrePlot)
                        return new Sheet(root as TheatrePlot);
                    else
                        if (root is Person)
                        return new Actor(root as Role);
                    else
                        return new Node();
                };

            Global.NewCard = node => new InfoCard(node as Node);

            Global.NewSheet = () => new FactSheet();

            Global.NewType = Mythos.NewType;
            Global.NewRole = Mythos.NewRole;
		}

		static internal void InitSimulation()
		{
			// Revealing a sentence makes its nodes known and unblocked, and lets its actors be
			// followed. Its actors point to the sentence's plot. The parent fact becomes known
			// once every child is known.
			Sentence.RevealSentence = sen =>
			{
                var sn = sen.Collect().Select(r => r.node as Node).ToList();
                foreach(var s in sn)
                {
                    s.Known = true;
                    s.blocking = false;
                    var ac = s as Actor;
                    if (ac != null)
                        ac.no_follow = false;
                }
                if (sen.plot != null)
                    foreach (var s in sn.OfType<Actor>())
                        s.pic0 = sen.plot as TheatrePlot;

                if (sen.parent_fact != null)
                {
                    var par = sen.parent_fact as Sentence;
                    if (!par.Known)
                    {
                        if (par.children.All(ch => ch.Known))
                            par.Known = true;
                    }
                }
			};
			// While paused it is always dark; otherwise it is dark when light is off, the room is
			// blacked out or the lamp is off.
			Core.Darkness = () => !Engine.FrameworkForm.pause ? !light || RoomBase.blackout || !RoomBase.lamp : true;
        }

		static internal List<Location> sortloc = new List<Location>();

		static internal Dictionary<string, Location> Districts = new Dictionary<string, Location>();
		
		static internal Room[] rooms = new Room[6];
		
		static internal Location[,] Grid = new Location[3,3];
		static internal List<Location> LocStack = new List<Location>();
		static internal Roster Roster = new Roster();

        static public bool light = true;

        static private bool did_init = false;

        static private bool nextchap;

        static private string savegame;

        static private int next_idle = 0;

        /// <summary>
        /// Ticks left during which Progress skips avatar actions, delayed actions and case checks.
        /// </summary>
        static private int noevent = 0;

        static private int lastevent;
        /// <summary>
        /// next_idle pauses chatter between scenes. An avatar's idle_to grows by chance until it
        /// passes 20, which makes the avatar eligible. In fast time only this counting happens.
        /// </summary>
        static internal void Idle()
		{
			if (next_idle > 0)
			{
				next_idle --;
				return;
			}
			
			var list = new List<Avatar>();
			foreach (var ava in Stock.Avatars)
			if (ava.available && ava.idle != null)
			if (ava.idle.list.Count > 0)
			{
				if (ava.idle_to > 20)
					list.Add(ava);
				else
				if (Rand.Chance(1))
					ava.idle_to ++;
			}
			
			if (fasttime)
				return;
			
			var cnt = list.Count;
			
			if (cnt > 0)
			{
				var choice = Rand.Rnd(list);
				var busiest = choice;
				list.Remove(choice);
				
				var activity = choice.idle.Get();
				
				// Flattery needs a female avatar among the other eligible ones and results in one
				// exchange plus a short 10 to 20 tick pause.
				if (activity == "flatter")
				{
					foreach (var i in Stock.Avatars)
						if (!i.female)
							list.Remove(i);
					
					if (list.Count > 0)
					{
						var flatter = Rand.Rnd(list);
						choice.Speak(choice.Idle(activity, flatter), false);
						
						var stop = true;
						flatter.Speak(flatter.IdleReact(activity, choice, ref stop), false);
						flatter.message_delay = 1;
						next_idle = Rand.Rnd(10,20);
					}
					return;
				}
			
				// An activity equal to the avatar's last one does nothing, so the same break is
				// not repeated.
				if (activity != choice.last_idle)
				{
					var dialogue = choice.Idle(activity);
					
					choice.busy_speak = "I'm back!";
					
					if (cnt > 1)
						dialogue += Sentence.Parse(" Anyone [$care to join|wanna come along|care to tag along]?");
					
					choice.Speak(dialogue, false);
					
					choice.idle_to = 0;
					choice.last_idle = activity;
					
					var delay = 1;
					if (cnt > 1)
					{
						var stop = true;
						foreach (var ava in list)
							if (ava.idle.list.Contains(activity))
							if (Rand.Chance(1))
						{
								var react = ava.IdleReact(activity, choice, ref stop);
								// Each joiner raises the starter's busy time and copies it. With
								// 10 and rolls of 3 then 2, the first joiner gets 13 and the
								// second 15, so later joiners stay busier.
								ava.busy = choice.busy += Rand.Rnd(0,5);
								ava.busy_report = "taking a break";
								if (ava.busy > busiest.busy)
									busiest = ava;

							ava.busy_speak = Sentence.Parse("[$I'm back|Hey boss|I am here|This was a good one|Feel all better now|I see the house is still standing|Back in the house|Hi boss]!");
							ava.last_idle = activity;
							ava.idle_to = 0;
							ava.Speak(react, false);
							ava.speaksto = choice.speaksto;
							ava.message_delay = delay;
							
							delay ++;
							}
						
						// If nobody joins, a random remaining avatar declines, with wording that
						// depends on whether it likes the activity.
						if (delay == 1)
						{
							var rev = Rand.Rnd(list);
							if (rev.idle.list.Contains(activity))
								rev.Speak(Sentence.Parse("[$All busy at the moment *|Maybe later *|Maybe next time *|I would, *, but I'm all tied up]...", choice.name), false);
							else
								rev.Speak(Sentence.Parse("[$Not for me, *|Thanks but nah, *|Nah that's not my thing, *]...", choice.name), false);
 							rev.speaksto = choice.speaksto;
							rev.message_delay = delay;
						}
					}
					
					busiest.busy_break = true;
					next_idle = Rand.Rnd(120,180);
				}
			}
		}
        /// <summary>
        /// Writes sentences in three passes: story, shady, clues. Known sentences are used, and
        /// unknown ones too when pron is set; ignored ones appear only when full is set. Unless fa
        /// is set, a sentence whose parent fact is known is skipped, and one with children is
        /// copied and narrowed to the actor. Each is capitalized and ends in ". ".
        /// </summary>
        static internal string Writeup(List<Sentence> f, Grammar gr, bool full = true, Actor act = null, bool pron = false, bool fa = false)
        {
            var all = full;
            var pronom = pron;
            string briefing = "";
            foreach (var phase in "story,shady,clues".MakeFlags())
            {
                foreach (var fr in f.Where(fr => fr.flags.Contains(phase) &&
                    (pronom || fr.Known) && (all || !fr.ignore)))
                {
                    var sen = fr;
                    if (!fa)
                    {
                        if (fr.parent_fact != null && fr.parent_fact.Known)
                            continue;
                        else
                            if (act != null && fr.children.Any())
                        {
                            sen = new Sentence(fr);
                            sen.SingleOut(act.root as Role);
                        }
                    }
                    briefing += sen.Render(gr).Capitalize() + ". ";
                }
            }
            return briefing;

        }

        static internal string Writeup(List<Sentence> f, bool full, Actor act = null, bool pron = false, bool fa = false)
        {
            var gr = NewGrammar(act);
            return Writeup(f, gr, full, act, pron, fa);
        }

        /// <summary>
        /// fa is set, so a single fact is written even when its parent is known; the trailing space
        /// is trimmed.
        /// </summary>
        static internal string Brief(Sentence f, Actor act = null)
        {
            var res = Writeup(new List<Sentence>() { f }, true, act, false, true);
            return res.TrimEnd();
        }

        static public Grammar NewBriefing()
        {
            return new Grammar() { no_titles = true, pronoun = "short name", shortname= "short name"};
        }
        
        /// <summary>
        /// Uses initials without titles; with an actor given, both he and she are set to the
        /// actor's metaroot id.
        /// </summary>
        static public Grammar NewGrammar(Actor act = null)
        {
        var gr = new Grammar();
        gr.no_titles = true;
        gr.shortname = "initials";

            if (act != null){
            gr.he = act.metaroot.id;
            gr.she = act.metaroot.id;
            }

            return gr;
        }
	}
}
