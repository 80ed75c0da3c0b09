/*
 * Serves the settings of the running skirmish scenario, which is loaded from mythos elements with
 * the "scenario" role. The static lookups read details from the running scenario's template and
 * fall back to a default when no scenario is running or the key is missing. Per-chapter keys carry
 * the chapter number as a prefix, with Episode.Level choosing the chapter. The quest properties
 * build on one another: Condition, then Waiting, then Active, then NextQuest, which decides Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Drama;

using Engine;
using Game;

using Environment;

namespace Library {
  public class Scenario : Encounter {

    public List<string> chapters;

    public Scenario () : base () {
    }

    public override string subtitle {
      get {
        return "Skirmish Campaign";
      }
    }

    public static Scenario Running {
      get {
        return World.Skirmish;
      }
    }

    public static List<Scenario> Index = new List<Scenario> ();
    public static void Init () {
      foreach (var el in Mythos.Roles("scenario")) {
        Index.Add(new Scenario (el));
      }
    }


    public Bitmap quest_image {
      get {
        return q_i (NextQuest);
      }
    }

    /// <summary>
    /// Stops every location's quest and clears the completed list. It then starts one random quest
    /// from each of the comma-separated "superquests" and "sidequests" lists of the current
    /// chapter, or of the global keys if the chapter has none.
    /// </summary>
    public static void Begin () {
      Stock.Locations.Run (l => l.StopQuest ());
      Complete.Clear ();
      Quest.Start (Scenario.Chapter ("superquests").MakeFlags (',').Rnd (), null);
      Quest.Start (Scenario.Chapter ("sidequests").MakeFlags (',').Rnd (), null);
    }

    public static List<Quest> Complete = new List<Quest>();

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this is true when skirmishing with no condition
    /// quests, or whenever the "must complete" flag is set.
    /// </summary>
    public static bool MustAll {
      get {
        return World.Skirmishing && !Condition.Any() || Bool("must complete");
      }
    }

    public static bool Done {
      get {
        return NextQuest == null;
      }
    }

    /// <summary>
    /// Returns the location of the first uncompleted condition quest. If there is none and MustAll
    /// holds, it falls back to any location that still has an open quest.
    /// </summary>
    public static Location NextQuest {
      get {
        var act = Active.FirstOrDefault ();
        if (act == null && MustAll)
          return World.Locations.FirstOrDefault (l => l.open_quest != null);
        else
          return act;
      }
    }

    public int levels {
      get {
        return chapters.Count;
      }
    }

    public string campaign {
      get {
        // Past the last chapter there is no campaign text, so the null here marks the end.
        if (Episode.Level >= levels)
          return null;
        return chapters [Episode.Level];
      }
    }

    public static IList<Location> Active {
      get {
        // Waiting quests that are open at no location are dropped.
        return Waiting.Select(q => World.Locations.FirstOrDefault (l => l.open_quest == q)).NotNull().ToList ();
      }        
    }

    public static IList<Quest> Waiting {
      get {
        return Condition.Where (c => ! Complete.Contains (c)).ToList ();
      }
    }

    public static IList<Quest> Condition {
      get {
        return Quest.Quests (Chapter ("conditions"));
      }
    }

    public string name {
      get {
        return tmpl.type;
      }
    }

    public string printed {
      get {
        return (tmpl.Detail ("print") ?? name).CapitalizeAll();
      }
    }

    public Color color {
      get {
        return World.ColorByName (tmpl.Detail ("color"), Color.Black);
      }
    }

    /// <summary>
    /// Returns the running scenario's "&lt;type&gt; &lt;d&gt;" detail for another element's
    /// template. It returns null when no scenario is running or when the element is the scenario's
    /// own template.
    /// </summary>
    public static string Overrider (Element el, string d) {
      if (Running != null && el != Running.tmpl)
        return Running.tmpl.Detail (el.type + " " + d);
      else
        return null;
    }

    /// <summary>
    /// Chapter 0 reads the key "1 name". A negative chapter reads the bare name, which is the
    /// global key.
    /// </summary>
    public static string Chapter (int chp, string name, string dflt = null) {
      return Default (chp < 0 ? name : (chp + 1) + " " + name, dflt);
    }

    public static string Chapter (string name, string dflt = null) {
      // Example at level 0 with "conditions": it tries "1 conditions", then "conditions", then
      // dflt.
      return Chapter (Episode.Level, name) ?? Global (name) ?? dflt;
    }

    public static string Global (string name, string dflt = null) {
      return Chapter (-1, name, dflt);
    }

    /// <summary>
    /// When both the global value and the chapter value exist, both apply, joined by cmb, and the
    /// global one comes first.
    /// </summary>
    public static string Combined (string name, string cmb = "|") {
      var g = Global(name);
      var c = Chapter(Episode.Level, name);
      if (g != null && c != null)
        return g + cmb + c;
      else
        return g ?? c;
    }

    public static List<string> List (string name) {
      var c = Combined (name, ",");
      if (c != null)
        return c.MakeFlags(',');
      else
        return null;
    }

    public static bool Chance (string name, int prob = 50) {
      // The probability is read from the detail "<name> chance", which defaults to 50.
      return Rand.Prob (Stat (name + " chance", prob));
    }

    public static string Default (string name, string dflt) {
      if (Running != null) {
        var ret = Running.tmpl.Detail (name);
        if (ret == null)
          return dflt;
        else
          return ret;
      } else
          return dflt;
    }

    public static string Param (string name) {
      return Default (name, null);
    }

    public static string Flag (string name) {
      return Default (name, name);
    }

    public static int Stat (string name, int dflt = 0) {
      if (Running != null)
        return Running.tmpl.DetailAsInt (name, dflt);
      else
        return dflt;
    }

    public static bool Bool (string name, bool dflt = false) {
      if (Running != null)
        return Running.tmpl.DetailBool (name, dflt);
      else
        return dflt;
    }

    public static bool TroubleMutates (Supernatural sup) {
      // A supernatural mutates when it has no actor or a non-humanoid actor. Humanoids mutate only
      // when "troubled humanoids" is set.
      return sup.actor == null || !sup.actor.humanoid || Bool ("troubled humanoids");
    }

    public static bool TroubleMutates (Drama.TypeElement gng) {
      return Bool ("troubled gangs");
    }

    /// <summary>
    /// Even a template with no "chapters" detail gets one chapter. Chapter i is read from the
    /// detail named i + 1.
    /// </summary>
    Scenario (TypeElement t) : base () {
      tmpl = t;
      var lv = Math.Max (1, tmpl.DetailAsInt ("chapters", 0));
      chapters = new List<string> ();
      for (int i = 0; i < lv; i++) {
        chapters.Add (tmpl.Detail ((i + 1) + ""));
      }
    }
  }

}
