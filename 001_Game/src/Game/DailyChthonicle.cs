/*
 * Turns an avatar's logged investigations into a printed newspaper, alongside a few display
 * helpers: a three-screenshot comic composer, a queue of timed cutscene drawers, a registry of
 * substance roles and a wrapper that logs revealed facts. A CaseFile gathers an avatar's unwritten
 * log entries into paragraphs and absorbs an earlier case file on the same encounter or mystery.
 * Issue.Ready fills the head and two side panels with the most valuable case files in MainOffice.
 * Issue.Print then pays out each article, scores the issue, archives it, starts a new CurrentIssue
 * and updates the static reader counts. Each printed case file is also flowed into a four-column
 * IssuePage, where every Column rejects a line that would overflow its height.
 */
using Adventure;
using Drama;
using Environment;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Library;
using Engine;
using System.Linq;
using System;

namespace Game {
	class ComicPage {
		public List<Bitmap> screenshots = new List<Bitmap>();
		public Color bgrnd = Color.White;

		public bool full { get { return screenshots.Count == 3; } }

		/// <summary>
		/// Gives the rectangles Print uses: the first is the large scaled image, the rest are the
		/// two panels. Here sw = 2*376+15 = 767, cw = 767 and ch = 276*767/376 = 563, so comw = 807
		/// and comh = 603. With vert the big image moves below the panel row, making comh
		/// 603+15+276 = 894 and its y 20+291 = 311.
		/// </summary>
		public List<Rectangle> Layout(out int comw, out int comh, bool vert = false) {
			List<Rectangle> lays = new List<Rectangle>();
			const int w = 376;
			const int h = 276;
			const int wX = 2;
			const int hY = 1;
			const int buf = 15;
			const int bufV = 15;
			int sw = wX*w + (wX-1)*buf;
			int sh = hY*h + (hY-1)*bufV;
			int cw = sw;
			int ch = h*cw/w;
			const int padx = 20;
			const int pady = 20;
			comw = cw + padx*2;
			comh = ch + pady*2;
			if (vert)
				comh += bufV + sh;
			int comx = padx;
			int comy = pady + (vert? sh + bufV: 0);
			lays.Add(new Rectangle(comx,comy, cw,ch));
			for (int i=0; i<wX; i++)
				for (int j=0; j<hY; j++) {
					int x = i*(w+buf);
					int y = j*(h+bufV);
					x += padx;
					y += pady;
					lays.Add(new Rectangle(x,y, w,h));
				}
			return lays;
		}

		/// <summary>
		/// Always uses the vertical arrangement of Layout(vert: true), a 807x894 bitmap. Needs
		/// three screenshots (see full): index 1+i puts screenshots[1] and [2] side by side at the
		/// top, and screenshots[0] is scaled to 767x563 at y = 311 below them.
		/// </summary>
		public Bitmap Print() {
			const int w = 376;
			const int h = 276;
			const int wX = 2;
			const int hY = 1;
			const int buf = 15;
			const int bufV = 15;
			int sw = wX*w + (wX-1)*buf;
			int sh = hY*h + (hY-1)*bufV;
			int cw = sw;
			int ch = h*cw/w;
			const int padx = 20;
			const int pady = 20;
			int comw = cw + padx*2;
			int comh = ch + bufV + sh + pady*2;
			Bitmap com = new Bitmap(comw,comh);
			using (Graphics pg = Graphics.FromImage(com)) {
				// Nearest-neighbour keeps the pixel art sharp when screenshots[0] is scaled up.
				pg.InterpolationMode = InterpolationMode.NearestNeighbor;
				pg.Clear(bgrnd);
				for (int i=0; i<wX; i++)
					for (int j=0; j<hY; j++) {
						int x = i*(w+buf);
						int y = j*(h+bufV);
						x += padx;
						y += pady;
						pg.DrawImage(screenshots[hY + j*wX + i], x,y);
					}
				int comx = padx;
				int comy = bufV + sh + pady;
				pg.DrawImage(screenshots[0], new Rectangle(comx,comy, cw,ch));
			}
			// Emptying the list resets full, so the page collects a new set after each print.
			screenshots.Clear();
			return com;
		}
	}

