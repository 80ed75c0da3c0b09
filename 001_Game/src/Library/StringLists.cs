/*
 * Holds fixed pools of name words for places and one bit of text, each StringList built from a
 * single space-separated string; entries written with an underscore stay one word.
 */
using Game;
using Engine;
using Environment;
using Drama;
using Library;

namespace Library
{
  // special-effect name-lists

  static class StringLists
  {
    public static StringList Bar = new StringList("Luigi's Joe's Corner Oasis Lounge Cactus Camel Cafe Cantina Tropic");
    public static StringList Restaurant = new StringList("Italian Chinese Thai French Indian Mexican");
    public static StringList Hotel = new StringList("Star Broadway Palace Casino Glitter Glamour Astoria Luxor Emerald");
    public static StringList Tower = new StringList("Crystal Enterprise Skyline Galaxy Diamond Empire");
    public static StringList Nightclub = new StringList("Late_Night Pinky's Meteor Coctail Dance Tango");
    public static StringList Motel = new StringList("Henrik's Spring Sunset Palmtree Shell_Beach Downtown Hillside");
    public static StringList Reporting = new StringList("reporting here");
  }
}
