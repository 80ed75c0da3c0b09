/*
 * Keeps word pools that are split once into a list and sampled at random. StringLists holds static
 * pools of place-name words, built when that class is first used.
 */
#pragma warning disable 401
#pragma warning disable 109
using System;
using System.Collections.Generic;

namespace Engine
{
	/* A flat string list, split by a separator character in the constructor.
		Get samples a random item, optionally removing it.
	*/
	public class StringList
	{
		/// <summary>
		/// The unsplit string that was passed to the constructor.
		/// </summary>
		public string dump;
		public List<string> list = new List<string>();

		public StringList ()
		{
		}

		/// <summary>
		/// Items are split on spl with no trimming, so doubled separators leave empty items.
		/// </summary>
		public StringList (string init, char spl = ' ')
		{
			Add(init,spl);
			dump = init;
		}

		public void Add (string l, char spl = ' ')
		{
			// A null or empty string adds nothing.
			if (!string.IsNullOrEmpty(l))
				list.AddRange(l.Split(spl));
		}

		public string Get (bool once = false)
		{
			if (list.Count > 0) {
				int i = Rand.Rnd(0,list.Count-1);
				string r = list[i];
				if (once) list.RemoveAt(i);
				return r;
			}
			// An empty pool gives "" instead of throwing.
			return "";
		}
	}

	static class StringLists
	{
		public static StringList Bar = new StringList("Luigi's Joe's Corner Oasis Lounge Cactus Camel Cafe Cantina Tropic",' ');
		public static StringList Restaurant = new StringList("Italian Chinese Thai French Indian Mexican",' ');
		public static StringList Hotel = new StringList("Star Broadway Palace Casino Glitter Glamour Astoria Luxor Emerald",' ');
		public static StringList Tower = new StringList("Crystal Enterprise Skyline Galaxy Diamond Empire",' ');
		/// <summary>
		/// The split is on spaces, so underscores keep multiword entries as one item.
		/// </summary>
		public static StringList Nightclub = new StringList("Late_Night Pinky's Meteor Coctail Dance Tango",' ');
		public static StringList Motel = new StringList("Henrik's Spring Sunset Palmtree Shell_Beach Downtown Hillside",' ');

		public static StringList Reporting = new StringList("reporting here",' ');
	}
}
