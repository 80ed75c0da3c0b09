/*
 * Hosts the game in a Windows Forms window and draws a fixed logical screen scaled to fit the
 * client area. A 40 ms timer updates the GUI and invalidates the form, and Paint redraws the
 * screen, cutscene, pause image and status bar inside black bars. Keyboard and mouse input goes to
 * GUI unless the game is paused, the player is snoozing or a cutscene is running. Static fields
 * such as pause, FullScreen, Layout and mainform share state with the rest of the game.
 */
using System;
using System.Windows.Forms;
using Steamworks;
using Game;

namespace Engine {
	public class FrameworkForm : Form {
		#region boilerplate
		static System.Drawing.Bitmap[] Set = new System.Drawing.Bitmap[3];
		/// <summary>
		/// Draw delegates for three slots; Overload fills a slot and every mouse click clears all
		/// three.
		/// </summary>
		static FrameworkForm.DrawSlot[] SetOver = new FrameworkForm.DrawSlot[3];
		static int[] SetID = new int[]{-1,-1,-1};
		public static int status_height = 10;
		public static int game_res_x = 512;
		public static int game_res_y = 276;
		/// <summary>
		/// Logical page is game_res_x by game_res_y plus the status bar, 512 by 286 with the
		/// defaults.
		/// </summary>
		public static PageLayout Layout = new PageLayout(game_res_x, game_res_y+status_height);
		public static bool pause = false;
		public static void ResetLayout() {
			Layout = new PageLayout(game_res_x,game_res_y+status_height);
		}
		public static void Snap(int id, int newid) {
		}
		public static void Overload(int slot, DrawSlot draw) {
			SetOver[slot] = draw;
		}
		public delegate void DrawSlot(System.Drawing.Graphics g, System.Drawing.Rectangle r);
		#endregion
		
		static System.Drawing.Bitmap Backbuffer;
		private bool savenext = false;
		private int index = 0;
		private int comw = 0, comh = 0;
		private System.Collections.Generic.List<System.Drawing.Rectangle> layout;
		private static bool inmouse = false;
		
		private System.Windows.Forms.FormBorderStyle bkpstyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		private System.Windows.Forms.FormWindowState bkpstate;
		
		private System.ComponentModel.IContainer components;
		
		public bool fullscreen {
			get {
				// Counts as fullscreen only when the form is both borderless and maximized.
				return this.WindowState == FormWindowState.Maximized && FormBorderStyle == FormBorderStyle.None;
			}
			set {
				if (value) {
					this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
					this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
				} else {
					this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
					this.WindowState = System.Windows.Forms.FormWindowState.Normal;
				}
			}
		}
		public static bool FullScreen = true;
		int quality = 1;
		bool firstframe = true;
		

		public static FrameworkForm mainform;
		
		public FrameworkForm() {
			InitializeComponent();
			mainform = this;
			this.SetStyle(
					ControlStyles.UserPaint |
					ControlStyles.AllPaintingInWmPaint |
					ControlStyles.DoubleBuffer,true);
			// 40 ms gives about 25 updates and repaints per second.
			System.Windows.Forms.Timer Game_timer = new System.Windows.Forms.Timer() { Interval = 40 };
			Game_timer.Tick += new EventHandler(GameTimer_Tick);
			Game_timer.Start();
			this.ClientSizeChanged += new System.EventHandler(CreateBackBuffer);
			this.Load += new System.EventHandler(CreateBackBuffer);
			
			this.Paint += new PaintEventHandler(Form1_Paint);
			this.KeyDown += new KeyEventHandler(Form1_KeyDown);
			this.KeyUp += new KeyEventHandler(Form1_KeyUp);
			
			layout = Layout.Layout(out comw, out comh);
			
			System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point());
			
			// Applies the saved static preference, which Program writes to the config file on
			// exit.
			fullscreen = FullScreen;
		}
		
