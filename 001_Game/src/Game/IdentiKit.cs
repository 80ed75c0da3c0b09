/*
 * Composes random faces from tile sheets by drawing one face tile and overlaying the top of
 * another. Init registers three sheets and builds a pool of parts, one per tile and bit value.
 * GetPart hands parts out from that pool: first fresh ones, then mirrored reuses, until Restore
 * refills it. Draw itself picks tiles directly with Rand.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Drama;
using Library;
using Engine;
using Adventure;

namespace Game
{
	class IdentiKit: Visual {
		public bool fem;
		class kitsrc {
			public Bitmap sk;
			public int tw, th;
			/// <summary>
			/// Highest tile index: a 5x2 sheet gives 9.
			/// </summary>
			public int mx { get {return tw * th - 1;}}
		}
		class kitpart {
			public kitsrc src;
			public int grp, cls, bit;
			public int x, y;
		}
		static List<kitsrc> sources = new List<kitsrc>();
		static List<kitpart> parts = new List<kitpart>();
		static List<kitpart> may = new List<kitpart>();
		static List<kitpart> used = new List<kitpart>();
		static List<kitpart> used_m = new List<kitpart>();
		public static void AddSource(Bitmap bmp, int tw, int th) {
			sources.Add(new kitsrc { sk = bmp, tw = tw, th = th });
		}
		public static void AddRange(int src, int grp, int cls, int bit) {
			var s = sources[src];
			for (int y = 0; y < s.th; y++) {
				for (int x = 0; x < s.tw; x++) {
					parts.Add(new kitpart {x = x, y = y, grp = grp, cls = cls, bit = bit, src = s});
				}
			}
		}
		public static void Init() {
			AddSource(Sprites.Bitmap("faces0"), 4, 4);
			AddSource(Sprites.Bitmap("faces1"), 4, 4);
			AddSource(Sprites.Bitmap("identikit"), 5, 2);
			AddRange(0, 0, 0, 0);
			AddRange(0, 0, 0, 1);
			AddRange(1, 0, 1, 0);
			AddRange(1, 0, 1, 1);
			AddRange(2, 1, 0, 0);
			AddRange(2, 1, 0, 1);
			Restore();
		}
		public static void Restore() {
			may.Clear();
			used.Clear();
			used_m.Clear();
			may.AddRange(parts);
		}
		/// <summary>
		/// Once the fresh pool is exhausted, unmirrored picks come back mirrored and mirrored picks
		/// come back unmirrored. Each part can therefore be handed out twice, and after that r
		/// stays null.
		/// </summary>
		static kitpart GetPart(int grp, int cls, int bit, out bool mirror) {
			var r = Rand.RndSafe(may);
			mirror = false;
			if (r != null) {
				mirror = Rand.Chance(1);
				if (mirror) {
					used_m.Add(r);
				}
				else {
					used.Add(r);
				}
				may.Remove(r);
			}
			else {
				if (used.Any()) {
					r = used.Rnd();
					used.Remove(r);
					mirror = true;
				}
				else if (used_m.Any()) {
					r = used_m.Rnd();
					used_m.Remove(r);
				}
			}
			return r;
		}
		public override void Draw(Graphics g) {
			var src = fem ? Sprites.Faces1 : Rand.Chance(1) ? Sprites.IdentiKit : Sprites.Faces0;
			var w = src == Sprites.IdentiKit ? 5 : 4;
			// Tile count minus one for the 5x2 or the 4x4 sheet. Column and row come from bot % w
			// and bot / w, so 7 on the 4-wide sheet gives 3 and 1.
			var mx = src == Sprites.IdentiKit ? 9 : 15;
			var bot = Rand.Rnd(0, mx);
			var top = Rand.Rnd(0, mx);
			// yy shifts the lower face down by 0 to 5, and the clip below grows with it.
			var yy = Rand.Rnd(0, 5);
			if (Rand.Chance(1)) {
				src.Blit(g, bot % w, 0, yy, bot / w);
			}
			else {
				src.BlitFlip(g, bot % w, 0, yy, bot / w);
			}
			// Limits the second tile to rows above 80 + yy - 1, so it replaces only the top of the
			// first face.
			g.SetClip(new Rectangle(0, 0, 128, 80 + yy - 1));
			if (Rand.Chance(1)) {
				src.Blit(g, top % w, 0, 0, top / w);
			}
			else {
				src.BlitFlip(g, top % w, 0, 0, top / w);
			}
		}
	}
}
