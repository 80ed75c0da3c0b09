/*
 * Draws a bordered grid chart of size w by h, centred horizontally on its anchor and pinned at the
 * corners and edge midpoints. Colors come from back and ink, and the graphics state is saved and
 * restored around the drawing.
 */
using Drama;
using Engine;
using System.Drawing;
using Layout = Engine.Layout;
using Library;

namespace Game
{
	class Chart : WallDecoration
	{

		public int w;
		public int h;
		public Color back = Color.White;
		public Color ink = Color.Black;

		public override string ToString()
		{
			return "This is our readers number chart, updated when each new issue is published.";
		}

		public override void Draw(System.Drawing.Graphics g)
		{
			base.Draw(g);
			var s = g.Save();
			// Shifting left by half the width centres the chart on the decoration's origin.
			g.TranslateTransform(-w / 2, 0);
			g.FillRectangle(new SolidBrush(back), 0, 0, w, h);
			var pen = new Pen(ink);
			var pen2 = new Pen(ink, 3);
			g.DrawRectangle(pen, 0, 0, w, h);

			int pad = 15;
			int grid = 10;
			// Counts of 10-pixel cells inside the 15-pixel padding; for example, w = 200 gives 17.
			int aw = (w - (2 * pad)) / grid;
			int ah = (h - (2 * pad)) / grid;

			for (int i = 0; i < ah; i++)
			{
				// Every fourth line is drawn in ink and the rest in dark gray; the horizontal
				// lines are offset by one.
				g.DrawLine(((i - 1) % 4 == 0) ? pen : Pens.DarkGray, pad, pad + i * grid, w - pad, pad + i * grid);
			}
			for (int i = 0; i < aw; i++)
			{
				g.DrawLine(((i - 0) % 4 == 0) ? pen : Pens.DarkGray, pad + i * grid, pad, pad + i * grid, h - pad);
			}

			var s2 = g.Save();
			g.IntersectClip(new Rectangle(pad, pad, w - (2 * pad), h - (2 * pad)));
			g.Restore(s2);
			g.DrawRectangle(pen2, pad, pad, w - (2 * pad), h - (2 * pad));

			// Six pins: the four corners and the midpoints of the top and bottom edges.
			g.DrawPin(0, 0, Color.White, 8, pin: true);
			g.DrawPin(w / 2, 0, Color.White, 8, pin: true);
			g.DrawPin(w, 0, Color.White, 8, pin: true);
			g.DrawPin(0, h, Color.White, 8, pin: true);
			g.DrawPin(w / 2, h, Color.White, 8, pin: true);
			g.DrawPin(w, h, Color.White, 8, pin: true);


			g.Restore(s);
		}
	}
}
