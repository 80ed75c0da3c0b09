/*
 * Draws a short form of the encounter in view and its actor, shifted down by yo. It then covers
 * the sheet with a click area that passes the encounter to World.TripletEnd.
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
    public class InfoToken : IconScreen
    {
        public IEncounter view;
        public IEncounter challenge { get { return view; } }
        public Action<IEncounter> clicker;

        public InfoToken()
        {
            xwidth = 170;
            height = 2340; // of a full screen
        }

        public override void Draw(Graphics g)
        {
            g.TranslateTransform(0, yo);
            base.Draw(g);
            DrawEncounter(challenge, true);
            DrawActor(challenge, true);
            content = position;
            // view must not be null here, because the click action is built directly on it.
            GraphicsExtensions.SurfaceRectangle(g, view.NewClickAction(f => { World.TripletEnd(f.obj as IEncounter); return true; }), xo, 0, width, height);
        }
    }
}
