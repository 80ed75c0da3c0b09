using System;
using System.Drawing;
using Engine;

namespace Game
{
    /// <summary>
    /// The base of every room: a layout of furniture over a background, lit by the desk lamp. The
    /// statics are the weather and the power, which every room shares.
    /// </summary>
    class RoomBase : Layout
    {
        public static bool lamp = true;
        public static bool blackout;
        static bool storm;
        /// <summary>
        /// Frames left of the lightning flash that lights the rooms during a storm.
        /// </summary>
        static int flash;

        public Bitmap background;
        public string tutorial;

        public bool light { get { return (lamp && !blackout) || flash > 0; } }

        public virtual bool ClickSrf(Object obj, bool b)
        {
            return false;
        }

        public static void BeginStorm()
        {
            storm = true;
            Audio.Play("rain");
        }

        public static void EndStorm()
        {
            storm = false;
            Audio.Stop("rain");
        }

        public static void BeginBlackout()
        {
            blackout = true;
        }

        public static void EndBlackout()
        {
            blackout = false;
        }

        /// <summary>
        /// Runs every frame: during a storm, lightning flashes now and then for a few frames.
        /// </summary>
        public static void Update()
        {
            if (flash > 0) flash--;
            else if (storm && Rand.Chance(60)) flash = 3;
        }

        /// <summary>
        /// Dims the whole room, or whitens it while lightning flashes.
        /// </summary>
        public void DrawLighting(Graphics g)
        {
            g.FillRectangle(flash > 0 ? Drawing.Brush(90, 255, 255, 255) : Drawing.Brush(110, 0, 0, 0), 0, 0, 376, 276);
        }

        /// <summary>
        /// The shadow that n slats of the window blinds cast on the wall: bars w wide that drop h
        /// pixels across, 3 pixels apart.
        /// </summary>
        public static void DrawWindowShadow(Graphics g, int x, int y, int w, int h, int n)
        {
            for (int i = 0; i < n; i++)
            {
                int yy = y + i * 3;
                g.FillPolygon(Drawing.Brush(90, 0, 0, 0), new[] {
                    new Point(x, yy), new Point(x + w, yy + h), new Point(x + w, yy + h + 2), new Point(x, yy + 2) });
            }
        }

        /// <summary>
        /// n slats of blinds w wide, the first at (x,y) and each next one step lower; a slat shows
        /// tilt pixels of its face (a negative tilt turns it upwards).
        /// </summary>
        public void DrawWindowBlinds(Graphics g, Brush brush, Pen pen, int x, int y, int w, int n, int tilt, int step)
        {
            for (int i = 0; i < n; i++)
            {
                int yy = y + i * step;
                var slat = new[] { new Point(x, yy), new Point(x + w, yy), new Point(x + w, yy + tilt), new Point(x, yy + tilt) };
                g.FillPolygon(brush, slat);
                g.DrawPolygon(pen, slat);
            }
        }
    }
}
