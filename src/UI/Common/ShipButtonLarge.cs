/*
 * A ship entry in a selection list, filled by one of three init overloads: an owned ship stock, a
 * loadout design, or a bare hull ShipData. Which of databaseShip, loadoutData and shipData end up
 * set decides several things: the locked state, the mark number, what a click passes to the
 * IShipSelectController, and what updateHighlightState compares. Every path reads
 * SERVICE.match.state, so init must run before UpdateName, UpdateResearchedState or
 * updateLockedState.
 */
namespace JALNERO.UI.Common {
	using JALNERO.Core;
	using JALNERO.Core.Data;
	using JALNERO.Core.Data.Ship;
	using JALNERO.Core.Database;
	using JALNERO.Core.GameState;
	using JALNERO.Core.GameState.Stock;
	using JALNERO.Core.Supervisor;
	using JALNERO.Core.Tactical.Tutorial;
	using DF.Service;
	using JALNERO.UI.Interfaces;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using TMPro;
	using JALNERO.Core.Tactical.Ship;
	
	public class ShipButtonLarge : MonoBehaviour, IPointerClickHandler, ISelectable {
		public OperationsControl ops;
		public ShipData shipData;
		public LoadoutData loadoutData;
		public DatabaseShip databaseShip;

		public TextMeshProUGUI loadoutName, hullName, loadoutNameShadow, hullNameShadow;
		public Image icon, renderedIcon;
		public Image buttonImage;
		public Button button;
		public Image selectedImage;
		public Image healthBar, healthBarBg;
		private TutorialElement tutorialElement;
		public bool isLocked = true;
		public Text markNumber;
		public GameObject lockedImageContainer;
		public GameObject missingTech;
		private State state;
		private IShipSelectController shipListController;

		public string tutorialContext = "shipyard";

		public void UpdateName() {
			if (loadoutName != null) {
				loadoutName.text = state.loadoutManager.GetName(loadoutData, shipData);
				loadoutName.gameObject.SetActive(true);
			}

			// The hull name appears as a second line only for a non-default loadout; a null or
			// default loadout hides it.
			if (loadoutData != null && !state.loadoutManager.IsDefault(loadoutData)) {
				hullName.text = shipData.getDisplayName();
				hullName.gameObject.SetActive(true);
			} else {
				hullName.gameObject.SetActive(false);
			}
		}

		public void UpdateResearchedState() {
			if (missingTech != null) {
				bool isUnlocked;
				// Stations skip the tech check and always count as unlocked. Any other ship needs
				// loadoutData set, since its preset is what gets checked. The result also enables
				// or disables the button.
				if (!(shipData != null && shipData.isStation)) {
					isUnlocked = state.tech.PresetIsUnlocked(state.factionStates.localPlayerFaction, loadoutData.shipPresetData);
				} else {
					isUnlocked = true;
				}
				missingTech.SetActive(!isUnlocked);
				button.interactable = isUnlocked;
			}

		}

		/// <summary>
		/// The stock overload sets databaseShip before running the ShipData init, so
		/// updateLockedState inside that call sees the owned ship.
		/// </summary>
		public void init(ShipStock shipStock, IShipSelectController shipListController) {
			this.loadoutData = shipStock.loadoutData;
			state = SERVICE.match.state;
			shipData = shipStock.getGameData<ShipData>();
			databaseShip = new DatabaseShip(shipStock);
			init(shipData, shipListController);
			UpdateName();
			// Fill is current hull over max hull, so 300 of 400 gives 0.75, which also picks the
			// bar color.
			if (healthBarBg != null) {
				float hullPercent = (float)databaseShip.shipStock.getHull() /
									(float)databaseShip.shipStock.GetSystems().getMaxHull();
				healthBar.fillAmount = hullPercent;
				healthBar.color = Colors.getBarColor(hullPercent, Bars.Hull);
				healthBarBg.gameObject.SetActive(true);
			}
			// An owned ship is already built, so the missing tech marker stays hidden.
			if (missingTech != null) {
				missingTech.SetActive(false);
			}
		}

