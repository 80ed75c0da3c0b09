/*
 * Groups theatre plot events into episodes, decides which episodes are solved or in play, and runs
 * the issue cycle that turns gathered rewards into location income and score. Episodes come from
 * the New overloads, which collect plots through AddStory and register them in the static Index
 * through Verify. Stalling, Act and their wrappers choose the episodes in play, and Stories, Facts
 * and the actor lists read sentences from those episodes' plots. While episodes are played,
 * results pile up in static counters. PrintIssue copies those counters into an Issue, runs Reward,
 * then gives every counter a fresh instance, so it must run after episodes are marked saved. Check
 * marks solved episodes done, one per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Drama;
using Environment;
using Adventure;
using Library;
namespace Game
{
	public class Episode
	{
		public List<TheatrePlot> story = new List<TheatrePlot>();
		public List<Actor> actors = new List<Actor>();
		public List<Location> locations = new List<Location>();
		public List<Episode> backstory = new List<Episode>();
		public List<Episode> futures = new List<Episode>();
		public string type;
		public string name;
		public static bool DifBotchStealth=false;
		public static bool DifBotchPhoto=false;
		public static int DifBurglary=0;
		public static bool DifIssue=false;
		public static int DifMaxMonsterPower=0;
		public static int DifMutateOffset=0;
		public static int DifMutatePower=0;
		public static int DifDamages=0;
		/// <summary>
		/// Check sets done, Stalling and CurrentIssue read saved, and PrintIssue sets printed.
		/// </summary>
		public bool done;
		public bool saved;
		public bool printed;
		public bool hoax;
		public int level;
		public Actor lead;
		public Actor masked;
		/// <summary>
		/// Set only by the third New overload; when it is set, solved and Check use it in place of
		/// story.
		/// </summary>
		public List<TheatrePlot> chain;
		/// <summary>
		/// Counts issues printed so far, so it is already 1 when Reward runs for the first issue.
		/// </summary>
		public static int Level {get{return Issues.Count;}}
		/// <summary>
		/// Built by PrintIssue from the static counters; its lists and xp map are the same objects
		/// the statics held, which stay with the issue once PrintIssue replaces the statics.
		/// </summary>
		public class Issue {
			public List<Episode> stories;
			public Dictionary<string, int> xp;
			public int cash;
			public int spent;
			public Dictionary<string, string> rewards=new Dictionary<string,string>();
			internal List<Flask> flasks;
			public List<IEncounter> wins;
			public List<IEncounter> defeats;
			public List<Evidence> items;
			public List<Evidence> places;
			public List<Actor> followed;
			public List<Actor> interviewed;
			public List<Photo> photos;
			public List<Forensic> forensics;
			/// <summary>
			/// Dictionary.Add throws on a repeated key, so each label may be added only once per
			/// issue; xp is the issue's XP map, so the credit is later paid out by Reward.
			/// </summary>
			void Add(string e, int c, string x, int cxp)
			{
				rewards.Add(e.CapitalizeAll()+" x "+c, x.CapitalizeAll()+" x "+cxp);
				xp.Set(x, xp.Get(x)+cxp);
			}
			internal void Rewards()
			{
				rPhotos();
				Photo.Index.Clear();
			}
			/// <summary>
			/// Example: photos with police 2, 0 and 1 give POL 3 from 2 photos, so the label ends
			/// in "x 2" and "police station" gains 3 xp.
			/// </summary>
			void rPhotos()
			{
				if (photos.Any())
				{
					var POL=photos.Sum(p=>p.police);
					var OCC=photos.Sum(p=>p.occult);
					if (POL>0) Add("Suspect photos", photos.Count(p=>p.police>0), "police station", POL);
					if (OCC>0) Add("Occult photos", photos.Count(p=>p.occult>0), "occultist society", OCC);
				}
			}
		}
		/// <summary>
		/// Example: two saved, unprinted episodes and Active returning 3 gives 2+1&gt;=3, so true.
		/// </summary>
		public static bool Stalled {get{return CurrentIssue.Count+1>=Active.Count;}}
		public static List<string> Briefing { get { return Index.Select(e=>e+":"+e.briefing).ToList(); }}
		public int order {get {return causes.Count;}}
		/// <summary>
		/// Example: level 2, one outside cause and four plots give 1+22+3+4=30.
		/// </summary>
		public int score {get {return 1+level*11+causes.Count*3+story.Count;}}
		/// <summary>
		/// Counts only plots owned by this episode, since Verify may add causes owned by other
		/// episodes. With score 30, a reward stat of 2 adds 2*30/2=30, and the plot's location type
		/// gains 60.
		/// </summary>
		public Dictionary<string, int> rewards { get {
			Dictionary<string, int> res=new Dictionary<string,int>();
			foreach (var s in story.Where(s=>s.episode==this))
			{
				foreach (var c in s.element_type.Detail("rewards").MakeIntStats(','))
				{
					res.Set(c.Key, res.Get(c.Key)+c.Value*score/2);
				}
				if (s.at!=null) res.Set(s.at.type, res.Get(s.at.type)+score*2);
			}
			return res;
		}}
		public List<TheatrePlot> tail {get {return null;}}
		public List<Sentence> facts {get {
			List<Sentence> res=new List<Sentence>();
			foreach (var st in story)
			{
				foreach (var f in st.factsheet.AllData) res.SetAdd(f as Sentence);
			}
			return res;}}
		public List<Sentence> locks {get {return facts.Where(k=>k.locked).ToList();}}
		public List<Sentence> keys {get {return facts.Where(k=>k.key).ToList();}}
		public string briefing {get {return keys.Select(k=>k+"").ToListing(",",",");}}
		/// <summary>
		/// A fact counts when it has no plot or when its plot belongs to this episode.
		/// </summary>
		public bool Known {get{return facts.Any(f=>f.Known && (f.plot==null || (f.plot as TheatrePlot).episode==this));}}
		public List<Evidence> evidence { get {
			var res=new List<Evidence>();
			foreach (var s in story)
			{
				res.SetAdd(s.evidence);
			}
			return res;
		}}
		/// <summary>
		/// When any evidence has a solve, at least min(2, that count) pieces must be solved, or
		/// none while skirmishing. For example, five solvable pieces need two solved. Episodes with
		/// no solvable evidence pass.
		/// </summary>
		public bool evidence_solved {get {
				var ss=evidence.Count(e=>e.solve!=null);
				if (ss>0)
				{
					ss=Math.Min(World.Skirmishing?0:2, ss);
					return evidence.Count(e=>e.solved)>=ss;
				}
				return true;
		}}
		/// <summary>
		/// A done episode stays solved. Otherwise the evidence threshold must hold and every plot
		/// in chain, or in story when chain is null, must be connected.
		/// </summary>
		public bool solved {get {
			if (!done)
			{
				if (evidence_solved) return (chain??story).All(s=>s.connected);
				return false;
			}
			return true;
		}}
		/// <summary>
		/// Locked while any backstory episode is unsolved; an empty backstory never locks.
		/// </summary>
		public bool locked {get {return !backstory.All(s=>s.solved);}}
		/// <summary>
		/// Distinct non-null causes of the plots that lie outside the story itself; order and score
		/// use its count.
		/// </summary>
		public List<TheatrePlot> causes {get{return story.Select(s=>s.cause).Distinct().Where(c=>c!=null && !story.Contains(c)).ToList();}}
		public List<Actor> alive {get{return actors.Where(a=>!a.dead && a.humanoid).ToList();}}
		public List<Sheet> sheets {get{return story.Where(s=>s.node is Sheet).Select(s=>s.node as Sheet).ToList();}}
		/// <summary>
		/// Null when no Sheet node in the story is known.
		/// </summary>
		public Sheet sheet {get{return sheets.LastOrDefault(s=>s.Known);}}
		public Episode() {}
		public Episode(string typ) {name=type=typ;}
		public override string ToString () {return score+"|"+order+"|"+level+"|"+type;}
		#region NEW_ISSUE
		/// <summary>
		/// Filled only by Verify, which keeps out episodes whose story is empty.
		/// </summary>
		public static List<Episode> Index = new List<Episode>();
		public static List<Issue> Issues = new List<Issue>();
		internal static List<Flask> Flasks = new List<Flask>();
		public static Dictionary<string, int> XP = new Dictionary<string, int>();
		/// <summary>
		/// Sums every episode's rewards on each read; Reward pays through the plots' scored flags
		/// instead.
		/// </summary>
		public static Dictionary<string, int> Gross { get {
			Dictionary<string, int> res=new Dictionary<string,int>();
			foreach (var p in Index)
			{
				foreach (var r in p.rewards)
				{
					res.Set(r.Key, res.Get(r.Key)+r.Value);
				}
			}
			return res;
		}}
		public static int Cash=0;
		public static int Spent=0;
		public static int Bounty {get { return Creature.Index.Sum(c=>c.threat*25);}}
		public static List<IEncounter> Wins = new List<IEncounter>();
		public static List<IEncounter> Defeats = new List<IEncounter>();
		public static List<Evidence> Items = new List<Evidence>();
		public static List<Evidence> Places = new List<Evidence>();
		public static List<Actor> Followed = new List<Actor>();
		public static List<Actor> Interviewed = new List<Actor>();
		public static List<Photo> Photos = new List<Photo>();
		public static List<Forensic> Forensics = new List<Forensic>();
		/// <summary>
		/// Reads Issues.Last, so PrintIssue adds the issue first. Each plot pays once across issues
		/// thanks to scored. Gain writes to XP, which is still the issue's xp map at this point, so
		/// these gains are paid out by the loop below.
		/// </summary>
		public static void Reward()
		{
			var K=Issues.Last();
			foreach (var cluster in K.stories)
			{
				foreach (var p in cluster.story)
				{
					if (!p.scored)
					{
						p.scored=true;
						foreach (var r in p.element_type.Detail("rewards").MakeIntStats(','))
						{
							Gain(r.Key, r.Value*cluster.score/2);
						}
						if (p.at!=null) Gain(p.at.type, cluster.score*2);
					}
				}
			}
			foreach (var x in K.xp)
			{
				var lx=Stock.Locations.FirstOrDefault(l=>l.type==x.Key);
				if (lx!=null)
				{
					// Damage cuts the payout by percent: 200 xp at a location with 25 damages pays
					// 150.
					int di=100-lx.damages;
					int t=x.Value*di/100;
					if (World.Skirmishing)
					{
						World.Earn(t);
					}
					else
					{
						lx._boon+=t;
						lx.business=true;
						World.CashScore+=t;
					}
				}
			}
			GUI.Reward.Print();
			// With Level already counting this issue, the first issue adds 10000; once World is
			// concluded, 100000 is added instead.
			if (!World.Concluded) World.LevelScore+=Level*10000;
			else World.LevelScore+=100000;
		}
		public static void Gain(string typ, int xp)
		{
			XP.Set(typ, XP.Get(typ)+xp);
		}
		public static void Gain(Location loc, int xp)
		{
			Gain(loc.type, xp);
		}
		public void AddStory(TheatrePlot s)
		{
			story.Add(s);
			// A plot already owned by another episode keeps that owner.
			s.episode=s.episode ?? this;
			if (s.at!=null) locations.SetAdd(s.at);
			foreach (var r in s.onstage)
			{
				if (r.node is Actor) actors.SetAdd(r.node as Actor);
			}
		}
		/// <summary>
		/// Causes with no owner are claimed and placed in front of the story. An empty story is not
		/// registered and yields null, so each New overload can return null.
		/// </summary>
		private static Episode Verify (Episode epi)
		{
			var extra=epi.causes.Where(c=>c.episode==null).ToList();
			foreach (var s in extra) s.episode=epi;
			extra.AddRange(epi.story);
			epi.story=extra;
			if (epi.story.Any())
			{
				Index.Add(epi);
				foreach (var l in epi.locations)
				{
					l.marker.episodes.SetAdd(epi);
				}
				return epi;
			}
			return null;
		}
		public static Episode New(string typ, Actor who, int l)
		{
			Episode res=new Episode(typ);
			res.lead=who;
			var ma=who.masked;
			// A masked lead only gets masked plots; in either case the lead must be on stage.
			foreach (var p in TheatrePlot.Index) if (!ma || p.masked) if (p.onstage.Any(a=>a.node==who)) res.AddStory(p);
			res.level=l;
			return Verify(res);
		}
		public static Episode New(string typ, string epis, int l)
		{
			Episode res=new Episode(typ);
			foreach (TheatrePlot p in TheatrePlot.Index)
			{
				// Takes only unowned plots whose kinds pass the test against epis.
				if (p.episode==null && p.element_type.Test(epis, "kinds")) res.AddStory(p);
			}
			res.level=l;
			return Verify(res);
		}
		public static Episode New(string typ, List<TheatrePlot> events, List<TheatrePlot> chain, int l)
		{
			Episode res=new Episode(typ);
			foreach (var p in events) res.AddStory(p);
			res.level=l;
			res.chain=chain;
			return Verify(res);
		}
		/// <summary>
		/// Candidates are sorted by ascending score. At most one done but unsaved episode comes
		/// first, then unsolved ones fill up to cm. Example with cm 3, one done and unsaved episode
		/// and four unsolved ones: that episode plus the two lowest scoring unsolved ones. Done
		/// episodes count as solved, so the two groups never overlap.
		/// </summary>
		public static List<Episode> Stalling(int cm=1)
		{
			var res=Index.Where(c=>(c.done && !c.saved) || !c.solved).ToList();
			if (res.Any())
			{
				res.Sort((x,y)=>x.score-y.score);
				var fin=res.Where(c=>c.done && !c.saved).Take(1).ToList();
				var rm=cm-fin.Count;
				if (rm>0) fin.AddRange(res.Where(c=>!c.solved).Take(rm));
				return fin;
			}
			return res;
		}
		public static int MinUnsolved {
			// LINQ Min throws on an empty sequence, so this fails once every episode is solved.
			get {return Index.Where(e=>!e.solved).Min(e=>e.level);}
		}
		public static List<Episode> Act { get {	
			var res=Index.Where(c=>!c.solved).ToList();
			if (res.Any())
			{
				// Episodes with no outside causes come first, and an episode whose causes lie in
				// another's story sorts after it; otherwise lower scores come first.
				res.Sort((x,y)=>{
					if (x.causes.Count==0 && y.causes.Count!=0) return -1;
					if (x.causes.Count!=0 && y.causes.Count==0) return 1;
					if (x.causes.Any(y.story.Contains)) return 1;
					if (y.causes.Any(x.story.Contains)) return -1;
					return x.score-y.score;
				});
			}
			return res;
		}}
		public static List<Episode> Active { get {
			return Stalling(3);
		}}
		public static List<Episode> Ready { get {
			return Stalling();
		}}
		public static List<Episode> CurrentIssue { get {
			// Saved but unprinted episodes, at most three, in Index order; PrintIssue prints
			// exactly these.
			return Index.Where(c=>c.saved && !c.printed).Take(3).ToList();
		}}
		public static List<Episode> LastIssue { get {
			if (!Issues.Any()) return null;
			return Issues.Last().stories;
		}}
		public static List<Episode> Chapter { get { return Act.Take(3).ToList(); }}
		public static bool Concluded { get { return !Act.Any(); }}
		/// <summary>
		/// Union of the stories of Active, so of at most three episodes.
		/// </summary>
		public static List<TheatrePlot> Stories { get {
			List<TheatrePlot> res=new List<TheatrePlot>();
			foreach (var c in Active)
			{
				res.SetAdd(c.story);
			}
			return res;
		}}
		public static List<Evidence> Evidence { get {
			List<Evidence> res=new List<Evidence>();
			foreach (var s in Stories)
			{
				res.SetAdd(s.evidence);
			}
			return res;
		}}
		/// <summary>
		/// Like the three lists below, this drops facts already known.
		/// </summary>
		public static List<Sentence> Keys { get {return Facts.Where(f=>f.key && !f.Known).ToList();}}
		public static List<Sentence> Locks { get {return Facts.Where(f=>f.locked && !f.Known).ToList();}}
		public static List<Sentence> Clues { get {return Facts.Where(f=>!f.key && !f.Known).ToList();}}
		public static List<Sentence> Nonlocked { get {return Facts.Where(f=>!f.locked && !f.Known).ToList();}}
		public static List<Sentence> Facts { get { 
			List<Sentence> all=new List<Sentence>();
			foreach (var s in Stories)
			{
				foreach (var f in s.factsheet.AllData)
				{
					all.SetAdd(f as Sentence);
				}
			}
			return all;
		}}
		public static List<Actor> KeyActors	{get {
			List<Actor> res=new List<Actor>();
			foreach (var f in Keys)
			{
				if (!f.Known) foreach (var r in f.Collect().Where(x=>x.node is Actor))
				{
					res.SetAdd(r.node as Actor);
				}
			}
			return res;
		}}
		public static List<Actor> ClueActors	{get {
			List<Actor> res=new List<Actor>();
			foreach (var f in Clues)
			{
				if (!f.Known) foreach (var r in f.Collect().Where(x=>x.node is Actor))
				{
					res.SetAdd(r.node as Actor);
				}
			}
			return res;
		}}
		public static List<Actor> Actors	{get {
			List<Actor> res=new List<Actor>();
			foreach (var f in Facts)
			{
				if (!f.Known) foreach (var r in f.Collect().Where(x=>x.node is Actor))
				{
					res.SetAdd(r.node as Actor);
				}
			}
			// Owners of unknown evidence also count, besides the actors named in unknown facts.
			foreach (var s in Stories) foreach (var e in s.evidence.Where(x=>!x.Known && x.owner is Actor))
			{
				res.SetAdd(e.owner as Actor);
			}
			return res;
		}}
		public static List<Sentence> AllFacts	{get {
			List<Sentence> all=new List<Sentence>();
			foreach (var s in TheatrePlot.Index as List<TheatrePlot>)
			{
				foreach (var f in s.factsheet.AllData)
				{
					all.SetAdd(f as Sentence);
				}
			}
			return all;
		}}
		public static List<Sentence> AllClues { get {return AllFacts.Where(f=>!f.key && !f.Known).ToList();}}
		public static List<Sentence> AllKeys { get {return AllFacts.Where(f=>f.key && !f.Known).ToList();}}
		public static List<Sentence> AllMask { get {return AllFacts.Where(f=>f.mask && !f.Known).ToList();}}
		public static List<Sentence> AllBlocking { get {return AllFacts.Where(f=>f.Blocking && !f.Known).ToList();}}
		#region Lethal
		/// <summary>
		/// Top-level sentences only, from every plot rather than just the active ones.
		/// </summary>
		public static List<Sentence> HeadLines { get {return AllFacts.Where(f=>f.all_flags.Contains("HEAD") && f.parent==null).ToList();}}
		/// <summary>
		/// Sorted by how many headlines name each actor, most first; the Changeling, when set, is
		/// moved to the front whatever its count.
		/// </summary>
		public static List<Actor> Protagonists { get {
			Dictionary<Actor, int> res=new Dictionary<Actor, int>();
			foreach (var hl in HeadLines)
			{
				foreach (var x in hl.Collect().Where(r=>r.node is Actor))
				{
					res.Gain(x.node as Actor, 1);
				}
			}
			var prs=res.Keys.ToList();
			prs.Sort((x,y)=>res[y]-res[x]);
			if (TheatrePlot.Changeling!=null)
			{
				prs.Remove(TheatrePlot.Changeling);
				prs.Insert(0, TheatrePlot.Changeling);
			}
			return prs;
		}}
		public static Dictionary<Actor, List<Sentence>> Breakup { get {
			Dictionary<Actor, List<Sentence>> res=new Dictionary<Actor, List<Sentence>>();
			foreach (var pro in Protagonists)
			{
				// A headline with DEATH roles goes only to those dead actors; otherwise it goes to
				// every protagonist it is about, so a headline can appear under several actors.
				res.Add(pro, HeadLines.Where(hl=>{
					var ds=hl.Collect("DEATH").Select(r=>r.node).ToList();
					if (ds.Any()) return ds.Contains(pro);
					return hl.IsAbout(pro);
			}).ToList());
			}
			return res;
		}}
		/// <summary>
		/// Leads are the Changeling and humanoids with more than one headline. A support actor
		/// joins only when it has a non-DEATH headline that the leads don't already cover.
		/// </summary>
		public static Dictionary<Actor, List<Sentence>> BreakupLead { get {
			Dictionary<Actor, List<Sentence>> res=new Dictionary<Actor, List<Sentence>>();
			List<Sentence> all=new List<Sentence>();
			foreach (var r in Breakup)
			{
				if (r.Key==TheatrePlot.Changeling || (r.Key.humanoid && r.Value.Count>1))
				{
					res.Add(r.Key, r.Value);
					all.SetAdd(r.Value);
				}
			}
			foreach (var r in BreakupSupport)
			{
				if (r.Value.Any(s=>!s.all_field_flags.Contains("DEATH") && !all.Contains(s)))
				{
					res.Add(r.Key, r.Value);
					all.SetAdd(r.Value);
				}
			}
			return res;}}
		public static Dictionary<Actor, List<Sentence>> BreakupSupport { get {
			Dictionary<Actor, List<Sentence>> res=new Dictionary<Actor, List<Sentence>>();
			foreach (var r in Breakup)
			{
				if (!r.Key.humanoid || r.Value.Count<=1) res.Add(r.Key, r.Value);
			}
			return res;
		}}
		public static Dictionary<Actor, string> BreakupStrings { get {
			Dictionary<Actor, string> res=new Dictionary<Actor, string>();
			foreach (var r in BreakupLead)
			{
				var a=r.Key;
				// The Changeling's writeup is made with a null actor.
				if (a==TheatrePlot.Changeling) a=null;
				res.Add(r.Key, World.Writeup(r.Value, true, a, true));
			}
			return res;
		}}
		#endregion
		/// <summary>
		/// Order matters. Episodes are marked printed, the counters are copied into the issue,
		/// photos are credited to its xp, and the issue is added so Reward can find it with Last.
		/// Only then are the statics replaced, leaving the old objects with the issue.
		/// </summary>
		public static void PrintIssue()
		{
			var S=CurrentIssue;
			foreach (var s in S)
			{
				s.printed=true;
			}
			Issue I=new Issue();
			I.stories=S.Clone();
			I.xp=XP;
			I.flasks=Flasks;
			I.cash=Cash;
			I.spent=Spent;
			I.wins=Wins;
			I.defeats=Defeats;
			I.items=Items;
			I.places=Places;
			I.followed=Followed;
			I.interviewed=Interviewed;
			I.photos=Photos;
			I.forensics=Forensics;
			I.Rewards();
			Issues.Add(I);
			if (!World.Skirmishing) Audio.Play("newspaper1", false);
			GUI.Report.hide=false;
			// The reward panel is shown only while skirmishing.
			GUI.Reward.hide=!World.Skirmishing;
			Reward();
			XP=new Dictionary<string, int>();
			Flasks=new List<Flask>();
			Cash=0;Spent=0;
			Wins=new List<IEncounter>();
			Defeats=new List<IEncounter>();
			Items=new List<Evidence>();
			Places=new List<Evidence>();
			Followed=new List<Actor>();
			Interviewed=new List<Actor>();
			Photos=new List<Photo>();
			Forensics=new List<Forensic>();
		}
		public static string Check ()
		{
			// Handles one episode per call and returns null when none is solved but not done.
			var e=Index.FirstOrDefault(c=>c.solved && !c.done);
			if (e!=null)
			{
				e.done=true;
				// Remaining lives turn into power: a creature with 2 lives gains 3 power and drops
				// to 0 lives.
				if (e.lead!=null && e.lead.creature!=null && e.lead.creature.lives>=0)
				{
					e.lead.creature.power+=1+e.lead.creature.lives;
					e.lead.creature.lives=0;
				}
				string res=e.name;
				foreach (var d in e.chain??e.story)
				{
					d.Solve(true);
				}
				var scr=Script.Quest(e);
				// The quest script, if any, is stopped after a delay of 15.
				if (scr!=null) World.Delay(15, "stop_script", scr);
				return res;
			}
			return null;
		}
		#endregion
	}
}
