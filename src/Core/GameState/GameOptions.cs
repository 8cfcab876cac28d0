/*
 * Holds the settings for one game as a GameData object, from game type and victory condition to
 * map size, starting values and AI modifiers. The constructor fills in general defaults.
 * setDefault then adjusts build, turn and objective settings for the chosen game type.
 * applyCampaignSettings overwrites starting values, map layout and player colours from a
 * campaign's data. FactionStates reads the enemy build modifiers from here when reporting AI build
 * chances.
 */
namespace JALNERO.Core.GameState
{ 
	using UnityEngine;
	using JALNERO.Core.Data;
	using JALNERO.Core.Attributes;

	[JSONOutputSkip(new string[] {"tradeCost", "displayName"})]
	public class GameOptions : GameData
	{
		public GameType gameType;
		public VictoryConditionInfo.VictoryCondition objectiveType;
		public bool instantBuild;
		public float stationCoverage;

		public float difficulty;

		public float xpRateGainModifier;

		public bool useTurnControls;
		public int starmapMovesPerTurn;
		public int turnTime;

		public int enemyStartingValue;
		public int playerStartingValue;

		public int mapSizeX;
		public int mapSizeY;

		public int hubCount;

		public float enemyMoveModifier;
		public float enemyBuildModifier;
		public float enemyStationBuildModifier;
		public float resourcesPerLocation;

		public Color playerColor;
		public Color playerStripeColor;
		
		public enum StartLocation
		{
			WithAlliedStation,
			WithFacilityStation,
			Anywhere,
			NextToAlliedStation,
			StarmapDefined,
			CampaignDefined,
			MapHub
		}

		public GameOptions() : base()
		{
			difficulty = 1f;
			xpRateGainModifier = 1f;
			useTurnControls = true;
			starmapMovesPerTurn = 2;
			turnTime = 10;
			enemyStartingValue = 160000;
			playerStartingValue = 5000;
			mapSizeX = 900;
			mapSizeY = 700;
			hubCount = 10;
			enemyMoveModifier = 1;
			enemyBuildModifier = 1;
			enemyStationBuildModifier = 1;
			resourcesPerLocation = 25000;
		}

		// Only the listed game types change settings. Campaign, ScenarioTest and UnitTestRandomMap
		// keep whatever objectiveType was already set, and an unlisted type only updates gameType.
		public void setDefault(GameType gameType = GameType.Campaign)
        {
			this.gameType = gameType;
			switch(gameType)
			{
				case GameType.Campaign:
					this.instantBuild = false;
					this.useTurnControls = true;
					break;
				case GameType.Skirmish:
					this.instantBuild = true;
					this.objectiveType = VictoryConditionInfo.VictoryCondition.StationCapture;
					this.useTurnControls = false;
					break;
				case GameType.UnitTestHub:
					this.instantBuild = false;
					this.objectiveType = VictoryConditionInfo.VictoryCondition.StationCapture;
					this.useTurnControls = true;
					break;
				case GameType.ScenarioTest:
					this.instantBuild = false;
					this.useTurnControls = true;
					break;
				case GameType.TitleScreen:
					this.objectiveType = VictoryConditionInfo.VictoryCondition.ZoneControl;
					this.instantBuild = false;
					this.useTurnControls = true;
					break;
				case GameType.UnitTestRandomMap:
					this.instantBuild = false;
					this.useTurnControls = true;
					break;
			}
		}

		// A null argument leaves every option as it was. Difficulty, modifiers and turn settings
		// are not taken from the campaign.
		internal void applyCampaignSettings(CampaignData newCampaignData)
		{
			if(newCampaignData != null)
			{
				enemyStartingValue = newCampaignData.enemyStartingValue;
				playerStartingValue = newCampaignData.playerStartingValue;
				this.mapSizeX = newCampaignData.mapSizeX;
				this.mapSizeY = newCampaignData.mapSizeY;
				this.hubCount = newCampaignData.hubCount;
				this.stationCoverage = newCampaignData.stationCoverage;
				// The player colours come from the faction with id 0 in the campaign's faction
				// data.
				this.playerColor = newCampaignData.getCampaignPackage().factionData.getById(0).areas;
				this.playerStripeColor = newCampaignData.getCampaignPackage().factionData.getById(0).line1;
			}
		}
	}
}
