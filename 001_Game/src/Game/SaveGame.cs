/*
 * Persists the game to a gzip-compressed file and to an in-memory snapshot, using one shared
 * Persistor (Gate) that Init configures with saved types, field lists, static fields and custom
 * array and picture handlers. Saving writes the current Player.Stage and then Gate's object graph
 * into a MemoryStream, which SaveFile wraps with a version string and a length before compressing
 * it to disk. Loading reverses each step in the same order and hands the stage to Player.Restore.
 * Init must run first, because it ends by taking the restore-point snapshot that Restore, Abort
 * and a failed Load fall back to. Quit and Abort decide whether the save file is kept or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Windows.Forms;
using Adventure;
using Drama;
using static Game.GUI;
using Engine;
using Environment;
using Library;

namespace Game {
    public static class SaveGame {
        /// <summary>
        /// Serialises into a fresh MemoryStream before touching the file, so an exception during
        /// serialisation is thrown before SaveFile opens and truncates the target. Every exception
        /// is swallowed, so callers get no signal that saving failed. In demo mode nothing is
        /// written.
        /// </summary>
        public static void Save(string fname = "dc.sav") {
            if (World.Demo) return;
            try {
                using (var mem = new MemoryStream()) {
                    Save(mem);
                    SaveFile(mem, fname);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the stored version matches and the payload deserialises. A
        /// version mismatch returns false and leaves the file untouched, while an exception moves
        /// the file aside and rolls back to the snapshot. In demo mode it returns false without
        /// reading anything.
        /// </summary>
        public static bool Load(string fname = "dc.sav") {
            if (World.Demo) return false;
            using (var mem = new MemoryStream()) {
                try {
                    if (!LoadFile(mem, fname)) return false;
                    Load(mem);
                }
                catch {
                    // Keeps a copy of the unreadable save as fname.bkp, overwriting an older copy,
                    // and removes the original so it is not loaded again. It then reloads the
                    // restore point taken by Init, replacing whatever state the partial load left
                    // behind. If this recovery throws as well, the application exits.
                    try {
                        File.Copy(fname, fname + ".bkp", true);
                        File.Delete(fname);
                        Restore();
                    }
                    catch { Application.Exit(); }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hands Load(fname) to Library.Cutscenes.Load as a callback, together with a wait message.
        /// The method itself returns false in every case, including when the file exists, so the
        /// outcome of the load is not reported through this return value.
        /// </summary>
        public static bool TryLoad(string fname = "dc.sav") {
            if (File.Exists(fname)) {
                Library.Cutscenes.Load(() => Load(fname), 1, "Please wait while loading the saved game...");
            }
            return false;
        }

        /// <summary>
        /// Returns true only from the gameover or won stages. While the guide is enabled it returns
        /// false at once. During play, meaning IsContainedIn does not match the stage against menu,
        /// gameover or won, the game is saved and false is returned. On the menu the save file is
        /// deleted but false is returned.
        /// </summary>
        public static bool Quit(string fname = "dc.sav") {
            if (Guide.Enabled) return false;
            if (!Player.Stage.IsContainedIn("menu,gameover,won")) {
                Save(fname);
                return false;
            }
            if (File.Exists(fname)) File.Delete(fname);
            return Player.Stage != "menu";
        }

        /// <summary>
        /// Ends the game through World.User, discards the save file and rolls the persisted state
        /// back to the snapshot taken by Init.
        /// </summary>
        public static void Abort(string fname = "dc.sav") {
            World.User.EndGame();
            if (File.Exists(fname)) File.Delete(fname);
            Restore();
        }

        /// <summary>
        /// Overwrites restore_point with the current state. Init calls this as its last step.
        /// </summary>
        public static void Store() {
            Save(restore_point);
        }

        /// <summary>
        /// Rolls the persisted state back to the last Store. It depends on Init having run, because
        /// before that restore_point holds nothing.
        /// </summary>
        public static void Restore() {
            Load(restore_point);
        }

        /// <summary>
        /// Starts at position 0, so a reused stream such as restore_point is written from its
        /// beginning. The stage string goes ahead of Gate's graph, and Load(MemoryStream) reads the
        /// values in exactly this order.
        /// </summary>
        public static void Save(MemoryStream mem) {
            mem.Position = 0;
            Persistor.Context ctx = Gate.Begin(new BinaryWriter(mem));
            ctx.Save(Player.Stage);
            Gate.Save(ctx);
        }

        /// <summary>
        /// Mirrors Save(MemoryStream). The stage string is read before Gate.Load so that the stream
        /// positions line up. Player.Restore runs last, after Gate.Load has reloaded the registered
        /// objects and statics, and receives the same context along with the stage.
        /// </summary>
        public static void Load(MemoryStream mem) {
            mem.Position = 0;
            string stage;
            Persistor.Context ctx = Gate.Begin(new BinaryReader(mem));
            ctx.Load(out stage);
            Gate.Load(ctx);
            Player.Restore(ctx, stage);
        }

        /// <summary>
        /// The layout inside gzip is the Version string (length-prefixed by BinaryWriter), a 32-bit
        /// byte count, then the serialised bytes. FileMode.Create replaces any existing file.
        /// Disposing the GZipStream before the FileStream writes out the remaining compressed data.
        /// </summary>
        static void SaveFile(MemoryStream mem, string fname) {
            using (var fup = new FileStream(fname, FileMode.Create, FileAccess.Write))
            using (var gzs = new GZipStream(fup, System.IO.Compression.CompressionMode.Compress)) {
                var bin = new BinaryWriter(gzs);
                bin.Write(Version);
                // LoadFile reads back exactly this Int32 to know how many payload bytes follow.
                bin.Write((int)mem.Length);
                bin.Write(mem.ToArray());
            }
        }

        /// <summary>
        /// Fills mem with the payload and returns true, or returns false when the stored version
        /// string differs from Version, in which case mem stays empty. A missing or corrupt file
        /// throws from FileStream, GZipStream or BinaryReader, and the catch in Load handles it.
        /// </summary>
        static bool LoadFile(MemoryStream mem, string fname) {
            using (var fup = new FileStream(fname, FileMode.Open, FileAccess.Read))
            using (var gzs = new GZipStream(fup, System.IO.Compression.CompressionMode.Decompress)) {
                var bin = new BinaryReader(gzs);
                if (bin.ReadString() != Version) return false;
                int len = bin.ReadInt32();
                // ReadBytes returns fewer than len bytes if the stream ends early. Writing buf
                // with len then throws, and Load treats that like any other unreadable file.
                var buf = bin.ReadBytes(len);
                mem.Write(buf, 0, len);
                mem.Position = 0;
            }
            return true;
        }

        /// <summary>
        /// Persistence handler for Pic, registered in Init. Create supplies an empty Pic for Load
        /// to fill. On save it writes the name from SpriteLib.BitmapName, and when that name is
        /// null, the width, height and every pixel follow. For example, a 2x3 bitmap writes null,
        /// 2, 3 and then 6 colours row by row (y outer, x inner). Load reads the same fields in the
        /// same order and uses Sprites.Bitmap for a named picture.
        /// </summary>
        static object op_bitmap(Persistor.Context ctx, PersistOp op, object obj) {
            switch (op) {
                case PersistOp.Create:
                    return new Pic();
                case PersistOp.Save: {
                        Pic pic = obj as Pic;
                        string name = SpriteLib.BitmapName(pic.bitmap);
                        ctx.Save(name);
                        if (name == null) {
                            ctx.Save(pic.bitmap.Width);
                            ctx.Save(pic.bitmap.Height);
                            for (int y = 0; y < pic.bitmap.Height; y++)
                                for (int x = 0; x < pic.bitmap.Width; x++) {
                                    Color color = pic.bitmap.GetPixel(x, y);
                                    ctx.Save(color);
                                }
                        }
                    }
                    break;
                case PersistOp.Load: {
                        Pic pic = obj as Pic;
                        string name;
                        ctx.Load(out name);
                        if (name != null)
                            pic.bitmap = Sprites.Bitmap(name);
                        else {
                            int w;
                            ctx.Load(out w);
                            int h;
                            ctx.Load(out h);
                            pic.bitmap = new System.Drawing.Bitmap(w, h);
                            for (int y = 0; y < pic.bitmap.Height; y++)
                                for (int x = 0; x < pic.bitmap.Width; x++) {
                                    Color c;
                                    ctx.Load(out c);
                                    pic.bitmap.SetPixel(x, y, c);
                                }
                        }
                    }
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Handler for Location[,] grids with a fixed 3x3 size. Save and Load both walk x in the
        /// outer loop and y in the inner loop, so the nine entries go in the order [0,0], [0,1],
        /// [0,2], [1,0] and so on.
        /// </summary>
        static object op_grid(Persistor.Context ctx, PersistOp op, object obj) {
            switch (op) {
                case PersistOp.Create:
                    return new Location[3, 3];
                case PersistOp.Load: {
                        Location[,] grid = obj as Location[,];
                        for (int x = 0; x < 3; x++)
                            for (int y = 0; y < 3; y++)
                                grid[x, y] = ctx.Load<Location>();
                    }
                    break;
                case PersistOp.Save: {
                        Location[,] grid = obj as Location[,];
                        for (int x = 0; x < 3; x++)
                            for (int y = 0; y < 3; y++)
                                ctx.Save((object)grid[x, y]);
                    }
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Uses the same scheme as op_grid for Flask[3,10]: 30 entries, x over 3 in the outer loop
        /// and y over 10 in the inner loop, so [0,9] is followed by [1,0].
        /// </summary>
        static object op_flasks(Persistor.Context ctx, PersistOp op, object obj) {
            switch (op) {
                case PersistOp.Create:
                    return new Flask[3, 10];
                case PersistOp.Load: {
                        Flask[,] grid = obj as Flask[,];
                        for (int x = 0; x < 3; x++)
                            for (int y = 0; y < 10; y++)
                                grid[x, y] = ctx.Load<Flask>();
                    }
                    break;
                case PersistOp.Save: {
                        Flask[,] grid = obj as Flask[,];
                        for (int x = 0; x < 3; x++)
                            for (int y = 0; y < 10; y++)
                                ctx.Save((object)grid[x, y]);
                    }
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Written at the start of every save file and compared exactly on load. LoadFile rejects a
        /// file carrying any other string, so changing this value makes existing saves unloadable.
        /// </summary>
        public static string Version = "DCEE0.8001";
        /// <summary>
        /// Shared persistor. Init registers types and locks on it, and both Save(MemoryStream) and
        /// Load(MemoryStream) begin their context through it.
        /// </summary>
        public static Persistor Gate = new Persistor();
        /// <summary>
        /// In-memory snapshot, written by Store and read by Restore. It is never written to disk.
        /// </summary>
        static MemoryStream restore_point = new MemoryStream();

        /// <summary>
        /// Configures Gate in this order: Sentence's own registration, link types, list and
        /// dictionary element types, constructible classes with their field lists, static fields,
        /// custom handlers, locked instances, and finally a stored snapshot.
        /// </summary>
        public static void Init() {
            Drama.Sentence.Persist(Gate);

            /* most important global classes */
            Gate.AddLink<RealityRoot>();
            Gate.AddLink<MetaReality>();
            Gate.AddLink<TypeElement>("ignore");
            Gate.AddLink<TypeRole>();
            Gate.AddLink<Ability>();
            Gate.AddLink<Apothecary>("visuals,slots");
            Gate.AddLink<Equipment>("resource,provider");
            Gate.AddLink<Oscillator>("oscfq,oscam,oscph,scale,offset");
            Gate.AddLink<AudioAnalyzer>("evidence,sliders,osliders,voice,noice1,noice2,noicez,rotto");
            Gate.AddLink<Location>("x,y,marker,special,show,artefact,upgraded,workplace,sites,evidence,gangs_home,gangs,gang_cleared,quest,open_quest,next_idle,last_who,visited,prop,always,business,damages,_boon,spec_upgrade,spec_object,spec_contact");
            Gate.AddLink<Avatar>("speaks,speaksto,message_delay,message,message_when,message_to,fight,will,stealth,stress,horror,magic,xp,stash,stash_money,stash_items,at,investigate,follow,action,lab_result,case_horror,case_victory,storyfile,log,contact,sleepy,cursed,curse,wound,mental,phobia,boost,ability,spell,xspell,_affliction,uptime,allies,evidence,equipment,weapon,utility,weapon_upg,utility_upg,last_idle,idle_to,busy,busy_break,busy_speak,photos,busy_script,busy_report");

            /* all lists */
            Gate.AddList<object>();
            Gate.AddList<IEncounter>();
            Gate.AddList<IFact>();
            Gate.AddList<INode>();
            Gate.AddList<IMeta>();
            Gate.AddList<List<Actor>>();
            Gate.AddList<List<TheatrePlot>>();
            Gate.AddList<List<IEncounter>>();
            Gate.AddList<List<string>>();
            Gate.AddList<List<IFact>>();
            Gate.AddList<List<Task>>();

            /* all dictionaries */
            Gate.AddDictionary<string, string>();
            Gate.AddDictionary<string, Pattern>();
            Gate.AddDictionary<Equipment, int>();
            Gate.AddDictionary<string, Location>();
            Gate.AddDictionary<string, List<Actor>>();
            Gate.AddDictionary<string, int>();
            Gate.AddDictionary<TypeElement, int>();
            Gate.AddDictionary<string, List<IFact>>();
            Gate.AddDictionary<string, List<string>>();
            Gate.AddDictionary<string, TheatrePlot>();
            Gate.AddDictionary<string, PermanentElement>();
            Gate.AddDictionary<Avatar, string>();
            Gate.AddDictionary<Actor, string>();
            Gate.AddDictionary<string, Task>();
            Gate.AddDictionary<string, Quest>();
            Gate.AddDictionary<string, Parade>();
            Gate.AddDictionary<string, Trouble>();
            Gate.AddDictionary<IEncounter, HistoryInfo>();
            Gate.AddDictionary<object, Photo>();
            Gate.AddDictionary<string, Group>();

            /* all saveable classes and the orders of links */
            Gate.AddNew<Delayed>("cmd,obj,par,str,to");
            Gate.AddNew<Layout.Handle>("x,y,z,hide,prescale,scale,visual");
            Gate.AddNew<Layout>("visuals");
            Gate.AddNew<Group>("name,super,members");
            Gate.AddNew<Roster>("roster");
            Gate.AddNew<TextLine>("text,style,wiped");
            Gate.AddNew<HistoryInfo>("bits,encounter,clearnext");
            Gate.AddNew<Pattern>("pattern,children");
            Gate.AddNew<PatternSet>("patterns");
            Gate.AddNew<FactSheet>("table");
            Gate.AddNew<Photo>("of,type,photo,quality,val_police,val_occult");
            Gate.AddNew<Forensic>("name,type,content,hidden,fact");
            Gate.AddNew<Element>("details,element_type");
            // In each two-type call, the second type was added earlier in this list: Element
            // before PermanentElement, PermanentElement before Role and Node, Node before Sheet
            // and RoleNode, RoleNode before Actor, and so on.
            Gate.AddNew<PermanentElement, Element>("locked,elem_id,elem_root_id,past_element,root_element");
            Gate.AddNew<Role, PermanentElement>("desc,depth,plot,rootnode");
            Gate.AddNew<Person, Role>();
            Gate.AddNew<Plot, Role>("onstage");
            Gate.AddNew<Node, PermanentElement>("blocking,icon,facthash");
            Gate.AddNew<Sheet, Node>("done,title,plot,story,backstory");
            Gate.AddNew<RoleNode, Node>("rootid,role,prefix,public_role,roles,meta");
            Gate.AddNew<Evidence.Trace>("parent,from,tag,type,mask,known,identified");
            Gate.AddNew<Death>("killed,maimed,blasted,creature");
            Gate.AddNew<SuperPower>("name,ability,barrier,gang");
            Gate.AddNew<Marker>("name,rot,rot2,windpow,x,y");
            Gate.AddNew<LocMarker, Marker>("at");
            Gate.AddNew<Phenomenon>("pattern,type,text,about,horror,exterior");
            Gate.AddNew<Task>("tmpl");
            Gate.AddNew<Quest>("tmpl");
            Gate.AddNew<Parade>("tmpl,breaks,tasks");
            Gate.AddNew<Scenario>("tmpl,chapters");
            Gate.AddNew<Trouble>("tmpl,active_quest,spell,spell_power,inverted,onoff");
            Gate.AddNew<Challenge.Spell>("cancels,power,flask");
            Gate.AddNew<LogEntry>("encounter,name,text,closed,written,about,solution");
            Gate.AddNew<CaseFile>("by,about,episode,encounter,story_written,story_printed,title,horror,victory,sensational,credibility,log,photos,evidence,paragraphs");
            Gate.AddNew<Flask>("ipts,opts,color,color2,color3,color4,scale,level,substance_1,substance_2,name,bmp,source,actor,evidence,banish,bpower,challenge,lab,lab_link,lab_potion,lab_origin,potions,identified,endless");
            Gate.AddNew<Enemy>("horror_mod,horror_dmg,max_toughness,toughness,combat_mod,combat_dmg,awareness,name,type,a,creature,count,challenge");
            Gate.AddNew<Script>("tmpl,at,loc,troubles,avatar,avatar_locked,parade,parade_at,quest,actor,actor_role,actor_locked,episode,plot,challenge,txt_preface,txt_actor,txt_role,txt_desc,active_troubles");

            Gate.AddNew<Mystery, LocMarker>("events,episodes,hoax,challenge,barrier,barrier_chance,encounters,stage,surprise,known,actors,ally,paranormal,parareport,phenomena,_parade,_super");
            Gate.AddNew<Supernatural>("name,type,stype,desc,handle,power,scanned,had_ritual,powers,lair,tmpl,actor,chapter,done,cause");
            Gate.AddNew<Creature, Supernatural>("count,size,lives,spawns,spawn_kill,spawn_maim,spawn_blast");
            Gate.AddNew<Barrier>("at,image,color,name,tutorial,power,abilities,stats,kinds,tmpl,powers");
            Gate.AddNew<Ritual, Barrier>("pillars,core");

            Gate.AddNew<Evidence>("handle,solution,tit,solve,reveal,diff,hideout,solved,spooky,is_treasure,died_here,place,found,casefile,owner,topics,etype,traces,samples,Known,type,name,dsc,icon");
            // The field list is a single string built from three literals. Each piece ends with a
            // comma, so the names at the joins stay separate.
            Gate.AddNew<Actor, RoleNode>("lead,pic0,pic1,retainer,dirty,missing,cultist,ally,survivor,witness,hunter,sorcerer,suspect,framed,evil,hit,loon,lover," +
                "minions,power,bonus,power_scan,blocked,busy,no_follow,follow_stage,masked,gangs,importance,_friendly,helpful,creature,death,death_scene,death_plot," +
                "before,journal,facts,workplace,places,associates,hidden_info,job,equipment,hates,haircolor,hairstyle,gender,feature,age,trace,blood,relations");
            Gate.AddNew<TheatrePlot, Plot>("backstory,motive,is_motive,no_motive,branches,at,episode,evidence,factsheet,scored,last_print,last_case,level,future");
            Gate.AddNew<Episode.Issue>("stories,xp,cash,spent,flasks,wins,defeats,items,places,followed,interviewed,photos,forensics,rewards");
            Gate.AddNew<Episode>("type,name,done,saved,printed,hoax,level,lead,masked,story,actors,locations,backstory,futures,chain");
            Gate.AddNew<Challenge>("name,super,actor,leader,marker,plot,followed,barrier,gang,onthefly,protects,task,spec_powers,cast_self,cast_else,cast_barrier,cast_gang,cast_creature,color,evidence,abilities,mutations,samples,pic");

            /* all static fields */
            Gate.AddStatic(typeof(Photo), "Index");
            Gate.AddStatic(typeof(Evidence), "Index");
            Gate.AddStatic(typeof(Forensic), "Index");
            Gate.AddStatic(typeof(Pattern), "Index");
            Gate.AddStatic(typeof(Sheet), "Index");
            Gate.AddStatic(typeof(Ritual), "Index");
            Gate.AddStatic(typeof(Phenomenon), "Index");
            Gate.AddStatic(typeof(Task), "Index");
            Gate.AddStatic(typeof(Quest), "Index");
            Gate.AddStatic(typeof(Script), "Index");
            Gate.AddStatic(typeof(Parade), "Index");
            Gate.AddStatic(typeof(Equipment), "Index");
            Gate.AddStatic(typeof(Scenario), "Index,Complete");
            Gate.AddStatic(typeof(Trouble), "Index");
            Gate.AddStatic(typeof(Group), "Index");
            Gate.AddStatic(typeof(MainOffice), "CaseFiles");
            Gate.AddStatic(typeof(Creature), "Index,LairsSpent");
            Gate.AddStatic(typeof(Element), "permanent_elements,directory");
            Gate.AddStatic(typeof(Stock), "Locations");
            Gate.AddStatic(typeof(Mystery), "SuperStack");
            Gate.AddStatic(typeof(Apothecary), "Selection");
            Gate.AddStatic(typeof(Location), "Pool,PoolLoc");
            Gate.AddStatic(typeof(BattleScreen), "last_encounter");
            Gate.AddStatic(typeof(Player), "time,home");
            Gate.AddStatic(typeof(CharSheet), "Flip");
            Gate.AddStatic(typeof(LogViewer), "Log");
            Gate.AddStatic(typeof(GameMenu), "Skirmish");
            Gate.AddStatic(typeof(AudioAnalyzer), "disabled");
            Gate.AddStatic(typeof(Sentence), "Patterns,Templates,Tails,Index");
            Gate.AddStatic(typeof(TheatrePlot), "Story,Plot,History,Index,MotiveChains,EventChains");
            // The two literals are joined with a trailing comma after triplet, so LocStack stays a
            // separate name.
            Gate.AddStatic(typeof(World), "Locations,Inventory,Markers,Actors,Alive,Active,Cash,Dots,MonsterScore,CashScore,LevelScore,Districts,Tagged,Factions,Gangs,TripletHistory,Triplet,TripletActor,TripletGuess,triplet," +
                "LocStack,Breakup,sortloc,Story,Roster,next_idle,noevent,lastevent,Grid,Delayed,GameOver,Difficulty,did_init");
            Gate.AddStatic(typeof(MainStory), "Arcs,Ends,Plots,Before,Ending");
            Gate.AddStatic(typeof(Episode), "Index,Issues,Flasks,XP,Cash,Spent,Wins,Defeats,Items,Places,Followed,Interviewed,Photos,Forensics");
            Gate.AddStatic(typeof(GUI), "History,HistoryBits,Won,Triplet");
            Gate.AddStatic(typeof(Tale), "Target,Player,Instant,Stage,Status,Bonus,PhotoTaken,EnemyWounded,SupBonus,bcombat,bshield,bspeed,bstealth,bhorror,bhealing,bhurt,boost,babil,bprot,threat,key");

            /* those array hold specific classes, not declared when calling GetType() */
            Gate.AddClass(typeof(Flask[,]), new Persistor.Persist(op_flasks));
            Gate.AddClass(typeof(Location[,]), new Persistor.Persist(op_grid));
            Gate.AddClass(typeof(Pic), new Persistor.Persist(op_bitmap));

            /* lock crucial assets */
            Gate.Lock(Global.Root);
            Gate.Lock(Global.Meta);
            Gate.Lock(Rooms.apothecary1);
            Gate.Lock(Rooms.apothecary2);
            Gate.Lock(Rooms.audio_analyzer);
            Gate.Lock(Rooms.audio_analyzer.flt);
            Gate.Lock(Rooms.audio_analyzer.org);
            Gate.Lock(Rooms.audio_analyzer.osc);
            Gate.Lock(Stock.Player);
            Gate.LockRun<Ability>(Ability.Index.Values);
            Gate.LockRun<TypeElement>(TypeElement.Types.Values);
            Gate.LockRun<Equipment>(Equipment.Index);
            Gate.LockRun<Equipment>(Equipment.Artefacts);
            Gate.LockRun<Location>(Stock.AllLocations);
            Gate.LockRun<Avatar>(Stock.Avatars);

            /* store a continued snapshot */
            Store();
        }
    }
}
