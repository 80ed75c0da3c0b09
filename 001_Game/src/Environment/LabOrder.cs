/*
 * Lists the flasks in Apothecary.Selection as a lab order: forensic samples, an instruction,
 * supernatural samples, reagents and, when Apothecary.NameSpell returns a name, the thing to
 * create. The instruction names the actors behind the flasks and how strong a link to look for
 * between them. Show reports whether the sheet applies: the selection is not empty and the player
 * is in the cabinet room.
 */
using System;
using System.Collections.Generic;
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
    public class LabOrder : ScrollableSheet
    {
        public LabOrder()
        {
            xwidth = 170;
            height = 2340;
            ylim = 250;
        }

        public override void DrawContent(Graphics g)
        {
            List<Flask> sel = Apothecary.Selection;
            base.DrawContent(g);
            TextLine("Lab Order", Color.White, Color.Gray, FancyText.Font0B, 15);
            position += 5;
            // Each section that DrawFlasks reports as drawn is followed by a 2-pixel gap.
            if (DrawFlasks("Forensic", sel.Where(f => f.sample && f.mortal), 30))
                position += 2;
            Flask target = sel.FirstOrDefault(s => s.sample && !s.mortal);
            // One link is needed fewer than there are samples, and reagents are capped at that
            // count; with three samples and five reagents nlink is 2 and the text reads "up to 2
            // links".
            int nlink = sel.Count(s => s.sample) - 1;
            string instruct = "";
            int nreagent = sel.Count(s => !s.sample && s.reagent);
            nreagent = Math.Min(nreagent, nlink);
            List<string> mortals = new List<string>();
            mortals.SetAdd(sel.Where(f => f.mortal).Select(f => f.actor.name).Distinct());
            mortals.SetAdd(sel.Where(f => !f.mortal && f.source != null).Select(f => f.source.name).Distinct());
            // With two or more names a link is asked for: no reagents gives a weak link, one
            // reagent gives a strong link, and more gives up to that many links.
            if (mortals.Count > 1)
            {
                string opt = "a weak link";
                if (nreagent > 1)
                    opt = "up to " + nreagent + " links";
                else if (nreagent == 1)
                    opt = "a strong link";
                instruct = "Find " + opt + " between " + mortals.ToListingAnd() + ". ";
            }
            else if (mortals.Count > 0)
                instruct = "Find something more about " + mortals[0] + ". ";
            if (instruct != "")
            {
                foreach (string el in instruct.LineBreak(32))
                    TextLine(el, FancyText.Font02B, 10);
                position += 2;
            }
            if (DrawFlasks("Supernatural", sel.Where(f => f.sample && !f.mortal), 30))
                position += 2;
            if (DrawFlasks("Reagents", sel.Where(f => f.reagent), 30))
                position += 2;
            string s = Apothecary.NameSpell(sel, target);
            if (s != null)
            {
                instruct = "Create a new " + s.CapitalizeAll() + ".";
                foreach (string el in instruct.LineBreak(32))
                    TextLine(el, FancyText.Font02B, 10);
                position += 2;
            }
            content = position;
        }

        static public bool Show
        {
            get
            {
                return Apothecary.Selection.Any() && World.room == RoomId.Cabinet;
            }
        }
    }
}