	/// <summary>
	/// Plays queued drawing actions one after another, one frame per Draw call, then runs Continue
	/// once the queue has drained.
	/// </summary>
	public static class Cutscene {
		class scene {
			public int duration;
			/// <summary>
			/// Frames this scene has played; it is passed to play so the action can animate.
			/// </summary>
			public int time;
			public Action<Graphics,int> play;
		}
		private static List<scene> scenes = new List<scene>();
		public static bool Running { get { return scenes.Any(); } }
		public static bool Overlay;
		public static Action Continue;

		/// <summary>
		/// Calls Continue even when nothing was queued.
		/// </summary>
		public static void Stop() {
			scenes.Clear();
			if (Continue != null)
				Continue();
		}

		/// <summary>
		/// Clears any running scenes, so scenes from an earlier sequence do not carry over.
		/// </summary>
		public static void Begin(Action cont = null, bool ovr = false) {
			scenes.Clear();
			Overlay = ovr;
			Continue = cont;
		}

		public static void Add(int dur, Action<Graphics,int> play) {
			scene s = new scene();
			{
				s.duration = dur;
				s.play = play;
			}
			scenes.Add(s);
		}

		/// <summary>
		/// Only the first scene plays. Its counter advances after drawing, so a scene of duration 3
		/// draws with times 0, 1 and 2, and a duration of 0 or less still draws once. Continue runs
		/// on the frame the last scene is removed; later calls return early because Running is
		/// false.
		/// </summary>
		public static void Draw(Graphics g) {
			if (!Running)
				return;
			scene scene = scenes.First();
			if (scene.play != null)
				scene.play(g,scene.time);
			scene.time++;
			if (scene.time >= scene.duration)
				scenes.RemoveAt(0);
			if (!scenes.Any() && Continue != null) {
				Continue();
			}
		}
	}

	static class Universe {
		public static Dictionary<string,string> ElementToColor = new Dictionary<string,string>();
		public static Dictionary<string,Bitmap> ElementToBitmap = new Dictionary<string,Bitmap>();
		public static List<string> Elements = new List<string>();
		public static List<string> Available = new List<string>();

		public static void Init() {
			InitSubstances();
		}

		/// <summary>
		/// Every substance role goes into Elements and ElementToColor, but only those without
		/// "prohibit" go into Available, and only those with an icon get a bitmap. Dictionary.Add
		/// throws on a type already present, so a second call fails.
		/// </summary>
		public static void InitSubstances() {
			foreach(var e in Mythos.Roles("substance")) {
				if (!e.DetailBool("prohibit")) {
					Available.Add(e.type);
				}
				Elements.Add(e.type);
				ElementToColor.Add(e.type,e.Detail("color"));
				string icon = e.Detail("icon");
				if (icon != null)
					ElementToBitmap.Add(e.type,Sprites.Bitmap(icon));
			}
		}

		/// <summary>
		/// Each of the three details names further details; for each named one the element gets a
		/// value picked by Rand.RndSafe from the element type's list of that name.
		/// </summary>
		public static void ExpandElement(Element e) {
			var el = e.element_type;
			List<string> att_is_stat = el.DetailAsStrings("is attributes");
			List<string> stat_is_att = el.DetailAsStrings("is stats");
			List<string> element_is_att = el.DetailAsStrings("elements");
			if (att_is_stat != null)
				foreach (var a in att_is_stat)
					e.SetDetail(a, Rand.RndSafe(el.DetailAsStrings(a)));
			if (stat_is_att != null)
				foreach (var a in stat_is_att)
					e.SetDetail(a, Rand.RndSafe(el.DetailAsStrings(a)));
			if (element_is_att != null)
				foreach (var a in element_is_att)
					e.SetDetail(a, Rand.RndSafe(el.DetailAsStrings(a)));
		}
	}

	public class Theatre : ITheatre {
		public TheatrePlot plot;
		public ITheatre writer;
		public FactSheet factsheet = new FactSheet();
		public string done;
		public string title;
		public IEnumerable<Paragraph> story;

