/*
 * Builds a web of linked stories from script rules and records which actors carry roles from one
 * story to the next. Stories turns each script line into a Matrix that maps a past story template
 * to a future one. Each Matrix holds Recast entries for actors carried over, supporting actors who
 * join, and newly born roles. Stories.Fit tries enabled matrices in random order and asks
 * Matrix.Fit to place the new story on an unexpired ending in the Storyteller. Matched actors get
 * new castings chained to their earlier ones, and Progress advances the clock and counts down busy
 * times. StoryWriter points a shared Stage at one plot depth before revealing facts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Adventure;
using Game;

namespace Environment {
	public class Stories {
		public class Recast {
			public string past_cond;
			public string p_filt;
			public string futr_cond;
			public Engine.Template past_role;
			public Engine.Template futr_role;
			public bool birth;
			public bool relation;
			public bool prop;
			public int link;
			public override string ToString() {return past_role+"="+futr_role;}
			public int p_relt=-1;
			public Recast() {}
			public Recast(string p,string f) {
				var pf=p.Split(':');
				var ff=f.Split(':');
				// An empty past role leaves past_role null, and Match then accepts the latest
				// casting of any supporting actor, from any story.
				if (pf[0]!="") {
					string s=pf[0];
					relation=Stringer.Mode(ref s,'(');
					past_role=Template.Word(s);
				} futr_role=ff[0]==""?null:Template.Word(ff[0]);
				if (pf.Length>1) past_cond=Word.Syntax(pf[1]);
				if (ff.Length>1) futr_cond=Word.Syntax(ff[1]);
				// prop is set if either side is a prop; Match rejects an actor whose person flag
				// equals prop, so prop recasts only fit non-person actors.
				if (past_role!=null) prop |= past_role.Is("prop");
				if (futr_role!=null) prop |= futr_role.Is("prop");
			}
			public Recast(string f,bool b=false) {
				var ff=f.Split(':');
				futr_role=ff[0]==""?null:Template.Word(ff[0]);
				if (ff.Length>1) futr_cond=Word.Syntax(ff[1]);
				birth=b;
			}
		}
		public List<Matrix> Index=new List<Matrix>();
		public Dictionary<Word,Word> Relations=new Dictionary<Word,Word>();

		public class Matrix {
			public Template past;
			public Template future;
			public List<Recast> recast=new List<Recast>();
			public List<Recast> support=new List<Recast>();
			public List<Recast> birth=new List<Recast>();
			public bool disabled;
			public override string ToString() {return past+"="+future;}
			public Storyteller.Story Fit(Storyteller s) {
				List<Storyteller.Story> pre=s.ending.ToList();
				// Candidates are endings that have not expired and whose word matches this
				// matrix's past template.
				pre.RemoveAll(sx=>sx.Expired(s)||!sx.word.Is(past));
				// Free person actors still flagged as support; these fill the support roles below.
				var su=s.support.Where(o=>o.busy==0&&o.person).ToList();
				int times=pre.Count();
				// A matrix with no recasts fits at once and skips the search.
				bool fit = !recast.Any();
				var nst=new Storyteller.Story(future);
				if (!fit)
				for (int i=0;i<times;i++) {
					Storyteller.Story ps=pre.Rnd();
					pre.Remove(ps);
					List<Storyteller.Casting> subs=new List<Storyteller.Casting>();
					// Each recast takes the first matching free tail casting, which is then
					// removed so one actor fills one recast; if any recast finds none, this past
					// story is dropped.
					var tls=s.tail.Where(o=>o.actor.busy==0).Shuffle();
					foreach (var r in recast) {
						if (r.p_relt>=0) { var rel=subs[r.p_relt]; }
						var t=tls.FirstOrDefault(x=>x.Match(r,ps));
						if (t==null) { subs=null; break; }
						subs.Add(new Storyteller.Casting {recast=r, past=t});
						tls.Remove(t);
					}
					if (subs!=null) {
						// Castings are applied only after all recasts matched, so a failed attempt
						// leaves every actor unchanged.
						foreach (var c in subs) {
							c.past.actor.Add(nst,c.recast);
							// Taken out of the support pool so the same actor is not also used as
							// support.
							su.Remove(c.past.actor);
							if (c.recast.futr_cond!=null)
								c.past.actor.AddConstraint(Template.Word(c.recast.futr_cond));
						}
						if (past!=null) nst.backstory=ps;
						fit=true;
						break;
					}
				}
				if (fit) {
					foreach (var c in support) {
						// A support role with a condition only takes actors passing Actor.Is; with
						// no match a fresh actor is created instead.
						var sect=c.futr_cond==null?su.Rnd():su.Where(a=>a.Is(c.futr_cond)&&a.person).Rnd();
						if (sect==null) {
							nst.Add(s,c);
							continue;
						}
						su.Remove(sect);
						sect.Add(nst,c);
					}
					// Birth roles always get new actors.
					foreach (var c in birth) nst.Add(s,c);
					return nst;
				}
				return null;
			}
		}
		public bool Fit(Storyteller s,int busy=0) {
			int tm=0;
			while (tm<2) {
				// Pass tm 0 tries matrices that have a past story, pass 1 those without, so
				// continuations are preferred over fresh starts.
				var st=Index.Where(m=>!m.disabled&&((tm==0)==(m.past!=null))).ToList();
				for (int i=0,times=st.Count;i<times;i++) {
					var r=st.Rnd();
					st.Remove(r);
					Storyteller.Story n=r.Fit(s);
					if (n==null) continue;
					s.Stories.Add(n);
					n.timestamp=s.Time;
					// Busy actors are skipped by Matrix.Fit until Progress counts busy down to
					// zero.
					if (busy>0) foreach (var c in n.roles)
						c.actor.busy=busy;
					// If the new story matches a name in Once, every matrix producing that future
					// is disabled, so it occurs only once.
					foreach (var o in s.Once)
					if (r.future.Is(o)) {
						Disable(o);
						break;
					}
					return true;
				}
				tm++;
			}
			return false;
		}
		/// <summary>
		/// With no argument, every matrix is disabled.
		/// </summary>
		public void Disable(string w=null) {
			foreach (var m in Index)
			if (!m.disabled&&(w==null||m.future.Is(w))) m.disabled=true;
		}
		public void Enable(string w) {
			foreach (var m in Index)
			if (m.disabled&&m.future.Is(w)) m.disabled=false;
		}
		public Stories(string script) {
			foreach (var line in Stringer.LoadResource("Script."+script,"txt")) {
				// Each line reads "past=future" or just "future", then ';'-separated groups of
				// comma-separated role entries.
				var el=line.Trim().Replace(")","").MakeFlags(';');
				if (!el.Any()||el[0]=="") continue; //<< Invalid Script Element;
				var m=el[0].Trim().Split('=');
				Matrix mx=new Matrix();
				if (m.Length<2) mx.future=Template.Word(m[0]);
				else { mx.past=Template.Word(m[0]); mx.future=Template.Word(m[1]); }
				for (int i=1;i<el.Count;i++) {
					var ls=el[i].Trim().MakeFlags(',');
					foreach (var p in ls) {
						string q=p;
						// link becomes 1 for a '*' mark, -1 for '+', else 0; through
						// Actor.Support, 1 clears the support flag and -1 sets it.
						int link=Stringer.Mode(ref q,'*')?1:Stringer.Mode(ref q,'+')?-1:0;
						var f=q.Split('=');
						// An entry without '=' is support, "=role" is a birth, and "past=future"
						// is a recast.
						if (f.Length<2) mx.support.Add(new Recast(q){link=link});
						else if (f[0]=="") mx.birth.Add(new Recast(f[1]){link=link});
						else mx.recast.Add(new Recast(f[0],f[1]){link=link});							
					}
				}
				// A line that defines no roles adds no matrix.
				if (mx.recast.Any()||mx.support.Any()||mx.birth.Any()) Index.Add(mx);
			}
		}
	}

	public class Storyteller {
		public class Actor {
			public List<Casting> casting=new List<Casting>();
			public bool support=true;
			public bool person=true;
			public int busy;
			public List<Template> constraint=new List<Template>();
			public override string ToString() {
				if (casting.Any()) return casting.First().story.timestamp+">"+casting.ToListing(",",",")+"<"+casting.Last().story.timestamp;
				return "?";
			}
			/// <summary>
			/// A null condition always holds; otherwise each term is true when any of the actor's
			/// roles or constraints matches it.
			/// </summary>
			public bool Is(string cnd) {return cnd==null ||Word.SyntaxIs(cnd,s=>roles.Any(r=>r.Is(Template.Word(s))));}
			/// <summary>
			/// A constraint is only stored when the actor does not already satisfy it.
			/// </summary>
			public void AddConstraint(Template c) {if (!Is(c.word)) constraint.Add(c);}
			public void Support(int link) {
				if (link>0) support=false;
				else if (link<0) support=true;
			}
			/// <summary>
			/// The first casting has no links; later ones are appended and linked to the last (fut)
			/// or prepended and linked to the first.
			/// </summary>
			public Casting Add(Story s,Stories.Recast r,bool fut=true) {
				var cst=new Casting {story=s, actor=this, role=r.futr_role, recast=r};
				if (!casting.Any()) casting.Add(cst);
				else if (fut) {
					cst.past=casting.Last();
					cst.past.future=cst;
					casting.Add(cst);
				} else {
					cst.future=casting.First();
					cst.future.past=cst;
					casting.Insert(0,cst);
				}
				s.roles.Add(cst);
				Support(r.link);
				return cst;
			}
			public IEnumerable<Story> history {get{
				var h=new List<Story>();
				foreach (var c in casting) h.Add(c.story);
				return h;
			}}
			public IEnumerable<Template> roles {get{
				var h=new HashSet<Template>();
				foreach (var c in constraint) h.Add(c);
				foreach (var c in casting) h.Add(c.role);
				return h;
			}}
			public Dictionary<Template,int> stats {get{
				var h=new Dictionary<Template,int>();
				foreach (var c in casting)
					if (h.ContainsKey(c.role)) h[c.role]++;
					else h.Add(c.role,1);
				return h;
			}}
		}

		public class Casting {
			public Story story;
			public Stories.Recast recast;
			public Casting future;
			public Casting past;
			public Actor actor;
			public Template role;
			public override string ToString() {return ""+role;}
			public bool Match(Stories.Recast r,Story s) {
				if (r.past_role!=null && s!=story) return false;
				// Recasts without a past role only take actors still flagged as support.
				if (r.past_role==null && !actor.support) return false;
				if (r.prop==actor.person) return false;
				if (!role.Is(r.past_role)) return false;
				if (!actor.Is(r.past_cond)) return false;
				if (!actor.Is(r.p_filt)) return false;
				return true;
			}
		}
		public class Story {
			public Template word;
			public List<Casting> roles=new List<Casting>();
			public int timestamp;
			public int expire;
			public Story backstory;
			public Story(Template w=null) {word=w;}
			public override string ToString() {return timestamp+":"+word+"["+roles.Count+"]";}
			/// <summary>
			/// True only when every role continues from an earlier casting; beginning lists stories
			/// where some role does not.
			/// </summary>
			public bool nopast {get {return roles.All(r=>r.past!=null);}}
			public bool nofuture {get {return roles.All(r=>r.future!=null);}}
			/// <summary>
			/// An expire of 0 never expires; with timestamp 5 and expire 3 the story is expired
			/// from Time 8.
			/// </summary>
			public bool Expired(Storyteller s) {return expire>0 && s.Time>=timestamp+expire;}
			public Casting Add(Storyteller s,Stories.Recast r) {return Add(s,r.futr_role,r);}
			public Casting Add(Storyteller s,Template w,Stories.Recast rc=null) {
				// Every call creates a new actor; it counts as a person unless the role is a prop.
				var cst=new Casting {story=this, actor=s.NewActor(), role=w, recast=rc};
				roles.Add(cst);
				cst.actor.casting.Add(cst);
				cst.actor.person=!w.Is("prop");
				if (rc!=null) cst.actor.Support(rc.link);
				return cst;
			}
			public IEnumerable<Story> future {get{
				var h=new HashSet<Story>();
				foreach (var c in roles) if (c.future!=null) h.Add(c.future.story);
				return h;
			}}
			public IEnumerable<Story> past {get{
				var h=new HashSet<Story>();
				foreach (var c in roles) if (c.past!=null) h.Add(c.past.story);
				return h;
			}}
		}

		public List<Actor> Actors=new List<Actor>();
		public List<Story> Stories=new List<Story>();
		public int Time;
		public List<string> Once=new List<string>();
		public List<string> Disabled=new List<string>();


		public Actor NewActor() {
			var t=new Actor();
			Actors.Add(t);
			return t;
		}
		public Story NewStory(Template w=null) {
			var t=w==null?new Story():new Story(w);
			Stories.Add(t);
			return t;
		}
		/// <summary>
		/// Busy never drops below zero: busy 3 with Progress(5) gives 0.
		/// </summary>
		public void Progress(int time) {
			foreach (var a in Actors)
				a.busy=Math.Max(0,a.busy-time);
			Time+=time;
		}
		public IEnumerable<Story> beginning {get {return Stories.Where(s=>!s.nopast);}}
		/// <summary>
		/// Stories where at least one role has no later casting, so they can still be continued.
		/// </summary>
		public IEnumerable<Story> ending {get {return Stories.Where(s=>!s.nofuture);}}
		public IEnumerable<Casting> head {get {return Actors.Where(a=>a.casting.Any()).Select(a=>a.casting.First());}}
		public IEnumerable<Casting> tail {get {return Actors.Where(a=>a.casting.Any()).Select(a=>a.casting.Last());}}
		public IEnumerable<Actor> support {get {
				return tail.Select(su=>su.actor).Where(sa=>sa.support);
		}}
		
	}

	public class StoryWriter : ITheatre {
		protected int depth;
		protected TheatrePlot plot;
		protected TheatrePlot root_plot;
		protected Stage root_stage;
		protected Stage stage;
		public int Depth {get {return depth;} set {
			depth=value;
			// Depth 0 uses the root stage; other depths use the root's RevealPast, sharing its
			// phrases, patterns and story output.
			stage=depth==0?root_stage:root_stage.RevealPast(depth);
			plot=stage.plot as TheatrePlot;
			stage.directory=plot.factsheet;
			stage.phrases=root_stage.phrases;
			stage.patterns=root_stage.patterns;
			stage.story=root_stage.story;
		}}
		public int DepthOf(Drama.Plot plot) {return root_plot.FindDepth(plot);}
		public int MaxDepth {get {return root_plot.max_depth;}}
		public Drama.IMeta Plot {get {return plot;}}
		protected string bits;
		protected string report;
		public string Bits {get {return bits;} set {bits=value;}}
		public string Report {get {return report;} set {report=value;}}
		public int MaxBits {get {return stage.maxclues;} set {stage.maxclues=value;}}
		public Predicate<Drama.IMeta> Exclude {get {return stage.exclude;} set {stage.exclude=value;}}
		
		public StoryWriter(TheatrePlot p,StoryWriter wr=null) {
			root_plot=plot=p;
			// Passing another writer reuses its root stage, so both writers add to the same story.
			stage=root_stage=wr==null? new Stage(plot):wr.root_stage;
			stage.plot=plot;
			stage.plot_id=plot.id;
			Depth=0;
		}
		public IEnumerable<Drama.Paragraph> Story {get {return root_stage.story;}}

		public virtual IEnumerable<Drama.IFact> Reveal(int cnt,bool rnd=false,Predicate<object> about=null,Predicate<Drama.IFact> ver=null) {
			var res=new List<Drama.IFact>();
			stage.random=rnd;
			stage.plot_id=plot.id;
			// The stage calls this for each candidate fact; accepted facts are collected into res,
			// which Reveal returns.
			stage.verify=sen=>{
				if (about!=null && !sen.IsAbout(r=>about(r))) return false;
				if (ver!=null && !ver(sen)) return false;
				res.Add(sen);
				return true;
			};
			stage.Reveal(cnt,bits,report);
			return res;
		}
	}
}
