/*
 * Checks the first start and the settings file dc.cfg. A run with no settings reaches the menu and
 * writes the defaults at quit. A run given settings applies them and writes the same text back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Sharing the game collection with SaveTests keeps these runs from overlapping.
/// </summary>
[Collection("game")]
public class StartTests
{
    [Fact]
    public void StartReachesTheMenuAndQuitWritesTheSettings()
    {
        using (var run = new GameRun())
        {
            run.Probe(() => {
                Game.Cutscene.Stop();
                var d = AppDomain.CurrentDomain;
                d.SetData("started", Game.World.GameStarted);
                d.SetData("menu", !Game.GUI.Menu.hide);
                d.SetData("stage", Game.Player.Stage);
                d.SetData("version", Game.World.Version);
                Application.Exit();
            });
            Assert.True(run.Exited());
            Assert.False((bool)run.Get("started"));
            Assert.True((bool)run.Get("menu"));
            Assert.Equal("menu", run.Get("stage"));
            Assert.EndsWith("S", (string)run.Get("version"));
            // The file stores sound, volume and full screen in that order, each followed by a
            // comma. Quitting from the menu writes these defaults and leaves no save.
            Assert.Equal("on,50,on,", File.ReadAllText(Path.Combine(run.Folder, "dc.cfg")));
            Assert.False(File.Exists(Path.Combine(run.Folder, "dc.sav")));
        }
    }

    [Fact]
    public void SettingsWrittenAtExitAreReadAtTheNextStart()
    {
        using (var run = new GameRun("off,30,off,"))
        {
            run.Probe(() => {
                var d = AppDomain.CurrentDomain;
                d.SetData("sound", Game.Audio.On);
                d.SetData("volume", Game.Audio.Volume);
                // The third field of the settings string maps to this full-screen flag.
                d.SetData("full", Engine.FrameworkForm.FullScreen);
                Application.Exit();
            });
            Assert.True(run.Exited());
            Assert.False((bool)run.Get("sound"));
            Assert.Equal(30, run.Get("volume"));
            Assert.False((bool)run.Get("full"));
            // Settings that were not changed are written back exactly as they were read.
            Assert.Equal("off,30,off,", File.ReadAllText(Path.Combine(run.Folder, "dc.cfg")));
        }
    }
}
