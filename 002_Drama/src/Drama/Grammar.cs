/*
 * Tracks which actor ids have already been named, so that the first mention renders the long form
 * and later ones the short form. It also keeps the last listed actors in they, and ProcessWord
 * uses them to make the following verb agree. Push saves a snapshot of all this state on a linked
 * stack, and Pop restores it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Adventure;
using Engine;

namespace Drama
{
	// Determine printing behaviours of roles.
	public class Grammar : Element {
		/// <summary>
		/// Mode markers passed to Render. ActorName maps Gen to forms such as "your" and "my", Acc
		/// to "me", and anything else to the plain form.
		/// </summary>
		public const char Gen  ='\'';
		public const char Acc  ='^';
		public const char Nom  =' ';

		public bool debug;
		public bool break_all;

		public List<string> known=new List<string>(),
		unknown=new List<string>(),
		all=new List<string>();

		public Dictionary<string, string> known_title = new Dictionary<string,string>();

		public bool no_titles;

		public string it,she,he,word,you,I;
		public List<string> all_titles = new List<string> ();
		public List<IMeta> they = new List<IMeta>();
		public List<Role> pool;
		public Grammar stack;

		public string longname = "long name";
		public string shortname="short name";
		public string pronoun="pronoun";

		public Grammar ()
		{
		}

		/// <summary>
		/// The they list is always copied. With clone false, the known, unknown and title
		/// collections are shared, so changes made through either instance show up in both.
		/// </summary>
		public Grammar (Grammar src, bool clone = false)
		{
			no_titles = src.no_titles;
			break_all = src.break_all;
			it=src.it;
			he=src.he;
			she=src.she;
			you=src.you;
			I=src.I;
			they = new List<IMeta>(src.they);
			word = src.word;
			pool = src.pool;
			longname = src.longname;
			shortname = src.shortname;
			pronoun = src.pronoun;

			if (clone) {
				known=new List<string>(src.known);
				unknown=new List<string>(src.unknown);
				known_title=new Dictionary<string, string>(src.known_title);
				all=new List<string>(src.all);
				all_titles = new List<string>(src.all_titles);
			} else {
				known=src.known;
				unknown=src.unknown;
				known_title=src.known_title;
				all=src.all;
				all_titles=src.all_titles;
			}
		}

		public void SetPronoun(IMeta e, bool force=false) {
			they.Clear();
			they.Add(e);
		}

		public void Reset() {
			they.Clear();
			word=null;
		}

		/// <summary>
		/// Defaults to cloning, so ids added to known after a Push are dropped again by the
		/// matching Pop. Each snapshot links to the previous top through its own stack field.
		/// </summary>
		public void Push(bool clone=true) {
			Grammar push=new Grammar(this, clone);
			push.stack=stack;
			stack=push;
		}
		/// <summary>
		/// Does nothing when nothing was pushed. Otherwise it adopts the snapshot's collections
		/// themselves and unlinks it, so the next Pop restores the entry below.
		/// </summary>
		public void Pop() {
			if (stack==null) return;
			Grammar pop=stack;
			no_titles=pop.no_titles;
			break_all=pop.break_all;
			it=pop.it;
			she=pop.she;
			he=pop.he;
			you=pop.you;
			I=pop.I;
			they=new List<IMeta>(pop.they);
			word=pop.word;
			pool=pop.pool;
			longname = pop.longname;
			shortname = pop.shortname;
			pronoun=pop.pronoun;
			known=pop.known;
			unknown=pop.unknown;
			known_title=pop.known_title;
			all=pop.all;
			all_titles=pop.all_titles;
			stack=pop.stack;
		}

		/// <summary>
		/// The first call for an id renders oplong and records the id as known, removing it from
		/// unknown. Later calls render opshrt, for example "long name" first and "short name"
		/// after.
		/// </summary>
		public string ActorName(IMeta cnt, string oplong = "long name", string opshrt="short name", char mode=Nom, bool list=false) {
			cnt=cnt.metaroot;
			string id=cnt.id,r=id;

			if (known.Contains(id))
				r = cnt.Render(opshrt, mode);
			else {
				known.Add(id);
				unknown.Remove(id);
				r=cnt.Render(oplong, mode);
			}

			return r;
		}

		public string ActorName(IMeta cnt, char mode, bool list=false) {
			cnt=cnt.metaroot;
			string id=cnt.id;
			string a;

			if (id==you) return (mode==Gen) ? "your" : "you";
			if (id==I) return (mode==Acc) ? "me" : (mode==Gen) ? "my" : "I";
			// While pronoun still holds its default, Render is called directly, so the id is not
			// added to known.
			if (id == it || id == he || id == she) {
				// If no desc have been set, use the regular name.
				if (pronoun == "pronoun")
					a = cnt.Render (pronoun, mode);
				else
					a=ActorName(cnt, pronoun, pronoun, mode, list);
			} else
				a=ActorName(cnt, longname, shortname, mode, list);
			return a;
		}

		// This function returns the plural pronoun if the collection has several actors. Otherwise it returns the actor's pronoun.
		public string ActorsPronoun(IList<IMeta> lst,  char mode=Nom) {
			// If there are more than one actor in the collection, the plural pronoun is used.
			if (lst.Count>1) {
				if (mode==Gen) return "their";
				else if (mode==Acc) return "them";
				else return "they";
			}

			// Otherwise, return the pronoun only since it's only one actor in the collection (does not matter if plural or not).
			else if (lst.Count==1) {
				// A single actor uses its own pronoun rendering, and an empty list yields "".
				return lst[0].Render(pronoun, mode);
			}
			return "";
		}

		public string DetailList(IList<IMeta> ls, string det, char mode=Nom) {
			// Accusative listings go through ActorsList, with det as both the long and short
			// option and rendering in Nom.
			if (mode==Acc) return ActorsList(ls, det, det, Nom);

			they.Clear();
			they.AddRange(ls);

			return ls
				.Select(l=>(l is Plot)?l:l.metaroot)
				.ToListingOp(det, mode: mode);
		}

		public string ActorsList(IList<IMeta> clc,  char spec=Nom) {
			return ActorsList(clc,longname,shortname,spec);
		}

		public string ActorsList(IList<IMeta> ls, string oplong = "long name", string opshrt="short name", char mode=Nom) {
			string s=ls.Select(l=>ActorName(l, oplong, opshrt, mode)).ToList().ToListingAnd();
			// they is set after rendering, so a following ProcessWord agrees with this list.
			they.Clear();	
			they.AddRange(ls);
			return s;
		}

		bool is_they_plural {
			// Plural when there are several actors, or when the single one has a plural node or is
			// you.
			get {return they.Count>1 || (they.Count==1 && ((they[0].node as Adventure.Node).plural || they[0].id==you)); }
		}

		bool is_they_I {
			get {return they.Count==1 && they[0].id==I; }
		}

		public string ProcessWord(string txt) {
			word=txt;

			// Since they is plural, adjust the accompagning word accordingly.
			if (is_they_plural) {
				switch (txt) {
				case "was": return "were";
				case "is where": return "are where";
				case "is": return "are";
				case "has": return "have";
				case "s": return null;
				}
			}

			else if (is_they_I) {
				switch (txt) {
				case "is where": return "am where";
				case "is" : return "am";
				case "has" : return "have";
				case "s": return null;
				}
			}

			else {
				if (txt == "s") return "s";
			}

			return txt;
		}

		// Parse actor tokens. Out of context actor tokens are replaced by a @
		public static string Parse(string input) {
			// Traced: "a [x] b [/y]" gives "a @ b ". Tokens starting with '/' are dropped
			// entirely, and an unclosed '[' consumes the rest of the input.
			string result = "";
			while (input.Length>0) {
				int b1=input.IndexOf('[');

				if (b1<0) {
					result+=input;
					input="";
				} else {
					result+=input.Substring(0, b1);
					input=input.Substring(b1+1);

					int b2=input.IndexOf(']');
					if (b2<0) b2=input.Length;
					string r=input.Substring(0, b2);
					input=(b2<input.Length) ? input.Substring(b2+1) : "";

					if (r.Length==0 || r[0]!='/') result+="@";
				}
			}
			return result;
		}

		public void AddKnown(string un) {
			// Skips duplicates, so each name is listed once.
			if (!known.Contains(un)) known.Add(un);
		}

		public void AddKnown(Role el) {
			AddKnown(el.unique_name);
		}

		// Add a known character using its id.
		public void AddKnownId(string id) {
			// Ids that do not resolve to a Role are ignored.
			Drama.Role el=Element.ElementFromId(id) as Drama.Role;
			if (el!=null) {
				AddKnown(el);
			}
		}
	}
}
