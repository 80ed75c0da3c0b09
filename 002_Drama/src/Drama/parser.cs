/*
 * Turns lines of an English-like script into typed definitions. Parse splits lines into sentences,
 * hides quoted text behind @n@ literal tokens, and stores each sentence holding a keyword as a
 * Phrase of names and terms. Compile, run after parsing, resolves these texts into shared Word
 * objects and records syntax forms and classifiers in the Lexicon. It then attaches components and
 * relations, and creates a TypeElement for each kind once its parent kinds have types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Engine;
 
namespace Drama
 {
public class Parser
{
/// <summary>
/// Counts from an "A out of B," sentence prefix, reset to 1 for each sentence and copied into each
/// Phrase.
/// </summary>
private int ifa;
private int ira;

private class Name
	{
	public string		a, the;
	public string		text;
	public List<Word>	terms;
	public Phrase		phrase;
	public int			mincnt = 1, maxcnt = 1;
	public Name()		{ }
	}

private class TermBase
	{
	public string	quant;
	public int		mincnt = 1, maxcnt = 1;
	public TermBase() { }
	}

private class Phrase : TermBase
	{
	public int				ira = 1, ifa = 1;
	public string			keyword;
	public Word				key;
	public List<Name>		names = new List<Name>(4);
	public List<Term>		terms = new List<Term>(4);
 
	/// <summary>
	/// Gives the key under which a Word files this phrase's facts: "1" when unconditional,
	/// otherwise for example "2/3"; the implicit string conversion lets Compile pass a Phrase as
	/// that key.
	/// </summary>
	public string Limiter()
		{
		if (ira == ifa) return "1";
		return ira+"/"+ifa;
		}

	public static implicit operator string(Phrase phr)
		{
		return phr.Limiter();
		}

	public override string ToString()
		{
		var ret = keyword;
		if (ira != ifa) ret += "{" + ira + "/" + ifa + "}";
		ret += "(";
		foreach (var n in names) { ret += n.text + ";"; }
		ret += ")(";
		foreach (var t in terms) { ret += (t.comp?t.mincnt+"-"+t.maxcnt:"") + t.term+";"; }
		ret += ")";
		return ret;
		}
	}

private class Term : TermBase
	{
	public bool				a;
	public string			term;
	public List<Word>		terms;

	public Term(string kind = null, int i = 0)
		{
		term = kind; mincnt = maxcnt = i;
		}
	public Term(int i) : this(null,i)
		{
		}

	/// <summary>
	/// True once a count was read: the term "3 rings" gets 3 for both counts and so becomes a
	/// component.
	/// </summary>
	public bool comp { get { return mincnt != 0 || maxcnt != 0; } }
	}

private class Limit
	{
	public Dictionary<Word,List<Word>> relations = new Dictionary<Word,List<Word>>();
	public List<Term> comps = new List<Term>();
	public HashSet<Word> kinds = new HashSet<Word>();

	public Limit()
		{
		}
	}

private class Word : Limit
	{
	public Parser	parser;
	public string			text;
	public string			id;
	public IMeta			meta;
	public bool				compound;
	public bool				kind;
	public bool				inst;
	public TypeElement		kobj;
	public bool				kabs, kdef, kexp;
	public List<Name>		left = new List<Name>();
	public Dictionary<string,Limit>	limits = new Dictionary<string, Limit>();
	public HashSet<Word>	rev = new HashSet<Word>();

	public Word(Parser p)
		{
		parser = p;
		}
	public bool plain { get { return text != null && !text.Contains(' '); } }

	public override string ToString() { return text; }

	public bool Is(Word k)
		{
		return kinds.Contains(k);
		}

	/// <summary>
	/// "1" maps to the word itself, so unconditional facts live on the Word's own Limit fields;
	/// other keys use the Limit held in limits.
	/// </summary>
	public Limit Limit(string lim = "1")
		{
		if (lim == "1") return this;
		return limits.Set(lim);
		}

	public void AddKind(string lim, Word knd)
		{
		Limit(lim).kinds.Add(knd);
		}

	public void AddComponent(string lim, Term knd)
		{
		Limit(lim).comps.Add(knd);
		}

	/// <summary>
	/// An is/are relation to a non-compound word records it as a kind of this one and flags it as a
	/// kind; other relations are listed under the relation word.
	/// </summary>
	public void AddRelation(string lim, Word rel, Word b)
		{
		if ((rel.text == "is" || rel.text == "are") && !b.compound)
			{
			this.Limit(lim).kinds.Add(b);
			b.kind = true;
			return;
			}
		Limit(lim).relations.Set(rel).SetAdd(b);
		}
	public void AddRelation(string lim, Word rel, List<Word> terms)
		{
		// With is/are and two or more words, the last word is the relation and the rest form a
		// compound target, so [door, colour] gives relation colour with target door.
		var f = terms.Count-1;
		if ((rel.text == "is" || rel.text == "are") && f > 0)
			{
			AddRelation(lim, terms[f], parser.Compound(terms.GetRange(0,f)));
			return;
			}
		AddRelation(lim, rel, parser.Compound(terms));
		}
	}

private class WConnector : Connector<Word,Word>
	{
	public WConnector(Exits e = null)
		: base(e)
		{
		}
	}

/// <summary>
/// Parse takes the first entry found in a sentence, so "is of" and "has no" must precede "is" and
/// "has".
/// </summary>
private static List<string>		keywords	= Stringer.MakeFlags("is of,are of,is,are,has no,have no,has,have",',');

private List<Phrase>			phrases		= new List<Phrase>();
private Dictionary<string,string>literals	= new Dictionary<string,string>();
private Dictionary<string,Word>	words		= new Dictionary<string,Word>();

private HashSet<Word>			noun		= new HashSet<Word>();
private HashSet<Word>			patt		= new HashSet<Word>();
private HashSet<Word>			kind		= new HashSet<Word>();
private HashSet<Word>			inst		= new HashSet<Word>();

/// <summary>
/// Keyed by list content, so equal word lists share one compound Word.
/// </summary>
private Dictionary<List<Word>,Word> compounds = new Dictionary<List<Word>,Word>(new EnumerableComparer<Word>());

private Word			word;
private Word			syntax;
private Word			clsfr;

private static TypeElement NewType(string t, string s)
	{
	return Global.NewType(t, string.IsNullOrEmpty(s) ? null : s, false);
	}

private static string Escape(string sen)
	{
	return sen;
	}

private static string UnEscape(string sen)
	{
	// Possessives become dots, and a '~' part moves after the dotted segments: "door's handle"
	// gives "door.handle", "x~y" gives "y.x".
	sen = sen.Replace("'s ", ".");
	var chn = sen.Splitter('~');
	var seg = chn[chn.Length-1].Splitter('.');
	chn = chn.Take(chn.Length-1).ToArray();
	chn = chn.Concat(seg.Reverse()).ToArray();
	return String.Join(".",chn.Reverse());
	}

private static bool Prefix(ref string str, string flg)
	{
	foreach (var s in Stringer.MakeFlags(flg,','))
		if (str.StartsWith(s))
			{
			str = str.Substring(s.Length).Trim();
			return true;
			}
	return false;
	}

/// <summary>
/// Reads a leading count ending in a space, e.g. "3 rings" gives 3 and leaves "rings"; if a
/// non-digit comes before any space, str is unchanged and def is returned.
/// </summary>
private static int Number(ref string str, int def = 1)
	{
	int i;
	for (i = 0; i < str.Length; i++)
		if (! "0123456789".Contains(str[i]))
			if (str[i] != ' ')
				return def;
			else
				break;
	if (i > 0)
		{
		// An all-digit string such as "12" ends the loop without a space and yields 12, leaving
		// str empty.
		def = str.Substring(0,i).ToInt(def);
		str = str.Substring(i).TrimStart();
		}
	return def;
	}

private static List<string> ParseList(string l, bool trm = true)
	{
	var ret = new List<string>();
	l = l.Replace(" and ",",");
	foreach (var p in l.Splitter(','))
		{
		// Padding lets " an " match a leading article, so "an apple" becomes "a apple"; empty
		// pieces are dropped.
		var s = " " + UnEscape(p) + " ";
		if (trm) s = s.Replace(" an ", " a ");
		s = s.Trim();
		if (s.Length > 0) ret.Add(s);
		}
	return ret;
	}

private static bool ParseCheck(List<string> chk, string str)
	{
	if (chk.Contains(str))
		{
		chk.RemoveAll(o => o == str);
		return true;
		}
	return false;
	}

private void ParseCommand(string key, string left, string right)
	{
	var pha = new Phrase();
	pha.keyword = key;
	pha.key = ParseWord(key);
	pha.ifa = ifa;
	pha.ira = ira;

	var terms = pha.terms;
	var names = pha.names;

	var cs = ParseList(right,true);
	List<string> ustn;

	// Only the plural keywords split the left side into several names.
	if (Stringer.TestFlagsAny("are,have,have no",key,','))
		ustn = ParseList(left,true);
	else
		{
		ustn = new List<string>();
		ustn.Add(UnEscape(left));
		}
	var us = ustn;

	foreach (var c in cs)
		{
		var str = c;
		// A leading "a " is kept as a flag, and a leading count, defaulting to 0, sets the term's
		// min and max.
		var pf = Parser.Prefix(ref str,"a ");
		var mc = Parser.Number(ref str, 0);
		terms.Add(new Term(str,mc) { a = pf });
		}

	foreach (var u in us)
		{
		var n = new Name();
		n.phrase = pha;
		names.Add(n);

		var str = u;
		// "a"/"an" set a, while "the" or no article sets the, the latter to an empty string;
		// Compile makes the first kinds and the rest instances.
		if (Prefix(ref str,"a ,A "))
			n.a = "a";
		else if (Prefix(ref str,"an ,An "))
			n.a = "an";
		else if (Prefix(ref str,"the ,The "))
			n.the = "the";
		else
			n.the = "";
		n.mincnt = n.maxcnt = Number(ref str);

		n.text = str;
		}

	phrases.Add(pha);
	}

private string ParseLiteral(string s)
	{
	// Tokens are expanded first, so a literal's key is its plain text; a new one gets
	// "@"+words.Count+"@", e.g. "@0@" for the constructor's first word.
	if (s.Length > 0) s = UnparseLiteral(s);
	var ret = literals.Get(s);
	if (ret == null)
		{
		ret = "@" + words.Count + "@";
		words.Add(ret, new Word(this) { text = s, id = ret });
		literals.Add(s,ret);
		}
	return ret;
	}

private string UnparseLiteral(string s)
	{
	return
		s.Parse('@','@', o => words["@"+o+"@"].text);
	}

public void ParseFiles(string fld)
	{
	foreach (var fn in Directory.EnumerateFiles(fld,"*.txt"))
		foreach (var ln in File.ReadLines(fn))
			Parse(ln);
	}

public void ParseResource(string resname)
	{
	foreach (var ln in Stringer.LoadResource("Script." + resname,"txt"))
		Parse(ln);
	}

public void Parse(string line)
	{
	// Quoted text becomes tokens before the split, so dots inside quotes do not end sentences;
	// parenthesised text is then dropped.
	line = 
		line.Parse('"','"', ParseLiteral);
	line = 
		line.Parse('(', ')', o => "");
	foreach (var sen in line.Splitter('.'))
		{
		var s = sen.Trim();
		if (s.Length == 0) continue;
		s = Escape(s);
		ira = ifa = 1;
		var n = s.IndexOf(" out of ");
		// "2 out of 3, the box has a key" sets ira 2 and ifa 3 and keeps " the box has a key";
		// without the comma the sentence is skipped.
		if (n >= 0)
			{
			ira = s.Substring(0,n).ToInt(0);
			s = s.Substring(n+8);
			n = s.IndexOf(",");
			if (n < 0) continue;
			ifa = s.Substring(0,n).ToInt(0);
			s = s.Substring(n+1);
			}
		foreach (var s1 in keywords)
			{
			var s0 = " " + s1 + " ";
			n = s.IndexOf(s0);
			if (n >= 0)
				{
				ParseCommand(s1, s.Substring(0,n).Trim(), s.Substring(n+s0.Length).Trim());
				break;
				}
			}
		}
	}
 
private Word ParseWord(string w)
	{
	w = ParseLiteral(w);
	return words[w];
	}

private Word Compound(Word w) { return w; }

/// <summary>
/// Compound Words are cached in compounds but not added to words, so loops over words.Values never
/// visit them.
/// </summary>
private Word Compound(List<Word> cmp)
	{
	if (cmp.Count == 1) return cmp[0];
	var ret = compounds.Get(cmp);
	if (ret == null)
		{
		ret = new Word(this);
		ret.text = cmp.ToListing(".",".");
		ret.compound = true;
		compounds.Set(cmp,ret);
		}
	return ret;
	}

private Word Keyword(string kwd, string kinds = null)
	{
	var ret = words[ParseLiteral(kwd)];
	ret.kinds = new HashSet<Word>(Stringer.MakeFlags(kinds,',').Select(ParseWord));
	return ret;
	}

public Parser()
	{
	word		= Keyword("word",null);
	syntax		= Keyword("syntax form","word");
	clsfr		= Keyword("kind classifier","word");

	Keyword("preposition","word class");
	Keyword("conjunction","word class");
	Keyword("preposition","word class");
	Keyword("noun","word class");
	Keyword("adnoun","word class");
	Keyword("verb","word class");
	Keyword("adjective","word class");
	Keyword("pronoun","word class");
	Keyword("pattern","word class");

	Keyword("is","word");
	Keyword("of","preposition");
	Keyword("is of");
	Keyword("and","conjunction");
	Keyword("plural","syntax form");
	Keyword("singular","syntax form");
	Keyword("past","syntax form");

	Keyword("abstract","kind classifier");
	Keyword("defining","kind classifier");
	Keyword("explicit","kind classifier");
	}

private bool ParseSyntax(Lexicon lex, Phrase p, Name n)
	{
	// Matches e.g. "mice is mouse's plural": the term becomes [mouse, plural], and mouse's lexicon
	// meta, or the Word if none, is assigned to "mice" under "plural".
	if (p.keyword == "is" && n.terms.Count == 1 && p.terms.Count == 1 && p.terms[0].terms.Count == 2 && p.terms[0].terms[1].Is(syntax))
		{
		var n0 = n.terms[0];
		var t0 = p.terms[0].terms[0];
		var t1 = p.terms[0].terms[1];

		object o0 = lex.Meta(t0.text);
		if (o0 == null)
			{
			o0 = t0;
			lex.Assign(t0.text, t0);
			}

		lex.Assign(n0.text, t1.text, o0);
		return true;
		}

	// "X is abstract", "defining" or "explicit" only flags X for when its type is created;
	// returning true keeps the name off its words' left lists.
	if (p.keyword == "is" && n.terms.Count == 1 && p.terms.Count == 1 && p.terms[0].terms.Count == 1 && p.terms[0].terms[0].Is(clsfr))
		{
		var n0 = n.terms[0];
		var t0 = p.terms[0].terms[0];

		if (t0.text == "abstract")	n0.kabs = true;
		if (t0.text == "defining")	n0.kdef = true;
		if (t0.text == "explicit")	n0.kexp = true;
		return true;
		}

	return false;
	}
 
public bool Compile(Lexicon lex)
	{
	foreach (var p in phrases)
		{
		foreach (var nm in p.names) nm.terms = CompileChain(nm.text).Select(ParseWord).ToList();
		}

	foreach (var p in phrases)
		{
		foreach (var t in p.terms)
			{
			var terms = new List<string>(CompileChain(t.term));
			t.terms = terms.Select(ParseWord).ToList();
			}
		}

	foreach (var p in phrases)
		{
		foreach (var n in p.names)
			{
			if (ParseSyntax(lex,p,n))
				continue;
			foreach (var t in n.terms)
				t.left.Add(n);
			}
		}

	var done = new HashSet<Name>();
	foreach (var w in words.Values)
		{
		var pattn = w.text.Contains("[") || w.text.Contains("]") || w.text.Length == 0;
		if (pattn) patt.Add(w);

		foreach (var n in w.left)
			{
			var phr = n.phrase;
			Word wc = w;
			if (pattn == false)
				{
				if (n.a != null) w.kind = true;
				if (n.the != null) w.inst = true;
				// A multi-word name sits in the left list of each of its words; done applies its
				// phrase once, to the compound of them all. Pattern words take the phrase
				// directly.
				if (!done.Add(n)) continue;
				wc = Compound(n.terms);
				}
			foreach (var t in phr.terms)
				{
				// Counted terms and has/have phrases give components; any other keyword, including
				// "has no", becomes a relation named by the keyword word, filed under the phrase's
				// limiter.
				if (t.comp || phr.keyword == "has" || phr.keyword == "have")
					wc.AddComponent(phr, t);
				else
					wc.AddRelation(phr, phr.key, t.terms);
				}
			}
		}

	foreach (var w in words.Values)
		{
		if (w.kind)
			{
			if (TypeElement.Types.ContainsKey(w.text)) w.kobj = TypeElement.Types[w.text];
			kind.Add(w);
			}
		if (w.inst) inst.Add(w);

		if (w.plain && lex.Meta(w.text) == null)
			if (w.kind || w.inst)
				lex.Assign(w.text, w);
		}

	// Each pass keeps the kinds still without a type and creates one for each kind whose parents
	// all have types, so chains resolve over passes; the loop stops when a pass creates none.
	bool did = true;
	while (did)
		{
		did = false;
		kind = new HashSet<Word>(kind.Where(o => o.kobj == null));
		if (kind.Count == 0) break;
		foreach (var w in kind)
			{
			if (w.kinds.All(k => k.kobj != null))
				{
				did = true;

				var kt = w.kinds.Select(k => k.kobj.type).ToListing(",",",");
				var eb = NewType(w.text, kt);
				w.kobj = eb;
				if (w.kabs) eb.Abstract();
				if (w.kdef) eb.Defining();
				if (w.kexp) eb.SetDetailBool("explicit",true);

				// An is-phrase whose single term is [w, key] sets that detail, so "\"red\" is
				// cat's colour" gives cat colour=red after tokens are expanded.
				var defs = phrases.Where(o => o.keyword == "is" && o.terms.Count == 1 && o.terms[0].terms.Count == 2 && o.terms[0].terms[0] == w).ToList();
				foreach (var phr in defs)
					{
					var key = phr.terms[0].terms[1];
					foreach (var dct in phr.names)
						w.kobj.AddDetail(key.text,UnparseLiteral(dct.text).Replace(", ",",").Replace("#","@"));
					}
				}
			}
		}

	return true;
	}

private string[] CompileChain(string term)
	{
	return term.Splitter('.');
	}

private bool CompilePhrase(Phrase pha)
	{
	return true;
	}
} 

} 