		public int Depth { get { return writer.Depth; } set { writer.Depth = value; } }
		public int MaxDepth { get { return writer.MaxDepth; } }
		public int DepthOf(Plot p) { return plot.FindDepth(p); }

		public Drama.IMeta Plot { get { return writer.Plot; } }
		public string Bits { get { return writer.Bits; } set { writer.Bits = value; } }
		public string Report { get { return writer.Report; } set { writer.Report = value; } }
		public int MaxBits { get { return writer.MaxBits; } set { writer.MaxBits = value; } }

		public Predicate<Drama.IMeta> Exclude { get { return writer.Exclude; } set { writer.Exclude = value; } }

		public IEnumerable<Drama.Paragraph> Story { get { return story; } }

		/// <summary>
		/// Wraps the verifier, so every fact it accepts (all of them when ver is null) is recorded
		/// in factsheet before the writer gets true back.
		/// </summary>
		public IEnumerable<Drama.IFact> Reveal(int cnt, bool rnd = false, Predicate<object> about = null, Predicate<Drama.IFact> ver = null) {
			return writer.Reveal(cnt, rnd, about, v => {
				if (ver != null && !ver(v)) {
					return false;
				}
				factsheet.Add(v);
				return true;
			});
		}

		/// <summary>
		/// Reads the "keys" detail of the plot's element type, falling back to 0.
		/// </summary>
		public int keys_required { get { return plot.element_type.DetailAsInt("keys",0); } }
		

		public Theatre(TheatrePlot p) {
			plot = p;
		}

		public void RevealLayer() {
		}
	}

//――――――――――――――――――――――――――――――――――――――――――――――――――― Newspaper

	class CaseFile : Dossier {
		public Environment.Avatar by;
		public Mystery about;
		public Episode episode;
		public Library.IEncounter encounter;
		public List<Photo> photos = new List<Photo>();
		public List<Evidence> evidence = new List<Evidence>();
		public bool story_written;
		public bool story_printed;
		public string title;
		public int horror;
		public int victory;
		public int score { get { return sensational + credibility; } }
		/// <summary>
		/// Horror and doubled victory scale half the text length plus half of each photo's occult
		/// and police values. With horror 10, victory 5, 600 characters and one photo of 20 and 10:
		/// hf = 40/150, pl = 300+15 = 315, and worth = 84.
		/// </summary>
		public int worth { get {
			float hf = 20 + horror + victory * 2;
			hf /= 150;
			int pl = paragraphs.Any()? paragraphs.Sum(s => s.Length)/2: 0;
			foreach (Photo photo in photos)
				pl += (photo.occult + photo.police) / 2;
			pl = (int)(hf * pl);
			return pl;
		} }
		public int sensational;
		public int credibility;
		public List<LogEntry> log;

		public override string ToString()
		{
			return title;
		}

		public CaseFile() {
			back.margin = 25;
		}
		/// <summary>
		/// Both r and on are dereferenced, so both must be given even though they default to null.
		/// </summary>
		public CaseFile(Avatar r = null, LogEntry on = null) {
			sensational = 1;
			back.margin = 25;
			by = r;
			about = on.about;
			encounter = on.encounter;
			title = on.title;
			// Collects on and every later unwritten entry of the avatar's log. Insert(0) reverses
			// them, so the newest comes first.
			int m = r.log.IndexOf(on);
			log = new List<LogEntry>();
			for (; m < r.log.Count; m++)
				if (!r.log[m].written)
					log.Insert(0,r.log[m]);
			foreach (var e in log) {
				// Marking entries written keeps a later case file from taking them again. Each
				// solution holds paragraphs separated by '#'.
				e.written = true;
				if (e.solution != null)
					paragraphs.AddRange(e.solution.Split('#'));
			}
			// A backstory is merged before Restore, so its mystery and author do not get leaves of
			// their own.
			if (backstory != null)
				Prepend(backstory);
			Restore();
		}

		/// <summary>
		/// Places the mystery's leaf to one side and the author's marker to the other. The marker
		/// is skipped when the player wrote the file.
		/// </summary>
		public void Restore() {
			if (about != null)
				AddLeaf(160, about);
			if (by != null && by != Stock.Player)
				AddLeaf(-160, by.marker);
		}

