/*
 * Sentence models story text as an ordered list of fields. Each field is literal text, a word
 * passed through a grammar, or a group of actors shown by name, as a count, or hidden. The main
 * constructor parses bracketed markup against a role collection, picks actors at random and
 * records flags; if any bracket cannot be resolved, it clears all fields, so `valid` reports
 * failure. Flags live in three lists: sentence-level `_flags`, the union of field flags, and
 * `_all_flags` combining both. Render joins the field renderings, and ToString does the same
 * without a grammar. Setting Known reveals a sentence and cascades to its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Adventure;

namespace Drama {
public class Sentence : IFact {
	public List<Field> fields = new List<Field>();

	public static PatternSet Patterns = new PatternSet();
	public static PatternSet Templates = new PatternSet();
	public static PatternSet Tails = new PatternSet();

	/// <summary>
	/// Story, Key and the string lists are rebuilt from Index on every read, so each access filters
	/// and allocates a new list.
	/// </summary>
	public static List<Sentence> Story { get {
		return Index.Where(i => i.plot != null).ToList(); } }

	public static List<Sentence> Key { get {
		return Index.Where(i => i.key).ToList(); } }

	public static List<string> Strings { get {
		return Index.Select(i => i.ToString()).ToList(); } }

	public static List<string> StoryStrings { get {
		return Story.Select(i => i.ToString()).ToList(); } }

	public static List<string> KeyStrings { get {
		return Key.Select(i => i.ToString()).ToList(); } }

	public static List<Sentence> Index = new List<Sentence>();
	public Plot plot;

	public bool key = false;
	public bool blocking = false;

	public static Action<Sentence> RevealSentence;

	public bool ignore = false;
	public bool forget = false;

	public IFact parent_fact;
	public Pattern pattern;
	public Pattern template;
	public Pattern tail;

	/// <summary>
	/// mask looks only at flags carried by fields, while locked checks the combined list.
	/// </summary>
	public bool mask { get {
		return all_field_flags.Contains("MASK"); } }

	public bool locked { get {
		return all_flags.Contains("KEY");
	} }

	public bool Masked(IMeta act) {
		return Flags(act).Contains("MASK");
	}

	public enum FieldType { Word, List, ListCount, ListHidden, String }

	public class Field : IMeta {
		/// <summary>
		/// The field type is stored as an int in ftype, which is the member name Persist registers;
		/// `type` converts to and from FieldType.
		/// </summary>
		int ftype;

		public FieldType type { get { return (FieldType)ftype; }
			set { ftype = (int)value; } }

		public IMeta actor;
		public List<string> flg = null;

		public string word = null;

		public bool is_subject { get {
			return sentence.subject_field == this; } }

		public Sentence sentence = null;

		public IList<IMeta> actors { get {
			return (actor as IMeta).AsGroup(); } }

		public char mode = ' ';

		public Field() {}

		/// <summary>
		/// Copies the flag list but shares the actor; `sentence` is left unset until the owner's
		/// AddField assigns it.
		/// </summary>
		public Field(Field src) {
			mode = src.mode;
			type = src.type;
			flg = src.flg != null ? new List<string>(src.flg) : null;
			actor = src.actor;
			word = src.word;
		}

		public Field(IList<IMeta> act, string detail, char m = ' ',
		List<string> f = null) {
			type = FieldType.List;
			actor = Group.MakeGroup(act);
			mode = m;
			word = detail;
			flg = f;
		}

		public Field(IList<IMeta> act, char m = ' ', List<string> f = null) {
			type = FieldType.List;
			actor = Group.MakeGroup(act);
			mode = m;
			flg = f;
		}

		public Field(IMeta act, string detail, char m = ' ', List<string> f = null) {
			type = FieldType.List;
			actor = act;
			mode = m;
			word = detail;
			flg = f;
		}

		public Field(IMeta act, char m = ' ', List<string> f = null) {
			type = FieldType.List;
			actor = act;
			mode = m;
			flg = f;
		}

		public Field(string str, FieldType ft = FieldType.String) {
			type = ft;
			word = str;
		}

		public string id { get { return "{FIELD}"; } }
		public IMeta parent { get { return sentence; } }
		public IMeta metaroot { get { return this; } }
		public IMeta root { get { return this; } }
		public INode node { get { return null; } }

		public IList<string> flags { get {
			return flg == null ? new List<string>() : flg; } }

		public string Render(Grammar gmx, IMeta ctx, IList<string> flags,
		string op, char mode = ' ') {
			return Render(gmx, op == "subject" ? true : false);
		}

		/// <summary>
		/// Word fields go through the grammar when one is given, String fields are returned as is,
		/// ListCount fields render the actor count (three actors give "3") and ListHidden fields
		/// return null, which Sentence.Render skips. Without a grammar, actor lists use a listing
		/// operation named by `word`, or "long name" when `word` is null. With a grammar, a detail
		/// goes to DetailList, several actors to ActorsList, and a single actor is named and
		/// recorded as the pronoun antecedent, with `subj` saying whether it is the subject.
		/// </summary>
		public string Render(Grammar ctx, bool subj) {
			switch (type) {
				case FieldType.Word:
					if (ctx != null)
							return ctx.ProcessWord(word);
					return word;
				case FieldType.String: return word;
				case FieldType.ListCount: {
					int tot = actors.Count;
					return tot.ToString();
				}
				case FieldType.ListHidden: { return null; }
			}

			if (ctx == null) {
				return actors.Select(a => a.metaroot).ToListingOp(word ?? "long name", mode);
			}

			if (word != null) {
				return ctx.DetailList(actors, word, mode);
			}

			if (actors.Count > 1) {
				return ctx.ActorsList(actors, mode);
			}

			IMeta who = actors[0];
			string name = ctx.ActorName(who, mode);
			ctx.SetPronoun(who, subj);

			return name;
		}
	}

	/// <summary>
	/// With no explicit subject_index, the subject is the first List-typed field, so a field later
	/// switched to ListHidden would no longer be found that way.
	/// </summary>
	public Field subject_field { get {
		if (subject_index < 0)
			return fields.FirstOrDefault(f => f.type == FieldType.List);
		
		return fields[subject_index];
	} }

	public IMeta subject { get {
		return subject_field != null ? subject_field.actor : null; } }

	public IList<IMeta> subject_group { get {
		return subject.AsGroup(); } }

	public bool valid { get {
		return fields.Count > 0; } }

	public int subject_index = -1;
	List<string> _flags = new List<string>();
	List<string> _all_flags = new List<string>();
	List<string> _all_field_flags = new List<string>();

	/// <summary>
	/// Both accessors return clones, so callers cannot change the stored lists.
	/// </summary>
	public IList<string> all_flags { get {
		return _all_flags.Clone(); } }

	public IList<string> all_field_flags { get {
		return _all_field_flags.Clone(); } }

	public IMeta parent { get {
		return parent_fact; } }

	public IMeta metaroot { get {
		return pattern; } }

	public IList<IFact> children { get {
		return Index.Where(f => f.parent == this).Cast<IFact>().ToList(); } }

	/// <summary>
	/// Built from the pattern text and this sentence's position among that pattern's children.
	/// </summary>
	public string id { get { return "{" + pattern + ":::"
		+ pattern.children.IndexOf(this) + "}"; } }

	public IList<IMeta> about { get {
		return About(); } }

	public IList<INode> about_nodes { get {
		return this.AboutNodes(); } }

	public IList<string> flags { get {
		return Flags(); } }

	public bool Flag(string flag) {
		return _flags.Contains(flag);
	}

	/// <summary>
	/// True only for flags present in the combined list but not set at sentence level, that is,
	/// flags contributed by fields.
	/// </summary>
	public bool FieldFlag(string flag) {
		return _all_flags.Contains(flag) && !Flag(flag);
	}

	/// <summary>
	/// Adds to both the sentence and combined lists without duplicating; the field-flag list is not
	/// touched.
	/// </summary>
	public Sentence SetFlag(string flag) {
		if (!_flags.Contains(flag))
				_flags.Add(flag);

		if (!_all_flags.Contains(flag))
				_all_flags.Add(flag);
		
		return this;
	}

	/// <summary>
	/// Always drops the sentence-level entry. If the flag is a field flag and flds is true, it is
	/// removed from each field's own list, while both aggregate lists keep it. A non-field flag is
	/// dropped from `_all_flags` only when flds is false.
	/// </summary>
	public Sentence ClearFlag(string flag, bool flds = true) {
		_flags.Remove(flag);

		if (_all_field_flags.Contains(flag)) {
			if (flds) {
				foreach (Field f in fields)
					if (f.flg != null) f.flg.Remove(flag);
			}
		} else if (!flds) {
			_all_flags.Remove(flag);
		}
		return this;
	}

	public Sentence AddString(string str) {
		AddField(new Field(str, FieldType.String));
		return this;
	}

	public INode node { get {
		return plot != null ? plot.node : null; } }

	public bool break_before = false;
	public bool break_after = false;
	public bool reset_before = false;

	/// <summary>
	/// Solved can only be switched on; assigning false does nothing, and a sentence without a plot
	/// always reads false.
	/// </summary>
	public bool Solved {
		get { return plot != null ? plot.solved : false; }
		set { if (value && plot != null) plot.solved = true; }
	}

	bool known = false;
	/// <summary>
	/// Known is one-way. The first true assignment fires RevealSentence, marks a key sentence's
	/// plot solved, and marks every child known, forgotten and ignored. Children are found by
	/// scanning Index for this parent, so the cascade recurses through their own setters.
	/// </summary>
	public bool Known { get {
		return known;
	}
		set {
			if (!known && value) {
				known = true;
				if (RevealSentence != null)
						RevealSentence(this);
				if (key && !Solved)
						Solved = true;
				children.Run(c => { c.Known = true;
					(c as Sentence).forget = true;
					(c as Sentence).ignore = true;
				});
			}
		}
	}

	/// <summary>
	/// Blocks when flagged explicitly or when any field's actor reports Blocking.
	/// </summary>
	public bool Blocking { get {
		if (blocking) return true;
		foreach (Field f in fields) {
			if (f.actor != null) {
				if (f.actor.Blocking())
						return true;
			}
		}
		return false;
	} }

	public IList<IMeta> About(string flags = null) {
		return Collect(flags);
	}

	/// <summary>
	/// Given an actor, returns the flags of fields containing it (optionally only fields carrying
	/// flt); otherwise a copy of the sentence-level flags.
	/// </summary>
	public IList<string> Flags(IMeta of = null, string flt = null) {
		if (of != null)
				return CollectFlags(of, flt, true);
		return _flags.Clone();
	}

	/// <summary>
	/// A break is needed when either side asks for one or the two sentences have different
	/// subjects; BreakAfter mirrors this with the break flags swapped.
	/// </summary>
	public bool BreakBefore(Sentence s) {
		if (break_after || s.break_before)
				return true;
		if (!SameSubject(s))
				return true;
		return false;
	}

	public bool BreakAfter(Sentence s) {
		if (break_before || s.break_after)
				return true;
		if (!SameSubject(s))
				return true;
		return false;
	}

	/// <summary>
	/// Compares subject groups as multisets: equal counts, and removing each of this group's
	/// members from a copy of the other must empty it. {A,B} vs {B,A} matches; {A,A} vs {A,B}
	/// leaves B and fails.
	/// </summary>
	public bool SameSubject(Sentence b) {
		if (subject_group == null) {
			if (b.subject_group == null)
					return true;
			return false;
		} 
		
		if (b.subject_group == null)
				return false;

		if (subject_group.Count != b.subject_group.Count)
				return false;
		
		var al = new List<IMeta>(b.subject_group);

		foreach (var x in subject_group) {
			al.Remove(x);
		}

		return al.Count == 0;
	}

	/// <summary>
	/// The "tail" operation renders without the subject field; every other operation includes it.
	/// </summary>
	public string Render(Grammar gmx, IMeta ctx, IList<string> flags,
	string op, char mode = ' ') {
		return Render(gmx, op == "tail" ? false : true);
	}

	/// <summary>
	/// Only the first field is rendered in subject position for pronoun tracking, and null
	/// renderings from hidden fields add nothing.
	/// </summary>
	public string Render(Grammar ctx, bool subj = true) {
		string ret = "";

		foreach (var f in fields) {
			if (!subj && f.is_subject)
					continue;
			string fs = f.Render(ctx, f == fields[0]);
			if (fs != null)
					ret += fs;
		}
		return ret;
	}

	public override string ToString() {
		return Render(null);
	}

	/// <summary>
	/// When built with an about-role and no logic mode, fields 0 and 1 are that role and a space,
	/// so index 2 holds the first parsed piece.
	/// </summary>
	public bool TestVerb(string verb) {
		return fields.Count > 2 && fields[2].type == FieldType.Word
		&& fields[2].word == verb;
	}

	/// <summary>
	/// Mutates this sentence: each field whose actor group contains el, as judged by ContainedRoot,
	/// is narrowed to el alone.
	/// </summary>
	public Sentence SingleOut(IMeta el, bool subj = true) {
		foreach (Field f in fields) {
			if (f.actors == null) continue;
			if (!subj && f.is_subject) continue;
			if (el.ContainedRoot(f.actors))
					f.actor = el;
		}
		return this;
	}

	/// <summary>
	/// An actor matches a field either directly or through its node; the flags of each matching
	/// field are merged with SetAdd.
	/// </summary>
	public List<string> CollectFlags(IMeta act, string flag = null, bool subj = true) {
		var fls = new List<string>();
		foreach (Field f in fields) {
			if (!subj && f.is_subject) continue;
			if (f.actors != null && f.flg != null) {
				if (flag != null && !f.flg.Contains(flag)) continue;
				foreach(IMeta a in f.actors) {
					if (a == act || a.node == act) {
						foreach (var fl in f.flg) fls.SetAdd(fl);
						break;
					}
				}
			}
		}
		return fls;
	}

	public IList<IMeta> Collect(bool subj) { return Collect(null, subj); }

	/// <summary>
	/// Gathers actors across fields with SetAdd, optionally only from fields carrying the flag and
	/// optionally skipping the subject.
	/// </summary>
	public IList<IMeta> Collect(string flag = null, bool subj = true) {
		var ret = new List<IMeta>();
		foreach (Field f in fields) {
			if (!subj && f.is_subject) continue;
			if (f.actors == null) continue;
			if (flag != null && (f.flg == null || !f.flg.Contains(flag))) continue;
			foreach (IMeta act in f.actors) {
				ret.SetAdd(act);
			}
		}
		return ret;
	}

	/// <summary>
	/// Filters cnd in place: unless noit is false, it drops roles already used by the previous
	/// bracket, then drops those matching exclude.
	/// </summary>
	List<IMeta> FilterIt(
	List<Role> cnd,
	IList<IMeta> they,
	Predicate<Role> exclude,
	bool noit) {
		if (cnd == null) return null;
		if (noit && they != null) 
				cnd.RemoveAll(they.Contains);
		if (exclude != null)
				cnd.RemoveAll(exclude);
		return cnd.Cast<IMeta>().ToList();
	}

	/// <summary>
	/// Used only by Persist to create an empty instance.
	/// </summary>
	private Sentence() {}

	/// <summary>
	/// Fields must be added here, because is_subject dereferences the back reference set on this
	/// line.
	/// </summary>
	private void AddField(Field f) {
		f.sentence = this;
		fields.Add(f);
	}

	public delegate bool Verify(Sentence sen);

	/// <summary>
	/// The copy records the source as parent_fact, so it shows up among the source's children;
	/// fields and flag lists are copied rather than shared.
	/// </summary>
	public Sentence(Sentence sent, IMeta nsubj = null) {
		parent_fact = sent;
		plot = sent.plot;
		pattern = sent.pattern;
		template = sent.template;
		break_before = sent.break_before;
		break_after = sent.break_after;
		reset_before = sent.reset_before;
		subject_index = sent.subject_index;
		fields = new List<Field>();
		foreach (Field f in sent.fields) {
			AddField(new Field(f));
		}
		_flags = new List<string>(sent._flags);
		_all_flags = new List<string>(sent._all_flags);
		_all_field_flags = new List<string>(sent._all_field_flags);
	}

	public Sentence(string str, List<string> f = null) {
		if (f != null) { _flags = new List<string>(f); _all_flags = new List<string>(f); }
		AddField(new Field(str, FieldType.String));
	}

	public Sentence(IMeta abt, string str, List<string> f = null) {
		if (f != null) { _flags = new List<string>(f); _all_flags = new List<string>(f); }
		subject_index = fields.Count;
		AddField(new Field(abt));
		AddField(new Field(str, FieldType.String));
	}

	public Sentence(string str, string flags)
	: this(str, new StringList(flags, ',').list) {}

	/// <summary>
	/// With proc set, braces become "[@...]" word brackets. A leading '/' selects logic mode: the
	/// subject is hidden and no space follows it. Each bracket may start with a mode mark (', ^ or
	/// /, where '/' turns its result into a flag), then '~' to allow roles already used, then a
	/// type mark (@ word, $ text choice, % percentage, &amp; count, &gt; whole group, none for one
	/// random actor), with an optional ".detail" suffix.
	/// </summary>
	public Sentence(string input,
	IEnumerable<Role> col,
	Role abt = null,
	Predicate<Role> exclude = null,
	Verify ver = null,
	bool proc = true)
	{
		bool ok = true;
		if (proc) {
			input = input.RightOf('@');
			input = input.Replace("{", "[@").Replace("}", "]");
		}
		bool logic = Mode(ref input, '/');

		List<IMeta> oth = null;

		if (abt != null) {
			AddField(new Field(abt));
			if (!logic) AddField(new Field(" ", FieldType.String));
			oth = new List<IMeta> { abt };
		}

		while (ok && input.Length > 0) {
			int i = input.IndexOf('[');
			if (i < 0) {
				AddField(new Field(input, FieldType.String));
				input = "";
				break;
			}
			if (i > 0) AddField(new Field(input.Substring(0, i), FieldType.String));
			input = input.Substring(i+1);
			int e = input.IndexOf(']');
			if (e < 0) e = input.Length;
			string inbr = input.Substring(0, e);
			input = e < input.Length ? input.Substring(e+1) : "";

			char expl = Mode(ref inbr, new char[] { '\'', '^', '/' });
			bool noit = !Mode(ref inbr, '~');
			char typ = Mode(ref inbr, new char[] { '%', '&', '$', '>', '@' });
			bool flag = expl == '/';
			int dot = inbr.IndexOf('.');
			string detail = null;
			if (dot >= 0) {
				detail = inbr.Substring(dot+1);
				inbr = inbr.Substring(0, dot);
			}
			if (typ == '@') {
				AddField(new Field(inbr, FieldType.Word));
				continue;
			}
			if (typ == '$') {
				// The text comes from the '|'-separated alternatives through StringList.Get; an
				// empty result fails the whole sentence. Under '/', the text becomes a pending
				// flag instead of visible text.
				string st = new StringList(inbr, '|').Get(false);
				if (!string.IsNullOrEmpty(st))
						if (flag) _flags.Add(st);
						else AddField(new Field(st, FieldType.String));
				else ok = false;
				continue;
			} 
			// With no role collection (as in Parse), actor brackets are dropped silently.
			if (col == null) continue;

			int cn = -1;
			int percent = 1;
			// A leading number sets the amount: "30 guards" with '%' keeps a 0.3 fraction via
			// RndFloat, and with '&' keeps 30 via RndCount.
			if (typ == '%' || typ == '&') {
				cn = inbr.IndexOf(' ');
				if (cn >= 0) {
					percent = System.Convert.ToInt32(inbr.Substring(0, cn));
					inbr = inbr.Substring(cn+1);
				}
			}
			// Rewrites the bracket into the query form Element.Collect expects; a leading '*'
			// limits the search to the about-role alone.
			inbr = inbr.Replace('|', ',');
			inbr = inbr.Replace("<", "roles=");
			bool only = Mode(ref inbr, '*');
			
			var all = FilterIt(
				Element.Collect(inbr,
					only ? new List<Role> { abt } : col, "kinds"),
				oth, exclude, noit && !only);
			if (all == null || all.Count == 0) {
				ok = false;
				continue;
			}
			if (typ == '>') {
				AddField(new Field(all, detail, expl,
				_flags) { type = flag ? FieldType.ListHidden : FieldType.List });
			} else if (typ == '%' || typ == '&') {
				if (cn >= 0) {
					if (typ == '%')
							all = all.RndFloat<IMeta>(.01F * percent);
					else all = all.RndCount<IMeta>(percent);
					if (all.Count == 0) ok = false;
					else AddField(new Field(all, detail, expl,
					_flags) { type = flag ? FieldType.ListHidden : FieldType.List });
				}
				else if (flag) {
						// The count becomes a pending flag, and continue skips the reset below, so
						// that flag passes to the next actor field.
						_flags.Add(all.Count.ToString());
						continue;
				}
				else AddField(new Field(all, detail, expl,
					_flags) { type = FieldType.ListCount });
			} else {
				IMeta as_one = all.Rnd<IMeta>();
				all.Clear();
				all.Add(as_one);
				AddField(new Field(all, detail, expl,
				_flags) { type = flag ? FieldType.ListHidden : FieldType.List });
			}

			// Chosen actors become the exclusion set for the next bracket unless it uses '~'.
			oth = new List<IMeta>(all);

			// The pending list was handed to the field as its own flags, so a new list is started
			// for the next field.
			_flags = new List<string>();

			if (!ok) break;
		}

		if (ok) {
			// Storing the index keeps the subject findable after its type is switched to
			// ListHidden.
			if (subject_field != null && logic) {
				subject_index = fields.IndexOf(subject_field);
				subject_field.type = FieldType.ListHidden;
			}

			foreach (Field f in fields) {
				if (f.flg == null) continue;
				foreach (string fl in f.flg)
					if (!_all_field_flags.Contains(fl))
							_all_field_flags.Add(fl);
			}

			// Sentence-level flags left at this point are only those after the last actor bracket;
			// they are merged after the field flags.
			_all_flags = new List<string>(_all_field_flags);

			foreach (string fl in _flags) {
				if (!_all_flags.Contains(fl))
						_all_flags.Add(fl);
			}
			if (ver != null) ok = ver(this);
		}

		// Failure leaves no fields, so valid is false.
		if (!ok) {
			fields.Clear();
		}
	}

	public static string Parse(string input, string par)
	{
		return Parse(input).Replace("*", par);
	}

	/// <summary>
	/// Runs without roles and without brace conversion, so only literal text and word or
	/// text-choice brackets render; an invalid result returns the input unchanged.
	/// </summary>
	public static string Parse(string input)
	{
		List<Role> all = null;
		var sent = new Sentence(input, all, null, null, null, false);
		if (sent.valid) return sent.ToString();
		return input;
	}

	/// <summary>
	/// Strips one leading character when it matches and reports whether it did.
	/// </summary>
	public static bool Mode(ref string str, char t) {
		if (string.IsNullOrEmpty(str)) return false;
		if (str[0] == t) {
			str = str.Substring(1);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the stripped leading character, or ' ' when none of the candidates match.
	/// </summary>
	public static char Mode(ref string str, char[] t) {
		if (string.IsNullOrEmpty(str)) return ' ';
		if (t.Contains(str[0])) {
			char c = str[0];
			str = str.Substring(1);
			return c;
		}
		return ' ';
	}

	/// <summary>
	/// Field and Sentence members are registered by name, including the private flag lists, known
	/// and each field's back reference. These strings must be kept in step with the declarations by
	/// hand.
	/// </summary>
	public static void Persist(Engine.Persistor gate) {
		gate.AddNew<Sentence.Field>("ftype,actor,flg,word,mode,sentence");
		gate.AddClass(typeof(Sentence), (x,o,d) => {
			if (o == PersistOp.Create) return new Sentence();
			return d;
		}, "plot,key,blocking,ignore,forget,fields,subject_index,parent_fact,"
		+	"pattern,template,tail,break_before,break_after,reset_before,"
		+	"_flags,_all_flags,_all_field_flags,known");
		gate.AddList<Sentence>();
	}
}
}
