/*
 * Static drawing helpers for street props: a framed window with a sill, a vending machine with a
 * neon label, a small rounded screen, and a phone booth that reuses the screen.
 */
using System.Windows.Forms;
using System.Drawing;

using Engine;

namespace Street
{
    static class Pic
    {
        /// <summary>
        /// f is the frame colour and i the pane colour; lh is the sill height drawn below the
        /// window, and the bar at y + 14 splits the pane.
        /// </summary>
        public static void Window1(Graphics g, int x, int y, int w, int h, int lh, Color f, Color i)
        {
            g.FillRectangle(new SolidBrush(f), x, y, w, h); 
            g.DrawRectangle(Pens.Black, x, y, w, h);

            g.DrawRectangle(Pens.Black, x - 2, y + h, w + 4, lh);

            g.FillRectangle(new SolidBrush(i), x + 3, y + 3, w - 5, h - 4);
            g.FillRectangle(new SolidBrush(f), x + 1, y + 14, w - 2, 2);   
        }

        public static void VendingMachine(Graphics g, int x, int y, string led, Color color)
        {
            // y is treated as the base, with the 85 px body rising 75 above it.
            y -= 75;
            g.FillRectangle(Engine.Drawing.Brush(32), x, y, 30, 5);
            g.FillRectangle(Engine.Drawing.Brush(16), x, y + 5, 30, 80);
            g.DrawRectangle(Pens.Black, x, y, 30, 85);

            g.DrawRectangle(Pens.Black, x + 7, y + 50, 16, 25);

            g.DrawNeonText(Engine.FancyText.Font1, x + 15, y + 45, led, color);
        }

        public static void Screen(Graphics g, int x, int y, int w, int h, Brush scr, Brush rflx)
        {
            g.DrawRRectFill(Pens.Black, x, y, w, h, scr);
            g.FillRectangle(Brushes.LightGray, x + 3, y + 2, 2, 1);
            g.FillRectangle(Brushes.LightGray, x + 2, y + 3, 1, 1);
        }

        /// <summary>
        /// With box false only the keypad and screen are drawn, without the booth body and outline.
        /// </summary>
        public static void PhoneBooth(Graphics g, int x, int y, bool box = true)
        {
            if (box)
            {
                g.FillRectangle(Engine.Drawing.Brush(60), x, y, 30, 3);
                g.FillRectangle(Engine.Drawing.Brush(40), x, y + 3, 30, 42);
            }

            g.FillRectangle(Engine.Drawing.Brush(30), x + 15, y + 33, 11, 12);
            g.DrawRRect(Pens.Black, x + 14, y + 32, 13, 14);

            Screen(g, x + 4, y + 10,  23, 18, 
                Engine.Drawing.Brush(16), 
                Brushes.LightGray);
                
            if (box)
            {
                g.DrawRectangle(Pens.Black, x, y, 30, 45);
            }
        }
    }
}