		/// <summary>
		/// Picks at random among the other case files in MainOffice, first those with the same
		/// encounter, then those with the same mystery. Returns null when none match.
		/// </summary>
		public CaseFile backstory { get {
			List<CaseFile> cen = MainOffice.CaseFiles.Where(c => c != this && c.encounter == encounter).ToList();
			if (cen.Any())
				return cen.Rnd();
			cen = MainOffice.CaseFiles.Where(c => c != this && c.about == about).ToList();
			if (cen.Any())
				return cen.Rnd();
			return null;
		} }

		/// <summary>
		/// The earlier file's paragraphs come first and its scores are added in. Its log list is
		/// reused with this log appended. It leaves MainOffice, so only the merged file remains to
		/// be printed.
		/// </summary>
		public void Prepend(CaseFile pre) {
			var past = new List<string>(pre.paragraphs);
			past.AddRange(paragraphs);
			paragraphs = past;
			victory += pre.victory;
			horror += pre.horror;
			photos.SetAdd(pre.photos);
			pre.log.AddRange(log);
			log = pre.log;
			MainOffice.CaseFiles.Remove(pre);
		}

		public void WriteStory() {
			story_written = true;
		}

		public class StoryCase {
			public CaseFile casefile;
			public Environment.Avatar reporter;
		}
	}

	class Article {
		public CaseFile casefile;
		public Environment.Avatar by;
		public Mystery about;
		public int credibility;
		public int sensational;
		public FancyText text;

		public static Article Random(Avatar r, bool head) {
			return null;
		}

		public Article(Environment.Avatar b, CaseFile cf, bool head) : this(b,cf.about,head) {
			casefile = cf;
		}

		/// <summary>
		/// The headline reads "&lt;mystery&gt; In &lt;place&gt;", all words capitalised. A head
		/// article gets the larger headline font and 390 pixels of width, a side article 190.
		/// </summary>
		public Article(Environment.Avatar b, Mystery a, bool head) {
			by = b;
			about = a;
			credibility = 0;
			text = new FancyText(null);
			var l = text.AddLine(Stringer.CapitalizeAll(about.name +" in "+ a.at.name), head? FancyText.Headline1: FancyText.Headline2, head? 390: 190);
			l.align = FancyText.FormatC;
			l.font = head? FancyText.Story1: FancyText.Story2;
		}

		/// <summary>
		/// An article with no case file counts as ready; otherwise its story must be written.
		/// </summary>
		public bool Ready() {
			if (casefile == null)
				return true;
			if (!casefile.story_written)
				return false;
			return true;
		}

		/// <summary>
		/// Pays the case file's worth to the author's xp and to World.Earn, and takes 1% of its
		/// credibility and sensational, truncated: 150 gives 1 and 99 gives 0. The file then leaves
		/// MainOffice and stops being its author's storyfile.
		/// </summary>
		public void Print() {
			if (casefile != null) {
				if (by != null)
					by.xp += casefile.worth;
				World.Earn(casefile.worth);
				credibility += (int)(0.01 * casefile.credibility);
				sensational += (int)(0.01 * casefile.sensational);
				casefile.story_printed = true;
				MainOffice.CaseFiles.Remove(casefile);
				if (casefile.by.storyfile == casefile)
					casefile.by.storyfile = null;
			}
		}
	}

	class Issue {
		public static Issue CurrentIssue;
		public DateTime date;
		public Article head;
		public Article side1;
		public Article side2;
		public int credibility;
		public int sensational;
		public static int Regulars = 1000;
		public static int Breezers = 500;
		public int regulars;
		public int breezers;
		public IssuePage frontpage;
		public int readers { get { return breezers + regulars; } }

