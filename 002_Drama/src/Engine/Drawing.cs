/*
 * Static GDI+ drawing helpers: pins, speech bubbles with clickable option lines, simple 3D blocks
 * and a texture wrapped onto a cylinder, plus shorthand makers for colours and brushes. Colours
 * for pins, bubbles and the Sat* helpers go through Core.Sat, so they follow the current colour
 * scheme. Bubbles also register their areas on Core.Surface, so what is drawn can be clicked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Engine
{
    public static class Drawing
    {
        /// <summary>
        /// When this is set, each bubble box drawn is registered on Core.Surface as a click area
        /// for this object.
        /// </summary>
        public static object bubble_object;

        public static float Intensity(this Color self)
        {
            // 765 is 3×255, so the result runs from 0 for black to 1 for white.
            return ((float)self.R + self.G + self.B) / 765;
        }

        /// <summary>
        /// Scales width x to a new height while keeping the aspect ratio. Multiplying before
        /// dividing keeps integer precision: 400×300 at height 150 gives 200.
        /// </summary>
        public static int FitWidthToHeight(int x, int y, int height)
        {
            int h = height;
            x *= h;
            x /= y;
            return x;
        }

        public static int FitHeightToWidth(int x, int y, int width)
        {
            int w = width;
            y *= w;
            y /= x;
            return y;
        }

        public static void DrawPin(this Graphics g, int leafx, int leafy, Color color, int size = 8, bool pin = true)
        {
            // The translucent shadow sits size/4 right and down from the head; with size 8, the
            // shadow is at (x-4,y-2) and the head at (x-6,y-4).
            if (pin)
            {
                g.FillEllipse(Brush(150, 0, 0, 0), leafx - (size / 2), leafy - (size / 4), size, size);
            }
            g.FillEllipse(new SolidBrush(Core.SatPin(color)), leafx - (size * 3 / 4), leafy - (size / 2), size,

 size);
            g.DrawEllipse(Pens.Black, leafx - (size * 3 / 4), leafy - (size / 2), size, size);
        }

        public static void DrawPin(this Graphics g, int x, int y, bool sh = true)
        {
            if (sh)
            {
                // Fixed 6-pixel white pin whose shadow is offset 2 right and 1 down.
                g.FillEllipse(Brush(150, 0, 0, 0), x - 2, y - 2, 6, 6);
            }
            g.FillEllipse(Brushes.White, x - 4, y - 3, 6, 6);
            g.DrawEllipse(Pens.Black, x - 4, y - 3, 6, 6);
        }

        public static void DrawBubble(Graphics g, int x, int y, int xf, int bho, int w, Color col, string

 text, Color pen)
        {
            int bh = Math.Abs(bho);
            // Allows about one character per 8 pixels of width, minus 4; w=160 gives lines of 12
            // characters.
            int lc = w / 8;
            lc -= 4;
            var bl = StringExtensions.LineBreak(text, lc);
            int hl = bl.Count;
            int hp = 10;
            // Adds four spare rows of padding; each row is hp=10 pixels high, and the box grows
            // upward from the tail top.
            hl += 4;
            int y0 = y - bh - hl * hp;
            DrawBubble(g, x, y, xf, bho, w, Core.SatBubble(col), y0, Core.SatBubble(pen));
            int i = 1;
            int option = 1;
            bool numeric = false;
            foreach (string st in bl)
            {
                // Lines such as "1) Yes" become numbered options 1, 2, … in order. Each gets its
                // own new int[] object, so the surface maps each to a separate colour. They are
                // registered after the whole box, so their rows take precedence over
                // bubble_object.
                if (!numeric && st.Length > 2 && st[1] == ')')
                {
                    Core.Surface.AddRectangle(g, new int[] { option }, xf, y0 + i * hp + hp, w, hp);
                    option++;
                }
                // The text starts two rows below the box top, because i starts at 1 and one more
                // hp is added.
                g.DrawText(FancyText.Font01, xf + w / 2, y0 + i * hp + hp, st, Core.SatBubble(pen), null);
                i++;
            }
        }

        /// <summary>
        /// The sign of bh picks the side of the tail's vertical edge: negative puts it at x-16,
        /// positive at x. Its size is the tail height.
        /// </summary>
        public static void DrawBubble(Graphics g, int x, int y, int xf, int bh, int w, Color col, int y0,

 Color pen)
        {
            var left = bh < 0;
            if (left)
            {
                bh = -bh;
            }
            var bx = x;
            if (left)
            {
                bx -= 16;
            }
            // In both cases the tail's top edge runs from x-16 to x at y-bh. The box is placed at
            // xf independently, so the caller must make it span that edge.
            Point[] pts = new Point[]
            { 
                new Point(bx,y),
                new Point(bx,y - bh),
                new Point(bx + (left ? 16 : -16),y - bh)
            };
            SolidBrush sb = new SolidBrush(col);
            // The box height is chosen so its bottom meets the top of the tail.
            int hi = y - y0 - bh;

            g.FillPolygon(sb, pts);
            g.DrawPolygon(new Pen(pen), pts);
            g.FillRectangle(sb, xf, y0, w, hi);
            if (bubble_object != null)
            {
                Core.Surface.AddRectangle(g, bubble_object, xf, y0, w, hi);
            }
            g.DrawRectangle(new Pen(pen), xf, y0, w, hi);
            // Painted last, over both outlines, to cover the line between box and tail so they
            // read as one shape.
            g.FillRectangle(sb, x - 16 + 1, y - bh - 1, 15, 2);
        }

        public static void DrawBlock3D(Graphics g, Pen p, int x, int y, int w, int h1, int h2, Brush l, Brush

 d)
        {
            // The light face is h1 high above a dark face h2 high, with one outline around both.
            g.FillRectangle(l, x, y, w, h1);
            g.FillRectangle(d, x, y + h1, w, h2);
            g.DrawRectangle(p, x, y, w, h1 + h2);
        }

        public static void DrawCylinder3D(Graphics g, Image tex, Rectangle rect, float r)
        {
            int y;
            // Row y samples texture row o = s·H, with s = sqrt(1-(1-y/H)²), a quarter-circle
            // profile. Rows near the top take in more texture per row, and each row shifts right
            // by s·r. At y=0, s=0; at y=H/2, s≈0.87.
            for (y = 0; y < rect.Height; y++)
            {
                double s = y;
                s /= rect.Height;
                s = 1 - s;
                s = 1 - s * s;
                s = Math.Sqrt(s);
                int o = (int)(s * rect.Height);
                int l = (int)(s * r);
                g.DrawImage(tex, new Rectangle(rect.X + l, rect.Y + y, rect.Width, 1), new Rectangle(0, o,

 rect.Width, 1), GraphicsUnit.Pixel);
                // Mirrors each row into a second band below, drawn bottom-up from texture row
                // 2H-o, so the texture is expected to be about twice rect.Height tall.
                g.DrawImage(tex, new Rectangle(rect.X + l, rect.Y - 1 + rect.Height * 2 - y, rect.Width, 1),

 new Rectangle(0, rect.Height * 2 - o, rect.Width, 1), GraphicsUnit.Pixel);
            }
        }

        public static Color Gray(int g)
        {
            return Color.FromArgb(g, g, g);
        }

        /// <summary>
        /// Alpha comes last here but first in Color.FromArgb.
        /// </summary>
        public static Color Gray(int g, int a)
        {
            return Color.FromArgb(a, g, g, g);
        }

        public static Color RGB(int r, int g, int b)
        {
            return Color.FromArgb(r, g, b);
        }

        public static Color RGB(int r, int g, int b, int a)
        {
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// The Sat* variants follow the current Core.Scheme at the moment of the call.
        /// </summary>
        public static Color SatGray(int g)
        {
            return Core.Sat(Gray(g));
        }

        public static Color SatGray(int g, int a)
        {
            return Core.Sat(Gray(g, a));
        }

        public static Color SatRGB(int r, int g, int b)
        {
            return Core.Sat(RGB(r, g, b));
        }

        public static Color SatRGB(int r, int g, int b, int a)
        {
            return Core.Sat(RGB(r, g, b, a));
        }

        /// <summary>
        /// Each Brush call creates a new SolidBrush.
        /// </summary>
        public static Brush Brush(int a, int r, int g, int b)
        {
            return new SolidBrush(Color.FromArgb(a, r, g, b));
        }

        public static Brush Brush(int r, int g, int b)
        {
            return new SolidBrush(Color.FromArgb(r, g, b));
        }

        public static Brush Brush(int g)
        {
            return new SolidBrush(Color.FromArgb(g, g, g));
        }

        public static Brush Brush(Color c)
        {
            return new SolidBrush(c);
        }

        public static Brush SatBrush(int a, int r, int g, int b)
        {
            return new SolidBrush(Core.Sat(Color.FromArgb(a, r, g, b)));
        }

        public static Brush SatBrush(int r, int g, int b)
        {
            return new SolidBrush(Core.Sat(Color.FromArgb(r, g, b)));
        }

        public static Brush SatBrush(int g)
        {
            return new SolidBrush(Core.Sat(Color.FromArgb(g, g, g)));
        }

        public static Brush SatBrush(Color c)
        {
            return new SolidBrush(Core.Sat(c));
        }
    }
}
