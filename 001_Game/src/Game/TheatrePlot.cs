/*
 * Builds plot steps that each add themselves to a static Index when constructed, so every plot
 * must exist before InitChains turns that index into motive chains and event chains. What the
 * player knows of a plot lives in its factsheet sentences. Solve, Clue and the solved,
 * Established, Exposed and Lead checks all read or set the Known, key, locked, ignore, forget and
 * mask flags on those sentences. The same flags drive the cached writeups, the head pictures, the
 * IEncounter members and the motive phrase that RoleString adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Steamworks;

namespace Game
{
	using Drama;
	using Adventure;
	using Environment;
	using Engine;

	public class TheatrePlot : Drama.Plot, Library.IEncounter
	{
		#region CHAINS {

		public static void InitChains ()
		{ // creates motive and event chains from the index of plot prototypes
			// Chains are built from plots, a list got from Index.Clone, and plots are removed from
			// that list as they join a chain.
			var plots = Index.Clone ();

			// make motive chains
			TheatrePlot p = null;
			// Starts from the last remaining plot that has a motive and follows motive links back,
			// so C(motive B), B(motive A) and A gives C,B,A, reversed to A,B,C. Plots that are
			// neither motivated nor anyone's motive never form a chain.
			while ((p = plots.LastOrDefault (pl => pl.motive != null)) != null) {
				var chain = new List<TheatrePlot> ();

				while (p != null) {
					chain.Add (p);
					plots.Remove (p);
					p = p.motive;
				}

				chain.Reverse ();
				MotiveChains.Add (chain);
			}

			// make event chains that include motives
			foreach (var chain in MotiveChains) {
				// Each link's backstory history goes in before the chain itself, so events that
				// happened earlier come ahead of the motive steps.
				var events = new List<TheatrePlot> ();

				foreach (var pl in chain)
					events.SetAdd (pl.history);
				events.SetAdd (chain);

				EventChains.Add (events);
			}
		}

		#endregion
		#region INFORMATION {

		public static bool Force = false;
		public static Actor Changeling = null;

		public static List<TheatrePlot> Index = new List<TheatrePlot> ();
		public static List<List<TheatrePlot>> MotiveChains = new List<List<TheatrePlot>> ();
		public static List<List<TheatrePlot>> EventChains = new List<List<TheatrePlot>> ();

		/// <summary>
		/// Known counts ignored sentences, visible does not; both cast every fact to Sentence.
		/// </summary>
		public bool Known { get { return factsheet.AllData.Any (k => k.Known); } }
		public bool visible { get { return factsheet.AllData.Any (k => k.Known && !((k as Sentence).ignore)); } }
		public List<TheatrePlot> history {
			get {
				var hist = new List<TheatrePlot> ();
				// Walks backstory links and inserts each at the front, so A<-B<-this yields [A,
				// B], oldest first, without this plot.
				for (var pl = backstory; pl != null; pl = pl.backstory)
					hist.Insert (0, pl);
				return hist; } }
		public bool masked { get { return sentences.Any (s => s.mask); } }

		public IList<string> lairs { get { return element_type.DetailAsStrings ("lairs"); } }
		public string cause_of_death { get { return type == "slaughter" ? Actor ("creature").creature.type : type; } }

		/// <summary>
		/// cse selects the case text, which is written with the extra false flag; both texts stay
		/// cached, even for a different grammar, until ClearCase or ClearPrint is called.
		/// </summary>
		public string Writeup (Grammar g, bool cse = true)
		{ // caches the printed and the case writeup
			return !cse 
				?last_print ?? (last_print = World.Writeup (sentences, g))
				: last_case  ?? (last_case  = World.Writeup (sentences, g, false));
		}
		public void ClearCase () { last_case = null; }
		public void ClearPrint () { last_print = null; }

		public static TheatrePlot Story, Plot, History;

		#endregion
		#region MOTIVE

		/// <summary>
		/// Finds actors who are leads in both this plot and its cause. If there are any, one of
		/// them must be established in both. With no shared leads, no cause, or while skirmishing,
		/// the cause counts as established.
		/// </summary>
		public bool cause_established { get {
				if (!World.Skirmishing && cause != null) {
					var leads = this.leads.Where (cause.Lead).ToList ();

					if (leads.Any ())
						return leads.Where (Established).Any (cause.Established);
				}
				return true;
			} }
		public bool cause_solved { get { return cause == null || cause.solved; } }

		#endregion

		public TheatrePlot backstory;
		public TheatrePlot motive;
		public bool is_motive;
		public bool no_motive;
		public List<TheatrePlot> branches = new List<TheatrePlot>();

		public Location at;
		public DateTime when;

		public Episode episode;
		public Storyteller.Story story;
		public bool scored;

		public string last_print;
		public string last_case;

		public int level;
		public TheatrePlot future;

		#region PAST

		public TheatrePlot cause { get { return motive ?? backstory; } }
		/// <summary>
		/// If the backstory is solved, searches its motive first and then its backstory, depth
		/// first, returning the first unsolved plot found.
		/// </summary>
		public TheatrePlot unsolved_backstory { get {
				var b = backstory;
				return b != null
					?b.solved ?b.unsolved_motive ?? b.unsolved_backstory : b
					:null; } }
		public TheatrePlot unsolved_motive { get {
				var b = motive;
				return b != null
					?b.solved ?b.unsolved_motive ?? b.unsolved_backstory : b
					:null; } }
		public TheatrePlot unsolved_past { get { return unsolved_motive ?? unsolved_backstory; } }
		// returns the latest unsolved plot event
		public TheatrePlot unsolved { get { return !solved ?this :unsolved_past; } }

		/// <summary>
		/// Only false when a changeling exists and is unidentified, a cause exists, and the cause's
		/// mask state differs from this plot's.
		/// </summary>
		public bool mystery_broken { get {
				return Changeling == null || cause == null || cause.masked == masked
					|| Changeling.identified;
			} }

		public bool connected { get { return solved && cause_solved && cause_established; } }

		#endregion
		#region FACTS

		public Adventure.IFactSheet factsheet = new FactSheet ();
		public List<Environment.Evidence> evidence = new List<Evidence> ();

		public List<Sentence> sentences { get {
				return factsheet.AllData.Cast<Sentence> ().ToList (); } }

		#endregion

		/// <summary>
		/// Example: six sentences, two key, none locked, three known: non-key count 4/2 = 2, and 3
		/// &gt; 2, so the plot counts as solved early.
		/// </summary>
		public override bool solved {
			get {
				// no sentences at all
				if (!sentences.Any ())
					return true;

				// no facts are known
				if (sentences.All (f => !f.Known))
					return false;

				// prematurely solved
				if (!sentences.Any (f => f.locked) &&
				     sentences.Count (f => f.Known) > sentences.Count (f => !f.key) / 2)
					return true;

				// all key sentences known
				return !sentences.Any (f => !f.Known && f.key);
			}
			// Assigning false does nothing; true runs a partial Solve.
			set { if (value) Solve (false); }
		}

		/// <summary>
		/// s starts null and may gain the motive's text; concatenating null in C# adds nothing.
		/// </summary>
		public string Solve (bool full = true)
		{ // reveals known facts and invokes related events
			var s = null as string;

			// reveal past clues first
			if (full && motive != null)
				s += motive.Solve ();

			// reveal clues about how plot happened
			var key = factsheet.AllData.Count (f => (f as Sentence).key);

			var known = new List<Sentence> ();
			foreach (Sentence f in factsheet.AllData) {
				// A partial solve reveals only key sentences, or every sentence when none is key;
				// a full solve reveals all of them.
				if (f.key || full || key == 0)
					f.Known = true;
				// Only a full solve turns forgettable sentences into ignored ones, keeping them
				// out of the returned text.
				if (full)
					f.ignore = f.forget;
				if (f.Known && !f.ignore)
					known.Add (f); }

			// stop the quest script
			if (full) {
				var quest = Library.Script.Quest (this);
				if (quest != null)
				World.Delay (15, "stop_script", quest); }

			// text overhaul
			return s + World.Writeup (known, false);
		}

		/// <summary>
		/// Reveals every non-key sentence and returns them as capitalised sentences; returns null
		/// if there are none.
		/// </summary>
		public string Clue ()
		{
			var s = null as string;
			foreach (Sentence f in factsheet.AllData) {
				if (!f.key) {
					f.Known = true;
					s += f.ToString ().Capitalize () + ". "; }}
			return s; }

		#region LINKS {

		public bool ending { get { return !branches.Any (); } }
		public bool beginning { get { return backstory == null; } }
		public bool split { get { return branches.Count > 1; } }

		/// <summary>
		/// Example: level 2, no backstory, two branches gives "2[*2" then type, "&gt;" and the cast
		/// listing.
		/// </summary>
		public override string ToString ()
		{
			var dead = "";
			if (beginning) dead = "[";
			if (split) dead += "*" + branches.Count;
			if (ending) dead += "]";
			return "" + level + dead + type + ">" + onstage.ToListing (",", ",");
		}

		public List<Actor> leads { get { return Actors ().Where (Lead).ToList (); } }
		public List<Actor> established { get { return Actors ().Where (Established).ToList (); } }
		public List<Actor> exposed { get { return Actors ().Where (Exposed).ToList (); } }

		#endregion
		#region IMAGE {

		public Bitmap hidden_image { get { return solved ?image :null; } }
		/// <summary>
		/// Prefers the single established actor's icon, then a single exposed actor's icon. It
		/// falls back to the plot image, which is shown only once the plot is solved.
		/// </summary>
		public Bitmap headpic { get {
				return lead != null
						? lead.icon.bitmap ?? hidden_image
					: exposed.Count == 1
						? exposed [0].icon.bitmap ?? hidden_image
					: hidden_image; } }
		public Actor lead { get { return established.Count == 1 ?established [0] :null; } }

		/// <summary>
		/// When headpic would repeat limg, returns the hidden image if it differs, else the first
		/// exposed icon unlike limg. It may return null.
		/// </summary>
		public Bitmap HeadPic (Bitmap limg)
		{ // specifically for limbo show
			return headpic == limg ?hidden_image != null && limg != hidden_image ?hidden_image :exposed.Select (e => e.icon.bitmap).FirstOrDefault (i => i != limg) :headpic; }

		#endregion

		public bool Established (Actor a)
		{ // conveys link between plot and actor
			return sentences.Any (f => f.Known && f.IsAbout (a)); }

		public bool Exposed (Actor a)
		{ // conveys link between plot and actor
			return sentences.Any (f => f.Known && !f.ignore && f.IsAbout (a)); }

		/// <summary>
		/// Unlike Established, ignores whether the sentence is known; only forgotten sentences are
		/// skipped.
		/// </summary>
		public bool Lead (Actor a)
		{ // conveys link between plot and actor
			return sentences.Any (f => !f.forget && f.IsAbout (a)); }

		/// <summary>
		/// Both actors must appear in one known sentence that is neither masked nor forgettable.
		/// </summary>
		public bool Established (Actor a, Actor b)
		{ // conveys link between plot and actors
			return sentences.Any (f => f.Known && !f.mask && !f.forget
				                  && f.IsAbout (a) && f.IsAbout (b)); }

		#region Script Constants

		public TheatrePlot()
		{
			Index.Add(this);
		}

		/// <summary>
		/// Setting past.future lets code walk forward from an earlier plot to this one.
		/// </summary>
		public TheatrePlot(TheatrePlot past)
			:base(past)
		{
			past.future = this;
			Index.Add(this);
		}

		#endregion

		#region Script Functions

		public Actor Actor (string role)
		{ // short cut to get first actor
			var p = Feature (role);
			return p == null ?null :p.node as Actor; }

		public List<Actor> Actors (string role)
		{ // short cut to get actors
			return Features (role).Select (r => r.node as Actor).Where (t => t != null).ToList (); }

		public List<Actor> Actors ()
		{ // produces actor list from current cast
			return onstage.Select (r => r.node as Actor).Where (t => t != null).ToList (); }

		#endregion

		// Theatre Plot conforms to IEncounter
		public string subtitle { get { return name; } }
		public string title { get { return printed_name; } }
		public string desc { get { return null; } }
		public Bitmap image { get { return (node as Node).icon.bitmap ?? Sprites.Error; } }
		public Color banner { get { return Color.Gray; } }

		public override Role AddFeature (Role p)
		{
			// Extra details are registered only when the base call accepts the role.
			if ((p = base.AddFeature (p)) != null) {
				// register public role
				var pub = p.element_type.Detail ("public role");
				var con = p.Detail ("contact");
				// A public role equal to the contact detail is dropped, so public_role keeps its
				// previous value.
				if (pub == con) pub = null;
				if (pub != null) p.public_role = pub;

				// register former roles (containers)
				p.AddDetail ("past roles", p.role);
				p.UnionDetail ("roles", p.role); }
			return p;
		}

		#region SYNOPSIS

		public override string RoleString (string op, char mode = ' ')
		{
			if (op == "motive")
			{ // produces Rumours

				// Force skips the solved and established checks; stalking causes never give a
				// phrase.
				if (cause != null && (Force || (cause_solved && cause_established)) &&
				    !cause.type.IsContainedIn ("stalking")) {

					var pre = " because of the ";
					var obj = cause.TypeDetail ("reference") ?? cause.type;

					// Example: a coverup whose cause is a theft with no reference detail returns "
					// for witnessing the theft".
					if (type == "coverup")
						pre = " for witnessing the ";
					else if (type == "blackmail")
						pre = ", knowing about the ";

					// The insanity, hit and coverup references are checked before the bribe rule,
					// so they win even for a bribe plot.
					if (obj == "insanity")
						return " in a fit of madness";
					else if (obj == "hit")
						return " for the money";
					else if (obj == "coverup")
						return " to keep quiet";
					else if (type == "bribe")
						return "";
					else if (cause.type.IsContainedIn ("affair,theft,ripoff,blackmail,revenge,inheritance,invention,infection,patient zero"))
						return pre + obj;
					else if (!type.IsContainedIn ("sacrifice,bribe"))
						return pre + obj; }

				return ""; }

			return base.RoleString (op, mode);
		}

		#endregion
	}
}
