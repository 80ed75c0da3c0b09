/*
 * Base room: stores its id in office, and registers itself in World.rooms when the id's ordinal is
 * below 6. An optional click delegate and clickable surface override the default click handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Engine;

namespace Game
{
    class Room : RoomBase
    {
        public RoomId office;

        public bool def_clock;
        public bool def_phone;

        public RoomId left = RoomId.Max;
        public RoomId right = RoomId.Max;

        public Object clickable;
        public Func<Object, bool> click;

        public Room(RoomId oid)
        {
            office = oid;
            background = Sprites.Wall;
            if ((int)oid < 6)
                World.rooms[(int)oid] = this;
        }

        public override bool ClickSrf(Object obj, bool b)
        {
            // A set delegate replaces base handling entirely, and its result is returned as is.
            if (click != null)
                return click(obj);
            return base.ClickSrf(obj, b);
        }

        public override void Draw(Graphics g)
        {
            if (clickable != null)
                g.SurfaceRectangle(clickable, 0, 0, 376, 276);

            base.Draw(g);
        }
    }
}
