/*
 * Models town-wide troubles and blessings loaded from mythos elements with the "trouble" role and
 * indexed by type name. Turning a trouble on through enabled seeds its spell list and may start
 * one of its quests at a matching free location; turning it off stops that quest. Static views
 * filter the enabled troubles into bad and good sets and combine their lists. Other code queries
 * these for prices, disabled equipment and actors, mutations and spell boosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Drama;
using Engine;
using Game;

using Drawing = System.Drawing;

using Environment;

namespace Library {
  public class Trouble : Encounter {

    public static Dictionary<string, Trouble> Index = new Dictionary<string,Trouble>();

    public static void Init () {
      foreach (var el in Mythos.Roles("trouble")) {
        // Dictionary.Add throws if two templates share a type name.
        Index.Add (el.type, new Trouble (el));
      }
    }

    /// <summary>
    /// Multiplies the cost by each enabled bad trouble's price percentage and truncates. Example:
    /// troubles at 150 and 80 turn 100 into 100 * 1.5 * 0.8 = 120.
    /// </summary>
    public static int Price (int cost) {
      float fac = 1.0f;
      Bad.Run(t => fac = fac * t.prices / 100.0f);
      return (int)(fac * cost);
    }

    public Location active_quest = null;

    public List<string> spell = new List<string>();
    public int spell_power = 0;

    public bool inverted = false;
    bool onoff;

    public Trouble () {
    }

    public override string subtitle {
      get {
        return "Trouble in Town";
      }
    }

    public bool invertable {
      get {
        return tmpl.DetailBool("invertable");
      }
    }

    public bool blessing {
      get {
        return tmpl.IsAlsoKind("blessing");
      }
    }

    /// <summary>
    /// &amp;&amp; binds first: a trouble is good if it is a blessing, or if it is inverted and
    /// invertable. An inverted trouble that is not invertable is neither good nor bad; Print shows
    /// it grayed.
    /// </summary>
    public bool good {
      get {
        return blessing || invertable && inverted;
      }
    }

    public bool bad {
      get {
        return !blessing && !inverted;
      }
    }

    public IList<string> disable {
      get {
        return tmpl.DetailAsStrings("disable");
      }
    }

    public IList<string> monsters {
      get {
        return tmpl.DetailAsStrings("monsters");
      }
    }

    public IList<string> banned {
      get {
        return tmpl.DetailAsStrings("banned");
      }
    }

    public int drain {
      get {
        return tmpl.DetailAsInt("drain", 0);
      }
    }

    public int prices {
      get {
        return tmpl.DetailAsInt("prices", 100);
      }
    }

    public List<string> denied {
      get {
        return tmpl.DetailAsStrings("denied");
      }
    }

    /// <summary>
    /// Turns the monster ability ids into their printed names. Ids with no entry in Ability.Index
    /// are skipped.
    /// </summary>
    public IList<string> amonsters {
      get {
        var a = monsters;
        if (a != null) {
            var r = new List<string>();
            foreach (var m in a) {
              var s = Ability.Index.Get(m);
              if (s != null) {
                  r.Add(s.print);
              }
            }
            return r;
        }
        return null;
      }
    }

    public IList<Location> locations {
      get {
        var locs = tmpl.Detail ("locations");
        // With no "locations" detail, every free location qualifies. The list is rebuilt on each
        // read.
        return Game.World.FreeLocations.Where (m => locs == null || m.IsTypeAnyKind(locs)).ToList ();
      }
    }

    /// <summary>
    /// The equipment line lists Boost matches for good troubles and Disabled matches for bad ones.
    /// Only the lines that fit the trouble's side are printed.
    /// </summary>
    public void Print (IEncounter on) {
      var ok = good;
      var grayed = inverted && !invertable;
      Game.GUI.PrintHistory (on, printed.Capitalize (), grayed ? "grayed.title" : ok ? "magic.title" : "title");
      var oc = (from aly in Game.World.Allies where aly.disabled == this select aly.name).ToListingAnd ();
      var qp = (from eqp in Game.World.PresentEquipment where (ok ? Boost(eqp) : Disabled (eqp)) == this select eqp.name.Capitalize ()).ToListingAnd ();
      var qb = denied == null ? "" : denied.Select(spe => spe.Capitalize()).ToListingAnd ();
      var grn = grayed ? "grayed" : null;
      if (drain_string != null)
        Game.GUI.PrintHistory (on, "All spells " + (ok ? "boosted for " : "reduced by ") + drain_string + ".", grn);
      if (ok && qp != "")
        Game.GUI.PrintHistory (on, "Extra efficient: " + qp + ".", grn);
      if (ok && spell.Any() && spell_power > 0)
        Game.GUI.PrintHistory (on, "Reporters have: " + spell.Select(spe => spe.Capitalize()).ToListingAnd () + ".", grn);
      if (!ok && monsters != null)
        Game.GUI.PrintHistory (on, "All monsters are " + amonsters.ToListingAnd () + ".", grn);
      if (!ok && oc != "")
        Game.GUI.PrintHistory (on, "Occupied: " + oc + ".", grn);
      if (!ok && qp != "")
        Game.GUI.PrintHistory (on, "Unavailable: " + qp + ".", grn);
      if (!ok && qb != "")
        Game.GUI.PrintHistory (on, "Inactive spells: " + qb + ".", grn);
      if (prices != 100)
        Game.GUI.PrintHistory (on, "Prices held at " + prices + "%.", grn);
    }

    public bool enabled {
      get {
        return onoff;
      }
      // Does nothing unless the value changes. Turning on clears the inversion and resets the
      // spell list to the denied spells, plus one random potion or cancel from each monster
      // ability, at power 1. It then picks a random quest that shares a location with this
      // trouble, restarts it at a random shared location and records that location. Turning off
      // stops the quest at the recorded location.
      set {
        if (value != onoff) {
            onoff = value;
            if (onoff) {
              inverted = false;
              spell.Clear ();
              spell_power = 1;
              if (denied != null) {
                spell.AddRange (denied);
              }
              monsters.Run (m => {
                var ability = Ability.Index.Get (m);
                if (ability != null) {
                  var sp = ability.potions.SafeConcat (ability.cancels).Rnd ();
                  if (sp != null)
                    spell.Add (sp);
                }
              });
              Quest qt = quests.Where (qt1 => qt1.locations.Any (locations.Contains)).Rnd ();
              if (qt != null) {
                var lc = locations.Where (qt.locations.Contains).Rnd ();
                if (lc != null) {
                  active_quest = lc;
                  lc.StopQuest ();
                  lc.StartQuest (qt);
                }
              }
            } else {
              if (active_quest != null)
                active_quest.StopQuest ();
            }
        }
      }
    }

    public string name {
      get {
        return tmpl.type;
      }
    }

    public string printed {
      get {
        return tmpl.Detail ("print") ?? name;
      }
    }

    public string drain_string {
      get {
        // The spell name is built from a level one higher than the drain.
        if (drain > 0)
          return Challenge.Spell.Name("", drain + 1);
        else
          return null;
      }
    }


    public static IList<Trouble> Troubles {
      get {
        return Index.Values.Where(t => t.enabled).ToList();
      }
    }

    public static IList<Trouble> Bad {
      get {
        return Troubles.Where(t => t.bad).ToList();
      }
    }

    public static IList<Trouble> Good {
      get {
        return Troubles.Where(t => t.good).ToList();
      }
    }

    /// <summary>
    /// Denied, Spells and Mutations merge the lists of the enabled bad troubles, and Boosted those
    /// of the good ones. Each result has duplicates removed.
    /// </summary>
    public static IList<string> Denied {
      get {
        return Bad.Gather(t => t.denied).Distinct().ToList();
      }
    }

    public static IList<string> Spells {
      get {
        return Bad.Gather(t => t.spell).Distinct().ToList();
      }
    }

    public static IList<string> Boosted {
      get {
        return Good.Gather(t => t.denied).Distinct().ToList();
      }
    }

    public static IList<string> Mutations {
      get {
        return Bad.Gather(t => t.monsters).Distinct().ToList();
      }
    }

    /// <summary>
    /// Gives the challenge each monster ability of the bad troubles, as a mutation.
    /// </summary>
    public static void ApplyMutations (Challenge c) {
      foreach (var m in Mutations) {
        var ability = Ability.Index.Get (m);
        if (ability != null)
          c.Apply (ability, true);
      }
    }

    /// <summary>
    /// ForceWeapon and ForceUtility both return null.
    /// </summary>
    public static Equipment ForceWeapon {
      get {
        return null;
      }
    }

    public static Equipment ForceUtility {
      get {
        return null;
      }
    }

    /// <summary>
    /// An unknown name returns null and changes nothing.
    /// </summary>
    public static Trouble OnOff (string tr, bool on) {
      var t = Trouble.Index.Get (tr);
      if (t != null)
        t.enabled = on;
      return t;
    }

    public static void Spell (Dictionary<string, int> enc) {
      // Adds each good trouble's spell_power to the entry for each spell on its list in enc.
      Trouble.Good.Run (t => t.spell.Run (s => enc.Gain (s, t.spell_power)));
    }

    public static Trouble Boost (Equipment eqp) {
      // An entry in disable matches the equipment's name, class or origin. The first enabled good
      // trouble that matches is returned. Disabled does the same over the bad troubles.
      return Good.FirstOrDefault(t => t.disable != null && t.disable.Any (e => e == eqp.name || e == eqp.cls || e == eqp.origin));
    }

    public static Trouble Disabled (Equipment eqp) {
      return Bad.FirstOrDefault(t => t.disable != null && t.disable.Any (e => e == eqp.name || e == eqp.cls || e == eqp.origin));
    }

    public static Trouble Disabled (Actor act) {
      if (act.job != null) {
        // The actor's job matches any entry it is also a kind of. Actors without a job are never
        // disabled.
        return Bad.FirstOrDefault(t => t.disable != null && t.disable.Any (act.job.IsAlsoKind));
      }
      return null;
    }

    Trouble (TypeElement t) : base () {
      tmpl = t;
    }

  }

}
