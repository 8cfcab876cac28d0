/*
 * Runs the build button of an empty hangar slot. It shows the slot's fighter sprite and cost, and
 * enables the button only when the selected carrier's faction can afford that cost. A press
 * deducts the cost and asks the carrier's hangar to build a new squadron, which then fills the
 * HangarItem. The match state comes from SupervisorService in Awake, or in init if init runs
 * first. While the object exists it listens to FundsChange, re-checking affordability only when
 * exactly one carrier is selected and the event is for its faction. setNewBuild stores a new type
 * in the carrier's hangar assignment and hands it to the HangarItem, which refreshes and tries to
 * build.
 */
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Data.Ship;
using TMPro;
using JALNERO.Core;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Common.FighterBuildList;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class HangarItemBuildController : MonoBehaviour, IHangerItemBuildController
    {
        public HangarItem hangarItem;
        public Image buildImage;
        public Image buildImageUnavailable;
        public GameObject buildCostContainer;
        public TextMeshProUGUI buildCost;
        /// <summary>
        /// Last cost computed by setUpBuildButton. buildButtonHandler charges it and
        /// cancelBuildHandler refunds it.
        /// </summary>
        public int buildCostInt;
        public Button buildButton;
        public FighterBuildListController fighterBuildListController;
        public int slotId;
        State state;

        private void Awake()
        {
            state = SupervisorService.GetInstance().match.state;
        }
        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so no handler remains on a destroyed
            // slot.
            SupervisorService.GetInstance().events.FundsChange += updateButtonFundsHandler;

        }
        private void OnDestroy()
        {
            SupervisorService.GetInstance().events.FundsChange -= updateButtonFundsHandler;
        }
        private void Update()
        {

        }

        void updateButtonFundsHandler(object sender, GameEventArgs e)
        {
            // Ignores fund changes when several or no carriers are selected, or when the event is
            // for another faction.
            if (hangarItem.carrierManagerController.selectedCarrier.Count == 1 && e.faction == hangarItem.carrierManagerController.selectedCarrier[0].getFaction())
            {
                updateButtonFunds(e.faction);
            }
        }

        void updateButtonFunds(JALNERO.Core.Data.Faction f)
        {
            // Equal funds still allow building: a cost of 50 with 50 funds leaves the button
            // enabled.
            if (buildCostInt > state.factionStates.getFunds(f.factionId))
            {
                buildButton.interactable = false;
            }
            else
            {
                buildButton.interactable = true;
            }
        }

        public void init(HangarItem hangarItem, int slotId)
        {
            // init can run before Awake, for instance on an inactive object, so the state is
            // fetched here if it is still missing.
            if (state == null)
            {
                state = SupervisorService.GetInstance().match.state;
            }
            
            fighterBuildListController.gameObject.SetActive(false);
            this.hangarItem = hangarItem;
            this.slotId = slotId;
            setUpBuildButton();
        }

        public void setNewBuild(ShipData shipData)
        {
            getCarrier().hangarAssignment.setSlot(slotId, shipData);
            hangarItem.setFighterType(shipData);
            fighterBuildListController.gameObject.SetActive(false);
        }

        public void setUpBuildButton()
        {
            buildButton.gameObject.SetActive(true);
            if (hangarItem.getFighterType() != null)
            {
                HangarAssignment hangarAssignment = getCarrier().hangarAssignment;

                buildImage.gameObject.SetActive(true);
                buildCostContainer.gameObject.SetActive(true);
                buildImageUnavailable.gameObject.SetActive(false);

                buildImage.sprite = hangarItem.getFighterType().renderedSprite;

                // The cost depends on both the slot and the fighter type, as reported by the
                // carrier's hangar assignment.
                buildCostInt = hangarAssignment.getCost(slotId, hangarItem.getFighterType());
                buildCost.text = buildCostInt.ToString();

                // Reads the first selected carrier, so a carrier must be selected when the button
                // is set up.
                updateButtonFunds(hangarItem.carrierManagerController.selectedCarrier[0].getFaction());
            }
            else
            {
                buildImage.gameObject.SetActive(false);
                buildCostContainer.gameObject.SetActive(false);
                buildImageUnavailable.gameObject.SetActive(true);
            }
        }

        public void buildButtonHandler()
        {
            if (hangarItem.getFighterType() != null)
            {
                // A carrier without a location builds nothing.
                if (hangarItem.carrierManagerController.selectedCarrier[0].getLocation() != null)
                {
                    JALNERO.Core.Data.Faction f = hangarItem.carrierManagerController.selectedCarrier[0].getFaction();
                    // Funds are checked again at press time rather than trusting the button's
                    // state; the cost is then added as a negative amount.
                    if (buildCostInt <= state.factionStates.getFunds(f.factionId))
                    {
                        state.factionStates.addToFunds(f.factionId, 0 - buildCostInt);
                        Squadron newSquadron = hangarItem.carrierManagerController.selectedCarrier[0].ops.hangar.buildNewSquadron(hangarItem.getFighterType().prefabName);
                        // Re-initializing the HangarItem with the new squadron switches it to the
                        // alive view.
                        hangarItem.init(newSquadron, hangarItem.getSlotId());
                    }
                }
            }
        }

        public void cancelBuildHandler()
        {
            // Refunds buildCostInt, the cost last set up for this slot, and then retires the
            // unfinished squadron.
            if (hangarItem.getFighterType() != null && hangarItem.squadron.underConstruction == true && hangarItem.isDocked() == true)
            {
                JALNERO.Core.Data.Faction f = hangarItem.carrierManagerController.selectedCarrier[0].getFaction();
                state.factionStates.addToFunds(f.factionId, buildCostInt);

                hangarItem.retire();
            }
        }

        public void changeButtonHandler()
        {
            fighterBuildListController.gameObject.SetActive(true);
            fighterBuildListController.init(this, false);
        }

        public void refundBuild()
        {

        }

        /// <summary>
        /// Returns null unless exactly one carrier is selected. setUpBuildButton and setNewBuild
        /// use the result directly.
        /// </summary>
        public ShipStock getCarrier()
        {
            if (hangarItem.carrierManagerController.selectedCarrier.Count == 1)
            {
                return hangarItem.carrierManagerController.selectedCarrier[0];
            }
            else
            {
                return null;
            }
        }

        public int getSlotId()
        {
            return slotId;
        }

        public bool ItemsAreFree()
        {
            return false;
        }

        public void SetNewBuildAll(ShipData shipData)
        {
        }
    }
}
