/*
 * Shows one refit loadout choice for a ship: its name, its refit cost, whether it is the current
 * loadout and whether its preset's tech is unlocked. Clicking an enabled option passes the loadout
 * to the owning ShipRow for confirmation; clicking a disabled one cancels the refit.
 */
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Modals.FleetSettings
{
	public class LoadoutOption : MonoBehaviour, IPointerClickHandler
	{
		public TextMeshProUGUI loadoutName;
		public TextMeshProUGUI loadoutCost;
		public Image loadoutCostIcon;
		public GameObject loadoutCostContainer;
		public ShipRow shipRow;		
		public Button button;
		public Image selectedImage;
		public GameObject missingTech;

		private LoadoutData loadout;

		public void Init(LoadoutData loadout, ShipStock forShip)
		{
			var state = JALNERO.Service<SupervisorService>.GetInstance().match.state;

			loadoutName.text = state.loadoutManager.GetName(loadout, forShip.getGameData<ShipData>());
			var cost = forShip.GetRefitCost(loadout);

			int funds = state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId);
			
			loadoutCost.text = cost.ToString();
			this.loadout = loadout;
			
			if (loadout == forShip.GetLoadout() || cost > funds)
			{
				button.interactable = false;
				// The cost text and icon turn red when the refit costs more than the local
				// player's funds.
				if (cost > funds)
				{
					loadoutCost.color = Color.red;
					loadoutCostIcon.color = Color.red;
				}
			}
			
			// The current loadout shows the selected marker in place of a cost.
			if (loadout == forShip.GetLoadout())
			{
				selectedImage.gameObject.SetActive(true);
				loadoutCostContainer.SetActive(false);
			}
			else
			{
				selectedImage.gameObject.SetActive(false);
				loadoutCostContainer.SetActive(true);
			}

			bool unlocked = state.tech.PresetIsUnlocked(state.factionStates.localPlayerFaction, loadout.shipPresetData);
			// Enabled only when the preset is unlocked, the loadout is not the current one and the
			// cost is affordable; for example, cost 300 with funds 250 stays disabled even when
			// unlocked.
			button.interactable = unlocked && loadout != forShip.GetLoadout() && cost <= funds;
			missingTech.SetActive(!unlocked);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (button.interactable)
			{
				shipRow.RefitConfirmHandler(loadout);
			}
			else
			{
				shipRow.RefitCancel();
			}
			
		}
	}
}
