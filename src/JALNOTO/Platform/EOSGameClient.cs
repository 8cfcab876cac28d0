/*
 * Signs the player in to Epic Online Services at startup and, once both Auth and Connect logins
 * succeed, tells the AchievementTracker. Awake initializes EOSManager with this object as
 * coroutine owner and tries a persistent login; in the editor a failure falls back to an
 * account-portal login. Every Auth result funnels into StartLoginWithLoginTypeAndTokenCallback,
 * which handles PIN grants, account linking and errors. Successful Auth logins continue into
 * StartConnectLoginWithLoginCallbackInfo, which may create a Connect user and retry once before
 * calling OnLogin.
 */
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using PlayEveryWare.EpicOnlineServices;
using System.Collections;
using UnityEngine;

namespace JALNOTO.Platform
{
    public class EOSGameClient : MonoBehaviour, IEOSCoroutineOwner
    {
        public const string EPICLOGIN_MENU_NAME = "Tools/Dust Fleet/Store Clients/Epic login in editor";

        void Awake()
        {
            bool EPICCLIENTACTIVE_IN_EDITOR = false;
            // The local flag is false, so nothing runs in the editor; outside the editor the login
            // always starts.
            if (Application.isEditor && EPICCLIENTACTIVE_IN_EDITOR || !Application.isEditor)
            {
                EOSManager.Instance.Init(this);
                EOSManager.Instance.StartPersistentLogin(
                    (callbackInfo) =>
                    {
                        if (callbackInfo.ResultCode != Epic.OnlineServices.Result.Success)
                        {
                            // Outside the editor a failed persistent login is only printed and no
                            // other login is tried.
                            print("Failed to login with Persistent token [" + callbackInfo.ResultCode + "]");

                            if (Application.isEditor)
                            {
                                // The account ID comes from the launcher command-line arguments;
                                // the token argument is null.
                                EOSManager.Instance.StartLoginWithLoginTypeAndToken(
                                    Epic.OnlineServices.Auth.LoginCredentialType.AccountPortal,
                                    EOSManager.Instance.GetCommandLineArgsFromEpicLauncher().epicUserID,
                                    null,
                                    StartLoginWithLoginTypeAndTokenCallback);
                            }
                        }
                        else
                        {
                            Debug.Log(callbackInfo.ResultCode);
                            // Success goes through the same handler as an explicit login so both
                            // paths reach the Connect step.
                            StartLoginWithLoginTypeAndTokenCallback(callbackInfo);
                        }
                    });
            }
        }

        void OnLogin(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo)
        {
            Debug.Log("Logged in");
            // Reached only after Connect login succeeds, on the first try or after creating a
            // Connect user.
            JALNERO.Core.AchievementTracker.GetInstance().OnEOSLogin();
        }

        // Login Callback for EOSManager.Instance.StartLoginWithLoginTypeAndToken
        public void StartLoginWithLoginTypeAndTokenCallback(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo)
        {
            if (loginCallbackInfo.ResultCode == Epic.OnlineServices.Result.AuthMFARequired)
            {
                // Multi-factor authentication is only reported; the login stops here.
                MonoBehaviour.print("MFA Authentication not supported in sample. [" + loginCallbackInfo.ResultCode + "]");
            }
            else if (loginCallbackInfo.ResultCode == Epic.OnlineServices.Result.AuthPinGrantCode)
            {
                // Logs the verification URI and user code so the user can link the external
                // account by hand; the login does not continue from here.
                Debug.LogError("------------PIN GRANT------------");
                Debug.LogError("External account is not connected to an Epic Account. Use link below");
                Debug.LogError(string.Format("URL: {0}", loginCallbackInfo.PinGrantInfo?.VerificationURI));
                Debug.LogError(string.Format("CODE: {0}", loginCallbackInfo.PinGrantInfo?.UserCode));
                Debug.LogError("---------------------------------");
            }
            else if (loginCallbackInfo.ResultCode == Epic.OnlineServices.Result.Success)
            {
                // Use AuthLoginCallBack Output as Input for Connect Login
                StartConnectLoginWithLoginCallbackInfo(loginCallbackInfo);
            }
            else if (loginCallbackInfo.ResultCode == Epic.OnlineServices.Result.InvalidUser)
            {
                MonoBehaviour.print("Trying Auth link with external account: " + loginCallbackInfo.ContinuanceToken);

                // Links the external account using the continuance token, then runs the Connect
                // login with the original Auth result, whose LocalUserId it reuses.
                EOSManager.Instance.AuthLinkExternalAccountWithContinuanceToken(
                    loginCallbackInfo.ContinuanceToken,
                    Epic.OnlineServices.Auth.LinkAccountFlags.None,
                    (linkAccountCallbackInfo) =>
                    {
                        if (linkAccountCallbackInfo.ResultCode == Epic.OnlineServices.Result.Success)
                        {
                            // Use AuthLoginCallBack Output as Input for Connect Login
                            StartConnectLoginWithLoginCallbackInfo(loginCallbackInfo);
                        }
                        else
                        {
                            // A failed link ends the attempt; nothing retries.
                            MonoBehaviour.print("Error Doing AuthLink with continuance token in. [" + linkAccountCallbackInfo.ResultCode + "]");
                        }
                    });
            }
            else
            {
                // Any other result code ends the attempt after printing it.
                MonoBehaviour.print("Error logging in. [" + loginCallbackInfo.ResultCode + "]");
            }
        }

        // Connect Login with Epic Account
        private void StartConnectLoginWithLoginCallbackInfo(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo)
        {
            // Connect login needs the Epic account ID from a successful Auth login.
            EOSManager.Instance.StartConnectLoginWithEpicAccount(loginCallbackInfo.LocalUserId,
                (connectLoginCallbackInfo) =>
                {
                    if (connectLoginCallbackInfo.ResultCode == Epic.OnlineServices.Result.Success)
                    {
                        MonoBehaviour.print("Connect Login Successful. [" + connectLoginCallbackInfo.ResultCode + "]");
                        OnLogin(loginCallbackInfo);
                    }
                    else if (connectLoginCallbackInfo.ResultCode == Epic.OnlineServices.Result.InvalidUser)
                    {
                        // If the connect login failed because the user wasn't registered then
                        // we need to create a user for the provided login information. This
                        // connects the eos user to an external platform.
                        EOSManager.Instance.CreateConnectUserWithContinuanceToken(
                            connectLoginCallbackInfo.ContinuanceToken,
                            (createUserCallbackInfo) =>
                            {
                                // The retry runs whatever the create result was, and only once; a
                                // second failure is silent.
                                MonoBehaviour.print("Creating new connect user");
                                EOSManager.Instance.StartConnectLoginWithEpicAccount(loginCallbackInfo.LocalUserId,
                                    (retryConnectLoginCallbackInfo) =>
                                    {
                                        if (retryConnectLoginCallbackInfo.ResultCode == Epic.OnlineServices.Result.Success)
                                        {
                                            OnLogin(loginCallbackInfo);
                                        }
                                    });
                            });
                    }
                });
        }

        /// <summary>
        /// Explicit interface implementation lets EOSManager run coroutines on this MonoBehaviour
        /// through the interface it received in Init.
        /// </summary>
        void IEOSCoroutineOwner.StartCoroutine(IEnumerator routine)
        {
            StartCoroutine(routine);
        }
    }
}
