/*
 * Lists each fighter unlocked for the local player that can go into a carrier's hangar slot, and
 * greys out entries the carrier's faction cannot afford. init rebuilds the rows from ShipData.list
 * through FighterBuildListItem, which reads its costs from the hangar controller passed in;
 * funds-change events then refresh affordability. A row click calls build or buildAll, which hand
 * the choice to the hangar controller and hide the list.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using UnityEngine.UI;
namespace JALNERO.UI.Common.FighterBuildList
{
    public class FighterBuildListController : MonoBehaviour
    {
        public FighterBuildListItem fighterBuildListItemTemplate;
        /// <summary>
        /// Supplies the carrier, the slot and the free-build flag. It is set by init, which must
        /// run before any funds event reaches this list.
        /// </summary>
        public IHangerItemBuildController hangarItemBuildController;
        List<FighterBuildListItem> fighterBuildListItems;
        public GameObject noFighters;
        // Start is called before the first frame update
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.FundsChange += updateButtonFundsHandler;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.FundsChange -= updateButtonFundsHandler;
        }

        void updateButtonFundsHandler(object sender, GameEventArgs e)
        {
            // Only fund changes for the carrier's own faction affect the buttons.
            if (e.faction == hangarItemBuildController.getCarrier().getFaction())
            {
                updateButtonFunds(e.faction);
            }
        }
        void updateButtonFunds(Faction f)
        {
            // There is nothing to refresh before init, and when items are free the buttons keep
            // their current state.
            if (fighterBuildListItems !=null &&
                !hangarItemBuildController.ItemsAreFree())
            {
                for (int i =0; i<fighterBuildListItems.Count;i++)
                {   
                    // Example: with funds of 90, a buildCostInt of 100 disables the build button
                    // and turns its cost red. With funds of 100 the button is enabled, since an
                    // equal cost counts as affordable.
                    if (fighterBuildListItems[i].buildCostInt > Service<SupervisorService>.GetInstance().match.state.factionStates.getFunds(f.factionId))
                    {
                        fighterBuildListItems[i].buildButton.interactable = false;
                        fighterBuildListItems[i].shipCost.color = Color.red;
                        fighterBuildListItems[i].shipCostIcon.color = Color.red;
                    }
                    else
                    {
                        fighterBuildListItems[i].buildButton.interactable = true;
                        fighterBuildListItems[i].shipCost.color = Color.white;
                        fighterBuildListItems[i].shipCostIcon.color = Color.white;
                    }
                    // Equip-all is checked against the base cost times hangar capacity, separately
                    // from the single build.
                    if (fighterBuildListItems[i].equipAllButton != null)
                    {
                        if (fighterBuildListItems[i].buildCostAllBase > Service<SupervisorService>.GetInstance().match.state.factionStates.getFunds(f.factionId))
                        {
                            fighterBuildListItems[i].equipAllButton.interactable = false;
                            fighterBuildListItems[i].equipAllCost.color = Color.red;
                            fighterBuildListItems[i].equipAllCostIcon.color = Color.red;
                        }
                        else
                        {
                            fighterBuildListItems[i].equipAllButton.interactable = true;
                            fighterBuildListItems[i].equipAllCost.color = Color.white;
                            fighterBuildListItems[i].equipAllCostIcon.color = Color.white;
                        }
                    }
                }
            }
            
        }
        public void init(IHangerItemBuildController hangarItemBuildController, bool showCostWithRefund = true){
            fighterBuildListItemTemplate.gameObject.SetActive(false);
            this.hangarItemBuildController = hangarItemBuildController;            
            // On reuse, old rows are destroyed so that repeated init calls do not stack entries.
            if (fighterBuildListItems == null){
                fighterBuildListItems = new List<FighterBuildListItem>();
            }else{
                for (int i =0; i< fighterBuildListItems.Count; i++){
                    Destroy(fighterBuildListItems[i].gameObject);
                }
                fighterBuildListItems.Clear();
            }
            Match match = Service<SupervisorService>.GetInstance().match;
            {
                foreach(KeyValuePair<string, ShipData> pair in ShipData.list)
                {
                    // Unlock state is checked for the local player's faction, while affordability
                    // uses the carrier's faction.
                    if (match.state.tech.isUnlocked(match.state.factionStates.localPlayerFaction, pair.Value) &&
                        pair.Value.weightClass == WeightClass.Fighter)
                    {
                        FighterBuildListItem fighterBuildListItem = UIController.createFromTemplate(fighterBuildListItemTemplate.gameObject).GetComponent<FighterBuildListItem>();
                        fighterBuildListItem.init(pair.Value, this, hangarItemBuildController.getSlotId(), showCostWithRefund);
                        fighterBuildListItems.Add(fighterBuildListItem);
                    }                    
                }
            }

            // Each row's init sets its costs, so affordability is applied only after all rows
            // exist.
            updateButtonFunds(hangarItemBuildController.getCarrier().getFaction());
            // Shows the placeholder when no fighter passes the filter.
            noFighters.SetActive(fighterBuildListItems.Count == 0);
        }
        /// <summary>
        /// Hides the whole list after handing over the choice, so the picker closes on selection.
        /// </summary>
        public void build(ShipData shipData )
        {
            hangarItemBuildController.setNewBuild(shipData);
            gameObject.SetActive(false);
        }
        public void buildAll(ShipData shipData)
        {
            hangarItemBuildController.SetNewBuildAll(shipData);
            gameObject.SetActive(false);
        }
    }
}
