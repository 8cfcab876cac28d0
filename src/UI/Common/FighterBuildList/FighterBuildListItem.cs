/*
 * One selectable fighter in the build list. It shows the ship's art, localized name and
 * description, its build cost with the base cost when the two differ, and an equip-all cost for
 * the whole hangar. Costs come from the carrier's HangarAssignment for this slot, and clicks route
 * back to the owning FighterBuildListController.
 */
using JALNERO.Core;

using UnityEngine;
using JALNERO.UI.Animation;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Database.Localization;
using UnityEngine.EventSystems;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using JALNERO.Core.GameState.Stock;
namespace JALNERO.UI.Common.FighterBuildList
{
    public class FighterBuildListItem : MonoBehaviour
    {
        public Image shipImage;
        public TextMeshProUGUI shipName;
        public TextMeshProUGUI shipDescription;
        public TextMeshProUGUI shipCost;
        public Image shipCostIcon;
        public GameObject shipOldCostContainer;
        public TextMeshProUGUI shipOldCost;   
        public GameObject equipAllContainer;
        public Button equipAllButton;
        public TextMeshProUGUI equipAllCost;
        public Image equipAllCostIcon;
        
        public Button buildButton;
        public int slotId;
        
        /// <summary>
        /// Price shown as the build cost; the controller compares it with the faction's funds.
        /// </summary>
        public int buildCostInt;
        public int buildCostIntBase;
        /// <summary>
        /// Base cost times the carrier's hangar capacity; the controller compares it with funds for
        /// the equip-all button.
        /// </summary>
        public int buildCostAllBase;
        private ShipData shipData;
        private FighterBuildListController fighterBuildListController;
        public void init(ShipData shipData, FighterBuildListController newFighterBuildListController, int slotId, bool showCostWithRefund = true)
        {
            // Carrier data and the hangar assignment are read through the controller, so its
            // hangarItemBuildController must be set before this runs.
            ShipData carrierShipData = newFighterBuildListController.hangarItemBuildController.getCarrier().getGameData<ShipData>();
            HangarAssignment hangarAssignment = newFighterBuildListController.hangarItemBuildController.getCarrier().hangarAssignment;
            this.slotId = slotId;
            this.shipData = shipData;
            shipImage.sprite = shipData.renderedSprite;
            shipName.text = Localize.GetText(shipData.getTranslationKey(nameof(shipData.displayName)), shipData.displayName);
            shipDescription.text = Localize.GetText(shipData.getTranslationKey(nameof(shipData.description)), shipData.displayName);
            fighterBuildListController = newFighterBuildListController;
            // With showCostWithRefund, the shown cost passes true as getCost's third argument
            // while the base cost uses the defaults, so the two can differ. Otherwise both costs
            // make the same call, so they are equal and the old cost stays hidden.
            if (showCostWithRefund)
            {
                buildCostInt = hangarAssignment.getCost(slotId, shipData, true);
                buildCostIntBase = hangarAssignment.getCost(slotId, shipData);
                // Example: a base cost of 50 on a carrier with hangerCapacity 4 gives 200.
                buildCostAllBase = hangarAssignment.getCost(slotId, shipData) * carrierShipData.hangerCapacity;
            }
            else
            {
                buildCostInt = hangarAssignment.getCost(slotId, shipData, false, true);
                buildCostIntBase = hangarAssignment.getCost(slotId, shipData, false, true);
                buildCostAllBase = hangarAssignment.getCost(slotId, shipData) * carrierShipData.hangerCapacity;
            }
            shipOldCost.text = buildCostIntBase.ToString();
            shipCost.text = buildCostInt.ToString();
            // The base cost appears only when it differs from the shown cost.
            if (buildCostInt != buildCostIntBase)
            {
                shipOldCostContainer.SetActive(true);
            }
            else
            {
                shipOldCostContainer.SetActive(false);
            }
            
            if (equipAllContainer != null)
            {
                // Equip-all appears only when the hangar holds more than one fighter and the
                // prefab has that container.
                if (carrierShipData.hangerCapacity > 1)
                {
                    equipAllContainer.SetActive(true);
                    equipAllCost.text = buildCostAllBase.ToString();
                }else
                {
                    equipAllContainer.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Button handlers; the controller applies the choice and closes the list.
        /// </summary>
        public void itemClickHandler()
        {
            fighterBuildListController.build(shipData);
        }
        public void itemClickAllHandler()
        {
            fighterBuildListController.buildAll(shipData);
        }

        
    }
}
