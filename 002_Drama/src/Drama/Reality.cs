/*
 * Keeps facts as (a, b, r) triples and answers queries over them; in the private matcher a null
 * argument stands for any value. The root store adds a fact only when no matching one exists and
 * removes facts by exact match. Each query builds its PrologSolution from the matching triples,
 * filtered on the slot being solved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drama
{
	// A reality answers which relations hold between objects. The statics are the global ones:
	// the rule table, the root store of facts and the meta reality that applies the rules over it.
	public abstract class Reality : IReality {
		/// <summary>
		/// Meta is built over Root, so Root must be declared first: static field initializers run
		/// in textual order.
		/// </summary>
		public static Rules Rules = new Rules();
		public static RealityRoot Root = new RealityRoot();
		public static MetaReality Meta = new MetaReality { reality = Root };

		public abstract void Relate(object a, object b, object r);
		public abstract void Unrelate(object a, object b, object r);
		public abstract List<object> AllRelations(Predicate<object> filter = null);
		public abstract List<object> AllObjects(Predicate<object> filter = null);
		public abstract PrologSolution Related(object a, object b, object r);
		public abstract PrologSolution SolveA(object b, object r, Predicate<object> cnd = null);
		public abstract PrologSolution SolveB(object a, object r, Predicate<object> cnd = null);
		public abstract PrologSolution SolveR(object a, object b, Predicate<object> cnd = null);
	}

	// The root reality stores each fact as an (a, b, r) triple.
	public class RealityRoot : Reality {
		public List<object[]> facts = new List<object[]>();

		IEnumerable<object[]> Match(object a, object b, object r) {
			// Equals compares strings and boxed numbers by value. Example: with facts (x, y,
			// likes) and (z, y, likes), Match(null, y, likes) yields both.
			return facts.Where(f => (a == null || Equals(f[0], a)) && (b == null || Equals(f[1], b)) && (r == null || Equals(f[2], r)));
		}

		PrologSolution Solution(IEnumerable<object[]> found, int slot, Predicate<object> cnd) {
			var s = new PrologSolution();
			// cnd sees only the value in the solved slot, yet the whole triple is added.
			foreach (var f in found)
				if (cnd == null || cnd(f[slot])) s.Add(this, f[0], f[1], f[2]);
			return s;
		}

		public override void Relate(object a, object b, object r) {
			// Null is a wildcard here too, so Relate with a null slot adds nothing once any fact
			// agrees on the other slots.
			if (!Match(a, b, r).Any()) facts.Add(new object[] { a, b, r });
		}

		public override void Unrelate(object a, object b, object r) {
			// Here null matches only null, and every copy of the triple is removed.
			facts.RemoveAll(f => Equals(f[0], a) && Equals(f[1], b) && Equals(f[2], r));
		}

		public override List<object> AllRelations(Predicate<object> filter = null) {
			return facts.Select(f => f[2]).Distinct().Where(r => filter == null || filter(r)).ToList();
		}

		public override List<object> AllObjects(Predicate<object> filter = null) {
			return facts.SelectMany(f => new[] { f[0], f[1] }).Distinct().Where(o => filter == null || filter(o)).ToList();
		}

		public override PrologSolution Related(object a, object b, object r) {
			return Solution(Match(a, b, r), 2, null);
		}

		public override PrologSolution SolveA(object b, object r, Predicate<object> cnd = null) {
			return Solution(Match(null, b, r), 0, cnd);
		}

		public override PrologSolution SolveB(object a, object r, Predicate<object> cnd = null) {
			return Solution(Match(a, null, r), 1, cnd);
		}

		public override PrologSolution SolveR(object a, object b, Predicate<object> cnd = null) {
			return Solution(Match(a, b, null), 2, cnd);
		}
	}
}
