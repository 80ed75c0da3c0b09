/*
 * Starts the game: it sets the culture, starts Steam and the user session, then initialises world,
 * saves and audio. It plays the intro and runs the form, then writes settings and saves on exit.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Game;

using Library;

using Steamworks;

namespace Engine {
	internal static class Program {
		public static bool IsSteam = false;
		
		/// <summary> The main entry point for the application. </summary>
		[STAThread]
		static void Main() {
			// Invariant culture keeps number formatting such as the volume in dc.cfg the same on
			// every locale.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			if (World.Demo)
				World.Version += "D";
				IsSteam = SteamAPI.Init();
				World.Version += "S";
				// Stats are requested only when Steam starts. The suffix and login run regardless
				// of that result.
				if (IsSteam)
					SteamUserStats.RequestCurrentStats();
				World.User.Login();
			
			World.Init();
			SaveGame.Init();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Audio.Init();
			Audio.Play("1");
			Audio.Play("city");
			Audio.Play("wind");
			// The save is loaded only when the intro's callback runs.
			Library.Cutscenes.Intro(() => {
					SaveGame.TryLoad("dc.sav");
			});
			Application.Run(new FrameworkForm());
			try {
				// Writes audio on/off, volume and fullscreen on/off, each ending in a comma, for
				// example "on,5,off,".
				string conf = Game.Audio.On ? "on," : "off,";
				conf += Game.Audio.Volume+",";
				conf += FrameworkForm.FullScreen ? "on," : "off,";
				System.IO.File.WriteAllText("dc.cfg",conf);
			} catch { }
			// The game is saved only outside the menu, and EndGame runs only when SaveGame.Quit
			// returns true.
			if (Player.Stage != "menu")
			if (SaveGame.Quit("dc.sav"))
				World.User.EndGame();
		}
	}
}
