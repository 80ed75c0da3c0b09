/*
 * Group presents several metas as one meta and node, so they can be rendered as a single plural
 * referent. GetGroup sorts the members by id, builds a brace-wrapped id from them and reuses any
 * group already stored under that id in the static Index, so the same set in any order gives one
 * instance. A group is always known, never blocking and holds no facts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Drama;
using Engine;
using Meta;

namespace Adventure
{
public class Group : IMeta, INode // used by renderers to make visitors' last/earlier npc reference
 { public static Dictionary<string,Group> Index = new Dictionary<string,Group>();

   public string name; //memoization of default output, indexed on members, not generatable from id alone
   public Group super; // set to null unless a subgroup. can't be compound
   public List<IMeta> members;

   public Group(){}

   public override string ToString()
     { return name; }

   public IList<IFact> facts => Facts();
   public bool Known { get {return true;} set{} }
   public bool Blocking { get {return false;} set{} }
   public IList<IFact> Facts(IMeta role = null)
   { return new List<IFact>();}

   public string id => Id(members);
   public IMeta parent => super;
   public IMeta metaroot => this;
   public IMeta root => this;
   public INode node => this;
   public IList<string> flags
     { get { var l = new List<string>();
             // Plural when there are several members, or when a single member carries the plural
             // flag.
             if (members.Count>1)
               l.Add("plural");
             else
             if (members[0].flags.Contains("plural"))
               l.Add("plural");
             return l;

           } }

   public string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ')
   { if (op=="pronoun")
     { if (mode=='^') return "them";
       if (mode=='\'') return "their";
       return "they";
     }
     return members.Select(m=>m.Render(gmx,ctx,flags,op,mode)).ToListingAnd();
   }

   // static

   static public IMeta MakeGroup(IList<IMeta> m)
     { if (m==null) return null;
     	 if (m.Count > 1) return GetGroup(m);
         if (m.Any()) return m[0];
         return null;
     }

   static public Group GetGroup(IEnumerable<IMeta> m)
     { var l=new List<IMeta>(m);
       l.Sort((x, y) => x.id.CompareTo(y.id));
       var id=Id(l);
       var g=Index.Get(id);
       if (g==null)
       { g=new Group(l);
         Index.Add(g.id,g);
       }
       return g;
     }

   static public string Id(IList<IMeta> members)
   { return "{"+members.Select(m=>m.id).ToListing(",",",")+"}"; }

   Group(List<IMeta> mem)
   { members=mem;
   name = members.Select(m=>m.Render("name")).ToListingAnd();
   }
 }

}
