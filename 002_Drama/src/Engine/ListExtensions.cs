using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine {
	public static class ListExtensions {
		//Trouver un indice safe
		public static bool ValidIndex<obj>( this IList<obj> self, int ndx ) {
			return ndx >= 0 && ndx < self.Count;
		}

		//Filtre les éléments nuls
		public static IEnumerable<obj> NotNull<obj>( this IEnumerable<obj> self ) where obj : class {
			return self.Where( t => t != null );
		}

		//Somme d'une liste.
		public static int SafeSum<obj>( this IList<obj> self, Func<obj, int> act ) {
			// Null and empty both give 0 rather than throwing.
			if( self == null || !self.Any() )
				return 0;

			return self.Sum( act );
		}

		//Récupère un item de liste en toute sécurité.
		public static obj SafeGet<obj>( this IList<obj> self, int ndx ) {
			// The null check runs after ndx < 0, so a negative index returns the default even when
			// self is null.
			if( ndx < 0 || self == null || ndx >= self.Count )
				return default( obj );

			return self[ndx];
		}

		//Concatène deux listes
		public static List<obj> SafeConcat<obj>( this IEnumerable<obj> self, IEnumerable<obj> oth ) {
			var ret = new List<obj>();
			if( self != null )
				ret.AddRange( self );
			if( oth != null )
				ret.AddRange( oth );

			return ret;
		}

		//Gather: from a list, build a dictionary of each.
		public static Dictionary<key, val> Compendium<key, val>( this IEnumerable<key> self, Func<key, val> act ) {
			Dictionary<key, val> res = new Dictionary<key, val>();
			// Set overwrites, so a duplicate key keeps the value from its last occurrence instead
			// of throwing.
			self.Run( k => res.Set( k, act( k ) ) );
			return res;
		}

		//Accumulate: for each, gather into self.
		public static List<val> Gather<key, val>( this IEnumerable<key> self, Func<key, IEnumerable<val>> act ) {
			List<val> res = new List<val>();
			self.Run( k => { var t = act( k ); if( t != null ) res.AddRange( t ); } );
			return res;
		}

		//Every element of the array is true.
		public static bool Yes<obj>( this IEnumerable<obj> self, Func<obj, bool> tst ) {
			// An empty or null sequence gives false here, unlike Enumerable.All, which gives true
			// for an empty one.
			return self != null && self.Any() && self.All( tst );
		}

		//Every element of the array is false.
		public static bool Not<obj>( this IEnumerable<obj> self, Func<obj, bool> tst ) {
			// An empty or null sequence also gives false here, so Yes and Not can both be false
			// for the same input.
			return self != null && self.Any() && !self.Any( tst );
		}

		//Perform an action for each element
		public static void Run<obj>( this IEnumerable<obj> self, Action<obj> act ) {
			if( self == null )
				return;
			foreach( var o in self )
				act( o );
		}

		//Perform an action for at most maxcnt elements
		public static void RunLim<obj>( this IEnumerable<obj> self, Action<obj> act, int maxcnt ) {
			if( self == null )
				return;
			foreach( var o in self ) {
				// maxcnt is decremented before the check, so exactly maxcnt elements run; zero or
				// a negative count runs none.
				--maxcnt; if( maxcnt < 0 )
					return;
				act( o );
			}
		}
		//Perform an action for each element
		public static void Run<obj>( this IEnumerable<obj> self, Action<obj, int> act ) {
			if( self == null )
				return;
			int cnt = 0;
			foreach( var o in self ) {
				act( o, cnt ); ++cnt;
			}
		}

		//Perform an action for at most maxcnt elements
		public static void RunLim<obj>( this IEnumerable<obj> self, Action<obj, int> act, int maxcnt ) {
			if( self == null )
				return;
			int cnt = 0;
			foreach( var o in self ) {
				// Same count rule as the single-argument RunLim; the index passed to act counts
				// only the elements that actually ran.
				--maxcnt; if( maxcnt < 0 )
					return;
				act( o, cnt ); ++cnt;
			}
		}

		//Get a random element from the array
		public static obj Rnd<obj>( this IEnumerable<obj> self ) where obj : class {
			// The input is copied into a List first, so any IEnumerable can be picked from, and it
			// is enumerated only once.
			return self != null ? (new List<obj>( self )).RndSafe() : null;
		}

		//Clone array
		public static List<obj> Clone<obj>( this IList<obj> self ) {
			return new List<obj>( self );
		}

		//Get an array copy, shuffled.
		public static List<obj> Shuffle<obj>( this IEnumerable<obj> self ) {
			var oth = self.ToList();
			// Asking RndCount for every element yields a shuffled copy of the whole list; the
			// source is left untouched.
			return oth.RndCount( oth.Count() );
		}

		//Add an object to a list
		public static IList<obj> SetAdd<obj>( this IList<obj> l, obj o ) {
			// Contains makes this O(n) per add, so a bulk SetAdd is quadratic on long lists.
			if( !(l).Contains( o ) )
				(l).Add( o );
			return l;
		}

		//Add a list of objects
		public static IList<obj> SetAdd<obj>( this IList<obj> l, IEnumerable<obj> ol ) {
			if( ol != null )
				foreach( var o in ol )
					if( !(l).Contains( o ) )
						(l).Add( o );
			return l;
		}

		//Convert array into textual list.
		public static string ToListingAnd( this IList<string> col ) {
			return col.ToListing( ", ", " and " );
		}
		public static string ToListingAnd( this IEnumerable<string> col ) {
			return col.ToListing( ", ", " and " );
		}
		public static string ToListingAnd<obj>( this IEnumerable<obj> col ) {
			return col.ToListing( ", ", " and " );
		}
		public static string ToListing( this IList<string> col, string comma = ",", string and = "," ) {
			// One element is returned bare. An empty list gives "", and two elements get only the
			// "and" separator, e.g. ["a","b"] gives "a and b".
			if( col.Count == 1 )
				return col[0];

			string ret = "";
			for( int i = 0; i < col.Count; ++i ) {
				// The last element always takes the "and" separator instead of the comma, so
				// ["a","b","c"] with the defaults of ToListingAnd gives "a, b and c".
				if( i == col.Count - 1 )
					ret += and;
				else if( i > 0 )
					ret += comma;
				ret += col[i];
			}
			return ret;
		}
		public static string ToListing( this IEnumerable<string> col, string comma = ",", string and = "," ) {
			return col.ToList().ToListing( comma, and );
		}
		public static string ToListing<obj>( this IEnumerable<obj> col, string comma = ",", string and = "," ) {
			List<string> f = new List<string>();
			foreach( obj o in col ) {
				// A null element throws here, because ToString is called on it directly; only a
				// null string result is skipped.
				var s = o.ToString();
				if( s != null )
					f.Add( s );
			}
			return f.ToListing( comma, and );
		}

		//Same flags regardless of order
		public static bool TestFlagsAny( this IList<string> l, IList<string> f ) {
			return Stringer.TestFlagsAny( l, f );
		}

		//Same flags regardless of order
		public static bool TestFlagsAny( this IList<string> l, string f, char sep = ',' ) {
			return Stringer.TestFlagsAny( l, f, sep );
		}

		//Same flags regardless of order
		public static bool TestFlagsAll( this IList<string> l, IList<string> f ) {
			return Stringer.TestFlagsAll( l, f );
		}

		//Same flags regardless of order
		public static bool TestFlagsAll( this IList<string> l, string f, char sep = ',' ) {
			return Stringer.TestFlagsAll( l, f, sep );
		}

		//Find the element that produces the minimum.
		public static obj FindMin<obj>( this IList<obj> l, Func<obj, int> eval, out int lim ) where obj : class {
			lim = 0;
			// The early return matters because FindMinIndex gives -1 on an empty list, and
			// indexing with it would throw.
			if( !l.Any() )
				return null;
			return l[l.FindMinIndex( eval, out lim )];
		}
		public static obj FindMax<obj>( this IList<obj> l, Func<obj, int> eval, out int lim ) where obj : class {
			lim = 0;
			if( !l.Any() )
				return null;
			return l[l.FindMaxIndex( eval, out lim )];
		}
		public static obj FindMin<obj>( this IList<obj> l, Func<obj, int> eval ) where obj : class {
			int lim;
			return l.FindMin( eval, out lim );
		}
		public static obj FindMax<obj>( this IList<obj> l, Func<obj, int> eval ) where obj : class {
			int lim;
			return l.FindMax( eval, out lim );
		}

		//Return the index of the minimum value from an evaluator
		public static int FindMinIndex<obj>( this IEnumerable<obj> l, Func<obj, int> eval, out int lim ) {
			int ret = -1; lim = 0; int ndx = 0;
			foreach( var o in l ) {
				int val = eval( o );
				// The ret == -1 test takes the first element whatever its value, so ties keep the
				// earliest index. An empty sequence returns -1 and leaves lim at 0.
				if( ret == -1 || val < lim ) {
					lim = val; ret = ndx;
				}
				++ndx;
			}
			return ret;
		}
		public static int FindMaxIndex<obj>( this IEnumerable<obj> l, Func<obj, int> eval, out int lim ) {
			int ret = -1; lim = 0; int ndx = 0;
			foreach( var o in l ) {
				int val = eval( o );
				if( ret == -1 || val > lim ) {
					lim = val; ret = ndx;
				}
				++ndx;
			}
			return ret;
		}
		public static int GetMin<obj>( this IEnumerable<obj> l, Func<obj, int> eval ) {
			int lim;
			l.FindMinIndex( eval, out lim );
			// On an empty sequence this returns 0, not a sentinel, so a caller can't tell it from
			// a real minimum of 0.
			return lim;
		}
		public static int GetMax<obj>( this IEnumerable<obj> l, Func<obj, int> eval ) {
			int lim;
			l.FindMaxIndex( eval, out lim );
			return lim;
		}
	}
}
