/*
 * Draws the sheet in two passes. The first pass renders into a 1x1 dummy bitmap only to learn the
 * content height. The second pass either grows the sheet to fit (when resize is set) or pushes
 * short content down so that it ends at ylim, and then draws for real. DrawContent skips the base
 * drawing while measuring and resets position and content to ymargin, so overrides lay out their
 * lines after calling it.
 */
using System;
using System.Drawing;
using System.Linq;

using Drama;

namespace Environment
{
    public class ScrollableSheet : VisualSheet
	{
        public int yo = 0;
        public int top;

        public int ylim = 250;
        public int resize = -1;
        public int patch = 5;

        protected bool measuring = false;

        static Bitmap dummy = new Bitmap(1, 1);
        public virtual void DrawContent(Graphics g)
        {
            if(!measuring)
                base.Draw(g);
            position = ymargin;
            content = position;
            this.g = g;
        }
        public override void Draw(Graphics g)
        {
            measuring = true;
            using(var g2 = Graphics.FromImage(dummy))
            {
                DrawContent(g2);
            }
            measuring = false;

            // Example: with content 180 and ylim 250, yo becomes 70. With resize 100 and patch 5,
            // the height becomes 185 and yo stays 0.
            yo = 0;
            if (resize >= 0)
                height = Math.Max(content, resize) + patch;
            else if (content < ylim)
                yo = ylim - content;

            if(!saving)
                g.TranslateTransform(0, yo + top);

            DrawContent(g);
        }
    }
}
