/*
 * Sets up and runs the campaign manager scene. Awake makes sure a match exists and caches its
 * state. It takes the supervisor's start payload when that payload is exactly a ManagerPayload and
 * runs managerSetUp. If the payload carries a battle report, Awake then applies the result to the
 * starmap and opens the report modal. Start fires the supervisor's manager load callback and the
 * post-mission report event. While enabled, the component routes turn, loadout and guided-mode
 * events to its handlers, and each frame it updates every fleet, the inputs and the notification
 * controller, whose references managerSetUp must have assigned first.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;
using JALNERO.Console;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Ship;
using JALNERO.Sys;
using JALNERO.UI;
using JALNERO.UI.CampaignManager;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.Tactical.CampaignMessages;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GBInput;
using JALNERO.Core.Database;

namespace JALNERO.Core.Campaign
{
    /// <summary>
    /// The main controller for the campaign. Campaign only entry point for now.
    /// </summary>
    public class ManagerController : MonoBehaviour
    {
        /// <summary>
        /// Serialized scene references; managerSetUp calls init on starmap, objectives and
        /// campaignMessageManager, so these must be set before Awake runs.
        /// </summary>
        public StarmapUI starmap;
        public LoadoutSelectorController loadoutSelectorController;
        public ModalManager modalManager;
        public ObjectiveDetailsUI objectives;
        public CampaignMessageManager campaignMessageManager;
        
        NotificationController notificationController;
        ManagerPayload payloadStart;
        State state;
        GameInputs gameInputs;
        /// <summary>
        /// Holds the last value sent by TutorialSetGuidedMode; starts false, so starmap shortcuts
        /// count as enabled until an event says otherwise.
        /// </summary>
        bool guidedModeEnabled = false;

        void Awake()
        {
            if (!Service<SupervisorService>.GetInstance().matchInitialised)
            {
                // If the match is not initialised, start it up as Manager.
                Service<SystemService>.GetInstance().boot();
                // Booting here lets the scene start even when no match was set up beforehand; the
                // match is created in Manager mode as a Campaign game, and reading match.state
                // below depends on it.
                Service<SupervisorService>.GetInstance().jumpMatchInit(SupervisorService.GameMode.Manager, GameType.Campaign);
            }

            OptionsService optionsService = Service<OptionsService>.GetInstance();
            // Applies the stored volume options to the audio mixer; Start repeats the same call.
            optionsService.systemOptions.updateVolumeMixer(optionsService.getAudioMixer());

            state = Service<SupervisorService>.GetInstance().match.state;

            Debug.Log("Manager awake");
            Debug.Log(Service<SupervisorService>.GetInstance().getStartPayload());
            // The type test is exact, so a payload of any other type, including a subclass of
            // ManagerPayload, leaves payloadStart null and the starmap opens at the match's
            // initial system.
            if ((Service<SupervisorService>.GetInstance().getStartPayload() != null) && (Service<SupervisorService>.GetInstance().getStartPayload().GetType() == typeof(ManagerPayload)))
            {
                payloadStart = (ManagerPayload)Service<SupervisorService>.GetInstance().getStartPayload();
            }

            // managerSetUp reads payloadStart.loadedState to restore campaign messages, so the
            // payload must be captured before this call.
            managerSetUp();

            if (payloadStart != null)
            {

                // if a start payload was set then act upon it
                Service<SupervisorService>.GetInstance().clearStartPayload();

                // handling battle reports / faction stuff
                if (payloadStart.battleReport != null)
                {
                    // The result is not kept: the Notification constructor fires the
                    // new-notification event and registers itself with the state's notification
                    // controller.
                    new Notification(
                        state.factionStates.localPlayerFaction,
                        payloadStart.battleReport.location,
                        NotificationController.NotificationType.BattleReport,
                        state,
                        payloadStart.battleReport
                    );

                    // cleanUp erases temporary ships and ordnance, retreats or destroys losing
                    // fleets and settles station ownership; fleet icons are refreshed afterwards
                    // and the view opens on the battle system.
                    PostBattleController pbc = new PostBattleController();
                    pbc.cleanUp(payloadStart.battleReport);
                    starmap.updateFleetIcons(null, null);
                    starmap.setInitialPosition(payloadStart.battleReport.location);
                    modalManager.activateModal(ModalManager.ModalTypes.BattleReport, payloadStart.battleReport);
                }
            }
            else
            {
                // Reached only when there is no ManagerPayload; a ManagerPayload without a battle
                // report does not call setInitialPosition at all.
                starmap.setInitialPosition(Service<SupervisorService>.GetInstance().match.initialSystem);
            }

            Service<ConsoleController>.GetInstance().amVisible = false;

            // Runs after any post-battle cleanup above, so the cache reflects the state left by
            // it.
            state.factionStates.updateLocationEffectsCache();
        }

        void OnDestroy()
        {
            // gameInputs is created at the end of managerSetUp; Dispose releases it when this
            // object is destroyed.
            gameInputs.Dispose();
        }

        void Start()
        {
            // payloadStart still holds the payload here even though the supervisor's copy was
            // cleared in Awake, so the report event can be fired now that Awake has run on the
            // scene's objects.
            Service<SupervisorService>.GetInstance().doManagerCallbackOnLoad();
            if (payloadStart != null)
            {
                if (payloadStart.battleReport != null)
                {
                    Service<SupervisorService>.GetInstance().events.FirePostMissionReportAvailable(payloadStart.battleReport);
                }
            }
            OptionsService optionsService = Service<OptionsService>.GetInstance();
            optionsService.systemOptions.updateVolumeMixer(optionsService.getAudioMixer());
        }

        /// <summary>
        /// On manager scene load, register for required events.
        /// </summary> 
		void OnEnable()
        {
            // Each subscription here is removed in OnDisable, so a disabled manager stops reacting
            // to turns, loadout requests and guided-mode changes.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Service<SupervisorService>.GetInstance().events.LaunchLoadoutScreen += goToOutfitting;
            Service<SupervisorService>.GetInstance().events.Turn += turnStartHandler;
            Service<SupervisorService>.GetInstance().events.TurnComplete += turnEndHandler;
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode += guidedModeChange;
        }

        /// <summary>
        /// On manager scene close, unsubscribe from all events.
        /// </summary>
		void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Service<SupervisorService>.GetInstance().events.LaunchLoadoutScreen -= goToOutfitting;
            Service<SupervisorService>.GetInstance().events.Turn -= turnStartHandler;
            Service<SupervisorService>.GetInstance().events.TurnComplete -= turnEndHandler;
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode -= guidedModeChange;

            // Disabling the manager also cancels any tutorial that is running.
            state.campaign.cancelActiveTutorial();
        }

        void guidedModeChange(System.Object sender, GameEventArgsBool e)
        {
            guidedModeEnabled = e.setting;
            // Guided mode turns the StarmapShortcuts input category off; leaving guided mode turns
            // it back on.
            GBInputManager.setCategorySetEnabled("StarmapShortcuts", !guidedModeEnabled);
        }

        public bool InGuidedMode()
        {
            return guidedModeEnabled;
        }

        /// <summary>
        /// This is required as cinemachine continues to move the camera even after turn end undoes its collider
        /// </summary>
        /// <param name="sender">Event sender, Prob GameEventManager</param>
        /// <param name="e">Event Args</param>
        void turnStartHandler(System.Object sender, GameEventArgs e){
            GameInputs.setCampaignMouseMode(MouseModes.Busy);
            
        }

        void turnEndHandler(System.Object sender, GameEventArgs e){
            // Pairs with turnStartHandler: the mouse stays Busy from the Turn event until
            // TurnComplete fires.
            GameInputs.setCampaignMouseMode(MouseModes.Ready);
        }

        /// <summary>
        /// Send the player to the outfitting screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void goToOutfitting(System.Object sender, GameEventManagerTabSwitchArgs e)
        {
            // The system carried in the event arguments is handed to the loadout selector.
            loadoutSelectorController.selectStarSystem(e.location);
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
        }

        public void turnButtonHandler()
        {
            // Raises the Turn event; subscribers include turnStartHandler here, which marks the
            // mouse Busy, and StateController, which starts its turn-processing coroutine.
            Service<SupervisorService>.GetInstance().events.FireTurn();
        }

        /// <summary>
        /// Sets up the manager on battle return.
        /// </summary>
        private void managerSetUp()
        {
            // Steps run in this order: stock map, starmap UI in Campaign mode, ship selection,
            // objectives and campaign messages; the message manager is initialised before saved
            // messages are imported into it below.
            StockManager.mapInit(Service<SupervisorService>.GetInstance().match.state.starMap.starSystems);

            starmap.init(Service<SupervisorService>.GetInstance().match.state, StarmapUI.Mode.Campaign);

            ShipSelection.init();

            Match match = Service<SupervisorService>.GetInstance().match;

            objectives.init(Service<SupervisorService>.GetInstance().match.state.campaign);
            campaignMessageManager.init(Service<SupervisorService>.GetInstance().match.state.campaign);

            notificationController = Service<SupervisorService>.GetInstance().match.state.notificationController;
            // Only a payload from a loaded save has loadedState; a failure while importing its
            // messages is caught so set-up still finishes, and the error is shown in the console,
            // which is made visible.
            if(payloadStart!=null && payloadStart.loadedState!=null)
            {
                try{
                campaignMessageManager.importStateData(payloadStart.loadedState.managerStateData.activeCampaignMessages);
                }
                catch(Exception e){
                    Service<ConsoleController>.GetInstance().setVisible(true);
                    Service<ConsoleController>.GetInstance().appendLogLine("Error restoring saved game:",true);
                    // Uses the inner exception's stack trace when there is one, otherwise the
                    // exception's own.
                    Service<ConsoleController>.GetInstance().logException(e.Message+"\n"+(e.InnerException ?? e).StackTrace,e.InnerException ?? e);
                    Service<ConsoleController>.GetInstance().appendLogLine("Dust Fleet may now be unstable, please return to the main menu.",true);
                }
            }

            // Update and OnDestroy both use this instance.
            gameInputs = new GameInputs();
        }

        void Update()
        {
            // Each frame, fleets update before inputs and notifications.
            updateFleets();
            gameInputs.update();
            notificationController.update();
        }

        /// <summary>
        /// Makes sure all star fleets are up to date.
        /// </summary>
        public void updateFleets()
        {
            StarMap sm = Service<SupervisorService>.GetInstance().match.state.starMap;            
            // Walks every fleet in every star system each frame, calling its Update.
            for (int i = 0; i < sm.starSystems.Count; i++)
            {
                for (int i2 = 0; i2 < sm.starSystems[i].fleets.Count; i2++)
                {
                    sm.starSystems[i].fleets[i2].Update();
                }
            }
        }

        public void skirmishStart()
        {
        }
    }
}
