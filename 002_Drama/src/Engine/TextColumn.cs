/*
 * Draws a framed column of stacked text lines, colour bars and images onto a Graphics, centred
 * horizontally on x = 0 and growing downward from y = 0. Draw paints the frame, stores the
 * Graphics and resets the vertical cursor to ymargin. Every later Fill, Text, Func and Image call
 * draws at that cursor with the stored Graphics, so Draw must run first in each paint. Text and
 * image calls move the cursor down by their height, while the Fill calls and FuncLine leave it
 * where it is. SurfaceRectangle and SurfaceRectangleFunc calls tie an object or FClick callback to
 * the area just drawn.
 */
namespace Engine
{
    using System;
    using System.Drawing;

    public class TextColumn : Visual
    {
        /// <summary>
        /// xwidth is the full outer width; the frame spans xo to xo + xwidth, and the inner
        /// positions below are derived from it using the margins and the extra xleft and xright
        /// insets.
        /// </summary>
        public int xwidth;
        public int height;
        public int xleft;
        public int xright;
        public int xmargin = 5;
        public int ymargin = 5;
        public bool back = true;
        public Color shadow = Color.FromArgb(150, 0, 0, 0);
        public Color bgrnd = Color.LightGray;
        public Color ink = Color.Black;
        public Color edge = Color.Transparent;
        public Pen frame = Pens.Black;
        /// <summary>
        /// Line height used by the TextLine overloads that take no explicit height, and by
        /// FuncLine(clk).
        /// </summary>
        protected int autoline = 12;
        private int _content;
        /// <summary>
        /// Setting content also overwrites print_content, so both hold the same value until
        /// print_content is assigned on its own; Draw resets both to ymargin.
        /// </summary>
        public int content { get { return _content; } set { _content = print_content = value; } }
        public int print_content;
        protected Font font = FancyText.Font01B;
        protected Graphics g;
        /// <summary>
        /// position is the vertical cursor, the top of the next line; topoffset moves text and its
        /// surface rectangle down from it, but not the background strip painted behind the text.
        /// </summary>
        protected int position; protected int topoffset;
        /// <summary>
        /// Worked example: xwidth 200, xmargin 5 and xleft and xright 0 give xo -100, left -95,
        /// right 95, width 190 and center 0, so the band is symmetric around x = 0 and inset by the
        /// margin on each side.
        /// </summary>
        protected int xo { get { return -(xwidth / 2); } }
        protected int left { get { return xo + xmargin + xleft; } }
        protected int right { get { return xo + xwidth - xmargin - xright; } }
        protected int width { get { return xwidth - xmargin * 2 - xleft - xright; } }
        protected int center { get { return (left + right) / 2; } }
        public static void DrawShadedFrame(Graphics g, Color bgrnd, Color shadow, Pen frame, int xo, int yo, int w, int h)
        {
            // The shadow is the same rectangle shifted 4 pixels right and down, painted first so
            // the body and outline cover all of it except the lower right rim.
            g.FillRectangle(new SolidBrush(shadow), xo + 4, yo + 4, w, h);
            g.FillRectangle(new SolidBrush(bgrnd.Sat()), xo, yo, w, h);
            g.DrawRectangle(frame, xo, yo, w, h);
        }

        /// <summary>
        /// Overload with a white body, a black shadow at alpha 150 and a black outline.
        /// </summary>
        public static void DrawShadedFrame(Graphics g, int xo, int yo, int w, int h)
        { DrawShadedFrame(g, Color.White, Color.FromArgb(150, 0, 0, 0), Pens.Black, xo, yo, w, h); }

        public override void Draw(Graphics g)
        {
            // x here is the vertical start of the frame, which is 0, so the frame's top sits at y
            // = 0.
            int w = xwidth, h = height, x = 0;
            if (back)
            {
                g.FillRectangle(new SolidBrush(shadow), xo + 4, x + 4, w, h);
                g.FillRectangle(new SolidBrush(bgrnd.Sat()), xo, x, w, h);
                g.DrawRectangle(frame, xo, x, w, h);
            }
            // Registers the whole frame area against this column before any line rectangles are
            // registered on top of it.
            g.SurfaceRectangle(this, xo, x, w, h);
            // The cursor starts ymargin below the top; g is only assigned here, which is what lets
            // the line methods draw afterwards.
            position = content = ymargin;
            this.g = g;
        }

