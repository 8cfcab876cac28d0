/*
 * Sets up the title screen and handles its menu buttons. Awake boots the system service, shows the
 * version with a "-DEMO" suffix in demo mode, sets the OutOfGame mode, and starts a title-screen
 * match whose faction data initialises IFF. It also creates the input handler that Update polls
 * each frame and OnDestroy disposes. Start applies the saved volume to the audio mixer. The launch
 * button jumps into a campaign in Manager mode.
 */
using JALNERO.Core;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Inputs;
using JALNERO.Menu;
using JALNERO.Sys;
using JALNERO.UI;
using JALNERO.UI.SystemMenus;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Logic = System.Collections.Hashtable;
using UnityEngine.SceneManagement;
using JALNERO.Core.Campaign;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript;
using JALNERO.Core.Database;

namespace JALNERO.Menu
{
    public class TitleMenu : MonoBehaviour
    {
        public GameObject logo;
        public GameObject logoText;

        public GameObject optionsScreen;
        public OptionsController optionsController;

        public Text versionNumber;

        private GameInputs gameInputs;

        private void Awake()
        {
            // Boot must run first, because it creates the system options that Start reads.
            Service<SystemService>.GetInstance().boot();
            versionNumber.text = UnityEngine.Application.version + (Service<SystemService>.GetInstance().runAsDemo() ? "-DEMO" : "");
            Service<SupervisorService>.GetInstance().setGameMode(SupervisorService.GameMode.OutOfGame);
            // The match must exist before IFFManager.init, which reads the match's faction states.
            Service<SupervisorService>.GetInstance().matchInit(GameType.TitleScreen);
            IFFManager.init(Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection);
            gameInputs = new GameInputs();
            // The returned tracker is not kept.
            AchievementTracker.GetInstance();
        }

        void Start()
        {
            var service = Service<OptionsService>.GetInstance();
            service.systemOptions.updateVolumeMixer(service.getAudioMixer());
        }

        void OnDestroy()
        {
            // gameInputs stays null if Awake stopped before creating it.
            if (gameInputs != null)
                gameInputs.Dispose();
        }

        private void Update()
        {
            gameInputs.update(false, true);
        }

        public void launchGame()
        {
            Service<SupervisorService>.GetInstance().jumpMatchInit(SupervisorService.GameMode.Manager, GameType.Campaign);
        }

        public void quitGame()
        {
            UnityEngine.Application.Quit();
        }

        public void showMainMenu(bool animate = true)
        {
            logo.SetActive(true);
            logoText.SetActive(true);
        }

        public void showOptions()
        {
            // The logo is hidden while options are shown; showMainMenu turns it back on.
            logo.SetActive(false);
            logoText.SetActive(false);
            optionsScreen.SetActive(true);
        }

        public void applyOptions()
        {
        }

        public void cancelOptions()
        {
        }
    }
}
