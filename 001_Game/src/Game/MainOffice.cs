/*
 * Renders the main office room and decides which clicks on its surfaces are consumed. Draw layers
 * the background, hit rectangles, the window view, the tilted business chart and contact cards,
 * the room layout, phone, typewriter and pinned avatar story files, then a lighting shadow. Both
 * CaseGrid fields are cleared and refilled every frame, and the cards the first grid hands back go
 * on to the second. xoffset picks the main view (zero) or a shifted side view, which draws the
 * card grids outside the room transform and uses its own shadow. The chart and case file list are
 * static, so every instance shares them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;
using Point = System.Drawing.Point;
using Graphics = System.Drawing.Graphics;
using Color = System.Drawing.Color;
using Pens = System.Drawing.Pens;
using Brushes = System.Drawing.Brushes;
using Rectangle = System.Drawing.Rectangle;
using Button = System.Windows.Forms.Button;

using Engine;
using static Engine.Core;
using Meta;
using Environment;

namespace Game
{
	internal class MainOffice : Room
	{
		/// <summary>
		/// Static, so the main view and any shifted side view draw the same chart.
		/// </summary>
		public static Chart BusinessChart = new Chart();
		public static List<CaseFile> CaseFiles = new List<CaseFile>();
		public CaseGrid grid0=new CaseGrid();
		public CaseGrid grid1=new CaseGrid();
		public int xoffset;
		/// <summary>
		/// Consumes every Sheet click, and an Avatar click only when a focused event exists,
		/// sending the avatar to that event's marker; clicking the focused sheet also clears the
		/// focus.
		/// </summary>
		public override bool ClickSrf (object obj,bool b)
		{
			if(obj is Avatar)
			{ Avatar ava=obj as Avatar;
				if(GUI.screen.focEvent!=null)
				{ GUI.Travel(GUI.screen.focEvent.at.marker,ava);return true;
				}
			}
			if(obj is Sheet)
			{ if(GUI.screen.focFile==obj)GUI.screen.focFile=null;
				return true;
			}
			return false;
		}
		public Point pt_phone=new Point();
		public Point pt_desk=new Point();
		public Point pt_type=new Point();
		public MainOffice(RoomId oid):base(oid)
		{ BusinessChart.w=310;BusinessChart.h=250;BusinessChart.back=Color.FromArgb(220,220,220);
			grid0.InitGrid(40,40);grid1.InitGrid(40,40);
		}
		
		public override void Draw(System.Drawing.Graphics g)
		{ GraphicsState r=g.Save();
			if(background!=null) g.DrawImage(background,0,0);
			// Until g.Restore(r) everything is drawn shifted right by xoffset+110, so the hit
			// rectangles below move with the view.
			g.TranslateTransform(xoffset+110,0f);
			Surface.AddRectangle(g,GUI.Lamp,0,162,34,55);
			Surface.AddRectangle(g,GUI.DrawerL,0,231,39,20);
			Surface.AddRectangle(g,GUI.DrawerM,40,231,82,20);
			Surface.AddRectangle(g,GUI.DrawerR,126,231,41,20);
			Surface.AddRectangle(g,GUI.DrawerB,126,255,41,20);
			Surface.AddRectangle(g,GUI.Cupboard,0,253,38,23);
			int wx=-200,wy=2;
			// The backdrop is drawn at 58% scale before the blinds and the magenta-keyed window
			// sprite, so it sits behind the frame.
			GraphicsState glass=g.Save();
			g.TranslateTransform(wx,wy+20);g.ScaleTransform(.58f,.58f);
			g.DrawImage(Sprites.Backdrop,0,0);
			g.Restore(glass);
			DrawWindowBlinds(g,Brushes.LightGray,Pens.Black,wx,wy,173,6,-2,15);
			DrawWindowBlinds(g,Brushes.LightGray,Pens.Black,wx,wy+74,173,6,6,10);
			g.DrawImageMask(Sprites.Window,wx,wy,Color.Magenta,GUI.Window);
			if(!Cutscene.Running)
			{ glass=g.Save();
				int cx=335,cy=70;
				// The chart is rotated 4 degrees around (335,70) and drawn at half size.
				g.RotateAround(cx,cy,-4f);
				BusinessChart.Draw(g,cx,cy,0.5f);
				g.Restore(glass);
				glass=g.Save();
				List<InfoCard> cards=World.Contacts.Select(a=>a.card as InfoCard).ToList();
				g.ScaleTransform(.25f,.25f);
				g.TranslateTransform(1000,880);
				grid1.eval=CaseGrid.EvalPinned;
				grid1.ClearGrid();
				// Contacts fill grid1 first; the list it returns, with every retainer card
				// appended, is what grid0 draws.
				cards=grid1.DrawCards(g,cards,5,10,1,9);
				cards.AddRange(World.Retainers.Select(a=>a.card as InfoCard));
				g.TranslateTransform(-350,-540);
				grid0.eval=CaseGrid.EvalPinned;
				grid0.ClearGrid();
				grid0.DrawCards(g,cards,25,7,1,9);
				g.Restore(glass);
			}
			base.DrawLayout(g);
			glass=g.Save(); //TELEPHONE
			g.TranslateTransform(-40,0);
			g.ScaleTransform(.6f,.6f);
			Sprites.Icons.Blit(g,3,255+pt_phone.X,275+pt_phone.Y,0);
			// The hit rectangle stays at 255,275 while the icon itself is offset by pt_phone.
			Surface.AddRectangle(g,GUI.Phone,255,275,Sprites.Icons.tx,Sprites.Icons.ty);
			g.Restore(glass);
			glass=g.Save();
			g.TranslateTransform(-40,0);
			g.ScaleTransform(.45f,.45f);
			g.DrawImageMask(Sprites.Typewriter,160+pt_type.X,345+pt_type.Y,Color.Magenta);
			g.Restore(glass);
			if(!Cutscene.Running)
			{ glass=g.Save();
				g.ScaleTransform(.6f,.6f);
				// Story files of up to six avatars are laid out in two rows of three; files
				// already in the current issue are not drawn.
				if(Library.Stock.Avatars.Any())
				for(int i=0;i<2;i++)
				for(int j=0;j<3;j++) //6 max
				{ Avatar ava=Library.Stock.Avatars[i*3+j];
					if(ava.storyfile!=null)
					if(!Issue.CurrentIssue.casefiles.Contains(ava.storyfile))
					{ int x=ava.leafx%15;
						int y=ava.leafy%15;
						x+=90*j+450;
						y+=110*i+120;
						ava.storyfile.Draw(g,x,y,0,1,drawfull:true);
						Drawing.DrawPin(g,x,y,ava.color,8,true);
			}	}
				g.Restore(glass);
			}
			// Shadows are drawn after this restore, in untransformed coordinates.
			g.Restore(r);
			if(xoffset==0)
			{ if(!World.light||!World.GameRunning)
				{ DrawLighting(g);
					// While the world is dark or the game is not running, the shadow sprite
					// switches once splashy reaches -200 or less.
					if(GUI.screen.splashy<=-200) g.DrawImageMask(Sprites.Shadow1,0,0,Color.Magenta);
					else g.DrawImageMask(Sprites.Shadow0,0,0,Color.Magenta);
				}
				else if(!light)
				{ DrawLighting(g);
					if(blackout) g.DrawImageMask(Sprites.Shadow0,0,0,Color.Magenta);
					else g.DrawImageMask(Sprites.Shadow1,0,0,Color.Magenta);
			}	}
			else
			{ List<InfoCard> cards=World.Contacts.Select(a=>a.card as InfoCard).ToList();
				Matrix m=g.Transform;
				g.ScaleTransform(.25f,.25f);
				g.TranslateTransform(400,820);
				grid1.eval=CaseGrid.EvalPinned;
				grid1.ClearGrid();
				cards=grid1.DrawCards(g,cards,5,12,1,9);
				cards.AddRange(World.Retainers.Select(a=>a.card as InfoCard));
				g.TranslateTransform(-420,-820);
				grid0.eval=CaseGrid.EvalPinned;
				grid0.ClearGrid();
				grid0.DrawCards(g,cards,25,8,1,9);
				g.Transform=m;
				// The side view dims by the main office's light field, not its own.
				if(!Rooms.MainOffice.light)
				{ DrawLighting(g);
					g.DrawImageMask(Sprites.Shadow3,0,0,Color.Magenta);
		}	}	}
	}
}
