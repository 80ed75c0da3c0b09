/*
 * Models a laboratory flask holding one or two substances, the potion effects they add, and links
 * to an actor, creature, challenge or evidence. Those links decide how the flask is named and
 * which encounter it stands for. The constructor picks colours and builds a random rounded bottle
 * outline with a neck, keeping an inner polygon for the liquid and an outer one for the glass.
 * Draw renders that shape at 1/8 scale into a 32x64 icon and enlarges it with nearest-neighbour
 * scaling. It rebuilds the icon only when Core.Scheme changes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Drama;
using Library;
using Engine;
using Adventure;
using Environment;

namespace Game
{
	class Flask: Visual, IEncounter {
		private List<Point> opts, ipts;
		public Point[] outer { get { return opts.ToArray();}}
		public Point[] inner { get { return ipts.ToArray();}}
		public Color color, color2, color3, color4;
		public float level, scale = 1;
		public int last_sat = -1;
		public Dictionary<string, int> potions = new Dictionary<string, int>();
		private string substance_1, substance_2;
		public string name;
		public Bitmap icon;
		public Supernatural source;
		public Actor actor;
		public Evidence evidence;
		public Actor banish;
		public int bpower;
		public Challenge challenge;
		internal List<Flask> lab;
		public string lab_link;
		public string lab_potion;
		public Supernatural lab_origin;
		public bool identified;
		public bool endless;
		/// <summary>
		/// Checks in this order and takes the first non-null: a banishment target's creature, the
		/// supernatural source of a non-mortal flask, the challenge, the actor, then the evidence.
		/// </summary>
		public IEncounter encounter {
			get {
				var human = mortal;
				var act = actor;
				if (banish != null) {
					return banish.creature.handle;
				}
				if (!human && source != null) {
					return source.handle;
				}
				if (challenge != null) {
					return challenge;
				}
				if (act != null) {
					return act;
				}
				if (evidence != null) {
					return evidence;
				}
				return null;
			}
		}
		public string subtitle { get {return Name;}}
		public string title {
			get {
				if (!spell && !sample) {
					return "Reagent";
				}
				return substance.CapitalizeAll() + (sample ? " Sample" : "");
			}
		}
		public string desc {get { return Desc;}}
		public Bitmap image {
			get {
				if (encounter == null) {
					return SpriteLib.Bitmap("laboratory");
				}
				return encounter.image;
			}
		}
		public Color banner { get { return color;}}
		public string substance {
			// Shows a single name when both substances match and "a + b" otherwise. The setter
			// makes the flask single-substance.
			get { return substance_1 + (substance_1 == substance_2 ? "" : " + " + substance_2);}
			set { substance_1 = substance_2 = value;}
		}
		/// <summary>
		/// A mortal flask is a sample taken from an actor, with no supernatural source.
		/// </summary>
		public bool mortal {get { return sample && source == null;}}
		public bool sample {get { return actor != null;}}
		public bool reagent {get { return !sample || spell;}}
		public bool spell {get { return name != null;}}
		public bool magic {get { return potions.Any();}}
		public int power {get { return magic ? potions.Values.Sum() : 0;}}
		/// <summary>
		/// A flask with no actor, or whose actor is not incognito, always reveals. Otherwise only
		/// sentences whose mask differs from the mortal flag do.
		/// </summary>
		public bool MayReveal(Drama.Sentence s) {
			if (actor == null || !actor.incognito) {
				return true;
			}
			return s.mask != mortal;
		}
		public void AddPotion(string pot, int pow = 1) {
			potions.Set(pot, potions.Get(pot) + pow);
		}
		public bool Cancels(string eff) {
			return potions.Get(eff) > 0;
		}
		/// <summary>
		/// Unlike Name, this longer label adds the owner's possessive, the second substance for
		/// non-samples, and a listing of the potion effects.
		/// </summary>
		public override string ToString() {
			if (name != null) {
				return name.CapitalizeAll();
			}
			if (banish != null) {
				if (banish.identified) {
					return ((Drama.Element)banish).name + " banishment spell, level " + bpower;
				}
				else {
					return banish.creature.name + " divination spell, level " + bpower;
				}
			}
			var n = "";
			if (identified && actor != null) {
				if (actor.identified || mortal) {
					n = ((Drama.Element)actor).name + "'s ";
				}
				else {
					n = actor.creature.name + "'s ";
				}
			}
			n += substance_1;
			if (substance_1 != substance_2 && !sample) {
				n = n + " + " + substance_2;
			}
			if (potions.Any()) {
				n = n + ": " + potions.Select(p => Challenge.Spell.Name(p.Key, p.Value)).ToListingAnd();
			}
			return n;
		}
		public string Name { get {
			if (name != null) {
				return name.CapitalizeAll();
			}
			if (identified && sample) {
				// The actor's own name is used once the actor is identified or the flask is
				// mortal. Otherwise only the creature name is given.
				if (actor.identified || mortal) {
					return ((Drama.Element)actor).name;
				}
				else {
					return actor.creature.name;
				}
			}
			return substance;
		}}
		public string Desc { get {
			return potions.Select(p => Challenge.Spell.Name(p.Key, p.Value)).ToListingAnd();
		}}
		/// <summary>
		/// Each potion in the substance type's "potions" detail gains 1 power. Mixing a substance
		/// with itself therefore doubles its effects.
		/// </summary>
		public void Add(string sub) {
			if (TypeElement.Types.ContainsKey(sub)) {
				var sp = TypeElement.Types[sub].DetailAsStrings("potions");
				if (sp != null) {
					int pow = 1;
					foreach (var s in sp) {
						AddPotion(s, pow);
					}
				}
			}
		}
		/// <summary>
		/// Picks the two substances independently, so they may coincide.
		/// </summary>
		public Flask(): this(Universe.Available.Rnd(), Universe.Available.Rnd()) {
		}
		public Flask(string s1): this(s1, s1) {
		}
		public Flask(string s1, string s2) {
			var dark = new List<Color>();
			var light = new List<Color>();
			foreach (var c in World.Colors.Values) {
				// Splits the world colours by brightness so one light colour can serve as the
				// glass highlight and one dark colour as the glass tint.
				if (c.GetBrightness() < 0.6f) {
					dark.Add(c);
				}
				else {
					light.Add(c);
				}
			}
			// A "*" in either slot replaces both with the same random available substance.
			if (s1 == "*" || s2 == "*") {
				s1 = s2 = Universe.Available.Rnd();
			}
			substance_1 = s1;
			substance_2 = s2;
			Add(s1);
			Add(s2);
			if (s1 == s2) {
				// Only single-substance flasks get a bitmap from the element table.
				bmp.bitmap = Universe.ElementToBitmap.Get(s1);
			}
			color = World.Colors[Universe.ElementToColor[substance_1]];
			color2 = World.Colors[Universe.ElementToColor[substance_2]];
			color3 = Rand.Rnd(light);
			color3 = Color.FromArgb(200, color3.R, color3.G, color3.B);
			color4 = Rand.Rnd(dark);
			color4 = Color.FromArgb(30, color4.R, color4.G, color4.B);
			var pts = new List<Point>();
			var d = 70;
			var dots = Rand.Rnd(4, 10);
			// Forces an even point count, so 5 becomes 6.
			if (dots % 2 == 1) dots++;
			float angle1 = Rand.Rnd(5, 20);
			var angle3 = -angle1;
			// Spreads the outline over the circle, leaving a gap of 2*angle1 degrees for the neck.
			// With angle1 10 and 6 dots the step is 68, giving points at 10, 78, 146, 214, 282 and
			// 350 degrees.
			var angle2 = 360 - angle1 + angle3;
			angle2 /= dots - 1;
			for (var i = 0; i < dots; i++) {
				var ff = angle1 + angle2 * i;
				var x = deg_x(ff, d);
				var y = deg_y(ff, d);
				pts.Add(new Point(x, y));
			}
			scale = Rand.Rnd(1.2f, 1.5f);
			if (Rand.Chance(7)) {
				scale *= 1.8f;
			}
			// The liquid line sits at 50 to 80 percent of 140 units. It is scaled along with the
			// outline so it stays in proportion.
			level = Rand.Rnd(0.5f, 0.8f) * 140;
			scale *= 0.5f;
			level *= scale;
			pts = Scale(pts, scale, scale);
			pts = Scale(pts, Rand.Rnd(0.9f, 1f), Rand.Rnd(0.9f, 1f));
			pts = Bottom(pts);
			// The liquid polygon is taken before the neck points are added.
			ipts = Subdivide(pts);
			int yoff = Rand.Rnd(40, 100);
			var p1 = pts[pts.Count - 1];
			var p2 = pts[0];
			int w = p2.X - p1.X;
			int w2 = w / 2;
			// w2 ends between -w/2 and 0. Both neck points shift by it in mirrored directions,
			// giving a symmetric neck of random width.
			w2 = Rand.Rnd(0, w2);
			w2 -= w / 2;
			pts.Insert(0, new Point(p2.X + w2, p2.Y - yoff));
			pts.Add(new Point(p1.X - w2, p1.Y - yoff));
			opts = Extrude(20, Subdivide(pts));
		}
		public Pic bmp = new Pic();
		Color Sat(Color c) {
			return Core.Sat(c);
		}
		public override void Draw(Graphics g) {
			// last_sat starts at -1, so the first Draw always builds the icon.
			if (icon == null || last_sat != Core.Scheme) {
				last_sat = Core.Scheme;
				icon = new Bitmap(32, 64);
				using (var ig = Graphics.FromImage(icon)) {
					ig.Clear(Color.Transparent);
					// Puts the bottle's origin near the icon's bottom centre. The 1/8 scale fits
					// the large shape into 32x64 pixels, which Draw then enlarges 8x.
					ig.TranslateTransform(16, 56);
					ig.ScaleTransform(0.125f, 0.125f);
					DrawIcon(ig);
				}
			}
			var im = g.InterpolationMode;
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.DrawImage(icon, -128, -448, 256, 512);
			// Clicks go to clkover when it is set, and to the flask itself otherwise.
			Core.Surface.AddRectangle(g, clkover ?? this, -100, -400, 200, 400);
			g.InterpolationMode = im;
		}
		public object clkover;
		public void DrawIcon(Graphics g) {
			var state = g.Save();
			g.FillPolygon(Drawing.Brush(140), outer);
			var c_state = g.Save();
			// Clips to the area below y = -level, so the liquid fills only up to its level.
			g.IntersectClip(new Rectangle(-500, -(int)level, 1000, 1000));
			g.FillPolygon(new SolidBrush(Sat(color)), inner);
			var tx1 = new LinearGradientBrush(new PointF(-100 * scale, 100 * scale), new PointF(180 * scale, -50 * scale), Sat(color), Sat(color2));
			g.FillPolygon(tx1, inner);
			// Drops the liquid clip while keeping the earlier saved state for the final restore.
			g.Restore(c_state);
			var tx2path = new GraphicsPath();
			tx2path.AddPolygon(outer);
			var tx2 = new PathGradientBrush(tx2path);
			tx2.CenterColor = Sat(color3);
			var pt = tx2.CenterPoint;
			// Moves the highlight centre right and down in proportion to scale.
			tx2.CenterPoint = new PointF(pt.X + 30 * scale, pt.Y + 15 * scale);
			tx2.SurroundColors = new Color[] {Sat(color4)};
			g.FillPolygon(tx2, outer);
			Visual.DrawPolyline(g, new Pen(Color.FromArgb(70, 0, 0, 0)), outer);
			g.Restore(state);
		}
	}
}
