using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.CampaignManager.Starmap.EditorInfo;
using JALNERO.UI.Common.Starmap;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.Hubs
{
    /// <summary>
    /// One star system on the starmap: its marker, name, fleet and station icons, link lines, the
    /// route lines of fleets selected there and the rally-point overlay. Clicks and hovers are
    /// handed to the starmap's hub data displayer: a left click selects the system (PrimaryAction),
    /// a right click sends the selected fleets there (secondaryAction).
    /// A hub made without a starmap (starmapUI null, e.g. the icon in the system panel) only shows
    /// the system's name and owner colour.
    /// </summary>
    public class Hub : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Optional elements")]
        public Image icon;
        public TextMeshProUGUI nameText;
        /// <summary>
        /// Parent of the fleet and station icons; the hub itself when not set.
        /// </summary>
        public Transform fleetIconContainer;
        public GameObject inaccessibleIcon;
        public GameObject lowPowerIcon;
        public EditorInfoManager editorInfoContainer;

        public StarSystem starSystem;

        private StarmapUI.Mode mode;
        private StarmapUI starmapUI;
        private State state;

        private List<GameObject> fleetIcons = new List<GameObject>();
        private List<GameObject> transitIcons = new List<GameObject>();
        private GameObject rallyPointLine;

        /// <summary>
        /// Tutorial tag of a hub: commands address hubs as "starmap/hub/" + the system's refName.
        /// </summary>
        public const string tutorialTagPrefix = "starmap/hub/";

        public void init(StarSystem starSystem, StarmapUI.Mode mode, StarmapUI starmapUI, State state)
        {
            this.starSystem = starSystem;
            this.mode = mode;
            this.starmapUI = starmapUI;
            this.state = state;

            if (nameText != null)
            {
                nameText.text = getDisplayName();
            }
            updateOwnerColour();

            if (editorInfoContainer != null)
            {
                bool showEditorInfo = mode == StarmapUI.Mode.CampaignEditor && starmapUI != null;
                editorInfoContainer.gameObject.SetActive(showEditorInfo);
                if (showEditorInfo)
                {
                    editorInfoContainer.init(starSystem, starmapUI);
                }
            }

            if (starmapUI != null)
            {
                gameObject.name = "Hub: " + starSystem.refName;
                updatePosition();
                updateAccessibilityIcon();
                updateLowerPowerState();

                // Tutorial commands select and highlight hubs through a tutorial element tagged
                // with the system's refName (SelectHub force-clicks it, which reaches
                // OnPointerClick below).
                if (mode == StarmapUI.Mode.Campaign)
                {
                    TutorialElement tutorialElement = GetComponent<TutorialElement>();
                    if (tutorialElement == null)
                    {
                        tutorialElement = gameObject.AddComponent<TutorialElement>();
                    }
                    tutorialElement.SetTutorialTag(tutorialTagPrefix + starSystem.refName);
                }
            }
        }

        /// <summary>
        /// Removes everything this hub created outside itself (icons, overlay, editor entries).
        /// </summary>
        public void cleanUp()
        {
            clearFleetIcons();
            ClearRallyPointOverlay();
            if (editorInfoContainer != null && mode == StarmapUI.Mode.CampaignEditor && starmapUI != null)
            {
                editorInfoContainer.clearLists();
            }
        }

        #region pointer
        public void OnPointerClick(PointerEventData eventData)
        {
            IHubDataDisplayer displayer = getDisplayer();
            if (displayer == null || starSystem == null)
            {
                return;
            }

            if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
            {
                displayer.PrimaryAction(starSystem);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                displayer.secondaryAction(starSystem);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IHubDataDisplayer displayer = getDisplayer();
            if (displayer != null && starSystem != null)
            {
                displayer.PointerEnterHub(starSystem);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IHubDataDisplayer displayer = getDisplayer();
            if (displayer != null && starSystem != null)
            {
                displayer.PointerExitHub(starSystem);
            }
        }

        private IHubDataDisplayer getDisplayer()
        {
            return starmapUI != null ? starmapUI.hubDataManager : null;
        }
        #endregion

        #region display
        /// <summary>
        /// On the starmap a hub is shown only while the system is visible to the faction.
        /// </summary>
        public void updateVisibility(Faction f)
        {
            bool visible = starSystem.IsVisible(f);
            if (starmapUI != null && gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
            }
            if (visible)
            {
                updateOwnerColour();
                updateLowerPowerState();
            }
        }

        /// <summary>
        /// Places the hub from the system's coordinates: (coords + margin) * scale, as
        /// StarmapUI.updateScale does.
        /// </summary>
        public void updatePosition()
        {
            if (starmapUI == null)
            {
                return;
            }
            float scale = starmapUI.getScale();
            Vector2 scaledMargin = starmapUI.getDisplayMargin();
            transform.localPosition = new Vector3(
                starSystem.coords.x * scale + scaledMargin.x,
                starSystem.coords.y * scale + scaledMargin.y,
                0f);
        }

        /// <summary>
        /// Shows the lines to the linked systems; a line is shown while both ends are visible to the
        /// local player. The selected hub also redraws the routes of the selected fleets.
        /// </summary>
        public void updateLinkLines()
        {
            if (starmapUI == null || starmapUI.links == null)
            {
                return;
            }

            Faction local = getLocalFaction();
            bool hereVisible = starSystem.IsVisible(local);
            for (int i = 0; i < starSystem.links.Count; i++)
            {
                StarSystem other = starSystem.links[i];
                Hub otherHub = starmapUI.findHub(other);
                if (otherHub == null)
                {
                    continue;
                }
                bool visible = hereVisible && other.IsVisible(local);
                starmapUI.links.showLink(starSystem, other, transform.localPosition, otherHub.transform.localPosition, visible);
            }

            if (starmapUI.getHighlightedHub() == this)
            {
                showSelectedFleetRouteLines();
            }
        }

        public void updateAccessibilityIcon()
        {
            if (inaccessibleIcon != null)
            {
                inaccessibleIcon.SetActive(!starSystem.isUsable);
            }
        }

        public void updateLowerPowerState()
        {
            if (lowPowerIcon != null)
            {
                lowPowerIcon.SetActive(starSystem.HasLowPower());
            }
        }

        /// <summary>
        /// Rebuilds the fleet and station icons. Other factions' fleets are shown only where the
        /// local player has sensor coverage; the local player's own fleets always. A fleet moving
        /// between systems also gets a transit icon on its way from its previous system.
        /// </summary>
        public void updateFleetIcons()
        {
            clearFleetIcons();
            if (starmapUI == null)
            {
                return;
            }

            Faction local = getLocalFaction();
            updateOwnerColour();

            if (starSystem.IsVisible(local))
            {
                bool coverage = starSystem.HasSensorCoverage(local);
                Transform parent = fleetIconContainer != null ? fleetIconContainer : transform;
                List<StarFleet> fleets = starSystem.GetFleets(null, false, true);
                for (int i = 0; i < fleets.Count; i++)
                {
                    StarFleet fleet = fleets[i];
                    if (fleet.ships.Count == 0 || (!coverage && fleet.faction != local))
                    {
                        continue;
                    }

                    Image template;
                    if (fleet.IsMainStationFleet())
                    {
                        template = starmapUI.stationWithSensorsTemplate != null && starSystem.GetSensorRange(fleet.faction) > 0
                            ? starmapUI.stationWithSensorsTemplate
                            : starmapUI.stationTemplate;
                    }
                    else if (fleet.GetStatus().Contains(StockItemStatus.Hyperspace))
                    {
                        template = starmapUI.fleetIconHyperspaceTemplate;
                    }
                    else
                    {
                        template = starmapUI.fleetIconTemplate;
                    }

                    if (template != null)
                    {
                        GameObject fleetIcon = Instantiate(template.gameObject, parent);
                        fleetIcon.SetActive(true);
                        Image image = fleetIcon.GetComponent<Image>();
                        if (image != null && fleet.faction != null)
                        {
                            image.color = fleet.faction.mapColor;
                        }
                        fleetIcons.Add(fleetIcon);
                    }

                    if (fleet.IsInTransit() && fleet.previousLocation != null &&
                        starmapUI.fleetIconHyperspaceTransitTemplate != null &&
                        starmapUI.findHub(fleet.previousLocation) != null)
                    {
                        FleetIconHyperspaceTransit transit = UIController.createFromTemplate<FleetIconHyperspaceTransit>(starmapUI.fleetIconHyperspaceTransitTemplate.gameObject);
                        transit.starmap = starmapUI;
                        transit.init(fleet);
                        transitIcons.Add(transit.gameObject);
                    }
                }
            }

            // The selected hub keeps its rally-point overlay in step with shipyard changes.
            if (starmapUI.getHighlightedHub() == this)
            {
                UpdateRallyPointOverlay();
            }
        }

        private void clearFleetIcons()
        {
            for (int i = 0; i < fleetIcons.Count; i++)
            {
                if (fleetIcons[i] != null)
                {
                    Destroy(fleetIcons[i]);
                }
            }
            fleetIcons.Clear();
            for (int i = 0; i < transitIcons.Count; i++)
            {
                if (transitIcons[i] != null)
                {
                    Destroy(transitIcons[i]);
                }
            }
            transitIcons.Clear();
        }
        #endregion

        #region rally point
        /// <summary>
        /// Draws a line from this system to the rally point of its outfitting station's shipyard,
        /// if it has one.
        /// </summary>
        public void UpdateRallyPointOverlay()
        {
            ClearRallyPointOverlay();
            if (starmapUI == null || starmapUI.rallyPointLinesContainer == null)
            {
                return;
            }

            ShipStock station = starSystem.GetOutfittingStation(null);
            if (station == null || station.shipyard == null)
            {
                return;
            }
            StarSystem rallyPoint = station.shipyard.GetRallyPoint();
            Hub target = rallyPoint != null ? starmapUI.findHub(rallyPoint) : null;
            if (target == null || target == this)
            {
                return;
            }

            rallyPointLine = Links.createSegment(starmapUI.rallyPointLinesContainer.gameObject, "Rally point " + starSystem.refName + " - " + rallyPoint.refName);
            Links.placeSegment(rallyPointLine, transform.localPosition, target.transform.localPosition, Links.lineWidth);
        }

        public void ClearRallyPointOverlay()
        {
            if (rallyPointLine != null)
            {
                Destroy(rallyPointLine);
            }
            rallyPointLine = null;
        }
        #endregion

        #region route lines
        /// <summary>
        /// Shows only the route of this fleet (while the pointer is over its entry).
        /// </summary>
        public void showSpecificFleetRouteLines(StarFleet fleet)
        {
            if (starmapUI == null || starmapUI.routeLines == null)
            {
                return;
            }
            starmapUI.routeLines.clear();
            if (fleet != null)
            {
                starmapUI.routeLines.showRoute(fleet);
            }
        }

        public void removeAllFleetRouteLines()
        {
            if (starmapUI != null && starmapUI.routeLines != null)
            {
                starmapUI.routeLines.clear();
            }
        }

        /// <summary>
        /// Shows the routes of the fleets selected in the hub data panel.
        /// </summary>
        public void showSelectedFleetRouteLines()
        {
            if (starmapUI == null || starmapUI.routeLines == null)
            {
                return;
            }
            starmapUI.routeLines.clear();
            if (starmapUI.hubDataManager == null)
            {
                return;
            }
            List<StarFleet> selected = starmapUI.hubDataManager.getSelectedFleets();
            for (int i = 0; i < selected.Count; i++)
            {
                starmapUI.routeLines.showRoute(selected[i]);
            }
        }
        #endregion

        private Faction getLocalFaction()
        {
            return state != null ? state.factionStates.localPlayerFaction : null;
        }

        private void updateOwnerColour()
        {
            if (icon == null || starSystem == null)
            {
                return;
            }
            List<Faction> owners = starSystem.GetOwners();
            icon.color = owners.Count > 0 ? owners[0].mapColor : Color.white;
        }

        private string getDisplayName()
        {
            if (state != null && state.campaignPackage != null && state.campaignPackage.starmapData != null)
            {
                return Localize.GetText(state.campaignPackage.starmapData.getStarmapDataTranslationKey(starSystem.refName) + "/displayName", starSystem.name);
            }
            return starSystem.name;
        }
    }
}
