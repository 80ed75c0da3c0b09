/*
 * Shows the town map room: the wall, the map with clock, the Special icon, the phone, and two
 * apothecary pictures at half scale along the left edge. Clicking Special switches to the files
 * room. Clicking an avatar while an event is focused sends that avatar to the event's marker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Adventure;
using Environment;

namespace Game
{
    class MapRoom : Room
    {
        public MapRoom(RoomId oid)
            : base(oid)
        {
            this.tutorial = "Unpublished stories are kept here. To reactivate a story, click on the character portrait.";
        }

        public override bool ClickSrf(Object obj, bool b)
        {
            // Other clicks return false without reaching the base Room handler.
            if (obj == GUI.Special)
            {
                GUI.room = RoomId.Files;
                return true;
            }

            if (obj is Avatar)
            {
                Avatar av = obj as Avatar;
                if (GUI.screen.focEvent != null)
                {                    
                    GUI.Travel(GUI.screen.focEvent.at.marker, av);
                    return true;
                }
            }

            return false;
        }

        public override void Draw(Graphics g)
        {
            g.DrawImage(Sprites.Wall1, 0, 0);

            {
                var save = g.Save();
                
                // The map and icons are drawn shifted 135 pixels right. The blackout shadow is
                // drawn with the shift undone, and Restore clears it before the apothecary
                // pictures.
                g.TranslateTransform(135, 0);

                GUI.map.Draw(g, 28, 30, 1, true);
                g.TranslateTransform(-135, 0);

                if (RoomBase.blackout)
                    RoomBase.DrawWindowShadow(g, 20, 26, 10, 17, 11);


                g.TranslateTransform(135, 0);


                GUI.clock.Draw(g, 325, 52, 1, true);

                // All three blits share GUI.Special as their click target, so any of them triggers
                // the switch to the files room.
                Sprites.Icons.Blit(g, 9, 283, 85, GUI.Special, 15);
                Sprites.Icons.Blit(g, 9, 313, 95, GUI.Special, 10);
                Sprites.Icons.Blit(g, 9, 297, 105, GUI.Special, 10);

                Sprites.Icons.Blit(g, 3, 271, 175, GUI.Phone, 25);
                
                g.Restore(save);
            }

            Rooms.apothecary1.Draw(g, -5, 11, 0.5f, false);
            Rooms.apothecary2.Draw(g, -5, 150, 0.5f, false);
        }
    }
}
