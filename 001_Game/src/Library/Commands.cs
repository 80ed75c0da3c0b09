/*
 * Keeps a registry of named commands and turns them into options for an avatar. Each Command runs
 * in two modes. With test true it returns a menu label, or null when it does not apply; with test
 * false it performs the action and returns a reply. Init registers the built-in commands. Options
 * runs every registered command in test mode and wraps each non-null label in an Option, whose
 * Execute later runs that command for real.
 */
using System.Collections.Generic;
using System.Linq;
using Environment;
using Engine;
using Game;

namespace Library
{
  public static class Commands
  {
    public delegate string Command(Avatar who, Actor on, bool test);

    public class Option
    {
      public string name;
      public Avatar who;
      public Actor on;
      public Command cmd;

      public string Execute()
      {
        return cmd(who, on, false);
      }

      public void Script(IDialog who, DialogNode dlg)
      {
        // Records this option as the avatar's pending command.
        this.who.command = this;
      }
    }

    private class command
    {
      public string name;
      public Command cmd;
    }
    private static List<command> index = new List<command>();

    public static void Init()
    {
      Add("interview", (w, o, t) =>
      {
        // Candidates are actors not offstage whose workplace is the avatar's location; tossup
        // below picks the offstage ones instead.
        List<Actor> act = World.Roster.Actors.Where(a => !a.offstage && a.workplace==w.at).ToList();
        if (t)
        {
          if (act.Any())
            return "interview "+act.Select(a=>a.name).ToListingAnd();
        }
        else return "them knows nothing.";
        return null;
      });

      Add("tossup", (w, o, t) =>
      {
        List<Actor> act = World.Roster.Actors.Where(a => a.offstage && a.workplace == w.at).ToList();
        if (t)
        {
          if (act.Any())
            return "search rooms " + act.Select(a => a.name).ToListingAnd();
        }
        else return "them knows nothing.";
        return null;
      });
    }

    public static void Add(string n, Command c)
    {
      index.Add(new command { name = n, cmd = c });
    }

    public static List<Option> Options(Avatar who, List<Actor> tgt)
    {
      List<Option> opt = new List<Option>();

      foreach (var c in index)
        foreach (var o in tgt)
        {
          // Each command is tested once per target, so 2 commands and 3 targets make 6 test calls,
          // and only non-null labels become options.
          string s = c.cmd(who, o, true);

          if (s != null)
            opt.Add(new Option { name = s, cmd = c.cmd, who = who, on = o });
        }

      return opt;
    }

    public static List<Option> Options(Avatar who)
    {
      List<Option> opt = new List<Option>();

      foreach (var c in index)
      {
        // Without targets the command is tested with a null actor, and the option's on field stays
        // unset.
        string s = c.cmd(who, null, true);

        if (s != null)
          opt.Add(new Option { name = s, cmd = c.cmd, who = who });
      }

      return opt;
    }
  }
}
