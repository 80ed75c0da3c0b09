/*
 * Draws pinned paper props: a booklet keeps a back page and a list of leaves, each holding a
 * single leaflet or a nested booklet, and draws them in layers around one open leaf. Positions are
 * kept in eighths and scaled by the draw factor, so one layout serves any zoom. Nesting links both
 * ways: the child booklet points to its parent and to the leaf that holds it. The wall decorations
 * are layouts: one draws a background image under the usual layout, one adds a click area over
 * that image, and the city map draws a 3x3 grid of location markers from the world grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

using Engine;
using Environment;
using Library;
using Game;

namespace Game {
  class Booklet : Visual {

    public string name;

    public Leaflet back;

    /// <summary>
    /// A slot in a booklet. Its x and y are in eighths of the draw factor, so x = 40 lands at 40 *
    /// 8 / 8 = 40 when fc is 8, or at 40 / 8 = 5 when fc is 0, because fc 0 is treated as 1.
    /// </summary>
    public class Leaf {
      public Booklet booklet;
      public Leaflet leaflet;
      public int x, y;
      public bool vert;
      public float rot;
      public bool clip = false;
      public bool always = false;
      public int fac = 0;
      /// <summary>
      /// Draws frame 0 of the clip sprite, the part behind the paper, only when clip is set. The
      /// sprite turns by four times the leaf's rotation, with the sign flipped for leaves at x
      /// &lt;= 0, so clips on either side tilt as mirror images.
      /// </summary>
      public void DrawBack (Graphics g, int fc) {
        if (!clip) return;
        int fa = fc;
        if (fa == 0)
          fa = 1;
        int w = 2 * fa;
        int h = 4 * fa;
        int z = 12 * fa;
        var state = g.Save();
        float rot1 = (x > 0 ? (rot * 4) : (-rot * 4));
        g.RotateAround(x * fa / 8, y * fa / 8, rot1);
        Sprites.Clip1.Blit(g, 0, -w + x * fa / 8, -w + y * fa / 8, h, z);
        g.Restore (state);
      }
      /// <summary>
      /// Draws the leaflet or nested booklet at the scaled position, passing the leaf's own fac
      /// added to the caller's factor. It then draws clip frame 1 over the paper with the same
      /// rotation rule as DrawBack. A false drawfull is passed on to a nested booklet so that it
      /// leaves out its back page.
      /// </summary>
      public void DrawFront (Graphics g, int fc, bool drawfull = true) {
        int fa = fc;
        if (fa == 0)
          fa = 1;
        if (leaflet != null)
          leaflet.DrawPinned (g, x * fa / 8, y * fa / 8, rot, vert, fac + fc);
        if (booklet != null)
          booklet.Draw (g, x * fa / 8, y * fa / 8, fac + fc, rot, drawfull);
        if (!clip)
          return;
        int w = 2 * fa;
        int h = 4 * fa;
        int z = 12 * fa;
        var state = g.Save();
        float rot1 = (x > 0 ? (rot * 4) : (-rot * 4));
        g.RotateAround(x * fa / 8, y * fa / 8, rot1);
        Sprites.Clip1.Blit(g, 1, -w + x * fa / 8, -w + y * fa / 8, h, z);
        g.Restore (state);
      }
    }

    public List<Leaf> leaf = new List<Leaf> ();

    /// <summary>
    /// The back page is 44 by 60 in a random paper colour. Clicks on it are routed to this booklet.
    /// </summary>
    public Booklet () : base () {
      back = new Leaflet (Engine.LeafletStyle.plain, Engine.LeafletFrame.None);
      back.w = 44;
      back.h = 60;
      back.c0 = Rand.Rnd (Leaflet.ColPaper);
      back.clickable = this;
      back.margin = 25;
    }

    public bool booklet = true;
    public float rot = 0.0f;
    public Booklet book;
    public Leaf handle;
    public Leaf open_at;

    public Leaf AddLeaf (int x, int y, float rot, Leaflet lf) {
      var le = new Leaf ();
      le.leaflet = lf;
      // A leaflet that already routes its clicks elsewhere keeps that target.
      if (lf.clickable == null)
        lf.clickable = this;
      le.rot = rot;
      // Character sheets are pinned upright; all other styles are not.
      le.vert = le.leaflet.style == LeafletStyle.char_sheet;
      le.x = x;
      le.y = y;
      leaf.Add (le);
      return le;
    }

    public Leaf AddLeaf (int x, int y, float rot, Booklet lf) {
      var le = new Leaf ();
      le.booklet = lf;
      le.rot = rot;
      // A nested booklet is drawn with frot set to the leaf's rot, so its own rot of 1 makes it
      // turn exactly as far as the leaf it sits on.
      lf.rot = 1.0f;
      lf.book = this;
      lf.handle = le;
      le.x = x;
      le.y = y;
      leaf.Add (le);
      return le;
    }

    /// <summary>
    /// With no open_at the first leaf counts as open. Example in booklet mode with leaves A, B, C
    /// and B open: the reversed order is C, B, A. The backs of C and B are drawn, then the back
    /// page, then C's front without its back page, then B's front on top. A is not drawn at all.
    /// When booklet is false, none of the loops stops at the open leaf.
    /// </summary>
    public void Draw (Graphics g, int x, int y, int fac = 0, float frot = 1.0f, bool drawfull = true) {
      var gst = g.Save ();
      g.TranslateTransform (x, y);
      g.RotateAround (0, 0, rot * frot);
      var of = open_at;
      if (of == null && leaf.Count > 0)
        of = leaf [0];

      // The loops run over a reversed copy, so leaves added later are drawn first and lie
      // underneath.
      var rl = new List<Booklet.Leaf> (leaf);
      rl.Reverse ();
      foreach (var l in rl) {
        l.DrawBack (g, fac);
        if (l == of && booklet) {
          break;
        }
      }

      if (drawfull)
        back.DrawPinned (g, 0, 0, false, fac);

      foreach (var l in rl) {
        if (l == of && booklet)    
          break;
        l.DrawFront (g, fac, !booklet);
      }
      if (booklet && of != null)
        of.DrawFront (g, fac);
      foreach (var l in rl) {
        if (booklet)
          break;
        l.DrawFront (g, fac);
      }
      g.Restore (gst);
    }

  }

  class Furniture : Layout {

    public Furniture () {
    }
  }

  /// <summary>
  /// Draws the background image, if any, at the origin, and then the layout's own contents over it.
  /// </summary>
  class WallDecoration : Furniture {

    public Bitmap bgrnd;

    public override void Draw (Graphics g) {
      if (bgrnd != null)
        g.DrawImage (bgrnd, 0, 0);
      base.Draw (g);
    }

  }

  class StarChart : WallDecoration {

    public override void Draw (Graphics g) {
      base.Draw (g);
      // Relies on bgrnd being set, since the area takes its size from the image. The callback
      // shows the office's current power as a message.
      g.SurfaceRectangleFunc (b => {
        World.Message ("The current divinity and occult power of the office is: " + World.Power + "%");
        return true;  
      }, 0, 0, bgrnd.Width, bgrnd.Height);
    }

  }

  class Map : WallDecoration {
  }

  class CityMap : Map {

    public int width = 220, height = 247;

    public override string ToString () {
      return "This is the map of the city with all current events pinned to it.";
    }

    /// <summary>
    /// Draws the frame, the map sprite cropped by 10 pixels at its left and bottom edges, and a 3x3
    /// grid. Each cell is (220 + 28) / 3 = 82 wide and 247 / 3 = 82 high. Markers are placed at a
    /// cell corner plus the marker's own x or y modulo a fraction of the cell, so that each marker
    /// keeps a fixed offset in its cell.
    /// </summary>
    public override void Draw (Graphics g) {
      int x = 0, y = 0, h = height, w = width;
      var b = Drawing.Brush (60);
      g.FillRectangle (b, x - 22, y - 22, w + 44, h + 13);
      g.FillRectangle (b, x - 17, y - 24, w + 34, 2);
      g.FillRectangle (b, x - 17, y + h - 9, w + 34, 2);
      g.FillRectangle (Brushes.White, x - 15, y - 17, w + 30, h + 2);
      var r = new Rectangle (x - 14, y - 16, w + 28, h);
      g.DrawImage (Sprites.Map, r, 10, 0, r.Width, r.Height - 10, GraphicsUnit.Pixel);
      int ww = w + 28, hh = h, divs = 3;
      ww /= divs;
      hh /= divs;
      var pen = new Pen (Color.FromArgb (60, 60, 60));
      for (int i = 1; i < divs; i++) {
        g.DrawLine (pen, x - 20, y - 16 + hh * i, x - 14 + w + 34, y - 16 + hh * i);
        g.DrawLine (pen, x - 14 + ww * i, y - 22, x - 14 + ww * i, y - 16 + h + 6);
      }
      // First pass: for each location with allies, the card of the last ally in its list is drawn
      // with a pin. The cards stay under the markers drawn in the second pass.
      for (int p = 0; p < divs; p++) {
        for (int q = 0; q < divs; q++) {
          int px = p * ww + x - 14;
          int py = q * hh + y - 16;
          var loc = World.Grid [p, q];
          if (loc != null && loc.marker.ally.Any()) {
            (loc.marker.ally.Last().card as InfoCard).Draw (g, px + 10 + loc.x % (ww / 6), py + 30 + loc.y % (hh / 10), 1, 1, true);
            g.DrawPin (px + 10 + loc.x % (ww / 6), py + 30 + loc.y % (hh / 10));
          }
        }
      }
      for (int p = 0; p < divs; p++) {
        for (int q = 0; q < divs; q++) {
          int px = p * ww + x - 14;
          int py = q * hh + y - 16;
          var loc = World.Grid [p, q];
          if (loc != null) {
            var sl = loc.special;
            LocMarker ml = loc.marker;
            // A special marker in the dashed1 style is drawn on its own. Any other special takes
            // the place of the location's marker.
            if (sl != null) {
              if (sl.leaflet.style == LeafletStyle.dashed1) 
                sl.Draw (g, px + 50 + sl.x % (ww / 5), py + 10 + sl.y % (hh / 5));
              else
                ml = sl;
            }
            if (loc.marker.challenge != null) {
              var lm = loc.marker.challenge.marker;
              lm.Draw (g, px + 20 + lm.x % (ww / 4), py + 20 + lm.y % (hh / 10));
            }
            if (ml != null)
              ml.Draw (g, px + 20 + ml.x % (ww / 4), py + ml.y % (hh / 5));
            // Avatars are placed from the cell's middle column. Their y offset is taken modulo a
            // quarter of the cell width.
            foreach (Avatar pl in Library.Stock.Avatars.Where (a => a.at == loc)) {
              Marker p1 = pl.marker;
              p1.Draw (g, px + ww / 2 + p1.x % (ww / 3), py + hh / 3 + p1.y % (ww / 4));
            }
          }
        }
      }
    }

  }

}
