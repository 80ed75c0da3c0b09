/*
 * Shop panel drawn as tabs: equipment grouped by class, a spells tab of flask icons grouped by
 * spell name, and an allies tab of hireable actors. Draw picks its branch from tab and draws rows
 * whose click handlers set selected, selected_spell or selected_actor and may update
 * Game.GUI.view_info. It then records the content height and draws the < and > strip over the top
 * row. Prev and Next cycle tab through a battle or non-battle order and clear every selection. The
 * disabled method supplies the reason an item can't be taken, and that text replaces the item's
 * stock line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Drama;
using Library;
using static Library.Challenge;
using Engine;

namespace Environment
{
    public class Shoppe : ScrollSheet
    {
        /// <summary>
        /// When null, Draw lists both equipment catalogues and ClickItem accepts any item; when
        /// set, only its entries are listed and selectable.
        /// </summary>
        public List<Equipment> inventory;
        /// <summary>
        /// With a null player, equipment rows skip the disabled check and draw as enabled.
        /// </summary>
        public Avatar player;
        public Equipment selected;
        public Actor selected_actor;
        public Spell selected_spell;
        /// <summary>
        /// Kept alongside selected_spell so that Draw can enlarge exactly the clicked flask,
        /// matched by reference.
        /// </summary>
        Game.Flask selected_flask;

        public string tab;

        /// <summary>
        /// Sum of the available entries in Equipment.Index and in Equipment.Artefacts, each counted
        /// separately.
        /// </summary>
        public static int Available
        {
            get
            {
                return Equipment.Index.Count(e => e.available) +
                    Equipment.Artefacts.Count(e => e.available);
            }
        }

        public static bool Brief
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the first reason the player can't take the item, or null when it may be taken.
        /// Checks run in this order: the item's own DisabledString, then the target check (only
        /// when a target is given), then already equipped, then the encumbered cap for
        /// non-consumables, then MayTake, and last the price. Price only blocks when the world
        /// inventory holds none of the item; with one in stock, cash is not compared.
        /// </summary>
        string disabled(Equipment e, Enemy tgt = null)
        {
            var fail = e.DisabledString(player);
            if (fail != null)
                return fail;
            else if (tgt != null && !e.ValidEnemy(tgt))
                return tgt.ProtectedString(e) ?? "Useless against this adversary";
            else if (player.Has(e))
                return "Already equipped";
            else if (!e.consumable && player.encumbered)
                return "Max 4 items equipped";
            else if (!player.MayTake(e))
                return "Max 2 weapons equipped";
            else if (Game.World.Inventory.Get(e) == 0 && Game.World.Cash < e.price)
                return "Too expensive";
            else return null;
        }
        /// <summary>
        /// Runs the whole disabled chain again, so Draw evaluates it twice per row.
        /// </summary>
        bool enabled(Equipment e, Enemy tgt = null)
        {
            return disabled(e, tgt) == null;
        }
        /// <summary>
        /// Both arguments are optional; xwidth 170 and height 1340 fix the sheet's size.
        /// </summary>
        public Shoppe(Avatar p = null, List<Equipment> inv = null)
        {
            player = p;
            inventory = inv;
            xwidth = 170;
            height = 1340;
        }
        public void ClickItem(Equipment i)
        {
            // Only redirects an info view that is already open; a click here never opens one.
            if (Game.GUI.view_info != null)
                Game.GUI.view_info = i;
            // Items outside a given inventory can still be viewed but not selected.
            if (inventory != null && !inventory.Contains(i))
                return;
            selected = i;
        }
        /// <summary>
        /// b is the button from the click action. Button 1 opens the info view on the spell's
        /// flask, while other buttons only update a view that is already open.
        /// </summary>
        public void SelectSpell(int b, Spell spell)
        {
            if (b == 1 || Game.GUI.view_info != null)
                Game.GUI.view_info = spell.flask;
            selected_spell = spell;
            selected_flask = spell.flask;
        }
        /// <summary>
        /// Draws a framed 32x40 icon at the right edge of the current row without moving position,
        /// and makes it a click area that navigates to the actor.
        /// </summary>
        public void DrawPortrait(Actor act)
        {
            int x = right - 32;
            int y = position;
            g.FillRectangle(Drawing.SatBrush(Color.White), x, y, 32, 40);
            g.DrawImage(act.icon.bitmap, x + 2, y + 2, 28, 36);
            g.DrawRectangle(Pens.Black, x, y, 32, 40);
            g.SurfaceRectangleFunc(delegate (int b)
            {
                Game.GUI.Navigate(act);
                return true;
            }, x, y, 32, 40);
        }

        /// <summary>
        /// yo goes into the transform before anything is drawn, so every row scrolls. start keeps
        /// the top row for the arrow strip drawn at the end.
        /// </summary>
        public override void Draw(Graphics g)
        {
            g.TranslateTransform(0f, yo);
            base.Draw(g);
            int start = position;

            // Target is non-null during a fight; it changes which spells are offered and which
            // items count as useful.
            Enemy target = Game.Tale.Target;

            if (tab == "spells")
            {
                // The heading is indented 16 so it clears the < arrow drawn over the same row
                // later.
                xmargin += 16;
                TextLine("Spells", Color.White, Color.Gray, FancyText.Font0B, 15, null);
                xmargin -= 16;
                position += 5;
                // Spell power passed on is at least 1, even when the player's value is zero or
                // negative.
                int power = Math.Max(1, player.spell_power);
                // In a fight the target's challenge supplies the spells; otherwise a fixed list of
                // spell names at Ritual.Vortex is used.
                var available = target != null ? target.challenge.Spells(power, true) : Game.Apothecary.ListSpells("resolve,unlock,perception,strength,speed,blessing", Ritual.Vortex, power);
                if (available.Any())
                {
                    foreach (var name in available.Select(s => s.name).Distinct())
                    {
                        int x = 15;
                        var spells = available.Where(s => s.name == name).ToList();
                        // Sorted ascending by flask power, ties broken by potion count.
                        spells.Sort((xf, yf) => {
                            var d = xf.flask.power - yf.flask.power;
                            if (d == 0)
                                d = xf.flask.potions.Count - yf.flask.potions.Count;
                            return d;
                        });
                        // Only the first 10 variants after sorting are shown; more than 7 packs
                        // the icons closer.
                        spells = spells.Take(10).ToList();
                        bool big = spells.Count > 7;
                        // Columns run from power 1 to the highest power present, one group per
                        // level.
                        int most = spells.Max(f => f.power);
                        bool started = false;
                        TextLine(name, Color.White, Color.Black, FancyText.Font02B, 10);
                        FillLine(Drawing.Gray(40), 28);
                        int inc = 20;
                        if (big) inc = 15;
                        if (spells.Count > 10) inc = 10;
                        // Example with powers 1, 1, 3: the flasks land at x 15 and 35 (inc 20).
                        // Level 2 draws a divider at x 48 and moves x to 65, but it has no flasks,
                        // so level 3 draws no divider and its flask lands at 65.
                        for (int l = 1; l <= most; l++)
                        {
                            if (started)
                            {
                                g.FillRectangle(Brushes.LightGray, left + x - 7, position, 5, 33);
                                if (big) x += 5;
                                x += 10;
                            }
                            started = false;
                            foreach (var f in spells.Where(f => f.power == l))
                            {
                                // clkover is set only for the DrawVisual call and cleared right
                                // after, so the flask keeps no handler outside this draw.
                                f.flask.clkover = Core.NewClickAction(f, delegate (Core.ClickAction ca)
                                {
                                    SelectSpell(ca.btn, ca.obj as Spell);
                                    return true;
                                });
                                float scale = 0.08f;
                                // Scale 0.095 instead of 0.08 marks the exact flask chosen through
                                // SelectSpell, matched by flask, name and power.
                                if (selected_spell != null && selected_flask == f.flask && selected_spell.name == f.name && selected_spell.power == f.power)
                                {
                                    scale = 0.095f;
                                }
                                DrawVisual(f.flask, x, 22, scale);
                                f.flask.clkover = null;
                                x += inc;
                                started = true;
                            }
                        }
                        position += 32;
                    }
                }
                // Only the first script's troubles are considered.
                var script = Script.Index.FirstOrDefault();
                int drain = Ritual.Drain;
                if (drain > 0 || script != null && script.troubles.Any())
                {
                    TextLine("Global Effects", Color.White, Color.Gray, FancyText.Font0B, 15);
                    position += 3;
                    if (drain > 0)
                    {
                        // Spell.Name receives drain + 1.
                        TextLine("Vortex Drain: " + Spell.Name("", drain + 1), Color.White, Color.Gray, FancyText.Font02B, 10);
                        position += 3;
                    }
                    if (script != null)
                    {
                        var info = Game.GUI.HistoryBits.Get(script);
                        if (info != null)
                            TextLines(info.bits);
                    }
                }

                // The tab's tutorial text is always appended, even when no spells are listed.
                TextLines(Game.Tutorial.Index["spells"].info);
            }
            else if (tab == "allies")
            {
                xmargin += 16;
                TextLine("Contacts", Color.White, Color.Gray, FancyText.Font0B, 15);
                xmargin -= 16;
                position += 3;
                // Only allies with a nonzero combat cost are listed.
                var all = Game.World.Actors.Where(a => a.ally && a.combat_cost != 0).ToList();
                // Available actors come first, then actors in ascending cost order.
                all.Sort((x, y) =>
                {
                    if (x.available != y.available)
                        return x.available ? -1 : 1;
                    return x.combat_cost - y.combat_cost;
                });
                // Pass 0 lists friendly contacts and pass 1 lists the rest. The Retainers heading
                // appears only when pass 1 has entries.
                for (int i = 0; i < 2; i++)
                {
                    var list = all.Where(a => a.friendly == (i == 0)).ToList();
                    if(list.Any() && i == 1)
                    {
                        TextLine("Retainers", Color.White, Color.Gray, FancyText.Font0B, 15);
                        position += 3;
                    }
                    foreach (var a in list)
                    {
                        Color bg = a.friendly ? Color.FromArgb(32, 32, 32) : Color.Black;
                        bool high = a.available;
                        Color c = high ? Color.White : Color.LightGray;
                        // Once the player has any ally, every row is greyed, and the click handler
                        // no longer changes selected_actor.
                        if (player.allies.Any())
                        {
                            c = Color.LightGray;
                            bg = Color.Gray;
                            high = false;
                        }
                        else if (a == selected_actor)
                        {
                            // The selected row turns orange-red only when the actor is available;
                            // otherwise it is grey.
                            if (a.available)
                                bg = Color.OrangeRed;
                            else
                            {
                                c = Color.LightGray;
                                bg = Color.Gray;
                            }
                        }
                        TextLine(a.name, c, bg, Core.NewClickAction(a, delegate (Core.ClickAction ac)
                        {
                            Actor t = ac.obj as Actor;
                            if (!t.available)
                                Game.World.Message((t.unavailable ?? t.prevented).Capitalize());
                            if (!player.allies.Any())
                                selected_actor = t;
                            if (Game.GUI.view_info != null || ac.btn == 1)
                                Game.GUI.view_info = t;
                            return true;
                        }));
                        // Steps back one line so the right-aligned price shares the name's row.
                        position -= autoline;
                        TextLineR("$" + a.combat_cost, c, Color.LightGray);
                        position += 2;
                        // From this row top each entry takes exactly 42 pixels, the portrait's 40
                        // plus 2, whatever the job and equipment lines used.
                        int y = position;
                        DrawPortrait(a);
                        if (a.job != null)
                            TextLine(a.job.type.Capitalize(), high ? Color.Black : Color.Gray);
                        foreach (var eq in a.equipment)
                        {
                            // Equipment text is dark only when the row is highlighted and the item
                            // is useful and valid against the target.
                            TextLine(eq.name.Capitalize(), high && eq.useful && eq.ValidEnemy(Game.Tale.Target) ? Color.Black : Color.Gray, FancyText.Font02B, 10);
                        }
                        position = y + 42;
                    }
                }
                position += 2;
                TextLines(Game.Tutorial.Index["contact"].info);
                TextLines(Game.Tutorial.Index["retainer"].info);
            }
            else
            {
                // Every other tab value lands here. The analysis tab uses the investigation group
                // order, and any other value uses the weapon order.
                var order = tab == "analysis" ? OrderAna : OrderWpn;
                if (player != null && player.can_consume)
                {
                    // Consumables become the second group; the insert goes into order.Clone()
                    // rather than the static list.
                    order = order.Clone();
                    order.Insert(1, "consumable");
                }
                bool first = true;
                foreach (var typ in order)
                {
                    // Items are matched by exact class and keep their source order.
                    var items = (inventory ?? Equipment.Index.Concat(Equipment.Artefacts)).Where(i => i.cls == typ).ToList();
                    if (items.Any())
                    {
                        // Tomes and artefacts get maroon headings and never show the price column.
                        bool dk = typ == "tome" || typ == "artefact";
                        var h = dk ? Color.Maroon : Color.Black;
                        if(typ == "consumable")
                            h = Color.DarkRed;
                        // Only the heading label is renamed; typ itself still drives matching.
                        var typ2 = typ;
                        if(typ2 == "analysis")
                            typ2 = "investigation";
                        if(typ2 == "consumable")
                            typ2 = "apothecary";
                        // Only the first heading is indented, since only it shares the row with
                        // the arrows.
                        if (first) xmargin += 16;
                        TextLine(typ2.Capitalize(), Color.White, h, FancyText.Font0B, 15, null);
                        if (first) xmargin -= 16;
                        first = false;
                        position += 3;
                        foreach (var i in items)
                        {
                            string r = "";
                            string x = null;
                            bool en = true;
                            if (player != null)
                            {
                                x = disabled(i, target);
                                en = enabled(i, target);
                            }
                            r = i.name.Capitalize();
                            string pr = "$" + i.price;
                            int n = Game.World.Count(i);
                            Color cat = i.rare ? Color.Maroon : Color.Black;
                            Color cap = i.rare ? Color.OrangeRed : Color.Black;
                            // The name is padded or cut so that name plus price spans 24
                            // characters. Example: "$120" is 4 characters, so the name becomes
                            // exactly 20.
                            if (!dk && i.standard)
                            {
                                int cts = 24 - pr.Length;
                                while (r.Length < cts) r += " ";
                                r = r.Substring(0, cts);
                                r += pr;
                            }
                            // Four looks: selected and enabled, selected but disabled, enabled,
                            // and disabled.
                            if (i == selected && en) TextLine(r, Color.White, cap, i);
                            else if (i == selected) TextLine(r, Color.LightGray, cat, i);
                            else if (en) TextLine(r, cat, Color.Gray, i);
                            else TextLine(r, i.rare ? Color.Maroon : Color.LightGray, Color.Gray, i);
                            position += 1;
                            // The right-aligned line shows the disabled reason if there is one.
                            // Otherwise it shows the origin for rare items, or Office Inventory,
                            // followed by the count in stock.
                            string o = (n < 1 ? "None" : "x " + n);
                            string org = i.rare ? i.origin.Capitalize() : "Office Inventory";
                            TextLineR(x ?? (org + ": " + o), en ? cat : Color.Gray, FancyText.Font02B, 10);
                        }
                        position += 5;
                    }
                }
            }

            // The content height is recorded, then position rewinds so the arrow strip is drawn
            // over the first row.
            content = position;
            position = start;

            // Black click strips at the top call Prev and Next; the < and > glyphs are drawn over
            // them 2 pixels lower.
            FillLine(Color.Black, 14, 15, delegate (int b)
            {
                Prev();
                return true;
            });
            FillLineR(Color.Black, 14, 15, delegate (int b)
            {
                Next();
                return true;
            });
            xmargin += 2;
            position = start + 2;
            TextLine("<", Color.White, Color.LightGray, null);
            position = start + 2;
            TextLineR(">", Color.White, Color.LightGray, null);
            xmargin -= 2;
        }

        /// <summary>
        /// True while a target exists and the stage is set and is neither exit nor win.
        /// </summary>
        public bool isbattle
        {
            get
            {
                return Game.Tale.Target != null && Game.Tale.Stage != null && Game.Tale.Stage != "exit" && Game.Tale.Stage != "win";
            }
        }
        /// <summary>
        /// A tab missing from the current order gives IndexOf -1, so Prev wraps to the last tab
        /// while Next goes to the first.
        /// </summary>
        public void Prev()
        {
            selected = null;
            selected_spell = null;
            selected_actor = null;
            var order = isbattle ? OrderTabWpn : OrderTabAna;
            int i = order.IndexOf(tab);
            i--;
            Game.GUI.Paper();
            if (i < 0)
                tab = order.Last();
            else
                tab = order[i];
        }
        public void Next()
        {
            selected = null;
            selected_spell = null;
            selected_actor = null;
            var order = isbattle ? OrderTabWpn : OrderTabAna;
            int i = order.IndexOf(tab);
            i++;
            Game.GUI.Paper();
            if (i >= order.Count)
                tab = order.First();
            else
                tab = order[i];
        }

        /// <summary>
        /// Group orders for the equipment branch and the two tab cycles; the non-battle cycle has
        /// no allies tab.
        /// </summary>
        static List<string> orderWpn = "weapon,artefact,occult,miscellaneous".MakeFlags(',');
        static List<string> orderAna = "analysis,tome,outfit,miscellaneous".MakeFlags(',');
        static List<string> orderTabWpn = "weapon,analysis,spells,allies".MakeFlags(',');
        static List<string> orderTabAna = "analysis,weapon,spells".MakeFlags(',');

        public static List<string> OrderWpn { get { return orderWpn; } }
        public static List<string> OrderAna { get { return orderAna; } }
        public static List<string> OrderTabWpn { get { return orderTabWpn; } }
        public static List<string> OrderTabAna { get { return orderTabAna; } }
    }
}
