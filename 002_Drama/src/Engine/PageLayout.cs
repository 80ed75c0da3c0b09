/*
 * Combines screenshots into one printable bitmap. Two screenshots sit side by side on the top row,
 * and a background image, stretched to the full row width, sits below them. Layout reports the
 * same rectangles and overall size without drawing, so a caller can place things in advance. Print
 * expects screenshots to hold at least three bitmaps in order: background first, then the two
 * cells. It clears the list after drawing.
 */
using System.IO.Compression;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

using Engine;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Engine {
    public class PageLayout {

        public int xres, yres;
        /// <summary>
        /// Three screenshots are exactly what one print uses: one background and two cells.
        /// </summary>
        public bool full { get { return screenshots.Count == 3; } }
        public List<Bitmap> screenshots = new List<Bitmap>();
        public Color bgrnd = Color.White;
        public PageLayout(int x, int y) {
            xres = x;
            yres = y;
        }
        /// <summary>
        /// First rectangle is the background, then one per cell. comw and comh include the 20-pixel
        /// margins. Only when vert is set do comh and the background position leave room for the
        /// cell row above, matching Print. Without vert the background starts at the top margin.
        /// </summary>
        public List<Rectangle> Layout(out int comw, out int comh, bool vert = false) {
            var result = new List<Rectangle>();
            int xcnt = 2, ycnt = 1, xgap = 15, gap = 15;
            // For xres 320 and yres 200: w1 = 655, and the background height keeps the screen
            // aspect, 200 * 655 / 320 = 409 after integer division.
            int w1 = xres * xcnt + (xcnt - 1) * xgap,
                comph = ycnt * yres + (ycnt - 1) * gap,
                h1 = yres * w1 / xres,
                marx = 20,
                mary = 20;
            comw = w1 + marx * 2; // complete layout size including borders and margins
            comh = h1 + mary * 2;
            if (vert) comh += gap + comph;
            int x0 = marx,
              y0 = mary + (vert ? comph + gap : 0);
            result.Add(new Rectangle(x0, y0, w1, h1));// background image
            for (int j = 0; j < xcnt; ++j)
                for (int i = 0; i < ycnt; ++i) {
                    // Cell j starts xres + xgap pixels after the previous one, so the 320-wide
                    // example cells start at x 20 and 355.
                    int x = j * (xres + xgap); // cell position with gaps
                    int y = i * (yres + gap);
                    x += marx;
                    y += mary; // apply margins
                    result.Add(new Rectangle(x, y, xres, yres));
                }
            return result;
        }
        public Bitmap Print() {
            int xcnt = 2, ycnt = 1, xgap = 15, gap = 15;
            int w1 = xres * xcnt + (xcnt - 1) * xgap,
                h2 = ycnt * yres + (ycnt - 1) * gap,
                h1 = yres * w1 / xres,
                marx = 20,
                mary = 20;
            int ww = w1 + marx * 2, // complete layout size including borders and margins
                hh = h1 + gap + h2 + mary * 2;
            var bmp = new Bitmap(ww, hh);
            using (var g = Graphics.FromImage(bmp)) {
                // Nearest-neighbour keeps pixel art blocky when the background is stretched.
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.Clear(bgrnd);
                // Cell screenshots start at index 1, because index 0 is the background.
                int m = 1;
                // full screenshots
                for (int j = 0; j < xcnt; ++j)
                    for (int i = 0; i < ycnt; ++i) {
                        int x = j * (xres + xgap); // cell position with gaps
                        int y = i * (yres + gap);
                        x += marx;
                        y += mary; // apply margins
                        g.DrawImage(screenshots[m + i * xcnt + j], x, y);
                    }
                // background
                int x0 = marx,
                  y0 = mary + h2 + gap;
                g.DrawImage(screenshots[0], new Rectangle(x0, y0, w1, h1));// background image
            }
            // Emptying the list lets the next three screenshots start a fresh page.
            screenshots.Clear();
            return bmp;
        }
    }
}
