/*
 * Provides two black, full-width text sheets. LogViewer draws the static Log list, which OnRecord
 * fills with one line per call, styled by the avatar's index. GuideViewer shows the current
 * guide's info text, plus a hint while the tutorial is not unlocked. Whenever any avatar has a
 * valid message, those messages replace the guide text entirely.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Engine;
using System.Linq;
using Library;

namespace Environment
{
	//SCROLL VIEWER
	public class LogViewer:ScrollSheet{
		public LogViewer(){
			xwidth = FrameworkForm.game_res_x;
			xmargin=ymargin=0;
			height = 10000;
			bgrnd = Color.Black;
			back = false;
		}
		public override void Draw(System.Drawing.Graphics g){
			xleft=xright=0;
			base.Draw (g);
			FillLine (Drawing.Gray (0, 240), height);
			g.TranslateTransform (0, yo);
			xleft=xright=10;
			position += 5;
			TextLines (Log, 3);
			xleft=xright=0;
			content = position;
		}
		public static List<TextLine> Log = new List<TextLine>();
		public static void OnRecord(Avatar who, string msg){
			Log.Add(new TextLine { text=msg, style = "guide."+who.index });
		}
	}
	// in GuideViewer
	public class GuideViewer:ScrollableSheet{
		public static Game.Guide View;
		public static string ViewName => View?.title;
		public GuideViewer(){
			xwidth = FrameworkForm.game_res_x;
			xmargin=ymargin=0;
			height = 10;
			resize = 20;
			bgrnd = Color.Black;
			back = false;
			ylim=250;
		}
		public void ClearMessages(){
			foreach(var ava in messagers){
				ava.message_to=0;
			}
		}
		public List<Avatar> messagers {
			get {
				// Avatars with valid messages are sorted with BeforeMessage. The player is
				// appended last, so the player's message always ends the list.
				var b = Stock.Avatars.Where(ava=>ava.message_valid).ToList();
				if(b.Any())b.Sort((x,y)=>x.BeforeMessage(y));
				if(Stock.Player.message_valid)b.Add(Stock.Player);
				return b;
			}
		}
		TextLine tutguide = new TextLine{ text = "Click on this panel to hide it. Click on the [?] icon on the status bar to recall it.", style="guide.dark" };
		public List<TextLine> messages => messagers.Select(ava=>new TextLine{ text = ava.message_print, style="guide."+ava.index }).ToList();
		public override void DrawContent(System.Drawing.Graphics g){
			xleft=xright=0;

			Game.Guide rn = View;

			// The guide's info is cloned so that adding the hint line below does not change the
			// guide's own list.
			var tl = Game.Guide.Enabled && rn != null ? rn.info.Clone() : new List<TextLine>();

			if (Game.Guide.Enabled && !Game.Guide.Unlocked_Tutorial) tl.Add (tutguide);

			// Messages take priority, and the guide text and hint are dropped.
			if (messages.Any ()) {
				tl.Clear ();
				tl.AddRange (messages);
			}

			// When there is nothing to show, nothing is drawn and content stays at the current
			// position.
			if (tl.Any()) {
				base.DrawContent (g);
				if (!measuring)
					FillLine (Drawing.Gray (0, 240), height);
				xleft = xright = 10;
				position += messages.Any () ? 10 : 5;
				// Message lines are set with tighter spacing (1) than guide text (3).
				TextLines (tl, messages.Any () ? 1 : 3);
			}
			xleft=xright=0;
			content = position;
		}
	}
}
