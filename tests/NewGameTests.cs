/*
 * End-to-end tests that launch the whole game in a GameRun and drive it through its own statics on
 * the game's UI thread, much as a player's clicks would. Each test usually starts an easy game or
 * a skirmish, runs its steps inside one Probe, stores what it saw with
 * AppDomain.CurrentDomain.SetData, and closes the window with Application.Exit. The test then
 * reads those values back with Get, so only plain values such as bools, numbers and strings cross
 * between the domains, and finally checks that Program.Main returned. The "game" collection keeps
 * xUnit from running these tests in parallel with one another.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("game")]
public class NewGameTests
{
    /// <summary>
    /// Stops the opening cutscene and calls InitWorld(0) on the UI thread, first putting the first
    /// scenario in GameMenu.Skirmish when a skirmish is asked for. The assert then waits, through
    /// WaitFor's polls for at most a minute, for GameRunning to turn true, so a game that never
    /// starts fails here rather than in a later step.
    /// </summary>
    static void StartEasyGame(GameRun run, bool skirmish = false)
    {
        if (skirmish)
            run.Probe(() => { Game.Cutscene.Stop(); Environment.GameMenu.Skirmish = Library.Scenario.Index[0]; Game.World.InitWorld(0); });
        else
            run.Probe(() => { Game.Cutscene.Stop(); Game.World.InitWorld(0); });
        // The check runs in the game's domain and stores GameRunning under "ready", the key that
        // WaitFor reads back after each Probe.
        Assert.True(run.WaitFor(() => AppDomain.CurrentDomain.SetData("ready", Game.World.GameRunning)));
    }

    /// <summary>
    /// Draws the screen as the window's paint does, but without its catch, which would lose the
    /// rest of the frame: null when the frame draws whole, else the exception.
    /// </summary>
    internal static string DrawError()
    {
        // Any exception from the draw, including one thrown while the bitmap or the graphics is
        // created, is turned into its full text so the caller can assert on it as a string.
        try
        {
            // The bitmap and the graphics are disposed whether the draw succeeds or throws.
            using (var b = new System.Drawing.Bitmap(512, 306))
            using (var g = System.Drawing.Graphics.FromImage(b))
                Game.GUI.screen.Draw(g);
            return null;
        }
        catch (Exception e) { return e.ToString(); }
    }

    /// <summary>
    /// Paints the window, then clicks the first spot of the click surface whose object matches, as
    /// the player's click there would.
    /// </summary>
    static bool ClickOn(Func<object, bool> which)
    {
        // Refresh paints the form at once instead of queueing the paint, so the surface is scanned
        // only after the current frame has been drawn.
        Application.OpenForms[0].Refresh();
        var surface = Engine.Core.Surface;
        // Every second pixel is tried in each direction, a quarter of the points, row by row from
        // the top, so a clickable spot only one pixel wide can fall between the samples.
        for (int y = 0; y < surface.surface.Height; y += 2)
            for (int x = 0; x < surface.surface.Width; x += 2)
            {
                var o = surface.Click(x, y);
                // The object found at the point is tested with the given predicate, and the first
                // match in scan order gets a left click there through GUI.Click. A result of false
                // means nothing matched anywhere.
                if (o != null && which(o)) { Game.GUI.Click(x, y, MouseButtons.Left); return true; }
            }
        return false;
    }

    [Fact]
    public void EasyGameGeneratesTheTownAndTheReporters()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // The GUI fields are hide flags, so they are negated to store whether the menu and
                // the message are showing.
                d.SetData("menu", !Game.GUI.Menu.hide);
                d.SetData("message", !Game.GUI.Message.hide);
                d.SetData("reporters", Library.Stock.Avatars.Count);
                // Grid cells without a district hold null, so only the non-null cells are counted.
                d.SetData("districts", Game.World.Grid.Cast<Environment.Location>().Count(l => l != null));
                // Closing the window inside the Probe lets Program.Main return, which Exited
                // checks at the end.
                Application.Exit();
            });
            Assert.False((bool)run.Get("menu"));
            Assert.True((bool)run.Get("message"));
            // Get returns object, so this compares the boxed count from the game's domain with 6.
            Assert.Equal(6, run.Get("reporters"));
            Assert.True((int)run.Get("districts") > 0);
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ConfirmingAPlotTellsItsMotiveFirst()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                // Only plots whose motive solves to non-empty text take part, and for each one the
                // plot's whole solution must begin with the motive's text.
                var told = Game.TheatrePlot.Index.Where(p => p.motive != null && p.motive.Solve() != "")
                    .Select(p => p.Solve().StartsWith(p.motive.Solve())).ToList();
                // Any() keeps an empty list from passing, because All over no items is true.
                AppDomain.CurrentDomain.SetData("told", told.Any() && told.All(t => t));
                Application.Exit();
            });
            Assert.True((bool)run.Get("told"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AReporterTravelsToADistrictOnceAndOthersAreRefused()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var place = Game.World.Grid.Cast<Environment.Location>().First(l => l != null);
                var first = Library.Stock.Avatars[0];
                var second = Library.Stock.Avatars[1];
                // The same marker is given to both reporters in turn. The first is expected to be
                // at the place and busy at once, and the second to be refused and so not be there.
                Game.GUI.Travel(place.marker, first);
                Game.GUI.Travel(place.marker, second);
                d.SetData("first", first.at == place);
                d.SetData("busy", first.busy > 0);
                d.SetData("second", second.at == place);
                Application.Exit();
            });
            Assert.True((bool)run.Get("first"));
            Assert.True((bool)run.Get("busy"));
            Assert.False((bool)run.Get("second"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ASkirmishStartsWithTheScenariosCashAndAGlobalEvent()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run, true);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // The first scenario is expected to set the cash to exactly 15000 and to load at
                // least one script.
                d.SetData("skirmish", Game.World.Skirmishing);
                d.SetData("cash", Game.World.Cash);
                d.SetData("events", Library.Script.Index.Count);
                Application.Exit();
            });
            Assert.True((bool)run.Get("skirmish"));
            Assert.Equal(15000, run.Get("cash"));
            Assert.True((int)run.Get("events") > 0);
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ClearingASkirmishChaptersConditionQuestEndsTheChapter()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run, true);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // A click at the corner dismisses the message shown after the start, which the
                // first test checks is open. Several tests begin this way.
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // The test expects the first location with an open quest to hold the skirmish's
                // "crackdown", and Scenario.Done to still be false before that quest ends.
                var quest = Game.World.Locations.FirstOrDefault(l => l.open_quest != null);
                d.SetData("quest", quest?.open_quest.name);
                d.SetData("open", Library.Scenario.Done);
                quest.EndQuest();
                // Ten ticks of World.Progress let the game respond to the ended quest, after which
                // exactly one issue and level 1 are expected.
                for (int t = 0; t < 10; t++) Game.World.Progress();
                d.SetData("issues", Game.Episode.Issues.Count);
                d.SetData("level", Game.Episode.Level);
                Application.Exit();
            });
            Assert.Equal("crackdown", run.Get("quest"));
            Assert.False((bool)run.Get("open"));
            Assert.Equal(1, run.Get("issues"));
            Assert.Equal(1, run.Get("level"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void RunningIntoADistrictCanPopTheGangAsAChallenge()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                var who = Library.Stock.Avatars[0];
                var place = Game.World.Grid.Cast<Environment.Location>().First(l => l != null);
                Game.GUI.Travel(place.marker, who);
                // As Avatar.Progress hands the tale to the reporter in the field before RunInto.
                Game.Tale.Player = who;
                // The result of RunIntoGang(0) goes straight to PopGang. The test then expects a
                // challenge on the marker whose gang type is "mob", and an open battle against a
                // target named "mob".
                place.PopGang(place.RunIntoGang(0));
                // The ?. chain stores null when there is no challenge or gang, so that case fails
                // as an unequal value rather than as an exception inside the game.
                d.SetData("gang", place.marker.challenge?.gang?.type);
                d.SetData("met", !Game.GUI.Battle.hide ? Game.Tale.Target?.name : null);
                Application.Exit();
            });
            Assert.Equal("mob", run.Get("gang"));
            Assert.Equal("mob", run.Get("met"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ALabOrderNeedsTwoFlasksAndOneOfThemMagic()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var who = Library.Stock.Avatars[0];
                var flasks = Game.Apothecary.Flasks;
                // plain is a flask built by name, not one taken from Apothecary.Flasks.
                var plain = new Game.Flask("Blood");
                Game.Apothecary.Selection.Add(flasks.First(f => f.magic));
                Game.GUI.ViewChar = who;
                // A single magic flask is expected to leave the reporter idle, with busy at 0.
                Game.Tale.Laboratory();
                d.SetData("one", who.busy);
                Game.Apothecary.Selection.Clear();
                Game.Apothecary.Selection.Add(plain);
                Game.Apothecary.Selection.Add(new Game.Flask("Blood"));
                Game.GUI.ViewChar = who;
                // Two plain flasks, neither of them magic, are also expected to be refused.
                Game.Tale.Laboratory();
                d.SetData("mortal", who.busy);
                // The magic flask joins the two plain ones, so three are selected, and the test
                // expects busy of at least 30 + 3 × 35 = 135 with busy_report "laboratory".
                Game.Apothecary.Selection.Add(flasks.First(f => f.magic));
                Game.GUI.ViewChar = who;
                Game.Tale.Laboratory();
                d.SetData("busy", who.busy);
                d.SetData("report", who.busy_report);
                Application.Exit();
            });
            Assert.Equal(0, run.Get("one"));
            Assert.Equal(0, run.Get("mortal"));
            Assert.True((int)run.Get("busy") >= 30 + 3 * 35);
            Assert.Equal("laboratory", run.Get("report"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void TheShopEquipsAReporterFromTheOfficeStock()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var who = Library.Stock.Avatars[0];
                var crowbar = Environment.Equipment.Index.First(e => e.name == "crowbar");
                Game.GUI.ViewChar = who;
                Game.Tale.Purchase();
                Game.GUI.Sheet.player = who;
                Game.GUI.Shop.ClickItem(crowbar);
                // After two Buy(0) calls for the same item, the reporter is expected to hold a
                // crowbar and World.Count to report 2.
                Game.GUI.Sheet.Buy(0);
                Game.GUI.Sheet.Buy(0);
                d.SetData("has", who.Has(crowbar));
                d.SetData("stock", Game.World.Count(crowbar));
                Application.Exit();
            });
            Assert.True((bool)run.Get("has"));
            Assert.Equal(2, run.Get("stock"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AFirstAidKitFromTheShopHealsAWoundedReporter()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var who = Library.Stock.Avatars[0];
                var kit = Environment.Equipment.Index.First(e => e.name == "first aid kit");
                // A wound is set by hand so there is something to heal, and can_consume is read
                // before the kit is picked.
                who.wound = "injured";
                Game.GUI.ViewChar = who;
                Game.Tale.Purchase();
                Game.GUI.Sheet.player = who;
                d.SetData("offered", who.can_consume);
                Game.GUI.Shop.ClickItem(kit);
                // After Consume(0) with the picked kit, the wound is expected to be null and
                // World.Count to report 1 for the kit.
                Game.GUI.Sheet.Consume(0);
                d.SetData("wound", who.wound);
                d.SetData("stock", Game.World.Count(kit));
                Application.Exit();
            });
            Assert.True((bool)run.Get("offered"));
            Assert.Null(run.Get("wound"));
            Assert.Equal(1, run.Get("stock"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AtTheDeadlineTheIssueGoesToThePressAndCountsItsArticles()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var reporter = Library.Stock.Avatars[0];
                // A log entry about the first marker gives the reporter something to report. After
                // Report, the story file's credibility is set to 500 by hand, and the archived
                // issue is then expected to show 5.
                reporter.log.Add(new Environment.LogEntry { name = "case", about = Game.World.Markers[0], solution = "A dark night." });
                reporter.Report();
                reporter.storyfile.credibility = 500;
                // The clock is set to a fixed moment at which, the test expects, one
                // World.Progress tick sends exactly one issue to the archive.
                Game.Player.time = new DateTime(1948, 11, 11, 13, 58, 0);
                Game.World.Progress();
                d.SetData("issues", Game.Archive.archive.Count);
                d.SetData("credibility", Game.Archive.archive[0].credibility);
                Application.Exit();
            });
            Assert.Equal(1, run.Get("issues"));
            Assert.Equal(5, run.Get("credibility"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ClosedCasesPrintTheSpecialEditionAndItsRewards()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var cases = Game.Episode.Active;
                // Every active case is marked done and saved before printing, and checking that
                // cases.Count is above 0 keeps All from passing on an empty list.
                foreach (var ep in cases) { ep.done = true; ep.saved = true; }
                // One PrintIssue is expected to mark each of those cases printed, add one issue,
                // show the report, and raise LevelScore to at least 10000.
                Game.Episode.PrintIssue();
                d.SetData("cases", cases.Count);
                d.SetData("printed", cases.All(c => c.printed));
                d.SetData("issues", Game.Episode.Issues.Count);
                d.SetData("report", !Game.GUI.Report.hide);
                d.SetData("score", Game.World.LevelScore);
                Application.Exit();
            });
            Assert.True((int)run.Get("cases") > 0);
            Assert.True((bool)run.Get("printed"));
            Assert.Equal(1, run.Get("issues"));
            Assert.True((bool)run.Get("report"));
            Assert.True((int)run.Get("score") >= 10000);
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AfterTheRewardsComesANapIntoTheNextChapterOrTheEndOfTheGame()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                var first = Game.Episode.Active.First();
                first.done = first.saved = true;
                Game.Episode.PrintIssue();
                // Up to 20 clicks at the corner page through the report until it hides, and the
                // cap keeps a report that never hides from holding the UI thread forever.
                for (int click = 0; click < 20 && !Game.GUI.Report.hide; click++) Game.GUI.Click(1, 1, MouseButtons.Left);
                d.SetData("concluded", Game.World.Concluded);
                d.SetData("nap", Game.Player.snoozing);
                // The nap is given at most 200 ticks to end.
                for (int t = 0; t < 200 && Game.Player.snoozing; t++) Game.World.Progress();
                d.SetData("woke", !Game.Player.snoozing);
                // Achievements holds only the names that StoreStats moved in from those set, so
                // this lists what the game stored. Because the game has its own AppDomain, the set
                // starts empty on each run, and a single name in the joined string means exactly
                // one achievement.
                d.SetData("achievements", string.Join(",", Steamworks.SteamUserStats.Achievements));
                Application.Exit();
            });
            // Which branch applies depends on World.Concluded after the report. A concluded game
            // must have stored only REPSENIOR; otherwise the nap must start and end, and only
            // REPJUNIOR may be stored.
            if ((bool)run.Get("concluded"))
                Assert.Equal("REPSENIOR", run.Get("achievements"));
            else
            {
                Assert.True((bool)run.Get("nap"));
                Assert.True((bool)run.Get("woke"));
                Assert.Equal("REPJUNIOR", run.Get("achievements"));
            }
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void WithEveryReporterOutTheGameIsOverAndReturnsToTheMenu()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // A nervous breakdown for every reporter is expected to end the game as "lost" on
                // the next tick.
                foreach (var a in Library.Stock.Avatars) a.mental = "nervous breakdown";
                Game.World.Progress();
                d.SetData("over", Game.World.GameOver);
                // Stopping the cutscene is expected to leave the game unstarted, with the menu
                // showing.
                Game.Cutscene.Stop();
                d.SetData("menu", !Game.World.GameStarted && !Game.GUI.Menu.hide);
                Application.Exit();
            });
            Assert.Equal("lost", run.Get("over"));
            Assert.True((bool)run.Get("menu"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AnEctoRecordersRecordingIsCleanedInTheAudioAnalyzerAndRevealsAFact()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // The fourth reporter carries an ecto recorder, which records one investigation in eight.
                var who = Library.Stock.Avatars[3];
                // A challenge at the place would take the reporter's attention from the site.
                var place = Game.World.Grid.Cast<Environment.Location>().First(l => l != null && l.marker.challenge == null);
                var site = Environment.Evidence.Index.First();
                Game.GUI.Travel(place.marker, who);
                // With every slider disabled the tape is clean at once, as if the player had tuned it.
                for (int i = 0; i < 3; i++) Game.AudioAnalyzer.disabled[i] = true;
                // Up to 200 rounds reset busy and the site, move the reporter on, answer any
                // battle with Continue, then tick the world up to 15 times. Both loops stop as
                // soon as the room is LabDevice.
                for (int i = 0; i < 200 && Game.World.room != Game.RoomId.LabDevice; i++)
                {
                    // Whatever else comes up meanwhile is dismissed, as a player would.
                    if (!Game.GUI.Message.hide) Game.GUI.Click(1, 1, MouseButtons.Left);
                    if (!Game.GUI.Battle.hide) Game.Tale.Execute(Game.CombatOrder.Continue);
                    who.busy = 0;
                    who.investigate = site;
                    who.Progress();
                    Game.Tale.Execute(Game.CombatOrder.Continue);
                    for (int t = 0; t < 15 && Game.World.room != Game.RoomId.LabDevice; t++) Game.World.Progress();
                }
                d.SetData("room", Game.World.room.ToString());
                d.SetData("stage", Game.Player.Stage);
                // LastOrDefault gives null when no forensic entry exists, and the known check then
                // stores false.
                var tape = Environment.Forensic.Index.LastOrDefault();
                // Painting the window with every slider disabled is expected to finish the
                // analysis and send the room back to Main, which "back" records.
                Application.OpenForms[0].Refresh();
                d.SetData("back", Game.World.room.ToString());
                d.SetData("known", tape != null && tape.fact.Known);
                Application.Exit();
            });
            Assert.Equal("LabDevice", run.Get("room"));
            Assert.Equal("analyzer", run.Get("stage"));
            Assert.Equal("Main", run.Get("back"));
            Assert.True((bool)run.Get("known"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void WinningRollsTheCreditsWithTheCastCopiesThemAndReturnsToTheMenu()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // The clipboard is cleared so that the credits read afterwards come from Win.
                // Clipboard calls need a single-threaded apartment, which is why GameRun starts
                // the game's thread in STA.
                Clipboard.Clear();
                // Win gets a callback that calls SaveGame.Abort("dc.sav"), and the game is then
                // expected to report GameOver "win" and to have copied its credits to the
                // clipboard.
                Library.Cutscenes.Win(() => Game.SaveGame.Abort("dc.sav"));
                d.SetData("over", Game.World.GameOver);
                d.SetData("credits", Clipboard.GetText());
                // The first Breakup entry with a non-empty array supplies a cast member, and its
                // name after CapitalizeAll is expected to appear in the credits text.
                d.SetData("cast", Game.World.Breakup.Where(p => p.Value.Length > 0).Select(p => Engine.Stringer.CapitalizeAll(p.Key.name)).FirstOrDefault());
                Game.Cutscene.Stop();
                d.SetData("menu", !Game.World.GameStarted && !Game.GUI.Menu.hide);
                Application.Exit();
            });
            Assert.Equal("win", run.Get("over"));
            Assert.Contains("Thank you for playing", (string)run.Get("credits"));
            Assert.NotNull(run.Get("cast"));
            Assert.Contains((string)run.Get("cast"), (string)run.Get("credits"));
            Assert.True((bool)run.Get("menu"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void AReporterEngagesABarrierAndTheEncounterEnds()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                var place = Game.World.Grid.Cast<Environment.Location>().First(l => l != null);
                // A barrier is placed at the first district before the reporter is sent there.
                Library.Barrier.New(place, 0);
                Game.GUI.Travel(place.marker, Library.Stock.Avatars[0]);
                // fasttime is set before every tick, and the world runs for up to 200 ticks until
                // the battle view opens.
                for (int t = 0; t < 200 && Game.GUI.Battle.hide; t++) { Game.World.fasttime = true; Game.World.Progress(); }
                // The stage and whether a target exists are packed into one string, such as
                // "encounter True".
                d.SetData("met", Game.Tale.Stage + " " + (Game.Tale.Target != null));
                Game.Tale.Execute(Game.CombatOrder.Attack);
                d.SetData("after", Game.Tale.Stage);
                Application.Exit();
            });
            Assert.Equal("encounter True", run.Get("met"));
            // One attack may leave any of these four stages, and none of them is "encounter".
            Assert.Contains((string)run.Get("after"), new[] { "win", "defeated", "attacked", "exit" });
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ASubstanceBrewedFromACreaturesSampleUnveilsOrBanishesItFromTheCabinet()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // The second reporter carries the sample tube. A swarm's portrait is its creature's
                // picture, so its card is the one to draw when the town has one.
                var who = Library.Stock.Avatars[1];
                // OrderBy on a bool sorts false first, so a place whose creature has stype
                // "vermin" comes before all the others.
                var place = Game.World.Grid.Cast<Environment.Location>().Where(l => l != null && l.marker.super?.actor != null)
                    .OrderBy(l => l.marker.super.stype != "vermin").First();
                var creature = place.marker.super;
                var monster = creature.actor;
                Game.Flask sample = null;
                // At most three fights take place, stopping as soon as a sample of this creature
                // turns up among the flasks.
                for (int fight = 0; fight < 3 && sample == null; fight++)
                {
                    // A lost fight gives no sample and leaves the reporter hurt, shaken or afraid
                    // of the creature: once he has recovered, he is sent again.
                    if (fight > 0)
                    {
                        who.wound = who.curse = who.mental = who.phobia = null;
                        who.horror = who.stress = 0;
                    }
                    // The creature waits at the place, as Tale.Progress puts it there.
                    place.marker.challenge = Library.Challenge.New(place, creature);
                    // For up to 3000 ticks the reporter is sent again and again until the battle
                    // view opens.
                    for (int t = 0; t < 3000 && Game.GUI.Battle.hide; t++)
                    {
                        Game.GUI.Travel(place.marker, who);
                        Game.World.fasttime = true;
                        Game.World.Progress();
                    }
                    // At most five attacks are made while a battle stage lasts, and then Continue
                    // and Exit close the fight whatever its outcome.
                    for (int round = 0; round < 5 && Game.Tale.IsBattleStage; round++)
                        Game.Tale.Execute(Game.CombatOrder.Attack);
                    Game.Tale.Execute(Game.CombatOrder.Continue);
                    Game.Tale.Execute(Game.CombatOrder.Exit);
                    sample = Game.Apothecary.Flasks.FirstOrDefault(f => f.sample && f.source == creature);
                }
                d.SetData("sampled", sample != null);
                // The sample and the first magic flask that is not a sample go to EndLaboratory,
                // and the brew is then read from who.lab_result.
                var samples = new System.Collections.Generic.List<Game.Flask> { sample, Game.Apothecary.Flasks.First(f => f.magic && !f.sample) };
                Game.Tale.EndLaboratory(who, samples);
                var brew = who.lab_result;
                d.SetData("power", brew.bpower);
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // The cabinet shown is the apothecary whose flasks hold the brew: apothecary1 if
                // it is there, otherwise apothecary2.
                Game.GUI.cabinet = Game.Rooms.apothecary1.flasks.Contains(brew) ? Game.Rooms.apothecary1 : Game.Rooms.apothecary2;
                Game.World.room = Game.RoomId.Cabinet;
                Game.GUI.ViewInfo = null;
                Game.GUI.ViewChar = null;
                Application.OpenForms[0].Refresh();
                // A 700 × 500 area is scanned every two pixels with columns outermost. On a hit
                // the brew is clicked, and x and y are set to 1000, past both bounds, which ends
                // both loops.
                for (int x = 0; x < 700; x += 2)
                    for (int y = 0; y < 500; y += 2)
                        if (Engine.Core.Surface.Click(x, y) == brew) { Game.GUI.Click(x, y, MouseButtons.Left); x = y = 1000; }
                // Clicking the brew is expected to identify the monster and to show its creature's
                // info.
                d.SetData("unveiled", monster.identified && Game.GUI.ViewInfo == monster.creature.handle);
                var first = DrawError();
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // The frame is drawn before and after one more click. The first error is kept, so
                // null means both frames drew whole.
                d.SetData("drawn", first ?? DrawError());
                Application.Exit();
            });
            Assert.True((bool)run.Get("sampled"));
            Assert.True((int)run.Get("power") > 0);
            Assert.True((bool)run.Get("unveiled"));
            Assert.Null(run.Get("drawn"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void ADistrictsSitesAreNamedAfterItsPlaces()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                // Each site is paired with the location it belongs to.
                var sites = Library.Stock.AllLocations.SelectMany(l => l.sites.Select(s => new { l, s })).ToList();
                d.SetData("sites", sites.Count);
                // A site is stray if it has no place, if its name does not end with its place's
                // type, or if that type is not in the location type's "places" and "surplaces"
                // details joined into one ',' list. For example, places "a,b" and surplaces "c"
                // give a, b and c. Stray sites are listed as "location: site", so an empty string
                // means there are none.
                d.SetData("stray", string.Join(", ", sites.Where(x => x.s.place == null || !x.s.name.EndsWith(x.s.place.type)
                    || !Engine.Stringer.MakeFlags(((Drama.Element)x.l).element_type.Detail("places") + "," + ((Drama.Element)x.l).element_type.Detail("surplaces"), ',').Contains(x.s.place.type))
                    .Select(x => x.l.name + ": " + x.s.name)));
                Application.Exit();
            });
            Assert.True((int)run.Get("sites") > 0);
            Assert.Equal("", run.Get("stray"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void EachCreatureOfTheScriptsKillsWithACause()
    {
        using (var run = new GameRun())
        {
            // No game is started here: the Probe runs once the window is open and reads only the
            // scripts' supernatural roles.
            run.Probe(() => {
                var creatures = Library.Mythos.Roles("supernatural");
                AppDomain.CurrentDomain.SetData("creatures", creatures.Count);
                // A Death is built for a bare Creature of each template, and a type counts as
                // causeless when that Death's text is empty.
                AppDomain.CurrentDomain.SetData("causeless", string.Join(", ", creatures
                    .Where(t => new Library.Death(new Library.Creature { tmpl = t }).ToString() == "").Select(t => t.type)));
                Application.Exit();
            });
            Assert.True((int)run.Get("creatures") > 0);
            Assert.Equal("", run.Get("causeless"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void InvestigatingTheCreaturesPhenomenonNamesWhatInfestsTheDistrict()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                // Only markers with a creature and no challenge are kept.
                var haunted = Game.World.Locations.Select(l => l.marker).Where(m => m.super != null && m.challenge == null).ToList();
                // Each district the creature haunts shows its phenomena but now and then.
                for (int i = 0; i < 10 && !haunted.Any(m => m.phenomena_sites.Any()); i++) haunted.ForEach(m => m.InitPhenomena());
                // First throws if ten rounds of InitPhenomena gave no marker a site, and the test
                // fails there.
                var marker = haunted.First(m => m.phenomena_sites.Any());
                var site = marker.phenomena_sites.First();
                var who = Library.Stock.Avatars[0];
                Game.GUI.Travel(marker, who);
                // Up to 100 rounds clear any message, reset busy and the site, and move the
                // reporter on until the site is solved.
                for (int i = 0; i < 100 && !site.solved; i++)
                {
                    if (!Game.GUI.Message.hide) Game.GUI.Click(1, 1, MouseButtons.Left);
                    who.busy = 0;
                    who.investigate = site;
                    who.Progress();
                    Game.Tale.Execute(Game.CombatOrder.Continue);
                }
                d.SetData("solved", site.solved);
                d.SetData("known", marker.known);
                d.SetData("creature", marker.super.name);
                Application.Exit();
            });
            Assert.True((bool)run.Get("solved"));
            // The marker's known value is expected to equal the creature's name.
            Assert.Equal(run.Get("creature"), run.Get("known"));
            Assert.True(run.Exited());
        }
    }

    [Fact]
    public void TheUpgradeShopSellsADistrictsArtefactIntoTheOfficeForCash()
    {
        using (var run = new GameRun())
        {
            StartEasyGame(run, skirmish: true);
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                Game.GUI.Click(1, 1, MouseButtons.Left);
                Game.GUI.HideAll();
                var at = Library.Stock.AllLocations.First(l => l.artefact != null);
                var artefact = at.artefact;
                // A contact of the district calls with an offer; this one is for its artefact.
                for (int i = 0; i < 100 && at.spec_upgrade != "artefact"; i++) at.SpecialOffer(Game.World.Alive[0]);
                // Cash is read before any click, so "paid" is the drop in cash caused by the
                // clicks that follow.
                var cash = Game.World.Cash;
                d.SetData("phone", ClickOn(o => o == Game.GUI.Phone));
                // Each ClickAction's obj keeps its item in a private instance field named "obj",
                // read here by reflection, and the row whose field holds the artefact is clicked.
                // A null anywhere along the chain gives null, which never matches the artefact.
                d.SetData("row", ClickOn(o => (o as Engine.Core.ClickAction)?.obj?.GetType().GetField("obj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(((Engine.Core.ClickAction)o).obj) == artefact));
                d.SetData("stock", Game.World.Count(artefact));
                d.SetData("paid", cash - Game.World.Cash);
                // The price is cost * 3 / 4 in integer arithmetic, so a cost of 10 gives 30 / 4 =
                // 7, and the cash paid must equal it.
                d.SetData("price", artefact.cost * 3 / 4);
                Application.Exit();
            });
            Assert.True((bool)run.Get("phone"));
            Assert.True((bool)run.Get("row"));
            // After the sale the office is expected to hold exactly one of the artefact.
            Assert.Equal(1, run.Get("stock"));
            Assert.Equal(run.Get("price"), run.Get("paid"));
            Assert.True(run.Exited());
        }
    }
}
