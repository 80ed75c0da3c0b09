/*
 * Draws a framed message box on a dark gray background: a centred header in a larger serif font,
 * then each string in lines centred below it at 10-pixel steps.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Engine;

namespace Environment
{
	public class MessageScreen : TextColumn
	{
		public string header = "Message";
		public List<string> lines = new List<string>();
		
		public MessageScreen ()
		{
			xwidth = 240;
			height = 160;
			xmargin = 30;
			bgrnd = Engine.Drawing.Gray (32);
		}
		
		public override void Draw (Graphics g)
		{
			base.Draw (g);
			
			g.DrawImageMask (Game.Sprites.Frame, xo, 0, xwidth, height, Color.Magenta);
			
			// Layout restarts at 25 on every draw, so nothing piles up across frames.
			position = 25;
			edge = Color.Black;
			xright = xleft = 0;
			TextLineC (header, FancyText.Serif1B, 20);
			position += 15;
			font = FancyText.Serif0B;
			autoline = 10;
			ink = Color.White;
			
			foreach (string tl in lines) TextLineC (tl, FancyText.Serif0, autoline);
		}
	}
}
