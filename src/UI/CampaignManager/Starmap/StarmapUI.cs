/*
 * Builds and drives the interactive starmap view. init rebuilds one Hub per star system of the
 * state's StarMap, sizes the scrollable content from the map size, margin and zoom scale, and
 * picks its behavior from the Mode. Supervisor events for fleets leaving, arriving or disbanding,
 * refits, hub changes and turns lead to sensor-coverage recomputation, hub visibility and
 * fleet-icon refreshes, exploration updates and network recomputation. Fleets between departure
 * and arrival are tracked in fleetsInTransit, which holds back per-faction visibility sweeps and
 * the per-frame network retry. Each frame Update applies background parallax, runs tweens, saves
 * the view offset into game state and edge-scrolls, while the pointer handlers zoom, deselect or
 * add systems in the starmap editor. firstSetup must run before any layout method, because it
 * caches the RectTransforms they read.
 */
using System.Collections.Generic;
using Glide;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.Core.Data;
using System;
using JALNERO.Sys;
using JALNERO.Core;
using ExploredAreaController = JALNERO.Core.CampaignManager.UI.Starmap.Exploration.ExploredAreaController;
using EditorInfoManager = JALNERO.UI.CampaignManager.Starmap.EditorInfo.EditorInfoManager;
using Hub = JALNERO.UI.CampaignManager.Starmap.Hubs.Hub;
using Faction = JALNERO.Core.Data.Faction;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Events;
using LocationShipyard = JALNERO.Core.GameState.Stock.Shipyards.LocationShipyard;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.UI.CampaignManager.Starmap.Fleets;
using JALNERO.UI.Common.Starmap;
using JALNERO.UI.CampaignManager.Starmap.Network;
using JALNERO.UI.CampaignManager.Starmap.Hubs;

namespace JALNERO.UI.CampaignManager.Starmap
{
    /// <summary>
    /// Manages starmap UI elements
    /// </summary>
    public class StarmapUI : MonoBehaviour, IScrollHandler, IPointerClickHandler, IPointerDownHandler
    {
        /// <summary>
        /// Zoom multiplier from model coordinates to UI pixels; OnScroll changes it and only
        /// accepts values above zero.
        /// </summary>
        private float scale = 1.2f;
        //Margin in pixels used when translating from model coordinates to UI coordinates, and in calculating sizeDelta of the starmap
        private Vector2 displayMargin = Vector3.zero;

        public ExploredAreaController exploredAreaController;

        /// <summary>
        /// Edge-scroll speed in UI pixels per second, multiplied by unscaled frame time in Update.
        /// </summary>
        public float starmapScrollRate = 1000;
        public float starmapScrollRateFastMultiplier = 4;

        /// <summary>
        /// One Hub per star system, filled by placeHubs and emptied by cleanUp; findHub searches it
        /// linearly.
        /// </summary>
        public List<Hub> hubs = new List<Hub>();

        /// <summary>
        /// Fleets that have left a system and have not yet arrived or been disbanded; gates
        /// visibility sweeps and deferred network updates.
        /// </summary>
        private List<StarFleet> fleetsInTransit = new List<StarFleet>();

        public StarMap starMapObject;

        private State state;
        public Links links;
        public RouteLines routeLines;

        public GameObject starmap;
        public GameObject starmapView;
        public GameObject hubsContainer;
        public GameObject linksContainer;
        public GameObject routeLinesContainer;
        public RectTransform rallyPointLinesContainer;
        public GameObject background;

        /// <summary>
        /// Background sprite found in the scene on the first init, restored whenever a campaign has
        /// no starmap image.
        /// </summary>
        private Sprite initialBgImage;

        public GameObject hubTemplate;
        public GameObject selectedHubIcon;

        public EditorInfoManager editorInfoManager;
        public ScrollRect scrollRect;
        private RectTransform starmapRT;
        private RectTransform backgroundRT;
        private RectTransform starmapViewRT;

        /// <summary>
        /// Hub currently marked by selectedHubIcon, or null when nothing is selected.
        /// </summary>
        private Hub highlightedHub;

        /// <summary>
        /// Runs the animated scrolls started by scrollBy and scrollTo.
        /// </summary>
        private Tweener tweener;

        public Image fleetIconTemplate;
        public Image fleetIconHyperspaceTemplate;
        public Image stationTemplate;
        public Image stationWithSensorsTemplate;
        public FleetIconHyperspaceTransit fleetIconHyperspaceTransitTemplate;

        public GameObject noStarmapLoadedLabel;
        
        //Used to track if the UI element setup process has been completed
        private bool firstSetupComplete = false;

        /// <summary>
        /// Campaign enables exploration and network updates, CampaignEditor shows editor info,
        /// StarmapEditor lets a shift-click add systems; links are maskable in every mode except
        /// Campaign.
        /// </summary>
        public enum Mode { Campaign, StarmapEditor, LocationSelector, CampaignEditor, EditorDisplay }

