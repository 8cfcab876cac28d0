/*
 * Holds the per-game subsystems (factions, tech, starmap, turns, notifications, loadouts,
 * campaign), each built with this object as its owner, and turns them into one StateData for
 * saving and back. The constructor builds fresh subsystems through init. importStateData rebuilds
 * them from a save in a fixed order, because some constructors read other subsystems through this
 * state. exportStateData gathers each subsystem's export and, depending on the supervisor's
 * current game mode, adds tactical battle details read from scene objects or the manager screen's
 * campaign messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JALNERO.Core.Data.GameState;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Tactical.CampaignMessages;
using JALNERO.Core.Data;

namespace JALNERO.Core.GameState
{
	/// <summary>
	/// This saves and serializes the current state of the game, so it can be restored after reload.
	/// Technology used, ships built, ships lost, your starmap progress, etc.
	/// </summary>
	public class State : IGameState<StateData>
	{
		public int turn = 1;
		/// <summary>
		/// Only set through setTacticalSystem; exportStateData reads its refName when saving in
		/// tactical mode.
		/// </summary>
		private StarSystem tacticalSystem;
		public Tech tech;
		public StarMap starMap;
		public TurnState turnState;
		public FactionStates factionStates;
		public NotificationController notificationController;
		public LoadoutManager loadoutManager;

		public CampaignPackage campaignPackage;
		/// <summary>
		/// init does not create this. importStateData builds it, and exportStateData calls it
		/// without a check, so it must be set before saving.
		/// </summary>
		public DFScript.Campaigns.Campaign campaign;
		public MiscGameStateData miscGameStateData;
		public GameOptions gameOptions;
		public List<Notification> activeNotifications = new List<Notification>() { };

		public StarFleet initialPlayerFleet;

		/// <summary>
		/// A new state.
		/// </summary>
		public State(CampaignPackage newCampaignPackage)
		{
			campaignPackage = newCampaignPackage;

			init();
		}

		void init()
		{
			ShipStock.cache.init();
			Squadron.init();
			gameOptions = new GameOptions();
			// Must come before Tech, whose constructor builds one tech record list per faction
			// from factionStates.
			factionStates = new FactionStates(this);
			tech = new Tech(this);
			starMap = new StarMap(this);
			turnState = new TurnState();
			notificationController = new NotificationController(this);
			loadoutManager = new LoadoutManager(this);
			miscGameStateData = new MiscGameStateData();
		}

		public void setNewStateData()
		{
		}

		/// <summary>
		/// Save the game state.
		/// </summary>
		public StateData exportStateData()
		{
			var data = new StateData();


			data.techData = tech.exportStateData();
			data.factionData = factionStates.exportStateData();
			data.starFleetStateData = starMap.getStarFleetData();
			data.starmapData = starMap.getData();
			data.turnData = turnState.exportStateData();
			data.notificationData = notificationController.exportStateData();
			data.loadoutData = loadoutManager.exportStateData();
			data.campaignStateData = campaign.exportStateData();
			data.gameOptions = gameOptions;
			data.miscGameStateData = miscGameStateData;

			// Header values are stored apart from the subsystem blocks; campaignId comes from the
			// package this state was built with.
			data.campaignId = campaignPackage.campaignData.campaignId;
			data.gameType = gameOptions.gameType;
			data.turn = turn;

			// Only Tactical and Manager modes add extra data; any other mode saves just the fields
			// above.
			data.gameMode = Service<SupervisorService>.GetInstance().getGameMode();
			if (data.gameMode == SupervisorService.GameMode.Tactical)
			{
				var mapController = UnityEngine.Object.FindObjectOfType<MapController>();

				data.tacticalStateData.restartState = Service<SupervisorService>.GetInstance().cachedRestartState;

				if (UnityEngine.Object.FindObjectOfType<MapController>().currentMission != null)
				{
					data.tacticalStateData.missionId = mapController.currentMission.missionData.refName;
					data.tacticalStateData.missionStateData = mapController.currentMission.exportStateData();
				}

				// Needs setTacticalSystem to have been called for the running battle, because
				// refName is read directly from the stored system.
				data.tacticalStateData.location = getTacticalSystem().refName;

				data.tacticalStateData.mapTime = Service<MapClockService>.GetInstance().getMapTime();
				data.tacticalStateData.cameraStateData = mapController.cameraScript.exportStateData();

				data.tacticalStateData.buildManagerStateData = mapController.gameplayUiReferences.stationBuildListManager.exportBuildManagerData();
				data.tacticalStateData.selectionGroupStateData = ShipSelection.exportSelectionGroups();

				data.tacticalStateData.startingShips = Service<BattleReportService>.GetInstance().getBattleReport().exportStartingShips();

				data.tacticalStateData.ordersDirectorStateData = mapController.ordersDirector.exportStateData();
			}
			else if (data.gameMode == SupervisorService.GameMode.Manager)
			{
				// Reads the message manager from the manager scene, so the campaign messages
				// currently active are part of the save.
				var campaignMessageManager = UnityEngine.Object.FindObjectOfType<CampaignMessageManager>();
				data.managerStateData.activeCampaignMessages = campaignMessageManager.exportStateData();
			}

			return data;
		}
		/// <summary>
		/// Import from a previous save. This should copy from the file to the actual object, truly initializing the class from a save.
		/// </summary>
		public void importStateData(StateData stateData)
		{
			// gameType is written into the current options object here; the whole object is then
			// replaced by the saved one at the end of this method.
			gameOptions.gameType = stateData.gameType;
			turn = stateData.turn;

			// Factions are rebuilt first because the Tech constructor below reads their faction
			// list to create its records.
			factionStates = new FactionStates(this);
			factionStates.importStateData(stateData.factionData);

			tech = new Tech(this);
			tech.importStateData(stateData.techData);
			loadoutManager = new LoadoutManager(this);
			loadoutManager.importStateData(stateData.loadoutData);

			starMap = new StarMap(this);
			starMap.createFromData(stateData.starmapData);

			// Each StarFleet is constructed with this state and the instance is not kept, so
			// construction alone carries its effect. This loop has to follow createFromData and
			// come before populateShipsFromData.
			for (int i = 0; i < stateData.starFleetStateData.starFleetData.Count; i++)
			{
				var s = new StarFleet(stateData.starFleetStateData.starFleetData[i], this);
			}

			//Make sure the SpaceObject subclasses are loaded into the starmap -
			// this is done after StarFleets since it peeks into them and removes ships in the fleet if they don't spawn in the system.
			starMap.populateShipsFromData(stateData.starmapData);
		

			turnState = new TurnState();
			turnState.importStateData(stateData.turnData);

			notificationController = new NotificationController(this);
			notificationController.importStateData(stateData.notificationData);

			// The campaign is rebuilt from the package's campaign data and then given its saved
			// progress; within this class, only this method assigns campaign.
			campaign = new DFScript.Campaigns.Campaign(campaignPackage.campaignData, this);
			campaign.importStateData(stateData.campaignStateData);

			gameOptions = stateData.gameOptions;
			miscGameStateData = stateData.miscGameStateData;
		}

		public void setTacticalSystem(StarSystem location)
		{
			tacticalSystem = location;
		}

		public StarSystem getTacticalSystem()
		{

			return tacticalSystem;
		}

	}

}
