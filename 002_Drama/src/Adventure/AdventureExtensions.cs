/*
 * Extension helpers for filing a fact under each of its subjects, counting facts revealed in
 * sequence or at random, and adding an event's actors to a roster.
 */
using System;
using System.Linq;
using Engine;
using Meta;
using Drama;

namespace Adventure
{
public static class AdventureExtensions
 {
    /// <summary>
    /// Files the same fact once per subject, keyed by that subject's unique name, and returns the
    /// fact unchanged.
    /// </summary>
    public static IFact Add(this IFactSheet self, IFact fct)
    { foreach(var r in fct.About())
      	self.Add(r.ToUniqueName(),fct);
      return fct;
    }

    public delegate bool VerifyFact (IFact fact);

    public static int RevealSequence(this ITheatre self, int cnt, Predicate<IFact> ver = null)
    { return self.Reveal(cnt,false,null,ver).Count();
    }

    public static int RevealRandom(this ITheatre self, int cnt, Predicate<IFact> ver = null)
    { return self.Reveal(cnt,true,null,ver).Count();
    }

	  public static void	AddEventCast (this IRoster self, IEvent evnt)
	    { var actors=evnt.Actors();
	      foreach (var a in actors)
		      self.AddNode(a);

  	}
  }
}
