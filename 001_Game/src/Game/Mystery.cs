/*
 * Tracks the investigation at one location (`at`): the actors involved, the supernatural cause,
 * the phenomena and evidence sites, an optional parade, and the leaflet built for this marker. The
 * constructor stamps the current world time and builds a first leaflet. InitMysteries gathers
 * actors and a paranormal rumour, InitPhenomena turns the supernatural type into phenomena and
 * evidence sites, and InitAllies picks one helper. InitMysteries (except on its early return),
 * InitPhenomena and the parade setter end in ReinitMysteries, which rebuilds the title, the extra
 * `at.special` marker and the leaflet text. A static SuperStack, shared by every instance, holds
 * pending supernaturals that Pop hands out in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drama;
using Library;
using Engine;
using System;
using System.Drawing;
using Engine;
using Environment;
using System.Drawing;
namespace Game
{
	public class Mystery : LocMarker
	{
		/// <summary>
		/// Shared by all instances; Stack appends or prepends, and Pop takes the first entry whose
		/// actor is not held up, so list position acts as priority.
		/// </summary>
		public static List<Supernatural> SuperStack = new List<Supernatural>();

		public List<TheatrePlot> events = new List<TheatrePlot>();

		public List<Episode> episodes = new List<Episode>();

		public DateTime time;

		public bool hoax;

		public Challenge challenge;

		public Challenge barrier;

		public int barrier_chance = 100;

		public int encounters;

		public bool surprise;

		/// <summary>
		/// -1 marks the mystery as not yet checked; ischecked reads stage &gt;= 0, and
		/// ReinitMysteries/InitLeaflet choose leaflet style and colour from it.
		/// </summary>
		public int stage = -1;

		public string known;

		public string paranormal;

		public string parareport;

		internal List<Actor> actors = new List<Actor>();

		internal List<Actor> ally = new List<Actor>();

		public List<Phenomenon> phenomena = new List<Phenomenon>();

		private Parade _parade;

		private Supernatural _super;

		public Parade parade
		{
			get
			{
				return _parade;
			}
			set
			{
				if (_parade != value)
				{
					// Clearing the parade must run before _parade is overwritten, because
					// parade_script looks up the script by the current _parade value.
					if (value == null)
					{
						at.special = null;
						stage = -1;
						if (parade_script != null && parade_script.quest == null)
						{
							parade_script.quest = Quest.Start(parade_script.quests.Rnd(), at);
							// When no quest could be started from the script's list, the script is
							// stopped.
							if (parade_script.quest == null)
							{
								Script.StopScript(parade_script);
							}
						}
					}
					_parade = value;
					ReinitMysteries();
				}
			}
		}

		public Library.Script parade_script
		{
			get
			{
				return Script.Index.FirstOrDefault((Script s) => s.parade_at == this && s.parade == _parade);
			}
		}

		public bool ischecked
		{
			get
			{
				// Without a supernatural there is nothing to check, so the mystery counts as
				// checked.
				if (super != null)
				{
					return stage >= 0;
				}
				return true;
			}
		}

		public void Reveal(Actor actor, string rol)
		{
			// Sets known, which ReinitMysteries prefers over death or missing counts for the
			// title; the title only changes on the next ReinitMysteries call.
			known = "the " + rol + " was " + actor.name;
			actor.Known = true;
			actor.identified = true;
			actor.missing = false;
			actor.blocked = -1;
		}

		public List<Evidence> phenomena_sites => (from p in at.sites
			where p.phenomenon
			select p).ToList();

		public List<Evidence> chapter_sites => (from p in at.sites
			where Episode.Evidence.Contains(p)
			select p).ToList();

		public List<Evidence> chapter_evidence => (from p in at.evidence
			where Episode.Evidence.Contains(p)
			select p).ToList();

		public bool super_done => super == null || super.actor == null || !Episode.Actors.Contains(super.actor);

		public bool story_done
		{
			get
			{
				// All returns true on an empty list, so a chapter with no matching sites or
				// evidence counts as solved.
				if (chapter_sites.All((Evidence s) => s.solved))
				{
					return chapter_evidence.All((Evidence s) => s.solved);
				}
				return false;
			}
		}

		public bool done => super_done && story_done;

		public Supernatural super
		{
			get
			{
				return _super;
			}
			set
			{
				_super = value;
			}
		}

		public string creature => (super is Creature) ? super.stype : null;

		public int max_stage
		{
			get
			{
				if (super == null)
				{
					return 0;
				}
				if (super.stype == "zombified")
				{
					return 1;
				}
				if (super.stype == "changeling")
				{
					return 4;
				}
				return 2;
			}
		}

		public Actor challenge_enemy => enemy;

		public int max_encounter
		{
			get
			{
				// A parade caps encounters at 2; otherwise the enemy's power, else 5 plus the
				// supernatural actor's power (power 3 gives 8), else 5.
				if (parade != null)
				{
					return 2;
				}
				Actor challenge_enemy = this.challenge_enemy;
				if (challenge_enemy != null)
				{
					return challenge_enemy.power;
				}
				if (super != null && super.actor != null)
				{
					return 5 + super.actor.power;
				}
				return 5;
			}
		}

		public static bool BanishAll(Actor a)
		{
			// Removes every stack entry equal to the actor's creature and reports whether one was
			// present.
			if (SuperStack.Contains((Supernatural)a.creature))
			{
				SuperStack.RemoveAll((Supernatural c) => c == a.creature);
				return true;
			}
			return false;
		}

		public bool Banish(Actor a)
		{
			// Clears both the supernatural and the challenge when either belongs to the actor;
			// true if at least one was cleared.
			bool result = false;
			if (super != null && super.actor == a)
			{
				super = null;
				result = true;
			}
			if (challenge != null && challenge.actor == a)
			{
				challenge = null;
				result = true;
			}
			return result;
		}

		public static void Stack(Supernatural s, bool lst = true)
		{
			// Removing first keeps a single copy; lst false puts it at the front so the next Pop
			// returns it.
			SuperStack.RemoveAll((Supernatural t) => t == s);
			if (lst)
			{
				SuperStack.Add(s);
			}
			else
			{
				SuperStack.Insert(0, s);
			}
		}

		public static void Unstack(Supernatural s)
		{
			SuperStack.RemoveAll((Supernatural t) => t == s);
		}

		public static Supernatural Pop(IList<Actor> haunts = null)
		{
			// With haunts given, only a supernatural that haunts at least one listed actor
			// qualifies; returns null when nothing qualifies.
			Supernatural supernatural = ((haunts == null) ? SuperStack.FirstOrDefault((Supernatural t) => !t.actor.heldup) : SuperStack.FirstOrDefault((Supernatural t) => !t.actor.heldup && haunts.Any((Actor a) => t.Haunts(a))));
			if (supernatural != null)
			{
				SuperStack.Remove(supernatural);
				return supernatural;
			}
			return null;
		}

		public Supernatural Super(Supernatural s)
		{
			super = s;
			return s;
		}

		public Avatar avatar => Stock.Avatars.FirstOrDefault((Avatar a) => a.about == this);

		/// <summary>
		/// The first living dirty or cultist actor with minions.
		/// </summary>
		internal Actor enemy => villain.FirstOrDefault((Actor v) => v.minions > 0);

		internal Actor creature_actor
		{
			get
			{
				if (super != null)
				{
					return super.actor;
				}
				return null;
			}
		}

		public IEnumerable<Actor> missing => from a in actors
			where a.missing
			select a;

		/// <summary>
		/// Unlike missing, excludes dead actors.
		/// </summary>
		public IEnumerable<Actor> hiding => from a in alive
			where a.missing
			select a;

		public IEnumerable<Actor> alive => from a in actors
			where !a.dead
			select a;

		public IEnumerable<Actor> dead => from a in actors
			where a.dead
			select a;

		public IEnumerable<Actor> missing_dead => from a in actors
			where a.dead && a.missing
			select a;

		public IEnumerable<Actor> cultist => from a in alive
			where a.cultist
			select a;

		public IEnumerable<Actor> dirty => from a in alive
			where a.dirty
			select a;

		public IEnumerable<Actor> villain => from a in alive
			where a.dirty || a.cultist
			select a;

		public IList<Actor> crew => (from a in World.Alive
			where a.places.Contains(at)
			select a).ToList();

		public IList<Actor> runinto
		{
			get
			{
				// Without a parade, only crew flagged mayruninto; with one, its clients, or the
				// whole crew if it has none.
				if (parade == null)
				{
					return (from a in crew
						where a.mayruninto
						select a).ToList();
				}
				if (parade.clients.Any())
				{
					return parade.clients;
				}
				return crew;
			}
		}

		public int level
		{
			get
			{
				if (episodes.Any())
				{
					// Lowest episode level, or 0 with no episodes.
					return episodes.Min((Episode e) => e.level);
				}
				return 0;
			}
		}

		public string Parse(string s)
		{
			// After Sentence.Parse, strips the $, % and > markers and replaces * with the location
			// name.
			s = Sentence.Parse(s);
			s = s.Replace("$", "");
			s = s.Replace("%", "");
			s = s.Replace(">", "");
			s = s.Replace("*", at.name);
			return s;
		}

		public void AddPhenomena(List<TypeElement> lst)
		{
			// Picks up to two distinct elements, each becoming a phenomenon built from its
			// "phenomena" detail strings.
			TypeElement typeElement = lst.Rnd();
			if (typeElement != null)
			{
				phenomena.Add(new Phenomenon(this, typeElement, typeElement.DetailAsStrings("phenomena")));
				TypeElement typeElement2 = lst.Where((TypeElement t) => t != typeElement).Rnd();
				if (typeElement2 != null)
				{
					phenomena.Add(new Phenomenon(this, typeElement2, typeElement2.DetailAsStrings("phenomena")));
				}
			}
		}

		public Mystery(Location loc)
			: base(loc)
		{
			// Records creation time and builds a leaflet right away so the marker has one before
			// the Init calls.
			time = World.time;
			InitLeaflet();
		}

		public Mystery()
		{
		}

		public void InitMysteries()
		{
			string text = ((Drama.Element)at).element_type.DetailAsStrings("paranormal").Rnd();
			if (text != null)
			{
				// parareport keeps this rumour as the fallback InitPhenomena restores when no
				// phenomenon report is chosen.
				paranormal = Parse(text);
			}
			parareport = paranormal;
			// With no events and no supernatural, actors are not gathered and the leaflet is not
			// rebuilt.
			if (!events.Any() && super == null)
			{
				return;
			}
			foreach (TheatrePlot @event in events)
			{
				foreach (Role onstage in @event.onstage)
				{
					INode node = onstage.node;
					if (!(node is Actor))
					{
						continue;
					}
					// Witnesses count only in sighting events; victims and hidden roles count in
					// any event.
					if ((@event.IsType("sighting") && onstage.IsType("witness")) || onstage.IsType("victim") || onstage.IsType("hidden"))
					{
						actors.SetAdd(node as Actor);
					}
				}
			}
			foreach (Actor item in at.workplace)
			{
				actors.SetAdd(item);
			}
			foreach (Actor actor in actors)
			{
				// Dead or missing actors are marked Known.
				if (actor.dead || actor.missing)
				{
					actor.Known = true;
				}
			}
			ReinitMysteries();
		}

		public void InitAllies(bool intrig)
		{
			int count = World.Contacts.Count;
			// With more than two contacts, candidates must meet the retainer condition instead of
			// the contact condition.
			bool lim = count > 2;
			List<Actor> list = alive.Where((Actor a) => !a.ally && (lim ? a.cnd_retainer : a.cnd_contact)).ToList();
			// Prefers a candidate with intrigue; if none exists and intrig is true, no ally is
			// made.
			Actor actor = list.Where((Actor a) => a.intrigue > 0).Rnd() ?? (intrig ? null : list.Rnd());
			if (actor != null)
			{
				actor.public_role.SetAdd(actor.workplace.name + " regular");
				if (actor.cnd_friendly && !lim)
				{
					actor.friendly = true;
				}
				else
				{
					// With two contacts or fewer, a cnd_friendly actor is always friendly;
					// otherwise friendliness needs fewer than five contacts, cnd_friendly and a
					// random Chance(2).
					actor.friendly = count < 5 && actor.cnd_friendly && Engine.Rand.Chance(2);
				}
				actor.ally = true;
				actor.Known = true;
				actor.MakeSpeshul();
				if (!actor.retainer && !actor.friendly && actor.job.IsAlsoKind("civillian"))
				{
					actor.public_role.Add("informant");
				}
			}
		}

		public void InitPhenomena()
		{
			// Spookiness bonus per evidence site: 4 for phantom, 2 for zombified, 3 for other
			// types.
			int num = 0;
			if (super != null)
			{
				if (super.stype == "phantom")
				{
					num = 4;
					phenomena.Add(new Phenomenon(this, ((Drama.Element)at).element_type.DetailAsStrings("phantom"))
					{
						exterior = true
					});
					AddPhenomena(at.things);
				}
				else
				{
					if (super.stype == "zombified")
					{
						num = 2;
					}
					else
					{
						num = 3;
					}
					bool exterior;
					string text = super.Phenomenon(at, ((Drama.Element)at.fixtures.Rnd())?.type, out exterior);
					if (text != null)
					{
						phenomena.Add(new Phenomenon(this, text)
						{
							exterior = exterior
						});
					}
				}
			}
			// Drops text-less phenomena and earlier phenomenon sites so a repeated call does not
			// stack sites.
			phenomena.RemoveAll((Phenomenon p) => p.text == null);
			at.sites.RemoveAll((Evidence s) => s.phenomenon);
			paranormal = null;
			if (phenomena.Any())
			{
				// Chooses 1 to the "phenomena" stat (default 2) of the phenomena.
				int num2 = Rand.Rnd(1, Scenario.Stat("phenomena", 2));
				List<Phenomenon> list = Rand.RndCount(phenomena, num2);
				if (Scenario.Chance("phenomena", 86))
				{
					foreach (Phenomenon item in list)
					{
						Evidence evidence = EvidenceFactory.NewPhenomenon(item);
						evidence.spooky += num;
						at.sites.Add(evidence);
					}
				}
				// Report chance falls with difficulty: difficulty 3 gives 55 - 15 = 40.
				if (Scenario.Chance("phenoreport", 55 - World.Difficulty * 5))
				{
					paranormal = list.Rnd().report;
				}
			}
			// Falls back to the rumour saved by InitMysteries.
			paranormal = paranormal ?? parareport;
			ReinitMysteries();
		}

		public void ReinitMysteries(bool restore = false)
		{
			if (restore)
			{
				stage = -1;
			}
			// num counts bodies found (dead, not missing); num2 counts all missing actors, dead or
			// alive.
			int num = actors.Count((Actor a) => a.dead && !a.missing);
			int num2 = actors.Count((Actor a) => a.missing);
			name = null;
			// Title priority: revealed culprit, then deaths, then missing; 2 bodies gives "2
			// deaths ".
			if (known != null)
			{
				name = known;
			}
			else if (num > 0)
			{
				name = name + num + " deaths ";
			}
			else if (num2 > 0)
			{
				name = name + num2 + " missing ";
			}
			// A ticket parade gets a separate ticket marker; otherwise stage 0 switches this
			// leaflet to info style, and stage -1 adds an obituary marker when there are deaths.
			if (_parade != null && _parade.leaflet == "ticket")
			{
				at.special = new LocMarker(at);
				at.special.leaflet = new Leaflet(LeafletStyle.Ticket, LeafletFrame.Top);
				at.special.leaflet.clickable = at.special;
			}
			else if (stage == 0)
			{
				leaflet = new Leaflet(LeafletStyle.Info, LeafletFrame.Paper);
			}
			else if (stage == -1)
			{
				Leaflet leaflet = null;
				if (num > 0)
				{
					leaflet = new Leaflet(LeafletStyle.Obituary, LeafletFrame.Top);
				}
				if (leaflet != null)
				{
					at.special = new LocMarker(at);
					at.special.leaflet = leaflet;
					leaflet.clickable = at.special;
				}
			}
			// InitLeaflet rewrites the text, then the leaflet is made to point back at this
			// marker.
			InitLeaflet();
			leaflet.clickable = this;
		}

		public void InitLeaflet()
		{
			// A non-ticket parade styles this leaflet with the parade's ink, serif title and
			// caption instead of the death count and rumour.
			bool flag = _parade != null && _parade.leaflet != "ticket";
			rot = Rand.Rnd(-7f, 7f);
			rot2 = Rand.Rnd(5f, 12f);
			System.Drawing.Color fg = (flag ? _parade.ink : System.Drawing.Color.Black);
			leaflet.text = new FancyText(new FancyText.Line
			{
				align = FancyText.FormatC,
				fg = fg
			});
			leaflet.margin = 10;
			leaflet.text.h = 25;
			// Names with a space use Note2, single words Note3.
			System.Drawing.Font font = (at.name.Contains(" ") ? FancyText.Note2 : FancyText.Note3);
			FancyText.Line title = leaflet.text.AddLine(at.name, 50);
			title.font = (flag ? FancyText.Serif2 : font);
			title.fg = fg;
			if (flag)
			{
				FancyText.Line caption = leaflet.text.AddLine(_parade.caption, 20);
				caption.font = FancyText.Serif1B;
				caption.fg = fg;
			}
			else
			{
				if (name != null)
				{
					leaflet.text.AddLine(name, 20).font = FancyText.Note1;
				}
				if (paranormal != null)
				{
					leaflet.text.AddLine(paranormal, 40).font = FancyText.Note0;
				}
			}
			// Background colour is only reassigned before stage 1: paper tones when unchecked or
			// without a supernatural, vivid tones otherwise.
			if (stage < 1)
			{
				if (flag)
				{
					leaflet.c0 = _parade.color;
				}
				else
				{
					leaflet.c0 = ((stage < 0 || super == null) ? Rand.Rnd(Leaflet.ColPaper) : Rand.Rnd(Leaflet.ColVivid));
				}
			}
			// The extra marker gets a random tilt and position; a ticket is turned a further 90
			// degrees.
			if (at.special != null)
			{
				at.special.rot = Rand.Rnd(-7f, 7f);
				at.special.rot2 = Rand.Rnd(5f, 12f);
				at.special.x = Rand.Rnd(0, 215);
				at.special.y = Rand.Rnd(15, 240);
				Leaflet leaflet = at.special.leaflet;
				if (leaflet.style == LeafletStyle.Ticket)
				{
					at.special.rot += 90f;
					leaflet.text = new FancyText(null);
					leaflet.text.AddLine(at.name, 40).font = FancyText.Font2;
					System.Drawing.Font font2 = FancyText.SSerif1;
					if (_parade != null)
					{
						leaflet.text.AddLine(parade.name.Replace(" parade", ""), font2, leaflet.wb);
					}
				}
				else if (leaflet.style == LeafletStyle.Obituary)
				{
					leaflet.text = new FancyText(new FancyText.Line
					{
						align = FancyText.FormatC
					});
					leaflet.margin = 40;
					leaflet.text.h = 60;
					leaflet.text.AddLine("Obituary", 50).font = FancyText.Title1;
					leaflet.text.AddLine(at.name.Capitalize(), 20).font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif, 12f, System.Drawing.FontStyle.Bold);
					// Lists each dead actor that is not missing, with their job type.
					foreach (Actor d in dead)
					{
						if (!d.missing)
						{
							leaflet.text.AddLine(d.name + ", " + d.job.type, 12).font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif, 8f);
						}
					}
				}
			}
		}
	}
}