        private Mode mode;

        private bool eventsRegistered = false;
        /// <summary>
        /// System to centre on, consumed and cleared by the next Update, after init has placed the
        /// hubs.
        /// </summary>
        private StarSystem initialPosition = null;

        public NetworkStatusIcon networkStatusIconTemplate;
        public NetworkStarmapUIController networkStarmapUIController;

        /// <summary>
        /// Per-view switch; edge scrolling also needs the starmapEdgeScroll system option to be on.
        /// </summary>
        public bool edgeScroll;

        [Header("External references")]
        //Used to open faction state and orbital assets menus
        public ModalManager modalManager;

        public GameObject hubDataContainer;
        /// <summary>
        /// Looked up from hubDataContainer in init; receives PrimaryAction(null) when a left click
        /// deselects.
        /// </summary>
        public IHubDataDisplayer hubDataManager;

        public StrategicUIAudio strategicUIAudio;

        public float getScale()
        {
            return scale;
        }

        /// <summary>
        /// Returns the margin multiplied by the current zoom; displayMargin itself is added to
        /// model coordinates before scaling.
        /// </summary>
        public Vector2 getDisplayMargin()
        {
            return displayMargin * scale;
        }

        public void setInitialPosition(StarSystem location)
        {
            initialPosition = location;
        }

        /// <summary>
        /// Set by OnPointerDown when the press lands on a scroll rect that is still moving, so the
        /// following click only stops the drift; OnPointerClick resets it.
        /// </summary>
        bool lastClickUsedByScrollRect = false;

        /// <summary>
        /// With no faction, reports whether any fleet at all is in transit; otherwise only whether
        /// one of that faction's fleets is.
        /// </summary>
        public bool hasFleetInTransit(Faction f = null)
        {
            if (f == null)
            {
                return fleetsInTransit.Count > 0;
            }

            for (int i = 0; i < fleetsInTransit.Count; i++)
            {
                if (fleetsInTransit[i].GetFaction() == f)
                {
                    return true;
                }
            }

            return false;
        }

        #region top level setup
        /// <summary>
        /// Sets up the starmap, primarily run when the window becomes active
        /// </summary>
        /// <param name="state"></param>
        /// <param name="setMode"></param>
        public void init(State state, Mode setMode = Mode.Campaign)
        {
            this.state = state;

            // Must come before the layout below, which reads the RectTransforms that firstSetup
            // caches; it does work only on its first call.
            firstSetup();

            Image currentBgImage = background.GetComponent<Image>();

            if (initialBgImage == null) //if the image hasn't been saved, save it
            {
                initialBgImage = currentBgImage.sprite;
            }

            // The campaign image wins; if it is null the saved scene sprite comes back, and if the
            // sprite already matches nothing changes.
            var campaignBackground = state.campaignPackage.getStarmapImage();

            if (campaignBackground != null && currentBgImage.sprite != campaignBackground) //if the campaign has a different image than the initial starmap image, set it
            {
                background.GetComponent<Image>().sprite = campaignBackground;
            }
            else if (initialBgImage != null && campaignBackground == null) //if the campaign has no image, and the initial starmap image is available, set it
            {
                background.GetComponent<Image>().sprite = initialBgImage;
            }

            // Half the viewport on each side, so even systems at the map's edge can be scrolled to
            // the view centre; it must be set before routeLines and updateScale use it.
            displayMargin = new Vector2(starmapViewRT.rect.width / 2f, starmapViewRT.rect.height / 2f);

            // Destroys the hubs from any previous init before placeHubs creates new ones, so hubs
            // are not duplicated.
            cleanUp();

            // Links is created once and reused; cleanUp only clears it.
            if (links == null)
            {
                links = new Links(linksContainer);
            }

            // Rebuilt on every init because it takes the scale and scaled margin current at this
            // moment.
            routeLines = new RouteLines(
                routeLinesContainer,
                scale,
                getDisplayMargin()
            );

            starMapObject = state.starMap;

            networkStarmapUIController = new NetworkStarmapUIController(this);

            // Mode must be set before placeHubs, which passes it to each Hub.init.
            mode = setMode;
            links.setAsMaskable = (mode != Mode.Campaign);

            placeHubs();

            // Visibility is judged for the local player as soon as the hubs exist, then
            // updateScale gives them their positions.
            updateVisiblityUI(state.factionStates.localPlayerFaction);

            updateScale();

            selectedHubIcon.SetActive(false);
            // The placeholder label shown by firstSetup is hidden now that a starmap is displayed.
            noStarmapLoadedLabel.SetActive(false);
            hubTemplate.SetActive(false);

            // The editor info panel is shown only in CampaignEditor mode and hidden in every other
            // mode.
            if (mode == Mode.CampaignEditor)
            {
                editorInfoManager.gameObject.SetActive(true);
                editorInfoManager.init(null, this);
            }
            else
            {
                editorInfoManager.gameObject.SetActive(false);
            }

            if (!eventsRegistered)
            {
                registerEvents();
            }

            // The saved view offset is restored only when both coordinates are nonzero; Update
            // writes them back every frame.
            if (state.miscGameStateData.mapViewX != 0 && state.miscGameStateData.mapViewY != 0)
            {
                starmapRT.localPosition = new Vector3(state.miscGameStateData.mapViewX, state.miscGameStateData.mapViewY);
            }

            // The exploration overlay runs only in Campaign mode; all other modes deinit it.
            if (mode == Mode.Campaign)
            {
                exploredAreaController.init(state, this, starMapObject);
                exploredAreaController.updateExploration();
            }
            else
            {
                exploredAreaController.deinit();
            }

            if (hubDataContainer != null)
            {
                hubDataManager = hubDataContainer.GetComponent<IHubDataDisplayer>();
            }

            // In Campaign mode networks are recomputed at once through RequestNetworkUpdate.
            if (mode == Mode.Campaign)
            {
                RequestNetworkUpdate();
            }

            Debug.Log("Starmap init");
        }

