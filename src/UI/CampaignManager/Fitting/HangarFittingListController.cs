/*
 * Rebuilds the list of hangar slot rows for a carrier. Each init destroys the old rows and clones
 * one row per hangar slot from the hidden template, filling it with that slot's fighter or the
 * unassigned look. SetAllFighterType pushes one fighter type to every existing row.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.Common.FighterBuildList;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting
{
    public class HangarFittingListController : MonoBehaviour
    {
        public HangarItemController hangarItemTemplate;
        public GameObject noItemsLabel;

        public List<HangarItemController> listedHangarItems = new List<HangarItemController>();

        
        public void init(ShipStock shipStock)
        {
            //Disable the template

            hangarItemTemplate.gameObject.SetActive(false);

            // Destroys the rows through a copy, then clears the live list, so the loop does not
            // depend on the list it empties.
            List<HangarItemController> items = new List<HangarItemController>(listedHangarItems);

            for (int i = 0; i < items.Count; i++)
            {
                Destroy(items[i].gameObject);
            }

            listedHangarItems.Clear();

            //Get the current data ship being worked with.
            ShipData data = shipStock.getGameData<ShipData>();

            //Run for each slot.
            for (int i = 0; i < data.hangerCapacity; i++)
            {
                
                ShipData fighterData = shipStock.hangarAssignment.getSlot(i);

                HangarItemController hic = UIController.createFromTemplate<HangarItemController>(hangarItemTemplate.gameObject);
                hic.init(i, fighterData, shipStock);
                listedHangarItems.Add(hic);

            }

            // Every slot gets a row, empty or not, so the label shows only when the ship has zero
            // hangar capacity.
            if(listedHangarItems.Count == 0)
            {
                noItemsLabel.SetActive(true);
            }
            else
            {
                noItemsLabel.SetActive(false);
            }
            
        }

        public void SetAllFighterType(ShipData shipData)
        {
            for (int i = 0; i < listedHangarItems.Count; i++)
            {
                listedHangarItems[i].setFighterType(shipData);
            }
        }
    }
}
