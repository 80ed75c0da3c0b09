/*
 * Draws one CaseFile as a scrolling sheet. It starts with a title line and a close box, then shows
 * each log entry's title as a clickable line followed by its wrapped solution text, and finally
 * records the content height for scrolling.
 */
using System;
using System.Drawing;
using Drama;
using Engine;
using static Engine.Core;
using Game;
using static Game.Sprites;

namespace Environment
{
	public class CaseFileSheet : ScrollSheet
	{
		internal CaseFile rep;
		public bool back = true;
		
		public CaseFileSheet()
		{
			this.xwidth = 270;
			this.height = 2340;
			this.ylim = 200;
		}
		
		public override void Draw(Graphics g)
		{
			g.TranslateTransform(0f, (float)this.yo);
			base.Draw(g);

			// The title falls back from the subject's name to the author element's name, then to a
			// fixed heading.
			string clue = this.rep.about?.at?.name ?? ((Element)this.rep.by)?.name ?? "Story Journal";
			this.TextLine(clue.Capitalize(), Color.White, Color.Black, FancyText.Font0B, 15, null);
			MiniIcons.Blit(g, 6, this.right - 15, this.position - 14, this, 0);
			// Clicking the 14-pixel box over the icon clears the screen's focused file.
			g.SurfaceRectangleFunc(delegate(int b)
			{
				GUI.screen.focFile = null;
				return true;
			}, this.right - 15, this.position - 14, 14, 14);
			this.position += 5;
			foreach (LogEntry logEntry in this.rep.log)
			{
				// Entries without an encounter get a gray banner, and clicking their title passes
				// a null encounter to the info view.
				Color banner = (logEntry.encounter == null) ? Color.Gray : logEntry.encounter.banner;
				this.TextLine(logEntry.title.Capitalize(), Color.White, banner, Engine.Core.NewClickAction(logEntry, delegate(ClickAction a)
				{
					GUI.ViewInfo = (a.obj as LogEntry).encounter;
					return true;
				}));
				this.position += 2;
                string solution = logEntry.solution;
                if (!string.IsNullOrEmpty(solution)) {
                    foreach (string str in StringExtensions.LineBreak(solution, 42)) {
                        this.TextLine(str, FancyText.Font02B, 10, null);
                    }
                }
				this.position += 3;
			}
			this.content = this.position;
		}
	}
}
