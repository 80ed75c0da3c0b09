/*
 * Builds and draws a paper-like rectangle ("leaflet") with a drop shadow, an optional frame, a
 * style-specific decoration, optional text and two caller-supplied drawing hooks. The constructor
 * picks random size, colours and style parameters, and the AddLine helpers fill a lazily created
 * FancyText. Draw paints the outer shadow and frame in pixels, then switches to a transform in
 * which one pixel equals 8 logical units and paints the rest. State is plain public fields, so
 * callers may change size, colours or hooks between construction and drawing.
 */
using Engine;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Engine {
    public class Leaflet {
        /// <summary>
        /// Light paper tones; every constructor starts c0 from this list.
        /// </summary>
        public static List<Color> ColPaper = new List<Color> {
            Color.White,
            Color.BurlyWood,
            Color.Linen,
            Color.DarkKhaki,
            Color.LightGray,
            Color.DarkGray,
            Color.Ivory,
            Color.Snow,
        };


        /// <summary>
        /// Strong accent colours, used for occasional leaflet backgrounds and for the two ticket
        /// stripes.
        /// </summary>
        public static List<Color> ColVivid = new List<Color> {
            Color.Tomato,
            Color.Maroon,
            Color.Yellow,
            Color.MediumOrchid,
            Color.Crimson,
            Color.DarkMagenta,
            Color.Orange,
            Color.DeepPink,
            Color.Indigo,
            Color.Teal,
        };


        /// <summary>
        /// Size in pixels when drawn unscaled; inner content uses these values times 8 (see wb and
        /// hb).
        /// </summary>
        public int w, h;
        public Color c0, c1, c2, c3;
        public LeafletStyle style;
        public static Bitmap AudioSprite = SpriteLib.Bitmap(@"cas1");
        public LeafletFrame frame;
        public bool nofill = false;
        public int fx1, fx2, fx3, fx4;
        public FancyText text;
        /// <summary>
        /// The shadow is drawn shadowx, shadowy pixels away from the leaflet, times the scale
        /// factor; the Ticket style negates shadowy so its shadow falls upward.
        /// </summary>
        public int shadow = 150, shadowx = 2, shadowy = 1;
        public int margin;
        /// <summary>
        /// Fills first, then outlines, so the outline stays visible over the fill. The Prepogib
        /// frame is never filled. Round frames go through DrawRRect with one extra pixel in each
        /// direction, and a null pen draws no outline.
        /// </summary>
        public static void DrawFrame(Graphics g, Pen pen, int x, int y, int w, int h, LeafletFrame frm = LeafletFrame.Border, Brush brsh = null) {
            if (brsh != null && frm != LeafletFrame.Prepogib) g.FillRectangle(brsh, x, y, w, h);
            if (frm != LeafletFrame.None && pen != null) {
                if (frm == LeafletFrame.Round) GraphicsExtensions.DrawRRect(g, pen, x, y, w + 1, h + 1);
                else g.DrawRectangle(pen, x, y, w, h);
            }
        }
        /// <summary>
        /// Paints a hollow rectangle as four strips: a full-height left strip xw wide, top and
        /// bottom strips yw tall, and a right strip fitted between them. Passing yw as 0 makes the
        /// border equally thick on all sides.
        /// </summary>
        public static void DrawBorder(Graphics g, Brush brsh, int x, int y, int w, int h, int xw, int yw = 0) {
            if (yw == 0) yw = xw;
            g.FillRectangle(brsh, x, y, xw, h);
            g.FillRectangle(brsh, x + xw, y, w - xw, yw);
            g.FillRectangle(brsh, x + xw, y + h - yw, w - xw, yw);
            g.FillRectangle(brsh, x + w - xw, y + yw, xw, h - yw * 2);
        }
        /// <summary>
        /// Ticket stub width, or Obituary border thickness, in the 1/8-pixel content units.
        /// </summary>
        public int fx0 = 5;
        public int filter = 25;
        /// <summary>
        /// fac of 0 draws at native size. Any other value multiplies the pixel size, while fac2
        /// keeps the raw value for the size corrections and the hooks. Shadow and frame are drawn
        /// in pixels, and everything after Save is drawn in 1/8-pixel units until Restore.
        /// </summary>
        public void Draw(Graphics g, int x, int y, int fac = 0) {
            int ww = w, hh = h, fac2 = fac;
            if (fac == 0) fac = 1;
            else {
                ww = ww * fac;
                hh = hh * fac;
            }

            // Shadow first, so the leaflet body is painted over it.
            DrawFrame(g, null, x + shadowx * fac, y + shadowy * fac, ww - fac2, hh - fac2, frame, Drawing.Brush(shadow, 0, 0, 0));
            DrawFrame(g, Pens.Black, x, y, ww - fac2 * 2 + 1, hh - fac2 * 2,
                frame,
                nofill ? null : new SolidBrush(c0.Sat()));

            // Registers the leaflet's pixel area as a hit rectangle so clicks can be mapped back
            // to the clickable object.
            if (clickable != null) Core.Surface.AddRectangle(g, clickable, x, y, ww - fac2, hh - fac2);

            // Content is laid out in 1/8-pixel units: a 30x20 leaflet gives a 240x160 content
            // area, which the scale below maps back to 30x20 pixels.
            ww = w * 8;
            hh = h * 8;
            // With a frame, content moves one pixel inward and shrinks by 16 units (two pixels) so
            // it stays inside the outline.
            if (frame != LeafletFrame.None) {
                ++x;
                ++y;
                ww -= 16;
                hh -= 16;
            }
            var ga = g.Save();
            g.TranslateTransform(x, y);
            // With fac 0 (treated as 1) the scale is 1/8; with fac 2 it is 1/4, keeping the same
            // logical coordinates at double size.
            g.ScaleTransform(fac / 8f, fac / 8f);
            switch (style) {
                case LeafletStyle.Obituary:
                    DrawBorder(g, Brushes.Black, 8, 8, ww - 16, hh - 16, fx0);
                    break;
                case LeafletStyle.Ticket:
                    // Ticket body, then a stub fx0 wide at the right edge in c1, then a c2 band
                    // running from ww - fx2 to ww - fx1. A dashed line marks the stub edge.
                    g.FillRectangle(new SolidBrush(c0.Sat()), 0, 0, ww - fx0, hh);
                    g.FillRectangle(new SolidBrush(c1.Sat()), ww - fx0, 0, fx0, hh);
                    g.FillRectangle(new SolidBrush(c2.Sat()), ww - fx2, 0, fx2 - fx1, hh);
                    float[] x2 = { 8, 8 };
                    Pen p = new Pen(Color.Black, 1);
                    p.DashPattern = x2;
                    g.DrawLine(p, ww - fx0, 0, ww - fx0, hh);

                    break;
            }

            // Hooks run in logical units: back draws beneath the text and front draws over
            // everything, including the audio sprite.
            if (back != null) back(this, g, fac2);

            // Text starts at the left margin; its width is textw if set, otherwise the content
            // width minus both margins. The filter value is passed only for unscaled drawing.
            if (text != null) text.Draw(g, margin, 0, textw > 0 ? textw : ww - margin * 2, fac2 == 0 ? filter : 0);

            if (style == LeafletStyle.Audio) g.DrawImageMask(AudioSprite, -4, 0, Color.Magenta);

            if (front != null) front(this, g, fac2);

            g.Restore(ga);
        }
        /// <summary>
        /// Centres the leaflet on the pin point: horizontally by default, vertically when vert is
        /// set, using the pixel size times the scale factor.
        /// </summary>
        public void DrawPinned(Graphics g, int x, int y, bool vert = false, int fac = 0) {
            if (vert) Draw(g, x, y - h * (fac == 0 ? 1 : fac) / 2, fac);
            else Draw(g, x - w * (fac == 0 ? 1 : fac) / 2, y, fac);
        }
        /// <summary>
        /// Rotates the drawing around the pin point, then restores the graphics state so the
        /// rotation does not affect later drawing.
        /// </summary>
        public void DrawPinned(Graphics g, int x, int y, float rot, bool vert = false, int fac = 0) {
            var a = g.Save();
            g.RotateAround(x, y, rot);
            DrawPinned(g, x, y, vert, fac);
            g.Restore(a);
        }
        /// <summary>
        /// Content-unit width and height, the coordinate space used inside Draw.
        /// </summary>
        public int wb { get { return w * 8; } }
        public int hb { get { return h * 8; } }
        /// <summary>
        /// Replaces any existing text; the AddLine helpers call this only when no text exists yet.
        /// </summary>
        public FancyText AddText(FancyText.Line dflt = null) {
            text = new FancyText(dflt);
            return text;
        }
        public Leaflet AddLine(string txt) {
            if (text == null) AddText();
            text.AddLine(txt);
            return this;
        }
        /// <summary>
        /// Adds a line with the text's default font and default width.
        /// </summary>
        public Leaflet AddLineAuto(string txt) {
            if (text == null) AddText();
            text.AddLine(txt, text.dflt.font, text.dfltw);
            return this;

        }
        public Leaflet AddLine(string txt, Font f, int w = 0) {
            if (text == null) AddText();
            text.AddLine(txt, f, w);
            return this;
        }
        public Leaflet AddLine(string txt, int h) {
            if (text == null) AddText();
            text.AddLine(txt, h);
            return this;
        }
        public Leaflet AddLine(string txt, int h, Color col) {
            if (text == null) AddText();
            text.AddLine(txt, h, col);
            return this;
        }
        /// <summary>
        /// c0 is set after the chained constructor runs, so the given colour replaces any colour
        /// the style chose, including Obituary's white.
        /// </summary>
        public Leaflet(Color col, LeafletStyle s = LeafletStyle.First, LeafletFrame f = LeafletFrame.Border) : this(s, f) { c0 = col; }
        public Leaflet(LeafletStyle s = LeafletStyle.First, LeafletFrame f = LeafletFrame.Border) {
            w = 30;
            h = 20;
            // Rand.Chance(3) is true when Rnd(0, 3) gives 0, so one leaflet in four gets a vivid
            // colour.
            c0 = Rand.Rnd(ColPaper);
            style = s;
            frame = f;
            switch (style) {
                case LeafletStyle.First:
                    if (Rand.Chance(3)) c0 = Rand.Rnd(ColVivid);
                    break;
                case LeafletStyle.Audio:
                    frame = LeafletFrame.Round;
                    w = 24;
                    h = 16;
                    frame = LeafletFrame.None;
                    if (Rand.Chance(3)) c0 = Rand.Rnd(ColVivid);
                    break;
                case LeafletStyle.Obituary:
                    // Obituary: 30 to 40 pixels per side, with a black border 16 to 36 units thick
                    // (2 to 4.5 pixels at scale 1).
                    w = Rand.Rnd(30, 40);
                    h = Rand.Rnd(30, 40);
                    fx0 = Rand.Rnd(16, 36);
                    c0 = Color.White;
                    break;

                case LeafletStyle.Leaf:
                    break;

                case LeafletStyle.Ticket:
                    // The ticket paints its own body in Draw, so the generic frame fill is
                    // skipped.
                    nofill = true;
                    shadowy = -shadowy;
                    w = Rand.Rnd(10, 15);
                    h = Rand.Rnd(30, 50);
                    c1 = Rand.Rnd(ColVivid);
                    c2 = Rand.Rnd(ColVivid);
                    if (Rand.Chance(3)) { // swap colors C0 & C1
                        c3 = c0;
                        c0 = c1;
                        c1 = c3;
                    }
                    // Stub and band positions are drawn from the long side. For h = 36: fx0 is
                    // 6..12, say 8; fx1 = 8 + 4..9, say 12; fx2 is 14..34, say 20. After
                    // multiplying by 8 these become 64, 96 and 160 content units.
                    fx0 = Rand.Rnd(h / 6, h / 3);
                    fx1 = fx0 + Rand.Rnd(h / 8, h / 4);
                    fx2 = Rand.Rnd((fx1 + 2), h - 2);
                    fx0 *= 8;
                    fx1 *= 8;
                    fx2 *= 8;
                    // Swapping w and h turns the tall ticket sideways, so the long side measured
                    // by fx0..fx2 becomes the width that Draw subtracts them from.
                    int x = h;
                    h = w;
                    w = x;
                    break;
            }
        }
        /// <summary>
        /// Signature for the back and front hooks. fac is the raw scale argument given to Draw.
        /// </summary>
        public delegate void DrawLeaflet(Leaflet l, Graphics g, int fac);
        public DrawLeaflet back, front;
        public object data;
        /// <summary>
        /// When non-null, Draw registers this object with the surface's hit rectangles.
        /// </summary>
        public object clickable;

        /// <summary>
        /// Text width in content units; 0 means use the content width minus margins.
        /// </summary>
        public int textw;
    }
}
