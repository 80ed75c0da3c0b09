/*
 * Wraps one supernatural power backed by an Ability, a barrier kind or a gang kind, and applies it
 * to a Game.Mystery. Powers turns a description into such objects, Barrier and Task choose among
 * them, and Cast(Challenge) announces a use before applying it to the chosen receiver's at.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drama;
using Engine;
using Environment;

namespace Library
{
  public class SuperPower
  {
    public string name;
    public Ability ability;
    public TypeElement barrier;
    public TypeElement gang;

    public int power_level { get {
      // The first source set decides: an ability of level 2 gives 5, a barrier or gang gives its
      // power detail, none gives 0.
      if (ability != null) return ability.level + 3;
      if (barrier != null) return barrier.DetailAsInt("power");
      if (gang != null) return gang.DetailAsInt("power");
      return 0;
      }
    }

    public void Cast(Game.Mystery on)
    {
      if (on != null && on.challenge != null && ability != null)
      {
        on.challenge.Apply(ability, true);
      }

      if (on != null && (barrier != null || gang != null))
      {
        // The current challenge is kept and hung under the new barrier or gang as protects, so the
        // old obstacle sits behind the new one.
        Challenge prot = on.challenge;
        if (barrier != null)
          on.challenge = Library.Barrier.New(on.at, barrier);
        else
        {
          on.challenge = Challenge.NewGang(on.at, null, gang);
          on.surprise = true;
        }
        on.challenge.protects = prot;
      }
    }

    public void Cast(Challenge by)
    {
      Challenge to = by.Receivers(this).Rnd();
      if (to == null) return;
      string par = to.subtitle.Capitalize();
      string at = to == by ? "itself" : par;
      string from = by.subtitle.Capitalize();
      string super = name.Capitalize();

      string msg = "";
      if (ability != null)
        msg = from + " projects the " + super.Quote() + " power on " + at;
      else
      {
        msg = gang == null ? " created" : " summoned";
        msg = super.Quote() + msg + " in front of " + par;
        if (to != by) msg += " by " + from;
      }
      Game.World.Message(msg + ".", true);
      Cast(to.at);
    }

    // invent a barrier and a spell if possible
    public static void Barrier(Game.Mystery on, IList<SuperPower> powers)
    {
      var a = powers.Where(p => p.ability != null).Rnd();
      var b = powers.Where(p => p.gang != null || p.barrier != null).Rnd();

      if (b != null)
      {
        b.Cast(on);
        // The spell comes after the gang so it applies to the gang challenge just installed, not
        // the one that challenge now protects.
        if (b.gang != null && a != null) a.Cast(on);
      }
    }

    // use cleverly: a summon, a spell and a ward
    public static void Task(Game.Mystery on, IList<SuperPower> powers)
    {
      var summon = powers.Where(p => p.gang != null).Rnd();
      var spell = powers.Where(p => p.ability != null).Rnd();
      var ward = powers.Where(p => p.barrier != null).Rnd();

      // Order matters: the summon replaces the challenge, the spell then affects that summoned
      // challenge, and the ward wraps everything last.
      if (summon != null) summon.Cast(on);
      if (spell != null) spell.Cast(on);
      if (ward != null) ward.Cast(on);
    }

    public static List<SuperPower> Powers(string spl, List<SuperPower> powers)
    {
      if (spl != null)
        foreach (TypeElement r in Mythos.Roles(spl))
        {
          // Barrier is tested before gang and ability, and a name matching none is skipped; the
          // list passed in is extended and returned.
          if (r.IsAlsoKind("barrier"))
            powers.Add(new SuperPower { name = r.type, barrier = r });
          else if (r.IsAlsoKind("gang"))
            powers.Add(new SuperPower { name = r.type, gang = r });
          else
          {
            Ability b = Ability.Index.Get(r.type);
            if (b != null) powers.Add(new SuperPower { name = r.type, ability = b });
          }
        }
      return powers;
    }
  }
}
