// Stands in for Epic Online Services (Epic.OnlineServices, .Auth, .Connect, .Platform,
// .Achievements, .Stats) and the PlayEveryWare EOS plugin (PlayEveryWare.EpicOnlineServices:
// EOSManager, IEOSCoroutineOwner). Plain sign-in stand-in: there is no Epic service, so every login
// calls back with a failure (Result.NotConfigured) and nobody is signed in. A test may choose the
// result logins answer with through EOSManager.StandInLoginResult, and the achievements defined
// through AchievementsInterface.StandInDefinitions. Signed in, unlocks of defined achievements and
// ingested stats are kept by the platform made at Init; nothing is sent anywhere.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success = 0,
        NoConnection = 1,
        InvalidCredentials = 2,
        InvalidUser = 3,
        InvalidParameters = 10,
        NotConfigured = 14,
        NotFound = 18,
        AuthMFARequired = 1008,
        AuthPinGrantCode = 1021
    }

    public sealed class EpicAccountId
    {
        public override string ToString() { return "EpicAccountId(stand-in)"; }
    }

    public sealed class ProductUserId
    {
        public override string ToString() { return "ProductUserId(stand-in)"; }
    }

    public sealed class ContinuanceToken
    {
        public override string ToString() { return "ContinuanceToken(stand-in)"; }
    }
}

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        Password = 0,
        ExchangeCode = 1,
        PersistentAuth = 2,
        DeviceCode = 3,
        Developer = 4,
        RefreshToken = 5,
        AccountPortal = 6,
        ExternalAuth = 7
    }

    [Flags]
    public enum LinkAccountFlags
    {
        None = 0,
        NintendoNsaId = 1
    }

    public sealed class PinGrantInfo
    {
        public string UserCode { get; set; }
        public string VerificationURI { get; set; }
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public EpicAccountId LocalUserId { get; set; }
        public PinGrantInfo PinGrantInfo { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct LinkAccountCallbackInfo
    {
        public Result ResultCode { get; set; }
        public EpicAccountId LocalUserId { get; set; }
    }
}

namespace Epic.OnlineServices.Connect
{
    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct CreateUserCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }
}

namespace Epic.OnlineServices.Platform
{
    using Epic.OnlineServices.Achievements;
    using Epic.OnlineServices.Stats;

    public sealed class PlatformInterface
    {
        private readonly AchievementsInterface achievements = new AchievementsInterface();
        private readonly StatsInterface stats = new StatsInterface();

        public AchievementsInterface GetAchievementsInterface() { return achievements; }

        public StatsInterface GetStatsInterface() { return stats; }
    }
}

namespace Epic.OnlineServices.Achievements
{
    public struct GetAchievementDefinitionCountOptions
    {
    }

    public struct UnlockAchievementsOptions
    {
        public ProductUserId UserId { get; set; }
        public string[] AchievementIds { get; set; }
    }

    public struct OnUnlockAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId UserId { get; set; }
        public uint AchievementsCount { get; set; }
    }

    public delegate void OnUnlockAchievementsCompleteCallback(ref OnUnlockAchievementsCompleteCallbackInfo data);

    public struct CopyPlayerAchievementByAchievementIdOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public string AchievementId { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }

    public struct PlayerAchievement
    {
        public string AchievementId { get; set; }
        /// <summary>1 once unlocked.</summary>
        public double Progress { get; set; }
        public DateTimeOffset? UnlockTime { get; set; }
    }

    public sealed class AchievementsInterface
    {
        /// <summary>Stand-in list for tests: the achievement ids defined for the product; empty unless a test fills it.</summary>
        public static List<string> StandInDefinitions { get; } = new List<string>();

        private readonly Dictionary<ProductUserId, Dictionary<string, DateTimeOffset>> unlocked = new Dictionary<ProductUserId, Dictionary<string, DateTimeOffset>>();

        public uint GetAchievementDefinitionCount(ref GetAchievementDefinitionCountOptions options)
        {
            return (uint)StandInDefinitions.Count;
        }

        /// <summary>Unlocks the defined ids among those given for a signed-in user; other ids are skipped.</summary>
        public void UnlockAchievements(ref UnlockAchievementsOptions options, object clientData, OnUnlockAchievementsCompleteCallback completionDelegate)
        {
            OnUnlockAchievementsCompleteCallbackInfo info = new OnUnlockAchievementsCompleteCallbackInfo { UserId = options.UserId };
            // The callback runs before this method returns, whereas the SDK calls it back later
            // from the platform tick; ids missing from StandInDefinitions are skipped without
            // failing the call.
            if (!PlayEveryWare.EpicOnlineServices.EOSManager.Instance.IsSignedIn(options.UserId) || options.AchievementIds == null)
            {
                info.ResultCode = options.UserId == null ? Result.InvalidUser : Result.InvalidParameters;
            }
            else
            {
                Dictionary<string, DateTimeOffset> unlocks;
                if (!unlocked.TryGetValue(options.UserId, out unlocks))
                {
                    unlocks = new Dictionary<string, DateTimeOffset>();
                    unlocked[options.UserId] = unlocks;
                }
                foreach (string id in options.AchievementIds)
                {
                    if (id != null && StandInDefinitions.Contains(id))
                    {
                        if (!unlocks.ContainsKey(id)) unlocks[id] = DateTimeOffset.UtcNow;
                        info.AchievementsCount++;
                    }
                }
                info.ResultCode = Result.Success;
            }
            if (completionDelegate != null) completionDelegate(ref info);
        }

        public Result CopyPlayerAchievementByAchievementId(ref CopyPlayerAchievementByAchievementIdOptions options, out PlayerAchievement? outAchievement)
        {
            outAchievement = null;
            if (options.TargetUserId == null) return Result.InvalidUser;
            if (options.AchievementId == null || !StandInDefinitions.Contains(options.AchievementId)) return Result.NotFound;
            Dictionary<string, DateTimeOffset> unlocks;
            DateTimeOffset time = default(DateTimeOffset);
            // Reads this stub's own unlock record directly, so no query has to come first, unlike
            // the SDK, which copies only what a query has already cached; the local user is not
            // checked here.
            bool done = unlocked.TryGetValue(options.TargetUserId, out unlocks) && unlocks.TryGetValue(options.AchievementId, out time);
            outAchievement = new PlayerAchievement
            {
                AchievementId = options.AchievementId,
                Progress = done ? 1.0 : 0.0,
                UnlockTime = done ? time : (DateTimeOffset?)null
            };
            return Result.Success;
        }
    }
}

