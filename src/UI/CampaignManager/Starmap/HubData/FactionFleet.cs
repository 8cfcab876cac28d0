/*
 * Shows one fleet as a collapsible row of FleetItem icons, with a name, a selection check, retreat
 * and repair markers, and a drop target for ships dragged in from other rows. init(StarFleet)
 * binds a real fleet and restores its contents and saved expanded state. The preset overload
 * builds a read-only preview and leaves fleet null. Both overloads clear the old icons first and
 * destroy the row when no icon was added. Renaming, selection and drops are offered only for the
 * local player's fleets. Selection is stored in HubDataManager, which this row queries to draw its
 * highlight.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Weapons;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Common;
using UnityEngine.Events;
using JALNERO.UI.CampaignManager.Fitting;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FactionFleet : MonoBehaviour, IDropHandler
    {
        public GameObject nameRowContainer;
        public FactionContainer factionContainer;
        public GameObject fleetItemTemplate;
        public StarFleet fleet;
        public Faction faction;
        public FleetDropper fleetDropper;
        public TextMeshProUGUI fleetName;
        public TMP_InputField fleetNameField;
        public Image fleetNameHoverImage;
        public Image selected;
        public GameObject repairIcon;
        public Image selectedCheck;
        public HubDataManager hubDataManager;
        /// <summary>
        /// Icons made by the last init. clearExisting destroys and empties them before each
        /// rebuild.
        /// </summary>
        public List<FleetItem> fleetItems = new List<FleetItem>();
        public GameObject checkBox;
        public GameObject retreatingBox;
        public GameObject fleetItemContainer;
        public GameObject fleetManagerButton;

        public GameObject arrowContainer;

        public GameObject expandedArrow;
        public GameObject contractedArrow;

        /// <summary>
        /// The expand or contract tween now running, kept so that a new one can cancel it.
        /// </summary>
        LTDescr expandTween;

        public RectTransform layoutRoot;

        void Start()
        {
            this.fleetItemTemplate.SetActive(false);
        }

        public void checkboxClick()
        {
            // Selection is owned by HubDataManager. This click passes false, while
            // FactionContainer.init passes true when it restores earlier selections.
            this.hubDataManager.selectFleet(this, false);
        }

        public void FleetManagerButtonHandler()
        {
            SupervisorService.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.FleetSettings, this.fleet);
        }

        public void updateSelectionStatus()
        {
            // The highlight and the check mark both follow whether the shared selection holds this
            // fleet.
            bool isSelected = this.hubDataManager.selectedFleets.ContainsKey(this.fleet);
            selected.gameObject.SetActive(isSelected);
            selectedCheck.gameObject.SetActive(isSelected);
        }

        /// <summary>
        /// Rebuilds from the fleet already bound and is called after ships move in or out. Preview
        /// rows have no fleet, so they only log an error.
        /// </summary>
        public void init()
        {
            if (this.fleet != null)
            {
                init(this.fleet);
            }
            else
            {
                Debug.LogError("No fleet specified");
            }
        }

        public void ToggleExpand()
        {
            // Preview rows cannot expand. The fleet's saved expanded flag, not the arrow visuals,
            // picks the direction.
            if (this.fleet != null)
            {
                if (fleet.GetGameData().expanded)
                {
                    Contract();
                    return;
                }
                Expand();
            }
        }

        public void Expand()
        {
            expandedArrow.SetActive(true);
            contractedArrow.SetActive(false);

            // Cancelling an unfinished tween stops two tweens from writing the scale at once, for
            // example after two clicks within 0.2 seconds.
            if(expandTween != null)
            {
                LeanTween.cancel(expandTween.id);
            }

            // Tweens only the container's height scale from 0 to 1 over 0.2 seconds. The layout is
            // rebuilt on each step so the rows below move along with it.
            expandTween = LeanTween.value(0, 1, 0.2f).setOnUpdate((float value) =>
            {
                fleetItemContainer.transform.localScale = new Vector3(1f, value, 1f);
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoot);
            });
            // The flag is saved on the fleet, and init later restores it without animating.
            fleet.SetExpanded(true);
        }

        public void Contract()
        {
            expandedArrow.SetActive(false);
            contractedArrow.SetActive(true);
            if (expandTween != null)
            {
                LeanTween.cancel(expandTween.id);
            }

            expandTween = LeanTween.value(1, 0, 0.2f).setOnUpdate((float value) =>
            {
                fleetItemContainer.transform.localScale = new Vector3(1f, value, 1f);
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoot);
            });
            fleet.SetExpanded(false);
        }

        public void init(StarFleet fleet)
        {
            arrowContainer.SetActive(true);
            // On rebuild the saved state is applied at once through the scale, with no tween.
            if (fleet.GetGameData().expanded)
            {
                expandedArrow.SetActive(true);
                contractedArrow.SetActive(false);
                fleetItemContainer.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                expandedArrow.SetActive(false);
                contractedArrow.SetActive(true);
                fleetItemContainer.transform.localScale = new Vector3(1f, 0f, 1f);
            }
            this.clearExisting();
            this.faction = fleet.faction;
            this.fleet = fleet;
            // Icons are sorted by the ship data's weightClass, ascending.
            var shipList = fleet.GetList().OrderBy(x => x.getGameData<ShipData>().weightClass).ToList();

            for (int i = 0; i < shipList.Count; i++)
            {
                var newObject = Instantiate(fleetItemTemplate);
                // Parented next to the template so the icons fall into the same layout.
                newObject.transform.SetParent(fleetItemTemplate.transform.parent, false);
                newObject.SetActive(true);

                FleetItem newSlot = newObject.GetComponent<FleetItem>();
                newSlot.init(shipList[i], fleet.location, fleet.faction);

                fleetItems.Add(newSlot);
            }

            // Other factions' rows hide the rename hover, the checkbox and the manager button. For
            // the local player, the checkbox is also hidden while the fleet is retreating.
            if (this.fleet.faction != SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                this.fleetNameHoverImage.enabled = false;
                this.selectedCheck.transform.parent.gameObject.SetActive(false);
                this.fleetManagerButton.SetActive(false);
            }
            else
            {
                this.fleetNameHoverImage.enabled = true;
                this.selectedCheck.transform.parent.gameObject.SetActive(!fleet.IsRetreating());
                this.fleetManagerButton.SetActive(true);
            }

            // Configure the fleet name
            this.fleetNameField.gameObject.SetActive(false);
            // Prefills the edit field without firing its change callbacks.
            this.fleetNameField.SetTextWithoutNotify(fleet.GetName());
            this.fleetName.text = fleet.GetName();

            this.retreatingBox.SetActive(fleet.IsRetreating());

            // An empty fleet gets no row. Unity delays Destroy until the end of the frame, so the
            // rest of init still runs.
            if (this.fleetItems.Count == 0)
            {
                Destroy(this.gameObject);
            }

            // The repair icon shows only when the fleet has damaged ships and the system's station
            // has a shipRepairRate above 0. If there is no station, no icon is shown.
            var station = fleet.location.GetStation(null, false);
            // If this fleet has damaged ships and the system has a space station with repairs available
            if (fleet.HasDamagedShips() && station != null && station.getStrategicEffects().shipRepairRate > 0)
            {
                this.repairIcon.SetActive(true);
            }
            else
            {
                this.repairIcon.SetActive(false);
            }
        }

        /// <summary>
        /// The name row, arrows and manager button are hidden because a preview has no fleet to
        /// rename, expand or manage.
        /// </summary>
        public void init(List<ItemGroupData> ships, Faction f, StarSystem location)
        {
            this.clearExisting();
            arrowContainer.SetActive(false);
            fleetManagerButton.SetActive(false);
            nameRowContainer.SetActive(false);
            this.faction = f;
            this.fleet = null;

            for(int i = 0; i < ships.Count; i++)
            {
                for(int j = 0; j < ships[i].items.Count; j++)
                {
                    // Presets whose prefab name does not resolve to ShipData are skipped. The
                    // others get one icon per unit of count, so an entry with count 3 gives three
                    // icons.
                    if(GameDataGlobal.find<ShipData>(ships[i].items[j].shipPresetData.shipPrefabName) != null)
                    {
                        for (int k = 0; k < ships[i].items[j].count; k++)
                        {
                            var newObject = Instantiate(fleetItemTemplate);
                            newObject.transform.SetParent(fleetItemTemplate.transform.parent, false);
                            newObject.SetActive(true);

                            FleetItem newSlot = newObject.GetComponent<FleetItem>();
                            newSlot.init(ships[i].items[j].shipPresetData, location, f);

                            fleetItems.Add(newSlot);
                        }
                    }
                }
            }

            this.fleetNameHoverImage.enabled = false;
            this.selectedCheck.transform.parent.gameObject.SetActive(false);
            this.fleetNameField.gameObject.SetActive(false);
            this.fleetName.text = "";
            this.retreatingBox.SetActive(false);

            if (this.fleetItems.Count == 0)
            {
                Destroy(this.gameObject);
            }

            this.repairIcon.SetActive(false);
        }

        public void activateEditField()
        {
            // Renaming is offered only for the local player's fleets.
            if (this.fleet.faction == SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                this.fleetNameField.gameObject.SetActive(true);

                this.fleetNameField.Select();

                // Paired with the false event fired in endEdit.
                SupervisorService.GetInstance().events.FireEditFieldActive(true);
            }
        }

        public void endEdit()
        {
            this.fleet.SetName(this.fleetNameField.text);
            // The label is read back from the fleet after SetName, not from the typed text, so it
            // shows the name the fleet stored.
            this.fleetName.text = this.fleet.GetName();
            this.fleetNameField.gameObject.SetActive(false);
            SupervisorService.GetInstance().events.FireEditFieldActive(false);
        }

        private void clearExisting()
        {
            for(int i = 0; i < fleetItems.Count; i++)
            {
                // Destroy is delayed, so the list is cleared as well. Otherwise the empty check at
                // the end of init would still count the old icons.
                Destroy(fleetItems[i].gameObject);
            }

            this.fleetItems.Clear();
        }

        public void OnDrop(PointerEventData data)
        {
            // FleetItemDragHandler sets this when a drag starts. The object carries the dragged
            // FleetItem.
            GameObject dropped = FleetItemDragHandler.itemBeingDragged;

            if (dropped != null && this.fleet.faction == SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                // Add the dropped ship to the fleet
                FleetItem droppedFleetItem = dropped.gameObject.GetComponent<FleetItem>();
                List<ShipStock> ship = new List<ShipStock>() { droppedFleetItem.getShip() };
                this.fleet.Add(ship);

                // Remove that ship from the previous faction
                droppedFleetItem.factionFleet.init();

                // This row is rebuilt after the source row, so both show the ship's new place.
                this.init();

                // Hides the new-fleet drop zone now that the ship has landed here.
                fleetDropper.transform.parent.gameObject.SetActive(false);

                factionContainer.UpdateButtons();
            }
        }
    }
}
