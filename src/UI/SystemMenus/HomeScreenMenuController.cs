/*
 * Drives the home screen: each public action starts a fade-out on the shared Fader and passes the
 * method that does the real work as its callback. The three campaign launches fetch campaign data,
 * choose Tactical or Manager mode from its startInTacticalMode flag, and hand both to
 * SupervisorService.jumpMatchInit. If anything there throws, they log it to the console and fade
 * back in so the player stays on the home screen. The custom launch stores the chosen name in a
 * field before fading, because the callbacks take no arguments. The remaining actions load the
 * performance test or credits scene, or quit the application.
 */
using JALNERO.Console;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Menu;
using JALNERO.Sys;
using JALNERO.UI.SystemMenus.CustomCampaigns;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JALNERO.UI.SystemMenus
{
    public class HomeScreenMenuController : MonoBehaviour
    {
        public CustomCampaignListController customCampaignListController;
        public GameObject demoPromoButton;
        public GameObject demoPromoScreen;
        public Fader fader;
        /// <summary>
        /// Written by launchCustomCampaignGame and read by launchCustomCampaignGameAfterFade,
        /// carrying the prefab name across the fade; a second launch before the callback runs would
        /// replace it.
        /// </summary>
        string selectedCustomCampaign;
        
        /// <summary>
        /// Always hides the promo screen, and shows the promo button only when SystemService
        /// reports a demo run.
        /// </summary>
        public void Awake()
        {
            demoPromoScreen.SetActive(false);

            if (Service<SystemService>.GetInstance().runAsDemo())
            {
                demoPromoButton.SetActive(true);
            }
            else
            {
                demoPromoButton.SetActive(false);
            }
        }

        public void openCustomMenu()
        {
            customCampaignListController.gameObject.SetActive(true);
        }

        public void launchStoryCampaignGame()
        {
            fader.fadeOut(launchStoryCampaignAfterFade);
        }
        void launchStoryCampaignAfterFade()
        {
            try
            {
                CampaignData campaignData = CampaignPackage.stockCampaigns["campaign/story"].campaignData;
                // Manager is the default; a campaign flagged startInTacticalMode starts in
                // Tactical instead, and the other two launches repeat this choice.
                var gameMode = SupervisorService.GameMode.Manager;
                if (campaignData.startInTacticalMode)
                {
                    gameMode = SupervisorService.GameMode.Tactical;
                }
                Service<SupervisorService>.GetInstance().jumpMatchInit(gameMode, GameType.Campaign, null, true, null, campaignData);
            }
            catch (Exception e)
            {
                // Logs both the message and the full exception, then fades back in, since the
                // fade-out left the screen covered and no scene change followed.
                Service<ConsoleController>.GetInstance().logException("Error initialising game state: \n" + e.Message, e);
                fader.fadeIn();
                return;
            }
        }

        public void launchPreludeCampaignGame()
        {
            fader.fadeOut(launchPreludeCampaignGameAfterFade);
        }
        public void launchPreludeCampaignGameAfterFade()
        {
            try
            {
                // Same flow as the story launch, but with the fixed prelude key.
                CampaignData campaignData = CampaignPackage.stockCampaigns["official/prelude"].campaignData;
                var gameMode = SupervisorService.GameMode.Manager;
                if (campaignData.startInTacticalMode)
                {
                    gameMode = SupervisorService.GameMode.Tactical;
                }
                Service<SupervisorService>.GetInstance().jumpMatchInit(gameMode, GameType.Campaign, null, true, null, campaignData);
            }
            catch (Exception e)
            {
                Service<ConsoleController>.GetInstance().logException("Error initialising game state: \n" + e.Message, e);

                // if the load fails we need to bail
                fader.fadeIn();
                return;
            }
        }

        public void launchCustomCampaignGame(string campaignPrefabName)
        {
            selectedCustomCampaign = campaignPrefabName;
            fader.fadeOut(launchCustomCampaignGameAfterFade);
        }
        public void launchCustomCampaignGameAfterFade()
        {
            try
            {
                // Resolves the name stored before the fade through getCampaign instead of a fixed
                // stockCampaigns key.
                CampaignData campaignData = CampaignPackage.getCampaign(selectedCustomCampaign).campaignData;
                SupervisorService.GameMode gameMode = SupervisorService.GameMode.Manager;
                if (campaignData.startInTacticalMode)
                {
                    gameMode = SupervisorService.GameMode.Tactical;
                }
                Service<SupervisorService>.GetInstance().jumpMatchInit(gameMode, GameType.Campaign, null, true, null, campaignData);
            }
            catch (Exception e)
            {
                Service<ConsoleController>.GetInstance().logException("Error initialising game state: \n" + e.Message, e);

                // if the load fails we need to bail
                fader.fadeIn();
                return;
            }
        }

        public void launchPerformanceTest()
        {
            fader.fadeOut(launchPerformanceTestAfterFade);
        }
        public void launchPerformanceTestAfterFade()
        {
            // Clears matchInitialised before loading the test scene directly, without going
            // through jumpMatchInit as the campaign launches do.
            Service<SupervisorService>.GetInstance().matchInitialised = false;
            SceneManager.LoadScene("Scenes/battleTest2");
        }

        public void launchCredits()
        {
            fader.fadeOut(launchCreditsAfterFade);
        }
        public void launchCreditsAfterFade()
        {
            // No exception handling here, unlike the campaign launches, so nothing fades back in
            // if the load fails.
            SceneManager.LoadScene("Scenes/credits");
        }

        public void quitGame()
        {
            fader.fadeOut(quitGameAfterFade);
        }
        public void quitGameAfterFade()
        {
            // Application.Quit does nothing in the Unity editor, so this only ends a built player.
            Application.Quit();
        }
    }
}
