/*
 * Fills in one port button's visuals: weapon icon, size icon, power overlays, locked marker, a bar
 * or label per module type, and a tutorial tag. Each init overload starts from reset, which hides
 * every optional element. It then turns on only what applies to a slot, a ReplaceMe port entry, a
 * stock item or a data item. Stock items delegate to the data overloads of displayTurret and
 * displayModule, adding only stock-level state such as low power. For modules, a bar marks the
 * type of the fitted module, while labels list the types an empty slot accepts.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.Core.Database.Localization;

namespace JALNERO.UI.CampaignManager.Fitting.PortList
{
	public class PortContentsDisplay : MonoBehaviour
	{
		/// <summary>
		/// Prefix of every tutorial tag set here. Tags take the form prefix/slot id, prefix/port
		/// number or prefix/prefab name.
		/// </summary>
		public string tutorialContext = "portButton";

		/// <summary>
		/// Hides everything, so a reused button shows nothing left over from its previous contents.
		/// The type bars and labels are not null-checked, so they must be assigned.
		/// </summary>
		void reset()
		{
			if (markNumberContainer != null)
				markNumberContainer.SetActive(false);
			typeCombatBar.SetActive(false);
			typeSupportBar.SetActive(false);
			typeIndustrialBar.SetActive(false);
			typeShipyardBar.SetActive(false);
			typeTechnologyBar.SetActive(false);
			typeLabelContainer.SetActive(false);
			typeCombatLabel.SetActive(false);
			typeSupportLabel.SetActive(false);
			typeIndustrialLabel.SetActive(false);
			typeShipyardLabel.SetActive(false);
			typeTechnologyLabel.SetActive(false);
			if (lowPowerImage != null)
				lowPowerImage.SetActive(false);
			if (usesPowerOverlay != null)
				usesPowerOverlay.SetActive(false);
			if (sizeIcon != null)
				sizeIcon.gameObject.SetActive(false);
			if (lockedIconContainer != null)
				lockedIconContainer.gameObject.SetActive(false);
		}

		/// <summary>
		/// A turret slot shows the fitted turret, or when empty the no-turret sprite with the
		/// slot's port size. A module slot shows the fitted module, or when empty the no-module
		/// sprite and a label for each module type the slot accepts.
		/// </summary>
		public void init(ShipData.Slot slot, ShipStock selectedShip)
		{
			reset();
			if (slot.subsystemType == SubsystemTypes.Turret)
			{
				TurretStock ts = selectedShip.getAttachment<TurretStock>(slot.slotId);
				if (ts != null)
				{
					displayTurret(ts);
				}
				else
				{
					if (weaponIcon != null)
						weaponIcon.sprite = noTurret;
					if (sizeIcon != null)
					{
						sizeIcon.gameObject.SetActive(true);
						sizeIcon.sprite = UIController.getSizeIcon(slot.portSize.ToString());
					}
				}
			}
			else if (slot.subsystemType == SubsystemTypes.Module)
			{
				ModuleStock ms = ModuleStock.getAttachment(selectedShip, slot.slotId);
				if (ms != null)
				{
					displayModule(ms);
				}
				else
				{
					typeLabelContainer.SetActive(true);
					if (weaponIcon != null)
						weaponIcon.sprite = noModule;
					// Each accepted type turns its label on and its bar off. Types outside the
					// five handled cases show nothing.
					foreach (PortModuleTypes type in slot.portModuleType)
					{
						switch (type)
						{
							case PortModuleTypes.Combat:
								{
									typeCombatBar.SetActive(false);
									typeCombatLabel.SetActive(true);
									break;
								}
							case PortModuleTypes.Industrial:
								{
									typeIndustrialBar.SetActive(false);
									typeIndustrialLabel.SetActive(true);
									break;
								}
							case PortModuleTypes.Shipyard:
								{
									typeShipyardBar.SetActive(false);
									typeShipyardLabel.SetActive(true);
									break;
								}
							case PortModuleTypes.Technology:
								{
									typeTechnologyBar.SetActive(false);
									typeTechnologyLabel.SetActive(true);
									break;
								}
							case PortModuleTypes.Support:
								{
									typeSupportBar.SetActive(false);
									typeSupportLabel.SetActive(true);
									break;
								}
							default:
								{
									break;
								}
						}
					}
				}
			}

			if (tutorialElement != null)
			{
				tutorialElement.SetTutorialTag(tutorialContext + "/" + slot.slotId.ToString());
			}
		}

		/// <summary>
		/// Looks up the slot on the ship's hull data by the entry's port number and reuses the slot
		/// overload. It then replaces that overload's tutorial tag with one built from the port
		/// number. A null entry leaves the button fully reset.
		/// </summary>
		public void init(ReplaceMe rm, ShipStock selectedShip)
		{
			reset();
			if (rm != null)
			{
				ShipData.Slot slot = selectedShip.getGameData<ShipData>().getSlot(rm.portNumber);
				init(slot, selectedShip);
				if (text != null)
					text.text = rm.portName;
				if (tutorialElement != null)
				{
					tutorialElement.SetTutorialTag(tutorialContext + "/" + rm.portNumber.ToString());
				}
			}
		}

		public void init(StockItemAttachable item)
		{
			reset();
			if (item is TurretStock)
			{
				displayTurret((TurretStock)item);
				if (tutorialElement != null)
				{
					tutorialElement.SetTutorialTag(tutorialContext + "/" + item.getPrefabName());
				}
			}
			else if (item is ModuleStock)
			{
				displayModule((ModuleStock)item);
				if (tutorialElement != null)
				{
					tutorialElement.SetTutorialTag(tutorialContext + "/" + item.getPrefabName());
				}
			}
		}

		public void init(GameData item)
		{
			reset();
			if (item is TurretData)
			{
				displayTurret((TurretData)item);
				if (tutorialElement != null)
				{
					tutorialElement.SetTutorialTag(tutorialContext + "/" + ((TurretData)item).getPrefabName());
				}
			}
			else if (item is ModuleData)
			{
				displayModule((ModuleData)item);
				if (tutorialElement != null)
				{
					tutorialElement.SetTutorialTag(tutorialContext + "/" + ((ModuleData)item).getPrefabName());
				}
			}
		}

		/// <summary>
		/// forItem must also be a GameDataGlobal, because the cast throws otherwise. Does nothing
		/// when the button has no locked marker.
		/// </summary>
		public void UpdateLockedIcon(IGameDataTechUnlock forItem)
		{
			if (lockedIconContainer != null)
			{
				State state = JALNERO.Service<SupervisorService>.GetInstance().match.state;
				if (state.tech.isUnlocked(state.factionStates.localPlayerFaction, (GameDataGlobal)forItem))
				{
					lockedIconContainer.SetActive(false);
				}
				else
				{
					lockedIconContainer.SetActive(true);
				}
			}
		}

		public void displayTurret(TurretStock ts)
		{
			TurretData td = ts.getGameData<TurretData>();
			displayTurret(td);
		}

		public void displayTurret(TurretData td)
		{
			if (weaponIcon != null)
				weaponIcon.sprite = td.largeIcon;
			if (sizeIcon != null)
			{
				sizeIcon.gameObject.SetActive(true);
				sizeIcon.sprite = UIController.getSizeIcon(td.getPortSize().ToString());
			}

			UpdateLockedIcon(td);
		}

		public void displayModule(ModuleStock ms)
		{
			ModuleData md = ms.getGameData<ModuleData>();
			displayModule(md);

			// Runs after the data overload, so the low-power marker is added on top of the
			// module's regular visuals.
			if (!ms.isPowered && lowPowerImage != null)
				lowPowerImage.SetActive(true);
		}

		public void displayModule(ModuleData md)
		{
			if (weaponIcon != null)
				weaponIcon.sprite = md.icon;

			if (md.ability.strategicEffect.powerNetwork < 0) //Takes power
			{
				if (usesPowerOverlay != null)
					usesPowerOverlay.SetActive(true);
			}

			UpdateLockedIcon(md);

			// Shows the bar for the module's own type and hides that type's label, the reverse of
			// what an empty slot shows.
			switch (md.moduleType)
			{
				case PortModuleTypes.Combat:
					{
						typeCombatBar.SetActive(true);
						typeCombatLabel.SetActive(false);
						break;
					}
				case PortModuleTypes.Industrial:
					{
						typeIndustrialBar.SetActive(true);
						typeIndustrialLabel.SetActive(false);
						break;
					}
				case PortModuleTypes.Shipyard:
					{
						typeShipyardBar.SetActive(true);
						typeShipyardLabel.SetActive(false);
						break;
					}
				case PortModuleTypes.Technology:
					{
						typeTechnologyBar.SetActive(true);
						typeTechnologyLabel.SetActive(false);
						break;
					}
				case PortModuleTypes.Support:
					{
						typeSupportBar.SetActive(true);
						typeSupportLabel.SetActive(false);
						break;
					}
				default:
					{
						break;
					}
			}
		}

		public Text text;
		public Image weaponIcon;
		public Image healthBar;
		public Image healthBarBG;
		public Image buttonImage;
		public Button button;
		public Image sizeIcon;
		public GameObject usesPowerOverlay;
		public GameObject lowPowerImage;
		public Sprite noTurret;
		public Sprite noModule;

		public Text markNumber;
		public GameObject markNumberContainer;

		public GameObject lockedIconContainer;

		public GameObject typeCombatBar;
		public GameObject typeSupportBar;
		public GameObject typeIndustrialBar;
		public GameObject typeShipyardBar;
		public GameObject typeTechnologyBar;
		public GameObject typeLabelContainer;
		public GameObject typeCombatLabel;
		public GameObject typeSupportLabel;
		public GameObject typeIndustrialLabel;
		public GameObject typeShipyardLabel;
		public GameObject typeTechnologyLabel;

		public TutorialElement tutorialElement;
	}
}