        /// <summary>
        /// Bar starting l pixels right of the inner left edge at the cursor; position is not
        /// advanced, so a following TextLine lands on the same strip.
        /// </summary>
        public void FillSeg(Color col, int l, int w, int h, Object o = null)
        {
            g.FillRectangle(Drawing.SatBrush(col), left + l, position, w, h);
            if (o != null) g.SurfaceRectangle(o, left + l, position, w, h);
        }

        public void FillLine(Color col, int w, int h, Object o = null)
        {
            g.FillRectangle(Drawing.SatBrush(col), left, position, w, h);
            if (o != null) g.SurfaceRectangle(o, left, position, w, h);
        }

        /// <summary>
        /// The FClick overloads always register their callback area, unlike the Object overloads,
        /// which skip registration when o is null.
        /// </summary>
        public void FillLine(Color col, int w, int h, Core.FClick o)
        {
            g.FillRectangle(Drawing.SatBrush(col), left, position, w, h);
            g.SurfaceRectangleFunc(o, left, position, w, h);
        }

        /// <summary>
        /// Right-aligned bar whose right end sits on the inner right edge: w 30 with right 95 spans
        /// x 65 to 95.
        /// </summary>
        public void FillLineR(Color col, int w, int h, Object o = null)
        {
            g.FillRectangle(Drawing.SatBrush(col), right - w, position, w, h);
            if (o != null) g.SurfaceRectangle(o, right - w, position, w, h);
        }

        public void FillLineR(Color col, int w, int h, Core.FClick o)
        {
            g.FillRectangle(Drawing.SatBrush(col), right - w, position, w, h);
            g.SurfaceRectangleFunc(o, right - w, position, w, h);
        }

        /// <summary>
        /// Bar spanning the full inner width.
        /// </summary>
        public void FillLine(Color col, int h, Object o = null)
        {
            g.FillRectangle(Drawing.SatBrush(col), left, position, width, h);
            if (o != null) g.SurfaceRectangle(o, left, position, width, h);
        }

        public void FillLine(Color col, int h, Core.FClick o)
        {
            g.FillRectangle(Drawing.SatBrush(col), left, position, width, h);
            g.SurfaceRectangleFunc(o, left, position, width, h);
        }

        /// <summary>
        /// The short overloads supply ink, bgrnd, the column font and autoline for whatever the
        /// caller leaves out.
        /// </summary>
        public void TextLine(String txt, Object o = null)
        {
            TextLine(txt, ink, bgrnd, font, autoline, o);
        }

        public void TextLine(String txt, Color pen, Object o = null)
        {
            TextLine(txt, pen, bgrnd, font, autoline, o);
        }

        public void TextLine(String txt, Color pen, Color bgr, Object o = null)
        {
            TextLine(txt, pen, bgr, font, autoline, o);
        }

        public void TextLine(string txt, Color pen, Font fnt, int height, Object o = null)
        {
            TextLine(txt, pen, bgrnd, fnt, height, o);
        }

        public void TextLine(String txt, Font fnt, int height, Object o = null)
        {
            TextLine(txt, ink, bgrnd, fnt, height, o);
        }
        //text bars
        public void TextLine(String txt, Color pen, Color bgr, Font fnt, int height, Object o = null)
        {
            // A strip is painted only when bgr differs from bgrnd, the column's own fill colour;
            // passing bgrnd leaves the area untouched.
            if (bgr != bgrnd) g.FillRectangle(new SolidBrush(bgr.Sat()), left, position, width, height);
            // With an edge colour set, text is outlined in edge and filled with ink, so the pen
            // argument only takes effect while edge is Transparent.
            if (edge != Color.Transparent)
                g.DrawOutlineText(fnt, left, position + topoffset, txt, edge, ink, FancyText.FormatL);
            else g.DrawTextL(fnt, left, position + topoffset, txt, pen.Sat());
            if (o != null) g.SurfaceRectangle(o, left, position + topoffset, width, height);
            // The cursor moves by the given height, not by the measured text size, so line spacing
            // stays fixed.
            position += height;
        }

        public void TextLineR(String txt, Object o = null)
        {
            TextLineR(txt, ink, bgrnd, font, autoline, o);
        }

