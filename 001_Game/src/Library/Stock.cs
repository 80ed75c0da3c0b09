/*
 * Creates the game's fixed cast and places at startup. InitLocations makes one Location per word
 * of the "location" template and attaches its picture; InitAvatars builds the player and six
 * heroes in code, collects the heroes into Avatars, lets an optional mods/heroes.txt rename and
 * redescribe them, and finally calls Init on each hero. Player is kept outside Avatars, so loops
 * over Avatars never reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drama;
using Library;
using System.IO;
using Engine;
using System.Drawing;

namespace Library
{
  static class Stock
  {
    public static List<Environment.Avatar> Avatars;
    public static List<Environment.Location> AllLocations;
    public static List<Environment.Location> Locations;

    public static Environment.Avatar Player, Avatar_1, Avatar_2, Avatar_3, Avatar_4, Avatar_5, Avatar_6;

    /// <summary>
    /// Entry 0 matches the player's pen color and entries 1 to 6 match the colors of the heroes
    /// with index 1 to 6, in the same order.
    /// </summary>
    public static List<Color> AvatarColors = new List<Color> { Color.White, Color.Orange, Color.Crimson, Color.PaleTurquoise, Color.CornflowerBlue, Color.Aqua, Color.MediumSlateBlue };

    public static void InitLocations()
    {
      // Each word of the location template variable becomes one Location through the role factory.
      AllLocations = Template.Var("location").Select(v => Mythos.NewLocation(v.word)).ToList();
      Locations = AllLocations.Clone();
      AllLocations.Run(l =>
        {
          // The picture name is the kind's icon detail or the location name with spaces turned
          // into underscores, so "city hall" without an icon loads "city_hall".
          l.picture = Game.Sprites.Bitmap(l.TypeDetail("icon") ?? l.name.Replace(" ", "_"));
        });
    }

    public static void InitAvatars()
    {
      // The player gets only names and two colors; no index, portrait or traits are set.
      Player = new Environment.Avatar
      {
        name = "Phoel V. Craft",
        fullname = "Phoel",
        sname = "Mr Craft",
        pen = Color.White,
        color = Color.FromArgb(32, 32, 32),
      };

      // index ties a hero to AvatarColors, traits and knack are comma-separated words (some traits
      // carry trailing + marks), and idle is built from a space-separated string.
      Avatar_1 = new Environment.Avatar
       {
         index = 1,
         fullname = "Sir Henry Rowlins",
         name = "Sir Henry",
         sname = "Sir Rowlins",
         speed = 0.5f,
         credbonus = 0.2f,
         hoaxbonus = 0.3f,
         color = Color.Orange,
         portrait = 2,
         desc = "Sir Henry Rowlins is a free spirit and a bonvivant, a fighter and a gentleman. He is a wealthy man and only works here for fun. Sir Henry is a charmer and a socialite, but also an expert burglar coming from his jewel-thieving days.",
         traits = "fight,seduce+,charm+,socialite++,rumor,money trail,police records",
         publish_hoax = "I am certainly not writing about this bloody crap.",
         idle = new StringList("cig coffee walk bite flatter"),
         knack = "luck,skill,wits"
       };

      Avatar_2 = new Environment.Avatar
      {
        index = 2,
        fullname = "Adelaide Kensington",
        name = "Adelaide",
        sname = "A. Kensington",
        speed = 0.6f,
        credbonus = 0.1f,
        hoaxbonus = 0.3f,
        magic = 1,
        color = Color.Crimson,
        portrait = 5,
        desc = "Adelaide Kensington is a mysterious woman. She is an expert occultist with many contacts among the rich and the powerful. In addition, she is an excellent detective. ",
        traits = "persuade,charm,deduce,socialite,rumor,false,occultist",
        publish_hoax = "This story is beneath me.",
        idle = new StringList("coffee walk"),
        female = true,
        knack = "skill,intelligence,intuition",
      };

      Avatar_3 = new Environment.Avatar
      {
        index = 3,
        fullname = "Sam Spade",
        name = "Sam",
        sname = "Sam Spade",
        speed = 0.7f,
        credbonus = 0.1f,
        hoaxbonus = 0.2f,
        fight = 6,
        color = Color.PaleTurquoise,
        portrait = 4,
        desc = "Sam Spade is an ex-private Eye, now retired after having seen 'one too many weird creepy things'. He is a fighter but also an excellent burglar, which makes him useful in wealthy places...",
        traits = "fight,seduce,bribe,hunch,break in,rumor,false,money trail,streetwise,follow,photography",
        publish_hoax = "Sure boss whatever you say...",
        no_hoax = false,
        idle = new StringList("cig coffee bite"),
        knack = "wits,hunch,speed"
      };

      Avatar_4 = new Environment.Avatar
      {
        index = 4,
        fullname = "Dr. William Abrams",
        sname = "Dr. Abrams",
        name = "Dr. Abrams",
        speed = 0.4f,
        credbonus = 0,
        hoaxbonus = 0.4f,
        magic = 2,
        color = Color.CornflowerBlue,
        desc = "Dr. William Abrams is a scientist and occultist. He received his doctor's degree at the Miskatonic University. In addition to being erudite, he is also a master of deduction. ",
        traits = "deduce,scientist,false,occultist,spiritualist,photography",
        portrait = 3,
        publish_hoax = "This is complete nonsense I refuse to write about this.",
        idle = new StringList("walk coffee"),
        knack = "skill,intelligence,knowledge"
      };

      Avatar_5 = new Environment.Avatar
      {
        index = 5,
        fullname = "Emily Peterson",
        name = "Emily",
        sname = "E. Peterson",
        speed = 0.8f,
        credbonus = 0.1f,
        hoaxbonus = 0,
        magic = 1,
        color = Color.Aqua,
        will = 6,
        portrait = 0,
        desc = "In addition to being a looker, Emily is as smart as hell and as great a detective as you can find. She is also known for doing things ‘her way’; however, her friends at the police usually help sort things out...",
        traits = "bribe,break in,hunch,seduce,deduce,rumor,money trail,streetwise,police records,follow,photography",
        publish_hoax = "No problem boss.",
        no_hoax = false,
        idle = new StringList("cig coffee walk"),
        female = true,
        knack = "luck,intuition,wits"
      };

      Avatar_6 = new Environment.Avatar
      {
        index = 6,
        fullname = "Dolores Peterson",
        name = "Dolores",
        sname = "Dolores",
        speed = 0.8f,
        credbonus = 0.1f,
        hoaxbonus = 0,
        magic = 1,
        color = Color.MediumSlateBlue,
        pen = Color.Black,
        portrait = 1,
        desc = "Dolores Peterson, Emily's younger half-sister, works as an apprentice journalist and a secretary here. She is charming, beautiful and innocent, and also shows great promise as a spiritualist and true medium.",
        traits = "charm,visions,spiritualist,false",
        publish_hoax = "Yes Mr. Craft as you wish.",
        no_hoax = false,
        idle = new StringList(),
        female = true,
        knack = "faith,courage,sixth sense"
      };

      // This order decides both which four-line block of heroes.txt each hero reads and the
      // position passed to Init.
      Avatars = new List<Environment.Avatar> { Avatar_1, Avatar_2, Avatar_3, Avatar_4, Avatar_5, Avatar_6 };

      try
      {
        // Without the file the built-in names and descriptions stay.
        if (File.Exists("mods/heroes.txt"))
        {
          var lns = File.ReadAllLines("mods/heroes.txt");
          int l = 0;
          // The file needs four lines per hero, 24 for six heroes, or it is ignored as a whole;
          // extra lines go unused. Each block is name, short name, full name, description.
          if (lns.Length >= 4 * Avatars.Count)
          {
            foreach (var a in Avatars)
            {
              string ln = lns[l];
              // Stringer.Mode with '*' decides female from the name line, and the resulting ln
              // becomes the name.
              a.female = Engine.Stringer.Mode(ref ln, '*');
              a.name = ln;
              a.sname = lns[l + 1];
              a.fullname = lns[l + 2];
              a.desc = lns[l + 3];
              l += 4;
            }
          }
        }
      }
      catch { } // for ease of testing, heroes definition is not mandatory...
      // Init receives the list position, 0 to 5, not the index field, which runs 1 to 6.
      int i = 0;
      foreach (var a in Avatars)
      {
        a.Init(i);
        i++;
      }
    }
  }
}
