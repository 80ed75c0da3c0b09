/*
 * Node is a permanent element that acts as a node, holding Sentence facts, a known flag, a
 * blocking flag, an optional card and an icon. Its constructor asks the Global.NewCard hook for a
 * card when that hook is set, and becoming known opens the card. Title, Description, RoleString
 * and Related return fixed defaults and are virtual.
 */
using System.Collections.Generic;
using System.Linq;
using Drama;
using Engine;
using Meta;

namespace Adventure
{
public class Node : PermanentElement, INode
 { bool known;
   public bool blocking;
   public ICard card;
   public static bool ContactFlag;

   public virtual IMeta parent { get { return null; } }
   public INode node { get { return null; } }

   public Pic icon = new Pic();

   public List<Sentence> facthash = new List<Sentence>();


   public Node():base()
     { if (Global.NewCard!=null)
         card = Global.NewCard(this);
     }

   public bool Blocking { get {return blocking;} }

   public virtual bool Known
   { get {return known;}
     set
     { if (!known && value)
       { known=value;
         if (card!=null)
           card.Open();
       }
     }
   }

   /// <summary>
   /// With a subject given, keeps only the stored facts about it. Without one, it returns every
   /// fact.
   /// </summary>
   public IList<IFact> Facts(IMeta about = null)
   {
     if (about!=null)
     { var l = facts.Where(f=> f.IsAbout(about)).ToList();
       return l;
     }
     return facts;
   }



   public IList<IFact> facts => facthash.Cast<IFact>().ToList();
   
   public virtual bool plural
   { get { return false; }
   }

   /// <summary>
   /// Non-Sentence facts are not stored.
   /// </summary>
   public virtual void AddFact(IFact fact)
   { var s = fact as Sentence;
     if (s!=null)
       facthash.Add(s);
   }

   public virtual void AddMeta(object obj)
   {
     var e = obj as Element;
     // Only the first element carrying an icon detail sets the bitmap, and later ones are ignored
     // once it is set.
     if (e!=null && icon.bitmap==null)
     { var p = e.ReadDetail("icon");
       if (p!=null) icon.bitmap = SpriteLib.Bitmap(p);
     }
   }

   public string Render(Grammar gmx, IMeta ctx, IList<string> flags, string op, char mode = ' ')
   { return root.ToUniqueName();
   }
   public virtual string RoleString (string op, char mode = ' ')
     { return null; }
   public virtual bool Related (INode with)
     { return false; }

   public virtual string Title (bool shrt)
     { return "";  }
   public virtual string Description ()
     { return "";  }

   public virtual IMeta root => null;
   public IMeta metaroot => root;

   public virtual IActor agent => null;

   public bool Match(object o) //this is the reverse: facts use this, query to see if there's a match
   { return o.AsNode()==this; }
   
  public void Print()
    { if(card!=null) card.Print(); }
 }
}
