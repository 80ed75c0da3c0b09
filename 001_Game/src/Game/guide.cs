/*
 * Keeps a registry of named guide pages and decides which page the guide viewer shows. Each page
 * is a list of styled text lines and may carry a lock, which is a comma-separated list of flags.
 * Init registers the text styles and every page, and ties some pages to a room through
 * GUI.tutorial. View shows a page only while Enabled is set and the page is not hidden; otherwise
 * it can fall back to the shared Topic. Done removes flags from a page's lock. When the lock runs
 * empty, Unlock hides that page and the pages it names, and the page's starts value becomes the
 * new Topic. Restore resets all of this static state.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Drawing;
using Engine;

using Environment;
using Library;

using Stock = Library.Stock;

using static Engine.Core;
using static Engine.Stringer;
using static Engine.DictionaryExtensions;
using static Engine.FancyText;
using static Engine.ListExtensions;

namespace Game
{
	/// <summary>
	/// One guide page plus the static state that decides which page is on screen; GuideViewer.View
	/// holds the page currently displayed.
	/// </summary>
	public class Guide
	{
		/// <summary>
		/// Keyed by the name passed to New or the constructor; registering the same name twice
		/// makes Dictionary.Add throw.
		/// </summary>
		public static Dictionary<string, Guide> Index = new Dictionary<string, Guide>();
		/// <summary>
		/// Null means unlocked; otherwise a comma-separated flag list (default "*") that Done
		/// removes one flag at a time.
		/// </summary>
		public string locked;
		/// <summary>
		/// Copy of the value given to Lock, so Restore can put the lock back after Done or Unlock
		/// cleared it.
		/// </summary>
		private string lockInit;
		/// <summary>
		/// View never shows a hidden page; Unlock and Done set both flags together, which retires
		/// the page.
		/// </summary>
		public bool seen, hidden;
		public bool forced;
		/// <summary>
		/// Name of the page that Done makes the new Topic once this page's lock is fully cleared.
		/// </summary>
		public string starts;
		public string title;
		/// <summary>
		/// Comma-separated page names that Unlock retires along with this page.
		/// </summary>
		public string unlocks;
		internal List<TextLine> info = new List<TextLine>();
		/// <summary>
		/// Topic is the fallback page shown when nothing else is on screen; LastView records the
		/// last name View was asked for without the ft flag, excluding the Topic itself.
		/// </summary>
		public static string Topic, LastView;
		/// <summary>
		/// View does nothing while Enabled is false, so all paging is suppressed until it is set.
		/// </summary>
		public static bool Enabled, Unlocked_Tutorial = true;

		public static void Restore()
		{
			Enabled = false;
			LastView = null;
			// Every page's lock returns to the value set by Lock, and pages that never called Lock
			// go back to null (unlocked).
			Index.Values.Run(g => { g.seen = g.hidden = g.forced = false; g.locked = g.lockInit; });
			Topic = null;
		}
		/// <summary>
		/// Looks the given key up in Index; returns null for a null or absent key instead of
		/// throwing.
		/// </summary>
		public static Guide ByTitle(string tit)
		{
			if(tit != null && Index.ContainsKey(tit))
				return Index[tit];
			return null;
		}

		public static Guide New(string nam, string tit = null) => new Guide(nam, tit);
		/// <summary>
		/// Records the page name as the room's tutorial in GUI.tutorial, which Hide later uses to
		/// pick a replacement page.
		/// </summary>
		internal static Guide New(string nam, RoomId room, string tit = null)
		{
			GUI.tutorial[(int)room] = nam;
			return New(nam, tit);
		}

		/// <summary>
		/// The name is used only as the Index key; the page stores just the optional title.
		/// </summary>
		public Guide(string nam, string tit = null)
		{
			this.title = tit;
			Index.Add(nam, this);
		}
		/// <summary>
		/// Returns this so that Init can chain Title, Add, Lock and the other setters in one
		/// expression.
		/// </summary>
		public Guide Add(string txt, string sty = "guide")
		{
			info.Add(new TextLine() { text = txt, style = sty });
			return this;
		}

		public Guide Title(string txt)
		{
			Add(txt, "guide.title");
			return this;
		}

		/// <summary>
		/// Sets both the live lock and lockInit; calling it after Done has run would also change
		/// what Restore restores.
		/// </summary>
		public Guide Lock(string lck = "*")
		{
			this.locked = lck;
			this.lockInit = lck;
			return this;
		}

		public Guide Unlocks(string ulck)
		{
			this.unlocks = ulck;
			return this;
		}

		public Guide Starts(string s)
		{
			this.starts = s;
			return this;
		}

		/// <summary>
		/// Retires this page and every page named in unlocks, recursing into any target that is
		/// still locked.
		/// </summary>
		public void Unlock()
		{
			seen = hidden = true;
			// The lock is cleared before the loop so a cycle of pages unlocking each other stops:
			// the second visit finds locked null and skips recursion.
			locked = null;
			if(unlocks == null)
				return;

			foreach(var g in unlocks.MakeFlags(','))
			{
				// Names that are not in Index are skipped, so unlocks may list pages that were
				// never registered.
				var tg = Index.Get(g);
				if(tg == null)
					continue;

				// A retired page cannot stay on screen, so the viewer is emptied if it is showing
				// the target.
				if(GuideViewer.View == tg)
					GuideViewer.View = null;

				tg.seen = true;
				tg.hidden = true;
				// Example: Done on "assign" unlocks "mapview,intro"; mapview still has its lock,
				// so it recurses and retires intro, and intro in turn retires "manual".
				if(tg.locked != null)
					tg.Unlock();
			}
		}

		/// <summary>
		/// Registers the guide text styles, then every page, then asks to show "intro".
		/// </summary>
		public static void Init()
		{
			Style regular;
			Style dark;
			Style title;

			regular = GUI.AddStyle("guide", Color.White, Color.Black, 10);
			regular.font = Serif0B;
			regular.line = 160;

			dark = GUI.AddStyle("guide.dark", Color.Gray, Color.Black, 10);
			dark.font = Serif0B;
			dark.line = 160;

			title = GUI.AddStyle("guide.title", Color.White, Color.Black, 12);
			title.font = Serif05B;
			title.line = 80;

			int uu = 0;
			// One style per avatar colour, named by position: "guide.0", "guide.1" and so on, each
			// in that colour on black.
			foreach(var bb in Stock.AvatarColors)
			{
				var reg = GUI.AddStyle("guide." + uu, bb, Color.Black, 10);
				reg.font = Serif0B;
				reg.line = 160;
				uu++;
			}

			New("manual")
				.Lock("*")
				.Title("Welcome to Daily Chthonicle")
				.Add("This is the in-game manual booklet. Click on [<] and [>] icons to turn the page. Click on the [?] icon to access the index.")
				.Add("Press F1, click on the [X] icon, or access the Shortcut Menu with [^] on the status bar to close the book.")
				.Add("To reaccess the book, use the Shortcut Menu or press F1.");

			// Bound to the Main room; once retired, it also retires the "manual" page.
			New("intro", RoomId.Main)
				.Lock("*")
				.Unlocks("manual")
				.Title("Welcome to Daily Chthonicle")
				.Add("Start by clicking on the [MAP] tab to zoom in on the map screen.")
				.Add("Alternatively, you can click on any of the clippings on the map from this screen to select a location.")
				;

			New("mapview", RoomId.Map)
				.Lock("*")
				.Unlocks("intro")
				.Title("The Town Map")
				.Add("Click on any of the clippings available on the map to select a location.")
				;

			// When its "*" flag is cleared through Done, this page retires mapview and intro, and
			// Topic becomes "assign all".
			New("assign")
				.Lock("*")
				.Unlocks("mapview,intro")
				.Starts("assign all")
				.Title("Reporter Assignment")
				.Add("Now click on any available press card to assign the reporter to the location.")
				;

			New("main", RoomId.Main)
				.Title("The Main Office")
				.Add("All your contacts and retainers are shown here. Click on the portraits to check them out.")
				.Add("In case of a global event, clicking on the window will bring it up.")
				.Add("To access the Shortcut Menu, click on the [^] icon in the bottom right corner.");

			New("files", RoomId.Files)
				.Title("The Case Files Cabinet")
				.Add("All intelligence collected on your current cases is kept in this cabinet.")
				.Add("You can [Close] a case here after all the evidence and information had been gathered.")
				.Add("You can [Print] the Special Edition here after having closed three consecutive cases.");

			New("audioanalyzer", RoomId.LabDevice)
				.Title("The Audio Analyzer")
				.Add("Eliminate the loud noise to retrieve the hidden recorded message. Move the sliders to calibrate the filter.")
				.Add("To move a slider, click on the bar left or right of the slider.");

			// Needs three separate Done calls, with "check", "add" and "remove", before it
			// unlocks; any order works, since each call removes one flag from the list.
			New("cabinet", RoomId.Cabinet)
				.Lock("check,add,remove")
				.Unlocks("labs")
				.Title("The Sample Cabinet")
				.Add("Click on a flask to add or remove it from the Lab Order. Right button click on a flask to check its contents.")
				.Add("Select a reporter from the status bar to send them to the [Laboratory].")
				.Add("Two reagents at minimum, at least one of them with supernatural properties, are required for any experiment. ");

			New("assign all")
				.Lock("*")
				.Title("Assign The Entire Crew")
				.Add("Assign all the reporters to various locations in the town.")
				.Add("Alternatively, you may also assign them to lab duty. Click on the [LAB] tab on the status bar to access the lab.")
				;

			New("clock")
				.Lock("*")
				.Unlocks("assign all")
				.Title("Fast Forward Time")
				.Add("Click on the clock on the wall or status bar to accelerate the time.")
				.Add("Alternatively, you may also press the SPACE key to achieve that.")
				;

			New("ran into")
				.Lock("*")
				.Title("Reporter Meets a Person of Interest")
				.Add("If a person you meet knows something, your Contacts in particular, they will give a statement.")
				.Add("You may chose to [Follow] more intriguing characters, or simply [Continue].")
				.Add("Using the [>] button next to command will also accelerate time.")
				;

			// Clearing this page also retires its per-room variants close.map, close.main and
			// close.files; speced does the same for its own variants.
			New("close")
				.Lock("*")
				.Unlocks("close.map,close.main,close.files")
				.Title("Case Closed!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("Use the [CASE] tab to open the cases screen and officially close the case.")
				;

			New("speced")
				.Lock("*")
				.Unlocks("speced.map,speced.main,speced.files")
				.Title("Case Closed, Special Edition Ready!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("This is the last case in a row, allowing us to print the Special Edition.")
				.Add("Use the [CASE] tab to open the cases screen and move on to the next Chapter.")
				;

			New("close.files")
				.Lock("*")
				.Title("Case Closed!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("Click on the [Close] button to officially close the case.")
				;

			New("speced.files")
				.Lock("*")
				.Title("Case Closed, Special Edition Ready!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("This is the last case in a row, allowing us to print the Special Edition.")
				.Add("Click on the [Print] button to do that and move on to the next Chapter.")
				;

			New("close.map")
				.Lock("*")
				.Title("Case Closed!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("Use the [CASE] tab to open the cases screen and officially close the case.")
				;

			New("speced.map")
				.Lock("*")
				.Title("Case Closed, Special Edition Ready!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("This is the last case in a row, allowing us to print the Special Edition.")
				.Add("Use the [CASE] tab to open the cases screen and move on to the next Chapter.")
				;

			New("close.main")
				.Lock("*")
				.Title("Case Closed!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("Use the [CASE] tab to open the cases screen and officially close the case.")
				;

			New("speced.main")
				.Lock("*")
				.Title("Case Closed, Special Edition Ready!")
				.Add("Your reporters gathered enough intelligence to close a case.")
				.Add("This is the last case in a row, allowing us to print the Special Edition.")
				.Add("Click on the [CASE] tab to do that and move on to the next Chapter.")
				;

			New("battle")
				.Lock("*")
				.Title("Enemy Blocking Your Way!")
				.Add("The only way to drive the obstacle away is to [Engage] them in spiritual or physical battle.")
				.Add("Before doing so, you may [Equip] or [Auto Equip] any items or spells, or hire allies, to assist your reporter.")
				.Add("Mind that succesfully sneaking up on your enemy results in crucially important tactical advantage.")
				;

			New("attacked")
				.Lock("*")
				.Title("Enemy Encounter!")
				.Add("Your reporter's mark is in trouble. To aid them in battle, chose [Engage].")
				.Add("Aiding a person will automatically make them your friendly ally and contact.")
				.Add("There is no time to equip any additional items or spells, nor hire any allies.")
				.Add("The mark however counts as ally in battle, and will assist the reporter with their equipment and abilities.")
				;

			New("encounter")
				.Lock("*")
				.Title("Enemy Encounter!")
				.Add("Your reporter caught an adversary off guard and you may chose to [Engage].")
				.Add("The number of [+] tokens next to reporter's name denotes your Tactical Advantage [+].")
				.Add("If you [Engage] immediately that advantage will be used, otherwise it will be wasted.")
				.Add("You may still [Auto Equip] or [Equip] items or spells and hire allies instead, but your [+] will be lost!")
				;

			New("stealth")
				.Lock("*")
				.Title("Enemy Encounter - Stealth Phase!")
				.Add("Your Tactical Advantage [+] allows you to [Take Photo] of the adversary for a price of one [+].")
				.Add("You may do so, or carry over the entire TA to battle. You may also decide to retreat to [Office].")
				.Add("Or you may [Engage] the enemy with the current number of TA [+] tokens.")
				;

			New("win")
				.Title("Battle Won!")
				.Add("Your reporter may be more or less traumatised, even injured, but the enemy was defeated.")
				.Add("The path ahead is now open for the investigation to continue.")
				;

			New("defeated")
				.Title("Battle Lost!")
				.Add("Alas, your reporter was defeated in battle.")
				.Add("Best case, they are just injured, and severely traumatised.")
				.Add("However if haunted or zombified, check their sheets on the right side of the status bar for solutions.")
				;

			New("site")
				.Lock("*")
				.Title("Site of Interest Encountered")
				.Add("Your reporter found an interesting site.")
				.Add("You must decide to either [Investigate] or return to [Office].")
				.Add("[Equip] or [Auto Equip] any forensic or burglaring equipment or spell you think is required.")
				;

			New("evidence")
				.Lock("*")
				.Title("Important Case Evidence Encountered")
				.Add("Your reporter found some important evidence.")
				.Add("You must decide to either [Investigate] or return to [Office].")
				.Add("[Equip] or [Auto Equip] any forensic or burglaring equipment or spell you think is required.")
				;

			New("phenomenon")
				.Lock("*")
				.Title("Supernatural Phenomenon Encountered")
				.Add("Your reporter found a supernatural phenomenon to analyse.")
				.Add("You must decide to either [Investigate] or return to [Office].")
				.Add("[Equip] or [Auto Equip] any forensic or burglaring equipment or spell you think is required.")
				.Add("In order to prepare the reporter for any anticipated horrors, additional weaponry or items could also come in handy.")
				;

			New("distraction")
				.Title("Intriguing Distraction")
				.Add("Following the mark, you found something interesting to investigate.")
				.Add("You have to decide whether to keep [Follow]ing or abort and [Continue] towards the distraction instead.")
				.Add("If you [Follow], however, you may not encounter it again any soon, so choose wisely!")
				;

			New("vortex")
				.Title("Magical Vortex")
				.Add("To eliminate the Vortex, destroy all the adversaries that created it.")
				.Add("You may also attempt to [Engage] and destroy the Vortex directly.")
				.Add("You may [Equip] or [Auto Equip] any kind of weapon or item in the attempt.")
				.Add("There is no Stealth round when engaging the Vortex.")
				;

			New("barrier")
				.Title("Obstacle on the way")
				.Add("To overcome an obstacle, you must [Engage] it in a similar way to engaging an adversary.")
				.Add("You may [Equip] or [Auto Equip] any kind of weapon or item in the attempt.")
				.Add("There is no Stealth round when engaging the obstacle.")
				;

			// This takes effect only if Enabled is already true; otherwise View returns
			// immediately.
			View("intro");
		}

		/// <summary>
		/// Shows the named page if it exists and is not hidden. With ft set, an unavailable page
		/// falls back to Topic, or the viewer is cleared.
		/// </summary>
		public static void View(string gui, bool ft = false)
		{
			if(!Enabled)
				return;

			if(gui == null)
			{
				GuideViewer.View = null;
				return;
			}

			// Requests with ft, and requests for the Topic itself, do not overwrite LastView.
			if(!ft && gui != Topic)
				LastView = gui;

			var g = Index.Get(gui);
			if(g != null && !g.hidden)
			{
				GuideViewer.View = g;
				// Showing a page marks it seen only when it has no lock left; a page still waiting
				// on flags stays unseen.
				g.seen |= g.locked == null;
				return;
			}

			// Forced fallback: retry with Topic. When Topic is null or hidden, the recursive call
			// reaches the null branch or the next branch, so the recursion stops after one step.
			if(ft && gui != Topic)
			{
				View(Topic, true);
				return;
			}

			// ft is set and gui equals Topic, which is missing or hidden, so the viewer is
			// emptied.
			if(ft)
				View(null);
		}
		/// <summary>
		/// Always records the page as the room's tutorial, but shows it only if the player is in
		/// that room and nothing else is on screen.
		/// </summary>
		internal static void View(string gui, RoomId wher)
		{
			GUI.tutorial[(int)wher] = gui;
			if(GuideViewer.View == null && World.room == wher)
				View(gui);
		}

		/// <summary>
		/// Index[gui] throws KeyNotFoundException for an unknown name. Nothing happens unless the
		/// named page is the one being shown.
		/// </summary>
		public static void Hide(string gui)
		{
			if(GuideViewer.View == Index[gui])
			{
				GuideViewer.View = null;
				// The current room's tutorial takes priority; Topic is used only when the room has
				// none.
				if(GUI.tutorial[(int)World.room] != null)
				{
					View(GUI.tutorial[(int)World.room]);
					return;
				}
				if(Topic != null)
					View(Topic);
			}
		}

		/// <summary>
		/// Reports progress: removes flg from the lock of each comma-separated page in tsk, and
		/// unlocks a page whose lock becomes empty.
		/// </summary>
		public static void Done(string tsk, string flg = "*")
		{
			foreach(var t in tsk.MakeFlags(','))
			{
				var b = Index.Get(t);
				if(b == null)
					continue;
				// Unknown names and pages that are already unlocked are ignored.
				if(b.locked != null)
				{
					var af = b.locked.MakeFlags(',');
					// Example: the cabinet lock "check,add,remove" with flg "add" leaves
					// "check,remove", which is rebuilt into the lock string. A flag that is not in
					// the list changes nothing.
					af.Remove(flg);
					if(af.Any())
					{
						b.locked = af.ToListing(",", ",");
					}
					else
					{
						if(GuideViewer.View == b)
							GuideViewer.View = null;
						b.seen = b.hidden = true;
						// Unlock cascades through unlocks. Only after that is Topic switched to
						// starts, so the new topic is not retired by the cascade unless a page
						// names it.
						b.Unlock();
						if(b.starts != null)
							Topic = b.starts;
					}
				}
			}
			// Runs after all names in tsk are processed, so the page cleared above is replaced by
			// the Topic when nothing else is showing.
			if(GuideViewer.View == null && Topic != null)
				View(Topic);
		}

		/// <summary>
		/// The page currently held by the viewer, or null.
		/// </summary>
		public static Guide Viewed => GuideViewer.View;
	}
}
