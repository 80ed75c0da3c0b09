/*
 * Provides the base for game screens and their interactive regions. Scene supplies virtual hooks
 * for update, drawing, key input and creation, plus a list of rectangular zones. Zones are looked
 * up by point and can expire after a set number of UpdateZones calls. Sprite draws one frame of a
 * SpriteLib at a position, mirrored when flip is set.
 */
using Engine;
using System.Collections.Generic;
using System.Drawing;

namespace Engine {
    public class Zone {
        /// <summary>
        /// Bounds are half-open (x1 and z1 inside, x2 and z2 outside). to is a countdown in
        /// UpdateZones calls, and -1 means the zone never expires.
        /// </summary>
        public int x1, x2, z1, z2, to = -1;
        public char code;
        public string data;
        public object info;
        public Zone(int x, int z, int w, int h, char c = ' ', string d = "", object i = null) {
            code = c;
            data = d;
            info = i;
            x1 = x;
            x2 = x1 + w;
            z1 = z;
            z2 = z1 + h;
        }
        public int height { get { return z2 - z1; } }
        public int width { get { return x2 - x1; } }
        public bool Inside(int x, int z) { return x >= x1 && x < x2 && z >= z1 && z < z2; }
    }

    public class Sprite {
        public int x, y, w, h;
        public SpriteLib lib;
        public int s; public bool flip;
        public void Draw(Graphics g) {
            if (flip) lib.BlitFlip(g, s, x, y);
            else lib.Blit(g, s, x, y);
        }
    }
    public class Scene {
        public List<Zone> zones = new List<Zone>();
        public Scene() { }
        /// <summary>
        /// The base scene returns a blank character; subclasses return their own codes.
        /// </summary>
        public virtual char Update() {
            return ' ';
        }
        public virtual void Draw(Graphics g) { }
        public virtual void DrawScene(Graphics g) { }
        public virtual void ScreenKey(int key) { }
        public virtual void DrawPlayer(Graphics g, bool before) { }
        public virtual void Create() { }
        /// <summary>
        /// Expired zones are collected first and removed afterwards, because removing from a list
        /// while enumerating it throws. A zone added with t = 3 counts down 2, 1, 0 and is removed
        /// on the third call; t = 0 is removed on the first.
        /// </summary>
        protected void UpdateZones() {
            if (zones.Count > 0) {
                var colzone = new List<Zone>();
                foreach (var z in zones) if (z.to >= 0) {
                        --z.to;
                        if (z.to <= 0) colzone.Add(z);
                    }
                foreach (var c in colzone) zones.Remove(c);
            }
        }
        public void AddZone(int x, int z, int w, int h, char c = ' ', string d = "", object i = null) {
            zones.Add(new Zone(x, z, w, h, c, d, i));
        }
        public void AddTimeoutZone(int x, int z, int w, int h, int t, char c = ' ', string d = "", object i = null) {
            zones.Add(new Zone(x, z, w, h, c, d, i) { to = t });
        }
        /// <summary>
        /// Returns the earliest-added zone containing the point, so earlier zones win where zones
        /// overlap; null if none does.
        /// </summary>
        public Zone FindZone(int x, int z) {
            foreach (var z2 in zones)
                if (z2.Inside(x, z)) return z2;
            return null;
        }
    }
}
