/*
 * Draws the episode's story as a scrolling run of case files, with a Close or Print action once
 * the episode is done. Plots come from the episode's story, or from the shared stuff list when
 * there is no episode or the story is empty. A second pass over stuff follows unless the episode
 * is done. Every drawn plot is added to seen and afterwards removed from stuff.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Drama;
using Engine;
using static Engine.Core;
using Game;
using static Game.Sprites;

namespace Environment
{
	public class EpisodeScreen : ScrollSheet
	{
		public override void Save()
		{
		}
		
		public static Episode episode;
		
		public static Grammar grammar;
		
		public static List<TheatrePlot> stuff = new List<TheatrePlot>();
		
		public static List<TheatrePlot> seen = new List<TheatrePlot>();
		
		/// <summary>
		/// This counter is static and only ever incremented here, so case numbers keep rising on
		/// every redraw.
		/// </summary>
		public static int file;
		
		public EpisodeScreen()
		{
			this.xwidth = 170;
			this.height = 2340;
		}
		
		public override void Draw(Graphics g)
		{
			g.TranslateTransform(0f, (float)this.yo);
			base.Draw(g);
			bool flag = false;
			base.TextLineC("Case File #" + EpisodeScreen.file, Color.White, Color.Gray, FancyText.Font0, 15, null);
			EpisodeScreen.file++;
			this.position += 5;
			if (EpisodeScreen.episode != null && EpisodeScreen.episode.done)
			{
				flag = true;
				// Stalled is captured when the sheet is drawn, so a later click acts on the state
				// the button label showed.
				bool speced = Episode.Stalled;
				base.TextLine(speced ? "Print" : "Close", Color.White, Color.OrangeRed, FancyText.Font0, 15, null);
				Episode epi = EpisodeScreen.episode;
				FClick @object = delegate(int b)
				{
					if (!World.blocking)
					{
						epi.saved = true;
						World.NextCase();
						Guide.Done("close", "*");
						if (speced)
						{
							Guide.Done("speced", "*");
							Episode.PrintIssue();
						}
					}
					return true;
				};
				base.FuncLine(@object, 15);
			}
			List<TheatrePlot> list = (EpisodeScreen.episode == null) ? EpisodeScreen.stuff : EpisodeScreen.episode.story;
			if (!list.Any<TheatrePlot>())
			{
				list = EpisodeScreen.stuff;
			}
			bool flag2 = true;
			List<TheatrePlot> list2 = new List<TheatrePlot>();
			while (list.Any<TheatrePlot>())
			{
				bool flag3 = true;
				Bitmap bitmap = null;
				if (list != EpisodeScreen.stuff)
				{
					// For story lists, keep the visible plots not yet seen, each preceded by its
					// previous visible plot when that one was already seen. With visible A, B, C
					// and only A seen, this yields A, B, C; with A and B seen, it yields B, C.
					List<TheatrePlot> list3 = (from s in list
					where s.visible
					select s).ToList<TheatrePlot>();
					List<TheatrePlot> list4 = (from s in list3
					where !EpisodeScreen.seen.Contains(s)
					select s).ToList<TheatrePlot>();
					list = new List<TheatrePlot>();
					foreach (TheatrePlot item in list4)
					{
						int num = list3.IndexOf(item);
						if (num > 0 && EpisodeScreen.seen.Contains(list3[num - 1]))
						{
							list.Add(list3[num - 1]);
						}
						list.Add(item);
					}
				}
				foreach (TheatrePlot theatrePlot in list)
				{
					// Drawing from stuff stops once the position passes 230.
					if (this.position > 230 && list == EpisodeScreen.stuff)
					{
						break;
					}
					if (theatrePlot.visible)
					{
						list2.Add(theatrePlot);
						EpisodeScreen.seen.SetAdd(theatrePlot);
						bool flag4 = theatrePlot.cause_established;
						if (list == EpisodeScreen.stuff && flag4)
						{
							flag4 = (theatrePlot.cause != null);
						}
						// Every plot except the very first gets a new case header when a pass
						// starts or when its cause is not established. For stuff, an established
						// cause also needs a non-null cause.
						if (!flag2 && (flag3 || !flag4))
						{
							this.position += 2;
							base.TextLineC("Case File #" + EpisodeScreen.file, Color.White, Color.Gray, FancyText.Font0, 15, theatrePlot.plot);
							this.position += 5;
							EpisodeScreen.file++;
						}
						flag2 = (flag3 = false);
						this.DrawStory(theatrePlot, ref bitmap, EpisodeScreen.grammar, true, true);
					}
				}
				this.content = this.position;
				// After a done episode's pass or any stuff pass, stop; otherwise draw stuff next.
				if (flag || list == EpisodeScreen.stuff)
				{
					break;
				}
				list = EpisodeScreen.stuff;
			}
			EpisodeScreen.stuff.RemoveAll(new Predicate<TheatrePlot>(list2.Contains));
			this.content = this.position;
		}
	}
}
