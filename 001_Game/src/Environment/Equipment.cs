/*
 * Models a game item built from a type definition, and keeps every item built that way in a static
 * list; artefacts built from "artefactor" entries go in a separate static list. Init has to run
 * before either list is used. It creates items from the "equipment" roles, then artefacts for each
 * category an artefactor lists, then the tutorial's equipment. Instance properties combine an
 * item's own lists with global game state (world inventory, episode level, the current tale's
 * target) to decide whether it is available, useful, and what it costs.
 */
using System;
using	System.Linq;
using System.Collections.Generic;
using Engine;
using Drama;
using Library;

namespace Environment
{

/// <summary>
/// Also serves as a clickable encounter card: the title, subtitle, image and banner are used for
/// display, and a click is passed to the shop.
/// </summary>
public class Equipment
    : 
        IClickHandler,
        IEncounter
{
    public Dictionary< string, int > stats = new Dictionary<string, int>();
    public TypeElement element_type;
    /// <summary>
    /// Every item built from a TypeElement adds itself here; the name-only constructor does not.
    /// </summary>
    public static List<Equipment> Index = new List<Equipment> ();
    /// <summary>
    /// Filled only by artefact(), which reuses an existing entry that has the same name.
    /// </summary>
    public static List<Equipment> Artefacts = new List<Equipment> ();
    public List<string> manual = new List<string> ();
    public string name;
    public string cls;
    public string origin;
    public bool weapon;
    public int damages;
    public int level;
    public int power;
    public List<string> perks;
    public List<string> targets;
    public List<string> favorites;
    public List<string> locked;
    public List<string> healings;
    public List<string> hurt;
    public List<string> disabilities;
    public List<string> treatments;
    public List<string> afflictions;
    public List<string> compulsions;
    /// <summary>
    /// An inclusive pair of [low, high] used by Treats(int); stays null unless the "minmax" detail
    /// has exactly two entries.
    /// </summary>
    public List<int> minmax;
    public string jobs;
    public int base_price;
    public int over_price;
    public Location resource;
    public Location provider;
    public System.Drawing.Bitmap img;
    /// <summary>
    /// Falls back from origin, to class, to the literal "equipment".
    /// </summary>
    public string subtitle{ get{ return origin ?? cls ?? "equipment";}}
    public string title{ get{ return name;}}
    public string desc{ get{ return null;}}
    public System.Drawing.Bitmap image{ get{ return img;}}
    public System.Drawing.Color banner{ get{ return System.Drawing.Color.Black;}}
    /// <summary>
    /// Only the item names are lowercased, so the caller must pass an already lowercased name.
    /// </summary>
    public static Equipment FindLC( string n ){ return Equipment.Index.FirstOrDefault( e=>e.name.ToLower() == n ); }
    public static Equipment Find( string n ){ return Equipment.Index.FirstOrDefault( e=>e.name == n ); }
    /// <summary>
    /// True only while the item is still locked (no provider has been assigned) and its locked list
    /// names t.
    /// </summary>
    public bool Unlocks( string t ){ return provider == null && locked != null && locked.Contains(t);}
    public bool standard
    {
        get { return base_price > 0; }
    }
    public bool consumable { get{ return cls == "consumable";}}
    public int price
    {
        // Items with a resource cost half the usual price, with a floor of 1. If Trouble.Price
        // returns 1, halving gives 0 and Max raises it to 1.
        get { return Math.Max(1,resource==null? Trouble.Price(cost) : Trouble.Price(cost) / 2); }
    }
    /// <summary>
    /// Over_price defaults to value, so non-standard items are priced from their stats unless a
    /// "cost" detail is given.
    /// </summary>
    public int cost{ get{ return standard ? base_price : over_price;} }
    public int value
    {
        get
        {
            // Example: stats armor 2 and horror 1 give 150 * 3 = 450; an item with no stats is
            // worth 5.
            return this.stats.Any() ? 150 * this.stats.Values.Sum() : 5 ;
        }
    }

    /// <summary>
    /// Unlocked when there is no locked list, or once a provider has been assigned.
    /// </summary>
    public bool unlocked{get { return locked == null || provider != null;}}
    /// <summary>
    /// Standard items must be unlocked and no later than the episode's level, although any level is
    /// allowed while skirmishing; anything already in the world inventory counts regardless.
    /// </summary>
    public bool available{ get{ return (this.standard && this.unlocked && (Game.World.Skirmishing || this.level <= Game.Episode.Level)) || Game.World.Inventory.Get(this) > 0; }}
    public bool present
    {
        get
        {
            // Widens available to items carried in any stocked avatar's inventory.
            return available || Library.Stock.Avatars.Any( ava=>ava.inventory.Contains(this) );
        }
    }
		
    /// <summary>
    /// The target check applies only when the avatar is the tale's player; for anyone else, plain
    /// usefulness decides.
    /// </summary>
    public bool TaleUseful(Avatar with ){ return Game.Tale.Player != with ? useful : tale_useful;}
    public bool tale_useful
    {
        get{ return useful && (Game.Tale.Target == null || ValidEnemy(Game.Tale.Target));}
    }
		
    /// <summary>
    /// Usable exactly when Trouble.Disabled reports no trouble for this item.
    /// </summary>
    public bool useful { get{return this.disabled == null;}}
    public Trouble disabled{ get{ return Trouble.Disabled(this);}}
    public bool player_has_it
    {
        get
        {
            return Game.World.Inventory.Get(this) > 0 || Stock.Avatars.Any( a=>a.equipment.Contains(this) );
        }
    }
    public bool tome{ get{ return origin == "tome";}}
    /// <summary>
    /// In this file only artefact() sets origin, so only artefacts are rare, and Fits rejects them.
    /// </summary>
    public bool rare{ get{ return origin != null;}}

    public static Equipment Treasure( string t )
    {
        if( t == null ) return null;
        // Matches name, origin or class in Index; when that pick yields null, the same rule is
        // tried on Artefacts.
        var ch = Index.Where( e=>e.name==t || e.origin == t || e.cls == t ).Rnd();
        return ch ?? Artefact(t);
    }
    public static Equipment Artefact( string t )
    {
        if( t == null ) return null;
        return Artefacts.Where( e=>e.name==t || e.origin == t || e.cls == t ).Rnd();
    }
    public static Equipment Useful( IList<Equipment> eqp, string stat )
    {
        // Each item is added once per point of the stat, so an item with 3 is three times as
        // likely to be picked as one with 1, and an item with 0 is never picked.
        var ch = new List<Equipment>();
        foreach( var e in eqp )
            for( int i=0; i<e.stats.Get(stat); ++i )
                ch.Add(e);

        return ch.Rnd();
    }
    /// <summary>
    /// Each stat is capped by the matching enemy value. Example: enemy combat 2 against armor 5
    /// adds 2. Combat counts only against physical enemies and, like battle, is capped by
    /// toughness.
    /// </summary>
    public int Helpful( Enemy trg )
    {
        var val = 0;

        val += Math.Min(trg.combat,this.stats.Get("armor"));
        val += Math.Min(trg.tough,this.stats.Get("battle"));
        if( trg.physical )
            val += Math.Min(trg.tough,stats.Get("combat"));
        val += Math.Min(trg.horror,stats.Get("horror"));
        return val;
    }
    public bool DisabledBy( Avatar ava )
    {
        return ava.affliction != null && DisabledBy(ava.affliction);
    }
    public bool DisabledBy( string aff )
    {
        return disabilities != null && disabilities.Contains(aff);
    }
    public bool Treats( Avatar ava )
    {
        // True if any of the avatar's four conditions matches.
        return Treats(ava.horror) || Treats(ava.wound) || Treats(ava.mental) || Treats(ava.curse);
    }
    public bool Treats( string aff )
    {
        return aff != null && treatments != null && treatments.Contains(aff);
    }
    public bool Treats( int men )
    {
        // Inclusive on both ends: with minmax [2,4], the values 2, 3 and 4 are treated.
        return this.minmax != null && men >= this.minmax[0] && men <= this.minmax[1];
    }

    /// <summary>
    /// Checks run in priority order: an affliction that disables the item; for consumables, any
    /// affliction or a diagnosis the item doesn't treat; then a general trouble. Null means the
    /// item is usable.
    /// </summary>
    public string DisabledString( Avatar player ) {
        if( DisabledBy( player ) )
            return player.affliction.Capitalize();

        if( consumable )
        {
            if( player.affliction != null )
                return player.affliction.Capitalize();

            if( ! Treats(player) )
                return "Incorrect for current diagnose";
        }
        if( this.disabled != null )
            return this.disabled.name.Capitalize();

        return null;
    }
    void initimage()
    {
        // A sprite named after the item is tried first, with spaces turned into underscores
        // ("field kit" becomes "field_kit"). Otherwise the icon comes from the detail or origin,
        // then the class, then "pistol", and finally the error sprite.
        img = Game.Sprites.Bitmap(name.Replace(" ","_"));
        if( img == null )
        {
            var ic = element_type == null ? origin :  element_type.Detail("icon");
            ic = ic ?? cls;
            ic = ic ?? "pistol";
            img = Game.Sprites.Bitmap(ic) ?? Game.Sprites.Error ;
        }
    }
    public Equipment( TypeElement t )
    {
        this.element_type = t;
        this.cls = t.Detail("class") ?? "miscellaneous";
        this.name = t.name;
        this.weapon = cls == "weapon";
        this.perks = t.DetailAsStrings("perks") ?? new List<string>();
        targets = t.DetailAsStrings("targets");
        favorites = t.DetailAsStrings("favorites");
        locked = t.DetailAsStrings("locked");
        healings = t.DetailAsStrings("healings");
        disabilities = t.DetailAsStrings("disabilities");
        afflictions = t.DetailAsStrings("afflictions");
        compulsions = t.DetailAsStrings("compulsions");
        treatments = t.DetailAsStrings("treatments");
        var mm = t.DetailAsStrings("minmax");
        // Any other count of entries leaves minmax null, so Treats(int) returns false.
        if( mm != null && mm.Count == 2 )
        {
            minmax = mm.Select( m=>m.ToInt() ).ToList();
        }
        hurt = t.DetailAsStrings("hurt");
        this.stats = t.Detail("stats").MakeIntStats();
        this.damages = t.DetailAsInt("damages",0);
        base_price = t.DetailAsInt("price",0);
        jobs = t.Detail("jobs");
        level = t.DetailAsInt("chapter",0);
        power = t.DetailAsInt("power",0);
        // This default reads value, so the stats must already be parsed above.
        over_price = t.DetailAsInt("cost",this.value); 
        // Must run after name, element_type and cls are set, because the image lookup reads all
        // three.
        this.initimage();
        Equipment.Index.Add(this);
    }

    /// <summary>
    /// Not registered in Index. The lists other than perks stay null, and stats starts empty.
    /// </summary>
    public Equipment( string nam, string c=null )
    {
        this.name = nam;
        this.cls = c;
        this.perks = new List<string>();
    }

    public override string ToString()
    {
        return name;
    }
    /// <summary>
    /// Matches when the parsed flags contain the item's name, class, or origin if it has one.
    /// </summary>
    public bool Is( string flgs )
    {
        if( flgs == null ) return false;
        var flags = flgs.MakeFlags();
        if( flags.Contains( this.name ) ) return true;
        if( flags.Contains( this.cls ) ) return true;
        if( this.origin != null && flags.Contains( this.origin ) ) return true;
        return false;
    }

    /// <summary>
    /// An empty jobs string means the item fits "social" roles; a null jobs string means it fits
    /// none.
    /// </summary>
    public bool generic { get { return jobs == ""; } }

    public List<TypeElement> Jobs{ get{ return jobs == null ? new List<TypeElement>() : generic ? Mythos.Roles("social",false,false,false) : Mythos.Roles(jobs,false,false,false);}}
    public bool Fits( TypeElement job )
    {
        return !this.rare && jobs != null && job.Test(jobs,"kinds");
    }
    public bool Click( int x, int y, int b )
    {
        var shop = Game.GUI.Shop;
        if( shop != null )
            shop.ClickItem(this);
        // Reports the click as handled even when no shop is open.
        return true;
    }
    /// <summary>
    /// Category "tome" keeps tome as the class; every other category becomes class "artefact" with
    /// the category as its origin. Price is value + bonus * 500: with a stat sum of 1 this is 150 +
    /// 3 * 500 = 1650, or 150 + 4 * 500 = 2150 for alien. When a name repeats, the first stats and
    /// price are kept and only perks accumulate.
    /// </summary>
    static void artefact( string nam, int pow, string cls, TypeElement te, int bonus=0 )
    {
        var art = Artefacts.FirstOrDefault( a=>a.name == nam );
        bonus += 3;
        if( art == null ) {
            art = new Equipment(nam,cls=="tome"?cls:"artefact");
            art.origin = cls;
            art.stats = te.Detail("stats").MakeIntStats();
            art.over_price = art.value + bonus * 500;
            art.power = pow;
            art.initimage();
            Artefacts.Add(art);
        }
        // Reads as bonus-- > 0, so te.type is added bonus times (3, or 4 for alien).
        while( bonus --> 0 )
            art.perks.Add(te.type);
    }

    public static Equipment Compulsion( Avatar ava ) {
        if( ava.affliction != null ) 
            return Index.FirstOrDefault(e=>e.compulsions != null && e.compulsions.Contains(ava.affliction)); 
        return null;
    }

    public static void Init()
    {
        foreach( var e in Mythos.Roles("equipment",false,false,false) )
            new Equipment( e );
        var ar = Mythos.Roles("artefactor",false,false,false);
        foreach( var te in ar )
        {
            var sc = te.DetailAsStrings("science");
            var lo = te.DetailAsStrings("lore");
            var to = te.DetailAsStrings("tome");
            var oc = te.DetailAsStrings("occult");
            var al = te.DetailAsStrings("alien");

            if( sc != null )
                foreach( var s in sc ) 
                    artefact(s,0,"invention",te);

            if( lo != null )
                foreach( var s in lo ) 
                    artefact(s,3,"historical",te);

            if( to != null )
                foreach( var s in to ) 
                    artefact(s,10,"tome",te);

            if( oc != null )
                foreach( var s in oc ) 
                    artefact(s,5,"occult",te);

            if( al != null )
                foreach( var s in al ) 
                    artefact(s,0,"alien",te,1);
        }
        Game.Tutorial.InitEquipment();
    }

    public bool ValidEnemy( Enemy enemy )
    {
        // A null enemy is always valid. Otherwise the enemy must not be protected against this
        // item, and it must either match a listed target or the item must have no targets list.
        return enemy == null || (! enemy.Protected(this) && (this.targets == null || this.targets.Any( t=>enemy.Is(t) )));
    }
    public bool FavoriteEnemy( Enemy enemy )
    {
        // Any boost from Trouble makes every enemy a favorite.
        return Library.Trouble.Boost(this) != null || (this.favorites != null && this.favorites.Any( t=>enemy.Is(t) ));
    }
}
}
