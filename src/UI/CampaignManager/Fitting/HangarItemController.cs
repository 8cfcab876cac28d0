/*
 * Represents one hangar slot row. It shows the fighter assigned to the slot or an unassigned
 * placeholder, and it opens the fighter build list to choose a type. The choice is written into
 * the carrier's hangar assignment, through setSlotFree when freeItems is set and through setSlot
 * otherwise. A HangarFitting event for the carrier follows every write, so preview lists rebuild.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Common.FighterBuildList;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting
{
    public class HangarItemController : MonoBehaviour, IHangerItemBuildController
    {
        public FighterBuildListController fighterBuildListController;
        public int slotId;
        public TextMeshProUGUI fighterName;
        public Image fighterImage;

        public TextMeshProUGUI fighterNameUnassigned;
        public Image fighterImageUnassigned;

        public HangarFittingListController hangarFittingListController;

        /// <summary>
        /// Picks setSlotFree over setSlot and is reported to the build list through ItemsAreFree.
        /// </summary>
        public bool freeItems = true;

        private ShipStock carrier;

        /// <summary>
        /// The build list stays hidden until changeButtonHandler opens it.
        /// </summary>
        void Awake()
        {
            fighterBuildListController.gameObject.SetActive(false);
        }

        public ShipStock getCarrier()
        {
            return carrier;
        }
        
        public void init(int slotId, ShipData shipData, ShipStock parentShip)
        {
            this.slotId = slotId;
            carrier = parentShip;

            setFighterType(shipData);
        }

        /// <summary>
        /// A null type shows the unassigned name and image instead; the assigned and unassigned
        /// pairs are always toggled opposite each other.
        /// </summary>
        public void setFighterType(ShipData shipData)
        {
            
            if (shipData != null)
            {
                fighterName.gameObject.SetActive(true);
                fighterImage.gameObject.SetActive(true);

                fighterName.text = shipData.displayName;
                fighterImage.sprite = shipData.renderedSprite;

                fighterNameUnassigned.gameObject.SetActive(false);
                fighterImageUnassigned.gameObject.SetActive(false);
            } else
            {
                fighterName.gameObject.SetActive(false);
                fighterImage.gameObject.SetActive(false);

                fighterNameUnassigned.gameObject.SetActive(true);
                fighterImageUnassigned.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Writes the stock first, then updates this row, then fires the event, so listeners read
        /// the new assignment.
        /// </summary>
        public void setNewBuild(ShipData shipData)
        {
            if (freeItems)
            {
                getCarrier().hangarAssignment.setSlotFree(slotId, shipData);
            }
            else
            { 
                getCarrier().hangarAssignment.setSlot(slotId, shipData);
            }
            setFighterType(shipData);

            Service<SupervisorService>.GetInstance().events.FireHangarFitting(getCarrier());
            
        }

        /// <summary>
        /// Writes every slot from 0 to capacity minus one; for example, capacity 6 fills slots 0
        /// through 5. All rows are then updated through the parent list, and one event is fired for
        /// the whole change.
        /// </summary>
        public void SetNewBuildAll(ShipData shipData)
        {
            int capacity = getCarrier().getGameData<ShipData>().hangerCapacity;

            for (int i = 0; i < capacity; i++)
            {
                if (freeItems)
                {
                    getCarrier().hangarAssignment.setSlotFree(i, shipData);
                }
                else
                {
                    getCarrier().hangarAssignment.setSlot(i, shipData);
                }
            }

            hangarFittingListController.SetAllFighterType(shipData);

            Service<SupervisorService>.GetInstance().events.FireHangarFitting(getCarrier());
        }

        /// <summary>
        /// Passes this row to the build list so that the list can report a chosen type back to it.
        /// </summary>
        public void changeButtonHandler()
        {
            fighterBuildListController.gameObject.SetActive(true);
            fighterBuildListController.init(this);
        }

        public int getSlotId()
        {
            return slotId;
        }

        public bool ItemsAreFree()
        {
            return freeItems;
        }
    }
}