        public void TextLineR(String txt, Color pen, Object o = null)
        {
            TextLineR(txt, pen, bgrnd, font, autoline, o);
        }

        public void TextLineR(String txt, Color pen, Color bgr, Object o = null)
        {
            TextLineR(txt, pen, bgr, font, autoline, o);
        }

        public void TextLineR(string txt, Color pen, Font fnt, int height, Object o = null)
        {
            TextLineR(txt, pen, bgrnd, fnt, height, o);
        }

        public void TextLineR(String txt, Font fnt, int height, Object o = null)
        {
            TextLineR(txt, ink, bgrnd, fnt, height, o);
        }
        //text bars
        public void TextLineR(String txt, Color pen, Color bgr, Font fnt, int height, Object o = null)
        {
            // The background strip and surface rectangle still span the whole inner width; only
            // the text anchor moves to the right edge.
            if (bgr != bgrnd) g.FillRectangle(new SolidBrush(bgr.Sat()), left, position, width, height);
            if (edge != Color.Transparent)
                g.DrawOutlineText(fnt, right, position + topoffset, txt, edge, ink, FancyText.FormatR);
            else g.DrawTextR(fnt, right, position + topoffset, txt, pen.Sat());
            if (o != null) g.SurfaceRectangle(o, left, position + topoffset, width, height);
            position += height;
        }

        public void TextLineC(String txt, Object o = null)
        {
            TextLineC(txt, ink, bgrnd, font, autoline, o);
        }

        public void TextLineC(String txt, Color pen, Object o = null)
        {
            TextLineC(txt, pen, bgrnd, font, autoline, o);
        }

        public void TextLineC(String txt, Color pen, Color bgr, Object o = null)
        {
            TextLineC(txt, pen, bgr, font, autoline, o);
        }

        public void TextLineC(string txt, Color pen, Font fnt, int height, Object o = null)
        {
            TextLineC(txt, pen, bgrnd, fnt, height, o);
        }

        public void TextLineC(String txt, Font fnt, int height, Object o = null)
        {
            TextLineC(txt, ink, bgrnd, fnt, height, o);
        }
        //text bars
        public void TextLineC(String txt, Color pen, Color bgr, Font fnt, int height, Object o = null)
        {
            // Text is anchored at center, the midpoint of left and right, and aligned with
            // FancyText.FormatC.
            if (bgr != bgrnd) g.FillRectangle(new SolidBrush(bgr.Sat()), left, position, width, height);
            if (edge != Color.Transparent)
                g.DrawOutlineText(fnt, center, position + topoffset, txt, edge, ink, FancyText.FormatC);
            else g.DrawText(fnt, center, position + topoffset, txt, pen.Sat(), FancyText.FormatC);
            if (o != null) g.SurfaceRectangle(o, left, position + topoffset, width, height);
            position += height;
        }

        /// <summary>
        /// FuncLine registers the line already drawn above the cursor, from position - height to
        /// position, so it goes after the TextLine it belongs to and does not move position.
        /// </summary>
        public void FuncLine(Core.FClick clk) { FuncLine(clk, autoline); }
        public void FuncLine(Core.FClick clk, int height)
        { g.SurfaceRectangleFunc(clk, left, position - height, width, height); }

        public void ImageLine(Bitmap bmp)
        {
            // Scales the bitmap to the full inner width; FitHeightToWidth gives the matching
            // height, which is drawn and then added to position.
            int w = width, h = bmp.FitHeightToWidth(w);
            g.DrawImage(bmp, left, position, w, h);
            position += h;
        }

        /// <summary>
        /// Fixed-height variant: width follows from h, the image sits at the left edge, and the
        /// width is returned so callers can place something beside it; position still advances by
        /// h.
        /// </summary>
        public int ImageLine(Bitmap bmp, int h)
        {
            int w = bmp.FitWidthToHeight(h);
            g.DrawImage(bmp, left, position, w, h);
            position += h;
            return w;
        }

        public int ImageLineR(Bitmap bmp, int h)
        {
            int w = bmp.FitWidthToHeight(h);
            // Like ImageLine(bmp, h), but with the image's right edge on the inner right edge.
            g.DrawImage(bmp, right - w, position, w, h);
            position += h;
            return w;
        }
    }
}
