/*
 * Draws one evidence image per world actor in a wrapping grid of 26×30 tiles, picking footprints,
 * cigarette butts or fingerprints by the current magnifier mode. Clicking a tile stores its image
 * and position on Game.GUI.Samples, and a stored image is drawn enlarged until the magnifier's
 * callback clears it.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Engine;

namespace Environment
{
	public class ForensicSheet : ScrollableSheet
	{
		public Avatar rep;
		private int magt;
		private int magx;
		private int magy;
		private Bitmap mag;
		
		public bool back = true;
		
		public ForensicSheet ()
		{
			xwidth = 177;
			height = 2340;
			ylim = 170;
		}
		
		public override void DrawContent (Graphics g)
		{
			base.DrawContent (g);
			TextLine ("Fingerprints", Color.White, Color.Black, FancyText.Font0B, 15);
			
			position += 5;
			
			List<Actor> actors = Game.World.Actors;
			int x = 0;
			
			// Changing magnifier mode drops any enlarged image, so a sample from the previous mode
			// is not left open.
			if(magt != IconScreen.Magnifier)
				{ this.mag = null; this.magt = IconScreen.Magnifier; }
			
			foreach (Actor ac in actors) {
				
				Bitmap img = ac.fingerprint;
				if(IconScreen.Magnifier == 1)
					img = ac.footprint;
				else if(IconScreen.Magnifier == 2)
					img = ac.cigbutt;
				
				g.DrawImage (img, left + x, position, 26, 30);
				g.SurfaceRectangle(new magobj() { x = left + x, y = position, img = img }, xo + xmargin + x, position, 26, 30);
				
				x += 26;
				x += 2;
				
				// The row breaks after the tile that makes x reach width, and each new row starts
				// 32 pixels lower.
				if (x >= width) {
					x = 0;
					position += 30;
					position += 2;
				}
			}
			
			content = position;
			
			if(mag != null) 
				Game.GUI.DrawMagnifier(g, magx, magy, mag, Engine.Drawing.SatBrush(Color.LightGray), delegate (int b) {
					mag = null;
				 	return true;
				 }, 110);
		}
		
		class magobj : Engine.IClickHandler
		{
			public int x, y;
			public Bitmap img;
			public bool Click(int xc, int yc, int bc) {
				Game.GUI.Samples.mag = img; Game.GUI.Samples.magx = x; Game.GUI.Samples.magy = y; return true;
			}
		}
	}
}
