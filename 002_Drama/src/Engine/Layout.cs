/*
 * A popup menu is built as a leaflet with one text block, and each option is a line carrying the
 * object to return when clicked. ClickableSurface is an off-screen bitmap used for hit testing.
 * Each registered object gets a unique colour and is painted in that colour, and Click reads the
 * pixel back to find the object. Clear must run before registration each frame; until it runs,
 * nothing is recorded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Engine
{
    public class PopupMenu
    {
        public Leaflet leaflet;
        public int x, y;

        public PopupMenu(int x, int y)
        {
            this.x = x;
            this.y = y;
            leaflet = new Leaflet(LeafletStyle.First, LeafletFrame.Border);
            leaflet.frame = LeafletFrame.Border;
            leaflet.c0 = Color.White;
            leaflet.w = 20;
            // The height starts at 1 unit and grows by 4 per option.
            leaflet.h = 1;
            leaflet.AddText(null);
            leaflet.text.h = 8;
        }

        public void AddOption(string opt, object action)
        {
            leaflet.text.AddLine(opt).clickable = action;
            leaflet.h += 4;
        }

        public void AddOptions<obj>(Dictionary<string, obj> opts)
        {
            foreach (var kp in opts)
            {
                AddOption(kp.Key, kp.Value);
            }
        }

        public void Draw(Graphics g)
        {
            leaflet.Draw(g, x, y, 4);
        }

        public static PopupMenu OpenMenu<obj>(int x, int y, Dictionary<string, obj> opts)
        {
            PopupMenu pm = new PopupMenu(x, y);
            pm.AddOptions(opts);
            // Treats the menu as w×4 by h×4 pixels, centres it on x, then clamps it. Example: with
            // w=20 the width is 80, so x=360 gives 320, which is then limited to 375-80=295.
            pm.x = x - pm.leaflet.w * 2;
            pm.x = Math.Max(1, pm.x);
            pm.y = Math.Max(1, y);
            pm.x = Math.Min(pm.x, 375 - pm.leaflet.w * 4);
            pm.y = Math.Min(pm.y, 275 - pm.leaflet.h * 4);
            return pm;
        }
    }

    public class ClickableSurface
    {
        public Bitmap surface;
        private Dictionary<Color, object> clickable = new Dictionary<Color, object>();
        /// <summary>
        /// Set only by Clear, so while it is false every registration returns black and records
        /// nothing.
        /// </summary>
        private bool interactive;
        private int index;

        public ClickableSurface(int x, int y)
        {
            surface = new Bitmap(x, y);
        }

        public void Clear()
        {
            interactive = true;
            clickable.Clear();
            using (Graphics g = Graphics.FromImage(surface))
            {
                g.Clear(Color.Black);
            }
            index = 0;
        }

        public Color MapObject(object o)
        {
            if (!interactive)
            {
                // Black means no object, and Click ignores it.
                return Color.Black;
            }
            Color col;
            // The same object reuses its existing colour, found by a linear search.
            if (clickable.ContainsValue(o))
            {
                foreach (var kp in clickable)
                {
                    if (kp.Value == o)
                    {
                        return kp.Key;
                    }
                }
            }
            // Red holds the low byte of index, green the next byte, and blue is always 255, so a
            // colour is never black. After 65,536 distinct objects in one frame the colours would
            // repeat and Add would throw on the duplicate key.
            col = Color.FromArgb(index & 255, (index >> 8) & 255, 255);
            clickable.Add(col, o);
            index++;
            return col;
        }

        public Color AddRectangle(object o, int x, int y, int w, int h)
        {
            if (!interactive)
            {
                return Color.Black;
            }
            Color col = MapObject(o);
            using (Graphics g = Graphics.FromImage(surface))
            {
                g.FillRectangle(new SolidBrush(col), x, y, w, h);
            }
            return col;
        }

        public Color AddRectangle(Matrix t, object o, int x, int y, int w, int h)
        {
            if (!interactive)
            {
                return Color.Black;
            }
            Color col = MapObject(o);
            using (Graphics g = Graphics.FromImage(surface))
            {
                // Uses the same transform as the on-screen drawing so the hit area lines up with
                // what is shown.
                g.Transform = t;
                g.FillRectangle(new SolidBrush(col), x, y, w, h);
            }
            return col;
        }

        public Color AddRectangle(Graphics s, object o, int x, int y, int w, int h)
        {
            // Graphics.Transform returns a copy of the drawing's matrix, which is then applied to
            // the surface bitmap.
            return AddRectangle(s.Transform, o, x, y, w, h);
        }

        public object Click(int x, int y, bool filter = true)
        {
            // Points outside the bitmap hit nothing.
            if (x >= 0 && y >= 0 && x < surface.Width && y < surface.Height)
            {
                object o;
                Color col = surface.GetPixel(x, y);
                // Pixels whose colour was never registered, along with black ones, return null.
                if (col != Color.Black && clickable.TryGetValue(col, out o))
                {
                    return o;
                }
            }
            return null;
        }
    }
}
