/*
 * Keeps player-wide static state: the game clock, a home counter that means snoozing while
 * positive, and the link between the saved stage string and the screen state. Stage reports the
 * current stage by priority. Restore takes a loaded context and that string, reinitialises the
 * loaded objects, resets GUI focus, panels and world flags, then reopens the screen the stage
 * names.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Drama;
using Adventure;

namespace Game
{
    internal static class Player
    {
        public static DateTime time = new DateTime(1948, 11, 11, 14, 0, 0);

        /// <summary>
        /// Positive means snoozing; CheckSnooze(true) sets it back to 0.
        /// </summary>
        public static int home = 0;
        public static bool snoozing { get { return home > 0; } }

        /// <summary>
        /// Away from the phone while snoozing at home.
        /// </summary>
        public static bool away { get { return snoozing; } }

        /// <summary>
        /// With wake set, a snooze ends at once. Returns whether the player still snoozes.
        /// </summary>
        public static bool CheckSnooze(bool wake)
        {
            if (wake) home = 0;
            return snoozing;
        }

        public static void Restore(Persistor.Context ctx, string stg)
        {
            // Case files are restored in one pass over all of them before a second pass prints
            // them.
            ctx.Index<Library.Challenge>().Run(i => i.InitLeaflets());
            ctx.Index<Adventure.Node>().Run(i => i.Print());
            ctx.Index<Mystery>().Run(i => i.ReinitMysteries(true));
            ctx.Index<CaseFile>().Run(i => i.Restore());
            ctx.Index<CaseFile>().Run(i => i.Print());

            GUI.screen.scene = null;
            GUI.ViewChar = null;
            GUI._view_info = null;
            GUI.ScrollFocus = null;
            GUI.CursorFocus = null;
            GUI.PrintFocus = null;
            GUI.TimeOrder = CombatOrder.Invalid;
            GUI.FrontVisual = null;
            GUI.Shop = null;
            // Every panel is hidden and every focus cleared first so nothing from before loading
            // survives; the stage checks below reopen the one needed.
            GUI.Menu.hide = true;
            GUI.ViewInfo = null;
            GUI.screen.focFile = null;
            GUI.screen.focEvent = null;
            GUI.screen.focIssue = null;

            GUI.Upgrade.hide = true;
            GUI.Manual.hide = true;
            GUI.Logger.hide = true;
            GUI.Report.hide = true;
            GUI.Sheet.hide = true;
            GUI.Info.hide = true;
            GUI.Battle.hide = true;
            GUI.Message.hide = true;

            Guide.Restore();

            World.Simplified = false;
            World.fasttime = false;
            World.room = RoomId.Main;
            World.light = true;
            World.DelayedRT.Clear();
            RoomBase.blackout = false;

            // Only "menu", "analyzer", "encounter" and "report" are handled here; any other stage
            // leaves the main room open with panels hidden.
            if (stg == "menu")
                GUI.Menu.hide = false;
            if (stg == "analyzer")
                World.room = RoomId.LabDevice;
            if (stg == "encounter")
            {
                GUI.Battle.hide = false;
                Environment.CharSheet.Flip = false;
                GUI.Log.back = true;
                GUI.Battle.yo = 0;
                GUI.FrontVisual = GUI.Battle;
            }
            if (stg == "report")
            {
                GUI.Reward.Print();
                GUI.Report.hide = false;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins, so a game over outranks an open battle;
        /// before the game starts the stage is "menu".
        /// </summary>
        public static string Stage
        {
            get
            {

                if (World.GameStarted)
                {
                    if (World.GameOver != null)
                        return "gameover";
                    if (GUI.Won)
                        return "won";
                    if (snoozing)
                        return "snoozing";
                    if (World.room == RoomId.LabDevice)
                        return "analyzer";
                    if (World.triplet)
                        return "triplet";
                    if (!GUI.Battle.hide)
                        return "encounter";
                    if (!GUI.Report.hide)
                        return "report";
                    return "game";
                }
                return "menu";
            }
        }

    }
}
