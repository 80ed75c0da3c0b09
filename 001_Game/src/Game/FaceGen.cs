/*
 * Builds a table of candidate points from a face sprite and scatters translucent dark rectangles
 * over them to sketch a face. FaceGenSource.Init must run before Render, since Render reads the
 * static Source. Init shrinks the sprite to 40x50 and keeps each pixel whose horizontal and
 * vertical 9-pixel windows each hold at least one dark or off-edge pixel, storing those two
 * counts. FaceGen.Render draws a random subset of those points, scaled to the requested size, with
 * rectangle sizes growing with the counts.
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
	public class FaceGenSource {
		public class PointGen {
			public int x;
			public int y;
			public int c;
			public int cx;
			public int cy;
		}
		public Bitmap source;
		public int cell = 4;
		public List<PointGen> gen = new List<PointGen>();
		public FaceGenSource() {
			source = Sprites.Bitmap("fk_m_0");
			var s = new Bitmap(40, 50);
			using (var g = Graphics.FromImage(s)) {
				g.DrawImage(source, 0, 0, 40, 50);
			}
			source = s;
			for (int y = 0; y < source.Height; y++) {
				for (int x = 0; x < source.Width; x++) {
					var cxx = CountX(x, y);
					if (cxx > 0) {
						var cyy = CountY(x, y);
						if (cyy > 0) {
							gen.Add(new PointGen { x = x, y = y, cx = cxx, cy = cyy});
						}
					}
				}
			}
		}
		public bool Get(int x, int y) {
			if (x >= 0 && y >= 0 && x < source.Width && y < source.Height) {
				// Pixels with red above 128 count as light. Anything outside the bitmap reads as
				// dark, so pixels near the edges always get nonzero counts.
				return source.GetPixel(x, y).R > 128;
			}
			return false;
		}
		public int Count(int xo, int yo) {
			int s = 0;
			for (int x = xo - cell; x <= xo + cell; x++) {
				for (int y = yo - cell; y <= yo + cell; y++) {
					if (!Get(x, y)) {
						s++;
					}
				}
			}
			return s;
		}
		/// <summary>
		/// Counts dark pixels in the row window of 2*cell+1 pixels centred on (xo, yo). With cell 4
		/// the result runs from 0 to 9.
		/// </summary>
		public int CountX(int xo, int yo) {
			int s = 0;
			for (int x = xo - cell; x <= xo + cell; x++) {
				if (!Get(x, yo)) {
					s++;
				}
			}
			return s;
		}
		public int CountY(int xo, int yo) {
			int s = 0;
			for (int y = yo - cell; y <= yo + cell; y++) {
				if (!Get(xo, y)) {
					s++;
				}
			}
			return s;
		}
		public static FaceGenSource Source;
		public static void Init() {
			Source = new FaceGenSource();
		}
	}
	public class FaceGen {
		public void Render(Graphics g, int pts, int rx, int ry) {
			var src = FaceGenSource.Source;
			var gen = src.gen.Clone();
			int row = src.source.Width;
			int row2 = src.source.Height;
			var sb = Drawing.Brush(128, 0, 0, 0);
			// Each chosen point is removed from the working list so none repeats, and the loop
			// stops early once the list is empty.
			for (int i = 0; i < pts && gen.Any(); i++) {
				var pt = gen.Rnd();
				gen.Remove(pt);
				var x = pt.x;
				var y = pt.y;
				var rx1 = x * rx;
				var ry1 = y * ry;
				// Maps sprite coordinates to output size with integer division: x 20 in the
				// 40-wide sprite with rx 200 gives 100.
				rx1 /= row;
				ry1 /= row2;
				// Darker neighbourhoods give bigger marks: cx 9 yields a 54-wide rectangle centred
				// on the point.
				var wx = pt.cx * 6;
				var wy = pt.cy * 4;
				g.FillRectangle(sb, rx1 - wx / 2, ry1 - wy / 2, wx, wy);
			}
		}
	}
}
