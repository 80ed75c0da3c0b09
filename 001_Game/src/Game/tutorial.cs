/*
 * Builds the tutorial cards that the game shows as encounters, each with a background image, a
 * subtitle and styled text lines, and stores them by name in a static Index. Init defines the
 * fixed cards, whose Link lines open the manual at a named chapter, then calls InitManual.
 * InitManual splits the manual script into fixed-height pages named "manual_1", "manual_2" and so
 * on, and records the page where each chapter starts in ManualIndex. InitEquipment is separate: it
 * reads per-item manual text from the equipment script, creates a card for each described item and
 * prints its text to that item's history.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Drawing;
using Engine;

using Environment;

using Stock = Library.Stock;

using static Engine.Stringer;
using static Engine.StringExtensions;

namespace Game
{
	/// <summary>
	/// A card exposed through the encounter interface; New sets the subtitle to the card's name,
	/// and the title stays "Tutorial".
	/// </summary>
	public class Tutorial : Library.IEncounter
	{
		public static Dictionary<string, Tutorial> Index = new Dictionary<string, Tutorial>();
		/// <summary>
		/// Maps each manual chapter heading to the number of the page where that chapter begins; a
		/// repeated heading makes Add throw.
		/// </summary>
		public static Dictionary<string, int> ManualIndex = new Dictionary<string, int>();

		/// <summary>
		/// Registers under tut, which also becomes the subtitle; Dictionary.Add throws on a
		/// duplicate name.
		/// </summary>
		public static Tutorial New(string tut, string bmp = "laboratory")
		{
			var ret = new Tutorial(tut, bmp);
			Index.Add(tut, ret);
			return ret;
		}
		/// <summary>
		/// Breaks txt with LineBreak at width brk and adds each resulting piece as its own line in
		/// style sty.
		/// </summary>
		public Tutorial AddLines(string txt, int brk, string sty = "tutorial")
		{
			txt.LineBreak(brk).Run(l => Add(l, sty));
			return this;
		}
		public Tutorial Add(string txt, string sty = "tutorial")
		{
			info.Add(new TextLine() { text = txt, style = sty });
			return this;
		}
		/// <summary>
		/// Adds a clickable "Read more..." line; the click action carries lnk, and the handler
		/// passes it to GUI.ShowManual and reports the click as handled.
		/// </summary>
		public Tutorial Link(string lnk)
		{
			info.Add(new TextLine()
			{
				text = "Read more...",
				style = "tutorial.link",
				click = Core.NewClickAction(lnk, (Core.ClickAction act) =>
				{
					GUI.ShowManual(act.obj as string);
					return true;
				}),
			});
			return this;
		}
		public Tutorial Title(string txt)
		{
			// Titles get a "▸ " prefix and their own style, so a card can contain several
			// sections.
			Add("▸ " + txt, "tutorial.title");
			return this;
		}
		public string tit = "Tutorial", subtit = "Tutorial";
		public string dsc;
		public Color ban = Color.Black;
		public Bitmap img;
		internal List<TextLine> info = new List<TextLine>();

		public Tutorial(string stit = null, string bmp = "laboratory")
		{
			// Keeps the default "Tutorial" when no subtitle is given.
			subtit = stit ?? subtit;
			img = Sprites.LoadResource(bmp);
		}
		public Tutorial(Color col, string stit = null, string bmp = "laboratory") : this(stit, bmp)
		{
			ban = col;
		}
		public string subtitle => subtit;
		public string title => tit;
		public string desc => dsc;
		public Bitmap image => img;
		public Color banner => ban;

		/// <summary>
		/// Parses the equipment script: an &lt;h2&gt; line selects an item by the text before its
		/// first comma, in lower case, and the following text lines become that item's manual until
		/// the next header.
		/// </summary>
		public static void InitEquipment()
		{
			Equipment curr = null;
			var eqip = LoadResource("Script.equipment", "txt");
			foreach(var l in eqip)
			{
				if(l.StartsWith("<h1>"))
				{
					// An <h1> line ends the current item, so text under a top-level heading is
					// dropped.
					curr = null;
					continue;
				}
				if(l.StartsWith("<h2>"))
				{
					curr = Equipment.FindLC(LeftOf(l.Replace("<h2>", "").Replace("</h2>", ""), ',').ToLower());
					continue;
				}
				// Lines are kept only while an item is selected; blank lines and lines containing
				// only <br> are discarded.
				if(curr != null)
				{
					var ln = l.Replace("<br>", "");
					if(!string.IsNullOrWhiteSpace(ln))
						curr.manual.Add(ln);
				}
			}
			// Each item that has manual text gets a card under its name with the item's own image;
			// a name already in Index makes New throw.
			foreach(var eq in Equipment.Index)
				if(eq.manual.Any())
				{
					New(eq.name, "laboratory").img = eq.img;
					// The price line is printed only for positive prices, so free items show just
					// their text.
					if(eq.base_price > 0)
						GUI.PrintHistory(eq, "Base Price: $" + eq.base_price, "spawn");
					foreach(var m in eq.manual)
					{
						var sty = "info";
						var txt = m;
						// Lines that begin with <i> or <b> lose all such tags and are printed in
						// the "death" style; other lines keep their markup and use "info".
						if(m.StartsWith("<i>") || m.StartsWith("<b>"))
						{
							txt = m.Replace("<i>", "").Replace("<b>", "").Replace("</i>", "").Replace("</b>", "");
							sty = "death";
						}
						GUI.PrintHistory(eq, txt, sty);
					}
				}
		}

		/// <summary>
		/// Pages hold at most max (28) lines, with text wrapped at bre (46) characters; the first
		/// page is created before any input is read.
		/// </summary>
		public static void InitManual()
		{
			int idx = 1;
			var cur = New("manual_" + idx);
			int bre = 46;
			int max = 28;

			var tit = "The Manual";
			var man = LoadResource("Script.manual", "txt");
			foreach(var l in man)
			{
				// Blank script lines are skipped; paragraph spacing comes from the empty line
				// added after each entry.
				if(string.IsNullOrWhiteSpace(l))
					continue;

				if(l.StartsWith("<h1>"))
				{
					// A chapter starts a new page unless the current page is still empty, so the
					// first chapter lands on manual_1.
					if(cur.info.Any())
					{
						idx++;
						cur = New("manual_" + idx);
					}
					tit = l.Replace("<h1>", "");
					cur.AddLines(tit, bre, "h1");
					// Records the page number where the chapter heading was placed.
					ManualIndex.Add(tit, idx);
				}
				else if(l.StartsWith("<h2>"))
				{
					cur.AddLines(l.Replace("<h2>", ""), bre, "h2");
				}
				else if(l.StartsWith("<h3>"))
				{
					cur.AddLines(l.Replace("<h3>", ""), bre, "h3");
				}
				else if(l.StartsWith("<h4>"))
				{
					cur.AddLines(l.Replace("<h4>", ""), bre, "h4");
				}
				else if(l.StartsWith("<h0>"))
				{
					cur.AddLines(l.Replace("<h0>", ""), bre, "h0");
				}
				else if(cur != null)
					cur.AddLines(l, bre, "info");

				while(cur.info.Count > max)
				{
					idx++;
					var prv = cur;
					cur = New("manual_" + idx);
					for(int i = max; i < prv.info.Count; i++)
						cur.info.Add(prv.info[i]);
					prv.info = prv.info.Take(max).ToList();
					if(cur.info.Any())
					{
						// Continuation pages repeat the current chapter title, unwrapped, followed
						// by a blank line.
						cur.info.Insert(0, new TextLine() { text = tit, style = "h1" });
						cur.info.Insert(1, new TextLine());
					}
				}
				// Adds a spacer line unless the page is exactly full.
				if(cur.info.Count < max)
					cur.Add("");
			}
		}

		public static void Init()
		{
			// The second argument names the background image resource loaded for the card.
			New("encounter", "ritual")
				.Title("Encounter!")
				.Add("A monster, creature or gang of cultists stands in your way to discovery. Will you fight them or flee back to the office?")
				.Title("Equipment")
				.Add("Before engaging, you should equip the reporter with any additional weapons, equipment, spells or allies you find necessary.")
				.Link("Adversary Encounters")
				;

			New("phenomenon", "apparition")
				.Title("Phenomenon")
				.Add("Investigate the phenomenon to satisfy your readers and find out more about any monsters or hauntings present on the location.")
				.Title("Sampling")
				.Add("Use sample tubes and forensic kits to gather useful samples from the scenery.")
				.Add("Other investigative equipment may also be of assistance, even dogs.")
				.Link("Phenomena")
				;

			New("site", "hideout")
				.Title("Site of Interest")
				.Add("Investigate the site to satisfy your readers and find out more about the events on the location. Evidence may also be found.")
				.Add("Some evidence may be crucial to solve your cases for the Special Edition.")
				.Link("Place and Evidence Encounters")
				;

			New("evidence", "hideout")
				.Title("Evidence")
				.Add("Investigate the evidence to satisfy your readers and find out more about the events on the location.")
				.Add("Some evidence may be crucial to solve your cases for the Special Edition.")
				.Link("Place and Evidence Encounters")
				;

			New("vortex", "vortex")
				.Title("Magic Vortex")
				.Add("Reduces the power of all spells.")
				.Title("Elimination")
				.Add("To eliminate the Vortex, destroy all the adversaries that created it.")
				.Add("You may also attempt to destroy the Vortex directly.")
				.Add("Any kind of weapon or item may be used against the Vortex.")
				.Add("There is no Stealth round when [Engage]ing the Vortex.")
				.Link("Obstacle Encounters")
				;

			New("barrier", "gate")
				.Title("Obstacle")
				.Add("To overcome an obstacle, you must engage it in a similar way to engaging an adversary.")
				.Add("Any kind of weapon or item may be used in the attempt.")
				.Add("There is no Stealth round when engaging the obstacle.")
				.Link("Obstacle Encounters")
				;

			New("spells", "reagent")
				.Title("Spell Potions")
				.Add("Any reagent or sample with supernatural properties may be used as a spell, provided that it is not limited or disabled by any global events.")
				.Add("Reporters may use spells with power according to their Enchanter level, while all contacts and retainers may use level 1 spells.")
				;

			New("potion", "reagent")
				.Title("Combat Spell")
				.Add("A pure reagent may be used as a spell in stealth and combat, but only one of the available effects may be used at the same time.")
				.Title("Forensic Analysis")
				.Add("A reagent may also be used in forensic analysis.")
				.Add("Use it with blood and monster samples to find new links between them.")
				.Link("Laboratory and Reagents")
				;

			New("reagent", "reagent")
				.Title("Forensic Analysis")
				.Add("A pure reagent may be used in forensic analysis.")
				.Add("Use it with blood and monster samples to find new links between them.")
				.Link("Laboratory and Reagents")
				;

			New("blood", "blood")
				.Title("Forensic Analysis")
				.Add("A human blood sample may be used in forensic analysis.")
				.Add("Combine it with other blood or monster samples and use pure reagents to find new links between them.")
				.Link("Laboratory and Reagents")
				;

			New("sample", "sample")
				.Title("Combat Spell")
				.Add("A monster sample may be used as a spell in stealth and combat, but only one of the available effects may be used at the same time.")
				.Add("You cannot use a raw sample against its monster source. Refine it with pure reagents to create an alchemical spell instead.")
				.Title("Forensic Analysis")
				.Add("A monster sample may also be used in forensic analysis.")
				.Add("Combine it with other monster or blood samples and use pure reagents to find new links between them.")
				.Link("Laboratory and Reagents")
				;

			New("contact")
				.Title("Contacts")
				.Add("Contacts are your reporters' associates, friends, mates, love interests or relatives, everything according to the individual reporter's personality and history.")
				.Link("Contacts and Retainers")
				;

			New("retainer")
				.Title("Retainers")
				.Add("Retainers are other supernatural investigators 'inside the loop & know' whose service may be bought when needed.")
				.Link("Contacts and Retainers")
				;

			New("personal")
				.Title("Person of Interest")
				.Add("Encountering a person, the reporter will usually acquire some kind of statement from them.")
				.Add("After that, you may either continue investigating or follow that particular person.")
				.Link("Personal Encounters")
				;

			New("event")
				.Title("Event")
				.Add("An event influences the entire town and your team, altering the gameplay. It lasts until the end of the chapter.")
				.Add("Some events may be removed by finishing a specific quest in town.")
				.Link("Events, Troubles and Quests")
				;

			New("artefact")
				.Title("Artefacts and Tomes")
				.Add("Artefacts and Tomes are especially powerful items that may be used in almost any situation.")
				.Add("However, the actual effectiveness of an Artefact or Tome will vary dramatically depending on which ones are used, and when.")
				;

			// An empty card that uses the default "laboratory" image.
			New("spell");

			// The manual is built last, after the fixed cards, so its "manual_N" names join the
			// same Index.
			InitManual();
		}
	}
}
