/*
 * Draws the desk sprite with magenta treated as transparent, then runs the base furniture drawing
 * over it.
 */
using Drama;
using Engine;
using System.Drawing;
using Layout = Engine.Layout;
using Library;

namespace Game
{
	class Desk : Furniture
	{
		public override string ToString()
		{
			return "This is my desk with a lamp and some drawers and a cupboard.";
		}
		public override void Draw(System.Drawing.Graphics g)
		{
			g.DrawImageMask(Sprites.Desk, 0, 0, Color.Magenta);
			base.Draw(g);
		}
	}
}
