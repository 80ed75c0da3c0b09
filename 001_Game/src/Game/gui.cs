/*
 * Static hub for the game screen. It tracks the current room, which it shares with World, the open
 * encounter card and the order in which cards were viewed. It turns key and mouse events into
 * actions on rooms, desk objects, the cabinet and the many viewer screens. It also draws rooms
 * that have no Room object. Click finds the object under the mouse through Core.Surface and
 * Scrollers, and handles fixed desk tokens first, then overlays, then IClickHandler objects, then
 * ClickSrf. Opening a card goes Relay, then Focus, then the view_info setter.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using Engine;
using Library;
using Drama; 
using Adventure;
using Environment;

namespace Game {
	#region View GUI
	static class GUI {
		#region 1 View Rooms
		/// <summary>
		/// rooms and room forward to World, so assigning room here changes World.room for every
		/// other reader.
		/// </summary>
		public static Room[] rooms { get { return World.rooms; } }
		public static RoomId room { get { return World.room; } set { World.room = value; } }

		public static List<IEncounter> Triplet;
		/// <summary>
		/// Avatar whose sheet is open. HideAll clears it, and ClickSrf toggles it when the same
		/// avatar is clicked again.
		/// </summary>
		public static Environment.Avatar ViewChar;
		public static Library.IEncounter _view_info;
		/// <summary>
		/// Assigning view_info directly skips Relay and Focus, so History is left untouched. A
		/// Flask plays the potion sound, any other card plays the paper sound, and null plays
		/// nothing. Info.yo is reset every time so a card opens scrolled to the top.
		/// </summary>
		public static Library.IEncounter view_info { get { return _view_info; } 
			set { 
				_view_info = value; 
				if (_view_info != null) { 
					if (_view_info is Flask) Potion();
					else Paper(); 
				} 
				Info.yo = 0;
			}
		}

		/// <summary>
		/// Evidence that has a handle is replaced by that handle. Anything else, null included,
		/// comes back unchanged.
		/// </summary>
		static public Library.IEncounter Relay(Library.IEncounter vi) {
			var ev = vi as Environment.Evidence;
			if (ev != null && ev.handle != null) vi = ev.handle;
			return vi;
		}
		/// <summary>
		/// When another card is open and sits before the end of History, vi is inserted right after
		/// it instead of at the end. Example: History [A,B,C] with B open; Navigate(D) gives n=2
		/// and [A,B,D,C]. With C open, n=3 is not below Count, so D goes through ViewInfo and Focus
		/// moves it to the end. If the open card is not in History, n is 0 and the same fallback
		/// applies.
		/// </summary>
		static public void Navigate(Library.IEncounter vi) {
			vi = Relay(vi);
			if (view_info != null && view_info != vi) {
				// Removing vi first keeps it from appearing twice and makes IndexOf reflect the
				// list after removal.
				History.Remove(vi);
				var n = History.IndexOf(view_info)+1;
				if (n > 0 && n < History.Count) {
					History.Insert(n, vi);
					view_info = vi;
					return;
				}
			} 
			ViewInfo = vi; 
		}
		/// <summary>
		/// Setting goes through Relay, then Focus, then the view_info setter. Setting null skips
		/// Focus and only closes the card.
		/// </summary>
		static public Library.IEncounter ViewInfo { get { return view_info; } set { 
				var r = Relay(value); 
				Focus(r);
				view_info = r; 
			}
		}
		static public IEnumerable<Node> Blackboard {
			// Keeps History order, oldest first, and drops entries whose AsNode(true) is not a
			// Node.
			get { return History.Select(h => h.AsNode(true) as Node).Where(n => n != null); }
		}
		static public List<IEncounter> History = new List<IEncounter>();

		/// <summary>
		/// Text lines printed for one encounter. When clearnext is set, the next printed line first
		/// removes all existing lines.
		/// </summary>
		internal class HistoryInfo {
			public IEncounter encounter;
			public bool clearnext;
			public List<TextLine> bits = new List<TextLine>();
		}
		static public Dictionary<IEncounter, HistoryInfo> HistoryBits = new Dictionary<IEncounter, HistoryInfo>();
		static public Dictionary<string, Style> Styles = new Dictionary<string, Style>();
		static public Style NullStyle = new Style();
		/// <summary>
		/// Dictionary.Add throws if the name is already registered. Only heights 15 and 12 get a
		/// font, and 12 also sets line spacing to 24; other heights keep the Style defaults.
		/// </summary>
		static public Style AddStyle(string nam, Color t, Color b, int fh = 10) {
			var s = new Style(); s.name = nam; s.text = t; s.bgrnd = b; 
			Styles.Add(nam, s); 
			s.height = fh;
			if (fh == 15) s.font = FancyText.Font0;
			else if (fh == 12) {
				s.font = FancyText.Font01B;
				s.line = 24;
			}
			return s;
		}
		static public Style GetStyle(string nam) {
			// A null name or an unknown name both give the shared NullStyle.
			return nam == null ? NullStyle : Styles.Get(nam) ?? NullStyle;
		} 


		static public ClickableSurface Scrollers = new ClickableSurface(10, 10);
		/// <summary>
		/// Passing null text runs the wipe cycle in PrintHistory.
		/// </summary>
		static public void Wipe(Library.IEncounter e) { PrintHistory(e, null, null); }
		static public void ClearHistory(Library.IEncounter e) { HistoryInfo h = HistoryBits.Get(e); if (h != null) h.bits.Clear(); }
		/// <summary>
		/// The entry is created on first use. A null s wipes in two phases: lines already marked
		/// wiped are removed and the rest are marked. So a line survives one wipe and disappears at
		/// the next. Example: a,b; Wipe marks both; print c; Wipe removes a,b and marks c.
		/// </summary>
		static public void PrintHistory(Library.IEncounter e, string s, string sty = null) {
			HistoryInfo h = HistoryBits.Get(e);
			if (h == null) {
				h = new HistoryInfo() { encounter = e };
				HistoryBits.Add(e, h);
			}
			if (s == null) {
				h.bits.RemoveAll(t => t.wiped); // clear wiped lines
				foreach (var t in h.bits) t.wiped = true;
			}
			else {
				if (h.clearnext) { h.clearnext = false; h.bits.Clear(); }
				h.bits.Add(new TextLine() { text = s, style = sty });
			}
		}
		/// <summary>
		/// Moving foc to the end keeps History free of duplicates, with the most recently focused
		/// card last.
		/// </summary>
		static public void Focus(Library.IEncounter foc) {
			if (foc != null) {
				History.Remove(foc);
				History.Add(foc);
			}
		}
		/// <summary>
		/// yo is the scroll offset: 0 is the top and it goes negative when scrolling down, one step
		/// per key press. Example: ylim 300 and content 500 let yo go down to -200.
		/// </summary>
		static public void KeyDown(object sender, KeyEventArgs e) {
			ScrollSheet ss = ScrollFocus;
			if (ss != null) {
				if (e.KeyCode == Keys.Down && ss.yo > ss.ylim - ss.content) ss.yo--; 
				if (e.KeyCode == Keys.Up && ss.yo < 0) ss.yo++;
			}
		}
		/// <summary>
		/// Clearing ViewInfo runs its setter, which resets Info.yo. HideManual plays the paper
		/// sound on every call.
		/// </summary>
		static public void HideAll() {
			ViewInfo = null;
			ViewChar = null;
			screen.focFile = null;
			screen.focEvent = null;
			screen.focIssue = null;
			Upgrade.hide = true;
			HideManual();
		}
		static public void HideManual() {
			Manual.hide = true;
			// Returns the guide to the intro only when the manual's guide was the last one shown.
			if (Guide.LastView == "manual") Guide.View("intro");
			Paper();
		}
		static public void ShowManual(string nav = null) {
			// Other views are hidden only when the manual was closed, so jumping within an open
			// manual keeps its state.
			if (Manual.hide) {
				HideAll();
				Manual.hide = false;
			}
			Manual.page = 1;
			if (nav != null && Tutorial.ManualIndex.ContainsKey(nav)) {
				int p = Tutorial.ManualIndex[nav];
				// Example: index 6 opens page 5, index 7 stays 7, and index 1 stays 1.
				if (p > 1 && p % 2 == 0) p--; // open on the left-hand page
				Manual.page = p;
			}
			Paper();
		}
		static public void KeyUp(object sender, KeyEventArgs e) {
			// Digit and function keys are handled before the GameRunning check, so they also work
			// outside a running game.
			if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ScreenKey(e.KeyCode - Keys.D0);
			if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12) FunctionKey(1 + (e.KeyCode - Keys.F1));
			if (!World.GameRunning) return;
			if (e.KeyCode == Keys.Escape) {
				HideAll();
				Menu.hide = !Menu.hide;
			}
			if (World.Debug && e.KeyCode == Keys.X && Clipboard.ContainsImage()) { // grayscale the clipboard picture
				var bmp = Clipboard.GetImage() as Bitmap;
				SpriteLib.ImageGrayscale(bmp);
				Clipboard.SetImage(bmp);
			}
			// Saves the sheet that FocusScroll last found under the cursor.
			if (e.KeyCode == Keys.S) {
				VisualSheet ps = PrintFocus;
				if (ps != null) ps.Save();
			}
			if (e.KeyCode == Keys.Space) FastTimeKey(false);

			// Key names collect into Magic, which restarts after a pause of more than 2 seconds.
			// Digit keys name themselves like D1, so only letter keys can spell a word. Only WIN,
			// DARK and LIGHT clear the buffer. After the other words, the next key makes the
			// buffer stop matching until the timeout resets it.
			var now = DateTime.Now;
			if ((now - MagicLast).TotalSeconds > 2) Magic = "";
			MagicLast = now;
			Magic += e.KeyCode.ToString();
			if (Magic == "WIN") {
				Won = true;
				Magic = "";
				return;
			}
			if (Magic == "KEY") {
				// Reveals the first unknown fact and marks it known, so each KEY reveals the next
				// one.
				var fact = Episode.AllFacts.FirstOrDefault(t => !t.Known);
				if (fact != null) {
					World.Message(">>>" + fact, true);
					fact.Known = true;
					return;
				}
			}
			else if (Magic == "DARK") { RoomBase.blackout = true; Magic = ""; }
			else if (Magic == "LIGHT") { RoomBase.blackout = false; Magic = ""; }
			else if (Magic == "STO") RoomBase.BeginStorm();
			else if (Magic == "STE") RoomBase.EndStorm();
			else if (Magic == "BLO") screen.blood_drops = 30;
			else if (Magic == "BLA") RoomBase.BeginBlackout();
			else if (Magic == "EDIT") {
				// Marks every active episode as done.
				foreach (var ep in Episode.Active) ep.done = true;
			}
		}
		static public void Paper() { Audio.Play("paper", true); }
		static public void Potion() { Audio.Play("potion", true); }
		#endregion

		#region 4 Handle input
		/// <summary>
		/// OpenGuider indexes tutorial by (int)room, so it needs room values below 6.
		/// </summary>
		public static string[] tutorial = new string[6];
		public static FClickObj[] handlers = new FClickObj[6];
		public delegate bool FClickObj(object o, bool r);

		public static Apothecary cabinet = Rooms.apothecary2;

		/// <summary>
		/// Plain objects used as identity tokens for desk hotspots; clicks are matched by
		/// reference.
		/// </summary>
		public static object BubblePhone = new object();
		public static object BubbleSpeak = new object();
		public static object Phone = new object(); 
		public static object Special = new object();
		public static object Clock = new object();
		public static object Lamp = new object();
		public static object Window = new object();
		public static object Assist = new object();
		public static object DrawerL = new object();
		public static object DrawerM = new object();
		public static object DrawerR = new object();
		public static object DrawerB = new object();
		public static object Cupboard = new object();
		public static bool[] keyboard = new bool[10];
		public static bool condofirst = true;

		/// <summary>
		/// Set by typing WIN or by the first DrawerR click after the game concludes. The next
		/// DrawerR click plays the win cutscene.
		/// </summary>
		public static bool Won;
		private static string Magic; 
		private static DateTime MagicLast;
		/// <summary>
		/// skip is cleared on every call. While the player is blocked, a pending TimeOrder runs
		/// once and is reset to Invalid, and fast time starts only if that cleared the block.
		/// Otherwise the call toggles fast time, and turning it on sets skip from sk and hides
		/// overlays. Both callers here pass false.
		/// </summary>
		private static void FastTimeKey(bool sk = true) {
			skip = false;
			if (World.blocking) { // if player is engaged - complete the combat!
				if (TimeOrder != CombatOrder.Invalid) {
					Tale.Execute(TimeOrder);
					TimeOrder = CombatOrder.Invalid;
				}
				if (!World.blocking) {
					World.fasttime = true;
					if (Guide.Topic == "clock" || Guide.Topic == "assign all") 
						Guide.Done("clock", "*"); // clicking the clock counts
				}
			} else {
				if (World.fasttime) World.fasttime = false;
				else {
					skip = sk;
					World.fasttime = true;
					if (Guide.Topic == "clock" || Guide.Topic == "assign all") 
						Guide.Done("clock", "*"); // clicking the clock counts
					HideAll();
				}
			}
		}
		/// <summary>
		/// Checks the object types in a fixed order and the first match wins. It returns true when
		/// the click was consumed, and the current room gets its own chance right after case files.
		/// </summary>
		private static bool ClickSrf(object obj) {
			if (obj is CaseFile) {
				HideAll();
				screen.focFile = obj as CaseFile; 
				Paper();
				return true;
			}

			if (rooms[(int)room] != null && rooms[(int)room].ClickSrf(obj, false)) return true;

			if (obj is LocMarker) { // clicking marker makes prompt
				// A second click on the focused marker deselects it and hides the assign guide.
				if (obj == screen.focEvent) {
					screen.focEvent = null;
					Guide.Hide("assign");
				} else {
					HideAll();
					screen.focEvent = obj as LocMarker;
					Guide.View("assign");
				}
				return true;
			}
			if (obj is Environment.Location) {
				// The Location's scroll is always reset, but focus only changes while the upgrade
				// screen is open; clicking the focused location clears it.
				Upgrade.yo = 0;
				if (!Upgrade.hide) {
					if (Upgrade.focus == obj) Upgrade.focus = null;
					else Upgrade.focus = obj as Environment.Location;
				}
				return true;
			}
			if (obj is InfoCard) {
				var d = (obj as InfoCard).topic as IEncounter;
				if (d != null) {
					HideAll();
					view_info = d;
				}
				return true;
			}
			if (obj is Issue) {
				Audio.Play("newspaper1"); 
				if (screen.focIssue == obj) screen.focIssue = null;
				else screen.focIssue = obj as Issue;
				return true;
			}
			if (obj is Environment.Avatar) {
				var ch = obj as Environment.Avatar;
				if (ViewChar == obj) ViewChar = null;
				else {
					HideAll();
					Paper();
					// An avatar with a locked script shows that script instead of the character
					// sheet.
					var script = Script.Locked(ch);
					if (script == null) ViewChar = ch;
					else ViewInfo = script;
				}
			}

			if (obj is RoomId) { // change current room
				HideAll();
				room = (RoomId)obj;
				return true;
			}
			if (obj is Booklet && !(obj is Sheet))
				return (obj as Visual).Click(0);
			if (obj == Special) {
				room = RoomId.Map;
				return true;
			}
			if (obj is Apothecary) {
				// The chosen cabinet is drawn on the left in the Cabinet room, and the other one
				// on the right.
				cabinet = obj as Apothecary;
				room = RoomId.Cabinet;
				return true;
			}
			if (obj is Flask && room == RoomId.Cabinet) {
				var fl = obj as Flask;
				// Flasks without banish toggle their place in Selection. Count>11 refuses a
				// thirteenth, so at most 12 can be selected.
				if (fl.banish == null) { // any flask in Cabinet
					if (Apothecary.Selection.Contains(fl)) {
						Potion(); // drop chemical
						Apothecary.Selection.Remove(fl);
						Guide.Done("cabinet", "remove"); // test tutorial event
					} else {
						if (Apothecary.Selection.Count > 11) {
							World.Message("Can't use any more reagents in an experiment.");
							return true;
						}
						Potion();
						Apothecary.Selection.Add(fl); // add chemical
						Guide.Done("cabinet", "add");
					}
				} else {
					// An unidentified banish flask is unveiled. An identified, masked one repeats
					// the reveal. An identified, unmasked one tries to banish the creature
					// everywhere.
					if (fl.banish.identified) {
						if (fl.banish.masked) {
							World.Message(((Drama.Element)fl.banish).name + " was " + fl.banish.creature.name + "!", true);
							ViewInfo = fl.banish.creature.handle; // show monster card
						} else {
							bool banished = false;
							// The |= operator runs every marker's Banish and also BanishAll, even
							// after one has succeeded.
							foreach (var m in World.Markers) banished |= m.Banish(fl.banish); // search bubbles
							banished |= Mystery.BanishAll(fl.banish); // search scrolls
							if (banished) World.Message(fl.banish.creature.name + " was banished!", true);
							ViewInfo = fl.banish.creature.handle; // show monster card
						}
					} else { // unveil
						fl.banish.identified = true;
						World.Message(((Drama.Element)fl.banish).name + " was " + fl.banish.creature.name + "!", true);
						ViewInfo = fl.banish.creature.handle; // show monster card
					}	
				}
				return true;
			}
			if (obj is Flask) {
				ViewInfo = obj as Flask; // flask points show their chemical reference card
				return true;
			}
			if (obj == Lamp) { // turn the lamp on and off
				RoomBase.lamp = !RoomBase.lamp;
				return true;
			}
			if (obj == DrawerR) {
				// Three states: after Won the win cutscene plays, after the game concludes a click
				// arms Won, and before that the player only comments.
				if (Won) {
					Cutscenes.Win(()=> SaveGame.Abort("dc.sav"));
					return true;
				} else if (World.Concluded) {
					Stock.Player.Speak("Are you sure you want to end the game? Click again if you do.#For your convenience, the End Credits will be copied to the Clipboard!");
					Won = true;
					return true;
				} else Stock.Player.Speak("My car keys are here, but it's too early to go home now...");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only for an InfoCard with a person. It makes the avatar busy and starts the travel
		/// scene with that avatar's portrait.
		/// </summary>
		private static void Surveilance(Booklet ic, Environment.Avatar who) {
			var z = ic as InfoCard;
			if (z != null && z.person != null) {
				who.busy = Rand.Rnd(60, 120);
				screen.focFile = null;
				screen.portrait_sprt = who.portrait;
				screen.StartTravel();
			}
		}
		/// <summary>
		/// Returns silently if the avatar is unavailable or any avatar is already at the target. A
		/// challenge can veto the trip with a spoken reason. A challenge sets busy from
		/// Rand.Rnd(15, 30) instead of Rand.Rnd(60, 120).
		/// </summary>
		public static void Travel(Mystery to, Environment.Avatar who) {
			if (!who.available) return;
			if (Stock.Avatars.Any(a => a.at == to.at)) return; // don't swap for free!
			if (to.challenge != null) { 
				var y = who.NotEngage(to.challenge);
				if (y != null) {
					who.Speak(y);
					return;
				}
			}
			screen.focEvent = null;
			who.at = to.at; 
			to.surprise = false; 
			if (to.challenge == null) who.busy = Rand.Rnd(60, 120);
			else who.busy = Rand.Rnd(15, 30);
			Curtains(who);
			Guide.Done("assign", "*");
		}
		/// <summary>
		/// Clears the marker prompt and starts the travel scene showing this avatar's portrait.
		/// </summary>
		public static void Curtains(Environment.Avatar who) {
			screen.focEvent = null;
			screen.portrait_sprt = who.portrait; 
			screen.StartTravel();
		}
		#endregion

		#region 5 Draw
		/// <summary>
		/// Collects Color's static Color properties by name, skipping Transparent and replacing
		/// Black with (10,10,10). Only the first value for a name is kept.
		/// </summary>
		static Dictionary<string, Color> InitColors() {
			var colors = new Dictionary<string, Color>();
			
			foreach (var p in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public)) {
				if (p.PropertyType == typeof(Color)) {
					var c = (Color)p.GetValue(null, null);
					var x = p.Name;
					if (x == "Black") c = Color.FromArgb(10, 10, 10);
					if (x != "Transparent" && !colors.ContainsKey(x)) colors.Add(x, c);
				}
			}
			return colors;
		}

		#region Rooms
		/// <summary>
		/// A room with a Room object draws itself, plus mini icons for its left and right
		/// neighbours when their values are below 6. Otherwise a wall is drawn with a fixed layout
		/// for three room ids.
		/// </summary>
		public static void Draw(Graphics g) {
			Room rum = rooms[(int)room];
			if (rum != null) {
				rum.Draw(g);
				if ((int)rum.left < 6) Sprites.MiniIcons.Blit(g, 3, 1, 261, rum.left);
				if ((int)rum.right < 6) Sprites.MiniIcons.Blit(g, 2, 361, 261, rum.right);
			} else {
				g.DrawImage(Sprites.Wall1, 0, 0);
				if (room == RoomId.LabDevice) {
					clock.Draw(g, 460, 52);
					Rooms.audio_analyzer.Draw(g, 106, 11);
					Sprites.Icons.Blit(g, 3, 406, 175, Phone); // desk phone
				} else if (room == RoomId.Files) {
					clock.Draw(g, 460, 52);
					// EpisodeScreen's static state is rebuilt on every draw: stuff gets the
					// visible story items of known episodes that are no longer active. Up to three
					// slots are drawn at y 120, 300 and 480, and the loop stops at an empty slot
					// only when no stuff is left.
					TheatrePlot.Index.Run(p => p.ClearCase());
					int y = 120;
					var epis = Episode.Act.Where(e => e.Known && !Episode.Active.Contains(e)).ToList();
					EpisodeScreen.stuff.Clear();
					EpisodeScreen.seen.Clear();
					EpisodeScreen.file = 1;
					EpisodeScreen.grammar = World.NewGrammar();
					epis.Run(c => EpisodeScreen.stuff.SetAdd(c.story.Where(s => s.visible)));
					for (int i = 0; i < 3; i++) {
						var e = Episode.Active.Count > i ? Episode.Active[i] : null;
						if (e == null && !EpisodeScreen.stuff.Any()) break;
						EpisodeScreen.episode = e;
						EpiInfo[i].DrawRotate(g, y, 50, 5, 0.7f);
						y += 180;
					}
					if (RoomBase.blackout || !RoomBase.lamp) RoomBase.DrawWindowShadow(g, 10, 30, 25, 35, 15);
					
					Sprites.Icons.Blit(g, 9, 418, 85, Special, 15);
					Sprites.Icons.Blit(g, 9, 448, 95, Special, 10);
					Sprites.Icons.Blit(g, 9, 432, 105, Special, 10);
					Sprites.Icons.Blit(g, 3, 406, 175, Phone); // desk phone
				} else if (room == RoomId.Cabinet) {
					// Samples run right from x 30 and Reagents run left from x 250, 20 apart. The
					// save and restore around the cabinet means the phone is drawn with the
					// graphics state restored.
					var gs = g.Save();
					if (RoomBase.blackout) RoomBase.DrawWindowShadow(g, -60, 20, 25, 50, 5);
					int xx = 30;
					foreach (var sp in Apothecary.Samples) { 
						sp.Draw(g, xx, 31, 0.125f, false);
						xx += 20;
					}
					xx = 250;
					foreach (var sp in Apothecary.Reagents) {
						sp.Draw(g, xx, 31, 0.125f, false);
						xx -= 20;
					}
					if (cabinet != null) cabinet.Draw(g, 7, 31);
					if (cabinet == Rooms.apothecary1) Rooms.apothecary2.Draw(g, 376, 31);
					else Rooms.apothecary1.Draw(g, 376, 31);
					
					{
						Sprites.Icons.Blit(g, 9, 283, 85, Special, 15);
						Sprites.Icons.Blit(g, 9, 313, 95, Special, 10);
						Sprites.Icons.Blit(g, 9, 297, 105, Special, 10);
					}
					clock.Draw(g, 325, 52);
					g.Restore(gs);
					Sprites.Icons.Blit(g, 3, 271, 175, Phone); // phone
				} 
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// In game, F1 toggles the manual. F2 toggles sound, and F3 and F4 change the volume by 10
		/// and turn sound on. Debug builds use F8 to F10 for the save slot.
		/// </summary>
		public static void FunctionKey(int key) {
			#region Game Room
			if (World.GameRunning && key == 1) {
				bool wasshow = !Manual.hide;
				Menu.hide = true;
				HideAll();
				if (wasshow) HideManual();
				else ShowManual();
				return;
			} 
			#endregion
			#region Footer
			if (key == 2) Audio.On = !Audio.On;
			else if (key == 3) { Audio.Volume -= 10; Audio.On = true; }
			else if (key == 4) { Audio.Volume += 10; Audio.On = true; }
			#endregion
			#region Debug
			if (World.Debug) {
				if (key == 9) SaveGame.Save("dc.sav"); 
				else if (key == 10) SaveGame.Load("dc.sav"); 
				else if (key == 8) { SaveGame.Restore(); }
			}
			#endregion
		}
		public static void ScreenKey(int key) {  }
		#endregion

		#region Custom
		/// <summary>
		/// Drawn in three passes, each inside its own Save and Restore so rotation and clipping do
		/// not leak. First the rotated mask, then the optional fill and the bitmap scaled to 60x70
		/// clipped to a 100-pixel circle at (x,y), then the rotated glass with magenta treated as
		/// transparent and an optional click area.
		/// </summary>
		public static void DrawMagnifier(Graphics g, int x, int y, Bitmap bmp, Brush br = null, Core.FClick clk = null, float deg = 40) {
			var gs = g.Save();
			g.RotateAround(x, y, deg);
			g.DrawImage(Sprites.MGlassMask, x - 50, y - 50);
			g.Restore(gs);
			gs = g.Save(); var path = new GraphicsPath();
			path.AddEllipse(new RectangleF(x - 50, y - 50, 100, 100));
			g.IntersectClip(new Region(path));
			if (br != null) g.FillRectangle(br, x - 50, y - 50, 100, 100);
			g.DrawImage(bmp, x - 30, y - 35, 60, 70);
			g.Restore(gs);
			gs = g.Save();
			g.RotateAround(x, y, deg);
			g.DrawImageMask(Sprites.MGlass, x - 60, y - 60, Color.Magenta);
			if (clk!=null) g.SurfaceRectangleFunc(clk, x - 50, y - 50, 100, 100);
			g.Restore(gs);
		} 
		#endregion
		#endregion

		#region Viewers
		static public bool Popup;
		/// <summary>
		/// Pending combat order that FastTimeKey executes; Invalid means there is none.
		/// </summary>
		public static CombatOrder TimeOrder;

		static public Screen screen;

		/// <summary>
		/// Set by FocusScroll from the scroller under the cursor; read by the arrow keys and the S
		/// key.
		/// </summary>
		static public ScrollSheet ScrollFocus;
		static public VisualSheet PrintFocus;
		
		public static Visual FrontVisual;
		public static CharSheet Sheet = new CharSheet();
		public static LocationScreen LocSheet = new LocationScreen();
		public static BattleScreen Battle = new BattleScreen();
		public static ChallengeScreen Challenge = new ChallengeScreen();
		public static InfoScreen Info = new InfoScreen();
		public static InfoToken Token = new InfoToken();
		public static LabOrder Lab = new LabOrder();
		public static StorySheet Log = new StorySheet();
		public static ForensicSheet Samples = new ForensicSheet();
		public static CaseFileSheet Case = new CaseFileSheet();
		/// <summary>
		/// One screen for each of the three episode slots drawn in the Files room.
		/// </summary>
		public static EpisodeScreen[] EpiInfo = new EpisodeScreen[] { new EpisodeScreen(), new EpisodeScreen(), new EpisodeScreen() };
		public static ReportScreen Report = new ReportScreen();
		public static MessageScreen Message = new MessageScreen();
		public static RewardScreen Reward = new RewardScreen();
		public static UpgradeScreen Upgrade = new UpgradeScreen();
		public static GameMenu Menu = new GameMenu();
		public static GuideViewer Guider = new GuideViewer();
		public static LogViewer Logger = new LogViewer();
		public static ManualScreen Manual = new ManualScreen();
		public static Environment.Shoppe Shop;
		public static Clock clock = new Clock();
		public static CityMap map = new CityMap();

		#region logic
		public static object CursorFocus;
		/// <summary>
		/// Finds the scroller and the surface object under the cursor, stores them for key
		/// handling, and picks the cursor shape from the object's type.
		/// </summary>
		public static void FocusScroll(int x, int y) {
			var z = Scrollers.Click(x, y, true);
			ScrollFocus = z as ScrollSheet;
			PrintFocus = z as VisualSheet;
			var s = Core.Surface.Click(x, y, true);
			CursorFocus = s;

			if (s == null) { // Normal cursor
				if (ViewInfo != null || ViewChar != null || !Manual.hide)
					Cursor.Current = Cursors.Arrow;
				else
					Cursor.Current = Cursors.Arrow;
			}
			else if (s == Guider) Cursor.Current = Cursors.Hand;
			else if (s == DrawerB || s == Cupboard) Cursor.Current = Cursors.Help;
			else if (s is ScrollSheet) Cursor.Current = Cursors.NoMoveVert;
			else if (s is RoomId) Cursor.Current = Cursors.Hand;
			else if (s is IEncounter || s is Environment.Avatar || s is Environment.Equipment || s is Marker) 
				Cursor.Current = Cursors.Hand;
			else if (s == z) Cursor.Current = Cursors.Arrow; // over any scroll
			else if (z == screen) Cursor.Current = Cursors.Hand;
			else Cursor.Current = Cursors.Hand;
		}
		internal static void ClickRight(int x, int y) {
			// Right-click on a flask opens its card and counts as the cabinet check step;
			// equipment opens its card.
			var obj = Core.Surface.Click(x, y, false);
			if (obj is Flask) {
				ViewInfo = obj as Flask;
				Guide.Done("cabinet", "check");
			}
			else if (obj is Environment.Equipment) ViewInfo = obj as Environment.Equipment;
		}
		#endregion

		// action click
		internal static bool ActionExamine(Core.ClickAction action) {
			// Always returns true. The time is spoken with unpadded hour and minute, for example
			// 9:5.
			var obj = action.obj;
			if (obj == Clock) Stock.Player.Speak("It's "+Player.time.Hour+":"+Player.time.Minute+",#"+Player.time.ToLongDateString()+".");
			else if (obj == Lamp) Stock.Player.Speak("It's a lamp.");
			else if (obj is RoomId && (RoomId)obj == RoomId.Map) Stock.Player.Speak("This is the map of the city with all current events pinned to it.");
			return true;
		}
		
		/// <summary>
		/// Precedence, first match wins: an open message, desk tokens, the logger and guide
		/// scrolls, the report and reward pair, closing the manual on empty space, right-clicks,
		/// bringing Battle or Shop to the front, click handlers, ClickSrf, and the log page flip.
		/// </summary>
		internal static void Click(int x, int y, MouseButtons b) {
			if (screen.travel) screen.scene = null;
			// A click while a message is shown only dismisses it and turns the lights back on.
			if (!Message.hide) { Message.hide = true; World.light = true; RoomBase.blackout = false; return; }

			var obj = Core.Surface.Click(x, y,true);
			#region Menu
			// Assist works only while the menu is hidden, and other views are hidden only when the
			// popup opens.
			if (Menu.hide && obj == Assist) {
				Logger.hide = true;
				if (!Popup) HideAll();
				Popup = !Popup; 
				return;
			}
			Popup = false;
			if (obj == DrawerM) {  // open log
				if (Environment.LogViewer.Log.Any()) {
					Logger.hide = false;
					return;
				}
				World.Message("There is nothing in the log yet, check it out later!");
				return;
			} 
			if (obj == Cupboard) { HideAll(); Menu.hide = false; return; }
			if (obj == DrawerL) { // open Archive
				if (Archive.archive.Any()) { 
					screen.focIssue = Archive.archive[0]; 
					return; 
				} 
				else World.Message("You haven't published any regular issues yet.#Check again after 2pm when your first issue will have been printed!"); 
				return; 
			} 
			if (obj == DrawerB) { Menu.hide = true; ShowManual(); return; }
			if (obj == Window) {
				var ins = World.Window;
				if (ins != null) {
					HideAll();
					ViewInfo = ins;
				}
				return;
			}
			if (obj == Phone) {
				if (Upgrade.hide) {
					// Upgrade.Open runs before any checks. Its result, the blocking state,
					// skirmish mode and Episode.Level decide whether the upgrade screen opens.
					var nod = Upgrade.Open();

					if (World.blocking) World.Message("Can't dial out right now...");
					else if (!World.Skirmishing && !nod && Episode.Level < 1) World.Message("No funds raised in any district yet, can't purchase any services...##Try again after the first Special Edition has been issued!");
					else {
						HideAll();
						Upgrade.hide = false;
					}
				} else Upgrade.hide = true;
				return;
			}
			if (obj == Clock) {
				if (!World.blocking) FastTimeKey(false);
				return;
			}
			#endregion
			#region Guide
			var scrl = Scrollers.Click(x, y, true);
			if (scrl == Logger) {
				Logger.hide = true;
				return; 
			}
			if (scrl == Guider) {
				// A left click first clears pending guide messages. If there are none, it hides
				// the current guide and unlocks the tutorial.
				if (b == MouseButtons.Left) { 
					// in case player is in a hurry to remove a message.. 
					if (Guider.messagers.Any()) { Guider.ClearMessages(); return; }

					if (GuideViewer.View != null) GuideViewer.View.hidden = true; 
					GuideViewer.View = null;
					Guide.Unlocked_Tutorial = true;
				}
				return; 
			}
			#endregion
			#region Reward, overlap all fields
			// While the report is open, the first click reveals the reward with a sound and the
			// next closes it.
			if (!Report.hide) {
				if (Reward.hide) { Reward.hide = false; Audio.Play("extra"); }
				else Reward.Close();
				return;
			}
			#endregion
			var scr = scrl as Visual;
			// A click on empty space while the manual is open closes it.
			if (obj == null && !Manual.hide) { HideManual(); return; }
			// RIGHT-CLICK ...
			if (b == MouseButtons.Right) {
				if (!(obj is Core.ClickHandler)) { ClickRight(x, y); return; }
			} else { 
				if (scrl != screen && scr != null) {
					#region Front Screen
					if (scr == Battle || scr == Shop) {
						if (FrontVisual != scr) { 
							FrontVisual = scr;
							Paper();
							return; 
						}
					}
					#endregion
				}
			}
			// LEFT-CLICK & RIGHT-CLICK ...
			if (obj is Engine.IClickHandler) {
				(obj as Engine.IClickHandler).Click(x, y, b == MouseButtons.Right ? 1 : 0);
				return;
			}
			if (b == MouseButtons.Left) {
				if (ClickSrf(obj)) return;
				if (scr == Log) {
					Log.back = !Log.back;
					Paper();
					return;
				}
			}
			return;	
		}

		/// <summary>
		/// Each call shows the next of the last view, the current topic and the room's tutorial.
		/// Example: with [A,B,C], B open shows C, C open wraps to A, and an unlisted view gives
		/// -1+1=0, so A. A null entry picked this way leaves the guide as it is.
		/// </summary>
		public static void OpenGuider() {
			if (Guider.messages.Any() && GuideViewer.View != null) { 
				Guider.ClearMessages(); 
				return; 
			}
			List<Guide> gl = new List<Guide>();
			if (Guide.LastView != null)
				gl.Add(Guide.ByTitle(Guide.LastView));
			if (Guide.Topic != null)
				gl.Add(Guide.ByTitle(Guide.Topic));
			var t = Guide.ByTitle(tutorial[(int)room]);
			if (t != null)
				gl.Add(t);
			if (gl.Any()) {
				var n = gl.IndexOf(GuideViewer.View) + 1; // IndexOf gives -1 when not found
				if (n >= gl.Count) n = 0;
				var g = gl[n];
				if (g != null) {
					Guider.ClearMessages();
					g.hidden = false;
					GuideViewer.View = g;
				}
			}
		}
		#endregion
		/// <summary>
		/// skip is set by FastTimeKey when fast time starts.
		/// </summary>
		public static bool skip, fskip = true;

		/// <summary>
		/// Each update is passed to the screen.
		/// </summary>
		public static void Update() { 
			screen.Update();
		}
	}
	#endregion
}
