/*
 * Sets up the scripted element system in a fixed order: the global lexicon, the built-in base
 * kinds through Mythos.NewType, then the kind, place, detail and pattern resources plus any mod
 * files, compiled against the lexicon. Only after that are factories registered, so story, role,
 * location and person kinds are instantiated as the game's own classes.
 */
using System;

using Drama;
using Engine;

namespace Library
{
  public class StoryConstructor : Element
  {
   
  }

  public static class Factories
  {
    
    // initialize the element system
    public static void Init()
    {
      Global.InitLexicon();

      // set up kinds of scripted elements
      Mythos.NewType("noun");
      Mythos.NewType("verb");
      Mythos.NewType("adnoun");
      Mythos.NewType("adverb");
      Mythos.NewType("divinity");
      // role and prop get no public role detail (nopub), and prop is declared as a kind of role.
      Mythos.NewType("role", nopub: true).Abstract().Defining().SetDetail("aname", "something");
      Mythos.NewType("prop", "role", nopub: true).Defining();
      Mythos.NewType("story").Abstract().SetDetailObj("keys", 2);
      Mythos.NewType("atomic").Abstract();

      Parser parser = new Parser();
      parser.ParseResource("kinds");
      parser.ParseResource("places");
      parser.ParseResource("details");
      parser.ParseResource("patterns");
      parser.ParseFiles("mods");
      parser.Compile(Global.Lexicon);

      InitFactories();
      InitVerifiers();
    }

    public static void InitFactories()
    {
      TypeElement.SetFactory("story", delegate(TypeElement typ, Element par)
        {
          // A TheatrePlot parent is copied through the copy constructor, otherwise a fresh plot is
          // made; either way the type name is stored as its type detail.
          Element story =
            par is Game.TheatrePlot ?
              new Game.TheatrePlot(par as Game.TheatrePlot)
            : new Game.TheatrePlot();
          story.SetDetail("type", typ.type, ' ');
          return story;          
        });
      
      TypeElement.SetFactory("role", delegate(TypeElement typ, Element par)
        {
          return
              par is Role ?
                new Role(par as Role, true)
              : new Role('n', typ.Detail("roletype"));
        });

      TypeElement.SetFactory("location", delegate(TypeElement typ, Element par)
      {
        // Only a Role parent is copied; otherwise a new Location is built from the kind's roletype
        // detail.
        if (par is Role)
          return new Role(par as Role, true);
        else
          return new Environment.Location(typ.Detail("roletype"));
      });

      TypeElement.SetFactory("person", delegate(TypeElement typ, Element par)
      {
        return
          par is Person ?
            new Person(par as Person, true)
          : new Person();
      });
    }

    public static void InitVerifiers()
    {
    }
  }
}
