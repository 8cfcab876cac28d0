/*
 * Runs the starmap side panel for one selected star system: its name, owner colours, production,
 * resources, mission, station, location effects and one container per faction fleet there.
 * SelectStarSystem stores the system in `location` and calls UpdateLocationData, which rebuilds
 * every child widget. While a system is stored, game events (arrival, turn end, shipyard build,
 * starmap change) re-run that rebuild through refreshSelectedHub. Selected fleets live in
 * selectedFleets; each rebuild empties it and hands the previous keys to the new faction
 * containers. Primary clicks select systems and secondary clicks route or cancel fleet journeys,
 * but both go to SelectRallyPoint while settingRallyPoint is true.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using JALNERO.UI.Buttons;
using JALNERO.UI.CampaignManager.Starmap.Hubs;
using JALNERO.UI.Common.Starmap;
using JALNERO.UI.Widgets.Tabs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class HubDataManager : MonoBehaviour, IHubDataDisplayer
    {
        [Header("Elements")]
        public GameObject factionTemplate;
        public GameObject factionList;
        /// <summary>
        /// Update resizes this rect so the faction list is tall enough for its content.
        /// </summary>
        public RectTransform factionListRT;
        public GameObject hubInfoContainer;
        public StarmapUI starMap;
        public StationController stationController;
        public MissionMiniInfoController missionMiniInfoController;
        public GameObject factionContainer;        
        public ProductionInfoController productionInfoController;
        public ResourcesInfoController resourcesInfoController;
        public LocationEffectList locationEffectList;
        public StrategicUIAudio strategicUIAudio;

        public GameObject lowPowerTabIcon;
        public GameObject lowPowerMessage;

        [Header("Tabs")]
        public TabButtonGroup tabButtons;
        public GameObject fleetButton;
        public GameObject stationButton;
        
        [Header("Location info")]
        public Hub hubIcon;
        public TextPrinter hubName;
        public TextMeshProUGUI remainingUnmined;
        
        private RectTransform lastRT;
        /// <summary>
        /// Keyed by StarFleet so selectFleet can toggle a fleet. The values are the UI rows, kept
        /// so their selection state can be refreshed when the selection is cleared.
        /// </summary>
        public Dictionary<StarFleet, FactionFleet> selectedFleets = new Dictionary<StarFleet, FactionFleet>();
        /// <summary>
        /// The system being shown. Null means nothing is selected, and refreshSelectedHub and
        /// updateLowPowerStatus treat that as empty.
        /// </summary>
        private StarSystem location;
        /// <summary>
        /// While true, PrimaryAction and secondaryAction send clicked systems to SelectRallyPoint
        /// instead of selecting or routing.
        /// </summary>
        private bool settingRallyPoint = false;

        [Header("Empty messages")]
        public GameObject noHubSelected;
        public GameObject noData;
        /// <summary>
        /// Clones of factionTemplate made by the last UpdateLocationData. They are destroyed and
        /// the list is cleared at the start of the next rebuild.
        /// </summary>
        private List<GameObject> createdFactionContainers = new List<GameObject>();

        private void Start()
        {
            // The template stays hidden; only its clones are shown.
            factionTemplate.SetActive(false);

            if (location == null)
            {
                noHubSelected.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the sub-panels and then rebuilds them for the stored system, if any, so the panel
        /// matches the current game state when it reappears.
        /// </summary>
        private void OnEnable()
        {
            missionMiniInfoController.gameObject.SetActive(false);
            stationController.clear();
            hubInfoContainer.SetActive(false);
            factionContainer.SetActive(false);
            lowPowerTabIcon.SetActive(false);
            lowPowerMessage.SetActive(false);
            if (location != null)
            {
                SelectStarSystem(location);
            }
        }

        public List<StarFleet> getSelectedFleets()
        {
            // Returns a new list, so callers cannot alter the selection through it.
            return new List<StarFleet>(selectedFleets.Keys);
        }

        void Awake()
        {
            // These five subscriptions are undone one for one in OnDestroy. Keep both lists
            // matched, or a destroyed manager would still receive events.
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapArrive += starmapMovementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapLeave += starmapMovementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapChange += updateSelectedHubEvent;
            JALNERO.Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnhandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.ShipyardBuildStart += shipyardBuildStartHandler;
        }
        void OnDestroy()
        {
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapArrive -= starmapMovementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapLeave -= starmapMovementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapChange -= updateSelectedHubEvent;
            JALNERO.Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnhandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.ShipyardBuildStart -= shipyardBuildStartHandler;
        }

        private void shipyardBuildStartHandler(object sender, GameEventShipyardArgs e)
        {
            // Only a build at the shown system changes what this panel displays.
            if (e.shipyard.getLocation() == location)
            {
                refreshSelectedHub();
            }
        }


        private void turnhandler(object sender, GameEventArgs e)
        {
            refreshSelectedHub();
        }

        private void starmapMovementHandler(object sender, GameEventStarmapTravelArgs e)
        {
            // Both StarmapArrive and StarmapLeave come here, and in both cases only the args'
            // arrive system is compared with the shown system.
            if (e.arrive == location)
            {
                refreshSelectedHub();
            }
        }
        private void updateSelectedHubEvent(object sender, GameEventStarmapArgs e)
        {
            refreshSelectedHub();
        }

        void Update()
        {
            if (lastRT != null)
            {
                // The height becomes the distance to lastRT plus its height. For example, y = -180
                // and height 40 give 220. The position is reset to zero, and resizing stops once
                // the height exceeds 20.
                factionListRT.sizeDelta = new Vector2(factionListRT.sizeDelta.x, Mathf.Abs(lastRT.localPosition.y) + lastRT.sizeDelta.y);
                factionListRT.localPosition = Vector3.zero;
                if (factionListRT.sizeDelta.y > 20)
                {
                    lastRT = null;
                }
            }
        }

        
        /// <summary>
        /// Only fleets of the local player's faction are toggled; any other fleet is ignored. After
        /// the toggle, the row, its container's buttons and the link lines of the hub at the
        /// fleet's location are refreshed.
        /// </summary>
        public void selectFleet(FactionFleet ff, bool forceAdd=false)
        {
            // Only allow player to do something with their own fleet
            if (ff.fleet.faction == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                // Check if fleet is selected
                if (selectedFleets.ContainsKey(ff.fleet)) 
                {
                    // If selected deselect the fleet
                    selectedFleets.Remove(ff.fleet);
                } 
                else 
                {
                    selectedFleets.Add(ff.fleet, ff);//list with the StarFleet as Dictionary key and the FactionFleet as value
                }
                ff.updateSelectionStatus();
                ff.factionContainer.UpdateButtons();

                
                starMap.findHub(ff.fleet.location).updateLinkLines();
            }

        }

        public void deselectFleets()
        {
            // The rows are copied before Clear so each former row can still be refreshed once the
            // selection is empty. The null test also skips rows whose Unity objects were
            // destroyed, because Unity's == treats those as null.
            List<FactionFleet> fleetsCopy = new List<FactionFleet>(selectedFleets.Values);
            selectedFleets.Clear();
            for (int i=0; i<fleetsCopy.Count; ++i)
            {
                if (fleetsCopy[i] != null)
                {
                    fleetsCopy[i].updateSelectionStatus();
                    starMap.findHub(fleetsCopy[i].fleet.location).updateLinkLines();
                }
            }
        }

        public void refreshSelectedHub()
        {
            // Does nothing while no system is stored, so event handlers can call it at any time.
            if (location != null)
            {
                UpdateLocationData();
            }
        }

        public StarSystem getSelectedStarSystem()
        {
            return location;
        }

        private bool canSelectStarSystem(StarSystem starSystem)
        {
            // A null system, or one not visible to the local player's faction, cannot be selected.
            // SelectStarSystem then takes its clearing branch.
            return starSystem != null && 
                   starSystem.IsVisible(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
        }

        /// <summary>
        /// The tab icon and message are always toggled together. They are shown only when a system
        /// is stored and it reports low power.
        /// </summary>
        public void updateLowPowerStatus()
        {
            if (location != null)
            {
                if (location.HasLowPower())
                {
                    lowPowerTabIcon.SetActive(true);
                    lowPowerMessage.SetActive(true);
                }
                else
                {
                    lowPowerTabIcon.SetActive(false);
                    lowPowerMessage.SetActive(false);
                } 
            }
            else
            {
                lowPowerTabIcon.SetActive(false);
                lowPowerMessage.SetActive(false);
            }
        }

        /// <summary>
        /// The order matters: clear the old hub's rally overlay, store the new system, rebuild the
        /// panel, then highlight, scroll to and overlay the new hub, and finally choose a tab.
        /// </summary>
        public void SelectStarSystem(StarSystem newLocation, string withTabName = null)
        {
            if (canSelectStarSystem(newLocation)) 
            {
                // The overlay is removed only when moving to a different system. Reselecting the
                // same one keeps it, and UpdateRallyPointOverlay below redraws it.
                if (newLocation != location && location != null)
                {
                    starMap.findHub(location).ClearRallyPointOverlay();
                }
                if (strategicUIAudio != null)
                {
                    strategicUIAudio.playHubSelect();
                    
                }

                location = newLocation;
                
                UpdateLocationData();
                
                starMap.highlightStarSystem(newLocation);
                starMap.scrollTo(starMap.findHub(newLocation), false);
                starMap.findHub(newLocation).UpdateRallyPointOverlay();
                
                if (withTabName == null)
                {
                    // With no tab named, the preferred tab is used if available, otherwise the
                    // first enabled tab. A named tab is activated directly.
                    if (!tabButtons.PreferredTabIsAvailable())
                    {
                        tabButtons.SelectFirstEnabledTab();
                    } else if (!tabButtons.PreferredTabIsSelected() ) 
                    {
                        tabButtons.SelectPreferredTab();
                    }
                } else 
                {
                    tabButtons.activateTab(withTabName, false);
                }
                
            } else {
                // A rejected system empties the panel: overlay, stored system, fleet selection and
                // low-power indicators are all cleared.
                if (location != null)
                {
                    starMap.findHub(location).ClearRallyPointOverlay();
                }
                location = null;
                hubInfoContainer.SetActive(false);
                noHubSelected.SetActive(true);
                deselectFleets();
                updateLowPowerStatus();
            }
        }

        /// <summary>
        /// Requires `location` to be non-null, because it is dereferenced throughout.
        /// </summary>
        private void UpdateLocationData()
        {
            List<StarFleet> fleetsCopy = new List<StarFleet>();
            // The selected keys are saved before deselectFleets empties the dictionary, so each
            // new FactionContainer receives the previous selection.
            fleetsCopy = new List<StarFleet>(selectedFleets.Keys);

            deselectFleets();

            // Only the first owner's map colour themes the panel. With no owners, the previous
            // colours stay.
            List<Faction> owners = location.GetOwners();
            if (owners.Count > 0)
            {
                // apply the colours
                ImageColourSetter[] icss = GetComponentsInChildren<ImageColourSetter>(true);
                foreach (ImageColourSetter t in icss)
                {
                    t.setColour(owners[0].mapColor);
                }
                
                TextColourSetter[] tcs = GetComponentsInChildren<TextColourSetter>(true);
                // Weighted luminance decides the text colour. Yellow (1,1,0) gives 0.9278 > 0.6,
                // so text turns black. Blue (0,0,1) gives 0.0722, so text turns white.
                float luminance = owners[0].mapColor.r * 0.2126f + owners[0].mapColor.g * 0.7152f + owners[0].mapColor.b * 0.0722f;
                for (int i=0; i<tcs.Length; ++i)
                {
                    if (luminance > 0.6f)
                    {
                        tcs[i].setColour(Color.black);
                    } else
                    {
                        tcs[i].setColour(Color.white);
                    }
                }
            }
            hubIcon.init(location, global::JALNERO.UI.CampaignManager.Starmap.StarmapUI.Mode.Campaign, null, JALNERO.Service<SupervisorService>.GetInstance().match.state);
            hubIcon.updateVisibility(JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);

            noHubSelected.SetActive(false);
            hubInfoContainer.SetActive(true);

            // load from the translation table key = refName+'/displayName'
            string translationKey = starMap.starMapObject.state.campaignPackage.starmapData.getStarmapDataTranslationKey(location.refName) + "/displayName";
            // The name is looked up by its translation key and falls back to location.name.
            hubName.text = JALNERO.Core.Database.Localization.Localize.GetText(translationKey, location.name);

            productionInfoController.init(JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates, location);

            resourcesInfoController.init(location);

            missionMiniInfoController.init(location);

            for (int i = 0; i < createdFactionContainers.Count; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old containers
                // still exist, briefly, next to the new ones.
                Destroy(createdFactionContainers[i]);
            }
            createdFactionContainers.Clear();

            // Without sensor coverage, only noData is shown, and the fleet and station tabs are
            // hidden.
            if (location.HasSensorCoverage(JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction))
            {
                noData.SetActive(false);

                stationController.init(location);

                locationEffectList.init(location);
                // The effects panel is hidden when the system has no effects.
                locationEffectList.gameObject.SetActive(location.locationEffects.Count > 0);

                stationButton.SetActive(stationController.stationInfoAvailable());

                Dictionary<Faction, List<StarFleet>> fleetsByFactions = StarFleet.SortByFaction(location.GetFleets(null, false, true), true);
                Mission playableMission = location.GetPlayableMission();
                // The fleet area is built when fleets are present or when a playable mission has
                // preview item groups.
                if (fleetsByFactions.Count > 0 || (playableMission != null && playableMission.missionData.itemGroupsInPreview.Count > 0))
                {
                    GameObject newFactionTemplate = null;

                    // Find the highest faction priority
                    int highestPriority = 0;
                    // Priorities are visited from 0 up to the highest one found, so a negative
                    // priority yields no container.
                    foreach (KeyValuePair<Faction, List<StarFleet>> kvp in fleetsByFactions)
                    {
                        if (kvp.Key.priority > highestPriority)
                        {
                            highestPriority = kvp.Key.priority;
                        }
                    }

                    // Sort by Faction priority
                    for (int p = 0; p <= highestPriority; p++)
                    {
                        foreach (KeyValuePair<Faction, List<StarFleet>> kvp in fleetsByFactions)
                        {
                            if (kvp.Key.priority == p)
                            {
                                newFactionTemplate = Instantiate(factionTemplate);
                                newFactionTemplate.SetActive(true);
                                // With worldPositionStays false, a clone keeps the template's
                                // local layout and becomes its sibling in the same list.
                                newFactionTemplate.transform.SetParent(factionTemplate.transform.parent, false);
                                newFactionTemplate.GetComponent<FactionContainer>().init(kvp.Key, kvp.Value, location, fleetsCopy);
                                createdFactionContainers.Add(newFactionTemplate);
                            }
                        }
                    }

                    if (playableMission != null && playableMission.missionData.itemGroupsInPreview.Count > 0)
                    {
                        newFactionTemplate = Instantiate(factionTemplate);
                        newFactionTemplate.SetActive(true);
                        newFactionTemplate.transform.SetParent(factionTemplate.transform.parent, false);
                        FactionContainer fc = newFactionTemplate.GetComponent<FactionContainer>();
                        fc.setLocation(location);
                        fc.addFakeFleet(
                            playableMission.missionData.itemGroupsInPreview,
                            JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(playableMission.missionData.itemGroupsFactionInPreview),
                            location
                            );
                        fc.ConfigureForFaction(JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(playableMission.missionData.itemGroupsFactionInPreview));
                        fc.UpdateButtons();
                        createdFactionContainers.Add(newFactionTemplate);
                    }
                    // The fleet tab is enabled whenever this branch built at least one container.
                    fleetButton.SetActive(true);
                }
                else
                {
                    fleetButton.SetActive(false);
                }
            }
            else
            {
                noData.SetActive(true);
                fleetButton.SetActive(false);
                stationButton.SetActive(false);
                stationController.clear();
            }

            updateLowPowerStatus();
        }

        /// <summary>
        /// Paths are computed from the highlighted system to the target for the local faction. A
        /// fleet gets a new journey only if it can hyperspace and the path is non-empty. The course
        /// sound plays once per routed fleet.
        /// </summary>
        public void setCourseTo(StarSystem starSystem)
        {
            List<StarFleet> fleetsCopy = new List<StarFleet>(selectedFleets.Keys);

            // Check if target system isn't already belonging to the selected hub
            if (starMap.getHighlightedStarSystem() != starSystem)
            {
                // set course of all fleets
                for (int i=0; i<fleetsCopy.Count; ++i)
                {
                    if (fleetsCopy[i].CanHyperspace())
                    {
                        Path p = JALNERO.Service<SupervisorService>.GetInstance().match.state.starMap.getPathTo(starMap.getHighlightedStarSystem(), starSystem, JALNERO.Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
                        if (p != null && p.nodes.Count > 0)
                        {
                            fleetsCopy[i].SetJourney(p);
                            fleetsCopy[i].SetAsRallyPointFleet(false);
                            strategicUIAudio.playSetCourse();
                        }
                    }
                }

                // Only the routing branch resets the cursor to Ready.
                GameInputs.setCampaignMouseHoverMode(MouseModes.Ready);
            }
            else
            {
                // Cancel the Journey // Doesn't remain locked, just doesn't have a path. (it is playable)
                for (int i = 0; i < fleetsCopy.Count; ++i)
                {
                    if (fleetsCopy[i].CanHyperspace())
                    {
                        fleetsCopy[i].CancelJourney();
                        strategicUIAudio.playSetCourse();
                    }
                }
            }

        }

        /// <summary>
        /// In rally-point mode this only sets the rally point. Otherwise it routes, rebuilds the
        /// panel, which also clears the fleet selection, and leaves rally-point mode.
        /// </summary>
        public void secondaryAction(StarSystem starSystem)
        {
            if (settingRallyPoint) //SetRallyPointMode
            {
                SelectRallyPoint(starSystem);
                return;
            }

            setCourseTo(starSystem);

            refreshSelectedHub();
            RallyPointButtonDeactivate();

        }

        public void registerChange()
        {
        }

        /// <summary>
        /// Toggles rally-point mode from the station's button.
        /// </summary>
        public void RallyPointButton()
        {
            if (!settingRallyPoint)
            {
                RallyPointButtonActivate();
            }
            else
            {
                RallyPointButtonDeactivate();
            }
        }

        public void RallyPointButtonActivate()
        {
            settingRallyPoint = true;
            stationController.setRallyPointButton.selectedOverlay.SetActive(true);
        }

        public void RallyPointButtonDeactivate()
        {
            // Leaving rally-point mode also resets the cursor and removes the button's selected
            // overlay.
            settingRallyPoint = false;
            GameInputs.setCampaignMouseHoverMode(MouseModes.None);
            stationController.setRallyPointButton.selectedOverlay.SetActive(false);
        }

        public void PrimaryAction(object item)
        {

            // Only null or a StarSystem is handled; any other item is ignored. A null clears the
            // panel through SelectStarSystem, or, in rally mode, just leaves rally mode.
            if (item == null || item is StarSystem)
            {
                if (settingRallyPoint)
                {
                    SelectRallyPoint(item as StarSystem);
                    return;
                }
 
                SelectStarSystem(item as StarSystem);
            }
         
        }

        /// <summary>
        /// The parameter shadows the `location` field. Requires that the selected system has an
        /// outfitting station. Picking the station's own system removes the rally point.
        /// </summary>
        private void SelectRallyPoint(StarSystem location)
        {
            if (location != null)
            {
                ShipStock station = getSelectedStarSystem().GetOutfittingStation(null);
                StarSystem oldRallyPointLocation = station.shipyard.GetRallyPoint();
                
                if(location != station.getLocation())
                    station.shipyard.SetRallyPoint(location);
                else
                    station.shipyard.SetRallyPoint(null);

                // Hub changes are announced for the new target, for the old rally point if any,
                // and for the selected system.
                Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(location);

                if (oldRallyPointLocation != null)
                {
                    Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(oldRallyPointLocation);
                }
                Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(getSelectedStarSystem());

            }
            RallyPointButtonDeactivate();
        
        }

        public void PointerEnterHub(StarSystem starSystem)
        {
            // Hovering shows the move cursor when fleets are selected, or the rally cursor in
            // rally mode; otherwise the cursor is left as it is.
            if (selectedFleets.Count > 0 && !settingRallyPoint)
            {
                GameInputs.setCampaignMouseHoverMode(MouseModes.Move);
            } else if (settingRallyPoint)
            {
                GameInputs.setCampaignMouseHoverMode(MouseModes.RallyPoint);
            }
        }

        public void PointerExitHub(StarSystem starSystem)
        {
            GameInputs.setCampaignMouseHoverMode(MouseModes.None);
        }
    }
}
