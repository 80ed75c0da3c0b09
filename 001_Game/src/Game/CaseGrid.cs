/*
 * Lays out the investigation board by placing each blackboard node's InfoCard on a coarse cell
 * grid and drawing it with a pin. Draw rebuilds the whole layout on each call, clearing the
 * related, unrelated and shown lists and starting a fresh occupancy grid. When cards are pinned,
 * those go first, near the cell where they were last drawn. Each pinned card then pulls the
 * remaining cards whose topic relates to it into the nearest free cells. Without pins, cards are
 * poured into ever larger regions of the grid. FindSlot chooses cells through the eval delegate,
 * and DrawCard stores each card's cell in lastx and lasty for the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Drama;
using Adventure;


namespace Game
{
    internal class CaseGrid : Visual
    {
        /// <summary>
        /// Pixel size of one cell, used to turn cells into drawing positions in DrawCard and pixels
        /// into cells in AddVisual.
        /// </summary>
        public int xstep = 55;
        public int ystep = 45;
        public int factor = 4;
        /// <summary>
        /// Per-row filled width in cells, used by DrawCards only when grid is null.
        /// </summary>
        int[] lines;

        /// <summary>
        /// Occupancy grid; gw and gh are the bounds searched, and DrawCards narrows them to its
        /// current region.
        /// </summary>
        Visual[,] grid;
        int gw;
        int gh;
        public List<Sheet> filter;
        public bool has_pinned = false;

        /// <summary>
        /// Scores a candidate origin cell for a card, where higher is better; with eval null,
        /// FindSlot takes the first free cell.
        /// </summary>
        public delegate int EvalGrid(CaseGrid cg, InfoCard vis, int x, int y);
        public EvalGrid eval = null;

        /// <summary>
        /// Rebuilt on every Draw: related holds cards placed near a pinned card, unrelated holds
        /// the cards left over, and shown holds each card drawn this frame.
        /// </summary>
        public List<InfoCard> related = new List<InfoCard>();
        public List<InfoCard> unrelated = new List<InfoCard>();
        public List<InfoCard> shown = new List<InfoCard>();

        public void InitGrid(int w, int h)
        {
            grid = new Visual[w, h];
            gw = w;
            gh = h;
        }

        public void ClearGrid()
        {
            for (int x = 0; x < gw; x++)
                for (int y = 0; y < gh; y++)
                    grid[x, y] = null;
        }

        /// <summary>
        /// Cells past gw or gh are skipped, so a block at the edge is only partly recorded.
        /// </summary>
        public void AddVisualGrid(Visual vis, int xo, int yo, int w = 1, int h = 1)
        {
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    if (xo + x < gw && yo + y < gh)
                        grid[xo + x, yo + y] = vis;
        }

        /// <summary>
        /// Sizes round to the nearest cell with a minimum of one, and the origin truncates: with
        /// xstep 55, a 100-pixel width becomes (100+27)/55 = 2 cells, and x 120 becomes cell 2.
        /// </summary>
        public void AddVisual(Visual vis, int xo, int yo, int w, int h)
        {
            w = Math.Max(1, (w + xstep / 2) / xstep);
            h = Math.Max(1, (h + ystep / 2) / ystep);
            xo /= xstep;
            yo /= ystep;
            AddVisualGrid(vis, xo, yo, w, h);
        }

        /// <summary>
        /// True only when every cell of the block is empty; the block must lie inside the array,
        /// which FindSlot's loop limits ensure.
        /// </summary>
        public bool TestGrid(int xo, int yo, int w = 1, int h = 1)
        {
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    if (grid[xo + x, yo + y] != null)
                        return false;
            return true;
        }

        /// <summary>
        /// Closeness of the candidate to the card's last cell: last (3,2) and candidate (5,5) give
        /// 10000000 - 9 - 4 = 9999987, so the nearest free cell scores highest.
        /// </summary>
        public static int EvalPinned(CaseGrid cg, InfoCard c, int x, int y)
        {
            x -= c.lastx;
            y -= c.lasty;
            return 10000000 - y * y - x * x;
        }

        /// <summary>
        /// Tries every origin where the block fits, row by row. Without eval, it returns 1 at the
        /// first free block. With eval, it keeps the highest score, and ties go to the later cell
        /// because of &gt;=. If no free block exists, it returns 0 and bx and by keep their inputs;
        /// DrawCards counts only a positive result as placed.
        /// </summary>
        public int FindSlot(InfoCard card, ref int bx, ref int by, int w = 1, int h = 1)
        {
            int best = 0;
            for (int y = 0; y < gh + 1 - h; y++)
                for (int x = 0; x < gw + 1 - w; x++)
                    if (TestGrid(x, y, w, h))
                    {
                        int eval = 1;
                        if (this.eval != null)
                            eval = this.eval(this, card, x, y);
                        if (eval >= best)
                        {
                            bx = x;
                            by = y;
                            best = eval;
                            if (this.eval == null)
                                return best;
                        }
                    }
            return best;
        }

        public void DrawCard(Graphics g, InfoCard card, int x, int y)
        {
            this.shown.SetAdd(card);

            // Stored as cell coordinates, not pixels, because the placement scorers compare
            // candidate cells against them.
            card.lastx = x;
            card.lasty = y;



            // Pixel x is the card's horizontal centre, half its width plus its column: sizeh 2 in
            // column 3 gives 55 + 165 = 220.
            x = card.sizeh * this.xstep / 2 + this.xstep * x;
            y = this.ystep * y;

            // Cards wider than five cells are drawn at half scale and get two pins 120 pixels
            // either side of centre, turned by half the card's rotation so they follow the tilt.
            // Smaller cards get one centred pin.
            card.Draw(g, x, y, this.factor, card.sizeh > 5 ? 0.5f : 1, true);

            Color col = Color.White;
            int length = 8;

            if (card.sizeh > 5)
            {
                var save = g.Save();
                g.RotateAround(x, y, 0.5f * card.rot);
                Drawing.DrawPin(g, x - 120, y, col, length, true);
                Drawing.DrawPin(g, x + 120, y, col, length, true);
                g.Restore(save);
            }
            else
                Drawing.DrawPin(g, x, y, col, length, true);
        }

        /// <summary>
        /// Handles only cards with sizeh strictly between mins and maxs, and skips dummy cards
        /// unless dummy is set. It returns the cards it could not place so the caller can retry
        /// them in a larger region. In grid mode gw and gh become wid and nlin, so only that
        /// top-left region is searched. Without a grid, each card goes into the first row with room
        /// and that row's filled width advances.
        /// </summary>
        public List<InfoCard> DrawCards(Graphics g, List<InfoCard> cards, int nlin, int wid, int mins = 1, int maxs = 9, bool dummy = false)
        {
            List<InfoCard> rem = new List<InfoCard>();
            foreach (InfoCard c in cards)
            {
                bool drawn = false;
                if (c.sizeh > mins && c.sizeh < maxs)
                {
                    if (dummy || !c.dummy)
                    {
                        int xw = c.sizeh;
                        int yh = c.sizev;
                        int cx = 0;
                        int cy = 0;

                        if (this.grid != null)
                        {
                            this.gw = wid;
                            this.gh = nlin;
                            if (FindSlot(c, ref cx, ref cy, xw, yh) > 0)
                            {
                                drawn = true;
                                AddVisualGrid(c, cx, cy, xw, yh);
                            }
                        }
                        else
                            for (int y = 0; y < nlin; y++)
                                if (lines[y] + xw <= wid)
                                {
                                    drawn = true;
                                    cx = lines[y];
                                    cy = y;
                                    lines[y] += xw;
                                    break;
                                }
                        if (drawn)
                            DrawCard(g, c, cx, cy);
                    }
                }
                if (!drawn)
                    rem.Add(c);
            }
            return rem;
        }

        public override void Draw(Graphics g)
        {
            var pinned = new List<InfoCard>();
            var remainder = new List<InfoCard>();

            this.related.Clear();
            this.unrelated.Clear();
            this.shown.Clear();

            List<Node> cards = GUI.Blackboard.ToList();
            bool has_pin = cards.Any(n => (n.card as InfoCard).pinned);

            foreach (Node n in cards)
            {
                InfoCard c = (n.card as InfoCard);
                if (c.pinned)
                    pinned.Add(c);
                else
                    remainder.Add(c);
            }

            // The fresh 25 by 20 grid from InitGrid means DrawCards uses grid placement on this
            // frame.
            this.lines = null;
            this.grid = null;
            this.eval = null;

            InitGrid(25, 20);
            this.has_pinned = false;
            if (pinned.Count > 0)
            {
                this.has_pinned = true;
                List<InfoCard> crest = new List<InfoCard>(pinned);
                // A single pinned card is fixed at cell (6,6) and dropped from crest. Several
                // pinned cards instead each seek the free cell nearest their own last position.
                if (pinned.Count == 1)
                {
                    AddVisualGrid(pinned[0], 6, 6, pinned[0].sizeh, pinned[0].sizev);
                    DrawCard(g, pinned[0], 6, 6);
                    crest.RemoveAt(0);
                }
                this.eval = EvalPinned;
                // mins 1, maxs 50 and dummy true admit widths 2 to 49, including dummy cards.
                DrawCards(g, crest, 20, 25, 1, 50, true);
                foreach (var p in pinned)
                {
                    List<InfoCard> rel = new List<InfoCard>();
                    List<InfoCard> unr = new List<InfoCard>();
                    foreach (var c in remainder)
                    {
                        // The relation is tested in both directions. Each card goes to the first
                        // pinned card it relates to and then leaves remainder, so later pinned
                        // cards cannot claim it.
                        if (c.topic.Related(p.topic) || p.topic.Related(c.topic))
                        {
                            rel.Add(c);
                        }
                        else
                        {
                            unr.Add(c);
                        }
                    }
                    this.related.AddRange(rel);
                    remainder = unr;

                    // Scores the distance between the centres of the candidate block and of pinned
                    // card p, in cells, so related cards cluster around p; the lambda uses the p
                    // of this iteration.
                    this.eval = (CaseGrid tg, InfoCard tc, int tx, int ty) =>
                    {
                        tx += tc.sizeh / 2;
                        ty += tc.sizev / 2;
                        tx -= p.lastx + p.sizeh / 2;
                        ty -= p.lasty + p.sizev / 2;
                        return 10000000 - tx * tx - ty * ty;
                    };

                    DrawCards(g, rel, 20, 25, 1, 50, true);

                    this.eval = EvalPinned;

                }
                this.unrelated.AddRange(remainder);

                // Returning here skips the unpinned layout, so cards in unrelated are not drawn
                // while anything is pinned.
                return;
            }

            // Cards 3 to 8 wide are tried in a region 18 columns wide that grows three rows per
            // pass, filling the top of the board first. The last pass opens the full grid and also
            // admits width 2; dummy cards are skipped throughout.
            remainder = DrawCards(g, remainder, 3, 18, 2, 9);
            remainder = DrawCards(g, remainder, 6, 18, 2, 9);
            remainder = DrawCards(g, remainder, 9, 18, 2, 9);
            remainder = DrawCards(g, remainder, 12, 18, 2, 9);
            remainder = DrawCards(g, remainder, 15, 18, 2, 9);
            remainder = DrawCards(g, remainder, 20, 25);
        }


    }
}
