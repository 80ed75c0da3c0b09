/*
 * Builds and holds every shared game image, either loaded by resource name or drawn in code, and
 * renders the title, chapter and game-over splash screens. A static constructor fills the sprite
 * sheets and single bitmaps and derives new images from them, such as a half-size hero sheet,
 * device panels and a magnifier mask. The splash methods draw outlined, centred text onto a
 * magenta-cleared bitmap stored in Splash. Each piece of text drawn is also appended to a static
 * string, which SplashEnd puts on the system clipboard. The Bitmap overloads look up images by
 * name, falling back to a type's icon and then to Error.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Drama;
using Environment;
using Engine;
using Library;

namespace Game {
	static class Sprites {
		public static SpriteLib
			Clip0 = new SpriteLib(32, 64, 2),
			Clip1 = new SpriteLib(32, 64, 2),
			Icons = new SpriteLib(96, 96, 10),
			Doors = new SpriteLib(96, 96, 10),
			Heroes = new SpriteLib(96, 127, 10),
			HeroesMini = new SpriteLib(48, 64, 10),
			Photos = new SpriteLib(64, 64, 1),
			MiniIcons = new SpriteLib(14, 14, 20),
			MenuIcons = new SpriteLib(10, 10, 8),
			IdentiKit = new SpriteLib(128, 155, 5),
			Faces0 = new SpriteLib(128, 155, 4),
			Faces1 = new SpriteLib(128, 155, 4);
		public static Bitmap
			Backdrop, Blackboard, Eye, Chart, Clock, Map, Audio, Alchem, Alchem1, Alchem2, Alchem3, Alchem4, Press, Pause, Desk, Typewriter,
			Wall, WallCopy, Wall1, Wall2, Splash, Shadow0, Shadow1, Shadow3, Starchart, Car, Window, Frame, DevButton0, Intro, Logo, Error, Tvset,
			Osci, Pad, FingerPrints, FingerMask, MGlass, MGlassMask, Reagent, Sample, Brain, Blood, Spell;

		/// <summary>
		/// Runs once, before the first use of any member. Each sprite sheet gets its bitmap before
		/// Init is called on it. The hero sheet is scaled into HeroesMini before either is
		/// quantized, so the small copy is scaled from the full-colour source.
		/// </summary>
		static Sprites() {
			Heroes.bmp = LoadResource("heroes");
			Doors.bmp = LoadResource("doors");
			Icons.bmp = LoadResource("icons");
			Photos.bmp = LoadResource("photo3");
			Clip0.bmp = LoadResource("clip");
			Clip1.bmp = LoadResource("clip1");
			MiniIcons.bmp = LoadResource("mini_icons");
			MenuIcons.bmp = LoadResource("menuicons");
			IdentiKit.bmp = LoadResource("identikit");
			Faces0.bmp = LoadResource("faces0");
			Faces1.bmp = LoadResource("faces1");
			Heroes.Init();
			Photos.Init();
			Icons.Init();
			IdentiKit.Init();
			Faces0.Init();
			Faces1.Init();
			using (Graphics g = Graphics.FromImage(HeroesMini.bmp)) {
				// The 96-wide, 127-high hero cells on the 10-column sheet (960 by 127) are drawn
				// into 480 by 64, halving each cell to roughly 48 by 64.
				g.DrawImage(Heroes.bmp, 0, 0, 480, 64);
			}
			SpriteLib.ImageQuantize(Heroes.bmp, 6);
			SpriteLib.ImageQuantize(HeroesMini.bmp, 6);
			Intro = LoadResource("intro");
			MGlass = LoadResource("mglass");
			Alchem = LoadResource("alchem");
			Alchem1 = LoadResource("alchem1");
			Alchem2 = LoadResource("alchem2");
			Alchem3 = LoadResource("alchem3");
			Alchem4 = LoadResource("alchem4");
			Backdrop = LoadResource("backdrop");
			Blackboard = LoadResource("bboard");
			Eye = LoadResource("eye");
			Map = LoadResource("map");
			Chart = LoadResource("chart");
			Clock = LoadResource("clock");
			Audio = LoadResource("cas1");
			Press = LoadResource("press");
			Pause = LoadResource("pause");
			Desk = LoadResource("desk");
			Wall = LoadResource("wall");
			// Wall is loaded a second time so ClearWall can restore it from an unmodified copy.
			// Only Wall is quantized below, not WallCopy.
			WallCopy = LoadResource("wall");
			Wall1 = LoadResource("wall1");
			Typewriter = LoadResource("typewriter");
			Shadow0 = LoadResource("shadow0");
			Shadow1 = LoadResource("shadow1");
			Shadow3 = LoadResource("shadow3");
			Starchart = LoadResource("starchart");
			Window = LoadResource("window2");
			Car = LoadResource("car");
			Frame = LoadResource("frame1");
			DevButton0 = LoadResource("devbutton0");
			FingerPrints = LoadResource("fprint");
			FingerMask = LoadResource("finger");
			Error = LoadResource("loc_mansion");
			Sample = LoadResource("sample");
			Reagent = LoadResource("reagent");
			Brain = LoadResource("brain");
			Blood = LoadResource("blood");
			Spell = LoadResource("potion");
			SpriteLib.ImageDarken(Car, 2);
			SpriteLib.ImageQuantize(Wall, 6);
			SpriteLib.ImageQuantize(Wall1, 6);
			SpriteLib.ImageQuantize(Error, 6);

			// Pad and Osci are built in code, not loaded. Tvset gets a screen image drawn over its
			// panel, with magenta pixels left out.
			Pad = CreateDevicePad(206, 21);
			Osci = CreateDeviceFront(220, 60);
			Tvset = CreateDeviceFront(226, 176);
			using (Graphics g = Graphics.FromImage(Tvset)) {
				g.DrawImageMask(LoadResource("screen"), 18, 10, Color.Magenta);
			}

			// Pixels with full red and no green become fully transparent in the mask. Every other
			// pixel becomes black at alpha 150, giving a darkened surround around the lens.
			MGlassMask = new Bitmap(MGlass.Width, MGlass.Height);
			for (int x = 0; x < MGlass.Width; x++) {
				for (int y = 0; y < MGlass.Height; y++) {
					Color c = MGlass.GetPixel(x, y);
					if (c.R == 255 && c.G == 0) {
						MGlassMask.SetPixel(x, y, Color.Transparent);
					}
					else {
						MGlassMask.SetPixel(x, y, Color.FromArgb(150, 0, 0, 0));
					}
				}
			}
		}
		/// <summary>
		/// Draws the untouched copy over Wall, discarding anything drawn onto it since loading.
		/// </summary>
		public static void ClearWall() {
			using (Graphics g = Graphics.FromImage(Wall)) g.DrawImage(WallCopy, 0, 0);
		}
		/// <summary>
		/// Uses entry chp of the comma-separated numeral list, counting from zero, so chp 2 gives
		/// "Chapter III". No SplashBegin is called, so the text is appended to whatever clipboard
		/// text is already held.
		/// </summary>
		public static void Chapter(int chp) {
			Splash = new Bitmap(376, 576);
			using (Graphics g = Graphics.FromImage(Splash)) {
				g.Clear(Color.Magenta);
				DrawSplashText(g, 188, 15, "Chapter " + "I,II,III,IV,V,VI,VII,VIII,IX,X".MakeFlags(',')[chp], Engine.Fonts.Font("title1", 32, FontStyle.Bold), Brushes.White, Brushes.Black);
			}
		}
		/// <summary>
		/// Shared with printstat. Init does not reset it, so each stat line continues 15 pixels
		/// below the last.
		/// </summary>
		static int ypos = 195;
		/// <summary>
		/// Set by the using statement in Init, so printstat draws on that splash bitmap. It is
		/// unusable after the using block disposes it.
		/// </summary>
		static Graphics g;
		static void printstat(string stat, int val) {
			DrawSplashText(g, 188, ypos, stat + val, FancyText.Serif1B, Brushes.White, Brushes.Black);
			ypos += 15;
		}
		/// <summary>
		/// Builds the title splash: the title, the release and version, credits, then one line per
		/// content count taken from the Mythos, Equipment and Ability tables. The finished bitmap
		/// is kept as Logo.
		/// </summary>
		public static void Init() {
			SplashBegin();
			Splash = new Bitmap(376, 576);
			using (g = Graphics.FromImage(Splash)) {
				g.Clear(Color.Magenta);
				DrawSplashText(g, 108, 45, "The", Engine.Fonts.Font("title1", 32, FontStyle.Bold), Brushes.White, Brushes.Black);
				DrawSplashText(g, 188, 60, "Daily Chthonicle", Engine.Fonts.Font("title1", 36, FontStyle.Bold), Brushes.White, Brushes.Black);
				DrawSplashText(g, 188, 125, World.Release + " " + World.Version, FancyText.Serif1B, Brushes.White, Brushes.Black);
				DrawSplashText(g, 188, 150, "Created by Alex Example, 2016", FancyText.Serif1B, Brushes.White, Brushes.Black);
				DrawSplashText(g, 188, 165, "Music by Sam Sample, 2016", FancyText.Serif1B, Brushes.White, Brushes.Black);
				SplashNL();
				printstat("Monster types: ", Mythos.Roles("gang,supernatural", false, false, false).Count);
				printstat("Quest types: ", Mythos.Roles("quest,parade", false, false, false).Count);
				printstat("Items, Tomes & Artefacts: ", Equipment.Index.Count + Equipment.Artefacts.Count);
				printstat("Encounters: ", Mythos.Roles("barrier", false, false, false).Count);
				printstat("Events: ", Mythos.Roles("script", false, false, false).Count);
				printstat("Abilities: ", Ability.Index.Count);
				printstat("Role types: ", Mythos.Roles("person", false, false, false).Count);
				printstat("Substances: ", Mythos.Roles("substance", false, false, false).Count);
			}
			SplashEnd();
			Logo = Splash;
		}

		static void SplashBegin() {
			clipboard = "";
		}
		static void SplashNL() {
			clipboard += System.Environment.NewLine;
		}
		static void SplashEnd() {
			if (clipboard != null) Clipboard.SetText(clipboard);
		}
		static string clipboard;
		/// <summary>
		/// Builds a 4096-pixel-tall bitmap so a long cast list fits. In skirmish mode it returns
		/// after the title, so SplashEnd and the cutscene are never reached.
		/// </summary>
		public static void GameOver() {
			SplashBegin();
			Splash = new Bitmap(376, 4096);
			using (Graphics g = Graphics.FromImage(Splash)) {
				g.Clear(Color.Magenta);
				DrawSplashText(g, 188, 50, "Thank you for playing", FancyText.Serif1B, Brushes.White, Brushes.Black);
				DrawSplashText(g, 108, 55, "The", Engine.Fonts.Font("title1", 32, FontStyle.Bold), Brushes.White, Brushes.Black);
				DrawSplashText(g, 188, 70, "Daily Chthonicle", Engine.Fonts.Font("title1", 36, FontStyle.Bold), Brushes.White, Brushes.Black);
				if (World.Skirmishing) {
					return;
				}
				SplashNL();
				DrawSplashText(g, 188, 150, "The Cast:", FancyText.Serif2, Brushes.White, Brushes.Black);
				SplashNL();
				int ypos = 190;
				foreach (Actor actor in Episode.Protagonists) {
					if (World.Breakup.ContainsKey(actor)) {
						string bio = World.Breakup[actor];
						DrawSplashText(g, 188, ypos, actor.name.CapitalizeAll(), Engine.FancyText.Serif15B, Brushes.White, Brushes.Black);
						SplashNL();
						ypos += 30;
						if (actor.humanoid) {
							// A creature forces the job to "vagrant" when there is none and
							// replaces the cultist tag with the creature's type. The shorter of
							// job and addition goes last, e.g. "clerk" plus "cultist" gives
							// "cultist clerk".
							var job = actor.job == null ? null : actor.job.type;
							string addition = actor.cultist ? "cultist" : null;
							if (actor.creature != null) {
								if (job == null) job = "vagrant";
								addition = actor.creature.tmpl.type;
							}
							if (addition != null) {
								if (job == null) job = addition;
								else if (job.Length < addition.Length) job = addition + " " + job;
								else job = job + " " + addition;
							}
							if (job != null) {
								DrawSplashText(g, 188, ypos, "The " + job.CapitalizeAll(), Engine.FancyText.Serif1B, Brushes.White, Brushes.Black);
								ypos += 15;
							}
						}
						// A death value whose text contains a space is prefixed to the biography
						// as its own sentence.
						if (actor.dead && actor.death.ToString().Contains(" ")) {
							bio = actor.death.ToString().Capitalize() + ". " + bio;
						}
						// Each ". " becomes ".#" before wrapping at 60 through LineBreak. Each
						// returned line takes 15 pixels.
						foreach (string w in bio.Replace(". ", ".#").LineBreak(60)) {
							DrawSplashText(g, 188, ypos, w, Engine.FancyText.Serif1B, Brushes.White, Brushes.Black);
							ypos += 15;
						}
						ypos += 15;
						SplashNL();
					}
				}
			}
			SplashEnd();
			// The callback handed to Cutscene.Begin calls SaveGame.Abort on "dc.sav".
			Cutscene.Begin(() => {
				SaveGame.Abort("dc.sav");
			}, false);
		}
		/// <summary>
		/// Draws the text in brush o at four 1-pixel offsets, then in brush i on top, giving a
		/// 1-pixel outline. Single-bit rendering keeps the edges hard against the magenta
		/// background. The text plus a newline is also appended to the clipboard string.
		/// </summary>
		public static void DrawSplashText(Graphics g, int x, int y, string text, Font Font1, Brush o, Brush i) {
			g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			g.DrawString(text, Font1, o, x-1, y, Engine.FancyText.FormatC);
			g.DrawString(text, Font1, o, x+1, y, Engine.FancyText.FormatC);
			g.DrawString(text, Font1, o, x, y-1, Engine.FancyText.FormatC);
			g.DrawString(text, Font1, o, x, y+1, Engine.FancyText.FormatC);
			g.DrawString(text, Font1, i, x, y, Engine.FancyText.FormatC);
			clipboard += text;
			SplashNL();
		}
		/// <summary>
		/// The gradient runs from 130 pixels above the top to 40 below the bottom, slightly tilted.
		/// Three translucent rectangles of widths 6, 4 and 2 build darker shading near the edges.
		/// The last rounded outline, drawn one pixel outside the bitmap, paints the corners back to
		/// magenta.
		/// </summary>
		public static Bitmap CreateDeviceFront(int w, int h) {
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b)) {
				g.Clear(Color.Magenta);
				System.Drawing.Drawing2D.LinearGradientBrush gradient = new System.Drawing.Drawing2D.LinearGradientBrush(new PointF(w / 2 + 20, -130), new PointF(w / 2 - 20, h + 40), Color.White, Color.Black);
				g.FillRectangle(gradient, 0, 0, w, h);
				g.DrawRectangle(new Pen(Color.FromArgb(100, 0, 0, 0), 6), 2, 0, w - 4, h);
				g.DrawRectangle(new Pen(Color.FromArgb(70, 0, 0, 0), 4), 2, 0, w - 4, h);
				g.DrawRectangle(new Pen(Color.FromArgb(50, 0, 0, 0), 2), 2, 0, w - 4, h);
				g.DrawRRect(Pens.Black, 1, 1, w - 2, h - 2);
				g.DrawRRect(Pens.White, 0, 0, w, h);
				g.DrawRRect(Pens.Magenta, -1, -1, w + 2, h + 2);
			}
			// The noise count is a quarter of the pixel count, e.g. 220 by 60 gives 3300.
			SpriteLib.ImageNoise2(b, b.Width * b.Height / 4, 16);
			SpriteLib.ImageDither(b, 4);
			return b;
		}
		/// <summary>
		/// Unlike the front panel, the shading rectangles reach 2 pixels past the top and bottom,
		/// so only the side edges show the shading. Plain square outlines are used instead of
		/// rounded ones.
		/// </summary>
		public static Bitmap CreateDevicePad(int w, int h) {
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b)) {
				g.Clear(Color.Magenta);
				System.Drawing.Drawing2D.LinearGradientBrush gradient = new System.Drawing.Drawing2D.LinearGradientBrush(new PointF(w / 2 + 20, -130), new PointF(w / 2 - 20, h + 40), Color.White, Color.Black);
				g.FillRectangle(gradient, 0, 0, w, h);
				g.DrawRectangle(new Pen(Color.FromArgb(100, 0, 0, 0), 6), 2, -2, w - 4, h + 4);
				g.DrawRectangle(new Pen(Color.FromArgb(70, 0, 0, 0), 4), 2, -2, w - 4, h + 4);
				g.DrawRectangle(new Pen(Color.FromArgb(50, 0, 0, 0), 2), 2, -2, w - 4, h + 4);
				g.DrawRectangle(Pens.Black, 1, 1, w - 3, h - 3);
				g.DrawRectangle(Pens.White, 0, 0, w - 1, h - 1);
			}
			SpriteLib.ImageNoise2(b, b.Width * b.Height / 4, 16);
			SpriteLib.ImageDither(b, 4);
			return b;
		}
		public static Bitmap LoadResource(string res) {
			return SpriteLib.LoadResource(res);
		}
		/// <summary>
		/// A null name returns Error without consulting SpriteLib.
		/// </summary>
		public static Bitmap Bitmap(string res) {
			if (res == null) return Error;
			return SpriteLib.Bitmap(res);
		}
		public static Bitmap Bitmap(TypeElement type) {
			return Bitmap(type.type, type);
		}
		/// <summary>
		/// Spaces become underscores before lookup, so "old man" is looked up as "old_man". If that
		/// fails, the type's "icon" detail is tried, and Error is returned when nothing is found.
		/// </summary>
		public static Bitmap Bitmap(string name, TypeElement type) {
			Bitmap result = Bitmap(name.Replace(" ", "_"));
			if (result == null && type != null) {
				result = Bitmap(type.Detail("icon"));
			}
			return result ?? Error;
		}
	}
}
