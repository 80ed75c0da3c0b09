/*
 * Builds the game's main menu as a scrollable sheet whose rows are laid out from scratch on every
 * DrawContent call. While a game runs and is not waiting, it shows the current mode, difficulty
 * notes and options such as sound, volume, noir filter, window mode, handbook, quit and a two-step
 * restart. Otherwise it shows a wait notice or the mode picker with the new-game entries. Each
 * FuncLine lambda is the click action for the row drawn just before it, and position moves down
 * between rows. The static inquit and Skirmish fields keep their values between draws.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Engine;

using System.Collections.Generic;
using Library;

using Game;

namespace Environment
{
	// Menu sheet
	public class GameMenu:ScrollableSheet{
		public GameMenu(){
			ylim = 240;
			xwidth = 170;
			for(int i=0;i<20;i++){
				// Builds the 20 volume actions once, so every draw reuses volumes[i]. Clicking
				// segment i turns sound on and sets the volume to i*5: segment 0 gives 0 and
				// segment 19 gives 95.
				volumes.Add(Core.NewClickAction(i, from=>{
					Game.Audio.On=true;
					Game.Audio.Volume=(int)from.obj*5;
					return true;
				}));
			}
			height = 2340;
		}
		public override void Draw(Graphics g){
			Core.Surface.Clear();
			base.Draw(g);
		}
		/// <summary>
		/// Set by the "Restart Game" row, so the next draw shows the Yes/No confirmation instead of
		/// the options. Both answers clear it again.
		/// </summary>
		static bool inquit;
		List<Core.ClickAction> volumes = new List<Core.ClickAction>();
		public static Scenario Skirmish;
		public override void DrawContent(Graphics g){
			base.DrawContent(g);
			TextLineC ("Daily Chthonicle", Color.Black, Color.White, FancyText.Font0B, 15);
			position+=2;
			TextLineC (World.Release+" "+World.Version, Color.Black, bgrnd, FancyText.Font02B, 10);
			position+=3;
			font = FancyText.Font02B;
			autoline = 10;

			// The highlight colour for the chosen mode. It is OrangeRed for the long game and the
			// scenario's own colour in skirmish mode.
			Color rng = Skirmish==null?Color.OrangeRed: Skirmish.color;

			if(World.GameStarted&&World.GameWaiting==false){
				Color acc = Color.OrangeRed;
				if(Guide.Enabled)TextLineC ("Tutorial", Color.White, acc, FancyText.Font0B, 15);
				else {
					if(Skirmish==null){
						TextLineC ("Long Game", Color.White, acc, FancyText.Font0B, 15);
					} else {
						// The assignment inside the argument also changes acc, so every later
						// accent row in skirmish mode uses the scenario colour.
						TextLineC (Skirmish.printed, Color.White, acc=Skirmish.color, FancyText.Font0B, 15);
					}
				}
				position+=2;
				if(World.Difficulty==0){
					TextLineC ("Easy burglary.");
					TextLineC ("No stealth or photo botch.");
					TextLineC ("Monsters have max 1 life.");
				} else if(World.Difficulty==1){
					TextLineC ("Serial killer.");
					TextLineC ("No stealth or photo botch.");
					TextLineC ("Monsters have max 3 lives.");
				} else {
					TextLineC ("Serial killer.");
					TextLineC ("Hard burglary.");
					TextLineC ("Monsters have max 5 lives.");
				}
				position+=5;

				if (inquit) {
					TextLineC ("Restart Game?", Color.LightGray, Color.Gray, FancyText.Font0B, 15);
					position += 2;
					TextLineC ("Yes", Color.White, acc, FancyText.Font0B, 15);
					FuncLine (b => {
						inquit = false;
						SaveGame.Abort("dc.sav");
						return true;
					});
					position += 2;
					TextLineC ("No", Color.White, acc, FancyText.Font0B, 15);
					FuncLine (b => {
						inquit = false;
						GUI.Menu.hide = true;
						return true;
					});
				} else {
					TextLineC ("Options", Color.White, Color.Black, FancyText.Font0B, 15);
					position += 2;

					TextLineC ("Sound: " + (Game.Audio.On ? "On" : "Off"), Game.Audio.On ? Color.Black : Color.Gray, bgrnd, FancyText.Font0B, 15);
					FuncLine (b => {
						Game.Audio.On = !Game.Audio.On;
						return true;
					});
					position += 2;

					int nums = 20;
					int space = 1;
					// The bar is split into 20 equal segments with a 1-pixel gap. Adding the gap
					// to W makes the last segment end exactly at width. For example, with width
					// 169, W is 170 and segment 0 spans 0 to 170/20-1, which is 0 to 7.
					int W = base.width + space;
					for (int i = 0; i < nums; i++) {
						var seg0 = W * (i) / nums;
						var seg1 = W * (i + 1) / nums;
						seg1 -= space;
						int check = i * 5;
						Color c = Game.Audio.On ? acc : Color.Gray;
						// A segment is lit when the volume is at least i*5, so a volume of 50
						// lights segments 0 through 10.
						FillSeg (Game.Audio.Volume >= check ? c : Color.Black, seg0, seg1 - seg0, 15, volumes [i]);
					}
					position += 15;

					position += 2;
					TextLineC ("Noir", Color.White, Color.Black, FancyText.Font0B, 15);
					FuncLine (b => {
						// Toggles between filter 0 and 3. Any other nonzero value also returns to
						// 0.
						if (Core.Filter == 0)Core.Filter = 3;
						else Core.Filter = 0;
						return true;
					});

					position += 2;
					// fs is read at draw time, so the click sets both flags to the opposite of
					// what the label showed.
					var fs = FrameworkForm.FullScreen;
					TextLineC (fs ? "Windowed" : "Full Screen", Color.White, Color.Black, FancyText.Font0B, 15);
					FuncLine (b => {
						FrameworkForm.FullScreen = !fs;
						FrameworkForm.mainform.fullscreen = !fs;
						return true;
					});


					position += 10;
					TextLineC ("Handbook", acc, Color.White, FancyText.Font0B, 15);
					FuncLine (b => {
						GUI.Menu.hide = true;
						GUI.ShowManual(null);
						return true;
					});

					position += 2;
					string nm = Player.Stage;
					// This changes only the label. Both labels run the same handler.
					bool showsave = nm != "won" && nm != "gameover" && !(Guide.Enabled) && !World.Demo;
					TextLineC (showsave?"Save & Quit":"Quit", Color.White, Color.Gray, FancyText.Font0B, 15);
					FuncLine (b => {
						Application.Exit ();
						return true;
					});

					position += 2;
					TextLineC ("Restart Game", Color.White, Color.Gray, FancyText.Font0B, 15);
					FuncLine (b => {
						inquit = true;
						return true;
					});


					position += 10;

					TextLineC ("Resume", Color.White, acc, FancyText.Font0B, 15);
					FuncLine (b => {
						GUI.Menu.hide = true;
						return true;
					});
					position += 2;
				}
			} else {
				// A game has started but is still waiting, so only the wait notice is shown.
				if(World.GameStarted){
					TextLineC ("...Please wait...", Color.White, rng, FancyText.Font0B, 15);
					position+=2;
					TextLineC ("...Generating the storyline...");
				} else {
					if(Skirmish==null){
						TextLineC ("Long Game", Color.White, Color.Gray, FancyText.Font0B, 15);
					} else {
						TextLineC (Skirmish.printed, Color.White, Skirmish.color, FancyText.Font0B, 15);
					}
					if(!World.Demo){
						// Each click cycles the mode: Long Game, then each scenario in Index
						// order, then back to Long Game after the last one. If Index is empty,
						// FirstOrDefault returns null and the mode stays Long Game.
						FuncLine (b => {
							if(Skirmish==null){
								Skirmish = Scenario.Index.FirstOrDefault();
							} else {
								int indd = Scenario.Index.IndexOf(Skirmish)+1;
								if(Scenario.Index.ValidIndex(indd)){
									Skirmish = Scenario.Index[indd];
								} else {
									Skirmish = null;
								}
							}
							return true;
						});
					}
					position+=2;
					if(!World.Demo)TextLineC ("Toggle for the Skirmish Mode");

				}
				position+=3;
				// The Easy row is highlighted only when difficulty 0 is current and the tutorial
				// is off, because the tutorial also runs at difficulty 0.
				TextLineC ("Easy Game", Color.White, Guide.Enabled==false&&World.Difficulty==0?rng:Color.Black, FancyText.Font0B, 15);
				FuncLine (b=>{
					World.InitWorld(0);
					return true;
				});
				position+=2;
				TextLineC ("Easy burglary.");
				TextLineC ("No stealth or photo botch.");
				TextLineC ("Monsters have max 1 life.");
				position+=5;

				if(!World.Demo){
					TextLineC ("Medium Game", Color.White, World.Difficulty==1?rng:Color.Black, FancyText.Font0B, 15);
				} else {
					TextLineC ("Medium Game", Color.White, Color.Gray, FancyText.Font0B, 15);
				}
				// In demo mode the Medium and Hard rows are drawn grey and get no click action.
				if(!World.Demo)FuncLine (b=>{
					World.InitWorld(1);
					return true;
				});
				position+=2;
				TextLineC ("Serial killer.");
				TextLineC ("No stealth or photo botch.");
				TextLineC ("Monsters have max 3 lives.");
				position+=5;

				if(!World.Demo){
					TextLineC ("Hard Game", Color.White, World.Difficulty==2?rng:Color.Black, FancyText.Font0B, 15);
				} else {
					TextLineC ("Hard Game", Color.White, Color.Gray, FancyText.Font0B, 15);
				}
				if(!World.Demo)FuncLine (b=>{
					World.InitWorld(2);
					return true;
				});
				position+=2;
				TextLineC ("Serial killer.");
				TextLineC ("Hard burglary.");
				TextLineC ("Monsters have max 5 lives.");
				position+=5;


				// The tutorial is shown greyed out with no action while a skirmish scenario is
				// selected.
				if(Skirmish!=null){
					TextLineC ("Tutorial", Color.LightGray, Color.Gray, FancyText.Font0B, 15);
				} else {
					TextLineC ("Tutorial", Color.White, Guide.Enabled&&World.Difficulty==0?rng:Color.Black, FancyText.Font0B, 15);
					FuncLine (b=>{
						Guide.Enabled=true;
						World.Simplified=true;
						World.InitWorld(0);
						return true;
					});
				}
				position+=3;

				TextLineC ("Quit", Color.White, Color.Gray, FancyText.Font0B, 15);
				FuncLine (b=>{
					Application.Exit();
					return true;
				});

			}


			// Records the laid-out height so the sheet knows how far it can scroll.
			content = position;
		}
	}
}
