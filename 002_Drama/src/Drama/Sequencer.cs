using System.Collections.Generic;

namespace Drama
{
	// Sequencer allows for the one-time checking of sequences of variables. If a sequence is encountered the second time it's not
	// checked for coherency, therefore boosting performance and making the event processing more efficient.
	public class Sequencer<O> where O : class {
		// HashSets are unorderd based, so even if [0, 1, 2] comes through after [1, 0, 2] they will be considered equal.
		// Note that the set is based on a type T so it also cobtains the type conversion undercurrent needed for the hash function.
		Dictionary<HashSet<O>, Sequence> sets = new Dictionary<HashSet<O>, Sequence>(new HashSetComparer<O>());

		// Lists are checked too. Arrays are a problem because they are not hashable. Enumerables are fine however.
		Dictionary<IEnumerable<O>, Sequence> lists = new Dictionary<IEnumerable<O>, Sequence>(new EnumerableComparer<O>());

		// A simple way to obtain a sequence id used later by a Reality solver.
		public Sequence Get(int id) {
			// Ids are indexes into sequences, assigned in creation order, so any id returned by
			// Set is valid here.
			return sequences[id];
		}

		List<Sequence> sequences = new List<Sequence>();

		// Sequences are a linked list of sets of O. The sequence id can be embedded in the a Prolog rule to allow for
		// caching. If the pointer is followed the cache will be checked.
		public class Sequence : IMeta
		{
			public HashSet<O> set;
			public Sequence parseq;
			public List<O> list;

			public int id_seq;

			public string id { get { return "(" + id_seq + ")"; } }

			public INode node { get {return null; } }
			public IMeta parent { get {return null; } }
			public IMeta metaroot { get { return this; } }

			public IList<string> flags { get { return new List<string>(); } }
			public string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ') {
				return ToString();
			}
		}

		// This function should sets a sequence. It will return the sequence id of the newly created sequence.
		// Other parts of the code setting similar sequences should be able to resolve it by variations of the sequence.
		public int Set(IEnumerable<O> org) {
			Sequence p=null;
			List<O> l = new List<O>();

			foreach (O v in org) {
				if (v is IEnumerable<O>) {
					l.Add(Get(Set(v as IEnumerable<O>)) as O);
				} else {
					l.Add(v);
				}
			}

			// If we already have the linked list of sets, we have found the sequence id. This is preferable to the
			// last clause creating a new sequence since this way we don't waste memory.
			if (lists.TryGetValue(l, out p)) {
				return p.id_seq;
			}

			// First filter back up nodes
			p=new Sequence() { id_seq = sequences.Count };
			p.list=l;
			p.set=new HashSet<O>(l);
			sequences.Add(p);
			lists.Add(p.list, p);

			// Check the set to see if it contains new information.
			Sequence up = null;
			// A later ordering of an already seen set links to the stored entry and drops its own
			// set. The entry stored for a new set is the sequence that introduced it, so later
			// permutations link to it through parseq.
			if (sets.TryGetValue(p.set, out up)) {
				p.parseq = up;
				p.set=null;
			} else {
				sets.Add(p.set, p);
			}

			return p.id_seq;
		}
	}

}
