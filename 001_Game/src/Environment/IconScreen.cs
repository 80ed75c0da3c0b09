/*
 * Draws encounter cards down an inherited vertical cursor, `position`. DrawEncounter draws the
 * title, the main picture and the side icons, and records `bpos` (top of the picture row) and
 * `ppos` (the cursor after it). DrawActor and DrawEvidence then jump back to those marks to
 * overlay descriptions, threat labels, trace tiles and sample bands on the picture. Each restores
 * the cursor afterwards, so they must run after DrawEncounter for the same encounter. Clickable
 * areas are registered through SurfaceRectangleFunc with callbacks that navigate or change the GUI
 * view. DrawVisual, DrawSampleBand and EndLine share `offset` for horizontal placement inside a
 * band.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Adventure;
using Drama;
using Engine;
using static Engine.Core;
using Game;
using Library;

namespace Environment
{
	public class IconScreen : ScrollSheet
	{
		public int iconx = 26;
		public int icony = 30;
		public int iconw = 6;
		public int iconh = 6;
		/// <summary>
		/// Horizontal advance inside a band of visuals; it is reset by Draw and DrawSampleBand,
		/// moved by DrawVisual and cleared by EndLine.
		/// </summary>
		protected int offset;
		/// <summary>
		/// Y of the top of the main picture row, set by DrawEncounter; the side icons, the trace
		/// tiles and the photos are placed relative to it.
		/// </summary>
		protected int bpos;
		/// <summary>
		/// Cursor position just after the main picture; DrawActor and DrawSampleBand move it upward
		/// to stack overlay lines above that point.
		/// </summary>
		protected int ppos;

		/// <summary>
		/// Copy of the selected magnifier index, written each time DrawMagnifier runs for an actor
		/// with a scan power of zero or more.
		/// </summary>
		public static int Magnifier;

		public override void Draw(Graphics g)
		{
			base.Draw(g);
			offset = 0;
		}

		/// <summary>
		/// Always writes the heading, then adds the potion and link texts (wrapped at 32
		/// characters), then reagents and samples, split by the sample flag.
		/// </summary>
		internal void DrawLab(Game.Flask rep, Graphics g)
		{
			TextLine("Lab Report", Color.White, Color.Gray, Engine.FancyText.Font0B, 15);
			position += 5;
			var flasks = rep.lab;
			if (rep != null && flasks != null && flasks.Any())
			{
				if (rep.lab_potion != "")
				{
					foreach (var line in rep.lab_potion.LineBreak(32))
					{
						TextLine(line, Color.White, Color.Black, Engine.FancyText.Font02B, 10);
					}
					position += 2;
				}
				if (rep.lab_link != "")
				{
					foreach (var line in rep.lab_link.LineBreak(32))
					{
						TextLine(line, Engine.FancyText.Font02B, 10);
					}
					position += 2;
				}
				position += 3;
				// The extra 3-pixel gap is added only when DrawFlasks returns true.
				if (DrawFlasks("Reagents", flasks.Where(f => !f.sample), 30)) position += 3;
				if (DrawFlasks("Samples", flasks.Where(f => f.sample), 30)) position += 3;
			}
		}

		public void DrawHistory(IEncounter enc, bool wiped)
		{
			// The wiped pass is skipped entirely while saving.
			if (wiped && saving) return;
			var hist = GUI.HistoryBits.Get(enc);
			var tut = enc.ViewTutorial();
			var st0 = position;
			var hists = hist == null ? new List<TextLine>() : hist.bits.Where(w => w.wiped == wiped).ToList();
			// Tutorial info is added only to the wiped pass.
			if (wiped && tut != null) hists.AddRange(tut.info);
			TextLines(hists, 3);

			// If the wiped pass moved the cursor by exactly 5 pixels, the block is treated as
			// empty and the cursor rewinds to where it started.
			if (wiped && position == st0 + 5)
			{
				position = st0;
			}
		}

		/// <summary>
		/// -1 means no magnifier; 0, 1 and 2 select fingerprint, footprint and cigarette butt in
		/// DrawMagnifier, whose close callback resets it to -1.
		/// </summary>
		public int magnifier = -1;

		public void DrawEncounter(IEncounter enc, bool incog=false, FClick close=null)
		{
			if (enc == null) return;
			var color = Color.White;
			// The title text turns black on banners with an intensity above 0.6.
			if (enc is Flask && enc.banner.Intensity() > 0.6f) color = Color.Black;
			string prefix = "";

			var title = enc.title.Trim();
			if (enc is Flask && incog) title = (enc as Flask).substance;

			Font fnt = Engine.FancyText.Font0B;
			topoffset = 0;

			// The length limits are smaller when a close box takes space. With a close box, a
			// 22-character title is over 21 and gets Font02B with topoffset 4. Without one, the
			// same title is over 18 but not over 23, so it gets Font01B with topoffset 2.
			var mx = close != null ? 21 : 23;
			var mx2 = close != null ? 17 : 18;
			if (title.Length > mx)
			{
				fnt = Engine.FancyText.Font02B;
				topoffset = 4;
			}
			else if (title.Length > mx2)
			{
				fnt = Engine.FancyText.Font01B;
				topoffset = 2;
			}

			if (prefix.Length > 0) prefix = prefix.Capitalize() + ", ";
			TextLine(title.Capitalize(), color, enc.banner, fnt, 15);
			topoffset = 0;

			if (close != null) 
			{
				// The close icon and its 14x14 click area sit in the top-right corner of the title
				// line just drawn.
				Game.Sprites.MiniIcons.Blit(g, 6, right - 15 + 0, position - 14 + 0, 0);
				g.SurfaceRectangleFunc(close, right - 15, position - 14, 14, 14);
			}

			position += 3;
			var act = enc.ViewActor();
			if (enc is Flask)
			{
				var smp = enc as Flask;
				var bmp = Game.Sprites.Reagent;
				var cha = enc.ViewChallenge();
				var gang = smp.challenge != null && smp.challenge.gang != null;
				// The default sprite is chosen in priority order: spell, then a gang challenge
				// (blood if the subtitle mentions it), then a sample by mortality, source type and
				// substance, else the reagent sprite.
				if (smp.spell)
				{
					bmp = Game.Sprites.Spell;
				}
				else if (gang)
				{
					if (enc.subtitle.Contains("blood"))
					{
						bmp = Game.Sprites.Blood;
					}
					else
					{
						bmp = Game.Sprites.Sample;
					}
				}
				else if (smp.sample)
				{
					if (smp.mortal)
					{
						bmp = Game.Sprites.Blood;
					}
					else
					{
						if (smp.source.stype =="zombified") bmp = Game.Sprites.Brain;
						else if (smp.substance == "Blood") bmp = Game.Sprites.Blood;
						else if (smp.source.stype == "vermin") bmp = Game.Sprites.Brain;
						else bmp = Game.Sprites.Sample;
					}
				}

				// The flask's own bitmap, when not null, overrides the chosen sprite.
				bmp = smp.bmp.bitmap ?? bmp;

				if (!incog) TextLine(prefix+enc.subtitle.Capitalize(), Engine.FancyText.Font02B, 10);

				bpos = position;
				ImageLine(bmp);
				ppos = position;
				// Set once the left icon slot is used, so that later landscape icons go to the
				// right.
				var j = false;

				if (!incog)
				{
					if (smp.actor != null)
					{
						if (smp.mortal || (smp.actor.identified && smp.actor.humanoid))
						{
							DrawPortrait(smp.actor, false);
							j = true;
						}
					}

					if (smp.source != null)
					{
						var iw = smp.source.handle;
						// The source icon is suppressed when the challenge carries a threat
						// string.
						if (smp.challenge != null && smp.challenge.threat_string != null) iw = null;

						if (iw != null)
						{
							if (!smp.mortal || (smp.actor.identified && smp.actor.humanoid))
							{
								iw = smp.source.handle;
								DrawIconLand(iw.image, j, b => { GUI.Navigate(smp.source.handle); return true; });
							}
						}
						// If the source icon was drawn in the left slot, `j` becomes true and the
						// challenge icon moves to the right slot.
						if (iw == null || !j)
						{
							j |= iw != null;
							if (smp.challenge != null)
							{
								DrawIconLand(smp.challenge.image, j, b => { GUI.Navigate(smp.challenge); return true; });
							}
						}
					}
					else if (gang)
					{
						DrawIconLand(smp.challenge.image, j, b => { GUI.Navigate(smp.challenge); return true; });
					}


					if (smp.lab != null)
					{
						DrawLab(smp, g);
					}
				}
			}
			else if (act != null)
			{
				// The actor's picture is drawn right-aligned at 108 pixels high. The column to its
				// left holds up to two side images: 53 + 2 + 53 = 108, so two stacked images fill
				// the same height as one.
				var red = Game.Sprites.Error;
				bpos = position;
				var pos0 = position + 3;
				var num2 = ImageLineR(enc.image, 108);
				ppos = position;
				pos0 = position + 3;
				position += 6;
				// Width left of the picture: the inner width, minus 2, minus the picture's width
				// when fitted to 108 pixels high.
				var mmm = xwidth - xmargin * 2 - 2;
				mmm -= enc.image.FitWidthToHeight(108);
				var imh = 108;

				IEncounter imgc = act.img_super;
				IEncounter imgd = act.img_death;
				imgd = act.pic1 ?? imgd;
				// pic1 overrides the death image. pic0 takes the top slot if that slot is empty or
				// pic0 equals the death image; otherwise pic0 replaces the death image.
				if (act.pic0 != null) { if (imgc == null || act.pic0 == imgd) imgc = act.pic0; else imgd = act.pic0; }

				var ally = act.ally;
				var inst = Game.Tale.Instant == act;
				// When this actor is the tale's instant and the stage is "attacked", the challenge
				// image is drawn over the same row, the rest of the row is filled with the
				// background, the portrait is added, and the cursor is restored.
				var insatc = inst && Game.Tale.Stage == "attacked";
				if (insatc)
				{
					var cpos0 = position;
					position = bpos;
					ImageLineR(Game.Tale.Challenge.image, 108);
					position = bpos - 1;
					FillLine(bgrnd, width - num2 + 2, 110);
					
					DrawPortrait(act);
					position = cpos0;
				}
				if (inst && Game.Tale.About.parade_script != null)
				{
					imgc = Game.Tale.About.parade_script;
				}

				// With equipment, the side images are cleared while this ally is the viewed info,
				// or during an attack (which also counts as an ally), so the equipment is shown
				// instead.
				if (act.equipment.Any())
				{
					if (act.ally && GUI.ViewInfo == act)
					{
						imgc = imgd = null;
					}
					else if (insatc)
					{
						imgc = imgd = null;
						ally = true;
					}
				}

				if (imgd != null && imgd == imgc) imgd = null;
				if (imgc != null && imgd != null)
				{
					imh = 53;
				}

				var iy = bpos;
				if (imgc != null)
				{
					g.DrawImageFit(imgc.image, left, iy, mmm, imh);
					g.SurfaceRectangleFunc(b => { GUI.Navigate(imgc); return true; }, left, iy, mmm, imh);
					iy += imh + 2;
				}
				if (imgd != null)
				{
					g.DrawImageFit(imgd.image, left, iy, mmm, imh);
					g.SurfaceRectangleFunc(b => { GUI.Navigate(imgd); return true; }, left, iy, mmm, imh);
				}
				// Equipment fallback: an ally with two or more items shows item 1 at half height
				// above item 0; otherwise item 0 fills 108 pixels. A click opens the item's info.
				if (imgc == null && imgd == null)
				{
					if (act.equipment.Count > 1 && ally)
					{
						imh = 53;
						g.DrawImageFit(act.equipment[1].img, left, iy, mmm, imh);
						g.SurfaceRectangleFunc(b => { GUI.ViewInfo = act.equipment[1]; return true; }, left, iy, mmm, imh);
						iy += imh + 2;
					}
					if (act.equipment.Count > 0)
					{
						g.DrawImageFit(act.equipment[0].img, left, iy, mmm, imh);
						g.SurfaceRectangleFunc(b => { GUI.ViewInfo = act.equipment[0]; return true; }, left, iy, mmm, imh);
					}
				}

				if (!insatc)
				{
					if (act.blood.endless)
					{
						act.blood.Draw(g, xo + xwidth - num2 + 12, position - 96 - 16 + 25, 0.09f);
					}

					// A 30x34 trace tile in the top-right corner of the picture row.
					var ulx = right - 34;
					var uly = bpos + 4;
					g.FillRectangle(Drawing.SatBrush(Color.White), ulx + 0, uly + 0, 30, 34);
					g.DrawRectangle(Pens.Black, ulx, uly, 30, 34);
					g.DrawImage(act.trace.bitmap, ulx + 2, uly + 2, 26, 30);
				}

				// Returns to 3 pixels below the picture, dropping the 6-pixel advance made above.
				position = pos0;

			}
			else
			{
				var chal = enc.ViewChallenge();

				// A challenge without evidence shows one '+' per point of actor bonus, raised in
				// battle by a negative tale bonus. Bonus 2 with tale bonus -1 gives "+++". It is
				// drawn right-aligned back on the title line.
				if (chal != null && chal.evidence == null)
				{
					var st = "";
					var v = chal.actor == null ? 0 : chal.actor.bonus;
					if (isbattle && Game.Tale.Bonus < 0) v -= Game.Tale.Bonus;
					for (var ji = 0; ji < v; ji++)
					{
						st += "+";
					}
					position -= 18;
					TextLineR(st, Color.White, Color.LightGray, Engine.FancyText.Font0B, 15);
					position += 3;
				}

				if (!incog) TextLine(prefix + enc.subtitle.Capitalize(), Engine.FancyText.Font02B, 10);

				bpos = position;
				ImageLine(enc.image);

				// A solved plot portrait takes precedence over the script or scenario quest icons.
				if (!incog && chal != null && chal.plot != null && chal.plot.solved)
				{
					DrawPortrait(chal.plot, false);
				}
				else if (enc is Library.Script)
				{
					var sc = enc as Library.Script;
					if (sc.quest_image != null)
						DrawIconLand(sc.quest_image, true);
					else if (sc.actor != null) 
					{ 
						if (sc.actor.masked) { DrawPortrait(sc.actor.creature); }
						else DrawPortrait(sc.actor);
					}
					if (sc.avatar != null && sc.avatar_locked != null) DrawPortrait(sc.avatar);
				}
				else if (enc is Scenario)
				{
					var sc = enc as Scenario;
					if (sc.quest_image != null)
						DrawIconLand(sc.quest_image, true);
				}

				ppos = position;
				position += 3;
			}

			position += 3;
		}
		
		/// <summary>
		/// A 60x50 white-framed landscape tile at `bpos` + 5, at the right edge when `ral` is set;
		/// the image is inset 3 pixels to 54x44.
		/// </summary>
		public void DrawIconLand(Bitmap icon, bool ral=false, FClick fnc=null)
		{
			
			var bpos_x = ral ? right - 5 - 60: left + 5;
			var bpos_y = bpos + 5;
			g.FillRectangle(Drawing.SatBrush(Color.White), bpos_x + 0, bpos_y + 0, 60, 50);
			g.DrawImage(icon, bpos_x + 3, bpos_y + 3, 54, 44);
			g.DrawRectangle(Pens.Black, bpos_x, bpos_y, 60, 50);
			if (fnc != null) 
			{
				g.SurfaceRectangleFunc(fnc, bpos_x, bpos_y, 60, 50);
			}
		}
		/// <summary>
		/// The portrait-shaped counterpart: 50x60 with a 44x54 image.
		/// </summary>
		public void DrawIconPort(Bitmap icon, bool ral=false, FClick fnc=null)
		{
			
			var bpos_x = ral ? right - 5 - 50 : left + 5;
			var bpos_y = bpos + 5;
			g.FillRectangle(Drawing.SatBrush(Color.White), bpos_x + 0, bpos_y + 0, 50, 60);
			g.DrawImage(icon, bpos_x + 3, bpos_y + 3, 44, 54);
			g.DrawRectangle(Pens.Black, bpos_x, bpos_y, 50, 60);
			if (fnc != null) 
			{
				g.SurfaceRectangleFunc(fnc, bpos_x, bpos_y, 50, 60);
			}
		}

		/// <summary>
		/// Avatar portraits default to the left and open the character view; actor portraits
		/// default to the right and navigate to the actor.
		/// </summary>
		public void DrawPortrait(Avatar act, bool rght=false)
		{
			DrawIconPort(act.image, rght, b => { GUI.ViewChar = act; return true; });
		}
		public void DrawPortrait(Actor act, bool rght=true)
		{
			DrawIconPort(act.icon.bitmap, rght, b => { GUI.Navigate(act); return true; });
		}
		public void DrawPortrait(Creature act, bool rght=true)
		{
			DrawIconLand(act.image, rght);
		}
		public void DrawPortrait(TheatrePlot plot, bool rght=true)
		{
			// Nothing is drawn for the main ending or for a plot whose sheet has no icon bitmap.
			if (plot == MainStory.Ending) return;
			var sh = ((Element)plot).node as Sheet;
			if (sh != null && sh.icon.bitmap != null)
			DrawIconLand(sh.icon.bitmap, rght, b => { GUI.Navigate(plot); return true; });
		}

		public bool isbattle =>this == Game.GUI.Battle && Tale.IsBattle;

		/// <summary>
		/// Falls back to the challenge's actor, draws battle photos, writes the description and
		/// threat upward from `ppos`, then adds the identity facts below the cursor.
		/// </summary>
		public void DrawActor(IEncounter enc, bool incog=false)
		{
			var act = enc.ViewActor();
			string deskat = null;
			if (act == null)
			{
				var cha = enc.ViewChallenge();
				if (cha != null)
				{
					act = cha.actor;
					object perp = act ?? cha.leader ?? (object)Game.Tale.Target;
					if (isbattle && perp != null && cha.evidence == null)
					{
						var photo = Photo.Get(perp);
						if (photo != null)
						{
							// Draws up to three copies of the photo, each rotated 10 degrees, 14
							// pixels apart and ending at the right edge. With a quality of 3, the
							// first is at right-71 and the last at right-43.
							var rep = Math.Min(3, photo.quality);
							for (var ix = 0; ix < rep; ix++)
							{
								var gst = g.Save();
								var pox = right - 7 - 36 - 14 * (rep - ix - 1);
								g.RotateAround(pox, bpos + 5, 10f);
								photo.Draw(g, pox, bpos + 5, 36, 32, 4);
								g.Restore(gst);
							}
						}
					}
					deskat = cha.desc;
					// The description is hidden while the actor's creature is unscanned.
					if (!incog && act != null && act.creature != null && !act.creature.scanned) deskat = null;
				}
				else if (enc is Evidence)
				{
					deskat = enc.desc;
				}
				
			}
			if (enc is Flask) deskat = enc.desc ?? deskat;
			if (deskat != null)
			{
				var nnn = position;
				var mn = deskat.Capitalize().LineBreak(32);
				// Each wrapped line moves `ppos` up 10. With 2 lines, the text starts 20 pixels
				// higher and `ppos` ends 25 above its old value, leaving room for the threat line.
				ppos -= 10 * mn.Count;
				position = ppos;
				ppos -= 5;
				foreach (var line in mn)
				{
					TextLine(line.ToString(), Color.White, Color.FromArgb(200, 0, 0, 0), Engine.FancyText.Font02B, 10);
				}
				position = nnn;
			}
			string threat = null;
			var threaton = Color.White;
			// In battle the target's threat wins; otherwise the challenge's threat string is used
			// (" power" for flasks), or, for evidence, its spookiness level. A spookiness of 6
			// gives an orange "spooky".
			if (isbattle)
			{
				var targ = Game.Tale.Target;
				if (targ != null)
				{
					threaton = targ.threat_color;
					threat = targ.threat_string + " threat";
				}
			}

			if (enc.ViewChallenge() != null)
			{
				var cha = enc.ViewChallenge();
				if (!isbattle && cha.threat_string != null)
				{
					threaton = cha.threat_color;
					threat = cha.threat_string + (enc is Flask ? " power" : " threat");
				}
				else if (cha.evidence != null && enc is Challenge)
				{
					var spk = cha.evidence.spooky;
					if (spk > 7) { threat = "horrific"; threaton = Color.Red; }
					else if (spk > 5) { threat = "spooky"; threaton = Color.Orange; }
					else if (spk > 3) { threat = "disturbing"; threaton = Color.Cyan; }
					else if (spk > 1) { threat = "unsettling"; }
				}
			}		

			if (incog && enc is TheatrePlot)
			{
				// For an incognito plot, the cause of death replaces the threat unless it repeats
				// the title.
				threat = (enc as TheatrePlot).cause_of_death;
				if (threat == enc.title) threat = null;
			}
			if (threat != null)
			{
				threat = threat.Capitalize();
				// The threat line sits 12 above `ppos`; when a description exists, the +5 below
				// undoes the 5-pixel gap left under it.
				ppos -= 12;
				var pba = position;
				position = ppos;
				if (deskat != null) position += 5;
				TextLine(threat, threaton, Color.FromArgb(200, 0, 0, 0));
				position = pba;
			}
			// Incognito views stop after the overlay text.
			if (incog) return;
				position += 2;
			var ida = "";
			var idb = "";

			var mo = enc.MortalInfo();

			if (act != null)
			{
				var px = new List<Sentence>();
				if (act.identified && act.humanoid && !mo && !(enc is Flask))
				{
					DrawPortrait(act);
				}

				if (mo || act.identified)
				{
					// For a masked actor, a fact is shown only if the actor is identified or the
					// fact is not masked for this actor, and also only if the info is mortal or
					// the fact's mask flag is set.
					foreach (Sentence sentence in act.facts.Cast<Sentence>())
					{
						if (!act.masked || ((act.identified || !sentence.Masked(act)) && (mo || sentence.mask)))
						{
							px.Add(sentence);
						}
					}

				}
				else
				{
					// An unidentified actor shows facts only when non-humanoid or masked; a masked
					// one keeps only the facts masked for it.
					if (!act.humanoid || act.masked)
					{
						foreach (Sentence sentence in act.facts.Cast<Sentence>())
						{
							if (!act.masked || sentence.Masked(act))
							{
								px.Add(sentence);
							}
						}
					}
				}
				// Key facts go to the first, white-on-black block and the rest to the second.
				ida = World.Writeup(px.Where(f => f.key).ToList(), true, act) ?? "";
				idb = World.Writeup(px.Where(f => !f.key).ToList(), true, act) ?? "";

				if (!mo && act.identified && act.masked)
				{
					position -= 2;
					TextLine(act.prefix.Capitalize(), Color.White, Color.Black);
					position += 4;
				}
			}
			else if (enc is TheatrePlot)
			{
				var th = enc as TheatrePlot;
				var sh = ((Element)th).node as Sheet;
				if (sh != null)
				{
					ida = World.Writeup(sh.story.Where(f => f.key).ToList(), true, act) ?? "";
					idb = World.Writeup(sh.story.Where(f => !f.key).ToList(), true, act) ?? "";
				}
				if (th.solved && th.backstory != null && th.backstory.solved)
				{
					DrawPortrait(th.backstory);
				}
			}

			if (act != null)
			{
				if (mo || (act.identified && act.humanoid))
				{
					TextLine(act.prefix.Capitalize(), Color.White, Color.Black);
					TextLines(act.Roles);
					position += 5;
				}
			}

			if (ida.Length > 0 || idb.Length > 0)
			{
				// When only non-key text exists, it takes the white-on-black style.
				if (ida.Length == 0)
				{
					ida = idb;
					idb = "";
				}

				foreach (var line in ida.LineBreak(32))
				{
					TextLine(line.ToString(), Color.White, Color.Black, Engine.FancyText.Font02B, 10);
				}
				if (ida != "" && idb != "") position += 3;

				foreach (var line in idb.LineBreak(32))
				{
					TextLine(line.ToString(), Color.Black, Engine.FancyText.Font02B, 10);
				}
				position += 5;
			}

		}

		public void DrawMagnifier(IEncounter enc)
		{
			if (enc == null) return;
			var act = enc as Actor;
			if (act != null)
			{
				// The three magnifier targets sit 36 pixels apart: with `dely` 132, the y offsets
				// are 39, 75 and 111.
				var dely = 84 + 48;
				if (act.power_scan >= 0)
				{
					FClick cc = b => { magnifier = -1; return true; };
					var magnifierTicker = Drawing.SatBrush(Color.LightGray);
					Magnifier = magnifier;
					switch (magnifier)
					{
						case 0: GUI.DrawMagnifier(g, left + 4 + 13, dely - 108 + 15, act.fingerprint, magnifierTicker, cc, 40f); break;
						case 1: GUI.DrawMagnifier(g, left + 4 + 13, dely - 72 + 15, act.footprint, magnifierTicker, cc, 40f); break;
						case 2: GUI.DrawMagnifier(g, left + 4 + 13, dely - 36 + 15, act.cigbutt, magnifierTicker, cc, 40f); break;
					}
				}
			}
		}

		public void DrawVisual(Engine.Visual vis, float scl = 0.11f)
		{
			// Each visual occupies 20 pixels of the band.
			vis.Draw(g, left + offset + 10, position + 22, scl);
			offset += 20;
		}

		public void DrawSampleBand()
		{
			offset = 0;
			// Pulls both the cursor and `ppos` up 28 and paints a dark strip over the bottom of
			// the picture for the visuals.
			position -= 28;
			ppos -= 28;
			g.FillRectangle(Drawing.Brush(230, 0, 0, 0), left, position, width, 28);
		}

		public void EndLine()
		{
			if (offset != 0)
			{
				// Drops a full icon row only when something was placed on the current line.
				position += icony + iconh;
				offset = 0;
			}
		}

		public void DrawEvidence(IEncounter enc)
		{
			var cha = enc as Challenge;
			if (cha == null) return;
			var evid = cha.evidence;
			var samp = cha.samples;
			var qpos = position; 
			// Draws from `ppos`, then restores the cursor to 3 below its starting point.
			position = ppos;
			if (evid != null && evid.solved)
			{
				var rev = true;
				if (evid.reveal != null)
				{
					// The reveal portrait takes the right slot, which pushes the solve portrait to
					// the left.
					DrawPortrait(evid.reveal, true);
					rev = false;
				}
				if (evid.solve != null && evid.solve.solved)
				{
					DrawPortrait(evid.solve, rev);
				}
			}
			else if (evid != null)
			{
				int i = 0, h = 0;
				var tb = new List<Bitmap>();
				foreach (Evidence.Trace trace in evid.traces)
				{
					Bitmap bx = null;
					if (trace.tag == "fingerprint") bx = (trace.from as Actor).trace.bitmap;
					else if (trace.tag == "footprint") bx = (trace.from as Actor).trace.bitmap;
					else if (trace.tag == "cigarette butts") bx = (trace.from as Actor).trace.bitmap;
					// Tiles are de-duplicated by bitmap and laid in rows of five, 37 across and 33
					// down; the sixth tile lands at left + 4, `bpos` + 37.
					if (bx != null && !tb.Contains(bx)) { tb.Add(bx);
						var xq = left + 4 + h * 37;
						var yq = bpos + 4 + i * 33;
						g.FillRectangle(Drawing.SatBrush(Color.White), xq, yq, 30, 34);
						g.DrawRectangle(Pens.Black, xq, yq, 30, 34);
						g.DrawImage(bx, xq + 2, yq + 2, 26, 30);
						h++;
						if (h >= 5) { i ++;   h = 0; }
					}
				}
			}
			if (samp != null && samp.Any()) {
				DrawSampleBand();
				var flasks = samp.Where(sf => sf.sample).ToList();
				var reag = samp.Where(sf => !sf.sample).ToList();
				foreach (Flask flask in flasks)
				{
					DrawVisual(flask, 0.08f);
				}
				// Samples run from the left edge of the band, while reagents are right-aligned:
				// with 3 reagents, they start 60 pixels before the inner width.
				offset = xwidth-xmargin*2 - 20 * reag.Count;
				foreach (Flask flask in reag)
				{
					DrawVisual(flask, 0.08f);
				}
			}

			position = qpos+3;
			if (evid != null && evid.solved && evid.solve != null && evid.solve.solved)
			{
				var ttt = "";
				var u = new Grammar { no_titles = true };
				// Only known key sentences from the solved sheet are rendered, each capitalized
				// and ended with a period.
				foreach (IFact fact in evid.solve.factsheet.AllData)
				{
					if (fact.Known)
					{
						var sent = fact as Sentence;
						if (sent != null && sent.key)
						{
							ttt += sent.Render(u, true).Capitalize() + ". ";
						}
					}
				}
				if (ttt != "")
				{
					position += 3;
					foreach (string line in ttt.LineBreak(32))
					{
						TextLine(line, Color.White, Color.Black, Engine.FancyText.Font02B, 10);
					}
					position += 5;
				}
			}
		}
	}

	/// <summary>
	/// Draws the base sheet, then the location image when one is set.
	/// </summary>
	public class LocationScreen : VisualSheet
	{
		public Bitmap loc;
		public LocationScreen()
		{
			xwidth = 184;
			height = 2340;
			xmargin = 12;
			ymargin = 12;
		}
		public override void Draw(Graphics g)
		{
			base.Draw(g);
			if (loc != null)
			{
				ImageLine(loc);
			}
		}
	}

}
