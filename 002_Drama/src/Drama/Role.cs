/*
 * Base game entity that stores its facts as details and can be copied into a chain of past
 * versions, each linking back to the one before it and finally to a root. Detail lookup may fall
 * back along that chain for up to depth steps, and copies share the root's node. RoleString maps
 * text-generation ops such as "name", "pronoun" or any detail name to strings. Render and ToString
 * first let an attached Adventure.Node answer. Static helpers filter or combine role lists by
 * role, death, lock state or membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

namespace Drama
{
public class Role:PermanentElement,IRole{
	public string 		desc;
	/// <summary>
	/// How many past versions Detail may look back through; 0 means only this role's own details.
	/// </summary>
	public int			depth;
	public Plot			plot;
	private INode		rootnode;
	public IEnumerable<Role> history{ get {return this.History().Cast<Role>(); }}
	public IMeta		parent { get {return past; } }
	public IMeta		metaroot { get {return root;} }
	public Role			past { get{return base.past as Role;} }
	public Role			root { get{return base.root as Role;} }
	public List<string>	roles  { get{return this.DetailAsStrings("roles"); } }
	/// <summary>
	/// Copies made from a past role get no node of their own, so they use the root's node.
	/// </summary>
	public override INode node { get { return rootnode ?? root.rootnode; } }
	public string		printed_name { get { return TypeDetail("print")??type; } }
	
		public string PastDetail (string n, int past = 0)
		{
			var r = base.Detail(n);
			if (r != null)
				return r;
			// The count drops by one per step. For example, PastDetail(n, 2) checks this role, its
			// past and that past's past. A negative count never reaches 0, so the search runs to
			// the end of the chain.
			if (past == 0 || this.past == null)
				return null;
			return this.past.PastDetail(n, past-1);
		}
		
		public override string Detail (string n)
		{
			return PastDetail(n,depth);
		}
		
		public int FindDepth (Role p)
		{
			// Returns 0 for this role itself, k when p is k steps back along past, and -1 when p
			// is not in the chain.
			if (p == this)
				return 0;
			if (past != null) {
				var pd = past.FindDepth(p);
				if (pd >= 0)
					return pd+1;
			}
			return -1;
		}
		
		public int max_depth { get { var d=0;
			// Counts the past links down to the root.
			for (var p=past; p!=null; p=p.past, d++);
			return d; } }
	
		public bool			dead { 	get {return Detail("dead")=="yes";}
									set {if (value) SetDetail ("dead", "yes");
									 	else ClearDetail ("dead"); }}
		
		public const char Gen='\'', Acc='^', Nom=' ';
								
		/// <summary>
		/// Stored as the pronoun "he", "she" or "it". Any other stored text, or none at all, reads
		/// as 'n'.
		/// </summary>
		public char		gender { get {switch (Detail("gender"))
													{ case "he": return 'm'; case "she": return 'f'; default: return 'n'; }}
								set { SetDetail("gender", value=='m' ? "he" : value=='f' ? "she" : "it");} }
		public string	name   { get {return Detail("name")??type;}
								set { SetDetail("name", value); }}
		public string   public_role { get { return Detail("public role"); } 
									set { SetDetail("public role", value); }}
		
		public string Public(string type)
		{
			// Walks up the kind chain of the type and returns the first type that is not hidden,
			// is also of the given kind and is not compound.
			for (var t=element_type; t!=null; t=t.kind)
				if (!t.DetailBool("hidden") && t.IsAlsoKind(type) && !t.compound) return t.type;
			
			return null;
		}
		
		public string PublicRole { get {
			var r = public_role;
			if (r != null) {
				// Only the text before the first comma is used. A value "X^butler" becomes the
				// unique name of element X, followed by "'s butler".
				r = Stringer.LeftOf(r,',');
				var s = r.Split('^');
				if (s.Length == 2)
					r=(Element.ElementFromId(s[0]) as Role).unique_name + "'s " + s[1];
			}
			return r;
		}}
		
		public string role  	{	get {return element_type.Detail("roletype");} }
		public virtual string the { get {return "";}}
		public int	birth_year	{ get {return Convert.ToInt32(Detail ("birth_year"));} }
		public int	death_year	{ get {return Convert.ToInt32(Detail ("death_year"));} }
		public int	start_year	{ get {return Convert.ToInt32(Detail("start_year"));} }
		/// <summary>
		/// Follows past back to the root version and works from the root's birth year, while
		/// paper_age uses this version's own birth_year detail.
		/// </summary>
		public int	real_age	{ get {return past == null ? 1940-birth_year : past.real_age;} }
		public int	app_age		{ get {return 0;} }
		public int	paper_age	{ get {return 1940-birth_year;} }
		public bool male	{ get {return gender == 'm';} }
		public bool female  { get {return gender == 'f';} }
		public bool neuter	{ get {return !male && !female;} }
		public char opposite {  get { return male ? 'f' : female ? 'm' : 'n'; }}
		public virtual string unique_name { get{return type + " " + root_id;} }
	
		public static string Pronoun(char gen, char mode)
		{
			if (mode == Gen)
				return gen=='m'?"his":gen=='f'?"her":"its";
			if (mode == Acc)
				return gen=='m'?"him":gen=='f'?"her":"it";
			return gen=='m'?"he" : gen=='f' ? "she" : "it";
		}
		
		public virtual string Pronoun(char mode = Nom)
		{
			return mode==Gen ? (male?"his":female?"her":"its") :
				   mode==Acc ? (male?"him":female?"her":"it") :
				   Detail("gender"); 
		}
		
		public virtual string RoleString(string op, char mode = Nom)
		{ switch(op) {
				case "id": return id; 
				case "name": case "long name": return the + name + (mode==Gen?"'s":"");
				case "a name": {var v="ayeiou"; var c=name[0]; return (v.Contains(c.ToString()) ? "an " : "a ") + name;}
				case "short name": return name + (mode==Gen?"'s":""); 
				case "unique name": return the + unique_name + (mode==Gen?"'s":""); 
				case "type": return type + (mode==Gen?"'s":""); 
				case "role": return role + (mode==Gen?"'s":""); 
				case "public role": return (PublicRole??(this is Person ? "someone" : "something")) + (mode==Gen ? "'s" : ""); 
				case "desc": return desc??ToString("long name", mode);
				case "pronoun": return Pronoun(mode); 
				default:
					{ var a = Detail(op);
					  if (a == null && element_type != null)
						{
						  a = element_type.Detail(op);
						  if (a != null)
							{
							a = Sentence.Parse(a);
							SetDetail(op, a);
							}
						}
					  if (a != null)
						{
						  // An incognito value other than the role's own unique name gets "the "
						  // in front.
						  if (op == "incognito" && a != this.unique_name)
							a = "the " + a;
						  a = a + (mode==Gen?"'s":"");
					    }
					  return a;}}}
		
		public override string Render (Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = Nom)
		{ var n = this.node as Adventure.Node;
		  if (n != null) {
				var r = n.RoleString(op, mode);
				if (r != null) return r;
			}
			return RoleString(op, mode);
		}
		
		public override string ToString (string op, char mode = Nom)
		{ var n = this.node as Adventure.Node;
		  if (n != null) {
				var r = n.RoleString(op, mode);
				if (r != null) return r;
			}
			return RoleString(op, mode);
		}
		
		public override string ToString ()
		{ return ToString("long name"); }

		public override string ToShortString ()
		{ return ToString("short name"); }
		
		public static Role PlotElementFromId (string id)
		{ PermanentElement el = ElementFromId(id);
			return el==null || !(el is Role) ? null : el as Role; }
	
		
		public Role():this('n')
			{}

		/// <summary>
		/// Copies desc but creates no node; node falls back to the root's.
		/// </summary>
		public Role(Role pst, bool det = true):base(pst, det)
			{ this.desc = pst.desc;
			 }
			
		public Role(char gen)
			{ this.rootnode = Global.NewNode(this);
			  gender = gen;
			 }
		
		/// <summary>
		/// Creates a node only when none exists. An existing node is returned unchanged and n is
		/// then ignored.
		/// </summary>
		public INode NewNode (INode n = null)
		{ return rootnode ?? (this.rootnode = n ?? Global.NewNode(this)); }
		
		public void	Inherit()
			{ }

		public virtual Role ResetGender(char gen)
			{ this.gender = gen;
			  return this; }
		
		public Role(char gen, string n, string d=null):this(gen)
			{ name = n;
			  this.desc = d; }
		
		public static List<obj> Or<obj>(List<obj>a, List<obj>b)
			{ var c = new List<obj>(a); 
			  foreach (var o in b) 
				  if (!c.Contains(o)) c.Add(o); 
			  return c; }
		
		public static List<obj> Diff<obj> (List<obj>a, List<obj>b)
			{ var c = new List<obj>();
			  foreach (var o in a)
				  if (!b.Contains(o)) c.Add(o);
			  return c; }
		
		public static List<obj> And<obj>(List<obj>a, List<obj>b)
			{ var c = new List<obj>();
			  foreach (var o in a) 
				  if (b.Contains(o)) c.Add(o);
			  return c; }
		
		public static List<Role> NotRole(string role, List<Role>i)
			{ var r = new List<Role>();
			  foreach (var p in i)
				if (p.role != role) r.Add(p);
			  return r; }
		
		public static List<Role> Not(List<Role> not, List<Role>i)
			{ var r = new List<Role>();
			  foreach (var p in i)
				if (!not.Contains(p)) r.Add(p);
			  return r; }
		
		public static List<Role> Alive<obj>(List<obj>i) where obj:Role
			{ var r = new List<Role>();
			  foreach (var p in i)
				if (!p.dead) r.Add(p);
			  return r; }
			
		public static List<Role> Free<obj>(List<obj>i) where obj:Role
			{ var r = new List<Role>();
			  foreach (var p in i)
				if (p.locked <= 0) r.Add(p);
			  return r; }
		
		public static List<Role> Dead<obj>(List<obj>i) where obj:Role
			{ var r = new List<Role>();
			  foreach (var p in i)
				if (p.dead) r.Add(p);
			  return r; }
		
		public string AddContact (string mtx, string id, string ct)
		{
			// A count of -1 searches the whole past chain, so a contact already set in any earlier
			// version is kept as it is.
			string r = PastDetail(mtx+" "+id, -1);
			if (ct != null && r == null) {
				r=ct;
				// The value is written to the root and to this version, so later copies and
				// lookups that reach the root see it. An existing value is never overwritten.
				root.SetDetail(mtx+" "+id, ct);
				SetDetail(mtx+" "+id, ct);
			}
			return r;
		}
		
		public bool Match (object obj)
		{
				// True only when MetaExtensions.AsRoot of obj is this exact object, compared by
				// reference.
				return Meta.MetaExtensions.AsRoot(obj) == (object)this;
		}
	
	}
}
