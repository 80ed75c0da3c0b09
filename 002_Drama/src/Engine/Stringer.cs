/*
 * Provides string helpers: character filters, separator-based flag lists, prefix stripping,
 * delimiter substitution, casing, splitting, wildcard patterns and reading text resources. The
 * flag functions all turn their list strings into lists through StringList. Items are split on the
 * separator with no trimming, so "a, b" holds " b", and an empty or null string gives an empty
 * list. Nothing here keeps state between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Engine
{
	public static class Stringer
	{
		public static string Alphanumeric (this string str, bool allow_space)
		{
			// Keeps letters, digits and whitespace characters; all others are dropped.
			return str.Filter(c => (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)));
		}
		public static string Filter (this string str, Func<char,bool> test)
		{
			return new string(str.Where(test).ToArray());
		}
		public static List<string> MakeFlags (string list, char sep = ',')
		{
			return new StringList(list,sep).list;
		}
		/// <summary>
		/// Returns the items of flags that also appear in list, keeping the order and duplicates of
		/// flags.
		/// </summary>
		public static List<string> FilterFlags (IList<string> flags, string list, char sep = ',')
		{
			var l = new StringList(list,sep).list;
			var r = new List<string>();
			foreach (var str in flags) {
				if (l.Contains(str)) r.Add(str);
			}
		 	return r;
		}
		/// <summary>
		/// Starts with the items of list, duplicates included, then appends each item of flags not
		/// already present.
		/// </summary>
		public static List<string> UnionFlags (IList<string> flags, string list, char sep = ',')
		{
			var l = new StringList(list,sep).list;
			var r = new List<string>(l);
			foreach (var str in flags) {
				if (!r.Contains(str)) r.Add(str);
			}
		 	return r;
		}
		public static bool TestFlagsAny (string flags, string list, char sep = ',')
		{
			return TestFlagsAny(new StringList(flags,sep).list,list,sep);
		}
		/// <summary>
		/// A null flags gives false. An empty list gives true. Otherwise the result is true if any
		/// listed item is in flags. Example: flags {a,b} and "c,b" give true.
		/// </summary>
		public static bool TestFlagsAny (IList<string> flags, string list, char sep = ',')
		{
			if (flags != null) {
				var l = new StringList(list,sep).list;
				if (l.Count == 0) return true;
				foreach (var str in l) {
					if (flags.Contains(str)) return true;
				}
			}
			return false;
		}
		public static bool TestFlagsAny (IList<string> flags, IList<string> flt)
		{
			if (flags != null) {
				if (flt.Count == 0) return true;
				foreach (var str in flt) {
					if (flags.Contains(str)) return true;
				}
			}
			return false;
		}
		public static bool TestFlagsAll (string flags, string list, char sep = ',')
		{
			return TestFlagsAll(new StringList(flags,sep).list,list,sep);
		}
		/// <summary>
		/// An empty list, or a null flags, gives true. Otherwise every listed item must be in
		/// flags. Example: flags {a} and "a,b" give false.
		/// </summary>
		public static bool TestFlagsAll (IList<string> flags, string list, char sep = ',')
		{
			if (flags != null) {
				var l = new StringList(list,sep).list;
				if (l.Count == 0) return true;
				foreach (var str in l) {
					if (!flags.Contains(str)) return false;
				}
			}
			return true;
		}
		public static bool TestFlagsAll (IList<string> flags, IList<string> flt)
		{
			if (flags != null) {
				if (flt.Count == 0) return true;
				foreach (var str in flt) {
					if (!flags.Contains(str)) return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Removes a leading marker character t and reports whether it was present. A null or empty
		/// str gives false.
		/// </summary>
		public static bool Mode (ref string str, char t)
		{
			if (string.IsNullOrEmpty(str)) return false;
			if (str[0] == t) {
				str = str.Substring(1);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the leading character and strips it if it is in t. Otherwise returns ' ', so a
		/// space in t cannot be told apart from no match.
		/// </summary>
		public static char Mode (ref string str, char[] t)
		{
			if (string.IsNullOrEmpty(str)) return ' ';
			if (t.Contains(str[0])) {
				char r = str[0];
				str = str.Substring(1);
				return r;
			}
			return ' ';
		}
		/// <summary>
		/// Replaces each ldlim...rdlim segment with map of its inner text. An unclosed segment runs
		/// to the end of the string. If map returns null and tst is true, the whole result is null;
		/// otherwise a null result adds nothing. Example: "Hi [name]!" with name mapped to "Bo"
		/// gives "Hi Bo!".
		/// </summary>
		public static string Parse (this string input, char ldlim, char rdlim, Func<string,string> map, bool tst = true)
		{
			string result = "";
			while (input.Length > 0) {
				int start = input.IndexOf(ldlim);
				if (start >= 0) {
					if (start > 0)
						result += input.Substring(0,start);
					input = input.Substring(start+1);
					var end = input.IndexOf(rdlim);
					if (end < 0) end = input.Length;
					var a = input.Substring(0,end);
					input = end < input.Length ? input.Substring(end+1) : "";
					var r = map(a);
					if (r == null && tst) return null;
					result += r;
					continue; 
				}
				result += input;
				input = "";
			}
			return result;
		}
		/// <summary>
		/// Text before the first sep, or the whole string when sep is absent.
		/// </summary>
		public static string LeftOf (string i, char sep) {
			string[] spl = i.Split(sep);
			return spl[0];
		}
		/// <summary>
		/// Text after the first sep, or the whole string when sep is absent.
		/// </summary>
		public static string RightOf (this string i, char sep) {
			int n = i.IndexOf(sep);
			if (n >= 0) return i.Substring(n+1);
			return i;
		}
		/// <summary>
		/// Upper-cases the first character using the current culture.
		/// </summary>
		public static string Capitalize (string str)
		{
			if (str.Length < 1) return str;
			return str[0].ToString().ToUpper() + str.Substring(1,str.Length-1);
		}
		public static string CapitalizeAll (string str)
		{
			// Splitting on single spaces keeps empty parts, so runs of spaces survive the rejoin.
			var ps = str.Split(' ');
			string str2 = "";
			bool first = true;
			foreach (var s in ps) {
				if (!first) str2 += " ";
				first = false;
				str2 += Capitalize(s);
			}
			return str2;
		}
		/// <summary>
		/// Trims, then drops empty pieces. If nothing remains, returns one-element array holding
		/// the trimmed string, so "  " gives [""].
		/// </summary>
		public static string[] Split (string spl, char c)
		{
			spl = spl.Trim();
			var res = spl.Split(c).Where(s => !string.IsNullOrEmpty(s)).ToArray();
			if (res == null || res.Length == 0) {
				return new string[]{spl};
			}
			return res;
		}
		public static string WildcardToRegex (string pattern)
		{
			// Only * is a wildcard; every other character, ? included, matches literally. Example:
			// "a*.txt" gives "^a.*\.txt$".
			return "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
		}
		/// <summary>
		/// Reads the resource named "Game.&lt;resname&gt;.&lt;ext&gt;" from the entry assembly, one
		/// list item per line. If no such resource exists the stream is null and the StreamReader
		/// constructor throws.
		/// </summary>
		public static List<string> LoadResource (string resname, string ext = "txt")
		{
			var r = new List<string>();
			string line = "";
			var assm = Assembly.GetEntryAssembly();
			Stream stream = assm.GetManifestResourceStream("Game."+resname+"."+ext);
			using (StreamReader sr = new StreamReader(stream)) {
				while ((line = sr.ReadLine()) != null) {
					r.Add(line);
				}
			}
			return r;
		}
		}
	}
