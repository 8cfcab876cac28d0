/*
 * Unlocks one turret for the local player's faction through the match tech state, chosen by rarity
 * from TurretData.list or by prefab name. The fulfilled flag is set only when a turret was found,
 * and the factory relies on it to fall back to another award or return null. The icon comes from
 * the turret's weapon data rather than from the turret itself.
 */
using System.Collections.Generic;
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Common.DropAwards
{

	/// <summary>
	/// Turret Blueprint unlocks turret for local player
	/// </summary>
	public class TurretBlueprintAward : IAward
	{
		private bool _isApplied;
		private TurretData turret;
		public bool fulfilled;
		private int awardedLevel;

		public TurretBlueprintAward(ItemDropFactory.Rarity rarity)
		{
			// Holds the turrets whose tech level for the local faction already reaches the max
			// tech level; the list and the rarity go to getRandomWithRarity, and a null result
			// keeps fulfilled false.
			List<GameDataLootable> list = new List<GameDataLootable>();
			Tech tech=Service<SupervisorService>.GetInstance().match.state.tech;
			foreach (KeyValuePair<string, TurretData> entry in TurretData.list)
			{
				if (tech.getLevel(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, entry.Value) >= tech.getMaxTechLevel())
				{
					list.Add(entry.Value);
				}
			}
			
			turret = GameDataLootable.getRandomWithRarity<TurretData>(rarity, list);
			if (turret != null)
			{
				fulfilled = true;
			}
		}
		
		public TurretBlueprintAward(string prefabName)
		{
			turret = GameDataGlobal.find<TurretData>(prefabName);
			if (turret != null)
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
			Service<SupervisorService>.GetInstance().match.state.tech.Unlock(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, this.turret);
			awardedLevel = 1;
			_isApplied = true;
		}

		public Sprite getIcon()
		{
			return GameDataGlobal.find<WeaponData>(turret.weaponIntName).largeIcon;
		}

		public string getName()
		{
			return Localize.GetText(turret.getTranslationKey("displayName"), turret.displayName);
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