		/// <summary>
		/// Without a panel the case file takes the first empty one of head, side1, side2. When all
		/// three are taken, nothing changes. The file is first cleared from every panel, so it
		/// never sits in two. A panel name other than "head" or "side1" means side2. Always returns
		/// true.
		/// </summary>
		public static bool WriteStory(CaseFile cf, string panel = null) {
			Environment.Avatar r = cf.by;
			var issue = CurrentIssue;
			if (panel == null) {
				if (issue.head == null)
					panel = "head";
				else if (issue.side1 == null)
					panel = "side1";
				else if (issue.side2 == null)
					panel = "side2";
			}
			if (panel != null) {
				issue.ClearPanel(ref issue.head, cf);
				issue.ClearPanel(ref issue.side1, cf);
				issue.ClearPanel(ref issue.side2, cf);
				if (panel == "head") issue.head = new Article(r, cf, true);
				else if (panel == "side1") issue.side1 = new Article(r, cf, false);
				else issue.side2 = new Article(r, cf, false);
			}
			return true;
		}

		public Leaflet leaflet = new Leaflet(LeafletStyle.None);
		public float rot;
		public int xoff;
		public int yoff;

		/// <summary>
		/// Lists case files in head, side1, side2 order, skipping empty panels and articles without
		/// one.
		/// </summary>
		public List<CaseFile> casefiles { get {
			var l = new List<CaseFile>();
			if (head != null && head.casefile != null)
				l.Add(head.casefile);
			if (side1 != null && side1.casefile != null)
				l.Add(side1.casefile);
			if (side2 != null && side2.casefile != null)
				l.Add(side2.casefile);
			return l;
		} }

		internal static void ArchiveIssue(Issue issue) {
			Archive.archive.Insert(0, issue);
		}

