/*
 * Equality comparers for using sequences and sets as dictionary keys: sequences are equal only
 * with the same elements in the same order, sets with the same members in any order. Both hash by
 * XOR of the element hashes, which ignores order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drama
{
	// This class is convenient for comparing enumerable lists. It should be obvious. 
	public class EnumerableComparer<T> : IEqualityComparer<IEnumerable<T>>  {
		public bool Equals(IEnumerable<T> x, IEnumerable<T> y) {
			return x.SequenceEqual(y);
		}

		public int GetHashCode(IEnumerable<T> obj)
		{
			int r=0;
			foreach (T e in obj) r^=e.GetHashCode();
			return r;
		}
	}

	public class HashSetComparer<T> : IEqualityComparer<HashSet<T>>  {
		public bool Equals(HashSet<T> x, HashSet<T> y) {
			return x.SetEquals(y);
		}

		public int GetHashCode(HashSet<T> obj) {
			int r=0;
			foreach (T e in obj) r^=e.GetHashCode();
			return r;
		}

	}
}
