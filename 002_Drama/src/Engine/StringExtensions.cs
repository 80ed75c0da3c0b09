using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine {
	public static class StringExtensions {
		//Make stats from a string
		public static Dictionary<string, obj> MakeStats<obj>( this string str, Func<string, obj> fnc, char sep = ',' ) {
			Dictionary<string, obj> ret = new Dictionary<string, obj>();
			var flg = str.MakeFlags( sep );
			// Flags are read as key,value pairs. A trailing odd flag is dropped, e.g. "str,3,dex"
			// gives only {str:3}.
			for( int i = flg.Count() / 2, j = 0; j < i; ++j )
				ret.Set( flg[j * 2], fnc( flg[j * 2 + 1] ) );
			return ret;
		}
		public static Dictionary<string, int> MakeIntStats( this string str, char sep = ',' ) {
			return str.MakeStats( s => s.ToInt(), sep );
		}
		//Make a list of flags from a string
		public static List<string> MakeFlags( this string str, char sep = ',' ) {
			return Stringer.MakeFlags( str, sep );
		}
		//Pick a flag randomly
		public static string RndFlag( this string str, char sep = ',' ) {
			return (str.MakeFlags( sep )).Rnd();
		}
		//Capitalize first letter of a string
		public static string Capitalize( this string str ) {
			return Stringer.Capitalize( str );
		}

		//Surround with a string, quote
		public static string Brace( this string str, string b ) {
			return b + str + b;
		}
		public static string Quote( this string str ) {
			return str.Brace( "\"" );
		}

		//Capitalize every word of a string
		public static string CapitalizeAll( this string str ) {
			return Stringer.CapitalizeAll( str );
		}

		//Search in a list
		public static bool IsContainedIn( this string str, List<string> flg, char sep = ',' ) {
			return flg != null && flg.Contains( str );
		}
		//Search in a list seperated by ,
		public static bool IsContainedIn( this string str, string flg, char sep = ',' ) {
			// flg is split on sep every call; the List overload ignores sep entirely.
			return (from s in flg.MakeFlags( sep ) where str == s select s).Count() > 0;
		}

		//Get an integer value
		public static int ToInt( this string str, int def = 0 ) {
			int o = def;
			if( str.TryInt( ref o ) )
				return o;
			return def;
		}
		public static double ToDouble( this string str, double def = 0 ) {
			double o = def;
			if( str.TryDouble( ref o ) )
				return o;
			return def;
		}
		public static DateTime ToTime( this string str, DateTime def ) {
			DateTime o = def;
			if( str.TryTime( ref o ) )
				return o;
			return def;
		}
		/// <summary>
		/// def is written only on success, so a failed parse leaves the caller's value unchanged.
		/// Any conversion exception counts as failure.
		/// </summary>
		public static bool TryInt( this string str, ref int def ) {
			if( String.IsNullOrEmpty( str ) )
				return false;
			try {
				// Convert uses the current culture, so a string like "1,5" parses differently from
				// one machine locale to another.
				def = Convert.ToInt32( str );
			} catch {
				return false;
			}
			return true;
		}
		public static bool TryDouble( this string str, ref double def ) {
			if( String.IsNullOrEmpty( str ) )
				return false;
			try {
				def = Convert.ToDouble( str );
			} catch {
				return false;
			}
			return true;
		}
		public static bool TryTime( this string str, ref DateTime def ) {
			if( String.IsNullOrEmpty( str ) )
				return false;
			try {
				def = Convert.ToDateTime( str );
			} catch {
				return false;
			}
			return true;
		}

		//Split a string
		public static string[] Splitter( this string self, char spl ) {
			return Stringer.Split( self, spl );
		}
		//Part of the string left of the separator
		public static string LeftOf( this string self, char spl ) {
			return Stringer.LeftOf( self, spl );
		}

		//Break text into many lines if it is too long. breaks at the word after max letters, or on a # char.
		public static List<string> LineBreak( this string txt, int max ) {
			var l = new List<string>();
			while( txt.Length > 0 ) {
				string s = txt.Substring( 0, Math.Min( max, txt.Length ) );
				// A '#' inside the first max characters forces a break there and is consumed, so
				// "ab#cd" with max 10 gives "ab","cd".
				int q = s.IndexOf( '#' );
				if( q >= 0 ) {
					s = s.Substring( 0, q );
					txt = txt.Substring( q + 1 );
				} else if( s.Length == max ) {
					q = s.LastIndexOf( ' ' );
					// Without a space after position 0 the word is cut hard at max. q is then one
					// before the cut point, so the character after the cut survives into the next line.
					if( q > 0 ) {
						s = s.Substring( 0, q );
					} else
						q = Math.Max( s.Length - 1, 0 );
					// Skipping q + 1 drops the space the line broke on, or resumes right at the cut
					// when the cut was hard; Math.Min keeps it within the text.
					txt = txt.Substring( Math.Min( q + 1, txt.Length ) );
				} else
					txt = "";
				l.Add( s );
			}
			return l;
		}

		//Break next line
		public static string NextLineBreak( this string txt, int max, out string rem ) {
			string s = txt.Substring( 0, Math.Min( max, txt.Length ) );
			int q = s.IndexOf( '#' );
			if( q >= 0 ) {
				s = s.Substring( 0, q );
				rem = txt.Substring( q + 1 );
			} else if( s.Length == max ) {
				q = s.LastIndexOf( ' ' );
				if( q > 0 ) {
					s = s.Substring( 0, q );
				} else
					q = Math.Max( s.Length - 1, 0 );
				rem = txt.Substring( Math.Min( q + 1, txt.Length ) );
			} else
				rem = "";
			return s;
		}
	}
}
