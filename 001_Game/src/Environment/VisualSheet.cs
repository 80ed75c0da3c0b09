/*
 * Extends the text column with helpers that lay out styled text blocks, flask rows and story
 * write-ups with a header picture, each drawing at the running position and advancing it. Draw
 * registers the sheet as a scroll area unless saving is set. Save renders the sheet twice, at 1x
 * and 2x, into numbered PNG files under archive, setting saving so that Draw skips that
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Drama;
using Engine;

namespace Environment
{
    public class VisualSheet : TextColumn
	{
        public int yo;

        public bool in_front { get { return Game.GUI.FrontVisual == this; } }
        /// <summary>
        /// With nothing in front, both in_front and in_back are false.
        /// </summary>
        public bool in_back { get { return Game.GUI.FrontVisual != null && Game.GUI.FrontVisual != this; } }

        /// <summary>
        /// Each block is wrapped at its style's line width and drawn line by line, with spacing
        /// pixels after the block.
        /// </summary>
        public void TextLines(List<TextLine> dsp, int spacing = 3)
        {
            foreach (var x in dsp)
            {
                var style = Game.GUI.GetStyle(x.style);
                var font = style.font;
                Color t = style.text;
                Color b = style.bgrnd;
                int h = style.height;
                foreach (var y in x.text.LineBreak(style.line))
                {
                    if (!x.wiped)
                        TextLine(y, t, b, font, h, x.click);
                    else if (style.plain)
                        TextLine(y, Color.Gray, Color.LightGray, font, h, x.click);
                    else
                        TextLine(y, Color.LightGray, Color.Gray, font, h, x.click);
                }
                position += spacing;
            }
        }


        /// <summary>
        /// x is relative to left and y to the current position; position is not advanced.
        /// </summary>
        public void DrawVisual(Engine.Visual vis, int x, int y, float scl = 0.11f)
        {
            vis.Draw(g, left + x, position + y, scl, false);
        }


        /// <summary>
        /// limg carries the previous head picture in and receives the one drawn. With cse set and
        /// the plot unsolved, the title becomes the first exposed item's name, or rumors.
        /// </summary>
        public void DrawStory(Game.TheatrePlot s, ref Bitmap limg, Grammar gr, bool cse, bool tit = true)
        {
            if (tit)
            {
                var title = s.title;
                if (cse && !s.solved)
                {
                    if (s.exposed.Any())
                        title = s.exposed[0].name;
                    else
                        title = "rumors";
                }
                if (title != null)
                {
                    TextLine(title.CapitalizeAll(), Color.White, Color.Black, FancyText.Font0, 15, s.plot);
                    position += 5;
                }
            }

            int width = 32;
            int top = position;

            Bitmap bitmap = s.HeadPic(limg);
            if (bitmap != null)
            {
                int old_pos = position;
                // The text width in characters shrinks by the picture's result plus 4, divided by
                // 5. A result of 46 removes 10, leaving 22. position is restored so the text
                // starts beside the picture.
                int reduced = ImageLineR(bitmap, 50);
                reduced += 4;
                reduced /= 5;
                width -= reduced;
                top = position;
                position = old_pos;


                limg = bitmap;
            }


            var text = s.Writeup(gr, cse);
            // Lines wrap at the narrowed width until position passes the picture's bottom, then at
            // the full 32.
            while (text.Length > 0)
            {
                var line = text.NextLineBreak(width, out text);

                TextLine(line, FancyText.Font02B, 10);

                if (position > top)
                    width = 32;
            }


            // The next element starts below both the text and the picture, with 5 pixels of
            // spacing.
            position = Math.Max(position, top) + 5;
        }
        /// <summary>
        /// Returns false without drawing when empty. Otherwise it draws a heading, a grey band and
        /// a row of flasks spaced 20 apart (15 above 7 flasks, 10 above 10), then advances h
        /// pixels.
        /// </summary>
        internal bool DrawFlasks(string d, IEnumerable<Game.Flask> sp, int h = 30)
        {
            if (!sp.Any())
                return false;
            int x = 15;
            var flasks = sp.ToList();
            TextLine(d, Color.White, Color.Black);
            FillLine(Drawing.Gray(40), 28);
            int inc = 20;
            if (flasks.Count > 7) inc = 15;
            if (flasks.Count > 10) inc = 10;
            foreach (var f in flasks)
            {
                DrawVisual(f, x, 22, 0.08f);
                x += inc;
            }
            position += h;
            return true;
        }

        public override void Draw(Graphics g)
        {
            base.Draw(g);
            if (!saving)
                Game.GUI.Scrollers.AddRectangle(g, this, xo, 0, xwidth, height);
        }

        protected bool saving = false;

        static int index = 0;
        public virtual string filename { get { return "card"; } }
        /// <summary>
        /// The archive name is a four-digit counter, an underscore and filename with spaces turned
        /// into underscores; index 7 with "my card" gives archive/0007_my_card. The counter
        /// advances before drawing, so a failed save still uses a number. Any exception is
        /// swallowed, and height is restored either way.
        /// </summary>
        public virtual void Save()
        {
            int old_height = height;
            try
            {
                string path = "" + index;
                index++;
                path = path.PadLeft(4, '0');
                path += "_";
                path += filename.Replace(" ", "_");
                path = "archive/" + path;
                // Height temporarily becomes print_content so the image covers the whole printable
                // content.
                height = print_content;
                Bitmap bitmap = new Bitmap(xwidth + 1, height + 1);
                using (var g2 = Graphics.FromImage(bitmap))
                {
                    g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g2.TranslateTransform(xwidth / 2, 0);
                    saving = true;
                    // yo is zeroed so no scroll offset is baked into the image.
                    yo = 0;
                    Draw(g2);
                    saving = false;
                }
                bitmap.Save(path + "_thmb.png");

                bitmap = new Bitmap(xwidth * 2, height * 2);
                using (var g2 = Graphics.FromImage(bitmap))
                {
                    g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    // The second render doubles the scale, giving an image twice the size of the
                    // thumbnail.
                    g2.ScaleTransform(2, 2);
                    g2.TranslateTransform(xwidth / 2, 0);
                    saving = true;
                    yo = 0;
                    Draw(g2);
                    saving = false;
                }
                bitmap.Save(path + ".png");
            }
            catch { }
            height = old_height;
        }
    }
}
