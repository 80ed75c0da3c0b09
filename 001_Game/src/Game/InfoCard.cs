/*
 * Represents one board card for a topic node as a leaflet with a random tilt. The leaflet draws
 * the topic's title and icon, plus a black corner mark when the actor is dead but not missing.
 * SetSize computes the footprint sizeh by sizev in cells from the topic's known state, icon shape
 * and briefing text, and CaseGrid places the card by that footprint. CaseGrid also writes lastx
 * and lasty, and Open sets pinned. actor, element, person and plot derive from topic in a chain,
 * each null when the link before is missing or of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Drama;
using Adventure;
using Environment;

namespace Game
{
    class InfoCard : Booklet, ICard
    {
        public Node topic;
        public Actor actor { get {if (topic is Actor) return topic as Actor; else return null;}}
        public Person person { get { if (element != null && element is Person) return element as Person; else return null; } }
        public Role element { get { if (actor != null) return actor.meta; else return null; } }
        public Plot plot { get { if (element != null && element is Plot) return element as Plot; else return null; } }

        public int sizeh;
        public int sizev;
        public int lastx;
        public int lasty;
        public bool pinned;

        public bool expand;
        public bool dummy;

        /// <summary>
        /// AddData replaces an existing entry for the same node instead of failing as a second
        /// Dictionary.Add would.
        /// </summary>
        public Dictionary<INode, Paragraph> info = new Dictionary<INode, Paragraph>();
        public string infotext = "";
        public DecoratedText text = new DecoratedText();
        /// <summary>
        /// Icon rectangle in leaflet coordinates, recomputed by SetSize and read by the front
        /// drawer.
        /// </summary>
        int iw = 100;
        int ih = 120;
        int ix = 10;
        int iy = 50;

        public InfoCard(Node act)
        {
            // Tilt between -7 and 7; CaseGrid turns the pins of wide cards by half of it.
            this.rot = Rand.Rnd(-7.0f, 7.0f);


            this.topic = act;

            text.font1 = text.font2 = new Font(FontFamily.GenericMonospace, 18);

            back = new Leaflet(LeafletStyle.Plain, LeafletFrame.Slash);
            if (act is Sheet)
                back.c0 = Rand.Rnd(Leaflet.ColPaper);
            else
                back.c0 = Rand.Rnd(Leaflet.ColPaper);

            back.h = 25;
            back.margin = 15;
            back.clickable = this;
            this.SetSize(1);
            booklet = false;

            // Runs each time the leaflet is drawn. The title is clipped to the leaflet interior,
            // and Title receives whether the leaflet is under 45 wide, that is fewer than 3 cells.
            back.front = (l, g, f) =>
            {
                {
                    var save = g.Save();
                    g.IntersectClip(new Rectangle(0, 0, l.wb - 20, l.hb - 20));

                    g.DrawString(topic.Title(back.w < 45), FancyText.Font2, Brushes.Black, 10, 10);
                    g.Restore(save);
                }

                if (topic.icon.bitmap != null)
                {
                    var save = g.Save();

                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.IntersectClip(new Rectangle(5, 5, l.wb - 30, l.hb - 30));
                    g.DrawImage(topic.icon.bitmap, ix, iy, iw, ih);
                    g.Restore(save);
                }

                // The mark is anchored to the right and bottom edges, since h + 200 equals l.hb.
                if (actor is Actor && (actor as Actor).dead && !(actor as Actor).missing)
                {
                    int h = l.hb - 200;
                    g.FillPolygon(Brushes.Black, new PointF[] {
                                new PointF(l.wb - 16, h + 200 - 100),
                                new PointF(l.wb - 16-82, h + 200 - 18),
                                new PointF(l.wb - 40-16, h + 200- 18),
                                new PointF(l.wb - 16, h + 200 - 59)});
                }
            };

            this.back.textw = text.width;
        }

        public InfoCard AddData(INode cf, Paragraph p)
        {
            if (info.ContainsKey(cf))
                info[cf] = p;
            else
                info.Add(cf, p);
            return this;
        }

        /// <summary>
        /// An actor keeps its own description as the only entry; other topics end up with an empty
        /// info.
        /// </summary>
        public void Clear()
        {
            info.Clear();
            if (topic is Actor)
                info.Add(topic, new Paragraph(this.actor.Description()));
        }


        /// <summary>
        /// Pinning makes CaseGrid lay this card out first and gather related cards around it.
        /// </summary>
        public void Open()
        {
            this.pinned = true;
            Print();
        }


        /// <summary>
        /// infotext becomes the actor's briefing, or empty when there is none or the topic is not
        /// an actor, and the card is resized at size 2.
        /// </summary>
        public void Print()
        {
            int length = 1;

            infotext = "";

            if (this.actor != null)
                this.infotext = this.actor.Briefing() ?? "";

            if (length == 0)
            {
                this.SetSize(1);
                return;
            }

            int ext = this.infotext.Length;

            this.SetSize(2);
        }




        public void SetSize(int s = 6)
        {
            this.dummy = false;
            // Size 1 means automatic: a known topic becomes 2, and an unknown one stays 1 and is
            // marked dummy, which DrawCards skips unless asked.
            if (s == 1)
            {
                s = topic.Known ? 2 : 1;
                this.dummy = !topic.Known;
            }

            // A card with no icon is at least 4 cells wide.
            if (topic.icon.bitmap == null && s > 1)
                s = Math.Max(4, s);

            // The expanded layout applies to the expand flag, plots, non-actor topics, and size-2
            // cards with a landscape icon; expanded widths are clamped to 3 or 4.
            bool eexpand = expand || this.plot != null || !(this.topic is Actor);
            if (s == 2 && topic.icon.bitmap != null && 
                topic.icon.bitmap.Width > topic.icon.bitmap.Height)
                eexpand = true;

            sizev = 2;
            if (eexpand)
                sizev = 4;  

            if (eexpand)            
                s = Math.Min(4, Math.Max(3, s));
     
            // Anything wider than 6 falls back to 4.
            if (s > 6)
            {
                s = 4;
                sizev = 4;
            }

            this.sizeh = s;            

            // Each cell is 15 pixels of leaflet width. Widths under 45 (1 or 2 cells), or expanded
            // cards, stack the icon above the text.
            this.back.w = s * 15;
            bool vertical = (back.w < 45 || eexpand);

            ih = topic.icon.bitmap == null || false ? 0 : 120;
            iw = 0;
            ix = back.margin;
            int fullw = 0;
            if (topic.icon.bitmap != null)
            {
                // Width keeps the icon's aspect at height 120: a 60 by 120 icon gives 60 by 120,
                // doubled to 120 by 240 when vertical and centred within the full width less 8.
                iw = ih * topic.icon.bitmap.Width / topic.icon.bitmap.Height;
                if (vertical)
                {
                    iw *= 2;
                    ih *= 2;
                }
                if (!vertical)
                    fullw = iw + back.margin;
                else
                {                    
                    fullw = back.wb;
                    ix = (fullw - iw) / 2 - 8;                    
                }
            }      

            this.text.height = ih;
            this.text.iheight = ih;
            this.text.iwidth = fullw;
            this.text.width = this.back.wb - 24 - this.back.margin * 2; 
            this.back.textw = this.text.width;

            this.back.AddText(null);
            this.back.text.y = 45 + 5;
            this.text.Begin(this.back.text);

            string desc = actor is Actor ? (actor as Actor).Briefing() : null;
            if (desc != null)
                this.text.AddLine(desc, null);
            // Height follows the laid-out text, with a minimum of 25, and sizev is then taken from
            // it, replacing the earlier values: back.h 25 gives (25+10)/13 = 2 rows.
            this.back.h = Math.Max(25, (50 + this.text.height + 36) / 8);

            this.sizev = (this.back.h + 10) / 13;
        }
    }
}
