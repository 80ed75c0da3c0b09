/*
 * Extension helpers over IMeta: joining rendered metas into a listing, membership tests, turning a
 * meta into a member list, shorter Render overloads that pass null for the unused arguments, and
 * flag and node-state checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Meta;
using Drama;

namespace Adventure
{
public static class AdventureMetaExtensions
 {
   /// <summary>
   /// Renders each meta with op and mode, drops null renderings, then joins the rest with the comma
   /// and final separator.
   /// </summary>
   public static string ToListingOp(this IEnumerable<IMeta> col, string op="unique name", char mode = ' ', string comma = ",", string and = ",")
   { var l = new List<string>();
     foreach (var x in col)
     { var m = x.Render(op,mode);
       if (m!=null) l.Add(m);
     }
     return l.ToListing(comma,and);
   }  

   public static bool Contained(this IMeta meta, IList<IMeta> e)
     { return e!=null && e.Contains(meta); }
   /// <summary>
   /// Compares the ids of the meta roots rather than the metas themselves, and a null list gives
   /// false.
   /// </summary>
   public static bool ContainedRoot(this IMeta meta, IList<IMeta> e)
     { return e!=null && e.Any(r=>r.metaroot.id==meta.metaroot.id); }

   /// <summary>
   /// A Group yields its own members list, any other meta a one-item list, and null an empty list.
   /// </summary>
   public static IList<IMeta> AsGroup(this IMeta meta)
   { var g = meta as Group;
     if (g!=null) return g.members;
     if (meta!=null) return new List<IMeta>(new IMeta[]{meta});
     return new List<IMeta>();
   }

   public static string Render(this IMeta meta, string op, char mode = ' ')
     { return meta.Render(null,null,null,op,mode); }
   public static string Render(this IMeta meta, Grammar gmx, string op, char mode = ' ')
     { return meta.Render(gmx,null,null,op,mode); }

   public static string Render(this IMeta meta, Grammar gmx, IMeta ctx, string op, char mode = ' ')
     { return meta.Render(gmx,ctx,null,op,mode); }

   public static bool IsAnyFlags(this IMeta meta, string txt)
   { return Stringer.TestFlagsAny(meta.flags,txt); }

   public static bool IsAllFlags(this IMeta meta, string txt)
   { return Stringer.TestFlagsAll(meta.flags,txt); }

   public static bool Blocking(this IMeta meta)
   { return meta.node!=null && meta.node.Blocking; }

   public static bool Known(this IMeta meta)
   { return meta.node!=null && meta.node.Known; }

 }
}