        public Mode getMode()
        {
            return mode;
        }

        /// <summary>
        /// Tears down every Hub, calling its own cleanUp before destroying its GameObject. The loop
        /// runs over a copy, so it is unaffected if hubs changes meanwhile; afterwards the list is
        /// cleared and the link lines are removed.
        /// </summary>
        public void cleanUp()
        {
            List<Hub> cleanUpList = new List<Hub>(hubs);

            for (int i = 0; i < cleanUpList.Count; i++)
            {
                cleanUpList[i].cleanUp();
                Destroy(cleanUpList[i].gameObject);
            }

            hubs.Clear();

            if (links != null)
            {
                links.clear();
            }
        }

        /// <summary>
        /// Caches the RectTransforms and the tweener once per component; both Awake and init call
        /// it. The templates start hidden and the no-starmap label shows until init hides it.
        /// </summary>
        public void firstSetup()
        {
            if (!firstSetupComplete)
            {
                backgroundRT = (RectTransform)background.transform;
                starmapRT = (RectTransform)starmap.transform;
                starmapViewRT = (RectTransform)starmapView.transform;

                tweener = new Tweener();


                firstSetupComplete = true;

                networkStatusIconTemplate.gameObject.SetActive(false);
                selectedHubIcon.SetActive(false);
                noStarmapLoadedLabel.SetActive(true);
            }
        }

        //Register events for the starmap, called when the window becomes active
        //Unregistered when the window is set to inactive
        private void registerEvents()
        {
            // Every handler subscribed here has a matching removal in deregisterEvents;
            // eventsRegistered keeps Awake and init from subscribing twice.
            Service<SupervisorService>.GetInstance().events.StarmapArrive += processFleetArrive;
            Service<SupervisorService>.GetInstance().events.StationPortFitting += handlePortChange;
            Service<SupervisorService>.GetInstance().events.StarmapNewShip += hubVisiblityUpdateFromEquipmentChange;
            Service<SupervisorService>.GetInstance().events.StarmapLeave += processFleetLeave;
            Service<SupervisorService>.GetInstance().events.StarmapChange += updateFleetIconsGeneric;
            Service<SupervisorService>.GetInstance().events.StarFleetDisbanded += handleStarFleetDisbanded;
            
            Service<SupervisorService>.GetInstance().events.Turn += handleTurnProcessingStart;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StarmapHubChange += starmapHubChangeEventHandler;

            Service<SupervisorService>.GetInstance().events.ScriptControllerDataChange += editorDataChangeHandler;

            eventsRegistered = true;
        }

