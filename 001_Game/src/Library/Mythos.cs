/*
 * Keeps the registry of role kinds in AllKinds and wraps TypeElement lookup and instantiation for
 * them. NewType creates and registers a kind, CompoundTypeElement merges two kinds into one cached
 * under a joined name, and the Roles family turns a description string into concrete kinds that
 * NewRole instantiates through the registered factories. The typed New helpers only cast with as,
 * so they give null when the factory built another class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drama;
using Library;
using Engine;

namespace Library
{
  public static class Mythos
  {
    public static List<TypeElement> AllKinds = new List<TypeElement>();

    public static List<TypeElement> TypeOr(string det, string val)
    {
      return Element.SelectOr<TypeElement>(det, val, AllKinds);
    }

    public static List<TypeElement> Type(string scr)
    {
      return Element.Collect(scr, AllKinds, "kinds");
    }

    public static PermanentElement NewElement(string scr, Element par = null)
    {
      return TypeElement.NewInstance<TypeElement>(scr, TypeElement.Types, par) as PermanentElement;
    }

    public static Role NewRole(string scr, Element par = null)
    {
      return TypeElement.NewInstance(Roles(scr), par) as Role;
    }

    public static Game.TheatrePlot NewStory(string scr, Element par = null)
    {
      return NewRole(scr, par) as Game.TheatrePlot;
    }

    public static Environment.Location NewLocation(string scr, Element par = null)
    {
      return NewRole(scr, par) as Environment.Location;
    }

    public static Role NewItem(string scr, Element par = null)
    {
      return NewRole(scr, par);
    }

    // define a new role type in the game

    public static TypeRole NewType(string type, string kind = null, bool nopub = false)
    {
      // Every new kind joins AllKinds and gets its own name as roletype; unless nopub, its public
      // role is the parent kind's when hidden, else its own name, and non-compound subtypes are
      // exported as the sentence "A x is y.".
      TypeRole t = TypeElement.NewType<TypeRole>(type, kind);
      AllKinds.Add(t);
      t.SetDetail("roletype", type, flag: '*');
      if (!nopub)
        t.SetDetail("public role", t.DetailBool("hidden") ? t.kind.Detail("public role") : t.type, ' ');
      if (kind != null && !t.compound)
        TypeElement.Export("A " + type + " is " + kind + ".");

      return t;
    }

    public static TypeElement CompoundTypeElement(string t1, string t2)
    {
      TypeElement bt = TypeElement.Types[t2];
      // If t2 already is a kind of t1 no compound is needed; otherwise "t1&t2" is built once and
      // later calls reuse it from TypeElement.Types.
      if (bt.IsType(t1)) return bt;

      string t12 = t1 + "&" + t2;
      if (TypeElement.Types.ContainsKey(t12))
        return TypeElement.Types[t12];

      TypeRole ct = NewType(t12, t1);
      string pr = ct.kind.Detail("public role");
      if (pr == null && !bt.DetailBool("hidden"))
        pr = bt.Detail("public role");
      ct.AddKinds(t2, ' ');
      ct.SetDetail("roletype", t1, flag: '*');
      if (pr != null)
        ct.SetDetail("public role", pr, flag: '*');

      // Defining details are filled from t1's parent kinds first, then t2's kinds, only where none
      // is set yet, so t1 wins where both supply one.
      foreach (string k in ct.kind.kinds)
        if (ct.Detail("defining " + k) == null)
          ct.SetDetail("defining " + k, t1, ' ');
      foreach (string k in bt.kinds)
        if (ct.Detail("defining " + k) == null)
          ct.SetDetail("defining " + k, t2, ' ');

      return ct;
    }

    public static TypeElement Story(string s)
    {
      return TypeElement.Types[s];
    }

    public static List<List<string>> StoryMatrix(Plot from, TypeElement to)
    {
      return to.Matrix("kinds", from);
    }

    // return a list of types based on a description

    public static List<TypeElement> Stories(string s, bool abstr = false)
    {
      List<TypeElement> roles = TypeElement.CollectTypes(s);
      if (!abstr) roles = TypeElement.AbstractFilter(roles);
      return roles;
    }

    public static List<TypeElement> RolesPlain(string s)
    {
      return Roles(s, false, false, true);
    }

    public static List<TypeElement> Roles(string s, bool abstr = false, bool comp = false, bool expl = false)
    {
      List<TypeElement> roles = TypeElement.CollectTypes(s);
      if (!abstr) roles = TypeElement.AbstractFilter(roles);
      if (!comp) roles = TypeElement.CompoundFilter(roles);
      if (!expl) roles = ExplicitFilter(s, roles);
      return roles;
    }

    public static List<TypeElement> ExplicitFilter(string s, List<TypeElement> rl)
    {
      List<TypeElement> ok = new List<TypeElement>(rl);
      List<string> flg = s.MakeFlags();
      // Kinds flagged explicit survive only when their own name is among the flags of s; an
      // explicit kind reached only through a broader name in s is dropped.
      ok.RemoveAll(r => r.DetailBool("explicit") && !flg.Contains(r.type));
      return ok;
    }

    // for now, a separate collection...

    public static TypeElement NewEvidenceType(string type, string kind = null)
    {
      TypeElement t = TypeElement.NewType(type, kind);
      AllKinds.Add(t);

      return t;
    }
  }
}
