/*
 * Tests the game's persistence end to end by starting it through GameRun. Probe runs lambdas
 * inside the game, and Get reads back the values those lambdas stored with SetData under the same
 * key. Each test ends the game with Application.Exit and checks Exited, so files written at
 * shutdown can be inspected afterwards. Some tests reuse one folder across two runs so that the
 * second start sees what the first one left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters because they share AppDomain
/// data keys and the HISCORE_URL environment variable.
/// </summary>
[Collection("game")]
public class SaveTests
{
    /// <summary>
    /// Reports whether the run continued a save: it skips the opening cutscene, waits until it has
    /// stopped, then checks whether the world is already running without a new game being started.
    /// </summary>
    static bool Loaded(GameRun run)
    {
        run.Probe(() => Game.Cutscene.Stop());
        Assert.True(run.WaitFor(() => AppDomain.CurrentDomain.SetData("ready", !Game.Cutscene.Running)));
        run.Probe(() => AppDomain.CurrentDomain.SetData("running", Game.World.GameRunning));
        return (bool)run.Get("running");
    }

    [Fact]
    public void QuittingARunningGameSavesItAndTheNextStartContinuesIt()
    {
        string folder;
        using (var run = new GameRun())
        {
            folder = run.Folder;
            // Skipping the cutscene and calling InitWorld starts a fresh game, so there is a
            // running game to save at quit.
            run.Probe(() => { Game.Cutscene.Stop(); Game.World.InitWorld(0); });
            Assert.True(run.WaitFor(() => AppDomain.CurrentDomain.SetData("ready", Game.World.GameRunning)));
            run.Probe(() => {
                // Takes the first non-null cell of the grid, so the expected location is known
                // before quitting.
                var place = Game.World.Grid.Cast<Environment.Location>().First(l => l != null);
                Game.GUI.Travel(place.marker, Library.Stock.Avatars[2]);
                AppDomain.CurrentDomain.SetData("place", place.name);
                Application.Exit();
            });
            Assert.True(run.Exited());
            Assert.True(File.Exists(Path.Combine(folder, "dc.sav")));
            var placeName = (string)run.Get("place");
            // Passing null settings and the same folder makes the second start pick up the save
            // the first run left.
            using (var next = new GameRun(null, folder))
            {
                Assert.True(Loaded(next));
                next.Probe(() => {
                    var at = Library.Stock.Avatars[2].at;
                    AppDomain.CurrentDomain.SetData("at", at == null ? null : at.name);
                    Application.Exit();
                });
                // Avatar 2 stands at the location it travelled to only if its position was saved
                // and restored.
                Assert.Equal(placeName, next.Get("at"));
                Assert.True(next.Exited());
            }
        }
    }

    [Fact]
    public void ASaveOfAnotherVersionIsLeftAndACorruptOneIsKeptAsBackup()
    {
        using (var run = new GameRun())
        {
            // Writes a valid gzip stream holding just a length-prefixed version string, so the
            // file can be read but belongs to another version.
            using (var gz = new GZipStream(File.Create(Path.Combine(run.Folder, "dc.sav")), CompressionMode.Compress))
                new BinaryWriter(gz).Write("DCEE0.0000");
            Assert.False(Loaded(run));
            // Such a save is not loaded, but it is also not removed.
            Assert.True(File.Exists(Path.Combine(run.Folder, "dc.sav")));
            run.Probe(() => Application.Exit());
            Assert.True(run.Exited());
        }
        using (var run = new GameRun())
        {
            // Plain text is not a gzip stream, so reading it fails, and the file is renamed to
            // dc.sav.bkp instead of being deleted.
            File.WriteAllText(Path.Combine(run.Folder, "dc.sav"), "not a save");
            Assert.False(Loaded(run));
            Assert.False(File.Exists(Path.Combine(run.Folder, "dc.sav")));
            Assert.True(File.Exists(Path.Combine(run.Folder, "dc.sav.bkp")));
            run.Probe(() => Application.Exit());
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void TheScoreCountsCashMonstersAndDotsAndReachesTheHiscoreServer()
    {
        var store = Path.GetTempFileName();
        // The stub listens on a port chosen by the system and records posted scores in the temp
        // store file.
        var server = Process.Start(new ProcessStartInfo("python3",
            "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "hiscore_server.py") + "\" --port 0 --store \"" + store + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // ReadLine blocks until the stub prints its first line, which is then used as the
            // server URL.
            System.Environment.SetEnvironmentVariable("HISCORE_URL", server.StandardOutput.ReadLine());
            using (var run = new GameRun())
            {
                run.Probe(() => {
                    Game.World.Cash = 50;
                    Game.World.LevelScore = 1000;
                    Game.World.CashScore = 200;
                    Game.World.MonsterScore = 3;
                    Game.World.Dots = 2;
                    Game.World.User.EndGame();
                    AppDomain.CurrentDomain.SetData("score", Game.World.User.Score);
                    AppDomain.CurrentDomain.SetData("reply", Game.World.User.SendScore("Ann", false));
                    Application.Exit();
                });
                // EndGame's scoring fixes the expected total for these inputs, and the same value
                // must appear in the posted record.
                Assert.Equal(2420, run.Get("score"));
                // GetTempFileName starts the store empty, so this entry is the only one, hence
                // rank 1 of 1.
                Assert.Equal("Rank 1 of 1", run.Get("reply"));
                Assert.True(run.Exited());
            }
            var posted = File.ReadAllText(store);
            Assert.Contains("\"Name\": \"Ann\"", posted);
            Assert.Contains("\"Score\": \"2420\"", posted);
            Assert.Contains("\"Dots\": \"2\"", posted);
        }
        finally
        {
            // Clears the URL and stops the stub even when an assertion fails, so later tests never
            // reach it.
            System.Environment.SetEnvironmentVariable("HISCORE_URL", null);
            server.Kill();
        }
    }

    [Fact]
    public void HeroesTxtRenamesTheReporters()
    {
        var folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "mods"));
        // Writes six entries of four lines each: name, short name, full name and description. A
        // leading asterisk on the first name marks that hero as female and is not kept in the
        // name.
        File.WriteAllLines(Path.Combine(folder, "mods", "heroes.txt"), Enumerable.Range(1, 6)
            .SelectMany(i => new[] { (i == 1 ? "*" : "") + "Hero" + i, "H" + i, "Hero Number " + i, "A reporter" }));
        using (var run = new GameRun(null, folder))
        {
            run.Probe(() => {
                var first = Library.Stock.Avatars[0];
                AppDomain.CurrentDomain.SetData("name", first.name + "|" + first.sname + "|" + first.fullname + "|" + first.female);
                Application.Exit();
            });
            Assert.Equal("Hero1|H1|Hero Number 1|True", run.Get("name"));
            Assert.True(run.Exited());
        }
    }
}
