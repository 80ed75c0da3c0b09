/*
 * Lays out and paints GDI+ text as a vertical stack of rows. FancyText keeps a running height h.
 * Each AddLine call places a new Line at that height, copies the style from the dflt template
 * line, and grows h. Draw passes the block's origin and width to every row. DecoratedText feeds a
 * FancyText word by word. It wraps rows beside an iwidth by iheight area at the top left, then at
 * full width below that area. Its Begin, AddLine and End calls must come in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace Engine
{
	// A fancy text can contain several lines, which don't really look like they are part of a text; more like they
	// just happen to be stacked in vertical proximity
	// Line backgrounds are transparent by default.
	public class FancyText
	{
		public static Font Title0;
		public static Font Title1;
		public static Font Note0;
		public static Font Note1;
		public static Font Note2;
		public static Font Note3;
		public static Font DC;
		public static Font DC0;

		/// <summary>
		/// Newline sequence of the current platform.
		/// </summary>
		public static string NL = System.Environment.NewLine;

		/// <summary>
		/// The Font constructor without a unit takes sizes in points; these use the generic
		/// monospace family.
		/// </summary>
		public static Font Font04B = new Font(FontFamily.GenericMonospace,4.0f,FontStyle.Bold);
		public static Font Font04 = new Font(FontFamily.GenericMonospace,4.0f);
		public static Font Font03B = new Font(FontFamily.GenericMonospace,5.0f,FontStyle.Bold);
		public static Font Font03 = new Font(FontFamily.GenericMonospace,5.0f);
		public static Font Font02B = new Font(FontFamily.GenericMonospace,6.0f,FontStyle.Bold);
		public static Font Font02 = new Font(FontFamily.GenericMonospace,6.0f);
		public static Font Font01 = new Font(FontFamily.GenericMonospace,8.0f);
		public static Font Font01B = new Font(FontFamily.GenericMonospace,8.0f,FontStyle.Bold);
		public static Font Font0 = new Font(FontFamily.GenericMonospace,10.0f);
		public static Font Font0B = new Font(FontFamily.GenericMonospace,10.0f,FontStyle.Bold);
		public static Font Font1 = new Font(FontFamily.GenericMonospace,15.0f);
		public static Font Font1B = new Font(FontFamily.GenericMonospace,15.0f,FontStyle.Bold);
		public static Font Font2 = new Font(FontFamily.GenericMonospace,25.0f,FontStyle.Bold);
		public static Font Font3 = new Font(FontFamily.GenericMonospace,45.0f,FontStyle.Bold);
		public static Font Font0I = new Font(FontFamily.GenericMonospace,10.0f,FontStyle.Italic);
		public static Font Font0BI = new Font(FontFamily.GenericMonospace,10.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font Font1I = new Font(FontFamily.GenericMonospace,15.0f,FontStyle.Italic);
		public static Font Font1BI = new Font(FontFamily.GenericMonospace,15.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font Font2I = new Font(FontFamily.GenericMonospace,25.0f,FontStyle.Bold | FontStyle.Italic);

		public static Font Serif0 = new Font(FontFamily.GenericSerif,5.0f);
		public static Font Serif0B = new Font(FontFamily.GenericSerif,5.0f,FontStyle.Bold);
		public static Font Serif05 = new Font(FontFamily.GenericSerif,7.5f);
		public static Font Serif05B = new Font(FontFamily.GenericSerif,7.5f,FontStyle.Bold);
		public static Font Serif1 = new Font(FontFamily.GenericSerif,10.0f);
		public static Font Serif1B = new Font(FontFamily.GenericSerif,10.0f,FontStyle.Bold);
		public static Font Serif15B = new Font(FontFamily.GenericSerif,15.0f,FontStyle.Bold);
		public static Font Serif2 = new Font(FontFamily.GenericSerif,20.0f,FontStyle.Bold);
		public static Font Serif0I = new Font(FontFamily.GenericSerif,5.0f,FontStyle.Italic);
		public static Font Serif0BI = new Font(FontFamily.GenericSerif,5.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font Serif1I = new Font(FontFamily.GenericSerif,10.0f,FontStyle.Italic);
		public static Font Serif1BI = new Font(FontFamily.GenericSerif,10.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font Serif2I = new Font(FontFamily.GenericSerif,20.0f,FontStyle.Bold | FontStyle.Italic);

		public static Font SSerif0 = new Font(FontFamily.GenericSansSerif,10.0f);
		public static Font SSerif0B = new Font(FontFamily.GenericSansSerif,10.0f,FontStyle.Bold);
		public static Font SSerif1 = new Font(FontFamily.GenericSansSerif,15.0f);
		public static Font SSerif1B = new Font(FontFamily.GenericSansSerif,15.0f,FontStyle.Bold);
		public static Font SSerif2 = new Font(FontFamily.GenericSansSerif,25.0f,FontStyle.Bold);
		public static Font SSerif0I = new Font(FontFamily.GenericSansSerif,10.0f,FontStyle.Italic);
		public static Font SSerif0BI = new Font(FontFamily.GenericSansSerif,10.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font SSerif1I = new Font(FontFamily.GenericSansSerif,15.0f,FontStyle.Italic);
		public static Font SSerif1BI = new Font(FontFamily.GenericSansSerif,15.0f,FontStyle.Bold | FontStyle.Italic);
		public static Font SSerif2I = new Font(FontFamily.GenericSansSerif,25.0f,FontStyle.Bold | FontStyle.Italic);

		public static Font Headline1 = new Font(FontFamily.GenericSerif,22.0f);
		public static Font Headline2 = new Font(FontFamily.GenericSerif,20.0f);
		public static Font Story1 = new Font(FontFamily.GenericSerif,12.0f);
		public static Font Story2 = new Font(FontFamily.GenericSerif,10.0f);
		public static Font Desc = new Font(FontFamily.GenericSerif,16.0f,FontStyle.Bold);

		/// <summary>
		/// Line.Draw tells these apart by reference, so an unsplit row only gets its anchor moved
		/// when its align is one of these shared instances.
		/// </summary>
		public static StringFormat FormatC = new StringFormat {LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Center};
		public static StringFormat FormatL = new StringFormat {LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Near};
		public static StringFormat FormatR = new StringFormat {LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Far};
		public static StringFormat FormatCC = new StringFormat {LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center};

		/// <summary>
		/// One row of a FancyText, with its own offset, size, colors, font and drawing mode.
		/// </summary>
		public class Line
		{
			public Color bg = Color.Transparent;
			public Color fg = Color.Black;
			public string txt;
			public Font font = Font1;
			public StringFormat align = FormatL;
			/// <summary>
			/// x and y are offsets from the parent's origin. h is the row height. A w of 0 or less
			/// means the parent width minus x.
			/// </summary>
			public int x, y, h, w;
			/// <summary>
			/// True draws with ClearType grid fitting, false with one bit per pixel.
			/// </summary>
			public bool quality = true;
			/// <summary>
			/// Only has an effect when split is false.
			/// </summary>
			public bool outline = false;
			/// <summary>
			/// True wraps the text inside the rectangle x, y, w, h. False draws it at a single
			/// anchor point with no wrapping.
			/// </summary>
			public bool split = true;
			/// <summary>
			/// When set, the row's rectangle is registered with Core.Surface under this object.
			/// </summary>
			public object clickable;

			/// <summary>
			/// x, y and w are the parent block's origin and width. The row adds its own offsets to
			/// them.
			/// </summary>
			public void Draw (Graphics g, int x, int y, int w)
			{
				y += this.y;
				x += this.x;
				// Example: parent width 300, this.x 20, this.w 0 gives w = 280.
				if (this.w > 0) w = this.w;
				else w -= this.x;

				// Both colors pass through Core.Sat before a brush is made. A transparent
				// background skips the fill.
				if (bg != Color.Transparent)
					g.FillRectangle(new SolidBrush(Core.Sat(bg)),x,y,w,h);

				if (clickable != null) Core.Surface.AddRectangle(g,clickable,x,y,w,h);

				// For point drawing, the StringFormat aligns text around the anchor. Moving the
				// anchor to the middle or right edge keeps centered or right-aligned text inside
				// the row.
				if (!split) {
					if (align == FormatC) x += w/2;
					else if (align == FormatR) x += w;
				}

				var brush = new SolidBrush(Core.Sat(fg));

				if (quality) g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				else g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
				if (split)
					g.DrawString(txt,font,brush,new RectangleF(x,y,w,h),align);
				else {
					// Draws four copies in the foreground color, offset one pixel each way. It
					// then switches the brush to the background color, so the final centered copy
					// shows background-colored text inside a foreground outline.
					if (outline) {
						g.DrawString(txt,font,brush,x-1,y+0,align);
						g.DrawString(txt,font,brush,x+1,y+0,align);
						g.DrawString(txt,font,brush,x+0,y-1,align);
						g.DrawString(txt,font,brush,x+0,y+1,align);
						brush = new SolidBrush(Core.Sat(bg));
					}
					g.DrawString(txt,font,brush,x,y,align);
				}
			}
		}
		/// <summary>
		/// Total height of all rows so far, and the y at which the next row is placed.
		/// </summary>
		public int h;
		/// <summary>
		/// When true, rows hidden by the filter in Draw may be shown as gray strokes instead of
		/// text.
		/// </summary>
		public bool faketext;
		public int x;
		public int y;
		/// <summary>
		/// Wrap width used to measure rows added through AddLine(string). 10000 leaves rows
		/// unwrapped.
		/// </summary>
		public int dfltw = 10000;
		/// <summary>
		/// Style template. Each new row copies its align, bg, font, quality, outline and split from
		/// this line.
		/// </summary>
		public Line dflt = new Line();
		public List<Line> lines = new List<Line>();
		public object clickable;
		public FancyText (Line d = null)
		{
			if (d != null) dflt = d;
		}
		/// <summary>
		/// Rows whose font height is above filter draw as text. With the default filter 0, every
		/// row qualifies. The click rectangle uses the block's total height h.
		/// </summary>
		public virtual void Draw (Graphics g, int xo, int yo, int w, int filter = 0)
		{
			if (clickable != null) Core.Surface.AddRectangle(g,clickable,x+xo,y+yo,w,h);
			// k counts only filtered rows and alternates 0, 1. So the first, third, fifth filtered
			// row get strokes and the ones between stay blank.
			int k = 0;
			foreach (var line in lines) {
				if (line.font.Height > filter) {
					line.Draw(g,x+xo,y+yo,w);
				}
				else if (faketext) {	// add some fake lines (1/2) to a text that is trimmed by neighbourhood bounds
					// Rows of five characters or fewer get no strokes.
					if (k == 0 && line.txt.Length > 5) {
						int spos = -1;
						// Each character is taken as w/45 pixels wide, with integer division.
						// Example: w 450 and txt "a hello b" give the word "hello" (characters 2
						// to 6, space at 7) a stroke from x+20 to x+70. A word with no space after
						// it gets no stroke.
						int sls = 45;	// characters per line width
						for (int i = 0; i < line.txt.Length; i++) {
							if (line.txt[i] == ' ') {
								if (spos >= 0) {
									// The stroke sits at the row's top edge, line.y.
									g.DrawLine(new Pen(Color.FromArgb(200, 40,40,40),0.5f), x+xo+spos*w/sls,y+yo+line.y, x+xo+i*w/sls,y+yo+line.y);
								}
								spos = -1;
							}
							else if (spos < 0) spos = i;
						}
					}
					k++;
					if (k == 2) k = 0;
				}
			}
		}

		public Line AddLine (string txt)
		{
			// Measures with the template font at the default wrap width dfltw.
			return AddLine(txt,dflt.font,dfltw);
		}
		/// <summary>
		/// The height of the text, word-wrapped to width w, becomes the row height. The caller's
		/// font then replaces the template font copied in the core overload.
		/// </summary>
		public Line AddLine (string txt, Font f, int w = 0)
		{
			var r = TextRenderer.MeasureText(txt,f,new Size(w,10000),TextFormatFlags.WordBreak);
			var l = AddLine(txt, r.Height,Color.Black);
			l.font = f;
			return l;
		}
		public Line AddLine (string txt, int h)
		{
			return AddLine(txt,h,Color.Black);
		}
		/// <summary>
		/// Core overload that all other AddLine calls reach. It appends the row at the current h,
		/// copies the template style, sets the foreground color and advances h by the given height.
		/// </summary>
		public Line AddLine (string txt, int h, Color col)
		{
			var l = new Line();
			lines.Add(l);
			l.fg = col;
			l.txt = txt;
			l.y = this.h;
			l.h = h;
			l.align = dflt.align;
			l.bg = dflt.bg;
			l.font = dflt.font;
			l.quality = dflt.quality;
			l.outline = dflt.outline;
			l.split = dflt.split;
			this.h += h;
			return l;
		}
	}
	// Rich text puts words first into lines, then into a FancyText
	public class DecoratedText
	{
		/// <summary>
		/// Text starts beside an area iwidth wide and iheight tall at the top left, then flows at
		/// full width below it.
		/// </summary>
		public int width;
		public int height;
		public int iwidth, iheight;
		/// <summary>
		/// Vertical gap added after each paragraph, and where the flow crosses below the side area.
		/// </summary>
		public int linespace = 8;
		public bool right;
		public Brush brush1 = Brushes.Black, brush2 = Brushes.Black;
		/// <summary>
		/// font1 and format1 style rows beside the area; font2 and format2 style rows below it.
		/// </summary>
		public Font font1 = FancyText.Font1, font2 = FancyText.Font1;
		public StringFormat format1 = FancyText.FormatL, format2 = FancyText.FormatL;
		/// <summary>
		/// True once rows are laid out at full width below the side area.
		/// </summary>
		private bool flag;
		private FancyText text;

		/// <summary>
		/// Must be called before AddLine. If the area is as wide as the text or has zero height,
		/// all rows go below it. Example: iheight 100, linespace 8 starts the first row at h + 108.
		/// </summary>
		public void Begin (FancyText t)
		{
			text = t;
			text.dfltw = width;
			flag = (iwidth >= width || iheight == 0);
			if (flag) text.h += iheight + linespace;
		}
		public void End (bool nohang = true)
		{
			// Removes the gap left after the last paragraph, but only when at least one row
			// exists.
			if (nohang && text.lines.Count > 0) text.h -= linespace;
			height = Math.Max(iheight,text.h);
		}
		/// <summary>
		/// Greedy word wrap of one paragraph. Words are added to t while the row still fits. A
		/// "####" sentinel word is appended so the final partial row is flushed. Each call ends
		/// with a linespace gap. A word wider than the row on its own first flushes the current t,
		/// even if t is empty.
		/// </summary>
		public void AddLine (string txt, Font font = null)
		{
			string t = "";
			const string w = "####";
			TextFormatFlags fmt = TextFormatFlags.WordBreak;
			font = font ?? (flag? font2 : font1);
			txt += " " + w;
			foreach (string u in txt.Split(' ')) {
				// Empty pieces from repeated spaces are skipped.
				if (u.Length == 0) continue;
				string s = t;
				bool last = u == w; // line ends here hard?
				if (!last) {
					if (s.Length > 0) s += " ";
					s += u;
				}
				// Rows beside the area get width minus iwidth; rows below it get the full width.
				int ww = flag? width : width - iwidth;
				// A 10000 pixel box keeps the measurement on one line, so Width is the full run of
				// the text.
				var sz = TextRenderer.MeasureText(s,font,new Size(10000,10000),fmt);
				// Flushes t when the next word would overflow or the sentinel is reached. The word
				// that did not fit then starts the new row.
				if (last || sz.Width > ww) { //we have the nex word ready. only if it doesn't fit, we create a new line
					// The row height is the measured height of the tentative text s, which is one
					// line tall.
					FancyText.Line l = text.AddLine(t,sz.Height);
					l.split = false;
					l.align = flag? format2 : format1;
					l.font = font;
					l.x = flag? 0 : iwidth;
					// The row box is one pixel taller than the advance added to text.h.
					l.h += 1;
					t = u;
					// Checked after the row is added. If one more row would pass iheight, the last
					// row is stretched to the area's bottom and flow switches to full width.
					// Example: iheight 100, 20 px rows: the fifth row (y 80) makes 100 + 20 > 100,
					// so its h becomes 21 and text.h becomes 100, or 108 if words remain.
					if (!flag && text.h + sz.Height > iheight) {
						FancyText.Line k = text.lines[text.lines.Count-1]; // correct height in case we cross
						k.h = iheight - k.y + 1;
						flag = true;
						text.h = iheight;
						if (!last) {
							text.h += linespace;
							k.h += linespace;
						}
					}
				}
				else t = s;
			}
			// height is refreshed after every paragraph, so it is valid even without calling End.
			text.h += linespace;
			height = Math.Max(iheight,text.h);
		}
	}
}
