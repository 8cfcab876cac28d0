/*
 * Unlocks one hull module for the local player's faction through the match tech state. The module
 * comes either from a rarity-based pick over ModuleData.list or from a prefab name lookup, and
 * fulfilled is true only when one of these produced a module. AwardFactory replaces an unfulfilled
 * random award with a ResourceAward and returns null for an unfulfilled mission reward, so
 * applyAward and the display methods run only after a successful pick.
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
	/// Module Blueprint unlocks Module.HullModule
	/// </summary>
	public class ModuleBlueprintAward : IAward
	{
		private bool _isApplied;
		private ModuleData module;
		public bool fulfilled;
		private int awardedLevel;

		/// <summary>
		/// Modules already at or above the max tech level are passed to the ModuleData pick as its
		/// exclude list; an empty pick leaves fulfilled false.
		/// </summary>
		public ModuleBlueprintAward(ItemDropFactory.Rarity rarity)
		{
			
			List<GameDataLootable> list = new List<GameDataLootable>();
			Tech tech=Service<SupervisorService>.GetInstance().match.state.tech;
			Faction faction = Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;
			foreach (KeyValuePair<string, ModuleData> entry in ModuleData.list)
			{
				if (tech.getLevel(faction, entry.Value) >= tech.getMaxTechLevel())
				{
					list.Add(entry.Value);
				}
			}
		
		
			module = GameDataLootable.getRandomWithRarity<ModuleData>(rarity, list);
			if (module != null)
			{
				fulfilled = true;
			}
		}

		/// <summary>
		/// Mission rewards name the module directly; a name that GameDataGlobal.find cannot resolve
		/// leaves module null and fulfilled false.
		/// </summary>
		public ModuleBlueprintAward(string prefabName)
		{
			module = GameDataGlobal.find<ModuleData>(prefabName);
			if (module != null)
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
			
			Service<SupervisorService>.GetInstance().match.state.tech.Unlock(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, this.module);
			// Marks the unlock so that wasNew reports true; before applyAward this value stays 0.
			awardedLevel = 1;
			_isApplied = true;
		}

		public Sprite getIcon()
		{
			
			return module.icon;
		}

		public string getName()
		{
			return Localize.GetText(module.getTranslationKey("displayName"), module.displayName);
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
