// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data): Steam is never running, so Init throws and the stats calls change nothing.
using System;
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid { get; private set; }
        public static bool IsLoggedOn => false;
        public static uint AppId { get; private set; }
        public static string Name => null;

        /// <summary>Throws like the real client does when the Steam app is not running.</summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
            IsValid = false;
            throw new Exception("Steam is not running (SteamApi_Init failed)");
        }

        public static void Shutdown()
        {
            IsValid = false;
        }

        public static void RunCallbacks() { }
    }

    /// <summary>Without a client there are no achievements and no stats; every write reports failure.</summary>
    public static class SteamUserStats
    {
        public static IEnumerable<Achievement> Achievements
        {
            get { yield break; }
        }

        public static bool AddStat(string name, int amount = 1) => false;
        public static bool AddStat(string name, float amount = 1f) => false;
        public static bool SetStat(string name, int value) => false;
        public static bool SetStat(string name, float value) => false;
        public static int GetStatInt(string name) => 0;
        public static float GetStatFloat(string name) => 0f;
        public static bool StoreStats() => false;
        public static bool RequestCurrentStats() => false;
        public static bool ResetAll(bool includeAchievements) => false;
    }
}

namespace Steamworks.Data
{
    /// <summary>An achievement handle; a default value (Name null) is what a lookup miss gives.</summary>
    public struct Achievement
    {
        private readonly string identifier;

        public Achievement(string name)
        {
            identifier = name;
        }

        public string Identifier => identifier;
        public string Name => identifier;
        public string Description => null;
        public bool State => false;
        public DateTime? UnlockTime => null;

        public bool Trigger(bool apply = true) => false;
        public bool Clear() => false;

        public override string ToString() => identifier;
    }
}
