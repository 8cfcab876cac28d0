/*
 * Fills the station panel of a star system and routes its buttons to the shipyard, hangar and
 * fitting screens. init stores the system and shows one of three containers, or none: the existing
 * station, a station under construction, or the purchase panel for an empty system that the local
 * player owns alone. On the existing-station path, a foreign station is shown read-only. Build
 * authorisation comes from the faction's AI ship and station build chances, where a chance of
 * exactly 0 counts as not authorised. The button handlers use the system stored by init, so init
 * must run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using TMPro;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.Common;
	using Core.Data;
	using Core.GameState.Stock;
	using Core.Starmap;
	using Core.Supervisor;
	using Fitting;
	using Modals;
	using ModuleEditor;
	using Shipyard;
	using UnityEngine.UI;
	using UI.Buttons;
	using Core.Tactical.Tutorial;
	using UnityEngine;

	public class StationController : MonoBehaviour
	{
		private StarSystem location;
		public ModalManager modalManager;
		public GameObject stationContainer;

		public Image stationImage;
		public TextMeshProUGUI stationName;
		public GameObject changeStationButton;//change station button has its own availability
		public GameObject changeStationButtonUnavailable;
		public GameObject changeStationButtonNotAuthed;
		public ConfigurableButton setRallyPointButton;

		public Button stationFittingLink;
		public Button constructionLink;
		public UnderConstructionController underConstructionController;
		public GameObject yesConstruction;
		public GameObject noConstruction;
		public GameObject notAuthedConstruction;
		public ModuleList moduleList;
		public TutorialElement tutorialChangeConstructionButton;
		public TutorialElement tutorialSetConstructionButton;

		public GameObject hangarAreaContainer;
		public HangarPreviewButtonController hangarPreviewButtonController;
		
		public GameObject noStationContainer;
		public TextMeshProUGUI noStationCost;
		public Button stationPurchaseLink;
		public TextMeshProUGUI completeMissionText;
		public TextMeshProUGUI cannotBuildHereText;
		public TextMeshProUGUI notAuthorisedToBuildText;
		public TextMeshProUGUI insufficientFundsText;

		public GameObject buildingStationContainer;
		public UnderConstructionController stationUnderConstructionController;
		
		/// <summary>
		/// True when an outfitting station is found with a null faction argument, or when the local
		/// player is the system's only owner.
		/// </summary>
		public bool stationInfoAvailable()
		{

			if (location.GetOutfittingStation(null) != null || playerIsSoleLocationOwner())
			{
				return true;
			}

			return false;
		}

		private bool playerIsSoleLocationOwner()
		{
			List<Faction> owners = location.GetOwners();
			// Joint ownership returns false: owners [player, ally] has a Count of 2.
			return owners.Contains(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction) && owners.Count == 1;
		}

		public void init(StarSystem location)
		{
			this.location = location;
			ShipStock stock = location.GetOutfittingStation(null);
			// The rally point overlay is cleared on every init.
			setRallyPointButton.selectedOverlay.SetActive(false);
			if (stock != null)
			{
				this.stationContainer.SetActive(true);
				this.noStationContainer.SetActive(false);
				this.buildingStationContainer.SetActive(false);
				// The image and name come from the station whatever its faction; only the controls
				// below depend on ownership.
				this.stationImage.sprite = stock.getGameData<Core.Data.Ship.ShipData>().renderedSprite;
				this.stationName.text = stock.getName();


				//hack to stop changing some details of ally tethers
				if (stock.getFaction() != Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction && !DevTools.mapReveal)
				{
					// Read-only view: the links are disabled, and the module list, hangar,
					// construction area and all station and rally buttons are hidden.
					stationFittingLink.interactable = false;
					constructionLink.interactable = false;
					this.underConstructionController.gameObject.SetActive(false);
					this.moduleList.gameObject.SetActive(false);
					this.hangarAreaContainer.SetActive(false);
					this.changeStationButton.SetActive(false);
					this.changeStationButtonUnavailable.SetActive(false);
					this.changeStationButtonNotAuthed.SetActive(false);
					this.setRallyPointButton.gameObject.SetActive(false);
				}
				else
				{
					stationFittingLink.interactable = true;
					constructionLink.interactable = true;
					this.moduleList.gameObject.SetActive(true);
					this.moduleList.init(stock);

					// Hangar controls appear only for a station type whose hangar capacity is
					// above zero.
					if (stock.getGameData<Core.Data.Ship.ShipData>().hangerCapacity > 0)
					{
						this.hangarAreaContainer.SetActive(true);
						this.hangarPreviewButtonController.init(stock);
					}
					else
					{
						this.hangarAreaContainer.SetActive(false);
					}

					this.underConstructionController.gameObject.SetActive(true);
					// While a build order is running, construction progress is shown and changing
					// the station is blocked by showing the unavailable variant of the button.
					if (stock.shipyard.getBuildOrder() != null)
					{
						this.yesConstruction.SetActive(true);
						this.noConstruction.SetActive(false);
						this.notAuthedConstruction.SetActive(false);
						this.underConstructionController.init(stock.shipyard);
						this.changeStationButton.SetActive(false);
						this.changeStationButtonUnavailable.SetActive(true);
						this.changeStationButtonNotAuthed.SetActive(false);
						this.setRallyPointButton.gameObject.SetActive(true);
					}
					else
					{
						this.yesConstruction.SetActive(false);
						// A ship build chance of exactly 0 for the local faction shows the
						// not-authorised construction message instead of the empty-construction
						// one.
						if (Service<SupervisorService>.GetInstance().match.state.factionStates.getAiShipBuildChance(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId, true) == 0.0f)
						{
							this.noConstruction.SetActive(false);
							this.notAuthedConstruction.SetActive(true);
						}
						else
						{
							this.noConstruction.SetActive(true);
							this.notAuthedConstruction.SetActive(false);
						}


						// A station build chance of exactly 0 likewise swaps the change-station
						// button for its not-authorised variant.
						if (Service<SupervisorService>.GetInstance().match.state.factionStates.getAiStationBuildChance(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId, true) == 0.0f)
						{
							this.changeStationButton.SetActive(false);
							this.changeStationButtonUnavailable.SetActive(false);
							this.changeStationButtonNotAuthed.SetActive(true);
						}
						else
						{
							this.changeStationButton.SetActive(true);
							this.changeStationButtonUnavailable.SetActive(false);
							this.changeStationButtonNotAuthed.SetActive(false);
							this.setRallyPointButton.gameObject.SetActive(true);
						}
					}
				}
			}
			else
			{
				// Without a station, a build order on the system's own shipyard means a station is
				// under construction, and that panel takes priority over the purchase panel.
				if (location.shipyard.getBuildOrder() != null)
				{
					this.stationContainer.SetActive(false);
					this.noStationContainer.SetActive(false);
					this.buildingStationContainer.SetActive(true);
					this.stationUnderConstructionController.init(location.shipyard);
				}
				else
				{
					// The purchase panel is shown only when the local player is the sole owner;
					// any other system shows no station container at all.
					if(playerIsSoleLocationOwner())
					{
						this.stationContainer.SetActive(false);
						this.noStationContainer.SetActive(true);
						this.buildingStationContainer.SetActive(false);

						// The checks run in priority order: a mission on the system blocks
						// purchase first, then canBuildStationHere, then the station build chance.
						// The purchase link is enabled only when all of them pass.
						if (location.mission != null)
						{
							stationPurchaseLink.interactable = false;
							insufficientFundsText.gameObject.SetActive(false);
							// The complete-mission hint appears only where canBuildStationHere is
							// true; otherwise the link is disabled with no reason text.
							if(location.canBuildStationHere)
							{
								completeMissionText.gameObject.SetActive(true);
							}
							else
							{
								completeMissionText.gameObject.SetActive(false);
							}
							cannotBuildHereText.gameObject.SetActive(false);
							notAuthorisedToBuildText.gameObject.SetActive(false);
						}
						else
						{
							if (!location.canBuildStationHere)
							{
								stationPurchaseLink.interactable = false;
								insufficientFundsText.gameObject.SetActive(false);
								completeMissionText.gameObject.SetActive(false);
								cannotBuildHereText.gameObject.SetActive(true);
								notAuthorisedToBuildText.gameObject.SetActive(false);
							}
							else
							{
								if (Service<SupervisorService>.GetInstance().match.state.factionStates.getAiStationBuildChance(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId, true) == 0.0f)
								{
									stationPurchaseLink.interactable = false;
									insufficientFundsText.gameObject.SetActive(false);
									completeMissionText.gameObject.SetActive(false);
									cannotBuildHereText.gameObject.SetActive(false);
									notAuthorisedToBuildText.gameObject.SetActive(true);
								}
								else
								{
									// All reason texts are hidden when purchase is allowed.
									stationPurchaseLink.interactable = true;
									insufficientFundsText.gameObject.SetActive(false);
									completeMissionText.gameObject.SetActive(false);
									cannotBuildHereText.gameObject.SetActive(false);
									notAuthorisedToBuildText.gameObject.SetActive(false);
								}
							}
						}
					}
					else
					{
						this.stationContainer.SetActive(false);
						this.noStationContainer.SetActive(false);
						this.buildingStationContainer.SetActive(false);
					}
				}
			}
		}

		public void clear()
		{
			this.stationContainer.SetActive(false);
			this.noStationContainer.SetActive(false);
		}

		public void outfittingButtonPressed()
		{
			// The system is handed to ManagerService before the event fires, so listeners of the
			// fitting change can read it.
			Service<ManagerService>.GetInstance().setShipManageSystem(location);
			Service<SupervisorService>.GetInstance().events.FireManagerFittingSystemSelectionChange();
		}

		public void constructionButtonPressed()
		{
			// Opens the shipyard of the existing station; the lookup result is dereferenced, so a
			// station must exist here.
			this.modalManager.activateModal(ModalManager.ModalTypes.Shipyard, location.GetOutfittingStation(null).shipyard);
		}

		public void stationConstructionButtonPressed()
		{
			// Uses the system's own shipyard, which init shows for a station under construction.
			this.modalManager.activateModal(ModalManager.ModalTypes.Shipyard, location.shipyard);
		}

		public void purchaseButtonPressed()
		{
		}

		public void HangarButtonPressed()
		{
			// Passes the station itself, not its shipyard, to the hangar modal.
			this.modalManager.activateModal(ModalManager.ModalTypes.HangarConfig, location.GetOutfittingStation(null));
		}
	}
}
