/*
 * Shows one saved loadout as a row in a list, with its hull sprite, name, default and missing-tech
 * markers, a cost figure, selected-state buttons and an inline rename form. LoadoutListController
 * creates each row and calls init on it. Whenever the selection changes, the controller calls
 * updateSelectedState on every row. The row's buttons send save, select and remove back to that
 * controller, which then rebuilds the list. The cost shown and whether the row can be clicked
 * depend on configuration mode and on the ship held by the ship selection controller.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.Loadouts
{
	public class LoadoutButton : MonoBehaviour
	{
		public LoadoutListController loadoutController;
		public LoadoutData loadoutData;
		public TextPrinter loadoutName;
		public Image hullImage;
		public InputField nameField;
		public Button deleteButton;
		public Button saveButton;
		public Image selectedImage;

		public TextMeshProUGUI costLabel;
		public GameObject costIcon;
		public Button ourButton;
		public GameObject defaultIcon;
		public GameObject missingTechIcon;
		public LoadoutManager loadoutManager;
		private IFittingShipSelectionController shipSelectionController;

		/// <summary>
		/// Must run before the row is used, because it caches the loadout manager from the current
		/// match state and OnEnable relies on it. It ends by showing the missing-tech marker when
		/// the local faction has not unlocked the loadout's preset.
		/// </summary>
		public void init(LoadoutListController loadoutController, LoadoutData loadoutData, IFittingShipSelectionController shipSelectionController)
		{
			State state = JALNERO.Service<SupervisorService>.GetInstance().match.state;
			loadoutManager = state.loadoutManager;
			this.loadoutController = loadoutController;
			this.loadoutData = loadoutData;
			this.shipSelectionController = shipSelectionController;
			hullImage.sprite = loadoutData.getShipData().renderedSprite;
			loadoutName.text = loadoutManager.GetName(loadoutData, loadoutData.getShipData());

			updateSelectedState();

			if (loadoutManager.IsDefault(loadoutData))
			{
				defaultIcon.SetActive(true);
            }
			else
			{
				defaultIcon.SetActive(false);
			}

			missingTechIcon.SetActive(!state.tech.PresetIsUnlocked(state.factionStates.localPlayerFaction, loadoutData.shipPresetData));

		}

		public void OnEnable()
		{
			// Does nothing until init has supplied loadoutData, since loadoutManager is also set
			// only there. After that, every re-enable refreshes the name.
			if (loadoutData != null)
				loadoutName.text = loadoutManager.GetName(loadoutData, loadoutData.getShipData());
		}

		public void saveChanges()
		{
			loadoutController.saveLoadout(loadoutData);
		}

		public void selectLoadout()
		{
			if (loadoutController.getSelectedLoadout() != loadoutData)
				loadoutController.selectLoadout(loadoutData);
		}

		/// <summary>
		/// Writes the typed text straight into the loadout and shows it unchanged, rather than
		/// going through loadoutManager.GetName as init does.
		/// </summary>
		public void nameEntered()
		{
			loadoutData.displayName = nameField.text;
			loadoutName.text = loadoutData.displayName;
			hideForm();
		}

		public void hideForm()
		{
			nameField.gameObject.SetActive(false);
			loadoutName.gameObject.SetActive(true);
		}

		public void showForm()
		{
			nameField.gameObject.SetActive(true);
			nameField.text = loadoutData.displayName;
			nameField.ActivateInputField();
			loadoutName.gameObject.SetActive(false);
		}

		/// <summary>
		/// Recomputes the selected marker, delete button, cost label and clickability together. The
		/// delete button shows only on the selected row, and only when the loadout is deleteable
		/// and the list is in configuration mode. The save button is hidden in every branch.
		/// </summary>
		public void updateSelectedState()
		{
			bool needsFunds = false;

			if (loadoutController.getSelectedLoadout() == loadoutData)
			{
				selectedImage.gameObject.SetActive(true);
				if (loadoutData.deleteable && loadoutController.inConfigurationMode)
				{
					deleteButton.gameObject.SetActive(true);
				}
				else
				{
					deleteButton.gameObject.SetActive(false);
				}
					saveButton.gameObject.SetActive(false);
			}
			else
			{
				selectedImage.gameObject.SetActive(false);
				deleteButton.gameObject.SetActive(false);
				saveButton.gameObject.SetActive(false);
			}

			// In configuration mode the label shows the preset's full cost. When selecting a
			// loadout it shows the cost difference negated, so a difference of -300 reads as 300.
			// This is the same signed value that canAffordLoadout adds to the faction's funds.
			int moneyDifference = 0;
			int cost = 0;
			if (shipSelectionController != null) //LoadoutButtons in the configuration mode have no selected ship (selecting loadout screen has)
			{
				if (loadoutController.inConfigurationMode)
					cost = SupervisorService.GetInstance().match.state.loadoutManager.GetPresetCost(loadoutData.shipPresetData);
				else if (shipSelectionController.getSelectedShip() != null) // none yet when the selector first opens
					moneyDifference = SupervisorService.GetInstance().match.state.loadoutManager.GetCostDifference(shipSelectionController.getSelectedShip().getShipPreset(), loadoutData);
			}

			if (cost != 0)
			{
				costLabel.gameObject.SetActive(true);
				costIcon.gameObject.SetActive(true);
				costLabel.text = cost.ToString();
			}
			else if (moneyDifference != 0 && !needsFunds)
			{
				costLabel.gameObject.SetActive(true);
				costIcon.gameObject.SetActive(true);
				costLabel.text = (-moneyDifference).ToString();
			}
			else
			{
				costLabel.gameObject.SetActive(false);
				costIcon.gameObject.SetActive(false);
			}

			if (loadoutController.inConfigurationMode)
			{
				ourButton.interactable = true;
			} 
			else
            {
				// Outside configuration mode shipSelectionController is dereferenced here, so it
				// must be set. With no ship selected yet, every row stays clickable. Otherwise a
				// row is disabled when the faction cannot pay for switching to it.
				if (shipSelectionController.getSelectedShip() == null || loadoutController.canAffordLoadout(loadoutData))
				{
					ourButton.interactable = true;
				}
				else
				{
					ourButton.interactable = false;
				}
            }

			// Closes any open rename form whenever the row is refreshed.
			hideForm();

		}

		public void removeLoadout()
		{
			loadoutController.removeLoadout(loadoutData);
		}
	}
}
