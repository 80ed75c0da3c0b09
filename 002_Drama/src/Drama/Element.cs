using System;
using System.Collections.Generic;
using System.Linq;

namespace Drama
{
	using Engine;

	/// Element is a protoype node in the Drama data model whose relations are Details (key/value pairs).
	/// Elements may have a prototype TypeElement which supplies default details.
	/// Permanent elements each have a static instance identifier (`id`).
	public class Element : IElement, IMeta, IThing
	{
		/// Details is the mechanism through which an element specializes its prototype.
		protected Dictionary<string, string> details = null;

		/// element_type is the prototype Element supplying default details.
		public TypeElement element_type;
		/// kinds is the list of prototype Element types that this Element instances as prototype.
		public List<string> kinds => this.DetailAsStrings("kinds");
		/// type is the prototype for this Element, as a detail.
		public string type => Detail("type");
		/// name gets and sets the display name of the element.
		public string name { get { return Detail("name"); } set { SetDetail("name", value); } }

		/// needed to implemnent IMeta, just altered to Element typing.
		public IMeta metaroot { get { return root; } }
		/// needed to implement IElement, just altered to Element.
		public IElement root { get { return this; } }

		/// IElement satisfied.
		public IList<string> flags => kinds;

		/// plain elements have no parent.
		public virtual IMeta parent { get { return null; } }
		/// plain elements have no id.
		public virtual string id { get { return null; } }
		/// plain elements have no node.
		public virtual INode node { get { return null; } }

		public Element() {}

		/// Standard metamethod simply gets the selected details. Element:Detail is key/value gets its value at key.
		public virtual string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode=' ') { return Detail(op); }

		/// IMeta satisfed.
		public virtual string ToLongString() { return ToString("name"); }
		/// IMeta satisfied.
		public virtual string ToShortString() { return ToString("name"); }
		/// standard stringify for Element: gets the detail named by op.
		public virtual string ToString(string op, char mode = ' ') { return Detail(op); }

        /// display ID of Element, for user interaction.
		public override string ToString() { return name + "[" + type + "]"; }

		// :::::::::::::::
		// ::: details :::
		// :::::::::::::::
		/// returns detail Key names set on this element, not including type default details.
		public List<string> Details { get { return (details != null) ? new List<string>(details.Keys) : new List<string>(); } }

		/// removes a detail.
		public virtual IElement ClearDetail(string n)
		{
			if (details != null)
			{
				details.Remove(n);
			}
			return this;
		}

		/// flag is stored as a prefix char on the value; ' ' keeps the existing flag of a set detail.
		/// a null value clears the detail, unless add is set.
		/// add = concat v to previous (comma) unless no previous added, behaves like normal.
		public virtual IElement SetDetail(string n, string v, char flag=' ', bool add=false)
		{
			// With add set, a null value is a no-op instead of a clear, so appending nothing never
			// erases the detail.
			if (v == null) // we write nothing, we clear the key instead
				return (add) ? this : ClearDetail(n);

			if (details == null) // else write detail
				details = new Dictionary<string, string>();
			if (details.ContainsKey(n))
			{
				if (add)
                {
					// Appending keeps the existing flag prefix. For example, "+a" with "b" added
					// becomes "+a,b".
					details[n] = details[n] + "," + v;
					return this;
				}
				// Every stored value begins with one flag char, so readers strip index 0. With the
				// default ' ' the old flag is kept; for example, "-x" set to "y" becomes "-y".
				flag = (flag == ' ') ? details[n][0] : flag;
				details[n] = flag + v;
			}
			else
				details.Add(n, flag + v);
			return this;
		}

		// :::::::::::::::::::::::
		// ::: details access :::
		// ::::::::::::::::::::::
		public string TypeDetail(string det)
		{
			return (element_type != null)
				? element_type.Detail(det)
				: null;
		}

		public bool TypeBool(string det)
		{
			return element_type != null && element_type.DetailBool(det);
		}

