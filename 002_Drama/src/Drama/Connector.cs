using System;
using System.Collections.Generic;

namespace Drama
{
	/// <summary>
	/// Connector facilitates traversing a network of locations-exits.
	/// It spreads out from a starting location, ordering locations by the summed cost of the exits needed to reach them.
	/// </summary>
	public class Connector<tloc, texit> where tloc : class
	{
		/// parameterize meaning of equality between locations.
		public Func<tloc, tloc, bool> equals;

		/// exits provides a list of possible exits from any location. subclasses will generally tell us in their own form.
		public Exits exits;
		/// facilitate Exits into this shorthand.
		public delegate List<Exit> Exits(tloc loc);

		/// Connector is built with an exits delegate, then run with:
		/// 	c.Path(start) or c.Path(start, finish)
		public Connector(Exits e = null)
		{
			exits = e;
		}

		/// wraps usage of Equals to compare two locations.
		/// handles Equals via lambda if set, or reference equality if not.
		public bool Equals(tloc a, tloc b)
		{
			if (equals != null) return equals(a, b);
			else return a == b;
		}

		/// NewExit is used to build an Exit to build a complete network.
		public static Exit NewExit(tloc f, texit e, tloc t, int c = 1) { return new Exit(f, e, t, c); }
        /// NewList is used with NewExit to form a list of Exits.
		public static List<Exit> NewList() { return new List<Exit>(); }

		/// Returns a list of all locations touched.
		public List<tloc> connected
		{
			get { return new List<tloc>(flood.Keys); }
		}

		/// -----------
		/// --- run ---
		/// -----------
		/// Path floods out from f, recording the cheapest route to each location reached.
		/// If t is given, stops and returns its node once reached; otherwise returns null after the full flood.

		public Dictionary<tloc, PathNode> flood;
		public PathNode Path(tloc f, tloc t = null)
		{
			// Each call starts a fresh flood, so connected and Flood() only ever reflect the most
			// recent Path run.
			flood = (equals != null)
				? new Dictionary<tloc, PathNode>(new locComparer(equals))
				: new Dictionary<tloc, PathNode>();

			var f0 = new PathNode(f);
			flood.Add(f, f0);

			var q = new List<PathNode>();
			q.Add(f0);

			while (q.Count > 0)
			{
				// "Sort the queue so we visit closest from distances."
				q.Sort((x, y) => x.cost - y.cost);

				var b = q[0];
				q.Remove(b);

				// Checking the target when it is dequeued rather than when it is discovered
				// ensures the returned node already has its cheapest cost.
				if (t != null && Equals(b.loc, t))
                {
					return b;
				}

				// -- Examine Each Neighboring Location --
				var el = exits(b.loc);
				foreach (var px in el)
				{
					// For example, a node at cost 3 reached through an exit of cost 2 gives a
					// candidate cost of 5.
					var w = b.cost + px.cost; // distance
					PathNode wp;
					// if visited, min cost to local, change source of found
					// if not visited, create entry to visited
					if (flood.TryGetValue(px.to, out wp))
					{
						// A node that has already been dequeued can still be lowered here, but its
						// neighbours are not revisited. The result only stays exact while costs
						// are non-negative.
						if (wp.cost > w)
						{
							wp.cost = w;
							wp.from = b;
							wp.exit = px.exit;
						}
					}
					else
					{
						wp = new PathNode(px.to);
						wp.cost = w; // distance
						wp.from = b; // source
						wp.exit = px.exit; // via
						// When the equals delegate is set, keys are compared through it, so two
						// locations that the delegate treats as equal share one entry.
						flood.Add(px.to, wp);
						q.Add(wp);
					}
				}
			}
			// A null return means either that t was never reached or that no target was given.
			return null;
		}

		/// Gets entire flooded result in path cost order.
		public SortedSet<PathNode> Flood()
		{
			// The comparer never returns 0, so nodes with equal cost all stay in the set, with
			// ties in arbitrary order.
			var ret = new SortedSet<PathNode>(new comparer());
			foreach (var v in flood.Values)
				ret.Add(v);
			return ret;
		}
		/// any == 0 means Add does not happen as a dupe, so equal costs never compare as 0.
		private class comparer : IComparer<PathNode>
		{
			public int Compare(PathNode a, PathNode b)
			{
				var z = a.cost - b.cost;
				// Because of this, Compare(a, a) also returns 1. Remove and Contains on such a set
				// cannot find a node.
				return (z != 0) ? z : 1;
			}
		}

		/// compares dictionary keys through the equals delegate; the hash is constant since the delegate gives none.
		private class locComparer : IEqualityComparer<tloc>
		{
			private readonly Func<tloc, tloc, bool> eq;
			public locComparer(Func<tloc, tloc, bool> e) { eq = e; }
			public bool Equals(tloc a, tloc b) { return eq(a, b); }
			public int GetHashCode(tloc l) { return 0; }
		}

		/// <summary>
		/// from links back toward the start node, which has a null from and cost 0. Follow from to
		/// read the route in reverse.
		/// </summary>
		public class PathNode
		{
			public tloc loc;
			public PathNode from;
			public texit exit;
			public int cost;

			public PathNode(tloc l)
			{
				loc = l;
			}

			public override string ToString()
			{
				return cost + ": " + ((from == null) ? "@" : from.loc.ToString()) + " (" + exit + ") " + loc;
			}
		}

		public class Exit
		{
			public tloc from;
			public tloc to;
			/// short string with data and no spaces recommended.
			/// or an object, whatever supports your Exits enumerator.
			public texit exit;
			/// cost of taking this exit, default 1.
			public int cost;

			public Exit(tloc f, texit e, tloc t, int c = 1)
			{
				from = f; to = t; exit = e; cost = c;
			}
		}
	}
}
