/*
 * Defines the data record for an ability: how it starts, what it targets, where its visual effect
 * plays, what it launches, and the effect and strategic effect it applies. A radius selection,
 * filtered by faction and weight class, can apply a nested ability to everything in range. Many
 * fields carry StatInfo or StatUnpack attributes, and the class names displayName and tradeCost
 * for JSONOutputSkip.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Localization.Metadata;

using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Attributes;
using JALNERO.UI.Common.BarStats;

namespace JALNERO.Core.Data{
	[JSONOutputSkip(new string[]{"displayName", "tradeCost"})]
	public class AbilityData: GameDataGlobal {
		public enum Start{
			Wormhole,
			Target
		}
		public enum Target{
			Ship,
			Space
		}
		public enum VFXLocation{
			None,
			FirePoints,
			EnginePoints,
			Hull,
			Center,
			Turrets,
		}
		
		public enum RadiusSelectFaction{
			None,
			Allies,
			Enemies,
			AlliesAndSelf,
			EnemiesAndSelf,
			All
		}
		public enum AppliesTo{
			Self,
			Ally,
			Enemy,
			None
		}
		public Start start;
		// Defaults to the Attack and AttackPart jobs; any other job list must be assigned
		// explicitly.
		public List<Job> orderType = new List<Job>(){Job.Attack, Job.AttackPart};
		public string spawnModuleActivate;
		public string vfx = ""; //Effects, like for an aura, etc.
		[StatInfo("launches", "", null, "launches", StatData.StatType.Item)]public ItemGroupData.ItemData spawnInfo = new ItemGroupData.ItemData();	//FOR LAUNCH, what to spawn
		[StatUnpack("")]public Effect effect = new Effect();	//For Buffs/Debuffs/Etc. applied
		[StatUnpack("")]public StrategicEffect strategicEffect = new StrategicEffect();
		public float fxDuration = 1;
		[StatInfo("duration", "s", null, "duration", StatData.StatType.Item)]public float duration;	//for buffs, 0 is instant
		public Target target;
		[StatInfo("radius", "", null, "", StatData.StatType.Item)]public float radius;
		[StatInfo("factionAffected", "", null, "", StatData.StatType.Item)]public RadiusSelectFaction radiusSelectFaction;
		[StatInfo("typeAffected", "", null, "", StatData.StatType.Item)]public List<WeightClass> radiusSelectWeight = new List<WeightClass>();	//leave empty for all
		[StatInfo("rechargeTime", "s", null, "reloadTime", StatData.StatType.Item)]public float chargeTime;
		public float initialiseDelay;	//time to charge
		// Defaults to None rather than Self, so an ability affects no side unless this is set.
		public AppliesTo appliesTo = AbilityData.AppliesTo.None;
		
		public VFXLocation vfxLocation;

		// Another full AbilityData nested inside this one; as a class field it is null unless
		// assigned.
		[StatUnpack("radiusEffect")] public AbilityData radiusAbility;		//uses everything from abilities data except orders decides what the "radius ability" is
		[StatInfo("activationCost", "", null, "resources-64", StatData.StatType.Item)] public int activationCost = 0;

		public Material applyMaterial;
	}
}
