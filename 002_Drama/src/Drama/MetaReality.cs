using System;
using System.Collections.Generic;

namespace Drama
{
	// The meta reality provides a reality driver which provides access to the alternate reality
	// system and rules. Note that this class can possibly be removed and Reality be implemented directly in
	// RealityDriver instead. Adding/Removing metadata should be added as rows in the relation metarule as well.
	public class MetaReality : Reality {
		public IReality reality;

		// Convert staring r to an IRelation.
		object relation(object r) {
			string rs=r as string;
			if (rs!=null) {
				IRelation ri=rules.Rule(rs);
				if (ri!=null) return ri;
			}
			return r;
		}

		/// <summary>
		/// Named rules are evaluated against this MetaReality, so rule bodies can use other rules.
		/// Anything else falls to the wrapped reality.
		/// </summary>
		public override PrologSolution Related(object a, object b, object r) {
			r = relation (r);
			IRelation ri=r as IRelation;
			if (ri!=null) return ri.Related(this, a,b);

			return reality.Related(a, b, r);
		}

		public override PrologSolution SolveA(object b, object r, Predicate<object> cnd = null) {
			r = relation (r);
			IRelation ri=r as IRelation;
			if (ri!=null) return ri.SolveA(this, b, cnd);

			return reality.SolveA(b, r, cnd);
		}


		public override PrologSolution SolveB(object a, object r, Predicate<object> cnd = null) {
			r = relation (r);
			IRelation ri=r as IRelation;
			if (ri!=null) return ri.SolveB(this, a, cnd);

			return reality.SolveB(a, r, cnd);
		}

		/// <summary>
		/// Relation names are not resolved here, because r is the unknown.
		/// </summary>
		public override PrologSolution SolveR(object a, object b, Predicate<object> cnd = null) {
			// This function is essentially useless but needs to be supported.
			return reality.SolveR(a, b, cnd);
		}

		public override List<object> AllRelations(Predicate<object> filter=null) {
			return reality.AllRelations(filter);
		}

		public override List<object> AllObjects(Predicate<object> filter=null) {
			return reality.AllObjects(filter);
		}

		/// <summary>
		/// Facts are stored under the resolved relation object, so storing by name and by rule
		/// object refer to the same facts.
		/// </summary>
		public override void Relate(object a, object b, object r) {
			reality.Relate(a, b, relation(r));
		}

		public override void Unrelate(object a, object b, object r) {
			reality.Unrelate(a, b, relation(r));
		}

		/// <summary>
		/// Initialised from the static Reality.Rules, so instances share one rule table unless this
		/// field is replaced.
		/// </summary>
		public Rules rules = Reality.Rules;
	}

	// The Rules class contains named relations and builds rules out of them.
	public class Rules {
		Dictionary<string, IRelation> rules = new Dictionary<string, IRelation>();

		PrologRule current;

		public IRelation Rule(string r) {
			return rules.ContainsKey(r)?rules[r]:null;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate name, so each relation or rule name can be
		/// registered once.
		/// </summary>
		public Rules AddRelation(string name, IRelation r) {
			rules.Add(name, r);
			return this;
		}

		public Rules AddRelation(PrologElement r) {
			return AddRelation(r.name, r);
		}

		/// <summary>
		/// Later Or, Const and And calls build this rule until the next NewRule.
		/// </summary>
		public Rules NewRule(string rule) {
			current=new PrologRule();
			rules.Add(rule, current);
			return this;
		}

		/// <summary>
		/// Starts an alternative binding two variable names. Const and And need a prior Or, or they
		/// index -1 and throw.
		/// </summary>
		public Rules Or(string va="a", string vb="b")
		{
			var o = new PrologRule.orrule();
			current.or.Add(o);
			o.vars.Add(va);
			o.vars.Add(vb);
			return this;
		}

		public Rules OrAB(string rule) {
			return Or ("a","b").And (rule,"a","b");
		}

		public Rules OrBA(string rule) {
			return Or ("a","b").And (rule,"b","a");
		}

		public Rules Const(string nam, object val) {
			current.or [current.or.Count - 1].addconst (nam, val);
			return this;
		}

		/// <summary>
		/// An unregistered name is kept as a string, so it can be resolved when the rule runs.
		/// </summary>
		public Rules And(string rule, string va="a", string vb="b") {
			object c = Rule (rule);
			if (c == null)
				c = rule;
			return And (c, va, vb);
		}

		public Rules And(object rule, string va="a", string vb="b") {
			current.or [current.or.Count - 1].addrule (rule, va, vb);
			return this;
		}
	}
}
