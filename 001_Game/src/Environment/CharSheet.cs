/*
 * Draws a scrollable panel for one Avatar and handles the clicks on it. DrawContent walks the
 * inherited `position` cursor down the sheet, drawing each row in turn: the name with bonus
 * pluses, a condition line, spells or allies, and grouped equipment. It then draws either an
 * effects-and-skills page or an order menu with a portrait, depending on the shared Flip flag.
 * Rows are made clickable by pairing TextLine with a FuncLine, a click action or a Tale.command.
 * Drink, Buy, Consume and Sell act on whatever Game.GUI.Shop currently has selected, changing the
 * avatar and the world; each returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Library;
using Game;
using Engine;
using Drama;
using static Engine.FancyText;
using static Engine.Drawing;
using static Engine.Core;

namespace Environment
{
    /// <summary>
    /// A sheet for a single avatar; `player` must be set before DrawContent or any handler runs,
    /// because almost every member reads it.
    /// </summary>
    public class CharSheet : ScrollableSheet
    {
        /// <summary>
        /// The avatar shown; the properties `inventory` and `sheet` read it directly.
        /// </summary>
        public Avatar player;
        /// <summary>
        /// Aliases the avatar's own equipment list, so Add and Remove here change the avatar
        /// itself, not a copy.
        /// </summary>
        public List<Equipment> inventory { get { return player.equipment; } }
        public Equipment selected;
        /// <summary>
        /// Fixed row order of the in-tale menu. Each entry is matched by text against
        /// Tale.Commands, so a string that does not equal a command's text always draws as a gray,
        /// inert row.
        /// </summary>
        public static List<string> Order = "Continue,Investigate,Follow,Engage,Take Photo,Equip,Office" . MakeFlags();
        /// <summary>
        /// Fixed row order of the menu used while the avatar is at no location; it is matched the
        /// same way as Order.
        /// </summary>
        public static List<string> OrderHome = "Laboratory,Therapy,Hospital,Sleep,Read Tome,Train Magic,Equip" . MakeFlags();
        /// <summary>
        /// Static, so it is shared by every CharSheet: clicking any sheet's title switches all
        /// sheets between the effects/skills page and the order page.
        /// </summary>
        public static bool Flip = false;
        /// <summary>
        /// True while the avatar has no current location, which the order page labels "Office"; it
        /// gates the recovery hints and the home menu.
        /// </summary>
        public bool sheet { get { return player.at == null; } }
        public CharSheet() { xwidth = 175; height = 420; ylim = 100; }

        /// <summary>
        /// Assigns the shop's selected spell to the avatar's first spell slot when may_drink
        /// allows, otherwise to the second slot when may_xdrink allows. Only after an assignment
        /// are the selection cleared and the flask removed from Game.Apothecary.
        /// </summary>
        public bool Drink(int b)
        {
            if (Game.GUI.Shop != null && Game.GUI.Shop.selected_spell != null)
            {
                Game.GUI.view_info = null;
                var c = Game.GUI.Shop.selected_spell;

                if (player.may_drink) player.spell = c;
                else if (player.may_xdrink) player.xspell = c;
                else
                {
                    // Neither slot is allowed. A non-enchanter (magic zero or less) loses the
                    // selection and gets the message. An enchanter keeps the selection and gets no
                    // feedback from this handler.
                    if (player.magic <= 0)
                    {
                        Game.GUI.Shop.selected_spell = null;
                        Stock.Player.Speak ("Only enchanters and allies may use potions as spells!", false);
                    }
                    return true;
                }

                Game.GUI.Shop.selected_spell = null;
                // Runs only after a slot was assigned, so a refused drink never uses up the flask.
                Game.Apothecary.Remove(c.flask);
                Audio.Play("drink");
            }

            return true;
        }
        /// <summary>
        /// Adds the shop's selected item to the avatar only when it is not already held and MayTake
        /// accepts it; a duplicate or refused item does nothing apart from clearing view_info.
        /// </summary>
        public bool Buy(int b)
        {
            if (Game.GUI.Shop != null && Game.GUI.Shop.selected != null)
            {
                Game.GUI.view_info = null;
                Equipment e = Game.GUI.Shop.selected;
                if (!player.Has(e) && player.MayTake(e))
                {
                    inventory.Add(e);
                    Audio.Play("equip", true);
                    // World.Equip is called after the item is added to the avatar's list.
                    Game.World.Equip(e);
                }
            }
            return true;
        }
        /// <summary>
        /// Applies the selected consumable only if it Treats the avatar as a whole. Each condition
        /// is then cleared separately, so one item can cure only some of a wound, mental state,
        /// curse and horror.
        /// </summary>
        public bool Consume(int b)
        {
            if (Game.GUI.Shop != null && Game.GUI.Shop.selected != null)
            {
                Game.GUI.view_info = null;
                Equipment c = Game.GUI.Shop.selected;

                if (c.cls == "consumable" && c.Treats(player))
                {
                    if (c.Treats(player.wound)) player.wound = null;
                    if (c.Treats(player.mental)) player.mental = null;
                    if (c.Treats(player.curse))
                    {
                        // The curse and its `cursed` link are cleared together; the condition text
                        // drawn later reads cursed.atname whenever curse is zombified or haunted.
                        player.curse = null;
                        player.cursed = null;
                    }
                    if (c.Treats(player.horror)) player.horror = 0;
                    // Replaces any earlier affliction with a random side effect of this item. The
                    // null check below covers a pick that gives null, in which case nothing is
                    // announced.
                    player.affliction = c.afflictions.RndSafe();
                    if (player.affliction != null) player.Speak("*is afflicted with \"" + player.affliction.Capitalize() + "\" side effect.", true);
                    Audio.Play("drink");
                    Game.World.Equip(c);
                }
            }
            return true;
        }
        /// <summary>
        /// Takes the selected item off the avatar and passes it to World.Store; an item the avatar
        /// does not hold is ignored.
        /// </summary>
        public bool Sell(int b)
        {
            if (Game.GUI.Shop != null && Game.GUI.Shop.selected != null)
            {
                Game.GUI.view_info = null;
                Equipment e = Game.GUI.Shop.selected;
                if (player.Has(e))
                {
                    Equipment f = Game.GUI.Shop.selected;
                    inventory.Remove(f);
                    Audio.Play("equip", true);
                    Game.World.Store(f);
                }
            }
            return true;
        }
        /// <summary>
        /// Decides whether the shop may equip or buy an item, checking in order. The item must be
        /// stocked (when the shop has an inventory list), useful and not disabled for this avatar.
        /// A consumable then passes straight away, since it is used rather than held. Any other
        /// item passes only if it is not held yet and MayTake allows it.
        /// </summary>
        bool enabled(Equipment e)
        {
            if (Game.GUI.Shop.inventory != null && !Game.GUI.Shop.inventory.Contains(e)) return false;
            if (!e.useful) return false;
            if (e.DisabledString(player) != null) return false;
            if (e.consumable) return true;
            return !player.Has(e) && player.MayTake(e);
        }

        /// <summary>
        /// Draws the whole sheet top to bottom; every row moves `position` down. `content` marks
        /// where the upper section ends and `print_content` where the whole sheet ends.
        /// </summary>
        public override void DrawContent(Graphics g)
        {
            base.DrawContent(g);

            List<CombatOrder> OrderOptions = new List<CombatOrder>();
            Color mc;
            Color sc;

            String title = player.name;
            string bonus = "";
            // `character` means the battle panel is visible and this is the tale's own player.
            // `ally` is true for every sheet while the battle panel is hidden, and otherwise only
            // for the player.
            bool character = !GUI.Battle.hide && player == Game.Tale.Player;
            bool ally = GUI.Battle.hide || player == Game.Tale.Player;
            Enemy j = ally ? player.c_enemy : null;
            // One "+" per point of Bonus plus SupBonus, shown only for an ally facing a c_enemy;
            // for example Bonus 2 and SupBonus 1 give "+++". A negative total shows nothing.
            int bonusCount = Game.Tale.Bonus + Game.Tale.SupBonus;

            if (j != null && bonusCount >= 0)
                for (int i = 0; i < bonusCount; i++) bonus += "+";

            // An eliminated avatar's name is drawn in the background colour so it fades out; mc
            // also tints many later rows.
            mc = player.eliminated == null ? Color.White : bgrnd;

            TextLine(title, mc, Color.Gray, Engine.FancyText.Font0B, 15);
            // Moving back up one row makes the right-aligned bonus share the title's line.
            position -= 15;
            TextLineR(bonus, mc, Color.LightGray, Engine.FancyText.Font0B, 15);

            // Clicking the title row flips the static page flag for every sheet.
            FuncLine((int b) =>
            {
                Flip = !Flip;
                return true;
            } , 15);

            // A sheet opened as GUI.ViewChar for someone other than the main character gets a
            // small close icon at the top right that clears ViewChar.
            if (!character && player == GUI.ViewChar)
            {
                Sprites.MiniIcons.Blit(g, 6, right - 15, position - 14, 0);
                g.SurfaceRectangleFunc((int b) =>
                {
                    GUI.ViewChar = null;
                    return true;
                }, right - 15, position - 14, 14, 14);
            }

            position += 4;
            // Records where the condition block starts, so the code below can tell whether
            // anything was drawn and add spacing.
            int cp = position;

            string hurt = null;
            Color clr = Color.DarkRed;
            sc = Color.Black;

            // A zombified avatar skips mental and horror text entirely. Otherwise a mental state
            // wins, then horror above 85 reads "paranoid". Lower bands need more than 70, 50, 25
            // or 10 points, so horror 60 reads "shaken" in indigo and horror 10 or less adds
            // nothing.
            if (player.curse != "zombified")
            {
                if (player.mental != null)
                {
                    hurt = player.mental;
                    clr = Color.Black;
                }
                else if (player.horror > 85)
                {
                    hurt = "paranoid";
                    clr = Color.Black;
                }
                else
                {
                    if (player.horror > 70)
                        hurt = "terrified";
                    else if (player.horror > 50)
                        hurt = "shaken";
                    else if (player.horror > 25)
                        hurt = "disturbed";
                    else if (player.horror > 10)
                        hurt = "uneasy";

                    if (hurt != null) clr = Color.Indigo;
                }
            }

            // A wound drops any horror or mental text when the avatar also misses a turn. It is
            // appended only when there is no curse, or the avatar is broken; the colour follows
            // the wound kind, then miss_turn, then broken.
            if (player.wound != null)
            {
                if (player.miss_turn != null) hurt = null;

                if (player.curse == null || player.broken != null)
                {
                    if (player.wound.IsContainedIn("posessed"))
                        clr = Color.DarkTurquoise;
                    else if (player.wound.IsContainedIn("depressed,catatonic,fatigued,crazy,horrified"))
                        clr = Color.Indigo;
                    else if (player.miss_turn != null)
                        clr = Color.Gray;
                    else if (player.broken != null)
                        clr = Color.Black;

                    // The prefix joins with a comma only if text already exists; appending to a
                    // null string gives just the wound, as C# concatenation treats null as empty.
                    hurt += (hurt != null) ? ", " : "";
                    hurt += player.wound.Capitalize();
                }
            }

            if (player.curse != null)
            {
                // The curse is appended only while hurt holds at most one item, so the line never
                // lists three. For example "shaken" with curse "haunted" becomes "shaken,
                // Haunted", but the colour changes regardless.
                if (hurt == null || !hurt.Contains(",")) hurt += ((hurt != null) ? ", " : "") + player.curse.Capitalize();

                if (player.curse == "zombified")
                    clr = Color.DarkGreen;
                else if (player.curse == "haunted")
                    clr = Color.DarkTurquoise;
            }

            // Elimination wipes the condition line; without a location, cost rows are drawn
            // instead, each label paired with a right-aligned price on the same line.
            if (player.eliminated != null)
            {
                hurt = null;
                clr = Color.Black;
            }
            else if (player.at == null)
            {
                position -= 2;

                if (player.hospital)
                {
                    int F = Tale.cost_firstaid(player);
                    TextLine("Hospital cost:", Engine.FancyText.Font02B, 10);
                    position -= 10;
                    TextLineR("$" + F, Engine.FancyText.Font02B, 10);
                }

                if (player.therapy)
                {
                    int t = Tale.cost_therapy(player);
                    TextLine("Therapy cost:", Engine.FancyText.Font02B, 10);
                    position -= 10;
                    TextLineR("$" + t, Engine.FancyText.Font02B, 10);
                }

                if (player.available)
                {
                    // Magic training cost is listed only when xp_limit is positive.
                    int c = player.xp_limit;
                    if (c > 0)
                    {
                        TextLine("Magic training cost:", Engine.FancyText.Font02B, 10);
                        position -= 10;
                        TextLineR("$" + c, Engine.FancyText.Font02B, 10);
                    }
                }
            }

            if (hurt != null)
            {
                // Recovery hints appear only on the office sheet of a non-eliminated avatar. The
                // zombified and haunted texts read cursed.atname, so cursed must be set whenever
                // curse has either value.
                if (sheet && player.eliminated == null)
                {
                    string reduced = null;

                    if (player.curse == "zombified")
                        reduced = "slay the " + player.cursed.atname + " zombie to release the curse";
                    else if (player.curse == "haunted")
                        reduced = "exorcise the " + player.cursed.atname + " phantom to release the curse";
                    else if (player.miss_turn != null)
                        reduced = "unavailable for this chapter";
                    else if (player.wound != null || player.horror > 70)
                        reduced = "may not engage";

                    if (reduced != null)
                    {
                        reduced = reduced.Capitalize() + ".";
                        // The hint is wrapped at 32 characters per line before drawing.
                        foreach (string l in reduced.LineBreak(32))
                            TextLine(l, Engine.FancyText.Font02B, 10);
                        position++;
                    }

                    if (player.healable != null)
                    {
                        // Only the first healer that is an ally and can be run into is offered,
                        // even when several qualify.
                        List<Actor> healers = player.healers.Where((Actor h) => h.ally && h.mayruninto).ToList();
                        if (healers.Any())
                        {
                            Actor h = healers[0];
                            TextLine("Call " + h.name + ".", Color.Black, Color.Orange, Engine.FancyText.Font02B, 10);
                            FuncLine((int b) =>
                            {
                                // Clicking sets the healer's blocked value and announces the job,
                                // plus a healing item if Healing returns one. The message is built
                                // before any condition is cleared, so it still names
                                // player.healable.
                                h.blocked = 1440;
                                List<string> l = new List<string>();
                                l.Add(h.job.name);
                                Equipment e = h.Healing(player.healable);
                                if (e != null) l.Add(h.meta.ToString("pronoun", '\'') + " " + e.name);

                                Game.World.Message("Aided by the " + l.ToListingAnd() + ", " + player.name + " is no longer " + player.healable + ".", true);

                                // Conditions are compared by text: every slot equal to healable is
                                // cleared, so a wound and a mental state with the same text both
                                // go.
                                if (player.healable == player.wound)
                                    player.wound = null;

                                if (player.healable == player.mental)
                                    player.mental = null;

                                if (player.healable == player.curse)
                                {
                                    player.curse = null;
                                    player.cursed = null;
                                }

                                return true;
                            }, 10);
                            position += 4;
                        }
                    }
                }

                // The gathered condition is drawn once, capitalised, in the colour chosen above.
                TextLine(hurt.Capitalize(), mc, clr);
                position += 2;

                if (player.phobia != null)
                {
                    string phobia = "Phobia: " + player.phobia.Capitalize();
                    // The whole line, "Phobia: " prefix included, is cut to 23 characters, which
                    // leaves 15 characters for the phobia itself.
                    int key = 23;
                    if (phobia.Length > key)
                    {
                        phobia = phobia . Substring(0, key);
                    }

                    TextLine(phobia, mc, Color.Black);
                    position += 2;
                }
            }

            if (player.spell != null)
            {
                clr = Color.OrangeRed;
                // A spell without a valid target state is drawn gray instead of orange-red; the
                // second spell below follows the same rule.
                if (player.valid_spell == null) clr = Color.Gray;
                TextLine(player.spell.name.Capitalize(), mc, clr);
                position += 2;
            }

            if (player.xspell != null)
            {
                clr = Color.OrangeRed;
                if (player.valid_xspell == null) clr = Color.Gray;
                TextLine(player.xspell.name.Capitalize(), mc, clr);
                position += 2;
            }
            else foreach (Actor a in player.allies)
                {
                    TextLine(a.name, mc, Color.Gray, a);
                    position += 2;
                }

            // Picks the list to display. During encounter or stealth an ally sees
            // all_equipment_all, but never while the shop is open. An avatar with a stash sees
            // stash_items.
            bool aux_eqipment = ally && (Game.Tale.Stage == "encounter" || Game.Tale.Stage == "stealth");
            bool shop = ally && Game.GUI.Shop != null;
            bool displayStash = ally && player.stash;
            List<Equipment> le = player.equipment;

            if (shop) aux_eqipment = false;
            if (aux_eqipment) le = player.all_equipment_all;
            else if (displayStash) le = player.stash_items;

            // Works on a copy so removing the weapon and utility in use does not change the
            // avatar's list; those two are drawn by PersonalEquipment instead. Only the first
            // matching entry is removed.
            if (aux_eqipment || !displayStash)
            {
                le = new List<Equipment>(le);
                if (player.using_weapon != null) le.Remove(player.using_weapon);
                if (player.using_utility != null) le.Remove(player.using_utility);
            }

            // Items are grouped by name; each distinct name becomes one row.
            List<string> distinct = !le.Any() ? new List<string>() : le.Select((Equipment e) => e.name).Distinct().ToList();

            if (player.stash)
            {
                TextLine("Hidden stash found!", System.Drawing.Color.Black, System.Drawing.Color.Orange, null);
                // Clicking the stash notice calls ClearStash on the avatar.
                FuncLine((int b) =>
                {
                    player.ClearStash();
                    return true;
                }, autoline);
                position += 2;
            }

            // Adds a gap only if some row was drawn since `cp`, then resets `cp` for the equipment
            // block.
            if (cp != position) { position += 2; cp = position; }

            foreach (var en in distinct)
            {
                // The group count and a representative: the first item with that name decides
                // rarity, usefulness and what a click targets. For example three items named
                // "flare" draw "3 x Flare".
                int count = le.Count((Equipment e) => { return e.name == en; });
                Equipment first = le . First((Equipment e) => { return e.name == en; });
                bool rare = first.rare;
                string c = en.Capitalize();
                c = count + " x " + c;

                // Outside the stash view, an item that cannot be used against the current target
                // is gray, as is any item that is not useful; rarity colour takes priority over
                // gray.
                bool unusable = !displayStash && Game.Tale.Target != null && !first.ValidEnemy(Game.Tale.Target);
                unusable |= !first.useful;

                var ca = first.NewClickAction((ClickAction cac) =>
                {
                    // Button 1 opens the item's info view; any other button selects the item in
                    // the shop, and only while the shop is still open.
                    if (cac.btn == 1)
                        GUI.ViewInfo = cac.obj as Equipment;
                    else if (shop && GUI.Shop != null)
                        GUI.Shop.ClickItem(cac.obj as Equipment);
                    return true;
                });

                // The shop's selected item is highlighted with a black background.
                if (shop && GUI.Shop.selected == first)
                    TextLine(c, rare ? Color.OrangeRed : unusable ? Color.Gray : mc, Color.Black, Font02B, 10, ca);
                else
                    TextLine(c, rare ? Color.Maroon : unusable ? Color.Gray : Color.Black, Font02B, 10, ca);
            }

            if (player.stash && player.stash_money > 0)
                TextLine("1 x $" + player.stash_money, System.Drawing.Color.Black, Engine.FancyText.Font02B, 10);

            // Adds a closing gap only when equipment rows were drawn, then records the end of the
            // upper section.
            if (position != cp) position += 3;

            content = position;

            bool showMoney = false;

            if (Flip)
            {
                TextLine("Temporary Effects", mc, Gray(64), Font0B, 15);
                position += 2;

                bool items = false;

                if (player.affliction != null)
                {
                    position += 2;
                    items = true;
                    TextLine(player.affliction . CapitalizeAll(), Color.White, Color.Black);
                }

                if (player.boost != null)
                {
                    position += 2;
                    items = true;
                    TextLine(player.boost.name, Color.White, Color.Indigo);
                }

                // Lists the spell names of Trouble.Good, each named with its trouble's
                // spell_power; these effects are the same on every sheet.
                Trouble.Good.Run((Trouble t) =>
                {
                    t.spell.Run((string s) =>
                    {
                        position += 2;
                        items = true;
                        TextLine(Library.Challenge.Spell.Name(s, t.spell_power), Color.White, Color.Indigo);
                    });
                });

                // A section with entries gets a wider gap after it than an empty one.
                position += items ? 4: 2;


                items = false;

                TextLine("Skills", mc, Gray(64), Font0B, 15);
                position += 2;

                if (player.magic > 0)
                {
                    position += 2;
                    items = true;
                    TextLine("Level " + player.magic + " Enchanter", mc, Color.OrangeRed);
                }

                // Willpower and fighting are shown only above 5, at their excess; will 7 is named
                // as Willpower level 2.
                if (player.will > 5)
                {
                    position += 2;
                    items = true;
                    TextLine(Library.Challenge.Spell.Name("Willpower", player.will - 5), mc, Color.OrangeRed);
                }

                if (player.fight > 5)
                {
                    position += 2;
                    items = true;
                    TextLine(Library.Challenge.Spell.Name("Fighter", player.fight - 5), mc, Color.OrangeRed);
                }

                if (player.ability != null)
                {
                    position += 2;
                    items = true;
                    TextLine(player.ability.name, Color.White, Color.OrangeRed);
                }

                position += items ? 4 : 2;

                // The description is wrapped at 40 characters per line.
                foreach (string l in player.desc.LineBreak(40))
                    TextLine(l, Color.Black, FancyText.Font03B, 8);

                position += 2;

                TextLine("Personal Equipment", mc, Color.Gray, Font0B, 15);
                position += 4;

                PersonalEquipment();
            }
            else
            {
                // The heading shows a busy report first, then the location ("Office" with none),
                // then the elimination reason.
                string place = player.at == null ? "Office" : player.at.name.Capitalize();

                if (player.busy_report != null)
                    TextLine(player.busy_report.Capitalize(), Color.LightGray, Color.Gray, Font0B, 15);
                else if (player.eliminated == null)
                    TextLine(place, mc, Gray(64), Font0B, 15);
                else TextLine(player.eliminated.Capitalize(), mc, Color.Black, Font0B, 15);

                position += 4;
                // Remembers the menu's top so the portrait can be drawn beside it later.
                int pos = position;
                List<string> order = null;

                bool buyMenu = false;

                mc = buyMenu ? bgrnd : mc;
                sc = buyMenu ? Color.Gray : Color.Black;

                // Shop menu for an ally. Equip is live when the item is enabled and still in world
                // stock (Count above zero). Buy is live only if Equip was not, and cash covers the
                // price. Both call the same handler, and consumables use Consume. For example a
                // consumable with zero stock but enough cash shows "Use" gray and "Buy & Use"
                // active.
                if (ally && GUI.Shop != null)
                {
                    showMoney = true;

                    string drink, function, purchase;

                    drink = "Uninitiated";
                    function = "Equip";
                    purchase = "Buy";

                    // The drink label is "Uninitiated" by default, Drink at the avatar's spell
                    // power when a slot can be filled, and "Limit" for an enchanter with no free
                    // slot.
                    if (player.may_drink || player.may_xdrink)
                        drink = Library.Challenge.Spell.Name("Drink", player.spell_power);
                    else if (player.magic > 0) drink = "Limit";

                    // Continue issues a Cancel order.
                    TextLine("Continue", mc, sc, new Tale.command(false) { order = CombatOrder.Cancel });
                    position += 2;

                    if (GUI.Shop.selected != null)
                    {
                        Equipment e = GUI.Shop.selected;
                        if (e.consumable) { function = "Use"; purchase = "Buy & Use"; }

                        bool bought = false;

                        if (enabled(e) && Game.World.Count(e) > 0)
                        {
                            TextLine(function, mc, sc);
                            if (e.consumable) FuncLine(Consume); else FuncLine(Buy);
                            bought = true;
                        }
                        else TextLine(function, Color.Gray, Color.LightGray);

                        position += 3;

                        if (enabled(e) && !bought && Game.World.Cash >= e.price)
                        {
                            TextLine(purchase, mc, sc);
                            if (e.consumable) FuncLine(Consume); else FuncLine(Buy);
                        }
                        else TextLine(purchase, Color.Gray, Color.LightGray);

                        position += 3;

                        // Store is live only for items in the avatar's own equipment list.
                        if (player.equipment.Contains(e))
                        {
                            TextLine("Store", mc, sc);
                            FuncLine(Sell);
                        }
                        else TextLine("Store", Color.Gray, Color.LightGray);

                        position += 3;

                        TextLine(drink, Color.Gray, Color.LightGray);
                        position += 3;
                        TextLine("Hire", Color.Gray, Color.LightGray);
                        position += 3;
                    }
                    else
                    {
                        TextLine("Equip", Color.Gray, Color.LightGray);
                        position += 3;
                        TextLine("Buy", Color.Gray, Color.LightGray);
                        position += 3;
                        TextLine("Store", Color.Gray, Color.LightGray);
                        position += 3;

                        // With a spell selected, the drink row is clickable even in its gray form,
                        // so Drink can show its refusal.
                        if (Game.GUI.Shop.selected_spell != null)
                        {
                            if (player.may_drink || player.may_xdrink)
                            {
                                if (buyMenu) TextLine(drink, mc, sc);
                                else TextLine(drink, mc, Color.OrangeRed);

                                FuncLine(Drink);
                                position += 3;
                            }
                            else
                            {
                                TextLine(drink, Color.LightGray, Color.Gray);
                                FuncLine(Drink);
                                position += 3;
                            }

                            TextLine("Hire", Color.Gray, Color.LightGray);
                            position += 3;
                        }
                        else
                        {
                            TextLine(drink, Color.Gray, Color.LightGray);
                            position += 3;

                            if (Game.GUI.Shop.selected_actor == null) TextLine("Hire", Color.Gray, Color.LightGray);
                            else
                            {
                                Actor e = Game.GUI.Shop.selected_actor;
                                // can_hire only picks the text colour; the click re-checks
                                // availability and cash itself.
                                bool can_hire = e.available && !(Game.World.Cash < e.combat_cost);
                                TextLine("Hire", Color.White, can_hire ? Color.Black : Color.Gray, e.NewClickAction((ClickAction ac) => {
                                    Game.GUI.view_info = null;
                                    Actor a = ac.obj as Actor;

                                    // An unavailable actor gets a reason message. A hire succeeds
                                    // only when the avatar has no allies yet and cash covers
                                    // combat_cost, which is then spent. The selection is cleared
                                    // in every case.
                                    if (!a.available) {
                                        if (a.unavailable != null)
                                            Game.World.Message(a.name + " is unavailable due to the following reason: \"" + a.unavailable.Capitalize() + "\".", false);
                                        else if (a.prevented != null)
                                            Game.World.Message(a.name + " may not join because the encounter is: \"" + a.prevented.Capitalize() + "\".", false);
                                    }
                                    else if (!(player.allies.Any()))
                                    {
                                        int c = a.combat_cost;
                                        if (Game.World.Cash >= c) {
                                            player.allies.Add(a);
                                            Audio.Play("equip", true);
                                            Game.World.Spend(c);
                                        }else Game.World.Message("Not enough cash...", false);
                                    }
                                    Game.GUI.Shop.selected_actor = null;
                                    return true;
                                }));
                            }

                            position += 3;
                        }
                    }

                    // Store All passes null to DropEquipment and is live only while the avatar
                    // holds equipment.
                    if (player.equipment.Any())
                    {
                        TextLine("Store All", mc, sc);
                        FuncLine((int b) =>
                        {
                            Game.GUI.view_info = null;
                            player.DropEquipment(null);
                            Audio.Play("equip", true);
                            return true;
                        });
                    }
                    else TextLine("Store All", Color.Gray, Color.LightGray);
                    position += 3;
                }
                else if (sheet || !ally)
                {
                    // Home orders: an available or sleepy avatar gets every option it qualifies
                    // for. Otherwise only one of hospital or therapy is offered, hospital first.
                    if (player.available || player.sleepy)
                    {
                        if (player.hospital)
                            OrderOptions.Add(CombatOrder.Hospital);

                        if (player.therapy)
                            OrderOptions.Add(CombatOrder.Therapy);

                        if (player.available && Tale.MayLaboratory)
                            OrderOptions.Add(CombatOrder.Laboratory);

                        if (player.sleepy)
                            OrderOptions.Add(CombatOrder.Sleep);

                        if (player.available && Game.World.MayRead)
                            OrderOptions.Add(CombatOrder.Read);

                        if (player.available && Game.World.Cash >= player.xp_limit)
                            OrderOptions.Add(CombatOrder.Train);

                        if (player.available && GUI.Battle.hide)
                            OrderOptions.Add(CombatOrder.Purchase);
                    }
                    else if (player.hospital)
                        OrderOptions.Add(CombatOrder.Hospital);

                    else if (player.therapy)
                        OrderOptions.Add(CombatOrder.Therapy);

                    order = OrderHome;
                }
                else
                {
                    order = Order;

                    // In-tale orders depend on the stage. In the follow stage Game.Tale.Instant
                    // must be an Actor, as its no_follow flag is read through a cast.
                    switch (Game.Tale.Stage)
                    {
                        case "follow":
                            OrderOptions.Add(CombatOrder.Continue);
                            if (player.about.parade == null && !(Game.Tale.Instant as Actor).no_follow)
                                OrderOptions.Add(CombatOrder.Follow);
                            OrderOptions.Add(CombatOrder.Purchase);
                            OrderOptions.Add(CombatOrder.Exit);
                            break;
                        case "triplet":
                            OrderOptions.Add(CombatOrder.Continue);
                            break;
                        case "encounter":
                            if (Game.Tale.Target == null)
                            {
                                OrderOptions.Add(CombatOrder.Investigate);
                                OrderOptions.Add(CombatOrder.Purchase);
                                OrderOptions.Add(CombatOrder.Exit);
                                showMoney = true;
                            }
                            else
                            {
                                // Facing a target, an avatar that may engage gets Attack, plus
                                // Purchase and Retreat when SupBonus is not negative. One that may
                                // not engage retreats, or has Attack as its only option when
                                // SupBonus is negative.
                                if (player.MayEngage(player.about.challenge))
                                {
                                    OrderOptions.Add(CombatOrder.Attack);
                                    if (Game.Tale.SupBonus >= 0)
                                    {
                                        OrderOptions.Add(CombatOrder.Purchase);
                                        OrderOptions.Add(CombatOrder.Retreat);
                                        showMoney = true;
                                    }
                                }
                                else
                                {
                                    if (Game.Tale.SupBonus >= 0)
                                        OrderOptions.Add(CombatOrder.Retreat);
                                    else
                                        OrderOptions.Add(CombatOrder.Attack);
                                }
                            }
                            break;
                        case "stealth":
                            OrderOptions.Add(CombatOrder.Attack);
                            // A photo can be taken once per tale, and only with a positive bonus.
                            if (Game.Tale.Bonus > 0 && !Game.Tale.PhotoTaken)
                                OrderOptions.Add(CombatOrder.TakePhoto);
                            if (Game.Tale.Bonus >= 0) OrderOptions.Add(CombatOrder.Retreat);
                            break;
                        case "exit":
                            OrderOptions.Add(CombatOrder.Exit);
                            break;
                        case "press":
                            OrderOptions.Add(CombatOrder.Press);
                            OrderOptions.Add(CombatOrder.Purchase);
                            OrderOptions.Add(CombatOrder.Exit);
                            break;
                        case "continue":
                            if (player.maimed == null)
                            {
                                if (player.about.challenge != null) OrderOptions.Add(CombatOrder.ContinueToInvestigate);
                                else OrderOptions.Add(CombatOrder.Continue);
                            }
                            OrderOptions.Add(CombatOrder.Purchase);
                            OrderOptions.Add(CombatOrder.Exit);
                            break;
                        case "win":
                            if (player.maimed == null)
                            {
                                OrderOptions.Add(CombatOrder.Continue);
                                OrderOptions.Add(CombatOrder.Purchase);
                                if (Game.Tale.EnemyWounded)
                                    OrderOptions.Add(CombatOrder.FollowMonster);
                            }
                            else
                            {
                                OrderOptions.Add(CombatOrder.Continue);
                                OrderOptions.Add(CombatOrder.Purchase);
                            }
                            break;
                        case "attacked":
                            OrderOptions.Add(CombatOrder.Continue);
                            if (player.about.challenge != null && player.MayEngage(player.about.challenge))
                                OrderOptions.Add(CombatOrder.Help);
                            break;
                    }

                    // The first option becomes the default order on GUI.TimeOrder; the home and
                    // shop menus never set it.
                    if (OrderOptions.Any()) GUI.TimeOrder = OrderOptions[0];
                }

                var p = Sprites.Heroes;
                int w = p.tx, h = p.ty;
                // The portrait is 80% of the hero sprite cell plus one pixel; a 50-pixel cell
                // gives 50*8/10+1 = 41.
                w *= 8; w /= 10; h *= 8; h /= 10; w++; h++;

                // With no fixed order (the shop branch), options would be drawn in insertion
                // order; there OrderOptions is empty, so nothing is added.
                if (order == null)
                    foreach (var o in OrderOptions)
                    {
                        string c = Tale.Commands[o];
                        TextLine(c, mc, sc, new Tale.command(false) { order = o });
                        position += 3;
                    }
                else
                    foreach (var n in order)
                    {
                        // Options are found by their command text. A row in the fixed order with
                        // no matching option draws gray, and an option missing from the fixed
                        // order is never shown.
                        int ind = OrderOptions.FindIndex((CombatOrder c) => Tale.Commands[c] == n);

                        if (ind < 0)
                            TextLine(n, Color.Gray, Color.LightGray);
                        else
                        {
                            TextLine(n, mc, sc, new Tale.command(false) { order = OrderOptions[ind] });

                            // Orders whose enum value is below 10 also get a small ">" button,
                            // issuing a Tale.command created with true.
                            if ((int)(OrderOptions[ind]) < 10)
                            {
                                int x = right - w - 10;
                                g.FillRectangle(Engine.Drawing.SatBrush(16), x, position - autoline, 20, autoline);
                                g.SurfaceRectangle(new Tale.command(true) { order = OrderOptions[ind] }, x, position - autoline, 20, autoline);
                                g.DrawTextL(Engine.FancyText.Font02B, x, position - autoline + 2, ">", Color.LightGray.Sat());
                            }
                        }

                        position += 3;
                    }

                // The portrait is right-aligned at the menu's top, and clicking it targets this
                // sheet. The cursor then jumps to just under the portrait, whatever height the
                // menu reached.
                p.Blit(g, player.portrait, right - w, pos, w, h, 0);
                g.SurfaceRectangle(this, right - w, pos, w, h);
                g.FillRectangle(Engine.Drawing.SatBrush(Color.LightGray), right - 3 - w, pos, 3, h);
                position = pos + h;
                position += 4;

                // Auto Equip is offered only to the main character with an empty all_inventory, an
                // active challenge, and at least one item AutoEquipment would pick. Using it
                // resets SupBonus to zero.
                showMoney &= character && !player.all_inventory.Any() && Game.Tale.Challenge != null;

                if (showMoney) showMoney = player.AutoEquipment(Game.Tale.Challenge, Game.Tale.Target).Any();

                TextLine(showMoney ? "Auto Equip" : "Personal Gear", mc, showMoney ? Color.Black : Gray(64), Font0B, 15);

                if (showMoney)
                    FuncLine((int b) =>
                    {
                        player.AutoEquip(Game.Tale.Challenge, Game.Tale.Target, true);
                        Game.Tale.SupBonus = 0;
                        return true;
                    }, 15);

                position += 4;

                PersonalEquipment();
            }

            // Marks the full drawn height plus a small margin.
            print_content = position + 5;
        }

        /// <summary>
        /// Draws the weapon and utility in use, gray when not TaleUseful for the avatar; clicking
        /// either opens its info view.
        /// </summary>
        void PersonalEquipment()
        {
            if (player.using_weapon != null)
            {
                TextLine("1 x " + player.NameEquipment(player.using_weapon, false), player.using_weapon.TaleUseful(player) ? Color.Black : Color.Gray, Font02B, 10);
                FuncLine((int b) =>
                {
                    Game.GUI.ViewInfo = player.using_weapon;
                    return true;
                }, 10);
            }

            if (player.using_utility != null)
            {
                TextLine("1 x " + player.NameEquipment(player.using_utility, false), player.using_utility.TaleUseful(player) ? Color.Black : Color.Gray, Font02B, 10);

                FuncLine((int b) =>
                {
                    Game.GUI.ViewInfo = player.using_utility;
                    return true;
                }, 10);
            }
        }
    }
}
