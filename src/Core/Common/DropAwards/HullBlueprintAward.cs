/*
 * Unlocks one hull ship template for the local player's faction through the match tech state. The
 * hull is either picked at random by rarity from the ShipData catalogue or looked up by prefab
 * name for mission rewards, and fulfilled records whether a hull was found. Callers check
 * isFulfilled before calling applyAward. The display methods read the chosen hull, and wasNew
 * turns true once applyAward has run.
 */
using System.Collections.Generic;
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Common.DropAwards
{

	/// <summary>
	/// Hull Blueprint unlocks Hull template for local player
	/// </summary>
	public class HullBlueprintAward : IAward
	{
		private bool _isApplied;
		private ShipData hull;
		public bool fulfilled;
		private int awardedLevel;

		public HullBlueprintAward(ItemDropFactory.Rarity rarity)
		{
			
			// Collects every hull whose tech level for the local faction is already at or above
			// the max tech level, then passes that list and the rarity to getRandomWithRarity; a
			// null pick leaves fulfilled false.
			List<GameDataLootable> list = new List<GameDataLootable>();
			Tech tech=Service<SupervisorService>.GetInstance().match.state.tech;
			Faction faction = Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;

			foreach (KeyValuePair<string, ShipData> entry in ShipData.list)
			{
				if (tech.getLevel(faction, entry.Value) >= tech.getMaxTechLevel())
				{
					list.Add(entry.Value);
				}
			}
			
			hull = GameDataLootable.getRandomWithRarity<ShipData>(rarity, list);
			if (hull != null)
			{
				fulfilled = true;
			}
		}

		public HullBlueprintAward(string prefabName)
		{
			hull = GameDataGlobal.find<ShipData>(prefabName);
			if (hull != null)
			{
				fulfilled = true;
			}
		}


		public bool isFulfilled()
		{
			return fulfilled;
		}

		public bool isApplied()
		{
			return _isApplied;
		}

		public void applyAward()
		{
			
			Service<SupervisorService>.GetInstance().match.state.tech.Unlock(
				Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, this.hull);
			awardedLevel = 1;
			_isApplied = true;
		}

		public Sprite getIcon()
		{
			
			return hull.renderedSprite;
		}

		public string getName()
		{
			return Localize.GetText(hull.getTranslationKey("displayName"), hull.displayName);
		}


		public string getDescription()
		{
			return "UNLOCKED";
		}

		public bool wasNew()
		{
			return awardedLevel == 1;
		}
	}
}