		public Issue() : this(World.time) {}
		public Issue(DateTime date) {
			// Random tilt and offset for each issue's leaflet.
			rot = Rand.Rnd(-4f,4f);
			xoff = Rand.Rnd(-10,10);
			yoff = Rand.Rnd(-3,3);
			this.date = date;
			leaflet.frame = LeafletFrame.None;
			leaflet.c0 = Color.White;
			leaflet.w = 53;
			leaflet.h = 70;
			leaflet.margin = 5;
			leaflet.clickable = this;
			FancyText f = leaflet.text = new FancyText(null);
			f.h = 5;
			var l = f.AddLine("Daily Chthonicle", 50);
			// Pulling h back makes the next line overlap the masthead. Pulling it back by 15 again
			// puts the year on the same row as the date, left-aligned against the right-aligned
			// day.
			f.h -= 27;
			l.font = FancyText.DC;
			l.align = FancyText.FormatC;
			l = f.AddLine(date.Month +"."+ date.Day +".", 15);
			l.font = FancyText.Serif1;
			l.align = FancyText.FormatR;
			f.h -= 15;
			l = f.AddLine(" "+ date.Year, 15);
			l.font = FancyText.Serif1;
			l.align = FancyText.FormatL;
			leaflet.back = delegate(Leaflet leaf, Graphics g, int f1) {
				g.DrawLine(new Pen(Color.Black,4), 8,65, 400,65);
				g.DrawLine(Pens.Black, 8,225, 400,225);
				g.DrawLine(Pens.Black, 208,240, 208,520);
			};
			leaflet.front = delegate(Leaflet leaf, Graphics g, int f1) {
				// Only the current issue shows the three named panel rectangles; archived issues
				// just draw their articles.
				if (leaf.clickable == CurrentIssue) {
					g.SurfaceRectangle("head", 10,75, 390,160);
					g.SurfaceRectangle("side1", 10,235, 390,160);
					g.SurfaceRectangle("side2", 220,235, 390,160);
				}
				if (head != null)
					head.text.Draw(g, 10,75, 390,0);
				if (side1 != null)
					side1.text.Draw(g, 10,235, 180,0);
				if (side2 != null)
					side2.text.Draw(g, 220,235, 180,0);
			};
		}
		/// <summary>
		/// Offers the three most valuable case files to the panels each call; the comparator
		/// y.worth - x.worth sorts descending. Without Episode.DifIssue the issue is always ready.
		/// Otherwise all three panels must be filled and each article ready.
		/// </summary>
		public bool Ready() {
			var cf = MainOffice.CaseFiles.Clone();
			cf.Sort((x,y) => y.worth-x.worth);
			foreach (var e in cf.Take(3)) {
				WriteStory(e);
			}
			if (!Episode.DifIssue)
				return true;
			if (head == null || side1 == null || side2 == null)
				return false;
			return head.Ready() && side1.Ready() && side2.Ready();
		}
		public void ClearPanel(ref Article panel, CaseFile nst) {
			if (panel != null && panel.casefile == nst)
				panel = null;
		}
		/// <summary>
		/// A null case file adds nothing, not even the front page.
		/// </summary>
		public void AddArticle(CaseFile cf) {
			if (cf != null) {
				AddFrontPage();
				frontpage.AddArticle(cf);
			}
		}
		/// <summary>
		/// Created once per issue. The page shares the issue leaflet's clickable, so clicks on it
		/// reach the issue.
		/// </summary>
		public void AddFrontPage() {
			if (frontpage == null) {
				frontpage = new IssuePage();
				frontpage.leaflet.clickable = leaflet.clickable;
			}
		}
		public int unfinished;
		/// <summary>
		/// Penalties go into unfinished: 200 for no head, 50 for no side1, 200 for no side2, and 20
		/// or 5 for an unready article. The head's sensational counts squared. Each side's is
		/// scaled by the head's value, or by 0.5 with no head.
		/// </summary>
		public void Print() {
			unfinished = 0;
			credibility = 0;
			sensational = 0;
			float sensk = 0.5f;
			if (head != null) {
				AddArticle(head.casefile);
				if (!head.Ready())
					unfinished += 20;
				head.Print();
				sensational += head.sensational * head.sensational;
				credibility += head.credibility;
				sensk = head.sensational;
			} else
				unfinished += 200;
			if (side1 != null) {
				AddArticle(side1.casefile);
				if (!side1.Ready())
					unfinished += 5;
				side1.Print();
				sensational += (int)(side1.sensational * sensk);
				credibility += side1.credibility;
			} else
				unfinished += 50;
			if (side2 != null) {
				AddArticle(side2.casefile);
				if (!side2.Ready())
					unfinished += 5;
				side2.Print();
				sensational += (int)(side2.sensational * sensk);
				credibility += side2.credibility;
			} else
				unfinished += 200;
			sensational -= unfinished;
			// Archiving comes before CurrentIssue is replaced, so the newest archived issue is
			// this one.
			ArchiveIssue(this);
			leaflet.clickable = this;
			CurrentIssue = new Issue();
			var r1 = Regulars;
			var b1 = Breezers;
			int r2 = r1 * 90/100;
			int b2 = b1 * 150/100;
			// Regulars drop at most 10% and otherwise gain half the credibility. With 1000
			// regulars, credibility 0 keeps 1000 and credibility -300 gives max(900, 850) = 900.
			regulars = Math.Max(r2, (r1 + r1 + credibility)/2);
			b1 = b1 * 75/100;
			// Breezers are capped at 150% of the old count and otherwise average 75% of it with
			// sensational. From 500, sensational 0 gives 375/2 = 187 and sensational 1000 gives
			// min(750, 687) = 687.
			breezers = Math.Min(b2, (b1 + sensational)/2);
			// The static counts carry over as the starting point for the next issue.
			Regulars = regulars;
			Breezers = breezers;
		}
	}

	class Column {
		public int width;
		public int height;
		public FancyText text = new FancyText(null);
		public List<Bitmap> photos = new List<Bitmap>();
		/// <summary>
		/// Holds, for each photo at the same index, the text height where it was placed.
		/// </summary>
		public List<int> photo_y = new List<int>();

		public Column() {
			text.dflt.font = FancyText.Story2;
		}

		public void Draw(Graphics g) {
			text.Draw(g, 0,0, width,0);
			for (int i=0; i<photos.Count; i++)
				g.DrawImage(photos[i], 0, photo_y[i], width, PhotoHeight(photos[i]));
		}

