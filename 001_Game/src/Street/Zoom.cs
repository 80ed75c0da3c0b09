/*
 * Runs a short scrolling scene over a freshly generated five-building street and defines Thing,
 * the base for anything placed in a Location. Zoom installs itself as the current scene when
 * constructed. Each Update shifts the view left by a random speed and returns 'x' after 50 updates
 * or once the street's end passes, otherwise ' '. A Thing keeps a timed speech line and a Location
 * whose things list holds it, and moves between Locations through their exits.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Engine;

namespace Street
{
    class Zoom : Engine.Scene
    {
        public Street str = new Street(5);

        public int to = 50;

        /// <summary>
        /// Pixels scrolled per update, fixed at construction.
        /// </summary>
        public int speed = Rand.Rnd(2, 10);

        int scrollx = -200;

        public Zoom()
        {
            
            Game.GUI.screen.scene = this;
        }

        void InitActors(Dictionary<string, Color> colors)
        {

        }

        public override char Update()
        {
            char r = ' ';

            // Ends when the countdown runs out or scrollx + length drops below 300.
            scrollx -= speed;

            to--;
            if (to <= 0 || scrollx + str.length < (300 ))
            {
                return 'x';
            }

            // Every registered Location loses its things each update, including Locations of
            // earlier streets.
            foreach (Location l in Location.all)
            {
                l.things.Clear();
            }

            return r;
        }

        public override void Create()
        {

        }

        public override void Draw(Graphics g)
        {
            g.FillRectangle(Drawing.Brush(70), 0, 0, 280, 50);
            g.DrawImage(Game.Sprites.Backdrop, 0, 50);

            // Shifts street x by 140 + scrollx and puts the street line at screen y 360; f and t
            // cover world x from -scrollx-200 to -scrollx+200, i.e. screen x -60 to 340.
            g.Transform = new Matrix(1, 0, 0, 1, 140 + scrollx, 360);
            str.Draw(g, -scrollx - 200, -scrollx + 200);
            g.Transform = new Matrix();

        }
    }

    class Thing
    {
        public int x, y, z;
        public Color color;
        public bool outline;
        public static Font Font1 = new Font(FontFamily.GenericMonospace, 8);
        public static Font Font1B = new Font(FontFamily.GenericMonospace, 8, FontStyle.Bold);
        public static Font Font2 = new Font(FontFamily.GenericMonospace, 15, FontStyle.Bold);
        public string text;
        public Color ctext;
        /// <summary>
        /// ttext counts updates, so the default 5 keeps the text for 50 updates.
        /// </summary>
        public void Speak(string tx, Color ct, int to = 5)
        {
            text = tx;
            ctext = ct;
            ttext = to * 10;
        }
        public void Speak(string tx, int to = 5) { Speak(tx, Color.Yellow, to); }

        public int ttext;
        public bool hide;

        public static StringFormat Format1 = new StringFormat() { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Center };
        public static StringFormat FormatL = new StringFormat() { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Near };
        public static StringFormat FormatR = new StringFormat() { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Far };

        public Location loc;
        public virtual void Update()
        {
            if (text != null)
            {
                ttext--;
                if (ttext <= 0) text = null;
            }
        }

        public virtual int speakoff() { return 40; }

        public virtual void Draw(Graphics g) { }
        /// <summary>
        /// Text is bottom-centred speakoff pixels above the thing; with outline it is first drawn
        /// in black offset one pixel in four directions, then in colour on top.
        /// </summary>
        public virtual void DrawFront(Graphics g)
        {
            if (text != null)
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                if (outline)
                {
                    g.DrawString(text, Font1, Brushes.Black, x - 1, y - speakoff(), Format1);
                    g.DrawString(text, Font1, Brushes.Black, x + 1, y - speakoff(), Format1);
                    g.DrawString(text, Font1, Brushes.Black, x, y - 1 - speakoff(), Format1);
                    g.DrawString(text, Font1, Brushes.Black, x, y + 1 - speakoff(), Format1);
                }
                g.DrawString(text, Font1, new SolidBrush(ctext), x, y - speakoff(), Format1);
            }
        }

        /// <summary>
        /// Inserts before the first entry with a larger z, so equal z values keep arrival order;
        /// hidden things are not added.
        /// </summary>
        public void SortIn(List<Thing> dst)
        {
            if (hide) return;
            for (int i = 0; i < dst.Count; i++)
            {
                if (dst[i].z > z)
                {
                    dst.Insert(i, this);
                    return;
                }
            }
            dst.Add(this);
        }

        /// <summary>
        /// Sets y to loc.y + loc.h, one below y2, and adds to loc.things without removing from any
        /// earlier list.
        /// </summary>
        public void Place(Location loc, int xoff)
        {
            this.loc = loc;
            loc.things.Add(this);
            this.x = loc.x + xoff;
            this.y = loc.y + loc.h;

        }

        /// <summary>
        /// Clamps position to loc on each side without an exit. Each TryGetValue overwrites l, and
        /// a failed lookup sets it to null, so the thing changes Location only when the last
        /// out-of-bounds side checked (w, e, n, s) has an exit. relist false updates loc but leaves
        /// both things lists untouched.
        /// </summary>
        public void AfterMove(bool relist = true)
        {
            if (loc != null)
            {
                Location l = loc;

                if (this.x < loc.x)
                {
                    if (loc.exits.TryGetValue('w', out l) == false)
                    {
                        this.x = loc.x;
                    }
                }
                if (this.x > loc.x2)
                {
                    if (loc.exits.TryGetValue('e', out l) == false)
                    {
                        this.x = loc.x2;
                    }
                }
                if (this.y < loc.y)
                {
                    if (loc.exits.TryGetValue('n', out l) == false)
                    {
                        this.y = loc.y;
                    }
                }
                if (this.y > loc.y2)
                {
                    if (loc.exits.TryGetValue('s', out l) == false)
                    {
                        this.y = loc.y2;
                    }
                }

                if (l != null && loc != l)
                {
                    if (relist == true)
                    {
                        loc.things.Remove(this);
                        l.things.Add(this);
                    }

                    loc = l;
                }
            }
        }

        public void DrawTriangle(Graphics g)
        {
            // Downward-pointing 14 px wide marker whose tip sits 32 px above y.
            int yt = y - 32;
            Point[] p = new Point[3];
            p[0] = new Point(x - 7, yt - 7);
            p[1] = new Point(x + 7, yt - 7);
            p[2] = new Point(x, yt);
            g.FillPolygon(new SolidBrush(color), p);
            g.DrawPolygon(Pens.Black, p);
        }

    }




}
