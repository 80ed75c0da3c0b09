/*
 * Draws the archive room: the base room and clock, then every archived issue's leaflet pinned to
 * the wall, then an optional blackout shadow, the phone icon and its clickable area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Adventure;

namespace Game
{
    class Archive : Room
    {
        public static List<Issue> archive = new List<Issue>();

        public Archive(RoomId oid) : base(oid)
        {
        }

        public override void Draw(System.Drawing.Graphics g)
        {
            base.Draw(g);

            GUI.clock.Draw(g, 325, 52, 1, true);

            int x = 0;
            // Rows round up at five issues each, with a minimum of two. Rows fill right to left
            // and bottom up. With 7 issues, rows is 2: issue 0 sits at x 200, y 90, and issue 6
            // (col 1, row 1) at x 170, y 50.
            int rows = (archive.Count + 4) / 5;
            rows = Math.Max(rows, 2);
            foreach (Issue iss in archive)
            {
                int col = x % 5;
                int row = x / 5;
                int xp = 200 - col * 30;

                iss.leaflet.DrawPinned(g, xp, 10 + (rows - row) * 40, 3);

                x++;
            }

            if (RoomBase.blackout)
                RoomBase.DrawWindowShadow(g, 40, 60, 10, 17, 10);


            Sprites.Icons.Blit(g, 3, 271, 175, 0);
            g.SurfaceRectangle(GUI.Phone, 291, 195, 56, 56);
        }
    }
}
