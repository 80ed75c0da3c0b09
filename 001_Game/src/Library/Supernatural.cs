/*
 * Describes one supernatural presence: its template kind tmpl drives the kind tests, style and
 * icon, its location comes from World markers pointing at it, and an optional human actor ties it
 * to plot tests and to whom it haunts. Celestial picks a random name from a fixed comma list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Environment;
using Engine;
using Drama;

namespace Library
{
  /// this class defines the atmospheric, otherwise "supernatural" elements of the game...
  public class Supernatural
  {
    public string name;
    public string type;
    public string stype;  // style. controls supernatural animation
    public string desc;
    
    public Challenge handle;
    public List<SuperPower> powers = new List<SuperPower>();
    public int power;

    public List<Actor> cause = new List<Actor>();
    public bool scanned;
    public bool had_ritual;
    public string lair;
    public TypeElement tmpl;
    public Actor actor;   // in case of a human actor, "lurking in the background"
    public int chapter;
    public bool done;

    public string style
    {
      get
      {
        // zombifier is tested first, so a template passing both tests gets "zombified".
        if (Is("zombifier")) return "zombified";
        if (Is("haunter") || Is("aethereal")) return "phantom";
        return null;
      }
    }

    public string atname
    {
      get { return at?.name ?? name; }
    }

    public Location at
    {
      get
      {
        // The first marker whose super is this object gives the location; with none, at is null
        // and atname falls back to name.
        var mk = Game.World.Markers.FirstOrDefault(m => m.super == this);
        if (mk != null)
          return mk.at;
        else
          return null;
      }
    }

    public bool Haunts(Actor a)
    {
      // Needs an actor, never matches the actor itself, and matches only someone the actor hates
      // or associates with.
      return actor != null && actor != a && (actor.hates.Contains(a) || actor.associates.Contains(a));
    }

    public bool IsPlot(string knd)
    {
      return actor != null && actor.IsPlot(knd);
    }

    public bool Is(string knd)
    {
      return tmpl.Test(knd);
    }

    public bool IsAny(string knd)
    {
      // True when any flag in knd names a kind tmpl also is.
      return knd.MakeFlags().Any(tmpl.IsAlsoKind);
    }

    public override string ToString()
    {
      return name ?? type ?? stype;
    }

    public virtual string AString()
    {
      return "a " + ToString();
    }

    // encounter a "symptom" (monster)
    public virtual string Encounter()
    {
      return null;
    }

    public Bitmap image
    {
      get { return Game.Sprites.Bitmap(tmpl.Detail("icon") ?? "monster"); }
    }

    public virtual void LairUp()
    {
    }
    
    // this is for highlighting the phenomenon in visited locations
    public virtual string Phenomenon(Location at, string fix, out bool ext)
    {
      ext = false;
      return null;
    }
  }

  public class Celestial : Supernatural
  {
    public Celestial()
    {
      type = "celestial";
      name = "storm,polar lights,blood rain,raining frogs,giant hail,meteor rain".RndFlag();
    }
  }
}
