/*
 * Gives the local player's faction a ship built from a preset and placed at the given star system,
 * which may be null. It always reports fulfilled. The name and icon come from the ShipData that is
 * looked up by the preset's ship prefab name on each call.
 */
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Common.DropAwards
{
	/// <summary>
	/// Ship award grants a ship to local player
	/// </summary>
	public class ShipAward : IAward
	{
		private bool _isApplied;
		private ShipPresetData shipPresetData;
		private StarSystem location;


		public ShipAward(ShipPresetData shipPresetData, StarSystem location)
		{
			this.shipPresetData = shipPresetData;
			this.location = location;
		
		}

	
		public bool isFulfilled()
		{
			return true;
		}

		public bool isApplied()
		{
			return _isApplied;
		}

		public void applyAward()
		{
			Faction faction=Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;
			
			// The ShipStock is built with the faction, the location and the match state, and no
			// reference to it is kept here; each call to applyAward builds a new one.
			new ShipStock(
				shipPresetData,
				faction,
				location,
				Service<SupervisorService>.GetInstance().match.state,
				"",
				false
			);
			Debug.Log("AWARD:"+shipPresetData.shipPrefabName);
			_isApplied = true;
		}
		
		public Sprite getIcon()
		{
			return GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName).renderedSprite;	
		}

		public string getName()
		{
			return Localize.GetText(
				GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName).getTranslationKey("displayName"),
				GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName).displayName);
		}


		public string getDescription()
		{
			return "SHIP";
		}

		public bool wasNew()
		{
			return false;
		}

	}
}
