/*
 * Shows a reward card as pages of rows, each row a left and a right text around a centre mark.
 * Print rebuilds the pages from the last Episode.Issue: totals first, then rewards, then
 * experience. Draw shows only the first page. Close removes that page, and when none remain it
 * hides the card and the report, then either concludes the game or sends the player home and
 * schedules end turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Drama;
using Engine;
using Game;
using Library;

namespace Environment
{
    public class RewardScreen : TextColumn
    {
        class page
        {
            public List<string> left = new List<string>();
            public List<string> right = new List<string>();
            public List<string> cent = new List<string>();
            // entry cent[n] appears between left[n] and right[n]
        }
        List<page> pages = new List<page>();

        public RewardScreen()
        {
            xwidth = 300;
            height = 200;
            xmargin = 30;
            bgrnd = Drawing.Gray(32);
        }

        public void Close()
        {
            if (pages.Any())
                pages.RemoveAt(0);
            if (!pages.Any())
            {
                GUI.Report.hide = true;
                hide = true; // close until another capture
                // With every case solved, a normal game gives the achievement at index Difficulty
                // in the three-name list. A skirmish gives one only at difficulty 2, using its
                // template's ALIAS. With Guide enabled no achievement is given.
                if (World.Concluded)
                {
                    World.Message("Congratulations! You solved all the cases! To end the game, click on the car keys drawer...");
                    if (!Guide.Enabled)
                    {
                        if (!World.Skirmishing)
                            World.Achievement("REPSENIOR,EDIJUNIOR,EDISENIOR".MakeFlags(',').SafeGet(World.Difficulty));
                        else
                        if (World.Difficulty == 2)
                            World.Achievement(World.Skirmish.tmpl.Detail("ALIAS"));
                    }
                }
                else
                {
                    Script.StopScript();
                    // Otherwise the day ends: the script stops, every actor is freed, and each
                    // avatar gets an end_turn delayed 30, 40, 50 and so on; a skirmish then moves
                    // to the next case.
                    Player.home = 120;
                    World.Message("Time for a brief visit home and a nap!");
                    World.Actors.Run(a => { a.busy = null;  });
                    int endturn = 30;
                    Library.Stock.Avatars.Run(ava => { World.Delay(endturn, "end_turn", ava); endturn += 10; });

                    if (World.Skirmishing)
                        World.NextCase();
                }
            }
        }

        public void Begin()
        {
            pages.Clear();
        }

        public void Add(string l, string r, string c = ":")
        {
            // Rows go onto the last page, and a new page starts once that page holds 7, so the
            // eighth Add opens a second page.
            page r1 = pages.LastOrDefault() ?? new page();
            if (r1.left.Count >= 7)
                r1 = new page();
            r1.left.Add(l);
            r1.cent.Add(c);
            r1.right.Add(r);
            pages.SetAdd(r1);
        }

        /// <summary>
        /// prepare full page even if shorter
        /// </summary>
        public void NextPage()
        {
            // An empty last page is reused, so calling NextPage twice in a row, or before any Add,
            // adds no blank page.
            page r = pages.LastOrDefault();
            if (r != null && r.left.Count > 0)
                pages.Add(new page());
        }

        public void Print()
        {
            Begin();
            Episode.Issue iss = Episode.Issues.Last();
            // These five summary rows use "/" as the centre mark and fill one page, which the
            // following NextPage closes.
            Add("Cash Earned: $" + iss.cash, "Spent: $" + iss.spent, "/");
            Add("Wins: " + iss.wins.Count, "Defeats: " + iss.defeats.Count, "/");
            Add("Evidence: " + iss.items.Count, "Places: "+iss.places.Count, "/");
            Add("Interviewed: " + iss.interviewed.Count, "Followed: " + iss.followed.Count, "/");
            Add("Samples: " + iss.flasks.Count(s => s.sample), "Reagents: " + iss.flasks.Count(s => !s.sample), "/");
            NextPage();
            iss.rewards.Run(r => Add(r.Key, r.Value ?? "", ":"));
            NextPage();
            iss.xp.Run(x => Add(x.Key.Capitalize(), "$" + x.Value, ":"));
        }

        public override void Draw(Graphics g)
        {
            base.Draw(g);
            GraphicsExtensions.DrawImageMask(g, Sprites.Frame, xo, 0, xwidth, height, Color.Magenta);
            position = 25;
            edge = Color.Black;
            xright = xleft = 0;
            TextLineC("Reward", FancyText.Serif1B,20);
            position += 25;
            Episode.Issue r1 = Episode.Issues.Last();
            font = FancyText.Serif0B;
            autoline = 10;
            ink = Color.White;
            if (!World.Skirmishing)
            {
                // Outside skirmish, standard equipment whose level equals Episode.Level is
                // announced as new.
                List<Equipment> added = Equipment.Index.Where(e => e.standard && Episode.Level == e.level).ToList();
                if (added.Any())
                {
                    TextLineC("New Equipment");
                    TextLineC(added.Select(e => e.name.Capitalize()).ToListingAnd(),FancyText.Serif0,10);
                    position += 15;
                }
            }
            page p2 = pages.FirstOrDefault();
            if (p2 != null)
            {
                for (int k = 0; k < p2.left.Count; k++)
                {
                    // Each row is drawn in three passes on one line: the left text right-aligned
                    // in the left half, the right text in the right half, then the centre mark
                    // centred. Stepping position back by autoline keeps all three on the same row.
                    xright = base.width / 2;
                    TextLineR(p2.left[k]+" ", FancyText.Serif0B, autoline);
                    position -= autoline; // more compact text
                    xright = 0;
                    xleft = base.width / 2;
                    TextLine(" " + p2.right[k], FancyText.Serif0, autoline);
                    position -= autoline; // more compact text
                    xright = 0;
                    xleft = 0;
                    TextLineC(p2.cent[k], FancyText.Serif0, autoline);
                }
            }
        }
    }
}
