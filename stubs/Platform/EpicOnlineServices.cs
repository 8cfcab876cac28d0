// Stands in for Epic Online Services (Epic.OnlineServices, .Auth, .Connect) and the PlayEveryWare
// EOS plugin (PlayEveryWare.EpicOnlineServices: EOSManager, IEOSCoroutineOwner). Plain sign-in
// stand-in: there is no Epic service, so every login calls back with a failure
// (Result.NotConfigured). A test may choose the result logins answer with through
// EOSManager.StandInLoginResult; nothing is sent anywhere.
using System;
using System.Collections;

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success = 0,
        NoConnection = 1,
        InvalidCredentials = 2,
        InvalidUser = 3,
        NotConfigured = 14,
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
            public bool IsInitialized { get; private set; }

            public void Init(IEOSCoroutineOwner coroutineOwner) { }

            public CommandLineArgs GetCommandLineArgsFromEpicLauncher() { return new CommandLineArgs { epicUserID = "" }; }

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
                info.ResultCode = StandInLoginResult == Result.Success ? Result.Success : Result.NotConfigured;
                if (callback != null) callback(info);
            }

            public void StartConnectLoginWithEpicAccount(EpicAccountId epicAccountId, Action<Epic.OnlineServices.Connect.LoginCallbackInfo> onConnectLoginCallback)
            {
                Epic.OnlineServices.Connect.LoginCallbackInfo info = new Epic.OnlineServices.Connect.LoginCallbackInfo();
                info.ResultCode = StandInLoginResult == Result.Success && epicAccountId != null ? Result.Success : Result.NotConfigured;
                if (info.ResultCode == Result.Success) info.LocalUserId = new ProductUserId();
                if (onConnectLoginCallback != null) onConnectLoginCallback(info);
            }

            public void CreateConnectUserWithContinuanceToken(ContinuanceToken token, Action<Epic.OnlineServices.Connect.CreateUserCallbackInfo> onCreateUserCallback)
            {
                Epic.OnlineServices.Connect.CreateUserCallbackInfo info = new Epic.OnlineServices.Connect.CreateUserCallbackInfo();
                info.ResultCode = Result.NotConfigured;
                if (onCreateUserCallback != null) onCreateUserCallback(info);
            }
        }
    }
}
