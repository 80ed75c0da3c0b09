/*
 * Pattern is a meta whose id and rendering are its template text, and it collects the sentences
 * that use it. PatternSet keeps one Pattern per text: Link creates it on first use through the
 * dictionary's Set extension and then appends the sentence to its children.
 */
using System;
using System.Collections.Generic;
using Engine;
using Meta;
using Drama;

namespace Adventure
{
public class Pattern : IMeta
 {
   public static List<Pattern> Index = new List<Pattern>();
   public List<Sentence> children = new List<Sentence>();
   public string pattern;

   public string id => pattern;
   public IMeta parent => null;
   public IMeta metaroot => null;
   public INode node => null;
   public IList<string> flags => new List<string>();
   public string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ')
   { return pattern; //pattern should have already been localized
   	// at the time it is read in, because %1's and %2's are language-independent
   }

   public override string ToString()
   { return pattern; }

 }

public class PatternSet
 { public Dictionary<string,Pattern> patterns = new Dictionary<string,Pattern>();
   public bool Contains (string pat)
     { return patterns.ContainsKey(pat); }
   public Pattern Link (string pat, Sentence sen)
     { var pt = patterns.Get(pat);
       if (pt==null)
       { pt = patterns.Set(pat);
         pt.pattern=pat;
       }
       // Duplicates are not checked, so linking the same sentence twice lists it twice.
       pt.children.Add(sen);
       return pt ;
     }
  }
}