		public void init(LoadoutData loadoutData, IShipSelectController shipListController) {
			this.loadoutData = loadoutData;

			state = SERVICE.match.state;
			// The hull is looked up by the preset's prefab name, so the ShipData comes from global
			// data rather than from the caller.
			shipData = GameDataGlobal.find<ShipData>(loadoutData.shipPresetData.shipPrefabName);
			UpdateName();
			if (icon != null) {
				icon.sprite = shipData.sprite;
			}
			renderedIcon.sprite = shipData.renderedSprite;
			this.shipListController = shipListController;

			if (healthBarBg != null) {
				healthBarBg.gameObject.SetActive(false);
			}

			updateLockedState();
			tutorialElement = GetComponent<TutorialElement>();
			if (tutorialElement != null) {
				// This overload tags with a fixed "shipyard" prefix, while the ShipData overload
				// uses tutorialContext.
				tutorialElement.SetTutorialTag("shipyard/shipbutton/" + shipData.prefabName);
			}
			// Unlike the other overloads, a loadout button can end up showing the missing tech
			// marker and be made non-interactable here.
			UpdateResearchedState();
		}

		public void init(ShipData shipData, IShipSelectController shipListController) {
			if (tutorialElement == null) {
				tutorialElement = GetComponent<TutorialElement>();
			}
			if (loadoutName != null) {
				loadoutName.gameObject.SetActive(false);
			}
			state = SERVICE.match.state;
			// With null ShipData the button shows a "None selected" placeholder. The shipData
			// field, shipListController and the locked state keep their earlier values.
			if (shipData != null) {
				hullName.text = shipData.getDisplayName();
				hullName.gameObject.SetActive(true);
				if (icon != null) {
					icon.sprite = shipData.sprite;
					icon.gameObject.SetActive(true);
				}
				renderedIcon.sprite = shipData.renderedSprite;
				renderedIcon.gameObject.SetActive(true);
				this.shipData = shipData;
				this.shipListController = shipListController;

				if (healthBarBg != null) {
					healthBarBg.gameObject.SetActive(false);
				}

				updateLockedState();
				if (tutorialElement != null) {
					tutorialElement.SetTutorialTag(tutorialContext + "/shipbutton/" + shipData.prefabName);
				}
			} else {
				hullName.text = "None selected";
				renderedIcon.gameObject.SetActive(false);
				if (icon != null) {
					icon.gameObject.SetActive(false);
				}
			}
			// The missing tech marker is always hidden on this path, including when it is reached
			// from the ShipStock overload.
			if (missingTech != null) {
				missingTech.SetActive(false);
			}
		}

		public TutorialElement getTutorialElement() {
			return tutorialElement;
		}
		public void updateLockedState() {
			// Locked only when the faction lacks the tech, the button is not an owned ship, and a
			// locked overlay exists, so an owned ship is never locked. Otherwise the mark shows
			// the ship's own upgrade level for an owned ship, or the faction's tech level for the
			// hull.
			if (!SERVICE.match.state.tech.isUnlocked(SERVICE.match.state.factionStates.localPlayerFaction, shipData) &&
				databaseShip == null &&
				lockedImageContainer != null) {
				lockedImageContainer.SetActive(true);
				isLocked = true;
			} else {
				if (lockedImageContainer != null) {
					lockedImageContainer.SetActive(false);
				}
				isLocked = false;
				if (databaseShip == null) {
					markNumber.text = SERVICE.match.state.tech.getLevel(SERVICE.match.state.factionStates.localPlayerFaction, shipData).ToString();
				} else {
					markNumber.text = databaseShip.shipStock.getUpgradeLevel().ToString();
				}
			}
		}
		public void OnPointerClick(PointerEventData data) {
			if (data.button == PointerEventData.InputButton.Left && button.interactable && shipListController != null) {

				// Priority is owned ship, then loadout, then bare hull. The ShipStock overload
				// also sets loadoutData, so the stock check must stay first. A bare hull is
				// selectable only when unlocked.
				if (databaseShip != null) {
					shipListController.selectShip(databaseShip.shipStock);
				} else if (loadoutData != null) {
					shipListController.selectShip(loadoutData);
				} else if (!isLocked) {
					shipListController.selectShip(shipData);
				}
			}
		}

		public void updateHighlightState() {
			bool isHighlighted = false;
			// Checked in the order loadout, owned ship, bare hull, by reference equality with the
			// controller's current selection. Any button with loadoutData set is compared by
			// design.
			if (loadoutData != null) {
				isHighlighted = shipListController.getSelectedDesign() == loadoutData;
			} else if (databaseShip != null) {
				isHighlighted = shipListController.getSelectedShip() == databaseShip.shipStock;
			} else {
				isHighlighted = shipListController.getSelectedShipData() == shipData;
			}
			if (isHighlighted) {

				selectedImage.gameObject.SetActive(true);
			} else {
				selectedImage.gameObject.SetActive(false);
			}
		}
	}
}
