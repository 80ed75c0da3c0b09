/*
 * TypeElement is a Prolog-backed element that describes a type within a kind hierarchy, registered
 * by name in the static Types dictionary. NewType creates and registers types along with their
 * kinds and defining details. NewInstance takes a factory from the type itself or else from its
 * kinds, stamps the type details onto the result and runs it through a verifier found the same
 * way. The static overloads first narrow the candidates and then pick a random non-abstract one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Engine;
using Meta;

namespace Drama
{
public class TypeElement : PrologElement, ICondition
 {
   public delegate Element Factory(TypeElement type, Element parms);
   public delegate Element Verifier(TypeElement type, Element parms, Element instance);
   public delegate string Detailer(TypeElement t, Element e, string d);

   public static Dictionary<string, TypeElement> Types=new Dictionary<string, TypeElement>();
   public Factory factory;
   public Verifier verifier;
   public bool ignore;
   /// <summary>
   /// The local past always returns null, so kind reads the base class's past as the parent type.
   /// </summary>
   Element past => null;
   public TypeElement kind => base.past as TypeElement;
   public TypeElement root => base.root as TypeElement;


    public bool compound { get { return type.Contains('&'); } }

   // Constructors
   public TypeElement() {}
   public TypeElement(TypeElement kind) : base(kind) {}
   public TypeElement(string kind) : this(Types[kind]) {}

   // Query
   public bool Match(object t)
   { var e = t.AsElement();
     return e!=null && e.IsType(type);
   }

   /// <summary>
   /// Asks the reality for relations between a and b and returns the first one whose relation
   /// element is of this type. With no reality or no match, it returns an empty solution.
   /// </summary>
   public override PrologSolution Related(IReality rea, object a, object b)
   { if (rea!=null)
     { var s = rea.SolveR(a,b,null);
       if (s!=null)
         foreach(var r in s.AsList)
         { Element e = r.R as Element;
           if (e!=null && e.IsType(type))
             return new PrologSolution(rea,r.A,r.B,r.R);
         }
     }
     return new PrologSolution();
   }

   /// <summary>
   /// This type's own verifier wins. Otherwise the first kind in list order that has a verifier is
   /// used, and with none the instance passes through unchanged.
   /// </summary>
   protected virtual Element VerifyInstance(Element parms, Element inst)
   { if (verifier!=null)
       return verifier(this,parms,inst);
     if (kinds!=null)
       foreach(var k in kinds)
       { TypeElement t=KindToType(k);
         if (t!=null && t.verifier!=null)
           return t.verifier(this,parms,inst);
       }
     return inst;
   }

   // Factory
    public static Element NewInstance<obj>(List<obj> cand, Element parms = null) where obj : TypeElement
    {   var c = new List<obj>();
        foreach (var e in cand)
            if (!e.DetailBool("abstract")) c.Add(e);           
        var t = Rand.RndSafe<obj>(c);
        if (t!=null) return t.NewInstance(parms);
        return null;
    }


    public static Element NewInstance<obj>(string script, List<obj> cand, Element parms=null) where obj : TypeElement
      { return NewInstance<obj>(Collect<obj>(script,cand,"kinds"),parms);
      }
    public static Element NewInstance<obj>(string script, Dictionary<string,obj> cand, Element parms=null) where obj : TypeElement
      { return NewInstance<obj>(script,new List<obj>(cand.Values),parms);
      }

   public static Element NewInstance(string script, Element parms=null)
     { return NewInstance<TypeElement>(script,Types,parms); }

   /// <summary>
   /// abs records that some factory was tried. If one existed but returned null, no plain
   /// PermanentElement is substituted and the result is null. Kinds are tried from the last listed
   /// to the first.
   /// </summary>
   public virtual Element NewInstance(Element parms=null, bool deep = false)
   { Element e=null;
     if (factory!=null)
       e=factory(this,parms);
     bool abs = factory != null;
     if (e==null && kinds!=null)
     { var l = new List<string>(kinds);
       l.Reverse();
       foreach(var k in l)
       { TypeElement t=KindToType(k);
         if (t!=null && t.factory!=null)
         { abs = true;
           e=t.factory(this,parms);
           if (e!=null) break;
         }
       }
     }
     if(e==null && !abs)
       e=new PermanentElement();
     // Copies type and kinds, adds the kinds to the 'all kinds' union, and records for each kind
     // which type defines it before verification.
     if (e!=null) 
     { e.SetDetail("type",Detail("type"),'*');
       e.SetDetail("kinds",Detail("kinds"),'*');
       e.UnionDetail("all kinds",Detail("kinds"));
       e.element_type=this;
       foreach(var k in kinds)
         e.SetDetail(k,DefiningType(k),'*');
       return VerifyInstance(parms,e);
     }
     return null;
   }

   public virtual TypeElement KindToType(string kind)
   { TypeElement t;
     if (Types.TryGetValue(kind,out t))
       return t;
     return null;
   }

   /// <summary>
   /// Merges the kind's kinds into this type's list and inherits the details of each newly seen
   /// kind's registered type. With flag '*', details are inherited but the kind names are not
   /// added.
   /// </summary>
   public TypeElement AddKind(TypeElement kind, char flag=' ')
   { if (kind.kinds!=null)
     { var nl=new List<string>(kinds);
       foreach(var k in kind.kinds)
         if (!nl.Contains(k))
         { var t = KindToType(k);
           if (t!=null) InheritDetails(t);
           if (flag!='*') nl.Add(k);
         }
       this.SetDetailList("kinds",nl);
     }
     return this;
   }

   /// <summary>
   /// Flag '-' only unions the names into the kinds detail without resolving them. Otherwise each
   /// comma-separated kind not yet listed is looked up and merged, and unknown names are skipped.
   /// </summary>
   public virtual TypeElement AddKinds(string kinds, char flag=' ')
   { if (flag=='-') this.UnionDetail("kinds",kinds);
     else
       foreach(var k in kinds.Split(','))
         if(!this.kinds.Contains(k))
         { TypeElement t = KindToType(k);
           if (t!=null) AddKind(t,flag);
         }
    return this;
  }

   public bool IsKind(string kind)
   { if (kind == type) return true;
     return this.IsDetail("kinds",kind);
   }
  
   public bool IsAnyKind(string kinds, char sep = ',')
   { foreach (var m in new StringList(kinds,sep).list)
       if (IsAlsoKind(m)) return true;
     return false;
   }

   public bool IsAlsoKind(string type) //not the type, not wholistic
   { return kinds.Contains(type);
   }

   public bool IsAnyDetail(string det, string vals) //vals can be lists
   { foreach(var v in new StringList(vals,',').list)
       if (this.IsDetail(det,v)) return true;
     return false;
   }

   public TypeElement Abstract()
   { this.SetDetailBool("abstract", true, '*');
     return this;
   }

   /// <summary>
   /// Marks the type as defining and records itself under 'defining' plus its parent kind's name,
   /// or its own name when it has no parent. DefiningType reads this entry.
   /// </summary>
   public TypeElement Defining()
   { Export("A "+type+" is defining.");
     SetDetail("defining",type,' ');
     if (kind==null)
       SetDetail("defining "+type,type,' ');
     else
       SetDetail("defining "+kind.type,type,' ');
     return this;
   }

   /// <summary>
   /// Returns the first comma-separated entry stored for that kind, or this type's own name when
   /// none is stored.
   /// </summary>
   public string DefiningType(string def)
   { var d = Detail("defining "+def);
     if (d!=null) return d.LeftOf(',');
     return type;
   }

	 public override string ToString()
	{ return type+" ["+Detail("kinds")+"] ";	
	}

   public override string ToString(string op, char mode = ' ')
   {
     return Global.Lexicon.Word(this, op ?? "word");
   }

   // static TypeElement factories

   public static T NewType<T,T2>(Dictionary<string,T2> types, string type, string kindlist=null) where T : TypeElement where T2 : TypeElement
     { var l = new StringList(kindlist, ',').list;
       T e;
       // An empty kind list builds a root type. Otherwise the first listed kind becomes the parent
       // through the constructor, and the rest are merged by AddKinds after registration.
       if (l.Count==0)
         e = (T)Activator.CreateInstance(typeof(T));
       else
         e = (T)Activator.CreateInstance(typeof(T),new object[] {types[l[0]]});
       e.AddDetail("kinds",type);
       e.SetDetail("type",type,'*');
       e.SetDetail("name",type,'*'); //type sometimes needs pronounceable name
       types.Add(type,e as T2);
       // For a non-compound type, the last inherited 'defining' value is mapped to this type, so
       // DefiningType for that kind then returns this type.
       if (!e.compound)
       { var l2 = e.DetailAsStrings("defining");
         if (l2!=null && l2.Count>0)
           e.SetDetail("defining "+l2[l2.Count-1],e.type,' ');
       }
       for (int i=1; i<l.Count; i++) e.AddKinds(l[i],' ');
       return e;
     }

   public static T NewType<T>(Dictionary<string,T> types, string type, string kindlist=null) where T : TypeElement
       => NewType<T,T>(types, type, kindlist);

   public static T NewType<T>(string type, string kindlist=null) where T : TypeElement
     { return NewType<T,TypeElement>(Types,type,kindlist);
     }

   public static TypeElement NewType(string type, string kind=null)
     { return NewType<TypeElement>(type,kind);  }

   public TypeElement SetFactory(Factory fac)
     { factory=fac; return this; }

   public TypeElement SetVerifier(Verifier fac)
     { verifier=fac; return this; }

   public static TypeElement SetFactory(string typ, Factory fac)
     { return Types[typ].SetFactory(fac); }

   public static TypeElement SetVerifier(string typ, Verifier fac)
     { return Types[typ].SetVerifier(fac); }

   /// <summary>
   /// Acts only when a verifier exists and the element does not already list this type. The
   /// verifier may return a different element, which then gets the kind added, and a null result
   /// returns the original untouched.
   /// </summary>
   public Element AddKindToElement(Element to, Element parm=null)
   { if(verifier!=null && !to.IsDetailAny("kinds",type))
     { Element e = verifier(this,parm,to);
       if (e!=null)
       { e.AddDetail("kinds",type);
         return e;
       }
     }
     return to;
   }

   public static List<TypeElement> CollectTypes(string c, bool all = false)
     { return Collect<TypeElement>(c,new List<TypeElement>(all?Types.Values:Types.Values.Where(t=>!t.ignore)),"kinds"); }

   public static List<obj> AbstractFilter<obj>(List<obj> src, bool abs = false) where obj : TypeElement
     { if (src==null) return null;
       var cand = new List<obj>();
       foreach (var t in src)
         if (t.DetailBool("abstract") == abs) cand.Add(t);
       return cand;
     }

   /// <summary>
   /// abs selects compound types (names with '&amp;') when true and simple ones when false, and a
   /// null list gives null.
   /// </summary>
   public static List<obj> CompoundFilter<obj>(List<obj> src, bool abs = false) where obj : TypeElement
     { if (src==null) return null;
       var cand = new List<obj>();
       foreach (var t in src)
         if (t.type.Contains('&') == abs) cand.Add(t);
       return cand;
     }

	   /// <summary>
	   /// Any detail other than type and name can be supplied by the Global.Overrider hook. A null
	   /// answer falls back to the stored detail.
	   /// </summary>
	   public override string Detail(string n)
	   { if (n!="type" && n!="name" && Global.Overrider!=null)
	     { var f = Global.Overrider(this,n);
	       if (f!=null) return f;
	     }
			return base.Detail(n);
	   }

    public static void Export(string s) {}
    public static void ExportDetail(string s) {}
    public static void ExportPattern(string s) {}
   }
}