		protected override void OnDeactivate(EventArgs e) {
			base.OnDeactivate(e);
		}
		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);
		}
		void Form1_KeyDown(object sender, KeyEventArgs e)
		{
			// F5 and Tab act on key release, so their press is not passed on.
			if (e.KeyCode == Keys.F5 || e.KeyCode == Keys.Tab)
				return;
			if (pause || Player.snoozing || Cutscene.Running)
				return;
			GUI.KeyDown(sender, e);
		}

		/// <summary>
		/// Allows game/editor to respond to keyboard input events. </summary>
		void Form1_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
			{
				// The static copy is what gets written to the config on exit.
				fullscreen = !fullscreen;
				FullScreen = fullscreen;
				return;
			} else if (Cutscene.Running) {
				Cutscene.Stop();
				return;
			} else if (e.KeyCode == Keys.Insert) {
					savenext = true;
			} else if (e.KeyCode == Keys.Tab) {
					pause = !pause;
					if (!pause)
							World.fasttime = false;
			}
			else if (e.KeyCode == Keys.Next) {
				// PageDown cycles quality 0, 1, 2, then back to 0.
				quality++;
				if (quality > 2)
					quality = 0;
			}
			// Insert, Tab and PageDown still reach GUI.KeyUp when not paused.
			if (pause || Player.snoozing)
				return;
			GUI.KeyUp(sender, e);
		}
		
		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			// Skips repainting while a click is being sent to GUI.Click.
			if (inmouse)
				return;
			
			try
			{
				if (ClientSize.Width > 10)
					if (ClientSize.Height > 10)
						PaintBuffer(e.Graphics);
			}
			catch (Exception ex)
			{
				// Paint errors are swallowed and appended to error.log only in debug mode.
				if (World.Debug)
					System.IO.File.AppendAllText("error.log",ex.ToString());
			}
		}
		
		/// <summary> Actual video rendering code </summary>
		private void PaintBuffer(System.Drawing.Graphics g) {
			float w = ClientSize.Width;
			float h = ClientSize.Height;
			vert = h > w;
			layout = Layout.Layout(out comw, out comh);
			var ctw = comw;
			var cth = comh;
			float sw = w/ctw;
			float sh = h/cth;
			// Uniform scale that fits the layout inside the client. If the layout is 512 by 286
			// and the client is 1200 by 572, then s is 2, w2 is 1024, h2 is 572, dw is 88 and dh
			// is 0.
			float s = Math.Min(sw,sh);
			int w2 = (int)(s*ctw);
			int h2 = (int)(s*cth);
			int dw = ClientSize.Width - w2;
			int dh = ClientSize.Height - h2;
			dw /= 2;
			dh /= 2;
			
			g.Clear(System.Drawing.Color.Black);
			g.FillRectangle(System.Drawing.Brushes.White, dw,dh,w2,h2);
			var gs = g.Save();
			g.TranslateTransform(dw,dh);
			sw = (float)w2 / comw;
			sh = (float)h2 / comh;
			g.ScaleTransform(sw,sh);
			int rn = 0;
			foreach (var r in layout) {
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				
				// The loop also ends with break, so only the first layout rectangle is drawn.
				if (rn > 0 && !vert) break;
				
				var gs3 = g.Save();
				g.TranslateTransform(r.X, r.Y);
				// Clips to the rectangle plus a 20-unit margin on each side.
				g.SetClip(new System.Drawing.RectangleF(-20,-20,r.Width+40,r.Height+40));
				// Maps game pixels onto the rectangle so the full game area and status bar fill
				// it.
				g.ScaleTransform((float)r.Width/game_res_x,(float)r.Height/(game_res_y+status_height));

				bool drawcutscene = Cutscene.Running;
				bool overlay = Cutscene.Overlay;
				if (drawcutscene && !overlay) {
					g.SetClip(new System.Drawing.RectangleF(0, 0, game_res_x, game_res_y+10));
					Cutscene.Draw(g);
				} else {
					var gs2 = g.Save();
					// Extra rows below the game area are two, or ten when a cutscene draws over
					// the screen.
					g.SetClip(new System.Drawing.RectangleF(0, 0, game_res_x, game_res_y+(drawcutscene?10:2)));
					GUI.screen.Draw(g);
					if (drawcutscene) {
						Cutscene.Draw(g);
					} else if (pause) {
						g.DrawImageMask(Sprites.Pause, 116, 30, System.Drawing.Color.Magenta);
					}
					g.Restore(gs2);
					if (!drawcutscene && status_height > 0) {
						// The status bar starts one row above the bottom of the game area.
						g.TranslateTransform(0,game_res_y-1);
						GUI.screen.DrawStatus(g, status_height);
					}
				}
				

				g.Restore(gs3);
				rn++;
				break;
			}
			
			g.Restore(gs);
			// Stores the letterbox size and offset from this paint.
			xscale = w2;
			yscale = h2;
			xoff = dw;
			yoff = dh;
		}

		/// <summary>
		/// Runs on Load and on every client-size change. It rebuilds the click surfaces at the new
		/// client size and skips clients of 5 pixels or less.
		/// </summary>
		void CreateBackBuffer(object sender, EventArgs e) {
			Backbuffer = new System.Drawing.Bitmap(1,1);
			if (ClientSize.Width > 5)
				if (ClientSize.Height > 5) {
					Core.Surface = new ClickableSurface(ClientSize.Width,ClientSize.Height);
					GUI.Scrollers = new ClickableSurface(ClientSize.Width,ClientSize.Height);

					Set[1] = Sprites.LoadResource("btn0a");
					Set[2] = Sprites.LoadResource("btn1a");
					Set[0] = Backbuffer;
			}
		}

		private int xoff = 0, yoff = 0, xscale = 0, yscale = 0;

		/// <summary> Call to cause form to re-render itself </summary>
		private void Draw() {
			GUI.Update();
			this.Invalidate();
		}

		private bool vert;

		/// <summary> Internal Call </summary>
		private void GameTimer_Tick(object sender, EventArgs e) {
			Draw();
		}

		private void Form1_MouseWheel(object sender, MouseEventArgs e) {
			if (pause || Game.Cutscene.Running)
				return;
			int d = e.Delta;
			bool down = d < 0;
			if (d < 0)
				d = -d;
			var k = new KeyEventArgs(down ? Keys.Down : Keys.Up);
			Game.GUI.FocusScroll(e.X,e.Y);
			// Each unit of wheel delta becomes one Up or Down key press, so a delta of -120 sends
			// 120 Down presses to the focused scroller.
			while (d > 0) {
				d--;
				GUI.KeyDown(sender, k);
			}
		}
		 

		private void Form1_MouseMove(object sender, MouseEventArgs e) {
			if (pause || Game.Cutscene.Running)
				return;
			Game.GUI.FocusScroll(e.X,e.Y);
		}

		/// <summary>
		/// A click first skips a running cutscene or ends the pause; only otherwise does it reach
		/// GUI.
		/// </summary>
		private void Form1_MouseClick(object sender, MouseEventArgs e) {
			if (Game.Cutscene.Running) {
				Game.Cutscene.Stop();
				return;
			} else
			if (pause) {
				pause = false;
				return;
			}
			SetOver[0] = null;
			SetOver[1] = null;
			SetOver[2] = null;
			inmouse = true;
			int x = e.X;
			int y = e.Y;
			GUI.Click(x,y,e.Button);
			inmouse = false;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the starting client size to twice the logical page minus 14 pixels of width, 1010
		/// by 572 with the defaults. It wires the mouse handlers and loads the icon from a relative
		/// path.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(game_res_x * 2 - 14, (game_res_y + status_height) * 2);
			this.MaximizeBox = true;
			this.Name = "Form1";
			this.Text = "Daily Chthonicle - Editor's Edition";
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(Form1_MouseClick);
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(Form1_MouseWheel);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(Form1_MouseMove);
			this.ResumeLayout(false);
			this.Icon = new System.Drawing.Icon("mods/dc.ico");
		}
	}
}
