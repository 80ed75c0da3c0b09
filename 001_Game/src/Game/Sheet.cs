/*
 * Turns a TheatrePlot into a case sheet: the plot constructor adds the sheet to the static Index
 * and flattens the plot's fact sentences into story, marking top-level story facts as key and clue
 * facts as forgettable. solved and Solve read those flags, and a backstory that already has its
 * own Sheet is kept as a link and solved first.
 */
using Engine;
using Adventure;
using Meta;
using Environment;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Font=System.Drawing.Font;
using Point=System.Drawing.Point;
using Pens=System.Drawing.Pens;
using Brushes=System.Drawing.Brushes;
using Color=System.Drawing.Color;
using Drama;
using Game;

namespace Game
{
	public class Sheet : Node
	{ public static List<Sheet> Index=new List<Sheet>();
		public string done;
		public List<Sentence> story=new List<Sentence>();
		public new string title;
		public TheatrePlot plot;
		public Sheet backstory;
		public override string ToString()
		{ return plot.element_type.name;
		}
		public override string Title(bool shrt)
		{ return plot.TypeDetail("title")??plot.element_type.name;
		}
		public Sheet(){}
		public Sheet(TheatrePlot p)
		{ card=new InfoCard(this);
			plot=p;
			Index.Add(this);
			copy(p);
		}
		public void CaseClosed()
		{
		}
		public override void AddFact(IFact fact)
		{ Sentence sn=fact as Sentence;
			facthash.Add(sn);
		}
		/// <summary>
		/// A backstory plot without its own Sheet is copied in first, so its sentences precede this
		/// plot's.
		/// </summary>
		private void copy(TheatrePlot p)
		{ if(p.backstory!=null)
			{ if(p.backstory.node is Sheet) backstory=p.backstory.node as Sheet;
				else copy(p.backstory);
			}
			foreach(var i in p.factsheet.AllData) //child trees are part of parent tree
			{ Sentence s=i as Sentence;
				if(s!=null)
				{ if(s.all_flags.Contains("story"))
					{ s.key=s.parent==null;
					}else if(s.all_flags.Contains("clues"))
					{ s.forget=true;
					}
					story.Add(s);
				}
			}
		}
		public bool solved
		{ get
			{ return !story.All(s=>!s.Known)&&!story.Any(s=>s.key&&!s.Known);
		} }
		/// <summary>
		/// Example: key A, clue B, plain C, none known: a full solve marks A known, hides B and
		/// returns "A. ". With no key sentences, every sentence is marked known. The text starts
		/// from null, so nothing known and no backstory text gives null.
		/// </summary>
		public string Solve(bool full=true)
		{ string s=(full&&backstory!=null)?backstory.Solve():null;
			int k=story.Count(f=>f.key);
			foreach(Sentence st in story)
			{ if(st.key||k==0) st.Known=true;
				if(full) st.ignore=st.forget;
				if(st.Known&&!st.ignore)s+=st.ToString().Capitalize()+". ";
			}
			return s;
		}
		public override IMeta root { get { return plot; }}
		public override IActor agent { get { return null; }}
	}
}