		/// <summary>
		/// A title that would push the text past the column height is removed again, and false
		/// tells the caller to try the next column.
		/// </summary>
		public bool AddTitle(string tit) {
			if (tit == null)
				tit = "TITLE";
			text.AddLine(tit.CapitalizeAll(), FancyText.Headline2, width);
			if (text.h > height) {
				text.lines.RemoveAt(text.lines.Count - 1);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scales to the column width while keeping the aspect ratio: a 400x300 photo in 190 pixels
		/// is 142 high.
		/// </summary>
		public int PhotoHeight(Bitmap photo) {
			return photo.Height*width/photo.Width;
		}

		/// <summary>
		/// The photo sits at the current text height, and h is advanced past it so later lines go
		/// below.
		/// </summary>
		public bool AddPhoto(Bitmap photo) {
			int phy = PhotoHeight(photo);
			if (text.h + phy > height)
				return false;
			photos.Add(photo);
			photo_y.Add(text.h);
			text.h += phy;
			return true;
		}

		/// <summary>
		/// The paragraph is rendered to a string inside its own context. Like a title, it is
		/// removed again if it overflows, and a 10-pixel gap follows each kept paragraph.
		/// </summary>
		public bool AddParagraph(Paragraph p) {
			p.PushContext();
			string s = p.ToString();
			p.PopContext();
			text.AddLine(s, text.dflt.font, width);
			if (text.h > height) {
				text.lines.RemoveAt(text.lines.Count - 1);
				return false;
			}
			text.h += 10;
			return true;
		}

		public bool AddParagraph(string txt) {
			text.AddLine(txt, FancyText.Story2, width);
			if (text.h > height) {
				text.lines.RemoveAt(text.lines.Count - 1);
				return false;
			}
			text.h += 10;
			return true;
		}

		/// <summary>
		/// Places the photo first, setting it to null once placed so later columns do not repeat
		/// it. Paragraphs are consumed from the front until one does not fit. That one and the rest
		/// are returned for the next column.
		/// </summary>
		public List<string> AddArticle(List<string> p, ref Bitmap photo) {
			if (photo != null && AddPhoto(photo))
				photo = null;
			while (p.Count > 0) {
				if (!AddParagraph(p[0]))
					return p;
				p.RemoveAt(0);
			}
			return p;
		}
	}

	class IssuePage {

		/// <summary>
		/// Passes the leftover paragraphs through every column not yet marked full. side4 always
		/// gets a try, and whatever it cannot take is returned.
		/// </summary>
		public List<string> AddArticle(List<string> p, ref Bitmap photo) {
			if (!side1full)
				p = side1.AddArticle(p, ref photo);
			if (!side2full)
				p = side2.AddArticle(p, ref photo);
			if (!side3full)
				p = side3.AddArticle(p, ref photo);
			p = side4.AddArticle(p, ref photo);
			return p;
		}

		public bool AddParagraph(string txt) {
			if (!side1full && side1.AddParagraph(txt))
				return true;
			if (!side2full && side2.AddParagraph(txt))
				return true;
			if (!side3full && side3.AddParagraph(txt))
				return true;
			if (side4.AddParagraph(txt)) 
				return true;
			return false;
		}

		/// <summary>
		/// Set only when a title does not fit. A column that rejected a paragraph can still take
		/// the next article's title.
		/// </summary>
		public bool side1full;
		public bool side2full;
		public bool side3full;
		/// <summary>
		/// Case files without paragraphs add nothing and report success. Each title goes into the
		/// first column that takes it, moving columns on as they fill. False means not even side4
		/// had room, and then no text is added. The encounter's image, if any, leads the article.
		/// </summary>
		public bool AddArticle(CaseFile story) {
			if (story.paragraphs.Any()) {
				if (!side1full && !side1.AddTitle(story.title)) side1full = true;
				if (side1full && !side2full && !side2.AddTitle(story.title)) side2full = true;
				if (side2full && !side3full && !side3.AddTitle(story.title)) side3full = true;
				if (side3full && !side4.AddTitle(story.title))
						return false;
				Bitmap img = story.encounter == null? null: story.encounter.image;
				AddArticle(new List<string>(story.paragraphs), ref img);
				return true;
			}
			return true;
		}
		public bool AddTitle(string tit) {
			if (!side1full && !side1.AddTitle(tit)) side1full = true;
			if (side1full && !side2full && !side2.AddTitle(tit)) side2full = true;
			if (side2full && !side3full && !side3.AddTitle(tit)) side3full = true;
			if (side3full && !side4.AddTitle(tit))
					return false;
			return true;
		}
		/// <summary>
		/// Makes up to 100 reader letters about random archived issues, praising or complaining,
		/// until a letter no longer fits. Issues without a head are named only by their date.
		/// </summary>
		public void AddFodder() {
			if (AddTitle("Readers Write")) {
				var r_pos = new Engine.StringList("happy satisfied pleased ecstatic regular new", ' ');
				var r_neg = new Engine.StringList("angry dissatisfied displeased troubled regular new", ' ');
				var act = new Engine.StringList("says,writes,called saying,wrote,wrote us a letter,writes in a letter,called on the phone to say", ',');
				var pos = new Engine.StringList("astonishing,great,superb,excellent,excellently written,life changer,absolute smash", ',');
				var neg = new Engine.StringList("crap,piece of crap,subpar,not worthy of us,as bad as it could be,apalling,poorly written,simply bad", ',');
				int t = 100;
				while (t > 0) {
					t--;
					Issue issue = Rand.Rnd(Archive.archive);
					string s = "";
					var r = r_pos;
					var q = pos;
					if (Rand.Chance(1)) {
						r = r_neg;
						q = neg;
					}
					s += Rand.Chance(1)? "A ": "One ";
					s += r.Get() +" reader "+ act.Get() +" ";
					s += "that ";
					if (issue.head == null)
						s += "article on "+ issue.date.Month +"."+ issue.date.Day;
					else if (Rand.Chance(1))
						s += "article about "+ issue.head.about.name.CapitalizeAll();
					else
						s += issue.head.about.name.CapitalizeAll() +" article on "+ issue.date.Month +"."+ issue.date.Day;
					s += " was "+ q.Get();
					s += ".";
					if (!AddParagraph(s))
						break;
				}
			}
		}

		public DateTime date;
		public Leaflet leaflet = new Leaflet(LeafletStyle.None);
		public Column side1 = new Column();
		public Column side2 = new Column();
		public Column side3 = new Column();
		public Column side4 = new Column();

		public IssuePage() : this(World.time) {}
		public IssuePage(DateTime date) {
			this.date = date;
			leaflet.frame = LeafletFrame.None;
			leaflet.c0 = Color.White;
			leaflet.w = 105;
			leaflet.h = 70;
			leaflet.margin = 5;
			leaflet.clickable = this;
			FancyText f = leaflet.text = new FancyText(null);
			f.h = 5;
			var l = f.AddLine("Daily Chthonicle", 50);
			f.h -= 27;
			l.font = FancyText.DC;
			l.align = FancyText.FormatC;
			l = f.AddLine(date.Month +"."+ date.Day +".", 15);
			l.font = FancyText.Serif1;
			l.align = FancyText.FormatR;
			f.h -= 15;
			l = f.AddLine(" "+ date.Year, 15);
			l.font = FancyText.Serif1;
			l.align = FancyText.FormatL;
			// Four 190x345 columns, matching the width Column.PhotoHeight and titles wrap to.
			side1.width = side2.width = side3.width = side4.width = 190;
			side1.height = side2.height = side3.height = side4.height = 345;
			leaflet.back = delegate(Leaflet leaf, Graphics g, int f1) {
				g.DrawLine(new Pen(Color.Black,4), 8,65, 820,65);
				g.DrawLine(Pens.Black, 208,75, 208,520);
				g.DrawLine(Pens.Black, 418,75, 418,520);
				g.DrawLine(Pens.Black, 628,75, 628,520);
			};
			leaflet.front = delegate(Leaflet leaf, Graphics g, int f1) {
				System.Drawing.Drawing2D.GraphicsState s = g.Save();
				// The translations add up, placing the columns at x = 12, 220, 430 and 640, just
				// right of the divider lines at 208, 418 and 628. Restoring the saved state undoes
				// them.
				g.TranslateTransform(12, 75);
				side1.Draw(g);
				g.TranslateTransform(208, 0);
				side2.Draw(g);
				g.TranslateTransform(210, 0);
				side3.Draw(g);
				g.TranslateTransform(210, 0);
				side4.Draw(g);
				g.Restore(s);
			};
		}
	}
}
