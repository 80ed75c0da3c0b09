/*
 * Holds the roles on stage in one plot and looks them up by node, kind, gender, detail or unique
 * name, often picking one at random. AddFeature is the way in: it rejects duplicate unique names
 * and links each accepted role back to the plot. CreateProps builds roles from a type's "prop"
 * matrix and adds them through AddFeature. The relation-query members relate nothing by default
 * and report the onstage roles as the only objects, leaving subclasses to supply real relations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

namespace Drama
{ public class Plot : Role, IReality, IEvent
{	new public Plot past { get{return base.past as Plot;} }
	new public Plot root { get{return base.root as Plot;} }
	
	public	List<Role>		onstage = new List<Role>();

	public Plot():base()
		{ }
		
	public Plot(Plot pst):base(pst)
		{ }
		
	/// <summary>
	/// A linear scan that returns the first onstage role whose node is n, or null.
	/// </summary>
	public IMeta Actor(INode n)
		{ foreach  (Role o in onstage)
			if (o.node == n) return o;
		  return null;}
		  
	public IEnumerable<object> Actors(System.Predicate<object> cnd = null)
		{ if (cnd != null)
			return onstage.Where(c => cnd(c)); 
		  else
			return onstage;}
		  
	public List<Person> actors
		{ get { var a = new List<Person>();
				foreach (var r in onstage)
					if (r is Person) a.Add(r as Person); 
				return a; }}

	public List<Role> props
		{ get { var a = new List<Role>();
				foreach (var r in onstage)
					if (!(r is Person)) a.Add(r); 
				return a; }}
		
	public int Count 
		{ get { return onstage.Count; }}
		
	/// <summary>
	/// A null role or the blank gender skips that test, so calling Features() with no arguments
	/// returns every onstage role.
	/// </summary>
	public List<Role> Features (string role = null, char gen = ' ')
	{ var a = new List<Role>();
		foreach (var c in onstage) 
			if ((role==null || c.IsDetailAny("kinds", role))
			 && (gen== ' ' || gen==c.gender)) a.Add(c);
		return a; 	}

	public List<Role> Features (char gen)
	{ var a = new List<Role>();
		foreach (var c in onstage) 
			if (gen==c.gender) a.Add(c);
		return a; 	}

	public List<Role> Features (string detail, string value)
	{ var a = new List<Role>();
		foreach (var c in onstage) 
			if (c.Detail(detail)==value) a.Add(c);
		return a; 	}
		
	public Role Feature (string role)
	{ var f = Element.Collect<Role>(role, onstage, "kinds");
		return Engine.Rand.RndSafe<Role>(f); }

	public virtual Role UniqueName(string un)
	{	foreach (var a in onstage)
			if (a.unique_name == un) return a;
		return null; }
		
	public Role Alive (string role)		
	{ return Engine.Rand.RndSafe<Role>(Role.Alive<Role>(Features(role))); }
	
	public Role Rnd (string role, char gen = ' ')
	{ var f = Features(role, gen);
	  return f.Count > 0 ? Engine.Rand.Rnd(f) : null; }
	
	public virtual Role		AddFeature(Role p)
	{ if (p == null)
		return null;
	  // Unique names identify roles within a plot, so a second role with an existing unique name
	  // is rejected with null, as is a null role.
	  if (UniqueName (p.unique_name) != null)
			return null;
	  this.onstage.Add(p);
	  // The back-link lets each role reach the plot it joined.
	  p.plot = this;
	  return p; }
	  
	public void EstablishContact(string a, string b, string ar, string br = null)
	{ EstablishContact(this.Feature(a),this.Feature(b), ar, br); }
	
	public static void EstablishContact(Role af, Role bf, string ar, string br = null)
	{	if (br == null) br = ar;
		if (af != null && bf != null) 
			{	af.AddContact("contact", bf.root_id, ar);
				bf.AddContact("contact", af.root_id, br); }}
		
	public void CreateProps (TypeElement typ, Element par=null, bool nonew = true)
		{ CreateProps(typ.Matrix("prop", false, '.', '|'), par, nonew); }
		
	 public virtual void CreateProps(List<List<string>> mx, Element par=null, bool nonew = true)	
		{ foreach (var l in mx)
			{ if (nonew && this.Feature(l[0])!=null) continue;
			  var r = Global.NewRole(l[1], par);
			  if (r!=null)
				{ if (!r.IsType (l[0]))
					r = Global.NewRole(l[0], r);
				  // AddFeature can still reject the new role when its unique name is already on
				  // stage.
				  AddFeature(r);}
			}  
		 }

	public obj FindPast <obj> () where obj : Plot
		{ if (past != null)
			return past is obj ? past as obj : past.FindPast<obj>();
		  return default(obj); }
  
  public override PermanentElement Disconnect (bool reroot = false)
	{ foreach (var r in onstage) r.Disconnect(reroot);
		return base.Disconnect (reroot); }

  public virtual bool solved { get{ return false; } set{ } }
			  
  public Sentence Reveal (string pattern, Role abt = null, Predicate<Role> exclude = null, Sentence.Verify ver = null)	
	{ return new Sentence(pattern, onstage, abt, exclude, ver, true) { plot = this }; }

  public virtual void		Relate	(object a, object b, object r) {}			
  public virtual void		Unrelate	(object a, object b, object r) {}			
  public virtual PrologSolution Related	(object a, object b, object r) { return null; }			
  public virtual List<object> AllRelations (System.Predicate<object> filter = null) { return null; }
  public virtual List<object> AllObjects (System.Predicate<object> filter = null)  {
		// The HashSet drops duplicate entries before the filter removes the objects it rejects.
		// The order of the result need not match onstage.
		var l = new HashSet<object>(onstage);
		if (filter != null) l.RemoveWhere(o => !filter(o));
		return new List<object>(l);
  }
  
  	/// <summary>
  	/// These defaults return an empty solution, which means no match, rather than null.
  	/// </summary>
  	public virtual PrologSolution SolveA (object b, object r, System.Predicate<object> cnd = null) { return new PrologSolution(); }
	public virtual PrologSolution SolveB (object a, object r, System.Predicate<object> cnd = null) { return new PrologSolution(); }
	public virtual PrologSolution SolveR (object a, object b, System.Predicate<object> cnd = null) { return new PrologSolution(); }
}}
