/*
 * Starts the Steam client once at startup, with separate app ids for demo and full runs, and shuts
 * it down when this object is disabled.
 */
using JALNERO;
using JALNERO.Core;
using Steamworks;
using System;
using UnityEngine;

namespace JALNOTO.Platform
{
    public class SteamGameClient : MonoBehaviour
    {
        public const string STEAMLOGIN_MENU_NAME = "Tools/Dust Fleet/Store Clients/Steam login in editor";

        // Steam app ids (placeholders)
        private const uint STEAM_DEMO_APPID = 0;
        private const uint STEAM_APPID = 0;

        // Start is called before the first frame update
        void Start()
        {
            bool STEAMCLIENTACTIVE_IN_EDITOR = false;
            // The local flag is false, so this only runs outside the editor.
            if (Application.isEditor && STEAMCLIENTACTIVE_IN_EDITOR || !Application.isEditor)
            {
                // Kept across scene loads so a scene change does not destroy it and trigger the
                // shutdown in OnDisable.
                DontDestroyOnLoad(gameObject);
                // Skips init when a Steam client is already valid.
                if (!SteamClient.IsValid)
                {
                    try
                    {
                        if (Service<JALNERO.Sys.SystemService>.GetInstance().runAsDemo())
                        {
                            SteamClient.Init(STEAM_DEMO_APPID, true);
                        }
                        else
                        {
                            SteamClient.Init(STEAM_APPID, true);
                            // Only the full game notifies the AchievementTracker.
                            JALNERO.Core.AchievementTracker.GetInstance().OnSteamLogin();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed init is logged and the game continues without Steam.
                        Debug.LogError("Unable to connect to Steam: " + e.Message);
                    }
                }
            }
        }
        void OnDisable()
        {
            SteamClient.Shutdown();
        }
    }
}
