using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Runs Game.exe's Program.Main, as a player starts it, in an AppDomain of its own (so the game's
/// statics start fresh) with a scratch working folder holding mods/ and archive/. Probe runs code
/// on the game's UI thread inside that domain.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly string Folder;
    readonly AppDomain domain;
    readonly Thread main;

    public GameRun(string config = null, string folder = null)
    {
        var bin = AppDomain.CurrentDomain.BaseDirectory;
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Folder, "archive"));
        Directory.CreateDirectory(Path.Combine(Folder, "mods"));
        File.Copy(Path.Combine(bin, "mods", "dc.ico"), Path.Combine(Folder, "mods", "dc.ico"), true);
        if (config != null) File.WriteAllText(Path.Combine(Folder, "dc.cfg"), config);
        System.Environment.CurrentDirectory = Folder;

        domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = bin });
        main = new Thread(() => domain.ExecuteAssembly(Path.Combine(bin, "Game.exe")));
        main.SetApartmentState(ApartmentState.STA);
        main.Start();
    }

    /// <summary>
    /// Waits for the window, then runs the action on its UI thread; what it stores with
    /// AppDomain.CurrentDomain.SetData comes back through Get.
    /// </summary>
    public void Probe(CrossAppDomainDelegate action)
    {
        domain.SetData("action", action);
        domain.DoCallBack(OnUiThread);
    }

    static void OnUiThread()
    {
        var deadline = DateTime.Now.AddMinutes(2);
        while (Application.OpenForms.Count == 0 && DateTime.Now < deadline) Thread.Sleep(100);
        var form = Application.OpenForms.Cast<Form>().First();
        var action = (CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("action");
        form.Invoke(new MethodInvoker(() => action()));
    }

    public object Get(string name) { return domain.GetData(name); }

    /// <summary>
    /// Probes until the check stores true under "ready", for at most a minute.
    /// </summary>
    public bool WaitFor(CrossAppDomainDelegate check)
    {
        for (var deadline = DateTime.Now.AddMinutes(1); DateTime.Now < deadline; Thread.Sleep(200))
        {
            Probe(check);
            if (Get("ready") is bool ready && ready) return true;
        }
        return false;
    }

    /// <summary>
    /// Waits for Program.Main to return after the window has closed.
    /// </summary>
    public bool Exited(int seconds = 60) { return main.Join(seconds * 1000); }

    /// <summary>
    /// A game that a failed test left running is closed as Quit would close it.
    /// </summary>
    public void Dispose()
    {
        if (!main.Join(5000))
        {
            try { Probe(() => Application.Exit()); } catch (Exception) { }
            if (!main.Join(30000)) main.Abort();
        }
        AppDomain.Unload(domain);
    }
}
