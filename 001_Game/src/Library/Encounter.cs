/*
 * Models how a victim died and the base data behind every encounter card. Death keeps up to four
 * parts: a cause in killed, a mutilation in maimed, a final fate in blasted, and the creature
 * responsible. Its constructors fill these from a suicide or murder level, a disease, a plain
 * cause or a creature template. Relay turns broad words such as "murdered" into a concrete method,
 * and Desc turns each word into a phrase for ToString. Encounter reads its name, art, banner
 * colour and quest list from a TypeElement template; Task, Quest and Parade extend it.
 */
using Drama;
using Engine;
using Environment;
using Game;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Library
{
  /// <summary>
  /// The levels of a Death: 0 is a suicide, 1 a suicide or murder, 2 a murder, and mayhem a
  /// maimed body.
  /// </summary>
  public static class Checks
  {
    /// <summary>
    /// Any level other than 0, 1 or 2 reaches the last branch of Death(int), which leaves killed
    /// null and sets only maimed.
    /// </summary>
    public const int mayhem = 3;
  }

  /// <summary>
  /// A cause of death. Any of the three string parts may be null, and the properties below read
  /// them together.
  /// </summary>
  public class Death
  {
    public string killed;
    public string maimed;
    public string blasted;
    public Creature creature;

    /// <summary>
    /// Only the two outdoor causes count; they are the same two that flag maps first.
    /// </summary>
    public bool exterior => (killed == "height" || killed == "ran over");

    /// <summary>
    /// A tag checked in order: "height" stays "height", "ran over" becomes "car", and otherwise a
    /// huge creature gives "huge". Example: killed "hanged" by a non-huge creature gives null.
    /// </summary>
    public string flag
    {
      get
      {
        if (killed == "height") return killed;
        if (killed == "ran over") return "car";
        if (creature != null && creature.huge) return "huge";

        return null;
      }
    }

    /// <summary>
    /// Whether no intact body is left. Any blast except "abducted" or "buried" removes it. Failing
    /// that, no maiming or one of the four listed maimings keeps it. Any other maiming, such as
    /// "hacked", removes it.
    /// </summary>
    public bool gone
    {
      get
      {
        if (blasted != null && blasted != "abducted" && blasted != "buried") return true;
        if (maimed == null || maimed == "drained" || maimed == "beheaded" || maimed == "disembowelled" || maimed == "burnt") return false;
        return true;

      }
    }

    /// <summary>
    /// A body can rise only if it is not gone and still has its head and has not been burnt.
    /// Example: maimed "drained" gives true, "burnt" gives false.
    /// </summary>
    public bool zombifiable
    {
      get
      {
        if (gone) return false;
        if (maimed == "burnt" || maimed == "beheaded") return false;
        return true;
      }
    }

    /// <summary>
    /// A scenario "all spawns" value overrides everything. A creature with spawns must pass one
    /// roll for a blast, one for a maiming and one for the kill, and any failed roll returns null
    /// without the fallback. A death with no creature, or a creature without spawns, uses the
    /// scenario "spawns" value, which may be null.
    /// </summary>
    public string Spawn()
    {
      string force = Scenario.Param("all spawns");
      if (force != null) return force;

      Creature cr = creature;
      if (cr != null && cr.spawns != null && cr.spawns.Any())
      {
        if (blasted != null && !Rand.Prob(cr.spawn_blast)) return null;
        if (maimed != null && !Rand.Prob(cr.spawn_maim)) return null;
        if (!Rand.Prob(cr.spawn_kill)) return null;

        return cr.spawns.Rnd();
      }
      return Scenario.Param("spawns");
    }

    /// <summary>
    /// Orders the words so the text reads well. Example: killed "neckbite" with blasted "abducted"
    /// is not gone, so it lists abducted, then bitten in the neck. Killed "shot" with blasted
    /// "dusted" is gone, so only "turned to a pile of dust" remains.
    /// </summary>
    public override string ToString()
    {
      List<string> list = new List<string>();

      if (blasted != null)
      {
        if (blasted == "abducted") list.Add(blasted);
        if (maimed != null) list.Add(maimed);
        else
        {
          if (!gone && killed != null) list.Add(killed);
        }
        if (blasted != "abducted") list.Add(blasted);
      }
      else
      {
        if (killed != null) list.Add(killed);
        if (maimed != null) list.Add(maimed);

      }
      return list.Select(l => Desc(l)).ToListingAnd();
    }

    public Death()
    {
    }

    /// <summary>
    /// Only "disease" picks a random blast. Any other string is stored as the cause without passing
    /// through Relay.
    /// </summary>
    public Death(string s)
    {
      if (s == "disease")
      {
        blasted = "liquified,fungified,dusted,glob".MakeFlags(',').Rnd();
      }
      else killed = s;
    }

    /// <summary>
    /// Level 1 picks suicide or murder at random, and level 2 may also add a maiming.
    /// </summary>
    public Death(int level)
    {
      if (level == 0)
      {
        killed = Relay("suicide");
        return;
      }
      if (level == 1)
      {
        killed = Relay((Rand.Chance(1) ? "suicide" : "murdered"));
        return;
      }
      if (level == 2)
      {
        killed = Relay("murdered");
        if (Rand.Chance(1)) maimed = "beheaded,disembowelled,dismembered,hacked,burnt".MakeFlags(',').Rnd();
      }
      else maimed = "beheaded,disembowelled,dismembered,hacked,painted,drained,burnt".MakeFlags(',').Rnd();
    }

    /// <summary>
    /// The creature must not be null. A maiming is certain when the template has no kill list, and
    /// a blast is certain when it has neither a kill list nor a maim list; otherwise each is a
    /// random chance.
    /// </summary>
    public Death(Creature cre)
    {
      creature = cre;
      List<string> kill = cre.tmpl.DetailAsStrings("kill");
      List<string> maim = cre.tmpl.DetailAsStrings("maim");
      List<string> blast = cre.tmpl.DetailAsStrings("blast");
      if (kill != null) killed = Relay(kill.Rnd());
      if (maim != null) if (kill == null || Rand.Chance(1)) maimed = Relay(maim.Rnd());
      if (blast != null) if ((kill == null && maim == null) || Rand.Chance(1)) blasted = Relay(blast.Rnd());
    }


    /// <summary>
    /// Turns a category into a concrete cause: "suicide" and "murdered" pick one at random and
    /// "tortured" becomes "skinned". Any other word passes through unchanged.
    /// </summary>
    public static string Relay(string t, int lev = 0)
    {
      if (t == "suicide") return "height,hanged,electrocuted,poisoned,headshot,ran over".MakeFlags(',').Rnd();
      if (t == "murdered") return "strangled,stabbed,shot,bludgeoned,butchered".MakeFlags(',').Rnd();
      if (t == "tortured") return "skinned";
      return t;
    }

    /// <summary>
    /// Unknown words come back as they are, so a new cause still prints, just without a phrase.
    /// </summary>
    public static string Desc(string t)
    {
      switch (t)
      {
        case "butchered": return "butchered to death";
        case "buried": return "hidden";
        case "clawed": return "clawed to death";
        case "trampled": return "trampled into a pulp";
        case "shot": return "shot in the heart";
        case "headshot": return "shot in the head";
        case "torn": return "torn to bits";
        case "chewed": return "chewed up";
        case "insanity": return "driven to insanity";
        case "neckbite": return "bitten in the neck";
        case "drained": return "drained of all blood";
        case "eaten": return "consumed entirely";
        case "hacked": return "hacked to pieces";
        case "burnt": return "burnt to a crisp";
        case "dusted": return "turned to a pile of dust";
        case "bludgeoned": return "bashed on the head with something heavy";
        case "height": return "splattered on the ground";
        case "painted": return "painted all over the walls";
        case "stabbed": return "stabbed to death";
        case "liquified": return "turned to liquid";
        case "bitten": return "bitten by some toxic abomination";
        case "stung": return "stung by some venomous invertebrae";
        case "fungified": return "transformed into a fungal glob";
        case "glob": return "transformed into a glob of formless flesh";
        default: return t;
      }
    }


  }

  /// <summary>
  /// Every display property reads from tmpl, so tmpl must be set before any of them is used.
  /// </summary>
  public class Encounter : IEncounter
  {
    public TypeElement tmpl;
    public virtual string subtitle => "Encounter";

    public virtual string name
    {
      get
      {
        // Falls back to the template type when the template has no name.
        return tmpl.name ?? tmpl.type;
      }
    }
    public virtual string printed
    {
      get
      {
        return tmpl.Detail("print") ?? name;
      }
    }

    public virtual string title => printed.Capitalize();
    public virtual string desc => "";
    public virtual Bitmap image
    {
      get
      {
        return Sprites.Bitmap(tmpl);
      }
    }

    /// <summary>
    /// A missing or unknown "color" detail falls back to Indigo.
    /// </summary>
    public virtual System.Drawing.Color banner => World.ColorByName(tmpl.Detail("color"), System.Drawing.Color.Indigo);

    /// <summary>
    /// Returns the challenge's picture only when it differs from this encounter's own image, so the
    /// same art is not shown twice.
    /// </summary>
    protected Bitmap q_i (Challenge quest_challenge)
    {
      if (quest_challenge != null && quest_challenge.image != this.image) return quest_challenge.image;
      return null;
    }
    
    protected Bitmap q_i (Location loc)
    {
      // Reads the challenge on the location's marker, so the marker must not be null.
      if (loc != null) return q_i(loc.marker.challenge);
      return null;
    }

    public IList<Quest> quests {
      get {
        // The query falls back in order: the template's "quests" detail, then the scenario's
        // "trouble quests" chapter, then "generic quest".
        return Quest.Quests (tmpl.Detail ("quests") ?? (Scenario.Chapter ("trouble quests") ?? "generic quest"));
      }
    }


  }
}
