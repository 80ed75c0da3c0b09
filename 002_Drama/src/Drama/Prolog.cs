/*
 * Evaluates rule-based relations between objects within a reality frame. A PrologRule is a set of
 * alternative orrules. Each orrule is a conjunction of and-clauses over numbered variable slots.
 * expand grows a list of candidate binding rows by passing them clause by clause to Prolog.Expand,
 * which asks the frame to test or solve each relation. Answers travel as PrologSolution lists of
 * (frame, A, B, relation) entries, where an empty list means false. The static Prolog helpers
 * forward to a frame and fall back to Global.Meta.
 */
using System;
using System.Collections.Generic;
using Engine;

namespace Drama
{	public class PrologSolution
	{	
		public class Relation {public IReality Frame; public object A, B, R;
				public Relation(IReality fr, object a, object b, object r)
					{Frame=fr; A=a; B=b; R=r;}}

		private readonly List<Relation> list = new List<Relation>();
		public IEnumerable<Relation>	AsList { get {return list;} }
		/// <summary>
		/// A solution counts as true when it holds at least one relation.
		/// </summary>
		public bool						True { get {return list.Count>0;} }
		public int						Count { get {return list.Count;} }
										
		public Relation					First {get {return True ? list[0] : null;} }

		public PrologSolution(){}
		public PrologSolution (IReality fr, object a, object b, object r) 
			{ Add(fr, a, b, r); }
		
		public PrologSolution Add(IReality fr, object a, object b, object r)
			{ list.Add(new Relation(fr,a,b,r));
				return this; }
		
		public PrologSolution Add(PrologSolution s)
			{ list.AddRange(s.list);
				return this; }
			
		public PrologSolution Remove(object a, object b, object r)
			{ list.RemoveAll(s => s.A==a && s.B==b && s.R==r);
				return this; }
	}
	
	public class PrologElement : PermanentElement, IRelation
	{
		
		public PrologElement ():base()
		{ }
		
		public PrologElement(PrologElement kind, bool det = true):base(kind, det)
		{ }
		
		public virtual PrologSolution Related (IReality frm, object a, object b)
			{ return new PrologSolution();}
		
		public virtual PrologSolution	SolveA(IReality frm, object b, System.Predicate<object> cnd = null)
		{ if (frm != null)
			{ var r = new PrologSolution();
				// Brute force: every object the frame lists, filtered by cnd, is tested as A
				// against the fixed b. A null frame yields null, which Prolog.Expand treats as
				// unresolved.
				foreach (var obj in frm.AllObjects(cnd))
					r.Add(Related(frm, obj, b));
				return r; }
		  return null; }
		
		public virtual PrologSolution	SolveB(IReality frm, object a, System.Predicate<object> cnd = null)
		{ if (frm != null)
			{ var r = new PrologSolution();
				foreach (var obj in frm.AllObjects(cnd))
					r.Add(Related(frm, a, obj));
				return r; }
		  return null; }
	}
	
	public class PrologRule : PrologElement
	{	public List<orrule>	or = new List<orrule>();

		public override PrologSolution	SolveA(IReality frm, object b, System.Predicate<object> cnd = null)
		{ var r = new PrologSolution();
			foreach (var o in or)
					foreach (var c in o.expand(frm, Prolog.Unknown, b))
						if (Meta.MetaExtensions.Is(c[0], cnd)) r.Add(frm, c[0], b, this);
			return r; }
		
		public override PrologSolution	SolveB(IReality frm, object a, System.Predicate<object> cnd = null)
		{ var r = new PrologSolution();
			foreach (var o in or)	
					foreach (var c in o.expand(frm, a, Prolog.Unknown))
						if (Meta.MetaExtensions.Is(c[1], cnd)) r.Add(frm, a, c[1], this);
			return r; }

		public override PrologSolution Related (IReality frm, object a, object b)
			{ foreach (var o in or)
				if (o.related(frm, a, b)) return new PrologSolution(frm, a, b, this);
				return new PrologSolution();}
	
		/// <summary>
		/// One clause of a conjunction: the row slots of its two variables, the relation to check,
		/// and whether that relation must not hold.
		/// </summary>
		public struct andrule { public int vara; public int varb;public object r; public bool not; }
	
		public class orrule
		{	
			public List<string>		vars = new List<string>();
			public List<andrule>	and = new List<andrule>();
			/// <summary>
			/// Named constants, created on the first addconst call. Each one is also listed in vars
			/// so that it gets a slot.
			/// </summary>
			public Dictionary<string,object>	consts;

			private object mapvar (string v)
				{ if (consts != null && consts.ContainsKey(v))
						return consts[v];
					return Prolog.Unknown; }
		
			/// <summary>
			/// Builds the starting row: constants in their slots, Unknown elsewhere, then the
			/// rule's arguments in slots 0 and 1. vars therefore needs at least two entries, and
			/// the first two name A and B.
			/// </summary>
			private object[] fline (object a, object b)
				{ object[] r = new object[vars.Count];
					for (int i=0; i<vars.Count; i++)
						r[i] = mapvar(vars[i]);
					r[0] = a;
					r[1] = b;
					return r; }
			#region Rule matching

