/*
 * Lays out a scrollable shop with one section per location, with one clickable row for each
 * upgrade the location prices at zero or more. When spec_offers is set, only locations with a
 * pending contact offer are listed. A row click builds an Upgrade that pays from world cash for
 * special offers and in skirmish, and otherwise from the location's boon. Begin starts each group
 * of rows and can flip its alignment. Brief mode cuts every location except the focused one down
 * to cost-only rows, and the focused one also gets withdraw and pool actions.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Drama;
using Library;

namespace Environment
{
	public class UpgradeScreen : ScrollSheet
	{
		public Location at;
		public Location focus;
		
		public List<Location> locations { get { return Stock.AllLocations; } }
		
		private bool align, brief, ignore, ignore_last;
		
		public bool spec_offers;
		
		/// <summary>
		/// Stores whether any location has a contact offer and returns it; while true, Draw lists
		/// only the offering locations.
		/// </summary>
		public bool Open() {
			return spec_offers = locations.Any(l => l.spec_upgrade != null);
		}
		
		/// <summary>
		/// Counts rows drawn since the last Begin, which flips alignment and adds spacing only when
		/// the previous group drew more than one row.
		/// </summary>
		private int counter;
		
		private Color titink = Color.White;
		private Color titbk = Color.Gray;
		
		private Color upgink = Color.White;
		private Color upgbk = Color.OrangeRed;
		
		public UpgradeScreen() {
			xwidth = 250;
			height = 13400;
		}
		
		/// <summary>
		/// Draw resets counter and align before each location's first Begin, so a location's first
		/// group never flips alignment.
		/// </summary>
		void Begin(Color u, Color t) {
			upgbk = u;
			titbk = t;
			
			if(counter > 1) { if(!brief) position += 5; align = !align; }
			counter = 0;
		}
		
		/// <summary>
		/// The portrait goes on the same side as the upgrade label, under the title line; clicking
		/// it navigates the GUI to that actor.
		/// </summary>
		public void DrawPortrait(Actor act) {
			int x = align ? right-32 : left;
			int y = position+3;
			
			g.FillRectangle(Drawing.SatBrush(Color.White), x, y, 32, 40); 
			g.DrawImage(act.icon.bitmap, x+2, y+2, 28, 36);
			g.DrawRectangle(Pens.Black, x, y, 32, 40);
			g.SurfaceRectangleFunc(delegate(int b) { Game.GUI.Navigate(act); return true; }, x, y, 32, 40);
		}
		
		/// <summary>
		/// Draws one row as two columns that start at the same y: the label, plus the cost unless
		/// brief, in a 57-pixel column on the aligned side, and the title over the rest, indented
		/// 60. Returns the label column's bottom, or the portrait bottom (position+43) if that is
		/// lower, so the caller can take the max with its detail text.
		/// </summary>
		int DrawUpgrade(string upg, int cost, string tit, int tcost, object obj, object clk = null) {
			
			upg = upg.Capitalize();
			tit = tit.Capitalize();
			
			xleft = xright = 0;
			if(align) xleft = width-57;
			else xright = width-57;
			
			Actor act = obj as Actor;
			
			int p = position;
			
			if(align) TextLineR (upg, upgink, upgbk, FancyText.Font01B, 12, clk);
			else TextLine (upg, upgink, upgbk, FancyText.Font01B, 12, clk);
			
			if(!brief) {
				if(align) TextLineR("$"+cost, Color.Black, Color.Gray, FancyText.Font0B, 15, clk);
				else TextLine("$"+cost, Color.Black, Color.Gray, FancyText.Font0B, 15, clk);
			}
			
			int s = position;
			
			// Rewinds to the row's top so the title sits beside the label, not below it.
			position = p;
			
			xright = xleft = 0;
			if(align) xright = 60;
			else xleft = 60;
			
			TextLine (tit, titink, titbk, FancyText.Font01B, 12);
			if(tcost > 0) {
				// Steps back one 12-pixel line so the title cost is right-aligned on the title's
				// own line.
				position -= 12;
				TextLineR ("$"+tcost, titink, bgrnd, FancyText.Font01B, 12);
			}
			
			if(!brief && act != null) {
				DrawPortrait(act);
				// Indents the caller's detail lines past the portrait; the caller resets both
				// margins afterwards.
				if(!align) xleft += 35; else xright += 35;
				s = Math.Max(s, position+43);
			}
			
			position += 3;
			
			counter += 1;
			
			return s; // return position
		}
		
		/// <summary>
		/// Holds one purchasable option for the click handler. special_offer compares the key and
		/// object with the location's offer each time it is read, so an offer already used falls
		/// back to boon pricing.
		/// </summary>
		class Upgrade {
			internal string upg;
			internal object obj;
			internal Location at;
			internal int cost;
			
			internal bool special_offer { get { return Game.World.Skirmishing || (Game.GUI.Upgrade.spec_offers && at.spec_upgrade == upg && at.spec_object == obj); } }
			
			internal bool can_afford {
				get { 
					return (special_offer ? Game.World.Cash : at.boon) >= cost;
				}
			}
			
			/// <summary>
			/// Applies the upgrade, then either charges world cash and clears all three offer
			/// fields, or charges the location's boon.
			/// </summary>
			internal void Spend() {
				at.Upgrade(upg, obj, true);
				if(special_offer) {
					Game.World.Spend(cost);
					at.spec_object = null;
					at.spec_upgrade = null;
					at.spec_contact = null;
				} else {
					at.Spend(cost);
				}
			}
		}
		
		/// <summary>
		/// Called with c false as a price query; DrawUpgrade skips any option whose result is
		/// negative.
		/// </summary>
		int upgcost(Location at, string upg, object obj, bool c) { return at.Upgrade(upg, obj, c); }
		
		/// <summary>
		/// In offer mode, only the option matching the location's offered key and object is drawn.
		/// ignore_last is cleared before the ignore-and-brief check, so a location still counts as
		/// having options when a whole category is hidden.
		/// </summary>
		void DrawUpgrade(string upg, string tit, int tcost, string txt, string ut, object obj) {
			
			if(spec_offers)
				if(at.spec_upgrade != ut || at.spec_object != obj)
					return;
			
			int cost = upgcost(at, ut, obj, false);
			if(cost >= 0) {
				ignore_last = false;
				if(ignore && brief) return;
				Upgrade u = new Upgrade() { at = at, upg = ut, obj = obj, cost = cost };
				// Brief rows use the price as the label and drop the title cost.
				int s = DrawUpgrade(brief ? "$"+cost : upg, cost, tit, brief ? 0 : tcost, obj, Core.NewClickAction(u, delegate(Core.ClickAction act)
				{
					Upgrade c = act.obj as Upgrade;
					
					// Button 1 opens the details when the object is an encounter; any other button
					// tries the purchase.
					if(act.btn == 1) { // view details
						IEncounter en = c.obj as IEncounter;
						if(en != null) { Game.GUI.HideAll(); Game.GUI.view_info = en; }
					} else if(c.can_afford) {
						c.Spend();
						// The message reports the cost captured when the row was drawn.
						Game.World.Message("Upgraded for $"+cost);
					} else Game.World.Message("Too expensive...");
					
					return true;
				}));
				if(!brief) {
					Color txink = u.can_afford ? Color.Black : Color.Gray;
					
					Actor actr = obj as Actor;
					if(actr != null) {
						if(actr.job != null) TextLine(((Drama.Element)actr.job).type.Capitalize(), null);
						foreach (Equipment eq in actr.equipment)
							TextLine(eq.name.Capitalize(), txink, FancyText.Font02B, 10);
					} else TextLine(txt, txink, FancyText.Font02B, 10);
				}
				// Continues below whichever ends lower: the label or portrait column, or the
				// detail text.
				position = Math.Max(s, position);
				if(!brief) position += 5;
				xleft = xright = 0;
			}
		}
		
		public override void Draw (System.Drawing.Graphics g)
		{
			g.TranslateTransform(0,yo);
			
			base.Draw(g);
			
			bool spo = spec_offers; // capture state so we can reset
			
			List<Location> lx = locations.Where(lt => spo ? lt.spec_upgrade != null : lt.does_business).ToList();
			
			// Moves the focused location to the top of the list.
			if(focus != null) { lx.Remove(focus); lx.Insert(0, focus); }
			
			// Totals every location's raw _boon, for the pool amount computed below.
			int pool = locations.Sum(ps => ps._boon);
			
			if(spo) TextLineC ("contact offers", Color.LightGray, Drawing.Gray(64), FancyText.Font1B, 23);
			else TextLineC ("upgrade shop", Color.LightGray, Drawing.Gray(64), FancyText.Font1B, 23);
			
			Game.Sprites.MiniIcons.Blit(g, 6, right-15, position-22, this);
			g.SurfaceRectangleFunc(delegate (int b) { Game.GUI.HideAll(); return true; }, right-15, position-22, 14, 14);
			position += 5;
			
			foreach (Location lati in lx) {
				at = lati;
				
				// Outside offer mode, only the focused location gets full rows.
				brief = !spo && at != focus;
				ignore = false;
				ignore_last = true;
				xleft = xright = 0;
				
				align = false;
				
				// In skirmish the funds read as zero, so the amount is left blank.
				int b = Game.World.Skirmishing ? 0 : at.boon;
				string nm = at.name.Capitalize();
				
				if(spo) {
					if(at.spec_contact != null) {
						string rel = ((Drama.Element)at.spec_contact).name;
						Avatar av = at.spec_object as Avatar;
						if(av != null && at.spec_contact.relations.Keys.Contains(av)) rel += ", "+at.spec_contact.relations[av];
						TextLineR (rel, Color.LightGray, Drawing.Gray(64), null);
						position += 3;
					}
					
					TextLineR (nm, Color.LightGray, Drawing.Gray(0), FancyText.Font0B, 15);
				} else if(at == focus) {
					TextLine (b == 0 ? "" : "$"+b, Color.White, Color.Gray, FancyText.Font0B, 15, at);
					// Pulls back one line so the name is right-aligned beside the funds.
					position -= 15;
					TextLineR (nm, Color.Black, bgrnd, FancyText.Font0B, 15);
				} else {
					TextLine (b == 0 ? "" : "$"+b, Color.White, Color.Gray, FancyText.Font0B, 15, at);
					position -= 15;
					TextLineR (nm, Game.World.Skirmishing || b != 0 ? Color.Black : Drawing.Gray(64), bgrnd, FancyText.Font0B, 15);
				}
				
				position += 3;
				
				List<string> res = at.resources;
				
				counter = 0;
				
				Begin(Color.OrangeRed, Drawing.Gray(64));
				
				// draw specialised upgrade options
				if(spo) {
					List<string> ei = ((Drama.Element)at).element_type.DetailAsStrings("training");
					if(ei != null)
					foreach (string upg in ei)
						foreach(Avatar act in Stock.Avatars)
							DrawUpgrade("Train", upg.Capitalize(), 0, "Train "+((Drama.Element)act).name+"'s "+upg.Capitalize(), upg, act);
				}
				
				Begin(Color.OrangeRed, Color.OrangeRed);
				
				if(at.artefact != null)
					DrawUpgrade("Purchase", at.artefact.name, 0, "Purchase 1 x "+at.artefact.name.Capitalize(), "artefact", at.artefact);
				
				if(at.marker != null) {
					List<Actor> ca = at.marker.alive.Where(w => w.humanoid && !w.ally).ToList();
					if(ca.Any()) {
						Begin(Color.MidnightBlue, System.Drawing.Color.Black);
						// Sorts by base_cost ascending, so only the cheapest non-allied humanoid
						// is offered for hire.
						ca.Sort( delegate (Actor aa, Actor ab) { return aa.base_cost - ab.base_cost; });
						Actor act = ca.First();
						DrawUpgrade("Hire", ((Drama.Element)act).name, act.base_cost, "Hire "+((Drama.Element)act).name, "hire", act);
					}
				}
				
				// For non-focused locations in the normal shop, weapon and utility upgrades count
				// as available but are not drawn.
				ignore = !spo;
				
				Begin(Color.MidnightBlue, Drawing.Gray(64));
				foreach (Avatar ava in Library.Stock.Avatars) {
					DrawUpgrade ("Upgrade", ava.weapon_upg, 0, "Upgrade "+ava.NameEquipment(ava.weapon, true), "weapon", ava);
					DrawUpgrade ("Upgrade", ava.utility_upg, 0, "Upgrade "+ava.NameEquipment(ava.utility, true), "utility", ava);
				}
				
				ignore = false;
				
				Begin(Color.OrangeRed, Color.Black);
				
				foreach(Equipment eq in Equipment.Index.Where(e => !e.unlocked))
					DrawUpgrade("Unlock", eq.name, eq.base_price, "Unlock "+eq.name.Capitalize()+" in shop", "unlock", eq);
				
				ignore = !spo;
				
				Begin(Color.MidnightBlue, Color.Gray);
				if(res != null)
				foreach(string rn in res)
				{
					Equipment eq = Equipment.Find(rn);
					// The description halves the base price with a floor of 1; for example, base 5
					// reads 'Drop price to $2'.
					DrawUpgrade("Market", eq.name, eq.base_price, "Drop price to $"+Math.Max(1, eq.base_price/2), "resource", eq);
				}
				
				if(spo)
				foreach (Equipment res_buy in Equipment.Index) {
					DrawUpgrade("Offer", res_buy.name, res_buy.base_price, res_buy.unlocked ? "3 x At 75% price" : "1 x At 75% price", "offer", res_buy);
				}
				
				// The focus is treated as having options, so its withdraw and pool block can show.
				ignore_last &= at != focus;
				
				if(!Game.World.Skirmishing
					&& !ignore_last && at == focus && !spo) {
					if(focus.boon > 0) {
						TextLine("Withdraw", Color.White, Color.Black, null);
						position -= 12;
						TextLineR("$"+focus.boon, Color.White, null);
						FuncLine(  delegate (int bt) {
							Game.World.Message("Ok, transferred $"+focus.boon+".", true);
							Game.World.Cash += focus.boon;
							Location.Pool = 0;
							focus._boon = 0;
							return true;
						});
						TextLine("Withdraw all the funds from "+at.name+".", FancyText.Font02B, 10);
						position += 3;
					}
					
					if(pool+Location.Pool > 0) {
						// Funds held elsewhere pool at half value, plus the focus's own funds and
						// any earlier pool. For example, pool 100, focus _boon 20 and
						// Location.Pool 0 give 80/2 + 20 = 60.
						int total = (pool-focus._boon)/2 + at._boon + Location.Pool;
						
						// Pooling is offered only when the total exceeds what the focus already
						// holds.
						if(total > focus.boon) {
						
						TextLine("Pool", Color.White, Color.Black, null);
						position -= 12;
						TextLineR("$"+total, Color.White, null);
						FuncLine( delegate (int bt) {
							Game.World.Message("Ok, pooled all the funds, $"+total+", to "+focus.name+".", true);
							Location.Pool = total;
							Location.PoolLoc = focus;
							// Every _boon is zeroed, and the whole amount moves to Location.Pool,
							// tied to the focus through PoolLoc.
							foreach (Location lo in locations) lo._boon = 0;
							return true;
						});
						// The ratio note is left off when an earlier pool already equals this
						// total.
						TextLine("Pool all funds to "+at.name+(Location.Pool == total ? "." : " at 1:2 ratio."), FancyText.Font02B, 10);
						position += 3;
						}
					}
				}
				
				// A location with no available option and zero boon undoes its 18-pixel header, so
				// the next location draws over it; the last one is painted over with the
				// background.
				if(ignore_last && at.boon == 0) {
					position -= 18;
					
					if(at == lx.Last()) {
						FillLine(bgrnd, 15);
					}
				}
			}
			
			position ++;
			
			// In offer mode, Continue leads to the normal shop when any location does business;
			// otherwise only Close is shown.
			if(spo) {
				if(locations.Any(lt => lt.does_business)) {
					TextLineC("Continue...", Color.LightGray, Drawing.Gray(64), FancyText.Font0B, 15);
					FuncLine( delegate (int c) {
						spec_offers = false;
						return true;
					}, 20);
				}
				else {
					TextLineC("Close", Color.LightGray, Drawing.Gray(64), FancyText.Font0B, 15);
					FuncLine( delegate (int c) {
						hide = true;
						return true; }, 20);
				}
			} else {
				TextLineC("Close", Color.LightGray, Drawing.Gray(64), FancyText.Font0B, 15);
				FuncLine( delegate (int c) {
					hide = true;
					return true; }, 20);
			}
			
			content = position;
			
			print_content += 5;
		}
	}
}
