/*
 * Fact predicates that test the subjects a fact is about. Some go through the role text given to
 * About and others through the fact's about list, and they check subjects either as metas or as
 * their nodes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Drama;
using Meta;
using Engine;

namespace Adventure
{
public static class AdventureFactExtensions
 { 	 	
    public static bool IsAnyFlags (this IFact fact, string txt, Predicate<IMeta> cnd)
    { return fact.About(txt).Any(c=>cnd(c));
    }

    /// <summary>
    /// Splits txt on commas, and each flag needs at least one matching subject, so an empty flag
    /// list returns true.
    /// </summary>
    public static bool IsAllFlags (this IFact fact, string txt, Predicate<IMeta> cnd)
    { foreach(var s in txt.MakeFlags(','))
        if (!fact.About(s).Any(c=>cnd(c))) return false;
      return true;
    }

    
    public static bool IsAnyFlags (this IFact fact, string txt, Predicate<INode> cnd)
    { return fact.About(txt).Any(c=>cnd(c.node));
    }


    public static bool IsAllFlags (this IFact fact, string txt, Predicate<INode> cnd)
    { foreach(var s in txt.MakeFlags(','))
        if (!fact.About(s).Any(c=>cnd(c.node))) return false;
      return true;
    }

        
    public static bool IsAbout(this IFact fact, IMeta ver)
    { return fact.about.Contains(ver); 
    }
 

    public static bool IsAbout(this IFact fact, Predicate<IMeta> ver)
    { return fact.about.Any(o=>ver(o)); 
    }

    public static bool IsAbout(this IFact fact, INode node)
    { return fact.about.Any(o => o.node==node);
    }

    /// <summary>
    /// Keeps one entry per subject, so a subject without a node adds null to the list.
    /// </summary>
    public static IList<INode> AboutNodes(this IFact fact)
    { return fact.about.Select(o => o.node).ToList();
    }
 }
}
