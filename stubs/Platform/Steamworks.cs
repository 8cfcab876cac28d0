// Stands in for the Steamworks client library (namespaces Steamworks and Steamworks.Data):
// SteamClient, SteamUserStats, SteamScreenshots, Achievement. Plain sign-in stand-in: no Steam
// client exists, so Init throws ("unable to connect"), IsValid/IsLoggedOn stay false, there are no
// achievements and stats calls fail. A test may make the client available through
// SteamClient.StandInAvailable (Init then succeeds and signs in); nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamClient
    {
        /// <summary>Stand-in switch for tests: when true, Init succeeds and the client counts as logged on.</summary>
        public static bool StandInAvailable { get; set; }

        public static bool IsValid { get; private set; }
        public static bool IsLoggedOn { get; private set; }
        public static uint AppId { get; private set; }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (!StandInAvailable) throw new Exception("Steam is not available (stand-in)");
            AppId = appid;
            IsValid = true;
            IsLoggedOn = true;
        }

        public static void Shutdown()
        {
            IsValid = false;
            IsLoggedOn = false;
        }

        public static void RunCallbacks() { }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        /// <summary>Stand-in list for tests; empty unless a test fills it.</summary>
        public static List<Data.Achievement> StandInAchievements { get; } = new List<Data.Achievement>();

        public static IEnumerable<Data.Achievement> Achievements
        {
            get { return SteamClient.IsValid ? StandInAchievements.ToArray() : new Data.Achievement[0]; }
        }

        public static bool AddStat(string name, int amount = 1)
        {
            if (!SteamClient.IsValid || name == null) return false;
            int v;
            stats.TryGetValue(name, out v);
            stats[name] = v + amount;
            return true;
        }

        public static int GetStatInt(string name)
        {
            int v;
            return name != null && stats.TryGetValue(name, out v) ? v : 0;
        }

        public static bool StoreStats() { return SteamClient.IsValid; }
    }

    public static class SteamScreenshots
    {
        public static Data.Screenshot? AddScreenshot(string filename, string thumbnail, int width, int height)
        {
            if (!SteamClient.IsValid) return null;
            return new Data.Screenshot();
        }
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        private readonly Holder h;

        public Achievement(string identifier) { h = new Holder { id = identifier }; }

        public string Identifier { get { return h != null ? h.id : null; } }

        /// <summary>Unlocked or not.</summary>
        public bool State { get { return h != null && h.unlocked; } }

        /// <summary>Marks the achievement as unlocked (stand-in state only).</summary>
        public bool Trigger(bool apply = true)
        {
            if (!Steamworks.SteamClient.IsValid || h == null) return false;
            h.unlocked = true;
            return true;
        }

        private sealed class Holder { public string id; public bool unlocked; }
    }

    public struct Screenshot
    {
    }
}
