/*
 * Runs the tactical battle scene from start-up to teardown. Awake fetches the supervisor and
 * builds helper objects. If no match exists yet, Awake starts one itself, using a mission data
 * holder, the title screen, the manager scene or a plain tactical game type. It then binds
 * services and supervisor event handlers. The map is built by runSetup, either directly from Awake
 * or later from OnSceneLoaded, as decided by abortInit. Update is the per-frame loop: once a
 * tactical system exists, it brings queued hyperspace ships in one check per frame and ticks the
 * UI, input, command points, AI, the mission and the orders director. Static flags for UI
 * visibility and photo mode are shared by every instance and applied in Update.
 */
using Assets.Scripts.DF.Core.Tactical;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Map;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.UI;
using JALNERO.UI.Tactical;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace JALNERO.Core.Tactical {

    //This class does the basic set-up for the map - it runs the Solar System Set Up.
    public class MapController : MonoBehaviour {

        #region Variables...


        /// <summary>
        /// Chooses which SupervisorService.GameMode Awake passes to jumpMatchInit when the
        /// supervisor has no match initialised yet.
        /// </summary>
        public GameType gameType;
        private SupervisorService supervisor;
        private Match match;

        /// <summary>
        /// Static list shared by every instance; getWormholeByDestination scans it in order.
        /// </summary>
        public static List<OperationsControl> wormholes = new List<OperationsControl>();

        /// <summary>
        /// Static, so its value outlives this component; toggleUI flips it and Update pushes it
        /// onto uiRoot.
        /// </summary>
        private static bool UiActive = true;
        /// <summary>
        /// Cleared by hideGameplayUI (cutscenes, photo mode) and set by showGameplayUI; Update
        /// combines it with photoModeActive to show or hide the active game controls.
        /// </summary>
        private static bool gameplayUiActive = true;

        /// <summary>
        /// Static; assigned and bound to the match state in Awake, then used by Update for ticking
        /// and by handleDeployRequest for spending.
        /// </summary>
        private static CommandPointService commandPointService;

        public GameObject uiRoot;
        public GameUIReferences gameplayUiReferences;
        public CameraPosition cameraScript;
        public BattleReportService battleReportService;

        public List<TacticalAI.TacticalAI> tacticalAi;

        public Mission currentMission;
        public LocalizedStringTable tacticalStringTable;

        /// <summary>
        /// Unscaled time at the end of Awake; the start notification in Update waits two real
        /// seconds past this, so a paused or slowed game does not delay it.
        /// </summary>
        private float tacticalStartTime = 0f;
        private bool startNotificationDone = false;

        public HighlighterController highlighterController;

        public SelectionGroupManager selectionGroupManager;

        private bool printStocks = false;
        
        private bool setupComplete = false;
        /// <summary>
        /// Set by runSetup when MapSetup returns state data; it stops the mission start captions
        /// from showing again on a reload.
        /// </summary>
        private bool wasSetupFromSavedGame = false;

        private bool abortInit = false;

        private MapSetup mapSetup;

        /// <summary>
        /// Set from the tutorial guided-mode event; while true, startPhotoMode returns without
        /// doing anything.
        /// </summary>
        private bool guidedModeEnabled = false;

        public MusicPlayer musicPlayer;

        public GameInputs gameInputs;

        public JALNERO.Core.Tactical.Director.OrdersDirector ordersDirector;

        /// <summary>
        /// Static; Awake loads it from the system options icon overlay setting.
        /// </summary>
        public static bool iconOverlayOn = true;

        #endregion

        private void Awake() {

            supervisor = Service<SupervisorService>.GetInstance();

            // The photo mode controller starts hidden and is given this controller before any use.
            gameplayUiReferences.photoModeController.gameObject.SetActive(false);
            gameplayUiReferences.photoModeController.init(this);

            musicPlayer = FindObjectOfType<MusicPlayer>();

            highlighterController = new HighlighterController();

            mapSetup = new MapSetup(this, supervisor);

            gameInputs = new GameInputs();

            ordersDirector = new JALNERO.Core.Tactical.Director.OrdersDirector();

            // Only when the supervisor has no initialised match does this scene start one itself.
            // Otherwise this block is skipped and Awake goes straight to binding services against
            // the existing supervisor.match.
            if (!supervisor.matchInitialised)
            {
                Service<JALNERO.Sys.SystemService>.GetInstance().boot();

                JALNERO.Editors.Unity.Mission.MissionDataHolder missionDataHolder = FindObjectOfType<JALNERO.Editors.Unity.Mission.MissionDataHolder>();

                if (missionDataHolder != null && missionDataHolder.runMission)
                {
                    // A mission data holder is only used when runMission is set, and runSetup is
                    // then called here directly rather than through OnSceneLoaded.
                    if (missionDataHolder.runMission)
                    {
                        // Looks up the campaign package named by the holder and passes its data to
                        // jumpMatchInit in Tactical mode.
                        JALNERO.Core.Data.CampaignData campaignData = JALNERO.Core.Data.CampaignPackage.getCampaign(missionDataHolder.campaignData).campaignData;

                        supervisor.jumpMatchInit(SupervisorService.GameMode.Tactical, this.gameType, null, false, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, campaignData);
                        // Must follow jumpMatchInit, because it reads supervisor.match.state and
                        // picks the star system whose ref name the holder gives.
                        supervisor.match.state.setTacticalSystem(supervisor.match.state.starMap.findByRefName(missionDataHolder.starSystemData));

                        battleReportService = Service<BattleReportService>.GetInstance();

                        runSetup();

                        this.abortInit = true;
                    }
                }
                else
                {
                    // Title screen: the match is started in OutOfGame mode with no campaign, and
                    // abortInit keeps the map from ever being built.
                    if (this.gameType == GameType.TitleScreen)
                    {
                        supervisor.jumpMatchInit(SupervisorService.GameMode.OutOfGame, this.gameType, null, false, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, null);

                        this.abortInit = true;

                    }
                    else if (this.gameType == GameType.Manager)
                    {
                        //Careful below.
                        //This is set to 'manager mode' which is left over from an earlier version of the game, but gets set properly inside ManagerMode.
                        //This will therefore change to strategic mode if e.g. a mission or tactical battle is run standalone, from the editor.
                        supervisor.jumpMatchInit(SupervisorService.GameMode.Manager, this.gameType, null, true, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, null);

                        this.abortInit = true;

                    }
                    else
                    {
                        // Any other game type starts a Tactical match without a campaign, and
                        // leaves abortInit false so OnSceneLoaded builds the map.
                        supervisor.jumpMatchInit(SupervisorService.GameMode.Tactical, this.gameType, null, false, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, null);

                        battleReportService = Service<BattleReportService>.GetInstance();
                    }
                }

            }

            // From here on every call reads supervisor.match, which must exist by now, either from
            // earlier flow or from one of the branches above.
            Service<JALNERO.UI.Tactical.ExclusiveTargetService>.GetInstance().init(supervisor.match.state);
            gameplayUiReferences.gameSpeedController.init(supervisor.match, this);

            MapController.iconOverlayOn = Service<JALNERO.Sys.OptionsService>.GetInstance().systemOptions.iconOverlay;

            // The selection group manager is created and set up before the ship list UI, because
            // the ship list is initialised with it.
            selectionGroupManager = new SelectionGroupManager(this);
            selectionGroupManager.setUpForMap();

            if (this.gameplayUiReferences != null)
            {
                this.gameplayUiReferences.shipListUI.init(this.selectionGroupManager);
            }

            // Cached for Update and the event handlers, which all read this.match.
            this.match = supervisor.match;

            this.battleReportService = Service<BattleReportService>.GetInstance();

            commandPointService = Service<CommandPointService>.GetInstance();
            // Binds the shared command point service to this match's state before Update starts
            // ticking it.
            commandPointService.init(match.state);

            gameplayUiActive = true;

			// Each subscription in this block is removed again in OnDestroy. A handler added here
			// needs its removal there too, or the supervisor's events keep a reference to the
			// destroyed controller.
			supervisor.events.DeployQueueAddRequest += handleDeployRequest;

            supervisor.events.SimpleCutsceneCommand += playSimpleCutscene;
            supervisor.events.CutsceneCommand += playCutscene;
            supervisor.events.CutsceneEnded += cutsceneEnded;
            supervisor.events.CutsceneSkip += cutsceneQuit;

            supervisor.events.TutorialSetGuidedMode += guidedModeChange;

            this.supervisor.events.PauseStateChange += this.handlePause;

            // Taken last in Awake, so the two-second start-notification delay counts from here.
            this.tacticalStartTime = Time.unscaledTime;

        }


        // Use this for initialization
        void Start() {
            // Spawns the starfield prefab at the main camera's pose, parents it to the camera and
            // moves it 100 units along the camera's local forward axis, so it follows every camera
            // move.
            GameObject starField = Instantiate(Resources.Load("Prefabs/MiscFX/Starfield"), Camera.main.transform.position, Camera.main.transform.rotation) as GameObject;
            starField.transform.parent = Camera.main.transform;
            starField.transform.Translate(new Vector3(0f, 0f, 100f));

            Service<JALNERO.Console.ConsoleController>.GetInstance().amVisible = false;

            // The move-order direction modifier input starts disabled.
            this.gameInputs.SetInputEnabled("MoveOrderDirectionModifier", false);
        }

        private void OnDestroy()
        {
            // Mirrors the subscriptions made in Awake, one removal per handler.
            supervisor.events.DeployQueueAddRequest -= handleDeployRequest;
            supervisor.events.SimpleCutsceneCommand -= playSimpleCutscene;
            supervisor.events.CutsceneCommand -= playCutscene;
            supervisor.events.CutsceneEnded -= cutsceneEnded;
            supervisor.events.CutsceneSkip -= cutsceneQuit;
            supervisor.events.TutorialSetGuidedMode -= guidedModeChange;

            supervisor.events.PauseStateChange -= handlePause;
            Service<JALNERO.UI.Tactical.ExclusiveTargetService>.GetInstance().deinit();
            // A mission still set when the scene is torn down is ended here.
            if (currentMission != null)
            {
                currentMission.endMission();
            }

            this.gameInputs.Dispose();
            this.ordersDirector.Dispose();

            for (int i = 0; i < this.tacticalAi.Count; i++)
            {
                this.tacticalAi[i].Dispose();
            }
        }




        /// <summary>
        /// Ties shortcut buttons to the pause state. While paused with orders disabled, every
        /// ConfigurableButton under the gameplay UI with a non-empty shortcut that is currently
        /// interactable is recorded and switched off. The capture only runs when the list is null
        /// or empty, so a repeated pause event does not overwrite the record with buttons that are
        /// already disabled.
        /// </summary>
        private void handlePause(object sender, JALNERO.Core.Events.Args.GameEventArgsBool e)
        {

            if (this.match.IsPaused() && !this.match.ordersEnabled())
            {
                if (this.buttonsDisabledDuringPause == null || this.buttonsDisabledDuringPause.Count == 0)
                {
                    this.buttonsDisabledDuringPause = this.gameplayUiReferences.gameObject.GetComponentsInChildren<JALNERO.UI.Buttons.ConfigurableButton>().Where(x => x.shortcut != "" && x.button.interactable).ToList();

                    for (int i = 0; i < this.buttonsDisabledDuringPause.Count; i++)
                    {
                        this.buttonsDisabledDuringPause[i].button.interactable = false;
                    }
                }
            }

            // This is the exact complement of the first condition, so each event either captures
            // or restores, never both. Only the recorded buttons are re-enabled, then the list is
            // emptied for the next pause.
            if (!this.match.IsPaused() || this.match.ordersEnabled())
            {
                if (this.buttonsDisabledDuringPause != null)
                {
                    for (int i = 0; i < this.buttonsDisabledDuringPause.Count; i++)
                    {
                        this.buttonsDisabledDuringPause[i].button.interactable = true;
                    }

                    this.buttonsDisabledDuringPause.Clear();
                }
            }
        }



        public void guidedModeChange(object sender, JALNERO.Core.Events.Args.GameEventArgsBool e)
        {
            this.guidedModeEnabled = e.setting;
        }

        /// <summary>
        /// Replaced every frame in Update from the stock manager's hyperspace ships.
        /// </summary>
        private System.Collections.Generic.IList<JALNERO.Core.GameState.Stock.ShipStock> shipsInHyperspace = new System.Collections.Generic.List<JALNERO.Core.GameState.Stock.ShipStock>();

        /// <summary>
        /// Rebuilt each frame from shipsInHyperspace, keeping only ships with jumpQueued set.
        /// </summary>
        private System.Collections.Generic.List<JALNERO.Core.GameState.Stock.ShipStock> queuedInHyperspace = new System.Collections.Generic.List<JALNERO.Core.GameState.Stock.ShipStock>();

        // Update is called once per frame
        void Update() {

            // LeanTween.update is called here, ahead of the tactical-system check, so it runs even
            // on frames that return early.
            LeanTween.update();

            //Only run the tactical map if we have a tactical system...
            if (this.match.state.getTacticalSystem() == null)
            {
                // Nothing below runs until the match has a tactical system.
                return;
            }

            //Do specific hyperspace stuffs...
            this.shipsInHyperspace = JALNERO.Core.GameState.Stock.ShipStock.getStock(JALNERO.Core.GameState.Stock.StockManager.hyperspaceShips); 

            // The deploy button highlighter gets the full hyperspace list, queued or not.
            this.gameplayUiReferences.deployButtonHighlighter.updateManual(this.shipsInHyperspace);

            this.queuedInHyperspace.Clear();

            for (int i = 0; i < this.shipsInHyperspace.Count; i++)
            {
                if (this.shipsInHyperspace[i].jumpQueued)
                {
                    this.queuedInHyperspace.Add(this.shipsInHyperspace[i]);
                }
            }

            // At most one queued ship is checked per frame, in round-robin order.
            // lastJumpInQueueItemCheck wraps to 0 once it reaches the count, which also covers the
            // list shrinking between frames. With 3 queued ships, the checked index goes 0, 1, 2,
            // and on the next frame 3 ≥ 3 resets it to 0. The index advances whether or not the
            // arrival was accepted.
            if (this.queuedInHyperspace.Count > 0)
            {
                if (this.lastJumpInQueueItemCheck >= this.queuedInHyperspace.Count)
                {
                    this.lastJumpInQueueItemCheck = 0;
                }

                // The ship enters the scene from hyperspace only if the wormhole traffic reached
                // through its arrivedFrom accepts the arrival. A refused ship is not added and is
                // checked again when the index comes round.
                if (this.queuedInHyperspace[this.lastJumpInQueueItemCheck].arrivedFrom.localWormholeOps.wormholeTraffic.registerArrival(this.queuedInHyperspace[this.lastJumpInQueueItemCheck]))
                {
                    this.queuedInHyperspace[this.lastJumpInQueueItemCheck].addToScene(JALNERO.Core.GameState.Stock.SceneAddMethod.FromHyperspace);

                    //Only warn if it wasn't created from queued abilities...
                    if (this.queuedInHyperspace[this.lastJumpInQueueItemCheck].spawnReason != JALNERO.Core.GameState.Stock.ShipStock.SpawnReason.Ability)
                    {
                        // The new-ship notification points at the wormhole the ship came through,
                        // with useCamera false.
                        Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireTacticalNotification(new JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationData
                        {
                            notificationType = JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationManager.TacticalNotificationType.NewShip,
                            notificationSubject = this.queuedInHyperspace[this.lastJumpInQueueItemCheck],
                            focusItem = this.queuedInHyperspace[this.lastJumpInQueueItemCheck].arrivedFrom.localWormhole,
                            useCamera = false
                        });
                    }
                }

                this.lastJumpInQueueItemCheck++;
            }


            GUICentral.update();
            IFFManager.update();

            if (this.match.ordersEnabled())
            {
                // Ship selection is only updated while orders are enabled.
                ShipSelection.update();
            }

            this.gameInputs.update(this.cameraScript.isCutscenePlaying(), this.match.ordersEnabled());

            // Command points are added only on frames where the ticker reports a tick.
            if (commandPointService.getTicker().tick(true))
            {
                commandPointService.addPointsFromTick();
            }
            
            // SetActive is only called when the desired state differs from the current one.
            if (this.uiRoot.activeSelf != UiActive) {
                this.uiRoot.SetActive(UiActive);
            }

            // The game controls are visible only when the gameplay UI flag is on and photo mode is
            // off.
            if (this.gameplayUiReferences.activeGameControls.activeSelf != ((gameplayUiActive) && (!photoModeActive)))
            {
                this.gameplayUiReferences.activeGameControls.SetActive((gameplayUiActive) && (!photoModeActive));
            }

            for (int i = 0; i < this.tacticalAi.Count; i++)
            {
                this.tacticalAi[i].update();
            }

            if (this.currentMission != null)
            {
                this.currentMission.update();
            }

            this.gameplayUiReferences.stationBuildListManager.doUpdate();
            this.gameplayUiReferences.stationModuleListManager.doUpdate();


            //Check our starting notification
            if (!this.startNotificationDone && (Time.unscaledTime > this.tacticalStartTime + 2f) && this.match.state.getTacticalSystem().mission != null)
            {
                this.startNotificationDone = true;

                if (this.currentMission != null)
                {
                    if (this.currentMission.missionData.showMissionStartCaption || this.currentMission.missionData.showMissionNameCaption || this.currentMission.missionData.showMissionDescriptionCaption)
                    {
                        //Only show these messages if we're starting fresh - don't repeat them if we're reloading...

                        if (!this.wasSetupFromSavedGame)
                        {
                            JALNERO.Core.Data.MissionData missionData = this.match.state.getTacticalSystem().mission.missionData;

                            // Reads the missionStart entry from the tactical string table, falling
                            // back to the literal text when the entry is missing.
                            StringTableEntry missionStartMessage = this.tacticalStringTable.GetTable().GetEntry("missionStart");
                            string missionStartMesasge = missionStartMessage != null ? missionStartMessage.LocalizedValue : "Mission start";

                            // Each of the three caption lines is passed as null when its show flag
                            // is off. Name and description are looked up through Localize.GetText
                            // with their translation keys, and the mission data's own text is
                            // given as the second argument.
                            this.gameplayUiReferences.notificationManager.add(
                                new JALNERO.UI.Tactical.Notifications.Notification(
                                    currentMission.missionData.showMissionStartCaption ? missionStartMesasge : null,
                                    currentMission.missionData.showMissionNameCaption ? JALNERO.Core.Database.Localization.Localize.GetText(missionData.getTranslationKey("displayName"), missionData.displayName) : null,
                                    currentMission.missionData.showMissionDescriptionCaption ? JALNERO.Core.Database.Localization.Localize.GetText(missionData.getTranslationKey("description"), missionData.description) : null

                                    )
                            );

                        }                        
                    }
                }
            }

            // The delayed spawner is updated before the tactical scene service itself.
            Service<TacticalSceneService>.GetInstance().delayedSpawner.update();
            Service<TacticalSceneService>.GetInstance().update();

            this.gameplayUiReferences.missionTimerManager.ManualUpdate();


            //Director code belongs on a simple class, for now...

            //Check for ordergiver spawning
            this.ordersDirector.Update();
        }

        /// <summary>
        /// Builds the map and its UI: it sets the static GameManager references, initialises the
        /// mission timer manager and then has MapSetup build the level. The mission message and
        /// details UIs are initialised after levelSetUp and receive currentMission as it stands at
        /// that point. The station panel and list managers get the match, its tactical system and
        /// the returned state data.
        /// </summary>
        public void runSetup() {

            GameManager.mainCamera = GameObject.Find("Main Camera");
            GameManager.gameUIPanel = this.gameplayUiReferences.gameObject;
            GameManager.shipUIManager = this.gameplayUiReferences.shipUiManager;

            this.gameplayUiReferences.missionTimerManager.init();

            JALNERO.Core.Data.GameState.StateData stateData = mapSetup.levelSetUp();

            this.gameplayUiReferences.missionMessageManager.init(this.currentMission);
            this.gameplayUiReferences.missionDetailsUi.init(this.currentMission);

            this.gameplayUiReferences.stationPanel.init(this.supervisor.match, this.supervisor.match.state.getTacticalSystem(), stateData);
            this.gameplayUiReferences.stationBuildListManager.init(this.supervisor.match, this.supervisor.match.state.getTacticalSystem(), stateData);
            this.gameplayUiReferences.stationModuleListManager.init(this.supervisor.match, this.supervisor.match.state.getTacticalSystem(), stateData);

            // Non-null state data restores the selection groups and the active mission messages,
            // and marks the setup as loaded, which suppresses the start captions in Update.
            if (stateData != null)
            {
                ShipSelection.importSelectionGroups(stateData.tacticalStateData.selectionGroupStateData);
                this.gameplayUiReferences.missionMessageManager.importStateData(stateData.tacticalStateData.missionStateData.activeMissionMessages);
                this.wasSetupFromSavedGame = true;
            }

            //Enable all mission timers that are active already - prevents us missing activated timers that are created BEFORE this manager is created.
            if (this.currentMission != null)
            {
                foreach (KeyValuePair<string, MissionTimer> timer in this.currentMission.missionTimers)
                {
                    if (timer.Value.active)
                    {
                        // add is called with a null sender, in the same form as an event handler
                        // call.
                        this.gameplayUiReferences.missionTimerManager.add(null, new JALNERO.Core.Events.Args.MissionTimerArgs { missionTimer = timer.Value });
                    }
                }
            }
        }

        /// <summary>
        /// Static, so any code can toggle the whole UI; Update applies the change on the next
        /// frame.
        /// </summary>
        public static void toggleUI()
        {
            UiActive = !UiActive;
        }

        public static void showGameplayUI()
        {
            gameplayUiActive = true;
        }

        public static void hideGameplayUI()
        {
            gameplayUiActive = false;
        }

        /// <summary>
        /// Static flag read by IsPhotoModeActive and by Update when deciding whether to show the
        /// game controls.
        /// </summary>
        private static bool photoModeActive = false;
        /// <summary>
        /// Refused while guided mode is on. Whether the match was already globally paused is passed
        /// to the photo mode controller before the pause is forced on, so endPhotoMode can tell
        /// whether to lift it again.
        /// </summary>
        public void startPhotoMode()
        {
            if (this.guidedModeEnabled)
            {
                return;
            }

            photoModeActive = true;
            Match match = Service<SupervisorService>.GetInstance().match;
            this.gameplayUiReferences.photoModeController.activate(match.IsPausedFromGlobal());
            match.SetPausedFromGlobal(true);
            hideGameplayUI();
        }

        /// <summary>
        /// Unpauses only when photo mode was not entered during a pause; otherwise it fires an
        /// interrupt key press instead. Either way, the gameplay UI is shown again.
        /// </summary>
        public void endPhotoMode()
        {
            photoModeActive = false;
            Match match = Service<SupervisorService>.GetInstance().match;
            this.gameplayUiReferences.photoModeController.deactivate();

            if (!this.gameplayUiReferences.photoModeController.activatedDuringPause)
            {
                match.SetPausedFromGlobal(false);
            }
            else
            {
                Service<SupervisorService>.GetInstance().events.FireInterruptKeyPress();
            }

            showGameplayUI();
        }

        public static bool IsPhotoModeActive()
        {
            return photoModeActive;
        }

        /// <summary>
        /// Linear scan returning the first wormhole whose jumpsTo is the given system, compared by
        /// reference, or null if none matches.
        /// </summary>
        public static OperationsControl getWormholeByDestination(JALNERO.Core.Starmap.StarSystem s)
        {
            for (int i = 0; i < wormholes.Count; i++)
            {
                if (wormholes[i].jumpsTo == s)
                {
                    return wormholes[i];
                }
            }

            return null;
        }

		/// <summary>
		/// Round-robin cursor for the hyperspace queue in Update; it persists across frames so each
		/// queued ship gets its turn.
		/// </summary>
		private int lastJumpInQueueItemCheck = 0;

        /// <summary>
        /// Held in a field so the filter lambda below can compare each ship's data against it.
        /// </summary>
        private JALNERO.Core.Data.Ship.ShipData deployCheckShipData;


        /// <summary>
        /// Marks the requested ship as jump-queued, so Update's hyperspace queue picks it up. It
        /// charges its faction the ship's command point cost by adding the negation (a cost of 5
        /// adds -5), then fires the post-deploy event.
        /// </summary>
        private void handleDeployRequest(object sender, JALNERO.Core.Events.Args.GameEventArgsShipStock args)
        {
            this.deployCheckShipData = args.source.getGameData<JALNERO.Core.Data.Ship.ShipData>();

            System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where<JALNERO.Core.GameState.Stock.ShipStock>(this.match.state.getTacticalSystem().GetAllShips(args.source.getFaction(), true), (x) => x.getGameData<JALNERO.Core.Data.Ship.ShipData>() == this.deployCheckShipData));

            args.source.jumpQueued = true;

            commandPointService.addPoints(args.source.getFaction(), 0 - args.source.getGameData<JALNERO.Core.Data.Ship.ShipData>().commandPointCost);

            supervisor.events.FireDeployQueueAddPost(args.source);
        }



        /// <summary>
        /// Plays the cutscene as given, hides the gameplay controls and resets the game speed.
        /// </summary>
        private void playSimpleCutscene(object sender, JALNERO.Core.Events.Args.CutsceneArgs args)
        {
            this.cameraScript.playCutscene(args);
            MapController.hideGameplayUI();

            this.match.resetGameSpeed();
        }

        /// <summary>
        /// Same as playSimpleCutscene, except the args are first detached from any parent and
        /// parentForWholeScene is turned off.
        /// </summary>
        private void playCutscene(object sender, JALNERO.Core.Events.Args.CutsceneArgs args)
        {
            args.parent = null;
            args.parentForWholeScene = false;

            this.cameraScript.playCutscene(args);
            MapController.hideGameplayUI();

            this.match.resetGameSpeed();
        }

        /// <summary>
        /// The gameplay UI comes back only when there is no mission or the mission is still
        /// incomplete, so a cutscene at a mission's end leaves the controls hidden. The mission is
        /// told about the ending afterwards.
        /// </summary>
        private void cutsceneEnded(object sender, JALNERO.Core.Events.Args.CutsceneArgs args)
        {

            if (this.currentMission == null || this.currentMission.missionState == DFScript.ConditionCompletionState.Incomplete)
            {
                MapController.showGameplayUI();
            }
            
            if (this.currentMission != null)
            {
                this.currentMission.cutsceneEnded(args);
            }
        }


        private void cutsceneQuit(object sender, JALNERO.Core.Events.Args.GameEventArgs args)
        {
            // A skip request exits the current cutscene, passing true to exitCutscene.
            this.cameraScript.exitCutscene(true);
        }


        void OnEnable()
        {
            // Paired with OnDisable, so OnSceneLoaded only fires while this component is enabled.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnDisable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // This function will be called as soon as the scene is loaded
        void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // abortInit is set in Awake for title screen and manager scenes, so they never build
            // the map, and after a direct mission setup, so the map is not built twice.
            if (!this.abortInit)
            {
                this.runSetup();
            }
        }

        /// <summary>
        /// Null until the first capture in handlePause; afterwards it holds the buttons to restore,
        /// or is empty.
        /// </summary>
        private List<JALNERO.UI.Buttons.ConfigurableButton> buttonsDisabledDuringPause;

        public bool isSetupComplete()
        {
            return this.setupComplete;
        }

        /// <summary>
        /// TacticalReady is fired on every call, including when the flag is set to false.
        /// </summary>
        public void setSetupComplete(bool newValue)
        {
            this.setupComplete = newValue;
            Service<SupervisorService>.GetInstance().events.FireTacticalReady();
        }

    }
}
