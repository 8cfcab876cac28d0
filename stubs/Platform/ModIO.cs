// Stands in for the mod.io plugin (namespace ModIO): ModIOUnity, Result, SubscribedMod,
// SubscribedModStatus. Plain online-service stand-in: never throws; authentication answers with a
// failed Result and there are no subscribed mods. A test may make it report success with given
// mods through ModIOUnity.StandInAvailable / StandInSubscribedMods; nothing is fetched.
using System;
using System.Collections.Generic;

namespace ModIO
{
    public enum SubscribedModStatus
    {
        None = 0,
        WaitingToDownload = 1,
        WaitingToInstall = 2,
        WaitingToUpdate = 3,
        WaitingToUninstall = 4,
        Downloading = 5,
        Installing = 6,
        Uninstalling = 7,
        Updating = 8,
        Installed = 9,
        ProblemOccurred = 10
    }

    public struct Result
    {
        private readonly bool ok;
        public readonly string message;

        internal Result(bool ok, string message) { this.ok = ok; this.message = message ?? ""; }

        public bool Succeeded() { return ok; }
        public bool IsCancelled() { return false; }
    }

    public struct SubscribedMod
    {
        public SubscribedModStatus status;
        public string directory;
    }

    public static class ModIOUnity
    {
        /// <summary>Stand-in switch for tests: when true the service answers with success.</summary>
        public static bool StandInAvailable { get; set; }

        /// <summary>Stand-in list for tests: the mods reported while StandInAvailable is true.</summary>
        public static List<SubscribedMod> StandInSubscribedMods { get; } = new List<SubscribedMod>();

        private static bool initialized;

        private static Result current()
        {
            return StandInAvailable ? new Result(true, "") : new Result(false, "mod.io is not available (stand-in)");
        }

        public static bool IsInitialized() { return initialized; }

        public static Result InitializeForUser(string userProfileIdentifier)
        {
            initialized = true;
            return current();
        }

        public static void IsAuthenticated(Action<Result> callback)
        {
            if (callback != null) callback(current());
        }

        public static SubscribedMod[] GetSubscribedMods(out Result result)
        {
            result = current();
            return StandInAvailable ? StandInSubscribedMods.ToArray() : new SubscribedMod[0];
        }
    }
}