namespace Epic.OnlineServices.Stats
{
    public struct IngestData
    {
        public string StatName { get; set; }
        public int IngestAmount { get; set; }
    }

    public struct IngestStatOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public IngestData[] Stats { get; set; }
        public ProductUserId TargetUserId { get; set; }
    }

    public struct IngestStatCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId TargetUserId { get; set; }
    }

    public delegate void OnIngestStatCompleteCallback(ref IngestStatCompleteCallbackInfo data);

    public struct CopyStatByNameOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public string Name { get; set; }
    }

    public struct Stat
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public sealed class StatsInterface
    {
        private readonly Dictionary<ProductUserId, Dictionary<string, int>> values = new Dictionary<ProductUserId, Dictionary<string, int>>();

        /// <summary>Adds each amount to its stat of the target user (stats sum here), when the local user is signed in.</summary>
        public void IngestStat(ref IngestStatOptions options, object clientData, OnIngestStatCompleteCallback completionDelegate)
        {
            IngestStatCompleteCallbackInfo info = new IngestStatCompleteCallbackInfo { LocalUserId = options.LocalUserId, TargetUserId = options.TargetUserId };
            // Amounts are always summed and the callback runs at once, unlike the service, which
            // applies each stat's defined aggregation and answers later from the platform tick; a
            // null stat name is stored under the empty string.
            if (!PlayEveryWare.EpicOnlineServices.EOSManager.Instance.IsSignedIn(options.LocalUserId) || options.TargetUserId == null || options.Stats == null)
            {
                info.ResultCode = options.LocalUserId == null ? Result.InvalidUser : Result.InvalidParameters;
            }
            else
            {
                Dictionary<string, int> stats;
                if (!values.TryGetValue(options.TargetUserId, out stats))
                {
                    stats = new Dictionary<string, int>();
                    values[options.TargetUserId] = stats;
                }
                foreach (IngestData data in options.Stats)
                {
                    int v;
                    stats.TryGetValue(data.StatName ?? "", out v);
                    stats[data.StatName ?? ""] = v + data.IngestAmount;
                }
                info.ResultCode = Result.Success;
            }
            if (completionDelegate != null) completionDelegate(ref info);
        }

        public Result CopyStatByName(ref CopyStatByNameOptions options, out Stat? outStat)
        {
            outStat = null;
            Dictionary<string, int> stats;
            int v;
            if (options.TargetUserId == null) return Result.InvalidUser;
            if (options.Name == null || !values.TryGetValue(options.TargetUserId, out stats) || !stats.TryGetValue(options.Name, out v)) return Result.NotFound;
            outStat = new Stat { Name = options.Name, Value = v };
            return Result.Success;
        }
    }
}

namespace PlayEveryWare.EpicOnlineServices
{
    using Epic.OnlineServices;

    public interface IEOSCoroutineOwner
    {
        void StartCoroutine(IEnumerator routine);
    }

    public static class EOSManager
    {
        /// <summary>Stand-in switch for tests: the result every login calls back with (a failure by default).</summary>
        public static Result StandInLoginResult { get; set; } = Result.NotConfigured;

