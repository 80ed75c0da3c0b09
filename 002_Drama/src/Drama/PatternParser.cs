/*
 * Matches strings against a template with bracketed fields and returns one server selection per
 * field. The constructor parses the fields through AddField, which records a server condition and
 * returns '@', then splits on '@'. This leaves pattern holding the literal pieces, one more than
 * there are fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Engine;

namespace Drama
{
public class PatternParser<T,C>
 {
   string[] pattern;
   List<C> fields = new List<C>();
   public bool verify;
   public IServer<T,C> server;

   public PatternParser (IServer<T,C> s, string pat, bool ver = false)
   { verify=ver;
     server = s;
     pattern = pat.Parse('[',']',AddField,true).Split('@');
   }

   public string Print(IServer<T,C> server)
   { string s = pattern[0];
     for (int i=0; i<fields.Count; i++)
     { s += server.Select<T>(fields[i],null);
       s += pattern[i+1];
     }
     return s;
   }

   public List<IEnumerable<T>> Match(string pat)
     { return Match(server,pat); }

   public List<IEnumerable<T>> Match(IServer<T,C> server, string pat)
   { var l = new List<IEnumerable<T>>();

     if (!string.IsNullOrEmpty(pattern[0]))
     { if (!pat.StartsWith(pattern[0])) return null;
       pat = pat.Substring(pattern[0].Length);
     }

     for (int i=0; i<fields.Count; i++)
     { string s = pat;
       // A field ends at the next literal piece, except a last field with nothing after it, which
       // takes the rest. For example, 'go [dir] now' on 'go north now' strips 'go ', finds ' now'
       // at index 5 and selects 'north'.
       if (i+1<fields.Count || pattern[i+1].Length>0)
       { var p = pattern[i+1];
         int x = pat.IndexOf(p);
         if (x<0) return null;
         s = pat.Substring(0,x);
         pat = pat.Substring(x+p.Length);
       }
       IEnumerable<T> e = server.Select<T>(fields[i],s);
       if (verify)
       { if (e==null || e.Count()==0) return null;
       }
       l.Add(e);
     }

     if (pat.Length>0) return null;
     return l;
   }

   string AddField(string fld)
   { fields.Add(server.Condition(fld));
     return "@";
   }

 }
}