		public string TypeDetailCollect(string flt, ref string typs)
		{
			return (element_type != null)
				? element_type.DetailCollect(flt, ref typs)
				: null;
		}

		public string TypeDetailCollect(string flt)
		{
			return (element_type != null)
				? element_type.DetailCollect(flt)
				: null;
		}

		/// returns the flag char of a detail, or '0' if not set.
		public virtual char DetailFlag(string n)
		{
			string val;
			if (details != null && details.TryGetValue(n, out val))
				return val[0];
			// '0' is the "not set" result and does not come from a stored detail. Type details are
			// not consulted here.
			return '0';
		}

		/// gets a detail with its flag prefix removed, falling back to the type's detail.
		public virtual string Detail(string n)
		{
			string val;
			// A local detail hides the type's detail completely, even when the local value is
			// empty after the flag.
			if (details != null && details.TryGetValue(n, out val))
				return val.Substring(1);  // removes any flag prefix before read, normalizing reads.
			else if (element_type != null)
				return element_type.Detail(n);
			else
				return null;
		}

		public bool IsTypeAnyKind(string kinds, char sep = ',')
		{
			return element_type != null && element_type.IsAnyKind(kinds, sep);
		}

		public bool IsDetailType(string det, string val)
		{
			return element_type != null && element_type.IsDetail(det, val);
		}

		public bool IsDetailTypeAny(string det, string val)
		{
			return element_type != null && element_type.IsDetailAny(det, val);
		}

		public bool IsDetailTypeAll(string det, string val)
		{
			return element_type != null && element_type.IsDetailAll(det, val);
		}

		// :::::::::::::::
		// ::: queries :::
		// :::::::::::::::
		/// 	Select(): all permanent elements.
		/// Select<textobj>() all permanent elements of a type.
		/// Select<textobj>(SRC_LIST) shorthand for narrow to obj.
		/// Select<textobj>(DET,VAL): elements whose detail contains the value.
		/// Select<textobj>(DET,VAL, SRC_LIST, NOT): the same over a source list, optionally negated.
		public static List<IElement> Select()
		{
			// This returns a copy, so callers can change the list without affecting the registry.
			return new List<IElement>(permanent_elements);
		}
		public static List<obj> Select<obj>() where obj : class, IElement
		{
			return Select<obj>(permanent_elements);
		}
		public static List<obj> Select<obj>(IEnumerable<IElement> e) where obj : class, IElement
		{
			List<obj> ret = new List<obj>();
			foreach (IElement p in e)
			{
				obj t = p as obj;
				if (t != null) ret.Add(t);
			}
			return ret;
		}

		/// Select overload unaffected by obj as type.
		public static List<Element> Select(string det, string val, bool not = false)
		{
			return Select<Element>(det, val, not);
		}

		public static List<obj> Select<obj>(string det, string val, bool not=false) where obj : class, IElement
		{
			// The outer Select<obj> re-filters an already typed list, which leaves it unchanged.
			return Select<obj>(Select<obj>(det, val, permanent_elements, not));
		}
		public static List<obj> Select<obj>(string det, string val, IEnumerable<IElement> src, bool not=false) where obj : class, IElement
		{
			return Select<obj>(det, val, Select<obj>(src), not);
		}
		public static List<obj> Select<obj>(string det, string val, IEnumerable<obj> src, bool not=false) where obj : IElement
		{
            var ret = new List<obj>();
            foreach (var p in src)
            {
				// unary &not, change the required value
				if (not ? !p.IsDetail(det, val) : p.IsDetail(det, val))
					ret.Add(p);
			}
            return ret;
		}

