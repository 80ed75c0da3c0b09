/*
 * Resolves any object to the meta model. An object that is itself a node or meta object is used
 * directly; other objects are looked up among Virtual wrappers held in a static table, keyed by
 * type name and ToString text. The As* casts return the object when it implements the interface,
 * and otherwise its node's root cast to that interface. BeNode creates a wrapper when none exists,
 * and after that AsNode, AsRoot and the As* casts find it. Words come from Global.Lexicon, with
 * ToString as the fallback.
 */
using System;
using Drama;
using System.Collections.Generic;
using System.Linq;
using Engine;
namespace Meta
{
	public static class MetaExtensions
	{
		private class Sequence
		{
			public List<object> list;
			public string id;
			/// <summary>
			/// Cast is lazy and throws during enumeration if an element is not an O; the filter,
			/// when given, runs after the cast.
			/// </summary>
			public IEnumerable<O> AsList<O>(Predicate<O> flt = null) {
				if (flt == null) { return list.Cast<O>(); }
				return list.Cast<O>().Where((o)=>{ return flt(o); });
			}
			public override string ToString() { return id; }
			public Sequence(IEnumerable<object> l) { list = l.ToList(); }
		}
		public static object ToMeta(this string self,out string func)
		{
			return Global.Lexicon.Meta(self,out func);
		}
		public static object ToMeta(this string self)
		{
			return Global.Lexicon.Meta(self);
		}
		/// <summary>
		/// Unlike AsNode, this does not consult the wrapper table, so an object wrapped only by
		/// BeNode gives null here.
		/// </summary>
		public static INode IsNode(this object self)
		{
			if (self == null) { return null; }
			if (self is INode) { return self as INode; }
			var m = self as IMeta;
			if (m != null) { return m.node; }
			return null;
		}
		public static INode AsNode(this object self)
		{
			if (self == null) { return null; }
			if (self is INode) { return self as INode; }
			var m = asRole(self);
			if (m != null) { return m.node; }
			return null;
		}
		/// <summary>
		/// Returns the node's root, whether the node is the object itself or is reached through its
		/// meta object or wrapper.
		/// </summary>
		public static IMeta AsRoot(this object self)
		{
			if (self == null) { return null; }
			if (self is INode) { return (self as INode).root; }
			var m = asRole(self);
			if (m != null) { return m.node.root; }
			return null;
		}
		public static IMeta AsMeta(this object self)
		{
			if (self == null) { return null; }
			// An IMeta is returned as it is, even when it is not its node's root.
			return self as IMeta ?? AsRoot(self);
		}
		public static IRole AsRole(this object self)
		{
			if (self == null) { return null; }
			return self as IRole ?? AsRoot(self) as IRole;
		}
		public static IActor AsAgent(this object self)
		{
			if (self == null) { return null; }
			return self as IActor ?? AsRoot(self) as IActor;
		}
		public static IElement AsElement(this object self)
		{
			if (self == null) { return null; }
			return self as IElement ?? AsRoot(self) as IElement;
		}
		public static IThing AsThing(this object self)
		{
			if (self == null) { return null; }
			return self as IThing ?? AsRoot(self) as IThing;
		}
		public static IRelation AsRelation(this object self)
		{
			if (self == null) { return null; }
			return self as IRelation ?? AsRoot(self) as IRelation;
		}
		public static IReality AsReality(this object self)
		{
			if (self == null) { return null; }
			return self as IReality ?? AsRoot(self) as IReality;
		}
		public static ICondition AsCondition(this object self)
		{
			if (self == null) { return null; }
			return self as ICondition ?? AsRoot(self) as ICondition;
		}
		/// <summary>
		/// Example: with mode '\'' the word "cat" becomes "cat's"; with no lexicon word, ToString
		/// is used.
		/// </summary>
		public static string ToWord(this object self,string op = "word",char mode = ' ')
		{
			var s = Global.Lexicon.Word(self.AsMeta(),op) ?? self.ToString();
			if (mode == '\'') { s += "'s"; }
			return s;
		}
		public static string ToString(this object self,string op,char mode = ' ')
		{
			if (op == null || AsThing(self) == null) { return self.ToString(); }
			return AsThing(self).ToString(op,mode);
		}
		/// <summary>
		/// A PermanentElement gives "@" + id + "@"; anything else gives its type name and ToString
		/// text, so 5 gives "System.Int32[5]".
		/// </summary>
		public static string ToUniqueId(this object self)
		{
			var ele = AsElement(self) as PermanentElement;
			return (ele == null) ? toUniqueId(self) : "@" + ele.id + "@";
		}
		public static string ToUniqueName(this object self)
		{
			var rol = AsRole(self) as Role;
			return (rol == null) ? self.ToString() : rol.root.unique_name;
		}
		public static bool Is(this object self,ICondition cnd)
		{
			return cnd.Match(self);
		}
		public static bool Is(this object self,Predicate<object> cnd)
		{
			return (cnd == null) || cnd(self);
		}
		public static bool Is(this object self,object oth)
		{
			// A null oth matches anything; otherwise oth matches only through its condition.
			if (oth == null || self == oth) { return true; }
			return (AsCondition(oth) != null) && AsCondition(oth).Match(self);
		}
		/// <summary>
		/// Wrappers keyed by toUniqueId, so objects with the same type name and ToString text share
		/// a key.
		/// </summary>
		private static Dictionary<string,Virtual> table = new Dictionary<string,Virtual>();
		private static Dictionary<HashSet<object>,Dictionary<List<object>,ISequence>> sequence = new Dictionary<HashSet<object>,Dictionary<List<object>,ISequence>>();
		/// <summary>
		/// Meta object that wraps a plain value: it is its own root, has no parent and no flags,
		/// and renders as the wrapped value's text.
		/// </summary>
		private class Virtual :IMeta
		{
			private INode n;
			public object m;
			public string id{get{return "{"+m+"}";}}
			public IMeta parent {get {return null;}}
			public IMeta metaroot{get{return this;}}
			public string Render(Grammar gmx,IMeta ctx,IList<string> flags,string op,char mode = ' ') {
				return (m == null) ? ToString() : m.ToString();
			}
			/// <summary>
			/// Returns a new empty list on every call.
			/// </summary>
			public IList<string> flags{get{return new List<string>();}}
			public INode node{get{return n;}}
			/// <summary>
			/// Replaces the node when one is given and returns the current node.
			/// </summary>
			public INode NewNode(INode nn = null) {
				return n = nn ?? n;
			}
			public Virtual() {
				n = Global.NewNode(this);
			}
		}
		private static string toUniqueId(object self)
		{
			return self.GetType()+"["+self.ToString()+"]";
		}
		private static string toUniqueId(IEnumerable<object> seq)
		{
			return seq.Select((o)=>{return o.ToUniqueId();})
				.ToListing("@@@@","@@@@");
		}
		/// <summary>
		/// An object without a node gets a Virtual from the table under its unique id, and the
		/// object becomes that wrapper's value.
		/// </summary>
		public static INode BeNode(this object self)
		{
			var n = AsNode(self);
			if (n == null) {
				var v = table.Set(toUniqueId(self));
				n = v.node;
				v.m = self;
			}
			return n;
		}
		public static IActor BeAgent(this object self)
		{return null;}
		public static ISequence AsSequence(this IEnumerable<object> seq)
		{return null;}
		/// <summary>
		/// Fallback for AsNode and AsRoot; the table is written only in BeNode.
		/// </summary>
		private static IMeta asRole(object self)
		{
			return self as IMeta ?? table.Get(toUniqueId(self));
		}
	}
}
