/*
 * Builds and draws a procedurally generated street. Street lays buildings out left to right. Each
 * Building splits its width into window positions and room slots, stacks floors of wall and window
 * features, and creates one room Location per slot per floor. Locations link through
 * direction-keyed exits: rooms east-west on a floor, the staircase slot north-south up the
 * building, and pavement fronts east-west along the street. PathFind searches that graph. A
 * Building must be cached after its features are final, because Draw paints rooms and things first
 * and then lays the cached facade bitmap over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

using Engine;

namespace Street
{
    /// <summary>
    /// One search record per reached Location: cost is the number of exits taken from the start,
    /// from links back toward the start, and exit is the direction key used to enter this node
    /// (left at its default on the start node).
    /// </summary>
    class PathNode
    {
        public PathNode(Location l) { loc = l; }
        public Location loc;
        public char exit;
        public int cost;
        public PathNode from;
    }

    class Location
    {
        /// <summary>
        /// Every constructed Location adds itself here; Zoom.Update walks this list each update.
        /// </summary>
        public static List<Location> all = new List<Location>();
        public Location() { all.Add(this); }
        public Location(int x, int y, int w, int h): this()
        {
            // s is a scale factor of 1, so the stored values equal the arguments.
            int s = 1;
            this.x = x * s;
            this.y = y * s;
            this.w = w * s;
            this.h = h * s;
        }
        public string coord;
        public string name;
        public int x, y, h, w;
        /// <summary>
        /// x2 and y2 are the last pixel inside the area, e.g. x = 10, w = 5 gives x2 = 14.
        /// </summary>
        public int x2 { get { return x + w - 1; } }
        public int y2 { get { return y + h - 1; } }

        public string type = "street";
        public Floor floor;
        /// <summary>
        /// Keyed by direction char; Connect uses Dictionary.Add, so connecting the same direction
        /// twice throws.
        /// </summary>
        public Dictionary<char, Location> exits = new Dictionary<char, Location>();
        public bool outside, lit, room, info;
        public List<Thing> things = new List<Thing>();
        
        public void Draw(Graphics g)
        {
            // Only room Locations paint anything: lit rooms white, unlit black; Building.Draw
            // paints these fills before its facade image.
            if (room == true)
            {
                if (lit)
                {
                    g.FillRectangle(Brushes.White, x, y, w, h);
                }
                else
                {
                    g.FillRectangle(Brushes.Black, x, y, w, h);
                }
            }
        }

        public void DrawFront(Graphics g)
        {
            foreach (Thing t in things) { t.Draw(g); }
        }

        public void DrawInfo(Graphics g)
        {
            foreach (Thing t in things) { t.DrawFront(g); }
        }

        /// <summary>
        /// Links both ways: this Location reaches l by e1 and l reaches this one by e2.
        /// </summary>
        public void Connect(Location l, char e1, char e2)
        {
            exits.Add(e1, l);
            l.exits.Add(e2, this);
        }

        /// <summary>
        /// Derives the way back (n and s, e and w swap); any other char gets 'o' as the reverse
        /// key.
        /// </summary>
        public void Connect(Location l, char e)
        {
            char o = 'o';
            switch (e)
            {
                case 'n': o = 's'; break;
                case 's': o = 'n'; break;
                case 'e': o = 'w'; break;
                case 'w': o = 'e'; break;
            }
            Connect(l, e, o);
        }

        /// <summary>
        /// Uniform-cost search from f to t with a linear scan for the cheapest queued node; since
        /// every exit costs 1, Locations are visited in breadth-first order. Returns t's node,
        /// whose from chain leads back to f, or null when t is unreachable; if f equals t the start
        /// node with cost 0 is returned.
        /// </summary>
        public static PathNode PathFind(Location f, Location t)
        {
            Dictionary<Location, PathNode> nodes = new Dictionary<Location, PathNode>();
            PathNode n = new PathNode(f);
            nodes.Add(f, n);

            List<PathNode> q = new List<PathNode>();
            q.Add(n);

            while (q.Count > 0)
            {
                // Picks the lowest-cost queued node; on ties the earliest queued wins.
                int bestpos = 0;
                int bestcost = q[0].cost;
                for (int i = 1; i < q.Count; i++)
                {
                    if (q[i].cost < bestcost)
                    {
                        bestcost = q[i].cost;
                        bestpos = i;
                    }
                }

                n = q[bestpos];
                q.RemoveAt(bestpos);

                if (n.loc == t) { return n; }

                foreach (KeyValuePair<char, Location> e in n.loc.exits)
                {
                    int cost = n.cost + 1;
                    PathNode nd;
                    // Already-seen Locations only get a cheaper cost and parent; they are not
                    // queued again.
                    if (nodes.TryGetValue(e.Value, out nd))
                    {
                        if (nd.cost > cost)
                        {
                            nd.cost = cost;
                            nd.from = n;
                        }
                    }
                    else
                    {
                        nd = new PathNode(e.Value);
                        nd.cost = cost;
                        nd.from = n;
                        nd.exit = e.Key;
                        nodes.Add(e.Value, nd);
                        q.Add(nd);
                    }
                }


            }
            return null;
        }

    }

    class Feature
    {
        /// <summary>
        /// True when typ is 'd', 'b' or 's'.
        /// </summary>
        public bool isdoor { get { return "dbs".Contains(typ); } } 
        public char typ = ' ';
        public int x, w;

        public char drp;
        public int drpl, drpg;

        public void Draw(Graphics g)
        {
            // Drawing is relative to the floor origin; the -20 shift puts window tops 10 px below
            // the floor top.
            int y = -20;
            switch (typ)
            {
                case 'd':
                    // 'd' and 'l' draw the same 22 by 30 window; panes are filled with Magenta,
                    // the colour later passed as the mask when the cached facade is drawn.
                    Pic.Window1(g, x + 8,      y + 30, 22, 30, 4, Color.FromArgb(25, 25, 25), Color.Magenta);
                    break;

                case 'W':
                    // 'W' spans the whole feature width less a 10 px margin on each side.
                    Pic.Window1(g, x + 10,      y + 30, w - 20, 40, 4, Color.FromArgb(25, 25, 25), Color.Magenta);
                    break;

                case 'l':
                    Pic.Window1(g, x + 8,      y + 30, 22, 30, 4, Color.FromArgb(25, 25, 25), Color.Magenta);
                    break;

            }
        }

        /// <summary>
        /// Called each frame: xoff is the building x because feature x is building-relative, and ys
        /// is the floor's top edge in street coordinates.
        /// </summary>
        public void DrawDrape(Graphics g, int xoff, int ys)
        {
            ys -= 20;
            int x = this.x + xoff;
            if (typ == 'W') return;
            // drpl steps one pixel per call toward drpg, so a changed target animates the drape
            // height.
            if (drpg > drpl) { drpl++;  }
            else if (drpg < drpl) { drpl--; }
            switch (drp)
            {
                // 'r' and 'd' fill the same rectangle: 22 wide at the window position, drpl tall.
                case 'r': g.FillRectangle(Engine.Drawing.Brush(245, 40, 40 + 0, 40), x + 8, ys + 30, 22, drpl); break;
                case 'd': g.FillRectangle(Engine.Drawing.Brush(245, 40, 40 + 0, 40), x + 8, ys + 30, 22, drpl); break;
            }
        }
    }


    class Floor
    {
        public Building building;

        public Color wallcol;
        public List<Feature> features = new List<Feature>();
        public int y, h, w;
        public int flr;

        /// <summary>
        /// Appends one feature per pattern position with a random type from types and a drape whose
        /// level and target start equal. pat must not be empty, since the last feature is indexed
        /// afterwards; a second call appends another set.
        /// </summary>
        public void Init(int w, List<int> pat, string types = "ldd")
        {
            foreach (int p in pat)
            {
                int dl = Engine.Rand.Rnd(0, 30);
                features.Add(new Feature()
                {
                    x = p,
                    typ = Engine.Rand.Rnd(types),
                    drp = 'd', drpl = dl, drpg = dl
                });
            }

            // Each width runs to the next feature's x and the last runs to w: pat 10, 50, 95 with
            // w 140 gives widths 40, 45, 45.
            for (int i = 1; i < features.Count; i++)
            {
                features[i - 1].w = features[i].x - features[i - 1].x;
            }

            features[features.Count - 1].w = w - features[features.Count - 1].x;
        }

        public void Draw(Graphics g)
        {
            // Fills from the origin; Building.Render translates to the floor's top edge first.
            g.FillRectangle(new SolidBrush(wallcol), 0, 0, w, h);
            foreach (Feature fe in features) { fe.Draw(g); }
        }
    }

    class Building
    {
        public List<Floor> floors = new List<Floor>();
        public string name;
        public int width, height, x;
        public Location front;
        public Color neoncol;
        public string neontxt;

        public Bitmap image;

        public int doorx, doorw;
        public string address;
        public int floornum { get { return floors.Count; } }
        public List<Slot> slots = new List<Slot>();
        public List<Location> locs = new List<Location>();

        List<string> corner_small_f = new List<string>() { "bathroom", "study" };
        List<string> corner_small_o = new List<string>() { "office" };
        List<string> mid_small = new List<string>() { "corridor" };
        List<string> mid_large_f = new List<string>() { "kitchen", "bedroom", "living room", "dining room" };
        List<string> mid_large_o = new List<string>() { "office" };
        /// <summary>
        /// xo is the street x, w the requested width and fn the number of upper floors; the final
        /// width is rounded up to the last window step.
        /// </summary>
        public Building(int xo, int w, int fn )
        {
            x = xo;

            width = w;

            int hgt = 50;

            int locx = 10;
            int locs = 0;

            List<int> sts = new List<int>();
            // Window positions step by 35 to 60 from 10; a slot closes once the span since the
            // last slot start exceeds 50. E.g. reaching 55 closes slot 0-55, 95 is too short, and
            // 140 closes slot 55-140.
            while (locx < width)
            {
                sts.Add(locx);
                locx += Engine.Rand.Rnd(35, 60);

                if (locx - locs > 50)
                {
                    slots.Add(new Slot() { x = locs, w = locx - locs });
                    locs = locx; 
                }
            }
            // Leftover span becomes a final slot; if the last step already closed one, locx equals
            // locs and nothing is added.
            if (locx > locs)
            {  slots.Add(new Slot() { x = locs, w = locx - locs });  }

            width = locx;

            // con1 is the staircase slot index and also the number of slots to its left; narrow
            // buildings, or a random chance, move it to the first or last slot.
            int con1 = 1;
            if (width < 200 || Engine.Rand.Chance(1))
            {
                if (Engine.Rand.Chance(1)) { con1 = 0; }
                else { con1 = slots.Count - 1; }
            }

            // Number of slots right of the staircase, so each side gets its own CondoType.
            int con2 = slots.Count - 1 - con1; 

            char con1t = CondoType(con1), con2t = CondoType(con2);

            for (int i = 0; i < slots.Count; i++)
            {
                // End slots count as corners; slots left of the staircase use con1t, those right
                // of it con2t.
                InitSlot(slots[i], i, (i == 0 || i == slots.Count - 1), (i == con1), (i < con1) ? con1t : con2t );
            }

            int grc = Engine.Rand.Rnd(40, 60);
            int wlc = Engine.Rand.Rnd(10, 30);

            // Ground floor is 10 to 20 px taller than the fixed 50 px upper floors and gets its
            // own grey; upper floor y values stack from its height.
            floors.Add(new Floor() { building = this, y = 0, h = hgt + Engine.Rand.Rnd(10, 20), w = width, wallcol = Color.FromArgb(grc, grc, grc), flr = 0});
            int wall1flr = floors[0].h;
            for (int i = 0; i < fn; i++)
            {
                floors.Add(new Floor() { building = this, y = i * hgt + wall1flr, h = hgt, w = width, wallcol = Color.FromArgb(wlc, wlc, wlc), flr = i + 1 });
            }

            // E.g. fn 3 with a 65 px ground floor gives floor y 0, 65, 115, 165 and height 215.
            height = floors[floors.Count - 1].y + hgt;
            // Door is 32 px wide and centred in the staircase slot, in building-relative x: a slot
            // at 55 that is 85 wide gives doorx 81.
            doorx = slots[con1].x + slots[con1].w / 2;
            doorx -= 32 / 2;
            doorw = 32;

            // Pavement in front; Street later overwrites its x and w so fronts also cover the gaps
            // between buildings.
            front = new Location(x, 0, width, 14);
            front.outside = true;
            Location l = front;

            for (int i = 1; i < floornum; i++)
            {
                floors[i].Init(width, sts, "ldd");
            }

            // Ground-floor features inside the staircase slot are removed, leaving room for the
            // door sprite; the loop runs backward so RemoveAt skips nothing.
            floors[0].Init(width, sts, "ldd");
            List<Feature> fb = floors[0].features;
            for (int i = fb.Count - 1; i >= 0; i--)
            {
                if (fb[i].x >= slots[con1].x && fb[i].x < slots[con1].x + slots[con1].w)
                { fb.RemoveAt(i); }
            }

            for (int f = 0; f < floornum; f++)
            {
                Floor lf = floors[f];

                Location left = null;

                int slotn = 0;
                foreach (Slot s in slots)
                {
                    // Rooms take negative y because floors stack upward from the street line at y
                    // 0.
                    Location c = new Location(x + s.x, -lf.y - lf.h, s.w, lf.h);
                    c.floor = lf;
                    c.type = s.type;
                    c.lit = Engine.Rand.Chance(1);
                    c.room = true;
                    this.locs.Add(c);

                    // l starts as the front, so the ground staircase lies north of the pavement
                    // and each higher staircase north of the one below.
                    if (slotn == con1) { l.Connect(c, 'n'); l = c; }

                    if (left != null)
                    {
                        // Rooms on one floor chain east-west in slot order.
                        left.Connect(c, 'e');
                    }
                    left = c;

                    slotn++;
                }
            }
        }

        /// <summary>
        /// Maps the number of slots on one side of the staircase to a kind: none gives ' ', one
        /// gives 'o', two gives 'o' by chance or else 'f', three or more give 'f'.
        /// </summary>
        private char CondoType(int con1)
        {
            if (con1 == 0) return ' ';
            if (con1 < 2) return 'o';
            if (con1 < 3 && Engine.Rand.Chance(10)) return 'o';
            return 'f';
        }

        /// <summary>
        /// Adds one feature of type w spanning each non-staircase room on floor flr, turning room x
        /// back into building-relative x; Street calls it after ClearFloor and before Cache.
        /// </summary>
        public void WindowsFloor(char w, int flr = 0)
        {
            foreach (Location l in locs)
            {
                if (l.floor.flr == flr && l.type != "staircase")
                { floors[flr].features.Add(new Feature() { typ = w, x = l.x - x, w = l.w }); }
            }
        }

        public void ClearFloor(int flr = 0)
        {
            floors[flr].features.Clear();
        }

        /// <summary>
        /// ud marks the staircase slot and fl an end slot. Slots under 55 px become corner rooms at
        /// the ends or corridors in the middle; wider ones draw from the large lists.
        /// </summary>
        void InitSlot(Slot slot, int i, bool fl, bool ud, char t)
        {
            if (ud)
            {
                slot.type = "staircase";
                return;
            }

            if (slot.w < 55)
            {
                if (fl)
                {   slot.type = Engine.Rand.Rnd(t == 'o' ? corner_small_o : corner_small_f);   }
                else
                { slot.type = Engine.Rand.Rnd(mid_small); }
                return;
            }

            slot.type = Engine.Rand.Rnd(t == 'o' ? mid_large_o : mid_large_f);
            // For 'f' the chosen room is removed from this building's list, so large rooms don't
            // repeat until one kind is left; ' ' uses the same lists without removal.
            if (t == 'f' && mid_large_f.Count > 1)
            {
                mid_large_f.Remove(slot.type);
            }

        }

        /// <summary>
        /// Moves each floor's origin to its top edge, so floors lie above the street line.
        /// </summary>
        public void Render(Graphics g)
        {
            foreach (Floor f in floors)
            {
                GraphicsState sv = g.Save();
                g.TranslateTransform(0, -f.y - f.h);
                f.Draw(g);
                g.Restore(sv);
            }

        }

        /// <summary>
        /// Order matters: room fills, then things, then drapes, then the cached facade with Magenta
        /// passed as mask, then door sprite and neon sign on top.
        /// </summary>
        public void Draw(Graphics g)
        {
            foreach (Location l in locs)
            {
                l.Draw(g);
            }

            foreach (Location l in locs)  l.DrawFront(g);

            foreach (Floor f in floors)
            {
                foreach (Feature fe in f.features)
                {
                    fe.DrawDrape(g, x, -f.y - f.h);
                }
            }

            // image comes from Cache, which must have run first; its bottom sits on y 0.
            g.DrawImageMask(image, x, -height, Color.Magenta);

            front.Draw(g);
            int doorp = x + doorx + doorw / 2;
            Game.Sprites.Doors.Blit(g, 0, doorp - 48, -78 - 13, 0);

            // The sign shows neontxt but is gated on name; Street sets both together.
            if (name != null)
            {
                g.DrawNeonText(Engine.FancyText.Font1, doorp, -55, neontxt, neoncol);
            }
        }
        
        /// <summary>
        /// Front-layer drawing (such as speech text) for the pavement and every room.
        /// </summary>
        public void DrawFront(Graphics g)
        {
            front.DrawFront(g);
            foreach (Location l in locs) { l.DrawInfo(g); }
            front.DrawInfo(g);
        }

        /// <summary>
        /// The bitmap bottom maps to y 0 so Render's negative floor offsets land inside it;
        /// features changed after this call do not appear in the facade.
        /// </summary>
        public void Cache()
        {
            image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.TranslateTransform(0, height);
                Render(g);
            }
        }

        public class Slot
        {
            public int x, w;
            public string type;
        }

    }

    class Street
    {
        public List<Building> buildings;
        public List<Color> neon;

        public int length;

        /// <summary>
        /// Stores a half-brightness colour with alpha 100 for neon signs.
        /// </summary>
        public void AddNeon(Color c)
        {
            Color cl = Color.FromArgb(100, c.R / 2, c.G / 2, c.B / 2);
            neon.Add(cl);
        }

        public Street(int num)
        {
            buildings = new List<Building>();
            neon = new List<Color>();

            AddNeon(Color.Red);
            AddNeon(Color.Magenta);
            AddNeon(Color.OrangeRed);
            AddNeon(Color.Cyan);

            // locs is where the previous building ended and locm the running x; the first building
            // starts at 50.
            int locs = 0;
            int locm = 50;
            while (num > 0)
            {
                num--;

                Building b = new Building(locm, Engine.Rand.Rnd(150, 270), Engine.Rand.Rnd(3, 7));

                // Only buildings wider than 210 may become bars, with a random name and one of the
                // neon colours.
                if (b.width > 210 && Engine.Rand.Chance(1))
                {
                    b.neoncol = Engine.Rand.Rnd(neon);
                    b.name = Library.StringLists.Bar.Get(true);
                    b.name += " ";
                    b.name += new Engine.StringList("Bar Pub Tavern", ' ').Get(false);
                    b.neontxt = b.name;
                    if (Engine.Rand.Chance(1))
                    {
                        b.neontxt = b.neontxt.ToUpper();
                    }
                }

                locm += b.width;

                // Front spans from the previous building's end to this one's end: a first building
                // of width 200 gets a front from 0 to 250.
                b.front.x = locs;
                b.front.w = locm - locs;

                locs = locm;
                // Gap before the next building is 10 or, by chance, 30 to 50.
                if (Engine.Rand.Chance(1)) { locm += Engine.Rand.Rnd(30, 50); }
                else { locm += 10; }
                

                if (buildings.Count > 0)
                {
                    buildings[buildings.Count - 1].front.Connect(b.front, 'e');
                }
                buildings.Add(b);

                // Address is the 1-based building index followed by a random digit and letter.
                b.address = buildings.Count.ToString() + Engine.Rand.Rnd("123456789").ToString() + Engine.Rand.Rnd("ABCD").ToString();


                if (b.name != null)
                {
                    // Bars swap ground-floor windows for wide windows across each room; this must
                    // precede Cache.
                    b.ClearFloor(0);
                    b.WindowsFloor('W', 0);
                    b.front.name = b.front.type + " - " + b.name;
                }
                else
                {
                    b.front.name = b.front.type + " - " + b.address;
                }
                b.Cache();

            }

            // length includes the trailing gap after the last building.
            length = locm;
        }

        public void Draw(Graphics g, int f, int t)
        {
            // Road and kerb bands span a wide fixed area below the building line.
            g.FillRectangle(Engine.Drawing.Brush(30), -200, -10, 30000, 30000);

            g.FillRectangle(Engine.Drawing.Brush(20), -200, -15, 30000, 5);
            g.FillRectangle(Engine.Drawing.Brush(10), -200, -18, 30000, 3);
            g.FillRectangle(Engine.Drawing.Brush(5), -200, -20, 30000, 2);

            // Only buildings overlapping f to t are drawn; the second pass keeps all front-layer
            // text above every building.
            foreach (Building b in buildings) { if (b.x <= t && b.x + b.width >= f) { b.Draw(g); } }
            foreach (Building b in buildings) { if (b.x <= t && b.x + b.width >= f) { b.DrawFront(g); } }
        }

    }

}
