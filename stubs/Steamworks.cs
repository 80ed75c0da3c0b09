// Stand-in for Steamworks.NET, the Steam client API, which these machines lack (no Steam client, no
// native steam_api library). It holds only the members the game calls: Init answers that Steam is
// there, and the achievements the game sets are kept in memory for this run.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            return true;
        }
    }

    public static class SteamUserStats
    {
        public static readonly HashSet<string> Achievements = new HashSet<string>();
        static readonly HashSet<string> pending = new HashSet<string>();

        public static bool RequestCurrentStats()
        {
            return true;
        }

        public static bool SetAchievement(string name)
        {
            return pending.Add(name);
        }

        public static bool StoreStats()
        {
            Achievements.UnionWith(pending);
            pending.Clear();
            return true;
        }
    }
}
