/*
 * Lays out a newspaper for Episode.LastIssue: a masthead with the level as a Roman numeral, then
 * each episode's visible plots flowing down three columns of 170 pixels each. Draw clears every
 * plot's print state and builds a fresh grammar before the base draw runs DrawContent, so the
 * stories print with that grammar. A plot that appears in several episodes prints only under the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Engine;
using Game;
using Library;
using Drama;

namespace Environment
{
    public class ReportScreen : ScrollableSheet
    {
        Drama.Grammar grammar;
        public List<Episode> report { get { return Episode.LastIssue; } }

        public ReportScreen()
        {
            xwidth = 510;
            height = 2340;
            resize = 50;
            bgrnd = Color.White;
        }

        public override void Draw(Graphics g)
        {
            TheatrePlot.Index.Run(p => p.ClearPrint());
            grammar = World.NewGrammar(null);
            base.Draw(g);
        }

        public override void DrawContent(Graphics g)
        {
            xleft = xright = 0;
            base.DrawContent(g);
            int n = Episode.Level - 1;
            string s = "";
            // Level 1 gives I, and a level outside 1 to 21 leaves the numeral empty.
            if (n >= 0 && n < 21)
                s = "I,II,III,IV,V,VI,VII,VIII,IX,X,XI,XII,XIII,XIV,XV,XVI,XVII,XVIII,XIX,XX,XXI".MakeFlags(',')[n];
            TextLineC("Daily Chthonicle",FancyText.Title1, 50);
            TextLineC("Special Edition "+s, Color.White, Color.Black, FancyText.Font1B, 24);
            position += 5;
            int o = position;
            int ncol = 0;
            content = 0;
            List<TheatrePlot> done = new List<TheatrePlot>();
            if (report == null)
                return;
            foreach (Episode ep in report)
            {
                if (ncol > 2)
                    break;
                List<TheatrePlot> all = ep.story;
                Bitmap headline = null;
                bool start = true;
                bool cut = false;
                foreach (TheatrePlot file in all)
                    if (!done.Contains(file))
                    {
                        done.Add(file);
                        // Past 270 the text moves to the next column, starting again at the saved
                        // top o. If an episode is split this way, its name is repeated with a
                        // "..." prefix. Nothing is printed after the third column fills.
                        if (position > 270)
                        {
                            content = Math.Max(content, position);
                            ncol++;
                            if (ncol > 2)
                                break;
                            position = o;
                            cut = !start;
                            start = true;
                        }
                        // Margins on both sides place column 0 at x 0 to 170, column 1 at 170 to
                        // 340 and column 2 at 340 to 510.
                        xleft = 170 * ncol;
                        xright = (2 - ncol) * 170;
                        if (start)
                        {
                            string opening = cut ? "..." : "";
                            TextLine(opening + (ep.name.CapitalizeAll()), FancyText.Serif15B, 25);
                            start = false;
                            cut = false;
                        }
                        // Hidden plots are still marked done but take no space.
                        if (file.visible)
                        {
                            TextLine(file.title.CapitalizeAll(), Color.White, Color.Black);
                            position += 5;
                            DrawStory(file, ref headline, grammar, false);
                        }
                    }
            }
            xleft = xright = 0;
            // The final content is the tallest column plus 10, and never less than 360.
            position = Math.Max(content, position) + 5;
            content = Math.Max(position + 5, 360);
        }
    }
}
