/*
 * Holds the word pools for naming new persons: male and female first names and surnames, each
 * built from one space-separated string.
 */
using Engine;

namespace Drama
{
	/* The first names and surnames that new persons are given. */
	public static class Names
	{
		/// <summary>
		/// The names are lowercase as written here, 21 in each first-name list.
		/// </summary>
		public static StringList Male = new StringList("arthur bernard charles david edward frank george harold henry jack james john joseph louis oliver peter robert samuel thomas walter william",' ');
		public static StringList Female = new StringList("agnes alice anna clara dorothy edith elsie emma florence grace helen irene lillian lucy mabel margaret martha mary nora ruth sarah",' ');
		public static StringList Surname = new StringList("adams baker brooks carter clark cole davis ellis evans fisher foster grant hall harris hayes hughes king lewis marsh mason miller morgan parker price reed shaw stone turner walker ward webb wells young",' ');
	}
}
