/*
 * Describes item drops and stackable stat effects, along with the display metadata used to present
 * effect stats. Effects are merged with Add. Multiplier fields that default to 1 are summed as
 * offsets from 1, and point and percent fields are summed directly. Hull regeneration and damage
 * are scaled by the incoming effect's weight-class modifier, and negated damage takes the larger
 * value. Three static dictionaries map field names to labels, units and maximums; they are shared
 * by every Effect and filled by the first one constructed. The lookup helpers fall back to the raw
 * field name, an empty unit or a null icon when no entry exists.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using UnityEngine;

namespace JALNERO.Core.Data
{
	/// <summary>
	/// All three fields start at zero, so type and rarity default to whichever enum members have
	/// the value 0.
	/// </summary>
	public class DropData : GameData
	{
		public float chance = 0;
		public Common.ItemDrops.ItemDropFactory.Type type = 0;
		public Common.ItemDrops.ItemDropFactory.Rarity rarity = 0;
	}

	[Serializable]
	public class Effect : GameData
	{
		public Effect()
		{
			// The count check makes the fill run once per process. defineNames uses
			// Dictionary.Add, which throws on a key that is already present, so it must not run
			// again once the dictionaries are filled.
			if (fieldToNameRef.Count==0)
				defineNames();
		}
		
		/// <summary>
		/// Keyed by FieldInfo.Name, so an entry only applies when its key spells a field name
		/// exactly.
		/// </summary>
		public static Dictionary<string, string> fieldToNameRef = new Dictionary<string, string>();
		public static Dictionary<string, string> fieldUnitRef = new Dictionary<string, string>();
		public static Dictionary<string, float> fieldMaximumRef = new Dictionary<string, float>();

		public float duration = 0;

		[StatInfo("magazineBuff", "", null, "", UI.Common.BarStats.StatData.StatType.Item)]
		public float magazineBuffPercent = 0;
		//note for ammo storage, this can be negative
		public int ammoStorageBuffPoints = 0;
		public float capacitorBuffPercent = 0;
		public float reactorBuffPercent = 0;
		[StatInfo("hullRegen", "/s", null, "", UI.Common.BarStats.StatData.StatType.Item)]
		public float hullRegenPerSec = 0;
		[StatInfo("resourceBonus", "", null, "resources-64", UI.Common.BarStats.StatData.StatType.Item)]
		public int resourceBonus = 0;
		[StatInfo("researchPoints", "", null, "research", UI.Common.BarStats.StatData.StatType.Item)]
		public int researchBonus = 0;
		[StatInfo("protomatterBonus", "", null, "protomatter", UI.Common.BarStats.StatData.StatType.Item)]
		public int protomatterBonus = 0;
		[StatInfo("hullBuff", "", null, "", UI.Common.BarStats.StatData.StatType.Item)]
		public decimal hullBuff = 1;
		public float sensorBuffPercent = 0;
		[StatInfo("damage", "", null, "damage", UI.Common.BarStats.StatData.StatType.Item)]
		public float damage = 0;
		[StatInfo("rateOfFire", "", null, "fireRate", UI.Common.BarStats.StatData.StatType.Item)]
		public float rateOfFireBuff = 1;
		[StatInfo("reloadTime", "", null, "reloadTime", UI.Common.BarStats.StatData.StatType.Item)]
		public float reloadTimeBuff = 1;
		[StatInfo("damageModifier", "", null, "damage", UI.Common.BarStats.StatData.StatType.Item)]
		public float damageBuff = 1;
		[StatInfo("negateDamage", "", null, "", UI.Common.BarStats.StatData.StatType.Item)]
		public float negateDamage = 0;
		[StatInfo("accuracy", "", null, "reloadTime", UI.Common.BarStats.StatData.StatType.Item)]
		public float accuracyBuff = 1;


		[StatInfo("Speed","", null, "speed", UI.Common.BarStats.StatData.StatType.Item)]
		public float maxSpeedBuff = 1;
		[StatInfo("turnRate", "", null, "angle", UI.Common.BarStats.StatData.StatType.Item)]
		public float maxTurnSpeedBuff = 1;
		public Modifier modifier = new Modifier();
		
		/// <summary>
		/// Folds effect b into this one for a ship of the given weight class. Fields not touched
		/// here keep this instance's values; these include duration, reactorBuffPercent,
		/// researchBonus, protomatterBonus, damageBuff and accuracyBuff.
		/// </summary>
		public void Add(Effect b, WeightClass weightClass)
		{
			magazineBuffPercent += b.magazineBuffPercent;
			ammoStorageBuffPoints += b.ammoStorageBuffPoints;
			capacitorBuffPercent += b.capacitorBuffPercent;
			// Multipliers stack additively around 1: combining 1.2 with 1.1 gives 1 + 0.2 + 0.1 =
			// 1.3, not 1.32.
			hullBuff += b.hullBuff-1;
			sensorBuffPercent += b.sensorBuffPercent;
			rateOfFireBuff += b.rateOfFireBuff - 1;
			reloadTimeBuff += b.reloadTimeBuff - 1;
			// Only the incoming effect's modifier is applied, so values already accumulated here
			// are not rescaled.
			hullRegenPerSec += b.hullRegenPerSec* b.modifier.getModifier(weightClass);
			maxSpeedBuff += b.maxSpeedBuff-1;
			maxTurnSpeedBuff += b.maxTurnSpeedBuff-1;
			resourceBonus += b.resourceBonus;
			damage+= b.damage * b.modifier.getModifier(weightClass);
			// Damage negation does not stack; the stronger value wins, so 0.3 and 0.5 give 0.5.
			negateDamage = Mathf.Max(negateDamage, b.negateDamage);
		}

		/// <summary>
		/// Returns the display label registered for the field, or the field's own name when none is
		/// registered.
		/// </summary>
		public string fieldToName(System.Reflection.FieldInfo field)
		{
			var fName = field.Name;
			if (fieldToNameRef.ContainsKey(field.Name))
				fName=fieldToNameRef[field.Name];
			return fName;
		}

		/// <summary>
		/// Returns an empty string when the field has no registered unit.
		/// </summary>
		public string fieldUnit(System.Reflection.FieldInfo field)
		{
			string fUnit = "";
			if (fieldUnitRef.ContainsKey(field.Name))
				fUnit = fieldUnitRef[field.Name];
			return fUnit;
		}
		
		/// <summary>
		/// Looks the attribute name up in the UI controller's shared icon table and returns null
		/// when no sprite is registered under it.
		/// </summary>
		public Sprite getIcon(string attributeName)
		{
			if (UI.UIController.effectIcons.ContainsKey(attributeName))
				return UI.UIController.effectIcons[attributeName];
			return null;
		}

		public void defineNames()
		{
			fieldToNameRef.Add("magazineBuffPercent","Magazine size");
			fieldToNameRef.Add("ammoStorageBuffPoints","Ammo storage");
			fieldToNameRef.Add("capacitorBuffPercent","Capacitor");
			fieldToNameRef.Add("reactorBuffPercent","Reactor output");
			fieldToNameRef.Add("hullBuff","Hull");
			fieldToNameRef.Add("hullRegenPerSec","Hull regeneration");
			fieldToNameRef.Add("sensorBuffPercent","Sensor range");
			fieldToNameRef.Add("damage","Damage");
			fieldToNameRef.Add("rateOfFireBuff","Rate of fire");
			fieldToNameRef.Add("reloadTimeBuffPercent","Reload time");
			fieldToNameRef.Add("duration","Effect duration");
			fieldToNameRef.Add("negateDamage","Damage negated");
			fieldToNameRef.Add("maxSpeedBuff","Speed");
			fieldToNameRef.Add("maxTurnSpeedBuff","Turn rate");
			fieldToNameRef.Add("resourceBonus","Resources provided");

			fieldUnitRef.Add("magazineBuffPercent","%");
			fieldUnitRef.Add("ammoStorageBuffPoints","");
			fieldUnitRef.Add("capacitorBuffPercent","%");
			fieldUnitRef.Add("reactorBuffPercent","%");
			fieldUnitRef.Add("hullBuff","%");
			fieldUnitRef.Add("hullRegenPerSec","/s");
			fieldUnitRef.Add("sensorBuffPercent","%");
			fieldUnitRef.Add("damage","");
			fieldUnitRef.Add("rateOfFireBuff","");
			fieldUnitRef.Add("reloadTimeBuffPercent","%");
			fieldUnitRef.Add("duration","s");
			fieldUnitRef.Add("negateDamage","");
			fieldUnitRef.Add("maxSpeedBuff","");
			fieldUnitRef.Add("maxTurnSpeedBuff","");
			fieldUnitRef.Add("resourceBonus","/turn");

			// Maximums sit on each stat's own scale. Percent fields go up to 200, while multiplier
			// fields such as rateOfFireBuff and maxSpeedBuff use small factors like 5 and 2.
			fieldMaximumRef.Add("magazineBuffPercent", 200);
			fieldMaximumRef.Add("ammoStorageBuffPoints", 200000);
			fieldMaximumRef.Add("capacitorBuffPercent", 200);
			fieldMaximumRef.Add("reactorBuffPercent", 200);
			fieldMaximumRef.Add("hullBuff", 200);
			fieldMaximumRef.Add("hullRegenPerSec", 500);
			fieldMaximumRef.Add("sensorBuffPercent", 200);
			fieldMaximumRef.Add("damage", 2000);
			fieldMaximumRef.Add("rateOfFireBuff", 5);
			fieldMaximumRef.Add("reloadTimeBuffPercent", 200);
			fieldMaximumRef.Add("duration", 10);
			fieldMaximumRef.Add("negateDamage", 1);
			fieldMaximumRef.Add("maxSpeedBuff", 2);
			fieldMaximumRef.Add("maxTurnSpeedBuff", 2);
			fieldMaximumRef.Add("resourceBonus", 2000);
		}
	}
}
