/*
 * Builds abilities from mythos type elements and registers each one by its type name in a shared
 * static index. Most stats are read from the element's details each time they are used. Init must
 * run before the index is used. It first constructs every "ability" role, then in a second pass
 * links each "demote" detail to an indexed Ability, because the target of a demote may not have
 * been constructed yet. Overrides walks that demote chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Drama;
using Library;
namespace Environment {
    public class Ability {
        // GENERAL

        public static Dictionary<string,Ability> Index = new Dictionary<string,Ability>();

        public TypeElement element_type;
        public string name;
        public string print;
        public string cls;
        public bool mutation;
        public bool hidden;
        public Ability demote;
        public string revealed;
        public List<string> cancels;
        public List<string> potions;

        // DERIVED FROM THE ELEMENT

        public int toughness => element_type.DetailAsInt("toughness", 0);
        public int horror => element_type.DetailAsInt("horror", 0);
        public int combat => element_type.DetailAsInt("combat", 0);
        public int damage => element_type.DetailAsInt("damage", 0);
        public int awareness => element_type.DetailAsInt("awareness", 0);
        public bool fatality => element_type.DetailBool("fatality");
        public List<string> hurt => element_type.DetailAsStrings("hurt");
        public string protecting => element_type.Detail("protecting");
        public string shop_report => element_type.Detail("shop report");
        public string alas_string => element_type.Detail("alas");
        /// <summary>
        /// Any value other than exactly "no" counts as true, including a missing detail, which is
        /// null.
        /// </summary>
        public bool alas => alas_string != "no";
        public IList<Equipment> protected_from => Equipment.Index.Where(e => e.Is(protecting)).ToList();

        // DERIVED

        public int level => toughness + horror + combat + damage + awareness;

        /// <summary>
        /// Follows demote links. For example, if A demotes to B and B demotes to C, then A
        /// overrides B and C, but C overrides only itself.
        /// </summary>
        public bool Overrides(Ability ab) => this == ab || (demote != null && demote.Overrides(ab));

        public Ability(TypeElement t) {
            element_type = t;
            cls = t.Detail("component");
            print = t.Detail("print") ?? t.type;
            name = t.type;
            mutation = t.IsAlsoKind("mutation");
            cancels = t.DetailAsStrings("cancel");
            potions = t.DetailAsStrings("potions");
            revealed = t.Detail("revealed");
            hidden = t.DetailBool("hidden");
            Index.Add(name, this);
        }

        public string Revealed(IEncounter thru) => revealed ?? "is " + "exceptionally,extremely,unexpectedly,incredibly".RndFlag(',') + " " + name;

        public bool Canceled(string p) => cancels != null && cancels.Contains(p);
        /// <summary>
        /// True if any of the equipment's perks is listed in cancels.
        /// </summary>
        public bool Canceled(Equipment e) => e.perks.Any(Canceled);

        public static void Init() {

            foreach (var t in Mythos.Roles("ability", false, false, false))  new Ability(t);
            foreach (var ab in Index.Values) {
                string d = ab.element_type.Detail("demote");
                // Index[d] throws KeyNotFoundException if the demote names an ability that is not
                // in the index.
                if (d != null) ab.demote = Index[d];
            }
        }

    } //Ability
} //Environment
