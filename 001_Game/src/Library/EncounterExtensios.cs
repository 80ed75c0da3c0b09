/*
 * Extension methods that view an IEncounter as one of several concrete kinds by trying casts in a
 * fixed order. ViewTutorial maps the encounter to a tutorial key; ViewChallenge and ViewActor also
 * look inside a Flask at the encounter it holds; AsActor and AsNode unwrap challenges and theatre
 * plots to the actor or drama node behind them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drama;
using Engine;

namespace Library {
	public static class EncounterExtensios {
		public static List<Environment.TextLine> ViewRoles (this IEncounter enc)
		{
			Environment.Actor a = enc as Environment.Actor;
			return a == null ? null : a.Roles;
		}


		static Game.Tutorial tutorial (string tut) { return Game.Tutorial.Index.Get (tut); }
		/// <summary>
		/// The order of checks decides the key: a Challenge with a barrier gets its barrier
		/// tutorial before its evidence is looked at, evidence wins over threat, and for a Flask a
		/// mortal sample gives "blood" before plain "sample", then spell, potion and reagent; null
		/// when no case matches.
		/// </summary>
		public static Game.Tutorial ViewTutorial (this IEncounter enc) { 
			Game.Tutorial t = enc as Game.Tutorial;
			if (t != null)
				return t;
			Game.Flask f = enc as Game.Flask;
			if (f != null) {
				if (f.sample) {
					if (f.mortal)
						return tutorial ("blood");
					return tutorial ("sample");
				}
				if (f.spell)
					return tutorial ("spell");
				if (f.potions.Any ())
					return tutorial ("potion");
				return tutorial ("reagent");
			}
			Challenge c = enc as Challenge;
			if (c != null && c.barrier != null)
				return tutorial (c.barrier.tutorial ?? "barrier");
			Environment.Evidence e = enc as Environment.Evidence;
			// A challenge's evidence is used only when the encounter is not itself Evidence.
			if (e == null && c != null && c.evidence != null)
				e = c.evidence;
			if (e != null) {
				if (e.phenomenon)
					return tutorial ("phenomenon");
				if (e.site)
					return tutorial ("site");
				return tutorial ("evidence");
			}
			if (c != null && c.threat > 0)
				return tutorial ("encounter");
			Environment.Actor v = enc as Environment.Actor;
			if (v != null) {
				// An actor that is the current instant tale gets "personal" even when it is also
				// friendly or an ally.
				if (Game.Tale.Instant == enc)
					return tutorial ("personal");
				if (v.friendly)
					return tutorial ("contact");
				if (v.ally)
					return tutorial ("retainer");
			}
			if (enc is Library.Script)
				return tutorial ("event");
			Environment.Equipment eq = enc as Environment.Equipment;
			if (eq != null && eq.rare)
				return tutorial ("artefact");
			return null; 
		}

		public static Challenge ViewChallenge (this IEncounter enc)
		{
			Challenge c = enc as Challenge;
			if (c == null && enc is Game.Flask)
				c = (enc as Game.Flask).encounter as Challenge;
			return c;
		} 
		
		public static Environment.Actor ViewActor (this IEncounter enc)
		{
			Environment.Actor a = enc as Environment.Actor;
			if (a == null && enc is Game.Flask)
				a = (enc as Game.Flask).encounter as Environment.Actor;
			return a;
		}
		
		public static bool MortalInfo (this IEncounter enc) { return enc.ViewActor() != null; }

		/// <summary>
		/// With mortal true only challenges of type "actor" yield their actor; passing false also
		/// accepts "monster".
		/// </summary>
		public static Environment.Actor AsActor (this IEncounter self, bool mortal = true)
		{
			Environment.Actor a = self as Environment.Actor;
			if (a != null)
				return a;
			Challenge c = self as Challenge;
			if (c != null) {
				if (c.type == "actor" || (!mortal && c.type == "monster"))
					return c.actor;
			}
			return null;
		}
		
		/// <summary>
		/// A theatre plot yields its node; anything else falls back to AsActor with the same mortal
		/// flag.
		/// </summary>
		public static Drama.INode AsNode (this IEncounter self, bool mortal = true)
		{
			Game.TheatrePlot tp = self as Game.TheatrePlot;
			if (tp != null)
				return tp.node;
			return self.AsActor (mortal);
		}
	}
}
