/*
 * Runs the game's main screen: per-tick world updates, an optional travel scene, animated blood
 * drops painted onto the wall sprite, and per-frame drawing of the top bar, the GUI panels and a
 * popup menu. Update is the tick: it moves wind and blood, updates rooms, advances the world on a
 * countdown, and runs World.Check only when no travel scene is active. Draw first resets per-frame
 * state (location state, surface regions, scrollers), then layers the panels, so later panels
 * paint over earlier ones. Some overlays clear the surface regions before drawing so only they
 * react. DrawPopup lists the entries collected in the static MenuOptions through AddMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using Engine;
using static Engine.Core;
using Environment;

namespace Game
{
	using Library;

	class Screen
	{
		/// <summary>
		/// While this is non-null the screen counts as travelling; Update drops it once its Update
		/// returns 'x', and Clear resets it.
		/// </summary>
		public Scene scene = null; // other screens are added to this one, it's not a proper scene

		public bool refresh = true;

		/// <summary>
		/// Read on every access, so a change to game_res_x moves everything positioned from Width.
		/// </summary>
		public static int Width { get { return FrameworkForm.game_res_x; } }

		/// <summary>
		/// Number of extra Update calls between World.Progress steps; DrawStatus also uses this
		/// value as the x coordinate of the cash text, so changing it moves that text.
		/// </summary>
		public const int timermax = 100;
		public const int colmax = 500;

		public LocMarker	focEvent  = null;
		public Booklet		focFile   = null;
		public Issue		focIssue  = null;//when starting issue should match focDetailF
		/// <summary>
		/// Sprite index used by DrawAvatar; Draw overwrites it with whichever avatar source it
		/// checks last, and otherwise keeps the previous value.
		/// </summary>
		public int       portrait_sprt = 0;

		public int timer = timermax;

		public int splashy = 450;

		/// <summary>
		/// Offscreen 280x410 canvas that the travel scene draws into; Draw scales it down to
		/// 140x197 inside a tilted white card.
		/// </summary>
		public Bitmap zoom = new Bitmap(280, 410);

		public static Font ClockFont0 = new Font(FontFamily.GenericSansSerif, 6f, FontStyle.Bold);
		public static Font ClockFont1 = new Font(FontFamily.GenericSerif, 6f, FontStyle.Bold);
        
		public static Font ClockFont2 = new Font(FontFamily.GenericSerif, 7f, FontStyle.Bold);
		public static Font ClockFont3 = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
        
		public bool travel { get { return scene != null; } }

		/// <summary>
		/// Gives focFile as a CaseFile, or null when nothing is focused or the focused booklet is
		/// another kind.
		/// </summary>
		public CaseFile caseFile { get {
			if (focFile == null || !(focFile is CaseFile))
				return null;
			return focFile as CaseFile;
		} }

		/// <summary>
		/// Ends travel and requests a refresh; the old scene object itself is left untouched.
		/// </summary>
		public void Clear()
		{
			refresh = true;
			scene = null;
		}

		/// <summary>
		/// One red pixel that creeps over Sprites.Wall and leaves a trail, restarting at a random
		/// spot near the top when its lifetime runs out or it leaves the bitmap.
		/// </summary>
		class BloodDrop
		{
			int x = 0;
			int y = 0;
			int lifetime = 1;

			int lastdir = 0;
			Color color;

			public BloodDrop()
			{
				color = Color.FromArgb(Rand.Rnd(50, 150), 0, 0);
				x = Rand.Rnd(10, 360);
				y = Rand.Rnd(20, 120);
				lifetime = Rand.Rnd(20, 200);
			}

			/// <summary>
			/// Moves at most one step when Rand.Chance(1) succeeds. act is the RGB sum (0 to 765)
			/// of the pixel under the drop, which can be its own previously painted trail.
			/// </summary>
			public void Update()
			{
				if (!Rand.Chance(1))
					return;

				Color exist = Sprites.Wall.GetPixel(x, y);
				int act = exist.R + exist.G + exist.B;

				// A bright enough pixel mostly pulls the drop up one row, which the ++y below
				// cancels so it stalls. A black pixel (act 0) fails both tests for any
				// non-negative threshold, so the drop only moves down.
				if (act > 0 + Rand.Rnd(0, 300)) //only display over darkness
				{
					//753 max weight when layering
					if (!Rand.Chance(5)) //weight up : down
						--y; //possibly even 10-20 pixels  positive value means it's entering the splat
					else
						lastdir = 0;
				}

				if (act > 0 + Rand.Rnd(0, 400)) //only display over darkness
				{
					// Chooses a sideways step once and keeps it while the second test keeps
					// passing; a failed test resets it so the next pass picks again.
					if (lastdir == 0)
						lastdir = Rand.Rnd(0, 2) - 1;
					x += lastdir;
				} else
					lastdir = 0;

				++y;
				--lifetime;

				// Respawns before SetPixel so the write below does not use a y past the bottom or
				// an x outside the wall.
				if (lifetime <= 0 || y >= Sprites.Wall.Height || x < 0 || x >= Sprites.Wall.Width)
				{
					lifetime = Rand.Rnd(20, 200);
					color = Color.FromArgb(Rand.Rnd(50, 150), 0, 0);
					x = Rand.Rnd(10, 360);
					y = Rand.Rnd(0, 120);//was 360 is fairly refreshingly less weird
				}

				Sprites.Wall.SetPixel(x, y, color);
			}
		}

		/// <summary>
		/// Shared scratch points rewritten by every DrawTab call.
		/// </summary>
		static PointF[] polygon = new PointF[4];

		/// <summary>
		/// Copies the photo sprite into zoom at a size jittered by a few pixels, then shifts the
		/// block of rows 128 to 255 in columns 0 to 127 by copying each pixel from itself or its
		/// right or lower neighbour. Because the loops run forward, those neighbours have not been
		/// rewritten yet, so every read sees an original pixel. The result is drawn over a white
		/// card.
		/// </summary>
		public static void DrawNoisy(Graphics g, Bitmap zoom)
		{
			using (Graphics gg = Graphics.FromImage(zoom))
				gg.DrawImage(Sprites.Photos.bmp, 0, 0, 512 - Rand.Rnd(0, 5), 512 - Rand.Rnd(0, 5));

			Graphics g2 = g;

			g.FillRectangle(Brushes.White, 236, 31, 148, 205);
			Bitmap bmp = zoom;
			for (int h = 0; h < 128; h++)
				for (int ww = 0; ww < 128; ww++)
				{
					Color val = bmp.GetPixel(ww + Rand.Rnd(0, 2), 128 + h + Rand.Rnd(0, 2));
					bmp.SetPixel(ww, 128 + h, val);
				}
			g2.DrawImage(zoom, 240, 35);
		}

        BloodDrop[] blood;

		/// <summary>
		/// Setting the current count does nothing, so drops keep their positions. Zero also clears
		/// the wall sprite. Any other count replaces every drop with a new one and leaves the old
		/// trails, and a negative count makes the array allocation throw.
		/// </summary>
		public int blood_drops { get { return blood != null ? blood.Length : 0; } set {
			if (blood_drops == value)
				return;

			if (value == 0)
			{
				Sprites.ClearWall();
				blood = null;
				return;
			}

			blood = new BloodDrop[value];
			for (int i = 0; i < blood.Length; ++i)
				blood[i] = new BloodDrop();
		} }

		/// <summary>
		/// trigger on loading below next day decal
		/// </summary>
		public int counter = 0;
		
		/// <summary>
		/// Tick order: wind, blood, rooms, then world steps while the game runs. If the scene
		/// finishes this tick, scene is nulled first, so World.Check still runs in the same tick.
		/// </summary>
		public void Update()
		{
			Marker.UpdateWind();

			//update hcanvas, above lower floorboards
			for (int i = 0; i < blood_drops; ++i)
				blood[i].Update();

			RoomBase.Update();
			if (World.GameRunning)
			{
				World.UpdateDelayedRT();

				if (World.progress)
				{
					// Post-decrement means that with timermax 100, Progress fires on the 101st
					// call (timer 100 down to 0). fasttime fires on every call and keeps resetting
					// the timer.
					if (timer-- <= 0 || World.fasttime)
					{
						timer = timermax;
						World.Progress();
					}
				}

				if (travel && scene.Update() == 'x')
					scene = null;

				if (!travel)
					World.Check();
			}
		}

		public void DrawScene(Graphics g)
		{
		}

		/// <summary>
		/// Draws one trapezoid room tab and advances x past it. Width is 6 px per character: "MAP"
		/// gives w 18, points (x,15), (x+4,19), (x+22,19), (x+26,15), and x moves on by 28. The
		/// current room's stub starts one pixel higher (y 10 instead of 11).
		/// </summary>
		public void DrawTab(Graphics g, ref int x, string nam, RoomId room)
		{
			bool now = room == World.room;
			int w = (nam.Length) * 6;
			int l = 19;
			int s = 4;
			int y = 15;

			polygon[0].X = x; polygon[0].Y = y;
			polygon[1].X = x + s; polygon[1].Y = l;
			polygon[2].X = x + s + w; polygon[2].Y = l;
			polygon[3].X = x + s*2 + w; polygon[3].Y = y;

			// The case tab turns dark grey during a skirmish.
			Brush bb = World.Skirmishing && room == RoomId.Files ? Drawing.Brush(64) : Brushes.Black;
			g.FillPolygon(bb, polygon);
			int m = now ? 1 : 0;
			g.FillRectangle(bb, x, 11-m, w + s*2, m + 4);

			int c = x + s + w / 2;

			g.DrawTextHQ(FancyText.Font04B, c, 11, nam, now ? Color.White : Color.Gray, FancyText.FormatC); //deprec font07

			// Clicking the tab area hands the room id to the surface.
			g.SurfaceRectangle(room, x, 10, w + s*2, 10);

			x += w + s*2 + 2;
		}

		/// <summary>
		/// draw the top bar (clock, location, character icons)
		/// </summary>
		public void DrawStatus(Graphics g, int h)
		{
			// Any height above 10 selects the tall layout, with larger avatar markers and a white
			// strip below the black bar.
			bool bigboy = h > 10;
			bool old_mode = false;
			int u = bigboy ? 20 : 6;
			int real_width = FrameworkForm.game_res_x;
			
			g.FillRectangle(Brushes.Black, 0, 0, real_width, 10);
			if (bigboy)
				g.FillRectangle(Brushes.White, 0, 10, real_width, h - 10 - 2);
			
			// Before the game starts only the empty bar is drawn and no regions are registered.
			if (!World.GameStarted)
				return;

			GUI.Scrollers.AddRectangle(g, this, 0, 0, real_width, h);
			
			// Clicking anywhere on the bar flips the height: tall becomes 10, short becomes 30,
			// then the layout is rebuilt.
			g.SurfaceRectangleFunc(new FClick(b =>
			{
				FrameworkForm.status_height = (bigboy ? 10 : 30);
				FrameworkForm.ResetLayout();
				return true;
			}), 0, 0, real_width, h);
					
			bool clockwarn;

			//
			//  History
			//
			bool hisbck;
			bool hisnxt;
			int icur = -1;

			// Back is possible with any history while not blocking, and with at least two entries
			// while blocking. If the current view is in the history, its index decides both
			// directions instead.
			hisbck = GUI.History.Count > (World.blocking ? 1 : 0);
			hisnxt = false;
			if (GUI.ViewInfo != null)
				icur = GUI.History.IndexOf(GUI.ViewInfo);
			if (icur >= 0)
			{
				hisnxt = icur < GUI.History.Count - 1;
				hisbck = icur > 0;
			}

			int xhis = 150;

			// With old_mode false, the arrows sit at x 150, with click zones 140 to 150 for back
			// and 150 to 160 for forward.
			int histep = (old_mode ? 15 : 10);//nav widths
			int hisx = (old_mode ? 1 : 0);
			Color active_c = old_mode ? Color.Black : Color.White;
			Color disable_c = old_mode ? Color.LightGray : Color.FromArgb(48, 48, 48);
			Font navfont = old_mode ? ClockFont3 : ClockFont0;
			int navy = old_mode ? 5 : 0;

			g.DrawText(navfont, xhis - hisx, navy, "<", hisbck ? active_c : disable_c, FancyText.FormatR);
			g.DrawText(navfont, xhis + hisx, navy, ">", hisnxt ? active_c : disable_c, FancyText.FormatL);

			g.SurfaceRectangleFunc(new FClick(b =>
			{
				if (hisbck)
				{
					// The handlers use icur and the flags captured at draw time. Outside the
					// history, back goes to the last entry, or to the second-to-last while
					// blocking.
					if (icur < 0 && World.blocking)
						GUI.view_info = GUI.History[GUI.History.Count - 2];
					else if (icur < 0)
						GUI.view_info = GUI.History.Last();
					else
						GUI.view_info = GUI.History[icur - 1];
				}
				return true;
			}), xhis - histep, 0, histep, h);

			g.SurfaceRectangleFunc(new FClick(b =>
			{
				if (hisnxt)
					GUI.view_info = GUI.History[icur + 1];
				return true;
			}), xhis, 0, histep, h);//use clock pos for now


			//
			//  BIG CHARACTERS
			//
			foreach (Avatar a in Stock.Avatars)
				if (a.available)
				{
					// Available avatars run left to right from u (20 tall, 6 short), 25 or 8 px
					// apart.
					if (bigboy)
					{
						a.marker.Draw(g, u, 16, 0, true);
						g.SurfaceRectangle(a, u - 4, 12, 8, 8);
						u += 25;
					}else
					{
						Drawing.DrawPin(g, u, 5, a.color, 6, false);
						g.SurfaceRectangle(a, u - 4, 1, 8, 8);
						u += 8;
					}
				}

			//
			// CENTRAL CLOCK
			//
			clockwarn = World.alert && ((counter / 20) % 2) == 1;
			// clockwarn makes the time blink while World.alert is set, switching every 20 frames
			// because counter advances once per DrawStatus call.
			g.SurfaceRectangle(GUI.Clock, 420, 0, 20, h);
			g.DrawText(old_mode ? ClockFont2 : ClockFont1,
						440, (old_mode ? 5 : 1), World.time.ToShortTimeString(), clockwarn ? Color.FromArgb(48, 48, 48) : Color.White, FancyText.FormatR);

			//
			//  MONEY
			//
			if (old_mode)
			{
				g.DrawText(ClockFont1, real_width,  18, "$" + World.Cash, Color.FromArgb(64, 64, 64), FancyText.FormatR);
			}else
			{
				g.DrawText(ClockFont1, timermax, 1, "$" + World.Cash, Color.FromArgb(164, 164, 164), FancyText.FormatR);
			}
			if (World.Dots > 0)
			{
				Color col = Color.FromArgb(164, 164, 164);
				Drawing.DrawPin(g, 255, 5, col, 5, false);
				g.DrawText(ClockFont1, 257,  1, "" + World.Dots, col, FancyText.FormatL);
			}

            //
            // POWER
            //
            if (World.Difficulty > 0)
            {
                // The power readout appears only above difficulty 0; otherwise, if the guide is
                // enabled, the same spot shows a "?" that opens it.
                g.DrawText(ClockFont1, Width - 140, 1, World.Power + "%", Color.FromArgb(48, 48, 48), FancyText.FormatR);
                g.SurfaceRectangleFunc(new FClick(b =>
                {
                    World.Message("This is the current occult and divination power of the office, reading " + World.Power + "%", false);
                    return true;
                }), Width - 160, 0, 20, 10);

			}else if (Guide.Enabled)
			{

				g.DrawText(ClockFont1, Width - 140, 1, "?", Color.White, FancyText.FormatR);
                g.SurfaceRectangleFunc(new FClick(b =>
                {
                    GUI.OpenGuider();
                    return true;
                }), Width - 150, 0, 10, 10);
            }
            

            //
            // MENU CURSOR : EXIT
            //
            ++counter;
			g.FillRectangle(Drawing.Brush(32), Width - 10, 0, 10, 10);
			g.DrawOutlineText(ClockFont1, Width - 5, 7, "^", Color.Black,
				GUI.Popup ? Color.White : Color.Gray, FancyText.FormatCC);
			g.SurfaceRectangle(GUI.Assist, Width - 10, 0, 10, 10);

            //
            // BIG CHARACTERS AWAY
            //
            u = bigboy ? 25 : 16;
			// Offstage avatars that are not busy are laid out right to left from the right edge.
			foreach (Avatar a in Stock.Avatars)
				if (a.offstage && a.busy == 0)
				{
					if (bigboy)
					{
						a.marker.Draw(g, real_width - u, 16, 0, true);
						g.SurfaceRectangle(a, real_width - u - 4, 12, 8, 8);
						u += 25;
					}else
					{
						Drawing.DrawPin(g, real_width - u, 5, a.color, 6, false);
						g.SurfaceRectangle(a, real_width - u - 4, 1, 8, 8);
						u += 8;
					}
				}

			//
			// ROOM MARKER
			//
			int xx = 180;
			// Tabs are chained through xx starting at 180: OFFICE ends at 226, MAP at 254, LAB at
			// 282.
			DrawTab(g, ref xx, "OFFICE", RoomId.Main);
			DrawTab(g, ref xx, "MAP", RoomId.Map);
			DrawTab(g, ref xx, "LAB", RoomId.Cabinet);
			DrawTab(g, ref xx, "CASE", RoomId.Files);
		}

		/// <summary>
		/// Draws a portrait card rotated 10 degrees and then a clip sprite rotated -6 degrees. Each
		/// rotation has its own Save/Restore, so the second does not inherit the first.
		/// </summary>
		void DrawAvatar(Graphics g, Avatar avashe)
		{
			GraphicsState gs = g.Save();
			g.TranslateTransform(50, 0);
			g.RotateAround(50, 120, 10.0f);

			g.FillRectangle(Brushes.White, 40, 110, 116, 148);
			g.SurfaceRectangle(avashe, 40, 110, 116, 148);
			g.DrawRectangle(Pens.Gray, 40, 110, 116, 148);

			Sprites.Heroes.Blit(g, portrait_sprt, 50, 120, 0);

			g.Restore(gs);

			gs = g.Save();
			g.TranslateTransform(50, 0);

			g.RotateAround(34, 106, -6.0f);

			Sprites.Clip0.Blit(g, 0, 34,106, 0);

			g.Restore(gs);
        }

		/// <summary>
		/// draw main window
		/// </summary>
		public void Draw(Graphics g)
		{
			// Per-frame reset: every surface region and scroller from the previous frame is
			// dropped before anything is drawn again.
			GUI.TimeOrder = CombatOrder.Invalid;
			foreach (var L in Library.Stock.Locations)
				L.Clear();
			IconScreen.Magnifier = -1;

			Surface.Clear();
			GUI.Scrollers.Clear();

			// While snoozing, only the clock is drawn on black, but the menu and message overlays
			// below still apply.
			g.Clear(Player.snoozing ? Color.Black : Color.Gray);

			if (Player.snoozing)
				GUI.clock.Draw(g, 460, 52, 1, true);
			else if (Cutscene.Running || !GUI.Message.hide) //quite a shame about this hack :U
			{
				GraphicsState gs = g.Save();

				GUI.Draw(g);

				g.Restore(gs);
			} else
			{

				g.Save();
				GUI.Draw(g);

				//issue banners
				if (focIssue != null)
				{
					if (focIssue.frontpage != null)
						//front page file also fake pinned
						focIssue.frontpage.leaflet.DrawPinned(g, 5 + Width / 2, -10, 0.0f);
					else
						//leaflet file fake pinned on front
						focIssue.leaflet.DrawPinned(g, 230, 10, 3.0f);
				}
				
				bool travel_started = travel;
				Avatar zooper = null;

				// The scene and the car sprite (magenta as the transparent colour) are rendered
				// into zoom. The card is then rotated 8 degrees about (330,236) by translating
				// there, rotating and translating back.
				if (travel)
				{
					GraphicsState gs = g.Save();
					Bitmap zoomed = zoom;
					using (Graphics gg = Graphics.FromImage(zoomed))
					{
						scene.Draw(gg);

						gg.DrawImageMask(Sprites.Car, 0, 250, Color.Magenta);
					}
					g.TranslateTransform(330, 236);
					g.RotateTransform(8f);
					g.TranslateTransform(-330, -236);
					g.FillRectangle(Brushes.White, 256, 31, 148, 205);
					g.DrawRectangle(Pens.Black, 256, 31, 148, 205);
					g.DrawImage(zoomed, 260, 35, 140, 197);
					g.Restore(gs);
				}

				if (GUI.ViewInfo == null && GUI.Info.in_front)
					GUI.FrontVisual = null;
				
				// Portrait sources are checked in order, focused event avatar, viewed character,
				// shop player, battle player, and a later match overrides an earlier one.
				if (!travel_started && focEvent != null)
				{
					Mystery mys = focEvent.at.marker;
					if (mys.avatar != null)
					{
						travel_started = true;
						zooper = mys.avatar;
						portrait_sprt = mys.avatar.portrait;
					}
				}
				
				if (GUI.ViewChar != null)
				{
					travel_started = true;
					portrait_sprt = GUI.ViewChar.portrait;
					zooper = GUI.ViewChar;
				}
				if (GUI.Shop != null && GUI.Shop.player != null)
				{
					travel_started = true;
					portrait_sprt = GUI.Shop.player.portrait;
					zooper = GUI.Shop.player;
				}
				if (!GUI.Battle.hide && GUI.Battle.player != null)
				{
					travel_started = true;
					portrait_sprt = GUI.Battle.player.portrait;
					zooper = GUI.Battle.player;
				}
					
				// The empty clip is shown when travelling with no avatar to feature.
				if (travel && zooper == null)
				{
					GraphicsState gs = g.Save();
					g.TranslateTransform(50, 0);
					g.RotateAround(34, 106, -6.0f);

					Sprites.Clip0.Blit(g, 1, 34,106, 0);
					
					g.Restore(gs);
				}

				if (GUI.Battle.hide && GUI.Shop == null && GUI.ViewChar == null)
				{
					// An info card without an actor counts as no card.
					InfoCard card = focFile as InfoCard;
					if (card != null && card.actor == null)
						card = null;

					if (!travel_started)
					{
						if (focEvent != null || card != null)
						{
							foreach (Avatar a in Stock.Avatars)
							{
								int yo = World.room == RoomId.Main ? -45 : -20;
								a.DrawPresscard(g, 4, yo);
							}
						}
					}

					// A focused file is only shown when no event is focused; case files go to the
					// case panel, and other files draw themselves.
					if (focEvent == null && focFile != null)
					{
						if (focFile is CaseFile)
							DrawCase(g, focFile as CaseFile);
						else
							focFile.Draw(g, Width / 2 - 18, -110, 4, 0.5f, true);
					}
				}

				if (focEvent != null && GUI.Battle.hide)
				{
					Location there = focEvent.at;

					if (there.marker.challenge != null && focEvent == there.marker.challenge.marker)
						GUI.Challenge.DrawRotate(g, 320, 20, 5f);
					else
						focEvent.Draw(g, 320, 30, 6);
				}

				if (GUI.Shop != null)
					DrawSheet(g, GUI.Shop.player, false);
				else if (!GUI.Battle.hide)
					DrawSheet(g, GUI.Battle.player, false);
				else if (GUI.ViewChar == null && zooper != null)
					DrawSheet(g, zooper, true);
				else if (GUI.Sheet.in_front)
					GUI.FrontVisual = null;

				// travel_started without zooper only happens while travelling, so this draws the
				// card with the previous portrait_sprt.
				if (travel_started && zooper == null)
				{
					DrawAvatar(g, zooper);
				}

				DrawLabReport(g);

				bool lazy = GUI.ViewInfo == null;

				if (!GUI.Battle.hide && Tale.Player != null)
				{
					Location at = Tale.Player.at;
					if (at?.picture != null)
					{
						GUI.LocSheet.loc = at.picture;

						GUI.LocSheet.DrawRotate(g, 405, 162, 5f);
					}
				}

				// When the shop is in front, battle is drawn first and the shop over it. front
				// places a panel at x 280, otherwise 435, and lazy puts it in front only when no
				// info view is open.
				if (GUI.Shop != null)
				{
					if (!GUI.Shop.in_front)
					{
						DrawShop(g, false);
						if (!GUI.Battle.hide)
							DrawBattle(g, lazy);
					}else
					{
						if (!GUI.Battle.hide)
							DrawBattle(g, false);
						DrawShop(g, lazy);
					}

				}else if (!GUI.Battle.hide)
					DrawBattle(g, lazy);

				if (GUI.ViewChar != null)
					DrawSheet(g, GUI.ViewChar, true);
				
				if (GUI.ViewInfo != null)
					DrawViewInfo(g, true);

				if (World.triplet)
				{
					// Drops the surface regions registered so far in this frame, so only the
					// triplet tokens respond while it is shown.
					Surface.Clear();
					DrawTriplet(g, World.Triplet, World.TripletActor);
				}

                if (!GUI.Report.hide)
				{
					if (!World.Skirmishing)
						GUI.Report.DrawRotate(g, Width/2 + 120, 30, 5f, 0.7f, true);
					if (!GUI.Reward.hide)
						GUI.Reward.DrawRotate(g, Width/2 , 40, 0f, 1, true);
				}else if (!GUI.Upgrade.hide)
					GUI.Upgrade.DrawRotate(g, Width/2 + 12, 20, 5f, 1, true);

				if (!GUI.Manual.hide)
				{
					Surface.Clear();
					GUI.Scrollers.Clear();
					GUI.Manual.DrawRotate(g, Width/2, 10, 0f, 0.65f, false);
				}
            }

			// These overlays are outside the branches above, so they also draw over the snoozing
			// and cutscene views; menu beats message, and the guide shows when the logger is
			// hidden.
			if (!Cutscene.Running)
			{
				if (!GUI.Menu.hide)
				{
					Surface.Clear();
					GUI.Scrollers.Clear();
					GUI.Menu.DrawRotate(g, Width / 2 + 12, 20, 5f, 1, true);
				}else if (!GUI.Message.hide)
				{
					Surface.Clear();
					GUI.Scrollers.Clear();
					GUI.Message.DrawRotate(g, Width / 2, 20, 0f, 1, true);
				}
				else if (GUI.Logger.hide)
					GUI.Guider.Draw(g, Width/2, 0);
				else
					GUI.Logger.Draw(g, Width/2, 0);

				if (GUI.Popup)
					DrawPopup(g, 512, 276);
			}
        }
		
		/// <summary>
		/// Needs at least four encounters. The first three tokens land at (320, yo 0), (500, yo 0)
		/// and (500, yo 175), and the fourth at x 250 with yo 175 and a larger scale. GUI.Token
		/// keeps the last view, yo and height afterwards.
		/// </summary>
		void DrawTriplet(Graphics g, IList<IEncounter> cnd, IEncounter offer = null)
		{
			if (cnd.Count < 4)
				return;
			int x = 320;
			int sx = GUI.Token.height;
			int y = 0;
			for (int ch = 0; ch < 3; ++ch)
			{
				IEncounter cc = cnd[ch];
				GUI.Token.view = cc;
				GUI.Token.yo = y;
				GUI.Token.height = 165;
				GUI.Token.DrawRotate(g, x, 15, 5f, 0.7f, true);

				//projected others from pool
				if (ch == 1)
					y += 175;
				else
					x += 180;
			}
			GUI.Token.height = 165;
            GUI.Token.yo = 175;
			GUI.Token.view = cnd[3];
			GUI.Token.DrawRotate(g, 250, 15, 5, 0.78f, true);
		}

		void DrawCase(Graphics g, CaseFile cs)
		{	
			// The case panel shows focFile, read again here.
			GUI.Case.rep = focFile as CaseFile;
			GUI.Case.DrawRotate(g, Width/2 + 32, 60, 5f, 1, true);
		}

		void DrawLog(Graphics g, Avatar avashe, bool clear = false)
		{
			GUI.Log.rep = avashe;
			GUI.Log.DrawRotate(g, 660, 60, 5, 1, true);
		}

		void DrawViewInfo(Graphics g, bool clear = false)
		{
			if (GUI.ViewInfo != null)
				GUI.Info.DrawRotate(g, 280, 20, 5f, 1, true);
		}

		/// <summary>
		/// The lab panel shifts right to 460 when an info view is open so both stay visible.
		/// </summary>
		void DrawLabReport(Graphics g)
		{
			if (Environment.LabOrder.Show)
			{
				GUI.Lab.ylim = 230;
				GUI.Lab.DrawRotate(g, GUI.ViewInfo == null ? 360 : 460, 20, 5, 1, true);
			}
		}

		void DrawSheet(Graphics g, Avatar avashe, bool clear = false)
		{
			GUI.Sheet.player = avashe;
			GUI.Sheet.DrawRotate(g, 82, 10, -7, 1, true);
		}

		void DrawShop(Graphics g, bool front = true)
		{
			GUI.Shop.DrawRotate(g, 280 + (front ? 0 : 155), 20, 5f, 1, true);
		}

		void DrawBattle(Graphics g, bool front = true)
		{
			GUI.Battle.DrawRotate(g, 280 + (front ? 0 : 155), 20, 5f, 1, true);
		}

		/// <summary>
		/// Fits the image to ww minus a border b on each side, keeping its aspect ratio, rotated
		/// about the top centre (x,y). A 400x300 image with ww 110 and b 5 gives pw 100, port 75
		/// and a frame 85 tall. A zero-width image divides by zero.
		/// </summary>
		public void DrawFrame(Graphics g, Image i, int x, int y, int ww, float rot, int b = 5)
		{
			int pw = ww - b*2;
			int port = i.Height * pw / i.Width;
			int wh = port + b*2;

			GraphicsState gs = g.Save();
			g.RotateAround(x, y, rot);
			g.FillRectangle(Brushes.White, x - ww / 2, y, ww, wh);
			g.DrawRectangle(Pens.Black, x - ww / 2, y, ww, wh);
			g.DrawImage(i, x - ww / 2 + b, y + b, pw, port);
			g.Restore(gs);
		}

		public void StartTravel()
		{
			SetScene(new Street.Zoom());
		}

		public void Init()
		{
		}

		/// <summary>
		/// scene is assigned before Create, so a null argument leaves scene null and the Create
		/// call throws.
		/// </summary>
		public void SetScene(Scene s)
		{
			scene = s;
			scene.Create();
		}

		/// <summary>
		/// Shared popup entries in insertion order; an entry with a null value is drawn as a
		/// separator line.
		/// </summary>
		public static List<KeyValuePair<string, object>> MenuOptions = new List<KeyValuePair<string, object>>();

		public static void AddMenu(string opt = "", object opto = null)
		{
			MenuOptions.Add(new KeyValuePair<string, object>(opt, opto));
		}

		/// <summary>
		/// Only decides the text colour in the popup; a disabled entry still gets its surface
		/// region.
		/// </summary>
		bool MenuEnabled(object obj)
		{
            if (obj == GUI.Window)
				return World.Window != null;
			if (obj == GUI.DrawerM)
				return LogViewer.Log.Any();
			if (obj == GUI.DrawerL)
				return Archive.archive.Any();
			if (obj == GUI.Clock)
				return !World.blocking;
			if (obj == GUI.Phone)
				return !World.blocking;
			if (obj is Avatar)
			{
				Avatar a = obj as Avatar;
				return a.available || a.treatable || a.at != null;
			}
			return true;
		}

		/// <summary>
		/// Sizes the box from the longest label (4 px per character plus 24) and 10 px per entry,
		/// then anchors its bottom-right corner at (x,y). Three labels of at most 10 characters
		/// give 64x34. Separators advance only 8 px, so each one leaves 2 spare pixels at the
		/// bottom.
		/// </summary>
		public void DrawPopup(Graphics g, int x, int y)
		{
			int cell = 10;
			int each = 4;
			Font ft = ClockFont1;
			int w = 16 + MenuOptions.GetMax(vp => vp.Key.Length) * each;
			int h = 4 + cell * MenuOptions.Count;

			w += 8;
			x -= w;
			y -= h;

			g.FillRectangle(Brushes.White, x, y, w, h);
			g.DrawRectangle(Pens.Black, x, y, w, h);

			x += 8;
			y += 4;
			foreach (KeyValuePair<string, object> p in MenuOptions)
			{
				if (p.Value == null)
				{
					g.DrawLine(Pens.Black, x - 8, y + 4, x + w, y + 4);
					y += 8;
					continue;
				}
				// The entry under the cursor gets a filled bar in its enabled or disabled colour,
				// with white text.
				bool foc = p.Value == GUI.CursorFocus;
				Color lor = MenuEnabled(p.Value) ? Color.Black : Color.Gray;
				Color lor2 = foc ? Color.White : lor;
				if (foc)
					g.FillRectangle(Drawing.Brush(lor), x - 5, y, w - 6, cell);
				
				if (p.Value == GUI.Phone)
					Sprites.MiniIcons.Blit(g, 10, x - 4, y, 10, 10);
				g.DrawTextL(ft, x + 8, y, p.Key, lor2);
				g.SurfaceRectangle(p.Value, x - 4, y, w - 8, cell);
				if (p.Value is Avatar)
				{
					Avatar av = p.Value as Avatar;
					Drawing.DrawPin(g, x + 2, y + 4, av.color, 6, false);
				}

				y += cell;
			}
		}
	}
}