		public static List<obj> SelectOr<obj>(string det, string val) where obj : class, IElement
		{
			return SelectOr<obj>(det, val, permanent_elements);
		}
		public static List<obj> SelectOr<obj>(string det, string val, IEnumerable<IElement> src) where obj : class, IElement
		{
			// A value matches if any comma-separated item is present. Each element is added at
			// most once because of the break.
			string[] vals = val.Split(',');
			var ret = new List<obj>();
			foreach (var p in src)
			{
				foreach (string v in vals)
				{
					if ((p is obj) && p.IsDetail(det, v))
					{
						ret.Add(p as obj);
						break;
					}
				}
			}
			return ret;
		}

		public static List<obj> SelectAnd<obj>(string det, string val) where obj : class, IElement
		{
			return SelectAnd<obj>(det, val, permanent_elements);
		}
		public static List<obj> SelectAnd<obj>(string det, string val, IEnumerable<IElement> src) where obj : class, IElement
		{
			// An element must hold every comma-separated item to be added. For example, "a,b"
			// needs both "a" and "b".
			string[] vals = val.Split(',');
			var ret = new List<obj>();
			foreach (var p in src)
			{
				// walk over each ',val'
				if (p is obj)
				{
					bool all = true;
					foreach (string v in vals)
					{
						if (!p.IsDetail(det, v))
						{
							all = false;
							break;
						}
					}
					if (all)
						ret.Add(p as obj);
				}
			}
			return ret;
		}

		/// Select an IEnumerable<obj> from an IEnumerable<obj> using a script.
		/// Valid script ::= SCR['|' SCR]*
		/// SCR ::= CMP[',' CMP]*
		/// CMP ::= [DET[=NEW_DET]'+']*['!']VAL

		/// elements are pulled from src; a null src gives an empty list, an empty script gives all of src.
		/// results are selected based on a detail on elements, default detail is "kinds".
		public static List<obj> Collect<obj>(string script, IEnumerable<obj> src, string det="kinds") where obj : IElement
		{
			// Check for errors
			if (src == null) return new List<obj>();

			// collect scripts
			if (string.IsNullOrEmpty(script)) return new List<obj>(src);

			// process script
			var x = new List<obj>();
			// for SCR in script
			foreach (var scr in Engine.Stringer.Split(script, '|'))
			{
				// A DET= override carries over to the following CMPs in the same SCR and is reset
				// only at each '|'.
				var dtmp = det;

				// for CMP in SCR
				foreach (var cmp in Engine.Stringer.Split(scr, ','))
				{
					// match elements from src
					var y = new List<obj>(src);
					foreach (var sig in Engine.Stringer.Split(cmp, '+'))
					{
						// check for new desitnated detail
						var ss = Engine.Stringer.Split(sig, '=');
						// For "color=red", the detail becomes "color" and the value "red". The
						// override also applies to later '+' terms.
						if (ss.Length > 1)
						{
							dtmp = ss[0];
							ss[0] = ss[1];
						}

						// check for negation
						var val = ss[0];
						// An empty term would throw here, because val[0] requires at least one
						// character.
						var sense = (val[0] == '!');
						if (sense)
							val = val.Substring(1);

						// apply script filter
						y = Select<obj>(dtmp, val, y, sense);
					}
					// return current scr selection
					foreach (var p in y)
                    {
						// Contains keeps the result free of duplicates, with elements in the order
						// they were first matched. Each check is linear in the result size.
						if (!x.Contains(p))
							x.Add(p);
					}
				}
			}
			return x;
		}

		// ::::::::::::::
		// ::: static :::
		// ::::::::::::::
		/// elements gets a static instance identifier "id" upon registration to permanent elements directory.
		protected static string register_id(PermanentElement p)
		{
			// Ids are the running count as text, for example "0", "1", "2". This stays unique only
			// while nothing is removed from directory.
			var c = directory.Count;
			var s = c.ToString();
			directory.Add(s, p);
			return s;
		}

		/// grabs static identifier for a loaded permanent element.
		public static PermanentElement ElementFromId(string id)
		{
			PermanentElement ret;
			if (id != null && directory.TryGetValue(id, out ret))
				return ret;
			else
				return null;
		}

