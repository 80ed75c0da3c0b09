/*
 * Manages the evidence shelves: two room instances each hold flasks in a 3 by 10 slot grid, and
 * static helpers treat both as one store. A flask added goes to a random free slot and gets a
 * layout handle with a jittered screen position, and its removal clears both the slot and the
 * handle. Static Add routes magic flasks to apothecary2 first and other flasks to apothecary1
 * first, falling back to the other room. Overflow goes to Reserve. The static Selection is split
 * into samples and reagents, and its flasks are hidden on the shelves. Spell helpers sum potion
 * strengths across flasks to name or list spells.
 */
using Drama;
using Engine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Layout = Engine.Layout;
using Library;

namespace Game
{
	class Apothecary : Furniture
	{
		public static List<Flask> Selection = new List<Flask>();
		public static List<Flask> Reserve = new List<Flask>();

		/// <summary>
		/// Indexed [shelf, column]; columns 0 to 4 belong to the first cabinet and 5 to 9 to the
		/// second.
		/// </summary>
		public Flask[,] slots = new Flask[3, 10];

		public Apothecary()
		{
		}
		public override string ToString()
		{
			return "This is where we keep alchemical evidence.";
		}

		public static List<Flask> Flasks
		{
			get
			{
				var f = new List<Flask>();
				f.SetAdd(Rooms.apothecary1.flasks);
				f.SetAdd(Rooms.apothecary2.flasks);
				return f;
			}
		}

		public static List<Flask> Samples
		{
			get
			{
				return Selection.Where(f => f.sample).ToList();
			}
		}

		public static List<Flask> Reagents
		{
			get
			{
				return Selection.Where(f => !f.sample).ToList();
			}
		}

		public IEnumerable<Flask> flasks
		{
			get
			{
				// Cast flattens the grid row by row (shelf 0 first), skipping empty slots.
				return slots.Cast<Flask>().Where(s => (object)s != null);
			}
		}

