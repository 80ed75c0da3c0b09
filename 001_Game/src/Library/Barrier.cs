/*
 * Represents an obstacle placed on a map location as a Challenge, built either from a TypeElement
 * template or from fixed wall defaults. New picks a template whose "power" detail is closest to
 * the wanted power, builds the Barrier and stores the resulting Challenge on the location's
 * marker. Mutate turns the comma-separated abilities text into abilities applied to that
 * challenge. Reward and the static BarrierReward decide, on defeat, whether a treasure find
 * happens and always credit gold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Drama;
using Engine;
using System.Linq;
using Adventure;
using Environment;

namespace Library
{
	/// <summary>
	/// A barrier to progress through a story.
	/// </summary>
	public class Barrier
	{
		public Game.Mystery at;
		
		public Color color;
		public string name;
		public string tutorial;
		public int power;
		
		public Pic image = new Pic();
		
		/// <summary>
		/// Six default stat values, replaced as a whole when the template has a "stats" detail.
		/// </summary>
		public List<int> stats = new List<int> { 0, 0, 6, 0, 2, 0 };
		
		public List<string> kinds = new List<string>();
		
		public List<SuperPower> powers = new List<SuperPower>();
		
		public string abilities;
		
		/// <summary>
		/// Template the barrier was built from; stays null for the plain wall constructor, which
		/// Reward and print handle.
		/// </summary>
		public TypeElement tmpl;
		
		protected Barrier( Environment.Location loc, TypeElement t )
		{
			at = loc.marker;
			tmpl = t;
			color = Game.World.ColorByName(tmpl.Detail("color"), Color.Black );
			image.bitmap = Game.Sprites.Bitmap( tmpl.Detail("icon") ?? "blockade" );
			name = tmpl.type;
			kinds = tmpl.kinds;
			abilities = tmpl.Detail("abilities") ?? "blockade,tough";
			tutorial = tmpl.Detail("tutorial") ?? "barrier";
			power = tmpl.DetailAsInt("power", 0);
			
			var a = tmpl.DetailAsStrings("stats");
			if(a != null)
			{
				// Entries that do not parse fall back to 0, and the list takes the template's
				// length rather than six.
				stats = a.Select( s => s.ToInt(0) ).ToList();
			}
			
			SuperPower.Powers( tmpl.Detail("spells"), powers );
			// Scenario-wide barrier spells are added after the template's own, so every templated
			// barrier gets them.
			SuperPower.Powers( Scenario.Param("barrier spells"), powers );
		}
		
		public Barrier()
		{
		}
		
		public string print { get{ return tmpl?.Detail("print") ?? "obstacle"; } }
		
		public virtual bool Is(string k)
		{ return kinds.Contains(k); }
		
		/// <summary>
		/// Template-free fallback: a black "wall" with the same default abilities and tutorial the
		/// template path uses when details are missing.
		/// </summary>
		protected Barrier( Environment.Location loc, int pow = 0 )
		{
			at = loc.marker;
			color = Color.Black;
			image.bitmap = Game.Sprites.Bitmap("blockade");
			name = "wall";
			abilities = "blockade,tough";
			tutorial = "barrier";
			power = pow;
		}
		
		public virtual void Reward( Challenge cha, Avatar who )
		{
			// A negative power, or a template with "barrier reward" set false, skips the reward
			// entirely.
			if(power >= 0 && (tmpl == null || tmpl.DetailBool("barrier reward", true)))
			{
				BarrierReward(power,who,cha,cha.task != null);
			}
		}
		
		public static Environment.Location FreeLocation()
		{
			// With a free grid, an unused location from the stack is taken and added to the world;
			// otherwise, or when none is unused, an existing location without a challenge is
			// reused.
			var loc = Game.World.FreeGrid ? Game.World.LocStack.Where(l => l.marker.challenge == null).Rnd() : null;
			
			if(loc != null)
			{
				Game.World.AddLocation(loc);
			}
			else
			{
				loc = Game.World.Locations.Where( l => l.marker.challenge == null ).Rnd();
			}
			
			return loc;
		}
		
		public static void BarrierReward( int power, Avatar who, Challenge cha, bool task = false )
		{
			// The loot roll drives both whether a find happens and the gold amount below.
			int loot = Engine.Rand.Rnd(-3,power + 3);
			
			// Finds are guaranteed when a task is attached; otherwise loot must reach 3.
			if(task || loot >= 3)
			{
				int pow = Engine.Rand.Rnd(task ? -5 : -10,power + 10);
				// The scenario's "barrier treasure" stat shifts the roll: 9–10 shrine, 7–8
				// library, 5–6 arcane stash, 4 alchemical samples, anything else (including
				// negatives) a weapon stash.
				switch(pow + Scenario.Stat("barrier treasure",0))
				{
					case 9:case 10:
						Game.World.Message("Magic shrine found!", true );
						switch(Engine.Rand.Rnd(0,2))
						{
							case 0:
								who.Speak("*'s willpower has increased.", true );
								who.will++;
								break;
							
							case 1:
								who.Speak("*'s fighting ability has increased.", true );
								who.fight++;
								break;
							
							case 2:
								who.Speak("*'s enchanter level has increased.", true );
								who.magic++;
								break;
						}
						
						break;
					
					case 7:case 8:
						Game.World.Message("Secret library found!", true );
						who.Stash(Equipment.Treasure("tome"));
						who.Stash(Equipment.Treasure("tome"));
						if(Engine.Rand.Chance(1))
						{
							who.Stash(Equipment.Treasure("tome"));
						}
						break;
					
					case 5:case 6:
						Game.World.Message("Arcane stash found!", true );
						who.Stash(Equipment.Treasure(Scenario.Default("arcane stash","occult,historical,crystal ball").RndFlag()));
						if(Engine.Rand.Chance(1))
						{
							who.Stash(Equipment.Treasure("occult,historical,tarot cards".RndFlag()));
						}
						break;
					
					case 4:
						Game.World.Message("Alchemical stash found!", true );
						cha.SampleReward(3 + Engine.Rand.Rnd(0,5));
						break;
					
					default:
						Game.World.Message("Secret stash found!", true );
						who.Stash(Equipment.Treasure(Scenario.Default("secret stash","ecto cannon,grenade launcher,gatling gun,elephant rifle,ectogun").RndFlag()));
						break;
				}
			}
			
			// Negative loot is clamped so gold never drops below the random base, e.g. loot 3
			// gives 750 plus 25–250.
			loot = Math.Max(loot,0);
			who.stash = true;
			int gold;
			who.stash_money = gold = loot * 250 + Engine.Rand.Rnd(25,250);
			Game.World.Earn(gold);
		}
		
		public static Challenge New( Environment.Location loc, int pow = 0 )
		{
			pow += Scenario.Stat("barrier power",0);
			var roles = Mythos.Roles(Scenario.Default("barriers","barrier+encounter"), false, false, false).ToList();
			// Picks the template nearest the target power, e.g. target 3 with powers 1, 4, 5 gives
			// distances 2, 1, 2, so a power-4 role is chosen; ties are broken randomly.
			int mnm = roles.Min( b => Math.Abs(b.DetailAsInt("power",0) - pow) );
			var cnd = roles.Where( b => Math.Abs(b.DetailAsInt("power",0) - pow) == mnm ).Rnd();
			
			return New(loc,cnd);
		}
		
		public static Challenge New( Environment.Location loc, TypeElement cnd )
		{
			var be = cnd == null
			? new Barrier(loc)
			: new Barrier(loc,cnd);
			
			loc.marker.challenge = Challenge.New(loc,be);
			return loc.marker.challenge;
		}
		
		public virtual void Mutate( Challenge cha )
		{
			abilities.MakeFlags(',').Select(a => Ability.Index[a]).Run( a => cha.Apply(a) );
		}
		
		public virtual string Banished()
		{ return "overcame the obstacle"; }
		
		public virtual string Failed()
		{ return "failed to overcome the obstacle"; }
	}
}