		// ::::::::::::::::
		// ::: matrices ::
		// ::::::::::::::::
		public static List<string> MakeList(string str)
		{
			return Engine.Stringer.MakeFlags(str, ',');
		}

		/// Matrix extracts rows from details keyed "grp.row" whose values are split by lst.
		/// each row starts with the part of the key after sep, followed by the split values.
		/// trim cuts every row down to the length of the shortest row.
		public List<List<string>> Matrix(string grp, bool trim = false, char sep = '.', char lst = '|')
		{
			// The large sentinel means that with no matching rows nothing is trimmed.
			var greatest = 1000000; // shortest row length.
			var ret = new List<List<string>>();

			// collect
			if (details != null)
				foreach (var kv in details)
				{
					string d = kv.Key;

					// get category
					int sp = d.IndexOf(sep);
					if (sp >= 0)
					{
						string c = d.Substring(0, sp);
						if (c == grp)
						{
							string r = d.Substring(sp + 1);
							var row = new List<string>();
							row.Add(r);
							// The flag char is stripped before splitting. For example, key
							// "stats.hp" with value " 5|7" gives the row [hp, 5, 7].
							row.AddRange(kv.Value.Substring(1).Split(lst));
							greatest = Math.Min(greatest, row.Count);

							ret.Add(row);
						}
					}
				}

			// trim
			if (trim)
			{
				foreach (var row in ret)
				{
					// With rows of length 3 and 5, trim cuts every row to 3 cells.
					if (row.Count > greatest)
						row.RemoveRange(greatest, row.Count - greatest);
				}
			}
			return ret;
		}

		/// Matrix extracts rows from details keyed "rel.row", where rel is "*" or a value that rel's det detail must hold (any, or all if all is set).
		/// once a relation matched, only rows of that same relation (or "*") are taken.
		/// trim pads every row to the length of the longest row by repeating its last cell.
		public List<List<string>> Matrix(string det, Element rel, bool trim = false, bool all = false, char sep = '.', char lst = '|')
		{
			// greatest is tracked but never read; only still (the longest row) drives padding.
			var greatest = 1000000; // min
			var still = 0; // max
			var ret = new List<List<string>>();

			string rel_id = null;
			if (details != null)
				foreach (var kv in details)
				{
					string d = kv.Key;
					// get category
					string c = "";
					int sp = d.IndexOf(sep);
					if (sp >= 0)
					{
						// get row key pattern
						c = d.Substring(sp + 1);

						// check relation
						d = d.Substring(0, sp);

						// Once rel_id is set, only "*" rows and rows of that relation pass. The
						// choice therefore depends on dictionary enumeration order.
						var matches_relation = (d == "*")
							|| (rel != null && ((rel_id == null) || (d == rel_id)));

						if (matches_relation)
                        {
							// match entity with row detail key
							bool okay = d == "*";
							if (!okay)
							{
								if (all == true)
                                {
									okay = rel.IsDetailAll(det, d);
                                }
								else
                                {
									okay = rel.IsDetailAny(det, d);
								}
							}

							if (okay)
                            {
								// build row child
								var row = new List<string>();
								row.Add(c);
								// The row key comes after sep, and the cells are the split value
								// with its flag char removed.
								row.AddRange(kv.Value.Substring(1).Split(lst));
								greatest = Math.Min(greatest, row.Count);
								still = Math.Max(still, row.Count);
								ret.Add(row);

								// work out relation
								if (d != "*")
									rel_id = d;
							}
						}
					}
				}

			if (trim)
			{
				foreach (var row in ret)
					while (row.Count < still)
						row.Add(row.Last());
			}
			return ret;
		}

		private static List<Element> permanent_elements = new List<Element>();
		private static Dictionary<string, PermanentElement> directory = new Dictionary<string, PermanentElement>();
	}
}
