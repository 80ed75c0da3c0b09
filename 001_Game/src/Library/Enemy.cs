/*
 * Turns an opponent's six stats into a threat score, with a label, a colour and a random stat
 * boost for each threat band. Stats come from a list, a barrier, a type template or a creature's
 * template, always in the order that Init reads them. The creature and the challenge, when set,
 * decide its kinds and the abilities it has. Those abilities shield it from some equipment and
 * actors and guide the choice of the most helpful item or spell against it. Apply folds abilities
 * into the stats, which changes every score read after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drama;
using Engine;
using Environment;

namespace Library
{
  public class Enemy
  {
    public int horror_mod;
    public int horror_dmg;
    /// <summary>
    /// Nothing shown here sets this, so tough stays 0 unless other code assigns it.
    /// </summary>
    public int max_toughness;
    public Creature creature;
    public Challenge challenge;
    public int toughness = 2;
    public int combat_mod = -1;
    public int combat_dmg = 1;
    public int awareness = -3;
    public string name = "henchman";
    public string type = "mortal";
    public string a = "a ";
    public int count = 1;

    public Enemy ()
    {
    }

    public string style_lost => creature?.style ?? "damage";
    public string style_win => "stealth";
    public string style => creature?.style ?? "monster";

    /// <summary>
    /// An enemy with no creature always counts as physical.
    /// </summary>
    public bool physical => creature == null || !creature.Is("aethereal"); 

    //********************* SCORING ***********************

    public bool ritual => challenge != null && challenge.barrier != null;

    /// <summary>
    /// Toughness, halved with integer division for a ritual, minus combat_mod plus combat_dmg, plus
    /// the negated awareness, plus horror_dmg minus horror_mod, capped at 100 with no floor.
    /// Example with the defaults: 2+1+1, then +3, then +0, gives 7.
    /// </summary>
    public int threat
    {
      get
      {
        Enemy d = this;

        int o = d.toughness;
        if (ritual) o /= 2;
        o -= d.combat_mod;
        o += d.combat_dmg;

        int ax = 0 - d.awareness;
        int mx = d.horror_dmg - d.horror_mod;

        int t = o + ax + mx;
        return Math.Min(100, t);
      }
    }

    /// <summary>
    /// Bands are exclusive at their lower edge: 15 to 18 is "significant", 11 to 14 is "low", and
    /// 10 or less is "insignificant".
    /// </summary>
    public string threat_string
    {
      get
      {
        int rs = threat;
        string o = "insignificant";
        if (rs > 40) o = "inconcievable";
        else if (rs > 28) o = "extreme";
        else if (rs > 22) o = "exceptional";
        else if (rs > 18) o = "considerable";
        else if (rs > 14) o = "significant";
        else if (rs > 10) o = "low";
        return o;
      }
    }

    public int combat => combat_dmg - combat_mod;
    public int horror => horror_dmg - horror_mod;
    public int tough => max_toughness / 2;
    /// <summary>
    /// Uses the same bands as threat_string; anything above 40 falls into the top branch.
    /// </summary>
    public int Boost()
    {
      int rs = threat;
      if (rs > 28) return Rand.Rnd(2, 3);
      if (rs > 22) return Rand.Rnd(1, 2);
      if (rs > 18) return Rand.Rnd(1, 1);
      if (rs > 14) return Rand.Rnd(0, 1);
      return 0;
    }

    /// <summary>
    /// Anything at 14 or below stays white, and both the 15 to 18 band and the 19 to 22 band show
    /// cyan.
    /// </summary>
    public System.Drawing.Color threat_color
    {
      get
      {
        int rs = threat;
        System.Drawing.Color tc = System.Drawing.Color.White;
        if (rs > 40) tc = System.Drawing.Color.OrangeRed;
        else if (rs > 28) tc = System.Drawing.Color.Red;
        else if (rs > 22) tc = System.Drawing.Color.Orange;
        else if (rs > 18) tc = System.Drawing.Color.Cyan;
        else if (rs > 14) tc = System.Drawing.Color.Cyan;
        return tc;
      }
    }

    //************* ABILITIES (SHOP) *************

    public IList<Equipment> protected_from => Equipment.Index.Where(Protected).ToList();
    /// <summary>
    /// No challenge means no protection.
    /// </summary>
    public bool Protected(Equipment exp)
    {
      if (challenge == null) return false;
      return challenge.abilities.Any(a => exp.Is(a.protecting));
    }

    public string ProtectedString(Equipment exp)
    {
      Ability ab = challenge?.abilities.FirstOrDefault(a => (exp.Is(a.protecting) && a.shop_report != null));
      return ab?.shop_report.Capitalize();
    }

    /// <summary>
    /// Returns the first ability whose protecting kind the actor matches; abilities with a null
    /// protecting kind are skipped.
    /// </summary>
    public Ability Protected(Actor act)
    {
      if (challenge != null)
      {
        Ability an = challenge.abilities.FirstOrDefault(a => a.protecting != null && act.Is(a.protecting));
        return an;
      }
      return null;
    }

    public string ProtectedString(Actor act)
    {
      Ability an = Protected(act);
      return an?.name;
    }

    /// <summary>
    /// Checked in order: the creature's template kinds, then the ritual's barrier, then the
    /// comma-separated type string.
    /// </summary>
    public bool Is(string t)
    {
      if (creature?.tmpl != null) return creature.tmpl.IsAlsoKind(t);
      if (ritual) return challenge.barrier.Is(t);
      return type.MakeFlags(',').Contains(t);
    }

    public void PrintWarning(bool hidden)
    {
    }

    //********************** INITIALIZATION ********************
    private void Init(IList<int> stats)
    {
      // Needs at least six entries in this fixed order; a shorter list throws on the first missing
      // index.
      horror_mod = stats[0];
      horror_dmg = stats[1];
      toughness = stats[2];
      combat_mod = stats[3];
      combat_dmg = stats[4];
      awareness = stats[5];
    }

    private void Init(List<string> stats)
    {
      Init(stats.Select(s => s.ToInt(0)).ToList());
    }

    //************************ CONSTRUCTORS ************************ 
    public Enemy(List<int> stats = null)
    {
      if (stats != null) Init(stats);
    }

    public Enemy(Barrier rit)
    {
      if (rit != null) Init(rit.stats);
    }

    public Enemy(TypeElement tmpl)
    {
      if (tmpl != null)
      {
        List<string> stats = tmpl.DetailAsStrings("stats");
        if (stats != null) Init(stats.Select(s => s.ToInt(0)).ToList());
        type = tmpl.Detail("status") ?? "mortal";
        name = tmpl.type;
      }
    }

    public Enemy(List<string> stats)
    {
      if (stats != null) Init(stats);
    }

    /// <summary>
    /// The name starts as the creature's name and is replaced by the template type whenever a
    /// template exists.
    /// </summary>
    public Enemy(Creature cr)
    {
      creature = cr;
      name = cr.name;
      TypeElement te = cr.tmpl;
      if (te != null)
      {
        List<string> stats = te.DetailAsStrings("stats");
        if (stats != null) Init(stats);
        name = cr.tmpl.type;
      }
    }

    //**************** ASSISTING ******************/

    public Equipment Useful(IList<Equipment> all)
    {
      // Picks at random among the items that count this enemy as a favourite.
      return all.Where(e => e.FavoriteEnemy(this)).Rnd();
    }

    public Equipment Helpful(IList<Equipment> all)
    {
      // Returns null unless the best item scores above zero.
      Equipment e = all.FindMax(t => t.Helpful(this));
      if (e != null && e.Helpful(this) > 0) return e;
      return null;
    }

    public string Helpful(Dictionary<string,int> spells)
    {
      // Each spell's value is capped by the stat it counters: resolve and blessing by horror,
      // speed by tough, toughness by combat. Any other spell scores its full value only if it
      // cancels one of the challenge's abilities. Example: resolve 3 and speed 2, against horror 1
      // and tough 4, score 1 and 2, so the result is "speed".
      int which = spells.FindMaxIndex(
        arg =>
        {
          string k = arg.Key;
          int v = arg.Value;
          switch (k)
          {
            case "resolve":
            case "blessing": return Math.Min(v, horror);            
            case "speed": return Math.Min(v, tough);
            case "toughness": return Math.Min(v, combat);
            default: return challenge!=null && challenge.abilities.Any(a => a.Canceled(k)) ? v : 0;
               
          }
        }, out int dummy);

      // The best score comes back through dummy, and a best score of zero or less returns null.
      // The index is read against the order of the dictionary's keys.
      return (dummy <= 0) ? null : spells.Keys.ToList()[which];
    }


    /// <summary>
    /// Ability horror, combat and awareness lower the enemy's mods, while toughness and damage add
    /// to its stats.
    /// </summary>
    public void Apply(Ability ar)
    {
      toughness += ar.toughness;
      horror_mod -= ar.horror;
      combat_mod -= ar.combat;
      combat_dmg += ar.damage;
      awareness -= ar.awareness;
    }

    public void Apply(IEnumerable<Ability> ar)
    {
      foreach(Ability a in ar)
      {
        Apply(a);
      }
    }
  }
}
