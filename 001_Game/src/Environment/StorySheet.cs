/*
 * Draws an avatar's journal: a heading, then a banner for each log entry, coloured by its
 * encounter or gray when it has none, followed by the entry's text joined and wrapped. Clicking a
 * banner sets GUI.ViewInfo to that entry's encounter. Nothing is drawn when there is no avatar or
 * its log is empty.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Drama;
using Engine;
using Game;
using Library;

namespace Environment
{
    public class StorySheet : ScrollableSheet
    {
        public Avatar rep;
        public bool back = true;

        public StorySheet()
        {
            xwidth = 510 + 60;
            height = 2340;
            ylim = 200; // float above window
        }

        public override void Draw(Graphics g)
        {
            if (rep == null || !rep.log.Any())
                return;
            // back sets ylim to 0 or 200 on every draw, replacing the value set in the
            // constructor.
            ylim = back ? 0 : 200;
            base.Draw(g);
        }

        public override void DrawContent(Graphics g)
        {
            base.DrawContent(g);
            TextLine("Journal", Color.White, Color.Black, FancyText.Font0B, 15);
            position += 5;
            foreach (LogEntry l in rep.log)
            {
                Color b = l.encounter == null ? Color.Gray : l.encounter.banner;
                TextLine(l.title.Capitalize(), Color.White, b, o: l.NewClickAction(a => { GUI.ViewInfo = (a.obj as LogEntry).encounter; return true;  }));
                position += 2;
                string t = "";
                // The entry's lines are joined with spaces and then rewrapped by LineBreak(42).
                foreach (string s in l.text)
                    t += s + " ";
                foreach (string el in t.LineBreak(42))
                    TextLine(el, FancyText.Font02B, 10);
                position += 3;
            }
            content = position;
        }
    }
}