        private static readonly EOSSingleton s_Instance = new EOSSingleton();

        public static EOSSingleton Instance { get { return s_Instance; } }

        public struct CommandLineArgs
        {
            public string epicUserID;
            public string authType;
        }

        public class EOSSingleton
        {
            private Epic.OnlineServices.Platform.PlatformInterface platform;
            private ProductUserId productUserId;

            public bool IsInitialized { get; private set; }

            /// <summary>Makes the platform; nobody is signed in to it until a Connect login succeeds.</summary>
            public void Init(IEOSCoroutineOwner coroutineOwner)
            {
                platform = new Epic.OnlineServices.Platform.PlatformInterface();
                productUserId = null;
            }

            /// <summary>Null before Init.</summary>
            public Epic.OnlineServices.Platform.PlatformInterface GetEOSPlatformInterface() { return platform; }

            /// <summary>The user of the last successful Connect login; null while signed out.</summary>
            public ProductUserId GetProductUserId() { return productUserId; }

            internal bool IsSignedIn(ProductUserId userId) { return userId != null && userId == productUserId; }

            /// <summary>
            /// Gives an empty user id and a null auth type whatever the command line holds, whereas
            /// the plugin reads these from the arguments the Epic launcher passes.
            /// </summary>
            public CommandLineArgs GetCommandLineArgsFromEpicLauncher() { return new CommandLineArgs { epicUserID = "" }; }

            /// <summary>
            /// Every Auth login answers with StandInLoginResult whatever credentials were given:
            /// Success adds a fresh EpicAccountId, InvalidUser adds a continuance token, and any
            /// other value carries neither.
            /// </summary>
            private static Epic.OnlineServices.Auth.LoginCallbackInfo authResult()
            {
                Epic.OnlineServices.Auth.LoginCallbackInfo info = new Epic.OnlineServices.Auth.LoginCallbackInfo();
                info.ResultCode = StandInLoginResult;
                if (StandInLoginResult == Result.Success) info.LocalUserId = new EpicAccountId();
                if (StandInLoginResult == Result.InvalidUser) info.ContinuanceToken = new ContinuanceToken();
                return info;
            }

            public void StartPersistentLogin(Action<Epic.OnlineServices.Auth.LoginCallbackInfo> onLoginCallback)
            {
                if (onLoginCallback != null) onLoginCallback(authResult());
            }

            public void StartLoginWithLoginTypeAndToken(Epic.OnlineServices.Auth.LoginCredentialType loginType, string id, string token, Action<Epic.OnlineServices.Auth.LoginCallbackInfo> onLoginCallback)
            {
                if (onLoginCallback != null) onLoginCallback(authResult());
            }

            public void AuthLinkExternalAccountWithContinuanceToken(ContinuanceToken token, Epic.OnlineServices.Auth.LinkAccountFlags linkAccountFlags, Action<Epic.OnlineServices.Auth.LinkAccountCallbackInfo> callback)
            {
                Epic.OnlineServices.Auth.LinkAccountCallbackInfo info = new Epic.OnlineServices.Auth.LinkAccountCallbackInfo();
                // The token is ignored, and LocalUserId stays null even on success.
                info.ResultCode = StandInLoginResult == Result.Success ? Result.Success : Result.NotConfigured;
                if (callback != null) callback(info);
            }

            public void StartConnectLoginWithEpicAccount(EpicAccountId epicAccountId, Action<Epic.OnlineServices.Connect.LoginCallbackInfo> onConnectLoginCallback)
            {
                Epic.OnlineServices.Connect.LoginCallbackInfo info = new Epic.OnlineServices.Connect.LoginCallbackInfo();
                info.ResultCode = StandInLoginResult == Result.Success && epicAccountId != null ? Result.Success : Result.NotConfigured;
                // Each successful Connect login makes a new ProductUserId and replaces the
                // signed-in one, so unlocks and stats kept under an earlier id are no longer
                // reached through GetProductUserId, whereas the service maps the same Epic account
                // to the same id.
                if (info.ResultCode == Result.Success) info.LocalUserId = productUserId = new ProductUserId();
                if (onConnectLoginCallback != null) onConnectLoginCallback(info);
            }

            public void CreateConnectUserWithContinuanceToken(ContinuanceToken token, Action<Epic.OnlineServices.Connect.CreateUserCallbackInfo> onCreateUserCallback)
            {
                Epic.OnlineServices.Connect.CreateUserCallbackInfo info = new Epic.OnlineServices.Connect.CreateUserCallbackInfo();
                // Always fails, whatever the token or StandInLoginResult.
                info.ResultCode = Result.NotConfigured;
                if (onCreateUserCallback != null) onCreateUserCallback(info);
            }
        }
    }
}