        private void deregisterEvents()
        {
            // Must mirror registerEvents, or the supervisor's events keep delegates that point at
            // this component after it is destroyed.
            Service<SupervisorService>.GetInstance().events.StarmapArrive -= processFleetArrive;
            Service<SupervisorService>.GetInstance().events.StationPortFitting -= handlePortChange;
            Service<SupervisorService>.GetInstance().events.StarmapNewShip -= hubVisiblityUpdateFromEquipmentChange;
            Service<SupervisorService>.GetInstance().events.StarmapLeave -= processFleetLeave;
            Service<SupervisorService>.GetInstance().events.StarmapChange -= updateFleetIconsGeneric;
            Service<SupervisorService>.GetInstance().events.StarFleetDisbanded -= handleStarFleetDisbanded;

            Service<SupervisorService>.GetInstance().events.Turn -= handleTurnProcessingStart;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StarmapHubChange -= starmapHubChangeEventHandler;

            Service<SupervisorService>.GetInstance().events.ScriptControllerDataChange -= editorDataChangeHandler;

            eventsRegistered = false;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// turnProcessing is true between the Turn event and TurnProcessingComplete; while it is
        /// set, Update holds back pending network updates.
        /// </summary>
        bool turnProcessing = false;
        bool networkUpdateRequestPending = false;

        void handleTurnProcessingStart(object sender, GameEventArgs e)
        {
            turnProcessing = true;
        }

        /// <summary>
        /// A disbanded fleet is dropped from transit tracking. If it was on this starmap, its
        /// faction's sensor coverage is recomputed, and the systems that updateSensorCoverage
        /// returns get icon and exploration refreshes, but only for the local player's faction.
        /// </summary>
        void handleStarFleetDisbanded(object sender, GameEventStarmapArgs e)
        {
            if (fleetsInTransit.Contains(e.fleet))
            {
                fleetsInTransit.Remove(e.fleet);
            }

            if (e.location != null && e.location.starMap == starMapObject)
            {
                var svd = e.location.starMap.updateSensorCoverage(e.fleet.faction);

                if (e.fleet.GetFaction() == state.factionStates.localPlayerFaction)
                {
                    updateVisiblityUI(e.fleet.faction);

                    for (var svdi = 0; svdi < svd.Count; svdi++)
                    {
                        findHub(svd[svdi]).updateFleetIcons();
                        if (mode == Mode.Campaign)
                        {
                            exploredAreaController.updateExplorationForSystem(svd[svdi]);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles displaying fleets as leaving in the starmap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void processFleetLeave(object sender, GameEventStarmapTravelArgs e)
        {
            // The Contains check keeps each fleet listed once, even if Leave fires again for it.
            if (!fleetsInTransit.Contains(e.fleet))
            {
                fleetsInTransit.Add(e.fleet);
            }

            // Both endpoint hubs redraw their fleet icons; exploration is refreshed for the
            // departure system only.
            findHub(e.depart).updateFleetIcons();
            findHub(e.arrive).updateFleetIcons();

            if (mode == Mode.Campaign)
            {
                exploredAreaController.updateExplorationForSystem(e.depart);
            }
        }

        /// <summary>
        /// Handles displaying fleets as having arrived in the starmap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void processFleetArrive(object sender, GameEventStarmapTravelArgs e)
        {
            // The arrival is applied to the model first, through ProcessArrival and then the
            // explored flag for the fleet's faction, so the UI refresh below reads the updated
            // location.
            e.fleet.location.ProcessArrival(e.fleet, true);
            e.fleet.location.SetExplored(e.fleet.faction, true);

            if (fleetsInTransit.Contains(e.fleet))
            {
                fleetsInTransit.Remove(e.fleet);
            }

            // The sensor and visibility sweep waits until this faction's last fleet in transit
            // lands, so earlier arrivals in the same turn skip it.
            if (!hasFleetInTransit(e.fleet.faction))
            {
                hubVisiblityUpdateFromArrive(e);
            }

            findHub(e.arrive).updateFleetIcons();

            if (mode == Mode.Campaign)
            {
                exploredAreaController.updateExplorationForSystem(e.arrive);
            }

            ((LocationShipyard)e.arrive.shipyard).updateFaction();
            
            // A rally-point fleet with no further path hands its ships through Add to each other
            // rally-point fleet already in the arrival system; the ship-count check skips the loop
            // body for an empty fleet.
            if (e.fleet.IsRallyPointFleet() && e.fleet.GetPath() == null)
            {
                for (int i = 0; i < e.arrive.fleets.Count; i++)
                {
                    if (e.arrive.fleets[i] != e.fleet &&
                        e.fleet.ships.Count > 0 &&
                        e.arrive.fleets[i].IsRallyPointFleet() &&
                        e.fleet.GetPath() == null )
                    {
                        e.arrive.fleets[i].Add(e.fleet.ships);
                    }
                }
            }
        }

        private void Awake()
        {
            // Subscribes as soon as the component wakes; init checks eventsRegistered, so the
            // subscription is not repeated.
            if (!eventsRegistered)
            {
                registerEvents();
            }
            firstSetup(); //the script must awake before sctivation, but cannot be called by activation unless previously activated
        }

        private void OnDestroy()
        {
            // Unsubscribes only if registered, so no handlers are left pointing at this destroyed
            // component.
            if (eventsRegistered)
            {
                deregisterEvents();
            }
        }

        /// <summary>
        /// Handles requests to update all visuals for a given starmap hub. Used when an editor changes the owner of the hub.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void starmapHubChangeEventHandler(object sender, StarmapArgs e)
        {
            // Every hub showing the changed system is refreshed, instead of stopping at the first
            // match as findHub does.
            for (int i = 0; i < hubs.Count; i++)
            {
                if (hubs[i].starSystem == e.location)
                {
                    hubs[i].updateFleetIcons();
                }
            }

            if (mode == Mode.Campaign)
            {
                exploredAreaController.updateExplorationForSystem(e.location);
                RequestNetworkUpdate();
            }
            
        }

        /// <summary>
        /// Handles updates to editor info when the editors change something (like adding an object to the editor). Updates displayed editor info.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editorDataChangeHandler(object sender, ViaEditorEventArgsScriptControllerData e)
        {
            // Only in CampaignEditor mode: all lists are cleared before any is refilled, so the
            // manager and every hub rebuild from this event's data.
            if (mode == Mode.CampaignEditor)
            {
                editorInfoManager.clearLists();

                for (int i = 0; i < hubs.Count; i++)
                {
                    hubs[i].editorInfoContainer.clearLists();
                }

                editorInfoManager.dataChangeHandler(e);

                for (int i = 0; i < hubs.Count; i++)
                {
                    hubs[i].editorInfoContainer.dataChangeHandler(e);
                }

            }
        }

        /// <summary>
        /// Handles location fleet updates after a round of combat
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void postMissionReportHandler(object sender, PostMissionArgs e)
        {
            Debug.Log("StarmapUI post mission update");
            // Refreshes fleet icons on every hub; updateFleetIcons does not read the null
            // arguments.
            updateFleetIcons(null, null);
        }

        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            // Runs after turn processing: local visibility and all fleet icons refresh, then
            // clearing turnProcessing lets Update run any network update that is still pending.
            updateVisiblityUI(state.factionStates.localPlayerFaction);
            for (int i = 0; i < hubs.Count; i++)
            {
                hubs[i].updateFleetIcons();
            }

            turnProcessing = false;
        }

        /// <summary>
        /// This processes changes that occur from player fitting. Does a pass on the starmap to update sensor ranges of player fleets and station, 
        /// triggered when a port filling is changed or when a new ship is constructed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void handlePortChange(object sender, GameEventArgs e)
        {
            // A refit can change network reach in Campaign mode as well as sensor coverage, so
            // both updates run.
            if (mode == Mode.Campaign)
            {
                RequestNetworkUpdate();
            }
            hubVisiblityUpdateFromEquipmentChange(sender, e);
        }
        #endregion

        #region Game mechanics
        
        void RequestNetworkUpdate()
        {
            // Marks the request pending and runs it at once; updateNetwork clears the flag when it
            // finishes, so Update retries only a request that was left set.
            Debug.Log("Request network update...");
            networkUpdateRequestPending = true;
            updateNetwork();
        }

        /// <summary>
        /// Recomputes every faction's network on the model and refreshes network icons for the
        /// local player. It then updates exploration for each location in the local player's
        /// network and returns the full per-faction result.
        /// </summary>
        Dictionary<Faction, List<JALNERO.Core.Starmap.NetworkManager.NetworkItem>> updateNetwork()
        {
            var fn = starMapObject.networkManager.UpdateNetwork();

            networkStarmapUIController.Update(state.factionStates.localPlayerFaction);

            var playerNetwork = fn[state.factionStates.localPlayerFaction];
            for (int i = 0; i < playerNetwork.Count; i++)
            {
                exploredAreaController.updateExplorationForSystem(playerNetwork[i].location);
            }

            networkUpdateRequestPending = false;
            return fn;
        }

        /// <summary>
        /// e.ss is the changed ship or station; nothing happens if it has no location. Otherwise
        /// exploration at its location refreshes, and the recomputed sensor coverage feeds icon and
        /// exploration updates only when it belongs to the local player.
        /// </summary>
        public void hubVisiblityUpdateFromEquipmentChange(object sender, GameEventArgs e)
        {
            if (e.ss.getLocation() != null)
            {
                exploredAreaController.updateExplorationForSystem(e.ss.getLocation());

                var svd = e.ss.getLocation().starMap.updateSensorCoverage(e.ss.getFaction());

                if (e.ss.getFaction() == state.factionStates.localPlayerFaction)
                {
                    updateVisiblityUI(e.ss.getFaction());

                    for (var svdi = 0; svdi < svd.Count; svdi++)
                    {
                        findHub(svd[svdi]).updateFleetIcons();
                        if (mode == Mode.Campaign)
                        {
                            exploredAreaController.updateExplorationForSystem(svd[svdi]);
                        }
                    }
                }
            }
        }

        private void hubVisiblityUpdateFromArrive(GameEventStarmapTravelArgs e)
        {
            // Same sweep as the equipment path, keyed on the arrival system's map and the fleet's
            // faction, but without exploration updates, which processFleetArrive does itself for
            // the arrival system.
            var svd = e.arrive.starMap.updateSensorCoverage(e.fleet.faction);

            if (e.fleet.GetFaction() == state.factionStates.localPlayerFaction)
            {
                updateVisiblityUI(e.fleet.faction);

                for (var svdi = 0; svdi < svd.Count; svdi++)
                {
                    findHub(svd[svdi]).updateFleetIcons();
                }
            }
        }

        /// <summary>
        /// Mass updates UI element visibility
        /// </summary>
        public void updateVisiblityUI(Faction f)
        {
            // Each hub judges its own visibility for faction f; link lines are redrawn only when f
            // is the local player.
            for (int i = 0; i < hubs.Count; i++)
            {
                hubs[i].updateVisibility(f);
            }

            if (f == state.factionStates.localPlayerFaction)
            {
                updateLinkLinesUI();
            }
        }

        public void updateLinkLinesUI()
        {
            for (int i = 0; i < hubs.Count; i++)
            {
                hubs[i].updateLinkLines();
            }
        }
        #endregion

        #region utility
        private void Update()
        {
            // Retries a network update left pending, but never during a turn or while any fleet of
            // any faction is travelling.
            if (networkUpdateRequestPending && !turnProcessing && !hasFleetInTransit())
            {
                updateNetwork();
            }

            // The background moves at 0.8 of the map offset as parallax: a map offset of
            // (-500,-200) puts the background at (-400,-160).
            backgroundRT.localPosition = starmapRT.localPosition * 0.8f;

            // Scrolls to the requested start system once init has laid out the hubs, then clears
            // it so this happens only once.
            if (initialPosition != null)
            {
                scrollTo(initialPosition);
                initialPosition = null;
            }

            // Tweens advance with unscaled time, so scroll animations are unaffected by
            // Time.timeScale.
            tweener.Update(Time.unscaledDeltaTime);
            tweener.Resume();

            // The view offset is saved every frame so a later init can restore it.
            state.miscGameStateData.mapViewX = starmapRT.localPosition.x;
            state.miscGameStateData.mapViewY = starmapRT.localPosition.y;
            

            // A 10-pixel band at each screen edge scrolls instantly at starmapScrollRate per
            // second; at a rate of 1000 and 60 fps that is about 16.7 pixels a frame, and corners
            // scroll on both axes.
            if (edgeScroll && Service<OptionsService>.GetInstance().systemOptions.starmapEdgeScroll)
            {
                if (Input.mousePosition.y > Screen.height - 10)
                {
                    scrollBy(new Vector2(0, 1) * starmapScrollRate * Time.unscaledDeltaTime, true);
                }

                if (Input.mousePosition.y < 10)
                {
                    scrollBy(new Vector2(0, -1) * starmapScrollRate * Time.unscaledDeltaTime, true);
                }

                if (Input.mousePosition.x < 10)
                {
                    scrollBy(new Vector2(-1, 0) * starmapScrollRate * Time.unscaledDeltaTime, true);
                }

                if (Input.mousePosition.x > Screen.width - 10)
                {
                    scrollBy(new Vector2(1, 0) * starmapScrollRate * Time.unscaledDeltaTime, true);
                }
            }
        }

        public void updateStarSystem(StarSystem starSystem)
        {
            // Re-syncs one hub after its system changed; if it was highlighted, highlighting it
            // again moves the selection icon to the hub's new position.
            Hub hub = findHub(starSystem);

            hub.updatePosition();
            hub.updateVisibility(state.factionStates.localPlayerFaction);
            hub.updateLinkLines();
            hub.updateAccessibilityIcon();

            if (hub == highlightedHub)
            {
                highlightStarSystem(starSystem);
            }


        }

        /// <summary>
        /// Linear search by reference; returns null when no hub shows that system.
        /// </summary>
        public Hub findHub(StarSystem starSystem)
        {
            for (int i = 0; i < hubs.Count; i++)
            {
                if (hubs[i].starSystem == starSystem)
                {
                    return hubs[i];
                }
            }

            return null;
        }

        /// <summary>
        /// This handles UI renderings for located objects
        /// </summary>
        public void placeHubs()
        {
            // Each system gets a clone of the hidden hubTemplate, parented to hubsContainer with
            // worldPositionStays false, initialised with the current mode, activated and listed;
            // updateScale positions it later.
            foreach (StarSystem starSystem in starMapObject.starSystems)
            {
                GameObject hubObject = Instantiate(hubTemplate);
                hubObject.transform.SetParent(hubsContainer.transform, false);
                Hub hubUi = hubObject.GetComponent<Hub>();
                hubUi.init(starSystem, mode, this, state);

                hubObject.SetActive(true);

                hubs.Add(hubUi);
            }

            // Fleet icons are drawn once all hubs exist.
            updateFleetIcons(null, null);
        }

        /// <summary>
        /// Event adapter for StarmapChange; it ignores the event data and refreshes every hub.
        /// </summary>
        public void updateFleetIconsGeneric(object sender, GameEventStarmapArgs e)
        {
            updateFleetIcons(null, null);
        }

        public void updateFleetIcons(object sender, GameEventStarmapArgs e)
        {
            for (int i = 0; i < hubs.Count; i++)
            {
                hubs[i].updateFleetIcons();
            }
        }

        /// <summary>
        /// This method updates the display scale of the UI elements, by taking the data model
        /// coordinates and multiplying them by the starmap UI's scale
        /// </summary>
        public void updateScale()
        {
            // Example: mapSize (1000,800), displayMargin (400,300) and scale 1.2 give a content
            // size of (2160,1680).
            starmapRT.sizeDelta = (starMapObject.mapSize + displayMargin * 2) * scale;

            // The background is a square on the larger side, 2160 by 2160 in that example, so it
            // covers the content on both axes.
            if (starmapRT.sizeDelta.x > starmapRT.sizeDelta.y)
            {
                backgroundRT.sizeDelta = new Vector2(starmapRT.sizeDelta.x, starmapRT.sizeDelta.x);
            }
            else
            {
                backgroundRT.sizeDelta = new Vector2(starmapRT.sizeDelta.y, starmapRT.sizeDelta.y);
            }

            for (int i = 0; i < hubs.Count; i++)
            {
                // A system at (100,50) lands at ((100+400)*1.2, (50+300)*1.2) = (600,420);
                // OnPointerClick inverts this formula.
                float x = (hubs[i].starSystem.coords.x + displayMargin.x) * scale;
                float y = (hubs[i].starSystem.coords.y + displayMargin.y) * scale;

                hubs[i].transform.localPosition = new Vector3(x, y, 0);
            }

            // Route lines hold their own scale, so each zoom change must be passed on to them.
            routeLines.setScale(scale);
        }

        void IScrollHandler.OnScroll(PointerEventData data)
        {
            // Each wheel step adds scrollDelta.y to the scale, and a result of zero or below is
            // ignored. From 1.2 a step of -1 gives 0.2, and another -1 would give -0.8, which is
            // rejected. Layout is recomputed in both cases.
            float newScale = scale + data.scrollDelta.y;
            if (newScale > 0)
            {
                scale = newScale;
            }
            updateScale();
        }

        public StarSystem getHighlightedStarSystem()
        {
            // Null when nothing is highlighted.
            if (highlightedHub != null)
            {
                return highlightedHub.starSystem;
            }

            return null;
        }

        public Hub getHighlightedHub()
        {
            if (highlightedHub != null)
            {
                return highlightedHub;
            }

            return null;
        }

        public void highlightStarSystem(StarSystem starSystem)
        {
            //If there is a system being sent
            if (starSystem != null)
            {
                Hub hub = findHub(starSystem);
                selectedHubIcon.SetActive(true);
                selectedHubIcon.transform.position = hub.transform.position;
                highlightedHub = hub;
                // Moving the hub to the end of its siblings draws it above the other hubs.
                highlightedHub.transform.SetAsLastSibling();
                // Scrolls only when the hub lies outside the current viewport.
                if (!visible(hub))
                {
                    scrollTo(hub);
                }
            }
            else //if set to no system, turn off the highlight
            {
                highlightedHub = null;
                selectedHubIcon.SetActive(false);
            }
        }

        /// <summary>
        /// Treats the absolute map offset as the viewport's lower-left corner in content space; for
        /// offsets at or below zero this matches IsInView, and all bounds are strict.
        /// </summary>
        private bool visible(Hub hub)
        {
            bool toReturn = false;

            float left = Math.Abs(starmapRT.localPosition.x);
            float bottom = Math.Abs(starmapRT.localPosition.y);
            float right = left + starmapViewRT.rect.width;
            float top = bottom + starmapViewRT.rect.height;

            if (hub.transform.localPosition.x > left && hub.transform.localPosition.y > bottom && hub.transform.localPosition.x < right && hub.transform.localPosition.y < top)
            {
                toReturn = true;
            }

            return toReturn;
        }

        public void scrollBy(Vector2 amount, bool instant = false)
        {
            // Moves the content by minus amount, so a positive amount reveals content further
            // right or up; a non-instant move tweens from the current position over 0.3 s with
            // sine easing.
            if (instant)
            {
                starmapRT.localPosition = new Vector3(starmapRT.localPosition.x - amount.x, starmapRT.localPosition.y - amount.y, 0);
            }
            else
            {
                GlideUtils.GlideVector3.TweenVector3(tweener, starmapRT, "localPosition",
                    new Vector3(starmapRT.localPosition.x - amount.x, starmapRT.localPosition.y - amount.y, 0), 0.3f, 0f).
                    Ease(Ease.SineInOut);
            }
        }

        public void scrollTo(StarSystem location, bool instant = false)
        {
            // Resolves the hub with findHub and delegates to the Hub overload.
            scrollTo(findHub(location), instant);
        }

        public void scrollTo(Hub hub, bool instant = false)
        {
            // Centres the hub by placing its position minus half the view at the view origin,
            // clamped so the viewport stays inside the content. Example: a hub at (600,420) in an
            // 800x600 view gives (200,120), which is within range, so the map moves to
            // (-200,-120).
            float desiredX = hub.transform.localPosition.x - starmapViewRT.rect.width / 2f;
            float desiredY = hub.transform.localPosition.y - starmapViewRT.rect.height / 2f;


            if (desiredX < 0)
            {
                desiredX = 0;
            }
            else if (desiredX > starmapRT.rect.width - starmapViewRT.rect.width)
            {
                desiredX = starmapRT.rect.width - starmapViewRT.rect.width;
            }


            if (desiredY < 0)
            {
                desiredY = 0;
            }
            else if (desiredY > starmapRT.rect.height - starmapViewRT.rect.height)
            {
                desiredY = starmapRT.rect.height - starmapViewRT.rect.height;
            }


            if (instant)
            {
                starmapRT.localPosition = new Vector3(0 - desiredX, 0 - desiredY, 0);
            }
            else
            {
                GlideUtils.GlideVector3.TweenVector3(tweener, starmapRT, "localPosition",
                    new Vector3(0 - desiredX, 0 - desiredY, 0), 0.3f, 0f).
                    Ease(Ease.SineInOut);
            }
        }

        public bool IsInView(Hub hub)
        {
            // The content-space viewport starts at minus the map offset and spans the view size;
            // all four bounds are strict, so a hub exactly on an edge counts as out of view.
            if (hub.transform.localPosition.x > 0 - starmapRT.localPosition.x)
            {
                if (hub.transform.localPosition.x < 0 - starmapRT.localPosition.x + starmapViewRT.rect.width)
                {
                    if (hub.transform.localPosition.y > 0 - starmapRT.localPosition.y)
                    {
                        if (hub.transform.localPosition.y < 0 - starmapRT.localPosition.y +
                            starmapViewRT.rect.height)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public Vector2 GetLocalCenterOfView()
        {
            // With the map at (-200,-120) and an 800x600 view this returns (600,420), the hub
            // position from the scrollTo example.
            return new Vector2(
                0 - starmapRT.localPosition.x + starmapViewRT.rect.width / 2,
                0 - starmapRT.localPosition.y + starmapViewRT.rect.height / 2);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!lastClickUsedByScrollRect)
            {
                // Converts the screen point into the view's local space, with a null camera as
                // used for screen-space overlay canvases; subtracting the map offset then yields
                // content coordinates.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(starmapViewRT, eventData.position, null,
                    out Vector2 clickLocal);

                clickLocal -= (Vector2)starmapRT.localPosition;

                // The scale is divided out and the margin subtracted, reversing the hub
                // placement in updateScale.
                Vector2 modelCoords = new Vector2(clickLocal.x / scale - displayMargin.x,
                    clickLocal.y / scale - displayMargin.y);

                Debug.Log(clickLocal);

                // Shift-click in the starmap editor adds a system at the clicked model
                // coordinates, marks it explored for the local player, lets fixMargins adjust the
                // map, then re-inits the whole view.
                if (mode == Mode.StarmapEditor && state.starMap != null &&
                    (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    StarSystem newSystem = state.starMap.addStarSystem(modelCoords.x, modelCoords.y);
                    newSystem.SetExplored(state.factionStates.localPlayerFaction, true);
                    state.starMap.fixMargins();

                    init(state, Mode.StarmapEditor);
                    updateVisiblityUI(state.factionStates.localPlayerFaction);
                    // fixMargins may shift coordinates, and scrolling by that shift times scale
                    // keeps the new system under the cursor: a shift of (+10,0) at scale 1.2 moves
                    // the map 12 pixels left.
                    scrollBy((newSystem.coords - modelCoords) * scale, true);
                }
                else
                {
                    // Any other left click on the map clears the selection and passes null to the
                    // hub data display.
                    if (eventData.button == PointerEventData.InputButton.Left)
                    {
                        highlightStarSystem(null);
                        if (hubDataManager != null)
                        {
                            hubDataManager.PrimaryAction(null);
                        }
                    }
                }
            }

            // Reset for the next click whether or not this one was consumed.
            lastClickUsedByScrollRect = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Runs before the click; a scroll rect still moving faster than 0.1 marks the coming
            // click as used by the scroll rect.
            if (scrollRect.velocity.magnitude > 0.1f)
            {
                lastClickUsedByScrollRect = true;
            }
        }

        #endregion
    }
}
