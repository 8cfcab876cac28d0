/*
 * Owns the loadout rows of the fitting screen: it rebuilds them from the match's loadout manager,
 * creates, saves and deletes loadouts, and hands the chosen one to the ship selection controller.
 * The selected loadout is held by that controller, not here, so getSelectedLoadout and each row's
 * state read it from there. Every change goes through updateList, which destroys and recreates all
 * rows. The list is also rebuilt whenever a PortFitting event fires.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;
using JALNERO.Core.Data.Ship;
using System.Linq;
using JALNERO.Core.Database.Localization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace JALNERO.UI.CampaignManager.Fitting.Loadouts
{
	/// <summary>
	/// Builds the list of loadouts for every unlocked, non-station hull that has at least one slot
	/// (in selection mode, the selected ship's hull only), and passes the chosen loadout to the ship selection controller.
	/// </summary>
	public class LoadoutListController : MonoBehaviour
	{
		public LoadoutButton loadoutButtonTemplate;
		public GameObject listContainer;
		public GameObject unavailableNotice;

		private IFittingShipSelectionController shipSelectionController;
		public List<LoadoutButton> loadoutButtons = new List<LoadoutButton>();

		/// <summary>
		/// Each LoadoutButton reads this to decide its cost display, its delete button and whether
		/// it can be clicked.
		/// </summary>
		public bool inConfigurationMode = false;
		public GameObject createButton;

		public LocalizedStringTable strategicStringTable;

		void Start()
		{
			SupervisorService.GetInstance().events.PortFitting += this.updateList;
		}

		void OnDestroy()
		{
			SupervisorService.GetInstance().events.PortFitting -= this.updateList;
		}

		/// <summary>
		/// The template is hidden so that only the copies made in updateList appear in the list.
		/// </summary>
		public void init(IFittingShipSelectionController ssc, bool useConfigurationMode)
		{
			shipSelectionController = ssc;
			inConfigurationMode = useConfigurationMode;
			loadoutButtonTemplate.gameObject.SetActive(false);
			updateList(null,null);
		}

		public void createNew()
		{
			// Records the selected ship's hull and the preset returned by its getShipPreset.
			// createNewBlank instead passes no ship data and a new preset holding only the hull's
			// prefab name.
			LoadoutData loadoutData = SupervisorService.GetInstance().match.state.loadoutManager.AddLoadout(shipSelectionController.getSelectedShip().getGameData<ShipData>(), SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction);
			loadoutData.displayName = "<" + Localize.GetTranslatedText("newLoadout", strategicStringTable) + ">";
			loadoutData.shipPresetData = shipSelectionController.getSelectedShip().getShipPreset();
			loadoutData.deleteable = true;

			Debug.Log(SupervisorService.GetInstance().match.state.loadoutManager.GetPresetCost(shipSelectionController.getSelectedShip().getShipPreset()));

			// Rebuilding first means the new loadout already has a row when selectLoadout
			// refreshes the rows' selected states.
			updateList(null, null);
			selectLoadout(loadoutData);
		}

		public void createNewBlank()
		{
			LoadoutData loadoutData = SupervisorService.GetInstance().match.state.loadoutManager.AddLoadout(null, SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction);
			loadoutData.displayName = "<" + Localize.GetTranslatedText("newLoadout", strategicStringTable) + ">";
			loadoutData.shipPresetData = new ShipPresetData() { shipPrefabName = shipSelectionController.getSelectedShip().getShipPreset().shipPrefabName };
			loadoutData.deleteable = true;
			updateList(null, null);
			selectLoadout(loadoutData);
		}

		/// <summary>
		/// Save the Selected Ship's PresetData to this loadout
		/// </summary>
		public void saveLoadout(LoadoutData loadout)
		{
			loadout.shipPresetData = shipSelectionController.getSelectedShip().getShipPreset(); //this gets the preset rather than the loadout
			updateList(null, null);
		}

		public void removeLoadout(LoadoutData loadout)
        {
			SupervisorService.GetInstance().match.state.loadoutManager.DeleteLoadout(loadout);
			updateList(null, null);
		}

		/// <summary>
		/// Adds the signed cost difference to the funds of the selected ship's faction. For
		/// example, 200 funds plus a difference of -300 gives -100, so the loadout is unaffordable.
		/// A sum of exactly 0 still counts as affordable.
		/// </summary>
		public bool canAffordLoadout(LoadoutData loadout)
        {
			if ((SupervisorService.GetInstance().match.state.factionStates.getFunds(shipSelectionController.getSelectedShip().getFaction().factionId)
                + SupervisorService.GetInstance().match.state.loadoutManager.GetCostDifference(shipSelectionController.getSelectedShip().getShipPreset(), loadout)) >= 0)
            {
				return true;
            }

			return false;
        }

		/// <summary>
		/// Update the list of loadouts based on the hull of the selected ship
		/// </summary>
		public void updateList(object sender, GameEventArgs e)
		{

			// clear the list
			for (int i = 0; i < loadoutButtons.Count; i++)
            {
				GameObject.Destroy(loadoutButtons[i].gameObject);
            }
			loadoutButtons.Clear();
			unavailableNotice.SetActive(false);

			State state = SupervisorService.GetInstance().match.state;
			
			// Find all available hull types
			List<ShipData> availableHulls = new List<ShipData>();

			
			// A hull qualifies when it has at least one slot, is unlocked for the local faction
			// and is not a station. In selection mode it must also be the selected ship's hull.
			// With no ship selected, the ?. yields null, no hull matches and the list ends up
			// empty.
			foreach (var shipDataEntry in ShipData.list)
			{
				if (shipDataEntry.Value.slots.Count > 0 && state.tech.isUnlocked(state.factionStates.localPlayerFaction, shipDataEntry.Value) && !shipDataEntry.Value.isStation
					&& (inConfigurationMode || shipDataEntry.Value == shipSelectionController.getSelectedShip()?.getGameData<ShipData>()))
				{
					availableHulls.Add(shipDataEntry.Value);
				}
			}
			
			// Find all loadouts for those hull types
			List<LoadoutData> availableLoadouts = new List<LoadoutData>();
			for (int i = 0; i < availableHulls.Count; i++)
			{
				//add all existing loadouts
				availableLoadouts.AddRange(state.loadoutManager.GetLoadouts(availableHulls[i].getPrefabName(), state.factionStates.localPlayerFaction)); 
			}

			// Make a button for each loadout
			for (int i = 0; i < availableLoadouts.Count; i++)
			{
				LoadoutButton button = UIController.createFromTemplate<LoadoutButton>(loadoutButtonTemplate.gameObject, true);
				button.init(this, availableLoadouts[i], shipSelectionController);
				for (int j = 0; j < loadoutButtons.Count; j++)
                {
					// Logs a warning when a new row's turrets collection is the very same
					// reference as that of a row already listed, meaning two loadouts share one
					// turret collection.
					if (loadoutButtons[j].loadoutData.shipPresetData.turrets == availableLoadouts[i].shipPresetData.turrets)
						UnityEngine.Debug.LogWarning("Reused loadout ref!");
				}
				loadoutButtons.Add(button);
			}

			// Moves the create button to the end of its parent's children so it stays after the
			// freshly created rows.
			createButton.transform.SetAsLastSibling();
		}

		public void selectFirstLoadout()
		{
			// First throws when no rows exist, so call this only after updateList has produced at
			// least one row.
			selectLoadout(loadoutButtons.First().loadoutData);

		}

		/// <summary>
		/// Select the active loadout
		/// </summary>
		public void selectLoadout(LoadoutData loadoutData)
		{
			shipSelectionController.setSelectedLoadout(loadoutData);
			updateSelectedStates();
			// The list hides itself once a choice is made.
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Updates which loadout button shows up as selected
		/// </summary>
		public void updateSelectedStates()
		{
			for (int i = 0; i < loadoutButtons.Count; i++)
			{
				loadoutButtons[i].updateSelectedState();
			}
		}

		public LoadoutData getSelectedLoadout()
		{
			return shipSelectionController.getSelectedLoadout();
		}

		public bool isShipDifferentToLoadout()
		{
			// True when Compare reports that the selected loadout's preset and the selected ship's
			// current preset do not match. Both a selected loadout and a selected ship are
			// required.
			return !(SupervisorService.GetInstance().match.state.loadoutManager.Compare(getSelectedLoadout().shipPresetData, shipSelectionController.getSelectedShip().getShipPreset()));
		}
	}
}