				public List<object[]> expand(IReality frm, object a, object b)
				{
				var l = new List<object[]>() { fline(a,b) };
				
				// c[d] marks clause d as fully applied. A clause that could not be applied because
				// its variables were still unbound stays false and is retried in later passes.
				var c = new bool[and.Count];
				int i=0;
				// Each pass applies every pending clause in order, and i counts the clauses
				// finished in that pass; passes repeat until one finishes none. Example with A
				// known, B unknown and clauses (Z,B) then (A,Z): in pass one, (Z,B) has both slots
				// unbound and is deferred, while (A,Z) solves Z and finishes. In pass two, (Z,B)
				// now solves B. Pass three finishes nothing and the loop stops.
				do	{ i=0;int d=0;
					foreach (var f in and)
					{
					if (!c[d])
					{
						l = Prolog.Expand(frm, l, f.vara, f.varb, f.r, out c[d], f.not);
						// No binding survived, so this conjunction fails and the rest of the pass
						// is skipped.
						if (l.Count == 0)
							break;
						if (c[d]) i++;
					}
					d++;
					} }
				while (i != 0);
				return l; }
				
				public bool related(IReality frm, object a, object b)
				{
					return expand(frm, a, b).Count > 0;
				}
				
			#endregion
			
				public	void	addconst (string nam, object val)
				{ if (consts == null) 
						 consts	= new Dictionary<string,object> ();
					// Dictionary.Add throws if the same name is added as a constant twice.
					consts.Add(nam, val);
					vars.Add(nam);	}
				
				public	void	addrule	(object rule, string va, string vb)
				{ var n = new andrule();
					// Variables get slots in order of first appearance. For example,
					// addrule(r,"A","B") then addrule(s,"B","C") gives A=0, B=1, C=2.
					int a=vars.IndexOf(va), b=vars.IndexOf(vb);
					if (a < 0)
						{a = vars.Count; vars.Add(va);}
					if (b < 0)
						{b=vars.Count; vars.Add(vb);}
					n.vara=a; n.varb=b;
					n.r = rule;
					and.Add(n);
				}

		}
	}
	
	public class PrologIsDetail : PrologElement
	{	public PrologIsDetail(string n = "is")
			{ name = n; }
			
			public override PrologSolution Related (IReality frm, object a, object b)
				{ 
					var e = a as Element;
					var t = b as string;
					var r = new PrologSolution ();
					// True when the element's Test of the string under this relation's name
					// succeeds. A non-Element a or a non-string b gives an empty solution.
					if (e != null && t != null && e.Test (t, this.name))
						r.Add (frm, a, b, this);
					return r;}
			
			public override PrologSolution SolveB (IReality frm, object a, System.Predicate<object> cnd)
			{ var e = a as Element;
				var r = new PrologSolution ();
				if (e != null)
					r.Add(frm, a, e.Detail(this.name), this);
				return r; }
	}

	public static class Prolog
	{	
		/// <summary>
		/// Sentinel for an unbound variable slot, compared by reference.
		/// </summary>
		public static object Unknown = new object();
		
		public static IReality Reality (IReality frm = null) { return frm ?? Global.Meta;}
		
		/// <summary>
		/// Copies a row and sets slots a and b, leaving the source row intact for the other
		/// solutions.
		/// </summary>
		private static object[] clone (object[] src, int a, int b, object ao, object ab)
		{	object[] n = new object[src.Length];
			for (int i=0; i<n.Length; i++)
				n[i] = src[i];
			n[a] = ao; n[b] = ab;
			return n; }

		public static List<object[]> Expand(IReality frm, List<object[]> list, int a, int b, object rule, out bool valid, bool not = false)
		{	var tl = new List<object[]>();
			valid = true;
			foreach (var t in list)
			{	bool tv = true;
				// When both slots are bound this is a plain test. The row is kept if the relation
				// holds, or, when not is set, if it does not hold.
				if (t[a] != Unknown && t[b] != Unknown)
				{	bool found = frm.Related (t[a], t[b], rule).True;
					if (not != found) tl.Add(t);
				}
				else
				if (not) tv = false;
				else
				if (t[a]==Unknown && t[b]==Unknown) tv = false;
				else
				if (t[a] == Unknown)
				{	var sols = frm.SolveA(t[b], rule);
					// Each solution for A becomes a new row, and the old row is dropped.
					if (tv = (sols != null))
						foreach (PrologSolution.Relation s in sols.AsList)
							 tl.Add(clone(t, a, b, s.A, t[b])); 
				}
				else
				if (t[b]==Unknown)
				{	var sols = frm.SolveB(t[a], rule);
					if (tv = (sols != null))
						foreach (PrologSolution.Relation s in sols.AsList)
							tl.Add(clone(t, a, b, t[a], s.B));
				}
				
					
				// Unresolved rows are kept unchanged and valid reports false, so the caller
				// retries this clause in a later pass.
				if (!tv)
				{	valid = false;
					tl.Add(t);
				}
				
			}
			return tl;
		}
		
		public static PrologSolution	Solve(IReality frm, List<object> alist, List<object> blist, object rule)
		{ var r = new PrologSolution();
			foreach (var a in alist)
				foreach (var b in blist)
					r.Add(frm.Related(a, b, rule));
			return r; }
		
		public static void		Relate	(object a, object b, object r) 
			{ Reality ().Relate (a, b, r);}
		public static void		Unrelate(object a, object b, object r) 
			{ Reality().Unrelate (a, b, r);}
		public static PrologSolution Related	(object a, object b, object r) 
			{ return Reality().Related (a, b, r);}
				
		public static PrologSolution SolveA (object b, object r) 
			{ return Reality().SolveA (b, r);}
		public static PrologSolution SolveB (object a, object r) 
			{ return Reality().SolveB (a, r);}
		public static PrologSolution SolveR (object a, object b) 
			{ return Reality().SolveR (a, b);}
	}

}
