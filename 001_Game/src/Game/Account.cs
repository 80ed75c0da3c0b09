/*
 * Turns the World's end-of-game state into a cash total and a score, and lets the player post them
 * to a score server. EndGame fills Score and Cash, asks for a name and hands a cleaned name to
 * SendScore, which reads those fields along with World and Episode values. Choosing Yes in the
 * dialog also makes SendScore ask ZipArchive for a file to upload after the score form. Login and
 * ZipArchive delete local files, and file and network errors are swallowed rather than raised.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Engine;
using Game;
using Environment;
using Library;

namespace Game
{
    public class Account
    {
        public string User, Pass;
        /// <summary>
        /// Written by EndGame and read by SendScore, so EndGame has to run before a score is sent.
        /// </summary>
        public int Score, Cash;
        // The HISCORE_URL setting points the game at another server, such as the stand-in in stubs/.
        public string ServerURL = System.Environment.GetEnvironmentVariable("HISCORE_URL") ?? "http://hiscore.example/dceehiscore/";
        public WebClient Client = new WebClient();

        /// <summary>
        /// Removes each .png in the archive folder; a missing folder or an undeletable file ends
        /// the loop without an error.
        /// </summary>
        public void Login()
        {
            try
            {
                foreach (var png in Directory.EnumerateFiles("archive", "*.png"))
                    File.Delete(png);
            }
            catch
            {
                
            }
        }

        public void EndGame()
        {
            Cash = World.Cash + World.Markers.Sum(m => m.at._boon) + Location.Pool;
            // Worked example: LevelScore 100, Cash 30, CashScore 50 and MonsterScore 4 give 100 +
            // 300 + 50 + 400 = 850.
            Score = World.LevelScore + Cash * 10 + World.CashScore + World.MonsterScore * 100;
            if (World.Concluded)
                Score += Equipment.Artefacts.Count(a=>World.Inventory.Get(a) > 0) * 5000;
            if(World.Concluded && World.Dots>0)
            {
                double mlt = 1;
                int c = World.Dots;
                // Multiplies by 1.1 once per dot, then truncates: Score 10000 with 2 dots gives
                // 1.21 × 10000 = 12100.
                while (c > 0)
                {
                    c--;
                    mlt *= 1.1;
                }
                mlt *= Score;
                Score = (int)mlt;
            }

            if (!World.Demo && Episode.Level>0)
            {
                string nm = "";
                var dlr = Engine.Interface.InputBox("Post score: " + Score, "Name:", ref nm);
                // Yes posts the score and also requests the archive upload, OK posts the score
                // only, and any other result posts nothing.
                bool upl = dlr == DialogResult.Yes;
                
                if (upl || dlr == DialogResult.OK)
                {
                    // Keeps letters, digits and spaces, turns spaces into underscores and caps the
                    // name at 20 characters; a name left empty is not sent.
                    nm = nm.Filter(c => char.IsLetterOrDigit(c) || c == ' ');
                    nm = nm.Replace(" ", "_");
                    if (nm.Length > 20)
                        nm = nm.Substring(0, 20);
                    if (nm.Length > 0)
                        SendScore(nm, upl);
                }
            }
        }

        public string ZipArchive()
        {
            try
            {
                string archfl = "showcase.zip";
                File.Delete(archfl);

                return archfl;
            }
            catch
            {
                return null;
            }
        }

        public string SendScore(string name, bool upl)
        {
            try
            {
                var vals = new NameValueCollection();
                vals.Add("Name", name);
                vals.Add("Score", "" + Score);
                vals.Add("Monsters", "" + World.MonsterScore);
                vals.Add("Cash", "" + Cash);
                vals.Add("Earned", "" + World.CashScore);
                vals.Add("Chapter", "" + Episode.Level);
                vals.Add("Dif", "" + World.Difficulty);
                vals.Add("Finished", World.Concluded ? "yes" : "no");

                string archnm = "regular";
                if (Scenario.Running != null)
                    archnm = Scenario.Running.name.Replace(" ", "_");
                vals.Add("Hajskor", archnm);
                
                vals.Add("Dots", "" + World.Dots);

                // WebClient.UploadValues sends the fields as a form POST and returns the reply
                // body, decoded here as UTF-8.
                byte[] response = Client.UploadValues(ServerURL + "hajskor.php", vals);
                string rethaj = Encoding.UTF8.GetString(response);

                string archfl = upl ? ZipArchive() : null;
                if (archfl != null)
                {
                    // The upload name joins scenario, difficulty, name, score, cash and earned
                    // cash: "regular", 1, "Ann", 500, 20 and 40 give fname
                    // "regular-1_Ann_500_20_40". The archive reply then replaces the score reply.
                    string pv = World.Difficulty + "_" + name + "_" + Score + "_" + Cash + "_" + World.CashScore;
                    response = Client.UploadFile(ServerURL + "zgodbica.php?fname=" + archnm + "-" + pv, archfl);
                    rethaj = Encoding.UTF8.GetString(response);
                }

                return rethaj;
            }
            catch
            {
                // A failure in either upload returns null, and EndGame ignores the result either
                // way.
                return null;
            }
        }
    }
}
