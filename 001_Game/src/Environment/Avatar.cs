/*
 * Models one investigator: stats, health, gear, allies, a speech bubble and a busy countdown that
 * paces every action. Progress runs once per tick. It turns surplus xp into magic levels and
 * counts busy down, firing the queued script or speech at zero. In the field it then ends a
 * follow, closes an investigation through EndInvestigate, tries a random run-in, or advances the
 * tale, and re-arms busy. Health strings (curse, mental, wound) feed a chain of derived flags
 * (maimed, bound, offstage, available, gameover) that decide whether the avatar can act. Findings
 * gather in per-encounter log entries that Report turns into a CaseFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using Engine;
using Game;
using Drama;
using Adventure;
using Library;
using Environment;

namespace Environment
{	public class Avatar : PermanentElement
	{	public string desc, fullname, sname;
		public string traits;
		public string knack;
		/// <summary>
		/// The avatar counts as the player when index is 0; Init takes its own index argument and
		/// uses it only for placing the press card.
		/// </summary>
		public int index; public bool no_hoax = true;
		public string publish_hoax;
		public float speed, credbonus, hoaxbonus;
		public StringList idle;
		public bool female;
		public string gender{ get { return female? "woman":"man"; } }
		public Color color = Color.White, pen = Color.Black;
		public bool player{ get{ return index==0; }}
		public Leaflet presscard, leaflet;
		public Marker marker; 
		public int portrait; public Bitmap image;
		public int leafx, leafy; public float rot;
		/// <summary>
		/// Progress decrements busy each tick. At zero it runs busy_script, and only when at home
		/// does it say busy_speak and call World.Break; then all four busy_ fields are cleared.
		/// </summary>
		public int busy; public bool busy_break; public string busy_speak; public Delayed busy_script; public string busy_report;

		public string speaks; public int speaksto, message_delay;	// bubbles over the icon
		public string message; public DateTime message_when; public int message_to;
		/// <summary>
		/// Whole seconds elapsed since the last Speak call.
		/// </summary>
		public int message_duration{ get{ return (int)(DateTime.Now-message_when).TotalSeconds; } }
		/// <summary>
		/// The bubble shows from message_delay seconds to message_delay+message_to seconds after
		/// speaking; a 120-character line with no delay is visible for 0 to 12 seconds.
		/// </summary>
		public bool message_valid{ get{ return message!=null && message_duration>=message_delay && message_duration<=message_to+message_delay; } }
		/// <summary>
		/// Positive when this bubble was set, or is delayed, later than the other one's, in
		/// seconds, so bubbles can be ordered by when they appear.
		/// </summary>
		public int BeforeMessage( Avatar than ){ return (int)(message_when-than.message_when).TotalSeconds + (message_delay-than.message_delay); }
		public void Speak( string spk, bool log=false )
		{	log |= Stringer.Mode(ref spk,'@');
			// Display time is one second per ten characters but never under five: 30 characters
			// give 5 seconds, 200 give 20.
			message=spk; message_to=Math.Max(5,spk.Length/10); message_when=DateTime.Now; message_delay=0;
			if(log && this!=null) LogViewer.OnRecord( this, message_print );
		}
		public string message_print
		{	get { string set = message;
				// The player's text is returned unchanged; other avatars get a '*' line as
				// narration "Name text", and any other line as quoted speech "Name: "text"".
				if(!player) { if(Stringer.Mode(ref set,'*')) set = name+" "+set; else set = name+": \""+set+"\""; }
				return set;
			}
		}

		public int fight=5, will=5, stealth=5;
		/// <summary>
		/// Experience needed for the next level grows with magic: 500 at level 0, 1000 at level 1,
		/// 1500 at level 2.
		/// </summary>
		public int stress, horror, magic, xp; public int xp_limit{ get{ return (5+5*magic)*100; } }
		/// <summary>
		/// Items and money found during the current investigation; EndInvestigate clears them first
		/// and refills them.
		/// </summary>
		public bool stash; public int stash_money; public List<Equipment> stash_items = new List<Equipment>();
		public void Wounded()
		{	if(broken!=null) { Audio.Play("crunch"); return; }
			if(female) { Audio.PlayRnd("owf0,owf1"); return; }
			Audio.PlayRnd("owm0");
		}
		public void ClearStash(){ stash=false; stash_money=0; stash_items.Clear(); }
		public void Stash( Equipment eq )
		{	if(eq.rare && stash_items.Contains(eq)) return;
			stash_items.Add(eq);
			Equipment.Index.SetAdd(eq);
			// Non-consumable gear is kept if it is not already held and MayTake allows it;
			// everything else goes to World.Store.
			if(!eq.consumable && !Has(eq) && MayTake(eq)) equipment.Add(eq);
			else World.Store(eq);
			stash=true;
		}
		public void Stash( int cash )
		{	if(cash>0) { stash=true; World.Earn(cash); stash_money+=cash; }
		}
		
		public Location at; public Evidence investigate;
		public Actor follow;
		public List<LogEntry> log = new List<LogEntry>();
		public string action;
		public Dictionary<string,List<string>> contact = new Dictionary<string, List<string>>();
		/// <summary>
		/// Random starting wakefulness; GoHome marks the avatar sleepy once uptime passes 11*60.
		/// </summary>
		public int uptime = Rand.Rnd(0,120);
		public List<Actor> allies = new List<Actor>();
		public List<Evidence> evidence = new List<Evidence>();
		public List<Equipment> equipment = new List<Equipment>();
		public List<Photo> photos = new List<Photo>();
		internal Flask lab_result;
		public int case_horror;
		public int case_victory;
		internal CaseFile storyfile;
		public bool sleepy;
		public Commands.Option command;
		
		public Supernatural cursed;
		public string curse;
		public string wound, mental, phobia;
		public Library.Challenge.Spell boost, ability, spell, xspell;
		string _affliction;
		public string affliction{ get{ return _affliction; } 
							// Setting a non-null affliction moves every carried item it disables
							// to World.Store. ToList takes a snapshot so removal inside the loop
							// is allowed. Clearing it does not bring those items back.
							set { _affliction=value;
								if(affliction!=null) foreach(var eq in equipment.Where(eq=>eq.DisabledBy(affliction)).ToList())
									{ World.Store(eq); equipment.Remove(eq); }
							}
		}

		/// <summary>
		/// First non-null of curse, turn-missing wound, wound and mental: a "fatigued" wound comes
		/// through miss_turn, a "broken" one through wound.
		/// </summary>
		public string healable{ get{ return curse??miss_turn??wound??mental; } }
		/// <summary>
		/// Alive actors whose healings list contains the current healable condition.
		/// </summary>
		public IList<Actor> healers{ get{ return World.Alive.Where(a=>a.healings.Contains(healable)).ToList(); } }
		/// <summary>
		/// Moves horror down one band per call (above 70 to 51, above 50 to 26, above 25 to 11,
		/// above 10 to 0), so 72 needs three calls to reach 11. Above 85 nothing changes and false
		/// is returned; 10 or less is left as is.
		/// </summary>
		public bool CalmDown()
		{	if(horror>85) return false;
			if(horror>70) { horror=51; return true; }
			if(horror>50) { horror=26; return true; }
			if(horror>25) { horror=11; return true; }
			if(horror>10) { horror=0; return true; }
			return true;
		}
		public bool can_consume{ get { return Equipment.Index.Any(e=>e.consumable && e.Treats(this)); } } // used in gui

		/// <summary>
		/// The same 25 threshold decides whether EndHospital and WakeUp reset horror to zero.
		/// </summary>
		public bool undisturbed{ get{ return horror<=25; } }	// for sleep
		public bool untouched{ get{ return wound==null && curse==null && mental==null; } }
		public string wounded{ get{ return wound=="broken"? "critically injured":wound; } }	// for status check

	// detailed health status
		public string miss_turn{
			// Wounds in this list only cost turns; EndTurn clears them and announces the recovery.
			get{ return wound.IsContainedIn("arrested,lost,lost in space,depressed,fatigued,posessed,comatose,crazy,horrified,catatonic",',')? wound : null; } }
		public string eliminated{
			get{ return wound.IsContainedIn("devoured,obliterated,disintegrated,evaporated,liquified,lost in abyss",',')? wound : null; } }
		public string broken{
			// Any wound other than "injured" counts as broken, and a null wound gives null.
			// hospital also requires being home, uncursed, and a positive first-aid cost.
			get{ return wound=="injured"? null :wound; } }	public bool hospital{ get{ return inoffice && curse==null && Tale.cost_firstaid(this)>0; } }
		public bool therapy{ get{ return inoffice && curse==null && broken==null && Tale.cost_therapy(this)>0; } }
		public bool treatable{ get{ return hospital || therapy; } }

		/// <summary>
		/// An "injured" wound alone does not maim, so it does not bind the avatar.
		/// </summary>
		public string maimed{ get{ return curse ?? mental ?? broken; } } // all which bound
		/// <summary>
		/// At home means no location and no busy time left, so an avatar travelling home is not yet
		/// in office.
		/// </summary>
		public bool inoffice{ get{ return at==null && busy==0; } }
		public bool bound{ get{ return maimed!=null || story_locked!=null; } }
		public bool offstage{ get{ return sleepy || bound; } }
		/// <summary>
		/// Home but unable to act, whether from a curse, a mental state, a broken wound or a story
		/// lock.
		/// </summary>
		public bool gameover{ get{ return inoffice && bound; } }
		public bool available{ get{ return inoffice && !offstage; } }

		
		/// <summary>
		/// No enemy is reported while the battle view is hidden, which disables per-enemy spell
		/// checks.
		/// </summary>
		public Enemy c_enemy{get{ return Game.GUI.Battle.hide? null:Tale.Target; }}
		public Library.Challenge c_enemy_cha{ get{ return c_enemy==null?null:c_enemy.challenge; } }
		/// <summary>
		/// Perception spells count twice and wits once on top of detect gear.
		/// </summary>
		public int detection{ get{ return EquipStat("detect")+SpellStat("perception")*2+SpellStat("wits"); } }
		/// <summary>
		/// A spell is dropped when the current enemy's challenge rejects it; with no enemy every
		/// non-null spell passes.
		/// </summary>
		Library.Challenge.Spell validate_spell(Library.Challenge.Spell test)
		{	if(test==null) return null;
			if(c_enemy_cha!=null && !c_enemy_cha.ValidSpell(test)) return null;
			return test;
		}
		public Dictionary<string,int> valid_perks
		{	get { var set = new Dictionary<string,int>(valid_spells);
				foreach(Equipment e in all_equipment) foreach(string p in e.perks) set.Gain(p,1);
				return set;
			}
		}
		public Dictionary<string,int> valid_spells
		{	get { var set = new Dictionary<string,int>(); 
				if(validate_spell(boost)!=null) set.Gain(boost.cancels,boost.power);
				if(validate_spell(ability)!=null) set.Gain(ability.cancels,ability.power);
				if(validate_spell(spell)!=null) set.Gain(spell.cancels,spell.power);
				if(validate_spell(xspell)!=null) set.Gain(xspell.cancels,xspell.power);
				return set;
			}
		}
		public Library.Challenge.Spell valid_spell{ get{ return validate_spell(spell); } }
		public Library.Challenge.Spell valid_xspell{ get{ return validate_spell(xspell); } }
		/// <summary>
		/// Own magic applies only when no valid spell is cast; otherwise 1 if allies can still
		/// drink (no valid xspell), else 0. Example: magic 3 and no spell gives 3.
		/// </summary>
		public int spell_power{ get{ return may_drink? magic : !may_xdrink? 0 : 1; } }
		public bool may_drink{ get{ return valid_spell==null && magic>0; } }
		public bool may_xdrink{ get{ return allies.Any() && valid_xspell==null; } }

		public Mystery about{ get{ return at==null? null : at.marker; } }
		

	// equipment load has several layers: static as compulsion and weapon/utility held, and picks dynamics
		public Equipment using_utility{ get{ return utility; } }
		/// <summary>
		/// A compulsion item overrides the held weapon.
		/// </summary>
		public Equipment using_weapon{ get{ return Equipment.Compulsion(this)??weapon; } }
		/// <summary>
		/// Order is weapon, utility, then carried items.
		/// </summary>
		public List<Equipment> inventory{ get{ var set=new List<Equipment>();
			if(using_weapon!=null) set.Add(using_weapon); if(using_utility!=null) set.Add(using_utility);
			set.AddRange(equipment); return set; } }
		/// <summary>
		/// Own inventory plus every ally's carried gear, kept only if useful and valid against the
		/// current target, when there is one.
		/// </summary>
		public List<Equipment> all_equipment{ get{ return all_equipment_all.Where(e=>e.useful && (Tale.Target==null || e.ValidEnemy(Tale.Target))).ToList(); } }		
		public List<Equipment> all_inventory{ get{ return equipment.Where(e=>e.useful && (Tale.Target==null || e.ValidEnemy(Tale.Target))).ToList(); } }
		public List<Equipment> all_equipment_all{ get{ var set = new List<Equipment>(inventory);
			foreach(Actor a in allies) set.AddRange(a.equipment);
			return set; } }
		/// <summary>
		/// Also dismisses allies and clears boost, spell and xspell; ability is kept.
		/// </summary>
		public void DropAll( Enemy tgt=null ) { DropEquipment(tgt); allies.Clear(); spell=null; xspell=null; boost=null; }
		/// <summary>
		/// With a target, only items invalid against it go to World.Store; the carried list is
		/// emptied either way.
		/// </summary>
		public void DropEquipment( Enemy tgt=null ) { foreach(Equipment e in equipment) if(tgt==null || !e.ValidEnemy(tgt)) World.Store(e); equipment.Clear(); }
		/// <summary>
		/// Adds the owner's possessive for held weapon or utility, or when forced.
		/// </summary>
		public string NameEquipment( Equipment e, bool force=false ){ return (e==using_weapon || e==using_utility) || force? name+"'s "+e.name.Capitalize() : e.name.Capitalize(); }
		/// <summary>
		/// The first call fills the weapon slot and later calls overwrite utility. First throws if
		/// no equipment has that name.
		/// </summary>
		public void Equip(string nam, string upg=null)
		{	var equip = Equipment.Index.First( e=>(e.name==nam) );
			if(weapon==null) { weapon=equip; weapon_upg=upg; } else { utility=equip; utility_upg=upg; }
		}
		public string weapon_upg, utility_upg;
		public Equipment weapon, utility;
		public bool Has( Equipment e ){ return inventory.Contains(e); }
		/// <summary>
		/// More than three carried items blocks non-consumables in MayTake.
		/// </summary>
		public bool encumbered{ get{ return equipment.Count>3; } }
		/// <summary>
		/// Consumables ignore the load limit. At most two carried weapons are allowed; held weapon
		/// and utility slots are not counted.
		/// </summary>
		public bool MayTake( Equipment e )
		{	if(!e.consumable && encumbered) return false;
			if(e.DisabledBy(this)) return false;
			if(e.weapon) return equipment.Count(t=>t.weapon)<2;	// only 2 weapons
			return true;
		}
		/// <summary>
		/// Sums the power of ability, spell and xspell that cancel s. boost is excluded and enemy
		/// validity is not checked.
		/// </summary>
		public int SpellStat( string s )
		{	int set = 0;
			if(ability!=null && ability.cancels==s) set+=ability.power;
			if(spell!=null && spell.cancels==s) set+=spell.power;
			if(xspell!=null && xspell.cancels==s) set+=xspell.power;
			return set;
		}
		/// <summary>
		/// Spell power plus how many times s appears as a perk across all usable gear.
		/// </summary>
		public int Perk( string s ){ var set=SpellStat(s); if(all_equipment.Any()) set+=all_equipment.Sum(eqp=>eqp.perks.Count(p=>p==s)); return set; }
		public int EquipStat( string s, Enemy enemy=null )
		{	int set = 0;
			// With an enemy given, only items favouring that enemy contribute.
			foreach(Equipment e in all_equipment) if(enemy==null || e.FavoriteEnemy(enemy)) set+= e.stats.Get(s);
			// Perception spells add to analysis and unlock spells to burglary, each at double
			// weight.
			if(s=="analysis") set+=SpellStat("perception")*2;
			if(s=="burglary") set+=SpellStat("unlock")*2;
			return set;
		}
		public bool MayEngage( Library.Challenge ch )
		{	return NotEngage(ch)==null; }
		/// <summary>
		/// Returns the refusal line, or null when allowed. Evidence challenges are always allowed;
		/// otherwise the checks run in order: any wound, phobia matching the creature type, horror
		/// above 70.
		/// </summary>
		public string NotEngage( Library.Challenge ch )
		{	if(ch.evidence!=null) return null;
			if(wound!=null) return "Not with that injury, for sure!";
			if(ch.super!=null && ch.super.tmpl.type==phobia) return "Against that? Not in a million years!!";
			if(horror>70) return "No way my hands are still shaking...";
			return null;
		}
		public int SampleTubes(bool battle=true)
		{	int set = EquipStat("sample");
			if(battle) set += EquipStat("sample battle");
			// Random between 1 and twice the stat, capped by both 5 and the stat: a stat of 3
			// rolls Rnd(1,6) but yields at most 3.
			return set>0? Math.Min(Math.Min(5,set),Rand.Rnd(1,set*2)) : 0;
		}
		public static int Roll( int dice, int succ=5  )
		{	int set = 0;
			// Counts dice whose Rand.Rnd(1,6) roll reaches succ.
			for(int i=0; i<dice; i++) if( Rand.Rnd(1,6)>=succ ) set++;
			return set;
		}
		
		public void DrawPresscard( Graphics g, int fac=4, int xoff=0 )
		{	if(available) { presscard.DrawPinned(g,leafx+xoff,leafy,rot,false,fac); Drawing.DrawPin(g,leafx+xoff,leafy,color); }
		}
		/// <summary>
		/// done and ac are not used; the story card is drawn 40 pixels left of the press card.
		/// </summary>
		public void DrawStory( Graphics g, bool done, bool ac, int fac=3 )
		{	if(storyfile!=null) DrawStory(g,leafx-40,leafy,fac);
		}
		public void DrawStory( Graphics g, int leafx, int leafy, int fac=3 )
		{	if(storyfile!=null) { Mystery m = storyfile.about;
				bool vertical = m.leaflet.style==LeafletStyle.Folded;
				m.leaflet.clickable = storyfile;
				m.leaflet.DrawPinned(g,leafx,leafy,rot+(vertical?90:0),vertical,fac); Drawing.DrawPin(g,leafx,leafy,color);
				m.leaflet.clickable = m;
			}
		}

		
		/// <summary>
		/// Reads portrait, color and fullname, so those must be set before calling. index only
		/// staggers the card rows 40 pixels apart.
		/// </summary>
		public void Init( int index )
		{	leaflet = new Leaflet{ c0=Color.White, w=30, h=40, clickable=this,
				back = delegate(Leaflet l, Graphics g, int v) { var gs=g.Save(); g.ScaleTransform(2,2); Sprites.Heroes.Blit(g,portrait,10,14); g.Restore(gs); }
			};  
			// A standalone copy of the portrait, one sprite tile in size.
			image = new Bitmap(Sprites.Heroes.tx,Sprites.Heroes.ty);
			using( Graphics g=Graphics.FromImage(image) ) Sprites.Heroes.Blit(g,portrait,0,0);

			marker = new Marker(leaflet); marker.x=Rand.Rnd(0,215); marker.y=Rand.Rnd(15,240); marker.defcolor=color;

			presscard = new Leaflet { margin=5 };
			presscard.w+=5; presscard.h+=5;
			presscard.c0=Rand.Rnd(Leaflet.ColPaper); presscard.clickable=this;
			FancyText tt = new FancyText { h=5 }; 
			var tl = tt.AddLine("PRESS",40); tl.font=FancyText.Font2; tl.bg=Color.FromArgb(140,140,140); tl.fg=Color.White; tl.align=FancyText.FormatC;
			var ts = tt.AddLine(fullname,20); ts.font=FancyText.Font1; ts.align=FancyText.FormatR; 
			presscard.text = tt;
			leafx=60+Rand.Rnd(0,20); leafy=index*40+Rand.Rnd(0,5); rot = Rand.Rnd(-7,7);
			presscard.data = this;
			presscard.back = delegate(Leaflet ff, Graphics g, int r) {
				// Temporarily changes the shared sprite sheet's tile height to 100 for this blit
				// and sets it to 127 afterwards, so other drawing depends on 127 being the normal
				// value.
				Avatar ava = ff.data as Avatar; Sprites.Heroes.ty=100; Sprites.Heroes.Blit(g,ava.portrait,160,70); Sprites.Heroes.ty=127; };
		}
		/// <summary>
		/// Flattery gets thanks. Otherwise a generic reply is given when names are off or
		/// Rand.Chance(1) hits; else the reply names the other avatar and clears name, so the
		/// caller's next reply will not use the name.
		/// </summary>
		public string IdleReact( string i, Avatar to, ref bool name )
		{	if(i=="flatter") return Sentence.Parse("[$Thanks|Thank you|How nice of you to say that|How nice of you to notice], *!",to.name);
			if(!name || Rand.Chance(1)) { return Sentence.Parse("[$Sure I'll tag along|Yeah I'm coming|Wait for me|Here I am|Sure I'll be right along]!"); }
			string nm=to.name; name=false; return Sentence.Parse("[$Sure *, I'll tag along|Yeah I'm coming, *|Wait for me, *|Here I am, *|Sure *, I'll be right along]!",nm);
		}
		/// <summary>
		/// Break activities set a busy time and a report; "flatter" needs oth and sets no busy
		/// time; unknown keys give "".
		/// </summary>
		public string Idle( string i, Avatar oth = null )
		{	string set="";
			switch(i)
			{	case "cig": set=Sentence.Parse("[$I am going|Going] [$out for|for] a [$fag|cigarette|smoke]."); busy=Rand.Rnd(5,10); busy_report="taking a break"; break;
				case "coffee": set=Sentence.Parse("[$I am going|Going] [$out for|for] a [$coffee|cup of coffee|cup of hot smoking coffee]."); busy=Rand.Rnd(15,25); busy_report="taking a break"; break;
				case "walk": if(Rand.Chance(1)) set=Sentence.Parse("[$I am going|Going] [$out for|for] a [$walk|short walk|brief walk]."); else set=Sentence.Parse("[$I am going|Going] out to [$stretch my legs|clear my head]."); busy=Rand.Rnd(15,45); busy_report="taking a break"; break;
				case "bite": set=Sentence.Parse("[$I am going|Going] out [$to grab a bite|to get something to eat|for lunch]."); busy=Rand.Rnd(20,30); busy_report="taking a break"; break;
				case "flatter": set=Sentence.Parse("You[$ look stunning| look absolutely smashing|r hair is delightful][$ today, |, ]*!",oth.name); break;
			}
			return set;
		}

		/// <summary>
		/// inv is ignored; the result comes from the followed actor and the current action.
		/// </summary>
		public string Investigate( Actor inv=null )	// returns result text if success
		{	return Game.World.Investigate( follow, action );
		}
		public string RevealRemains( Actor actor, string a="Investigating the remains, ", string b=" established that " )
		{	var tts = actor.facts.OfType<Sentence>().Where( i=>!i.Known && !i.Blocking && i.key ).ToList();
			if(!tts.Any()) tts = actor.facts.OfType<Sentence>().Where( i=>!i.Known && !i.Blocking ).ToList();
			if(!tts.Any()) tts = actor.facts.OfType<Sentence>().Where( i=>!i.Known ).ToList();
			Sentence tta = tts.Rnd();
			if(tta!=null)
			{	var str = a + sname + b + Game.World.Reveal(tta,tts) + " ";
					Tale.Story("#"+str);
					return str;
			}
			return null;
		}
		/// <summary>
		/// Needs at to be set, since about.super is read; report is always returned empty.
		/// </summary>
		public string Conclude( bool iv=false )
		{	string report = "";
			Supernatural cha = about.super;
			if(cha != null)
			{	Actor act = cha.actor;
				switch(cha.stype)
				{	case "zombified": { about.Reveal(act,"zombified"); RevealRemains(act); return report; }
					case "spawn": { about.Reveal(act,cha.tmpl.type); RevealRemains(act); return report; }
					// Sorcerers are arrested and taken out of the active and alive lists.
					case "sorcerer": { about.Reveal(act,cha.tmpl.type); RevealRemains(act); act.death=new Death("arrested"); World.Active.Remove(act); World.Alive.Remove(act); return report; } // not quite a death
					// A phantom may trigger a storm 15 to 30 ticks later when Rnd(0,10) falls
					// below its power; a spent recording device also yields a recording.
					case "phantom":
					{	about.Reveal(act,"phantom"); RevealRemains(act,"The phantom told "," that ");
						if(Spend("recording")>0) CreateRecording(act.name,act);
						if(Rand.Rnd(0,10)<act.power) {
							World.Delay(Rand.Rnd(15,30),"storm",act);
							return report;
						}
					} break;
					// Humanoids get a banished death, and every creature of this kind leaves the
					// active and alive lists.
					default:
					{	if(act.humanoid)
						{	if(!act.identified) about.Reveal(act,cha.tmpl.type);
							act.death=new Death("banished");
						}
						World.Active.Remove(act); World.Alive.Remove(act);
						RevealRemains(act);
					}
					break;
				}
			}
			return report;
		}
		void CreateRecording( string name, Actor actor=null ) // for ghosts and magicians!
		{	var tts = Game.Episode.Keys.Where( i=>actor==null || !i.IsAbout(actor) ).Rnd(); if(tts==null) tts = Game.Episode.AllKeys.Where( i=>actor==null || !i.IsAbout(actor) ).Rnd();
			if(tts!=null)
			{	var evi = new Forensic("recording",name); evi.hidden=tts.ToString(); evi.fact=tts;
				World.Delay(10,"recording_made",this,evi,name);
			}
		}
		/// <summary>
		/// During a blackout or while snoozing the recording is re-queued, after 10 ticks when
		/// snoozing and after 2 otherwise, until it can be shown.
		/// </summary>
		public void RecordingMade( string nam, Forensic evi )
		{	if(!RoomBase.blackout && !Player.snoozing) { World.Message( sname+" made a phantom recording of "+nam+".", true );
				Forensic.Index.Add(evi);
				World.fasttime=false;
				evi.Analyze();
			}
			else World.Delay( Player.snoozing? 10:2,"recording_made",this,evi,nam );
		}
		void EndInvestigate()
		{	ClearStash();

			// Analysis gear counts twice. Fear difficulty: spooky 4, horror gear 2 and resolve 1
			// give 12-2-2=8, so horror later rises by Rnd(4,8).
			int difa = EquipStat("analysis")+EquipStat("analysis");
			int atmo = investigate.spooky;
			int diff = atmo*3-EquipStat("horror")-SpellStat("resolve")*2;
			case_horror+=atmo*3;
			IEncounter en = investigate; int smp =0;
			// When the location has a challenge it becomes the logged encounter; it is sampled
			// with non-battle tubes, its creature is unblocked, and existing samples count toward
			// the cap of 8.
			if(about.challenge!=null) { en = about.challenge; Log(about.challenge,"investigated");
				about.challenge.Sample(SampleTubes(false),about.super);
				if(about.super!=null && about.super.actor!=null) about.super.actor.blocking=false;
				smp=about.challenge.samples.Count; GUI.Focus(about.challenge); GUI.Wipe(about.challenge); }
			else { Log(investigate,"investigated"); GUI.Focus(investigate); GUI.Wipe(investigate); }
			if(investigate.site) Game.Episode.Places.Add(investigate); else Game.Episode.Items.Add(investigate);
			// Raises the episode's tension at this location by three times the spookiness.
			Game.Episode.Gain(at, investigate.spooky*3);
			if(investigate.phenomenon && about.super!=null) { StoryLog(en, sname+" investigated the "+investigate.desc+"."+"#");
				// Scanning gear marks the creature scanned and prints its threat level.
				if(EquipStat("scanning")>0) { string lev = about.super.handle.NewEnemy().threat_string;
					about.super.scanned=true; about.super.actor.blocking=false;
					Tale.Print(sname+"'s scanning revealed the power level was "+lev+".","stealth");
					StoryLog(en,sname+"'s scanning revealed the power level was "+lev+". ");
				}
				if(about.known==null) { Tale.Print("The "+about.at.name+" is infested by "+about.super.name+".", about.super.style??"monster");
					StoryLog(en,"The "+about.at.name+" is infested by "+about.super.name+". "); about.known = about.super.name;
				}
			}
			int lucky = EquipStat("burglary");
			Spend("sample");
			// Reward fills ipn with candidate items and sets reward_cash, which is then reused as
			// the number of new sample flasks.
			var ipn = new List<Equipment>(); int reward_cash=0; investigate.Reward(about.at, ipn, out reward_cash);
			horror += Rand.Rnd(diff/2,diff);
			// Caps flasks by half a random analysis roll and by 8 minus existing samples: with 5
			// samples at most 3 more.
			reward_cash = Math.Min(reward_cash, Rand.Rnd(0,difa)/2);
			reward_cash = Math.Min(reward_cash, 8-smp); // max 8
			smp += reward_cash;
			if(about.challenge!=null) { for(int i=0; i<reward_cash; i++) { Flask flask = new Flask(); about.challenge.samples.Add(flask); Apothecary.Add(flask); } }
			int found_item = 0; 
			// Item rolls use an analysis floor of 3. Up to three items can be found, but only one
			// without burglary gear.
			difa = Math.Max(difa,3);
			if(Rand.Rnd(lucky,difa+lucky)+Episode.DifBurglary > Rand.Rnd(0,diff/2)) found_item++;
			if(Rand.Rnd(0,difa+lucky)+Episode.DifBurglary > Rand.Rnd(0,diff/2)) found_item++;
			if(Rand.Rnd(0,lucky)+Episode.DifBurglary > Rand.Rnd(0,diff/2)) found_item++;
			if(lucky==0) found_item = Math.Min(1,found_item);
			int rmon = found_item + Rand.Rnd(0,difa) + Rand.Rnd(0,lucky)+Episode.DifBurglary;
			int pop_item=0;
			ipn.RemoveAll(t=>t==null);
			while(found_item>0 && ipn.Any()) { found_item--; pop_item++; Equipment item = ipn.Rnd(); ipn.Remove(item); Stash(item); stash=true; }
			if(investigate.is_treasure!=null) Stash(Equipment.Artefact(investigate.is_treasure));
			if(stash_items.Any(tri=>tri.rare)) Audio.Play("chest");
			// Money is found only in places marked interior, multiplied by 5 to 10, and replaces
			// stash_money rather than adding to it.
			if(investigate.place!=null && investigate.place.DetailBool("interior")) { rmon *= Rand.Rnd(5,10); if(rmon>0) { 
				stash_money = rmon; stash|=rmon>0; World.Earn(rmon); if(rmon>=50) Audio.Play("cash"); else if(rmon>0) Audio.Play("coin"); } }
			// Burglary gear is used up once more than one item was taken.
			if(pop_item>1) Spend("burglary"); string rr = null;
			investigate.Reveal(true);
			investigate.solved=true;
			if(investigate.solve!=null)
			{	string story_entry = "Investigating the "+investigate.name+" ";
				// The unsolved plot is preferred. A solved one is confirmed and logged; otherwise
				// Solve(false) reveals part of it.
				TheatrePlot solve = investigate.solve.unsolved ?? investigate.solve;
				if(solve.solved)
				{	rr = solve.Solve();
					if(rr!=null) { StoryLog(en, story_entry+"confirmed that "+rr); PrintLog(en, story_entry + "confirmed that " + rr); }
				}
				else
				{	if(Rand.Rnd(0,4)>=0) rr = solve.Solve(false); else rr=solve.Clue();
					if(rr!=null) { StoryLog(en, story_entry+"revealed that "+rr); PrintLog(en, story_entry + "revealed that " + rr, "info"); }
				}
			}
			// Report turns the newest unwritten story entry into a case file before a possible
			// recording is made.
			Report();
			if(EquipStat("recording")>0 && Rand.Chance(7) ) { Spend("recording"); CreateRecording(investigate.name); }
		}
		
		bool RunInto()
		{	var at_en = at.marker.runinto.Rnd();
			if(at_en==null && at.marker.super==null) at.marker.super=Mystery.Pop(at.marker.runinto);
			if(at_en==null && at.marker.super!=null) at_en = at.marker.runinto.Where(at.marker.super.Haunts).Rnd();
			if(at_en!=null)
			{	if(!at.gang_cleared)
				{	int dif = Scenario.Stat("run into",200);
					dif -= Game.Episode.Level*Scenario.Stat("run into level");
					int pow = Scenario.Stat("run into power",5);
					TypeElement gang = at.RunIntoGang( (int)(dif-at_en.power*pow) );
					if(gang!=null) { at.PopGang(gang); return true; }
				}
				bool talk = true; string what = null;
				// With difficulty on, an ally may pose a matching puzzle instead of talking.
				if(what==null && Game.World.Difficulty>0 && at_en.ally && Rand.Chance(4))
				{	World.TripletBegin();
					if(World.Triplet!=null) { what = World.TripletGuess is Evidence? "I have a lead, can you help me? Which crime scene photo matches the crime?":
						"I'm on a trail, can you help me? Which sample belongs to the creature?"; World.TripletActor=at_en; }
				}
				// An interview is tried first; failing that, a plain investigation, which is not
				// treated as talk.
				if(what==null) what = Game.World.Investigate(at_en,"interview");
				if(what!=null) { what = "\""+what+"\""; talk=false; Episode.Interviewed.Add(at_en); }
				if(what==null) what = Game.World.Investigate(at_en);
				if(what!=null) { GUI.Wipe(at_en);
					if(EquipStat("scanning")>0) at_en.power_scan=at_en.power;
					if(at_en.missing) { at_en.missing=false; at_en.public_role.SetAdd("officially missing!"); }
					string reason = at.name;
					if(at==at_en.workplace) reason+=" regular"; else reason = "seen at the "+reason;
					at_en.public_role.SetAdd(reason); 
					// The met actor is blocked for 60 to 179 ticks when Rnd(1,2) can return 1 or
					// 2.
					at_en.blocked = 60*Rand.Rnd(1,2)+Rand.Rnd(0,59); 
					Tale.ReactTo(at_en,World.Triplet==null?"follow":"triplet");
					at_en.Reveal(); if(World.Triplet!=null) GUI.PrintHistory(at_en, what, "puzzle");
					else if(!talk) { Log(at_en,"interviewed"); StoryLog(at_en, at_en.name+" claimed that "+what); PrintLog(at_en, what, "info"); CloseLog(at_en); }
					at_en.follow_stage=0; at.gang_cleared=false; 
					Tale.SaveSignal=true;
					return true;
				}
			}
			return false;
		}
		public string last_idle;
		public int idle_to;
		public void Progress(  )
		{	uptime++;
			if(World.blocking) return;
			// Levels up while xp covers the limit: magic 0 with 1200 xp becomes magic 1 with 700
			// xp, then stops at the 1000 limit.
			if(maimed==null) { int was = magic; while(xp>=xp_limit) { xp-=xp_limit; magic++; }
				if(was!=magic) Speak("*has become a level "+magic+" enchanter.",true);
			}
			if(busy>0) {
				busy--;
				// Speed spells shorten busy time only in the field.
				if(at!=null) busy-=Rand.Rnd(0,SpellStat("speed"));
				if(busy<=0) { busy=0;
					if(busy_script!=null) busy_script.Execute(); if(at==null && busy_speak!=null) Speak(busy_speak); if(at==null && busy_break) World.Break();
					busy_break=false; busy_script=null; busy_speak=null; busy_report=null;
				}
				return; }
			if(maimed==null && at!=null)
			{	Tale.Player=this; Library.Challenge cha = Tale.Challenge;
				// An active challenge ends following and drops an investigation of other evidence.
				if(cha!=null) { follow=null; if(investigate!=null && cha.evidence!=investigate) investigate=null; }
				if(follow!=null) Tale.EndFollow();
 				else if(investigate!=null) { Tale.EndInvestigation(); EndInvestigate(); }
				else if(Tale.Challenge==null && Rand.Chance(1)) { if(!RunInto()) Tale.Progress(); }
				else Tale.Progress();
				// Each field action keeps the avatar busy for 30 to 50 ticks.
				busy=Rand.Rnd(30,50);
			}
		}
		/// <summary>
		/// Checks allies' gear too, but removes only from the avatar's own list.
		/// </summary>
		public bool Spend( Equipment eqp ){ if(all_equipment.Contains(eqp)) { equipment.Remove(eqp); return true; } return false; }
		/// <summary>
		/// Returns the stat summed over all usable gear, allies' included, but removes only the
		/// avatar's own useful items with that stat.
		/// </summary>
		public int Spend( string stat ){ int sum = all_equipment.Sum( e=>e.stats.Get(stat) ); equipment.RemoveAll( e=>e.useful && e.stats.Get(stat)>0 ); return sum; }
		public int SleepTime(){ return Rand.Rnd(360,480); }
		/// <summary>
		/// Sleeps 360 to 480 ticks; on waking the wake_up script runs and "Good morning!" is
		/// spoken.
		/// </summary>
		public void Sleep(){ busy_speak="Good morning!"; busy_break=true; busy_report="asleep at home"; busy=SleepTime();
			busy_script=new Delayed("wake_up",this);
		}
		public void GoHome( string msg=null )
		{	DropAll();
			if(at!=null)
			{	at.last_who=this;
				// A finished, creature-free location is hidden and the next location is announced.
				if(about.super==null && about.stage>=0 && about.challenge==null && about.done)
				{	Game.World.HideLocation(at); Location now = Game.World.NextLocation();
					if(now!=at) { string msgw = "All quiet in the "+at.name+". ";
						if(now!=null) msgw = msgw+"But I hear something's going on in the "+now.name+". "; Game.World.Message( msgw,true ); }
				}
				Report();
			}
			// Without msg, busy is zeroed and the avatar is at home at once. With msg and no
			// maiming, travel takes 20 to 40 ticks plus stress, capped at 100.
			at=null; investigate=null; busy=0; if(msg!=null)
			{	if(maimed==null) { 
				stress = Math.Min(100, stress); busy=Rand.Rnd(20,40)+stress;
				sleepy |= uptime>11*60;
				busy_report="en route";
				// A sleepy avatar with nothing to treat also sleeps through the trip home. The '@'
				// prefix makes the arrival line logged.
				if(sleepy && !treatable) { busy+=SleepTime(); sleepy=false; busy_report="asleep at home"; } }
				busy_speak="@"+msg;	busy_break=true;
			}
			stress=0;
		}
		public void Report()
		{	var le = log.FirstOrDefault( l=>!l.written && l.story ); if(le!=null)
			{	storyfile = new CaseFile(this,le);
				storyfile.photos.SetAdd(photos);
				photos.Clear();
				storyfile.horror+=case_horror; storyfile.victory+=case_victory; case_horror=0; case_victory=0;
				storyfile.Print(); MainOffice.CaseFiles.Add(storyfile);
			}
		}
		public override string ToString()
		{	return desc;
		}
		/// <summary>
		/// One full xp_limit guarantees a level on the next Progress, provided the avatar is not
		/// maimed.
		/// </summary>
		public void StudyMagic()
		{	xp+=xp_limit;
			Speak("Ok boss, I am done with the magic lecture.",true);
		}
		public void StudyTome( Equipment t )
		{	xp+=xp_limit; Speak("Ok boss, I read the entire "+t.name.Capitalize(),true);
		}
		public void AutoEquip( Library.Challenge cha, Enemy tgt, bool csh=false )
		{	DropEquipment();
			foreach( Equipment eqp in AutoEquipment(cha,tgt) ) 
			{	if( World.Count(eqp)>0 || (csh && World.Cash>=eqp.price) ) { if(!inventory.Contains(eqp) && MayTake(eqp)) { equipment.Add(eqp);
					if(World.Count(eqp)>0) World.Store(eqp,-1); else World.Cash -= eqp.price; }
			} }
		}	
		public List<Equipment> AutoEquipment( Library.Challenge cha, Enemy tgt )
		{	string str = "";
			// Candidate names depend on the challenge type; gang and creature challenges share one
			// list. Unfit or target-invalid items are filtered out.
			if( cha.type=="evidence" ) str = "ecto recorder,sample tube";
			else if( cha.type=="site" ) str = "ecto recorder,sample tube,lockpick,holy cross,dog,crowbar";
			else if( cha.type=="gang" || cha.super!=null ) str = "shotgun,pistol,baseball bat,dog,first aid kit,lockpick,dynamite,disguise,brass knuckles,gasoline"+
						",holy bible,holy cross,holy water,ecto recorder";
			else if( cha.type=="barrier" ) str = "dog,first aid kit,lockpick,dynamite,crowbar,holy cross,holy water,holy bible,sample tube,ecto recorder,whiskey bottle";
			return str.MakeFlags().Select( Equipment.Find ).Where( e=>e.useful && e.ValidEnemy(tgt) ).ToList();
		}
		
		public void Contact( string typ, string jobs )
		{	contact.Add( typ, jobs.MakeFlags() ); }
		public List<string> Contacts( Actor act )
		{	var set = new List<string>();
			// A contact type matches when any listed job fits the actor's job. "mate" skips
			// same-gender actors and is added three times for a lover, weighting random picks.
			foreach( var pair in contact ) if( pair.Value.Any(act.job.IsAlsoKind) )
				{	if( pair.Key=="mate" )
					{	if( act.gender==gender ) continue;
						if( act.lover>0 ) { set.Add(pair.Key); set.Add(pair.Key); }
					}
					set.Add(pair.Key);
				}
			return set;
		}		
		public void Log( IEncounter enc, string lname="encountered" )
		{	if(enc==null) return; var le = log.FirstOrDefault();
			if(le==null || le.encounter!=enc || le.closed) { le = new LogEntry { encounter=enc, about=about }; log.Insert(0,le); }
			le.name = lname;
		}
		public void PrintLog( IEncounter enc, string pr, string sty=null )
		{	var le = log.FirstOrDefault(); if(le==null || le.encounter!=enc || le.closed) Log(enc);
			if(log.Any()) { log[0].text.Add(pr); GUI.PrintHistory( log[0].encounter, pr, sty ); }
		}
		public void StoryLog( IEncounter enc, string pr ){ 
			var le = log.FirstOrDefault(); if(le==null || le.encounter!=enc || le.closed) Log(enc);
			// Appends to the newest entry's solution, the text Report turns into the case file.
			if(log.Any()) { var v=log[0]; v.solution += pr; }
		}
		/// <summary>
		/// Only the newest entry can be closed, and only if it belongs to enc.
		/// </summary>
		public void CloseLog( IEncounter enc ){ var le = log.FirstOrDefault(); if(le!=null && le.encounter==enc) le.closed=true; }

		public Script story_involved{ get { return Script.Involved(this); } }
		public string story_locked{ get { return Script.Locked(this)?.avatar_locked; } }
		/// <summary>
		/// Horror is reset only if already at or below 25.
		/// </summary>
		public void EndHospital() { if(horror<=25) horror=0; wound=null; sleepy=false; }
		public void EndTherapy() { mental=null; sleepy=false; horror=0; phobia=null; }
		public void WakeUp() { if(horror<=25) horror=0; sleepy=false; uptime=Rand.Rnd(0,120); }
		/// <summary>
		/// Clears any affliction (removed gear stays stored) and any turn-missing wound, then
		/// announces both in one line.
		/// </summary>
		public void EndTurn() { List<string> mess = new List<string>(); 
			if(affliction!=null) { mess.Add("afflicted by "+"\""+affliction.Capitalize()+"\""); affliction=null; } 
			if(miss_turn!=null) { 
				mess.Add(miss_turn); wound=null; }
			if(mess.Any()) Speak("*no longer "+mess.ToListingAnd()+".",true);
		}
	}
	
}
