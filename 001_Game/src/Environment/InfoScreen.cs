/*
 * Draws a scrolling panel about one encounter, shifted down by yo: the encounter, its history,
 * evidence and actor. The encounter is view, or GUI.ViewInfo when view is null. When savesignal is
 * set, the draw clears it and calls Save once.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Engine;
using Game;
using Library;
using Drama;

namespace Environment
{
    /// <summary>
    /// watch screen for encounter 
    /// pooling table of interactions and Clues
    /// log of what they're about
    /// </summary>
    public class InfoScreen : IconScreen
    {
        public bool mortal;
        public IEncounter view;
        public bool savesignal;
        public bool overrider;
        public IEncounter challenge { get { return view ?? GUI.ViewInfo; } }

        public InfoScreen()
        {
            xwidth = 170;
            height = 2340; // of a full screen
        }

        public override void Draw(Graphics g)
        {
            g.TranslateTransform(0, yo);
            base.Draw(g);
            // The callback clears GUI.ViewInfo, so a screen without its own view loses its
            // encounter when that callback fires.
            DrawEncounter(challenge, false, (int b) => { GUI.ViewInfo = null; return true; }); // includes view
            DrawHistory(challenge, false);
            DrawEvidence(challenge);
            DrawActor(challenge, false);
            // x holds the position before the second history pass, so print_content leaves that
            // pass out while content includes it.
            int x = position;
            if (!overrider)
                DrawHistory(challenge, true);
            content = position;
            print_content = x;
            if (savesignal)
            {
                savesignal = false;
                Save();
            }
        }
    }
}
