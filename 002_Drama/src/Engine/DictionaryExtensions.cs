using System.Collections.Generic;

namespace Engine {
	public static class DictionaryExtensions {
		//Get a value safely
		public static O GetSafe<T, O>( this Dictionary<T, O> self, T ndx ) where T : class {
			// A null key would throw inside TryGetValue, so it is turned into the default value
			// here.
			return ndx != null ? self.Get( ndx ) : default( O );
		}

		//Get a value
		public static O Get<T, O>( this Dictionary<T, O> self, T ndx ) {
			O obj;
			if( self.TryGetValue( ndx, out obj ) )
				return obj;
			return default( O );
		}

		//Get or make a value
		public static O Set<T, O>( this Dictionary<T, O> self, T ndx ) where O : new() {
			O obj;
			if( !self.TryGetValue( ndx, out obj ) ) {
				obj = new O();
				self.Add( ndx, obj );
			}
			return obj;
		}

		//Set or add a value
		public static O Set<T, O>( this Dictionary<T, O> self, T ndx, O val ) {
			if( self.ContainsKey( ndx ) )
				self[ndx] = val;
			else
				self.Add( ndx, val );
			return val;
		}

		//Add to a set of statistics, return new value
		public static int Gain<T>( this Dictionary<T, int> self, T ndx, int val ) {
			// A missing key counts as 0, so the first Gain just stores val.
			val += self.Get( ndx );
			self.Set( ndx, val );
			return val;
		}
	}
}
