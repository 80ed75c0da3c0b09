/*
 * Turns a group of existing challenges, the pillars, into a Magic Vortex: a Barrier subclass whose
 * core Challenge sits on a free location and is tracked in the static Index. Drain and Vortex sum
 * the power of live rituals (and troubles) to give a global spell penalty. Banish(Challenge) is
 * called when a challenge is overcome: it detaches pillars and banishes any ritual left with none,
 * removing it from Index with a screen effect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Drama;
using Engine;
using System.Linq;
using Environment;

namespace Library
{
	public class Ritual :Barrier
	{
		public List<Challenge> pillars;
		public Challenge core;
		
		public static List<Ritual> Index = new List<Ritual>();
		   
		/// <summary>
		/// Uses the base wall constructor, then overrides its look and stats; kinds here is the
		/// field's fresh list.
		/// </summary>
		protected Ritual( Environment.Location loc, int pow = 0 ):base(loc)
		{
			power = pow;
			
			image.bitmap = Game.Sprites.Bitmap("vortex");
			color = Color.DarkTurquoise;
			name = Challenge.Spell.Name("Magic Vortex",pow+1);
			tutorial = "vortex";
			
			kinds.Add("aethereal");
			kinds.Add("haunter");
			kinds.Add("corporeal");
			
			// The third stat grows as three times the vortex power.
			stats = new List<int> {-2,2,3*power,-2,2,-2};
			
			tmpl = TypeElement.Types["barrier"];
		}
		
		public Ritual()
		{
		}
		
		public static Ritual StartRitual( IEnumerable<Challenge> pil )
		{
			var loc = Barrier.FreeLocation();
			if(loc == null)
			{
				return null;
			}
			
			var pillars = new List<Challenge>( pil );
			pillars.Run( p => p.super.had_ritual = true );
			
			// Power is the difficulty plus at least 1, e.g. difficulty 2 with 3 pillars gives 2 +
			// max(1, Rnd(0,2)).
			var rit = new Ritual( loc, Game.World.Difficulty + Math.Max(1, Engine.Rand.Rnd(0, pillars.Count-1)) );
			rit.pillars = pillars;
			rit.core = Challenge.New(loc,rit);
			// The vortex core replaces whatever challenge the location held.
			loc.marker.challenge = rit.core;
			
			Index.Add(rit);
			
			string msg = pillars.Select( r => r.subtitle.Capitalize() ).ToListingAnd() + " created a level " + rit.power + " Magic Vortex.#";
			
			msg += "The power of all spells is reduced by " + Challenge.Spell.Name("",rit.power+1) + ".#";
			
			Game.Tale.SendStorm(null,0);
			Game.World.Message(msg, true );
			Game.World.room = Game.RoomId.Main;
			Game.GUI.ViewInfo = rit.core;
			return rit;
		}
		
		public static Ritual StartRitual()
		{
			// No rituals until episode level plus difficulty reaches 2.
			if(Game.Episode.Level + Game.World.Difficulty < 2)
			{
				return null;
			}
			
			var all = Game.World.Challenges.Where( c => c.may_ritual ).ToList();
			int cnt = all.Count;
			if(cnt > 1)
			{
				// The roll can be negative, which cancels the ritual; a positive one is capped at
				// 1 + difficulty, and n+1 pillars are drawn, e.g. difficulty 1 and a roll of 4
				// give n = 2 and 3 pillars when enough exist.
				int n = Engine.Rand.Rnd(-5,cnt + Game.World.Difficulty + Game.Episode.Level);
				n = Math.Min(1 + Game.World.Difficulty,n);
				if(n > 0)
				{
					all = Engine.Rand.RndCount( all, Math.Min(n+1, all.Count) );
					return StartRitual(all);
				}
			}
			
			return null;
		}
		
		public static int Drain { get { return Index.SafeSum( r => r.power ); } }
		/// <summary>
		/// Good troubles lower the vortex total by their drain; other troubles raise it.
		/// </summary>
		public static int Vortex { get { return Drain + Trouble.Troubles.SafeSum( t => t.good ? -t.drain : t.drain ); } }
		
		public static void Banish( Ritual rit )
		{
			Index.Remove(rit);
			
			string msg = "The vortex was destroyed!";
			if(Engine.Rand.Chance(1))
			{
				Game.Tale.SendBlood( msg, 2+rit.power );
			}
			else
			{
				Game.Tale.SendBlackout(msg, 50, 200 );
			}
			
			Game.World.room = Game.RoomId.Main;
		}
		
		public static void Banish( Challenge cha, bool droppow = false )
		{
			// Copied into a list because Banish(Ritual) removes entries from Index while the
			// rituals are processed.
			var exist = Index.Where( r => r.pillars.Contains(cha) || r.core == cha ).ToList();
			
			// Defeating the core clears all pillars so the ritual is banished; defeating a pillar
			// only removes that one.
			exist.Run( r => { if(r.core == cha) { r.pillars.Clear(); } else r.pillars.Remove(cha); } );
			if(droppow)
			{
				// Power is lowered by one but never below 1.
				exist.Run( r => r.power = Math.Max(1,r.power-1) );
			}
			exist.Where( r => !r.pillars.Any() ).Run(Banish);
		}
		
		/// <summary>
		/// A vortex grants no barrier reward.
		/// </summary>
		public override void Reward( Challenge cha, Avatar who )
		{
			
		}
		
		public override void Mutate( Challenge cha )
		{
			// Mutations come from the scenario's "vortex mutations" list, with five times the
			// ritual power passed as an argument.
			cha.Mutate( Scenario.Default("vortex mutations","fire,cold,mesmerism,chill,nightmarish,infernal,mind control").MakeFlags(','), power*5,3 );
		}
		
		public virtual string Banished()
		{ return "destroyed the Vortex"; }
		
		public virtual string Failed()
		{ return "failed to destroy the Vortex"; }
	}
}
