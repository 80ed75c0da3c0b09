/*
 * Draws the active encounter onto a vertically offset icon screen, or the last one drawn when none
 * is active, then runs a pending save. The steps run in this order because the content and print
 * extents are read from position after particular steps.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Game;
using Library;

namespace Environment
{
    public class BattleScreen : IconScreen
    {
        #region Attributes
        /// <summary>
        /// Static, so the fallback encounter survives across screen instances.
        /// </summary>
        static IEncounter last_encounter;
        #endregion

        #region Accessors
        public IEncounter encounter
        {
            get { return Tale.Encounting; }
        }
        public Avatar player
        {
            get { return Tale.Player; }
        }
        #endregion

        #region Constructor
        public BattleScreen() : base()
        {
            xwidth = 170;
            height = 2340;
        }
        #endregion

        #region Content
        public override void Draw(Graphics g)
        {
            g.TranslateTransform(0, yo);
            base.Draw(g);

            var encounter = this.encounter ?? last_encounter;
            if (encounter == null) return;

            DrawEncounter(encounter);
            last_encounter = encounter;

            DrawHistory(encounter, false);
            // Content extent after the first history pass; the second pass can only raise it.
            content = position;

            DrawEvidence(encounter);
            DrawActor(encounter);
            var history_start = position;
            DrawHistory(encounter, true);
            content = Math.Max(content, position);
            print_content = history_start;

            DrawMagnifier(encounter);

            if (Tale.SaveSignal)
            {
                // Cleared before saving, so one signal causes one save.
                Tale.SaveSignal = false;
                Tale.Save();
            }
        }
        #endregion
    }
}
