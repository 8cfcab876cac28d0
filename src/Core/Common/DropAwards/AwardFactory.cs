using System.Collections.Generic;
using JALNERO.Core.Data;
using static JALNERO.Core.Data.MissionData;
using JALNERO.Core.GameState;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common.ItemDrops;

namespace JALNERO.Core.Common.DropAwards
{
	/// <summary>
	/// This factory creates awards: both loot box and mission reward awards
	/// </summary>
	public class AwardFactory : Service<AwardFactory>
	{

		/// <summary>
		/// Award types
		/// </summary>
		public enum AwardType
		{
			TurretBlueprintAward,
			HullBlueprintAward,
			ModuleBlueprintAward,
			ResourceAward,
			ShipAward,
			ResearchAward,
			ProtomatterAward,
			Random		
		}

		/// <summary>
		/// Creates a new Award according to rarity and type
		/// </summary>
		/// <param name="rarity"></param>
		/// <param name="type"></param>
		public IAward create(ItemDropFactory.Rarity rarity, AwardType type)
		{
			IAward award;
			// Random is resolved from the drop types the current tech state allows. Integer Range
			// excludes its max, so any index of the list can be picked.
			if (type == AwardType.Random)
			{
				List<AwardType> lootableTypes = Service<SupervisorService>.GetInstance().match.state.tech.getAllowedDropTypes();
				type = lootableTypes[UnityEngine.Random.Range(0, lootableTypes.Count)];
			}
			
			award = null;

			switch (type)
			{
				case AwardType.TurretBlueprintAward:
					award = new TurretBlueprintAward(rarity);
					break;
				case AwardType.HullBlueprintAward:
					award = new HullBlueprintAward(rarity);
					break;
				case AwardType.ModuleBlueprintAward:
					award = new ModuleBlueprintAward(rarity);
					break;
				case AwardType.ResourceAward:
					award = new ResourceAward(rarity);
					break;
				case AwardType.ResearchAward:
					award = new ResearchAward(rarity);
					break;
				case AwardType.ProtomatterAward:
					award = new ProtomatterAward(rarity);
					break;
			}

			// A blueprint roll that finds nothing falls back to a resource award of the same
			// rarity, so this overload hands back a fulfilled award.
			if (!award.isFulfilled())
			{
				award = new ResourceAward(rarity);
			}
			return award;

		}

		/// <summary>
		/// Creates a new Award based on data
		/// </summary>
		/// <param name="data">contains rewardType, value and prefabName</param>
		/// <param name="location">Can be null for non ship awards, may be needed for SHIPBUILD missions</param>
		/// <returns></returns>
		public IAward create(MissionRewardData data, StarSystem location = null)
		{
			// Mission rewards carry fixed content: blueprints use the prefab name, amounts use
			// value, ships use the preset and location.
			IAward award = null;           
			switch (data.rewardType)
			{
				case AwardFactory.AwardType.TurretBlueprintAward:
					award = new TurretBlueprintAward(data.rewardPrefabName);
					break;
				case AwardFactory.AwardType.HullBlueprintAward:
					award = new HullBlueprintAward(data.rewardPrefabName);
					break;
				case AwardFactory.AwardType.ModuleBlueprintAward:
					award = new ModuleBlueprintAward(data.rewardPrefabName);
					break;
				case AwardFactory.AwardType.ResourceAward:
					award = new ResourceAward(data.value);
					break;
				case AwardFactory.AwardType.ResearchAward:
					award = new ResearchAward(data.value);
					break;
				case AwardFactory.AwardType.ProtomatterAward:
					award = new ProtomatterAward(data.value);
					break;
				case AwardFactory.AwardType.ShipAward:
					award = new ShipAward(data.shipPresetData, location);
					break;
			}
			// Unlike the rarity overload there is no fallback here; callers receive null when the
			// named blueprint is not found.
			if (!award.isFulfilled())
			{
				// If awarding hull, module or turret fails:
				
				return null;
			}

			return award; 
		}
		

		public AwardType getRandomLootableType()
		{
			// Integer Range(0, 2) returns 0 or 1, so only the first two enum values,
			// TurretBlueprintAward and HullBlueprintAward, can come out.
			int type = UnityEngine.Random.Range(0, 2);
			AwardType randomType = (AwardType) System.Enum.GetValues(typeof(AwardType)).GetValue(type);
			return randomType;
		}
	}
}