        /// <summary>
        /// The break only leaves the inner loop, so the other shelves are still scanned; the
        /// flask's layout handle is removed as well.
        /// </summary>
        public void RemoveFlask(Flask f)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    if (Object.ReferenceEquals(slots[i, j], f))
                    {
                        slots[i, j] = null;
                        break;
                    }
                }
            }
            visuals.RemoveAll(v => Object.ReferenceEquals(v.visual, f));
        }

		public bool AddFlask(Flask f)
		{
			// A mortal sample becomes endless, and ListSpells skips endless flasks.
			f.endless |= (f.sample && f.mortal);
            List<int> ff = new List<int>();
            List<int> ss = new List<int>();
            int free;
			for (int i = 0; i < 3; i++)
            {
				for (int j = 0; j < 10; j++)
				{
                    if (slots[i, j] == null)
                    {
                        ff.Add(j);
                        ss.Add(i);
                    }
				}
            }
			free = ff.Count;
			if (free > 0)
			{
				// ff and ss are parallel lists, so one random index picks a matching column and
				// shelf.
				free = Rand.Rnd(0, free - 1);
				int first = ff[free];
				int shelf = ss[free];
				slots[shelf, first] = f;
				// Example: column 7 gives cabinet 1 and position 2, so x = 900 + 250 + 300 plus a
				// random 35 to 70 offset; y comes from the shelf row.
				int cabinet = first / 5;
				int yz = first % 5;
				var h = new Layout.Handle
				{
                    z = Rand.Rnd(0,200),
					x = cabinet * (900) + 250 + yz * 150 + Rand.Rnd(35, 70),
					y = new int[] { 630, 1100, 1570 }[shelf],
					scale = 0.125f,
					prescale = true,
					visual = f,
				};
				visuals.Add(h);
				return true;
			}
			return false;
		}

		public override void Draw(System.Drawing.Graphics g)
		{
			g.DrawImageMask(Sprites.Alchem, 0, 0, Color.Magenta);
			g.SurfaceRectangle(this, 0, 0, Sprites.Alchem.Width, Sprites.Alchem.Height);
			foreach (var f in flasks)
			{
				// Refreshed on every draw, so a flask hides while it is in Selection and reappears
				// once it is deselected.
				f.hide = Selection.Contains(f);
			}
			base.Draw(g);
		}

		//( alchemy
		public static void Remove(Flask f)
		{
			Rooms.apothecary1.RemoveFlask(f);
			Rooms.apothecary2.RemoveFlask(f);
		}

		public static void Add(Flask f)
		{
			if (!TryAdd(f))
			{
				Reserve.Add(f);
			}
			// The flask is recorded in the episode even when it only landed in Reserve.
			Episode.Flasks.Add(f);
		}

		public static bool TryAdd(Flask f)
		{
			if (f.magic)
			{
				if (!Rooms.apothecary2.AddFlask(f))
				{
					if (!Rooms.apothecary1.AddFlask(f))
					{
						return false;
					}
				}
			}
			else if (!Rooms.apothecary1.AddFlask(f))
			{
				if (!Rooms.apothecary2.AddFlask(f))
				{
					return false;
				}
			}
			return true;
		}

		public static string NameSpell(List<Flask> smpl, Creature src = null)
		{
			var spell = ChooseSpell(smpl);
			if (spell != null)
			{
				if (src != null)
				{
					// Prefixes the source creature's template type, giving names such as "<type>
					// <spell> potion".
					spell = src.tmpl.type + " " + spell;
				}
				return spell + " potion";
			}
			return null;
		}

		public static string NameSpell(List<Flask> smpl, Flask src)
		{
			return NameSpell(smpl, src == null ? null : src.source as Creature);
		}

		public static string NameSpell(string eff)
		{
			return eff + " " + "potion,brew,essence,elixir,tonic,sludge,plasma".RndFlag();
		}

		public static string ChooseSpell(Dictionary<string, int> poti)
		{
			var l = poti.Keys.ToList();
			if (l.Any())
			{
				// Sorts keys by descending strength, so the strongest potion wins; an empty
				// dictionary yields "healing".
				l.Sort((x, y) => (poti[y] - poti[x]));
				return l[0];
			}
			return "healing";
		}

		public static string ChooseSpell(List<Flask> smpl)
		{
			var d = new Dictionary<string, int>();
			foreach (var f in smpl)
			{
				foreach (var p in f.potions)
				{
					// Strengths for the same potion key are combined across all flasks through
					// Gain.
					d.Gain(p.Key, p.Value);
				}
			}
			return ChooseSpell(d);
		}

		public static List<Challenge.Spell> ListSpells(string cancels, int limoff = 0, int limpow = 1000000)
		{
			return ListSpells(cancels.MakeFlags(), limoff, limpow);
		}

		public static List<Challenge.Spell> ListSpells(List<string> cancels, int limoff = 0, int limpow = 1000000)
		{
			var l = new List<Challenge.Spell>();
			// Cancels listed in Trouble.Denied never produce spells.
			foreach (string c in cancels.Where((string c) => !Trouble.Denied.Contains(c)))
			{
				// Only flasks whose strength exceeds limoff qualify. With limoff above zero, power
				// is min(limpow, strength minus limoff); for example, strength 50, limoff 10 and
				// limpow 30 give 30.
				l.AddRange(Flasks.Where((Flask f) => !f.endless && f.Cancels(c) && (f.potions[c] > limoff)).Select((Flask f) => new Challenge.Spell
				{
					cancels = c,
					power = (limoff > 0) ? Math.Min(limpow, f.potions[c] - limoff) : Math.Min(limpow, f.potions[c]) - limoff,
					flask = f
				}));
			}
			return l;
		}

		public static List<string> Potions
		{
			get
			{
				List<string> res = new List<string>();
				// Collects each distinct potion key held by any flask in either room.
				Flasks.Run(f => res.SetAdd(f.potions.Keys));
				return res;
			}
		}

		public static List<Challenge.Spell> Spells
		{
			get
			{
				return ListSpells(Potions);
			}
		}

		//)
	}
}
