/*
 * Shows the manual as an open book with facing pages N and N+1, taken from the Tutorial entries
 * keyed manual_N. Lines are styled by h0 to h4; an h0 line also shows its page number from
 * Tutorial.ManualIndex and is made clickable. Corner icons open the index, close the manual, or
 * turn two pages back or forward, and each turn calls GUI.Paper. DrawContent draws a gray backing,
 * two shaded frames, both pages and binder pins down the spine.
 */
using System;
using System.Drawing;
using Drama;
using Engine;
using Game;
using Library;

namespace Environment
{
    public class ManualScreen : ScrollableSheet
    {
        public int page = 1;

        public ManualScreen()
        {
            xwidth = 560;
            height = 2340;
            resize = 50;
        }

        /// <summary>
        /// TryGetValue leaves t null when the key is absent, and DrawPage then draws no text for
        /// that page.
        /// </summary>
        Tutorial get_page(int p)
        {
            Tutorial t;
            Tutorial.Index.TryGetValue("manual_" + p, out t);
            return t;
        }
        public Tutorial page_l { get { return get_page(page); } }
        public Tutorial page_r { get { return get_page(page + 1); } }

        void DrawPage(Tutorial pg, bool lft)
        {
            position = 40;
            font = FancyText.Font02B;
            autoline = 10;
            if (pg != null)
                foreach (TextLine i in pg.info)
                {
                    if (i.text == "")
                        TextLine(i.text);
                    else
                    switch (i.style)
                    {
                        case "h0":
                            TextLine(i.text, Color.White, Color.Purple);
                            // Stepping back one line puts the right-aligned page number on the
                            // heading's row, and the FuncLine that follows attaches a click that
                            // opens that section.
                            position -= autoline;
                            TextLineR(Tutorial.ManualIndex[i.text].ToString(), Color.White);
                            FuncLine((int b) => { GUI.ShowManual(i.text); return true; }, autoline);
                            break;
                        case "h1":
                            TextLine(i.text, Color.White, Color.Black);
                            break;
                        case "h2":
                            TextLine(i.text, Color.White, Color.Gray);
                            break;
                        case "h3":
                            TextLine(i.text, Color.Black, Color.LightGray);
                            break;
                        case "h4":
                            TextLine(i.text, Color.White, Color.Indigo);
                            break;
                        default:
                            TextLine(i.text, Color.Black, Color.White);
                            break;
                    }
                }
            // Page numbers sit at a fixed 339, whatever the length of the text above them.
            position = 339;
            if (lft)
                TextLine("" + page);
            else
                TextLineR("" + (page + 1));
            if (lft)
                Game.Sprites.MiniIcons.Blit(g, 7, xo + 4, 4, (int b) => { GUI.ShowManual("Index"); return true; }, 0);
            else
                Game.Sprites.MiniIcons.Blit(g, 6, xo + xwidth - 16, 4, (int b) => { GUI.HideManual(); return true; }, 0);
            // page starts at 1 and moves in steps of 2, so the back icon first appears on page 3.
            if (lft && page > 1)
            {
                Game.Sprites.MiniIcons.Blit(g, 3, xo + 4, height - 16 , (int b) => { page -= 2; GUI.Paper(); return true; }, 0);
            }
            if (!lft)
                Game.Sprites.MiniIcons.Blit(g, 2, xo + xwidth - 16, height - 16, (int b) => { page += 2; GUI.Paper(); return true; }, 0);
        }

        public override void DrawContent(Graphics g)
        {
            xleft = xright = 0;
            bgrnd = Color.Gray;
            base.DrawContent(g);
            bgrnd = Color.White;
            if (!measuring)
            {
                TextColumn.DrawShadedFrame(g, xo + 10, 20, xwidth / 2 - 15, height - 40);
                TextColumn.DrawShadedFrame(g, 5, 20, xwidth / 2 - 15, height - 40);
            }
            // xleft and xright act as margins: the left page keeps 15 on the left and 305 on the
            // right, the right page the reverse, so each page gets 240 of the 560 width.
            xleft = 15;
            xright = 305;
            DrawPage(page_l, true);
            xleft = 305;
            xright = 15;
            DrawPage(page_r, false);
            xleft = xright = 0;
            position = content + 5;
            // Eight pins placed 40 apart from y 50 to 330 straddle the spine around x 0, each a
            // gray outer pin with a black inner pin, joined by a black bar.
            for (int k=0;k<8;k++)
            {
                int a = 50 + k * 40;
                Engine.Drawing.DrawPin(g, -16, a, Color.Gray, 8, false);
                Engine.Drawing.DrawPin(g, 20, a, Color.Gray, 8, false);
                Engine.Drawing.DrawPin(g, -14, a, Color.Black, 6, false);
                Engine.Drawing.DrawPin(g, 16, a, Color.Black, 6, false);
                g.FillRectangle(Brushes.Black, -14, a-3, 30, 6);
            }
            // content is fixed at 380, so the sheet height does not follow the length of the text.
            content = 380;
        }
    }
}
