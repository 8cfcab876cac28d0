/*
 * Fills the refit selector with one LoadoutOption for each loadout that the loadout manager
 * returns for the ship's prefab and the local player faction. Options from a previous Init are
 * destroyed first, new clones are placed beside the hidden template, and a notice is shown when
 * the only loadout is the one already fitted.
 */
using System.Collections.Generic;
using JALNERO.Core.Campaign;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using TMPro;
using UnityEngine;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Modals.FleetSettings
{
	public class RefitSelectorController : MonoBehaviour
	{

		public LoadoutOption loadoutOptionTemplate;
        public TextMeshProUGUI noLoadouts;
        public List<LoadoutOption> loadoutOptions = new List<LoadoutOption>();
        private LoadoutData loadout;

        public void Init(ShipStock forShip)
        {
            loadoutOptionTemplate.gameObject.SetActive(false);
            
            for (int i = 0; i < loadoutOptions.Count; i++)
            {
                Destroy(loadoutOptions[i].gameObject);
            }
            
            loadoutOptions.Clear();

            List<LoadoutData> loadouts = SupervisorService.GetInstance().match.state.loadoutManager.GetLoadouts(forShip.getGameData<ShipData>().getPrefabName(), SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction);

            for (int i = 0; i < loadouts.Count; i++)
            {
                var newLoadoutOption = UIController
                    .createFromTemplate<LoadoutOption>(this.loadoutOptionTemplate.gameObject, true, true);
                    
                newLoadoutOption.gameObject.SetActive(true);
                // Clones go under the template's parent, so the template's container acts as the
                // list.
                newLoadoutOption.transform.SetParent(loadoutOptionTemplate.transform.parent);
                newLoadoutOption.Init(loadouts[i],forShip);
                loadoutOptions.Add(newLoadoutOption);
            }

            // A single loadout equal to the current one means no other refit exists; two or more
            // loadouts, or one different loadout, hide the notice.
            if (loadouts.Count == 1 && loadouts[0] == forShip.GetLoadout())
            {
                noLoadouts.gameObject.SetActive(true);
            }
            else
            {
                noLoadouts.gameObject.SetActive(false);
            }
        }
	}
}
