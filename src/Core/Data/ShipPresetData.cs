/*
 * An equipment preset for one ship: turrets and modules keyed by port number, and fighters keyed
 * by hangar slot, each entry naming its item by prefab name. Entries resolve their definitions
 * lazily through GameDataGlobal.find and cache them. Clone gives independent slot lists, overlay
 * builds on such a clone, and the setEquipmentById overloads update or append slots. GetDps
 * combines turret and weapon data with module buffs, while Matches compares two presets slot by
 * slot in list order.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;
	using JALNERO.Core.Data.Ship;
	using System.Collections.Generic;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class ShipPresetData : GameData
	{
		public string shipPrefabName = "";

		public List<ShipPresetTurret> turrets = new List<ShipPresetTurret>();

		public List<ShipPresetModule> modules = new List<ShipPresetModule>();

		public List<ShipPresetFighter> fighters = new List<ShipPresetFighter>();

		/// <summary>
		/// One turret slot; port is the key that the preset's methods search by.
		/// </summary>
		[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
		public class ShipPresetTurret : GameData
		{
			public string turretPrefabName = "";

			public int port;

			private TurretData td;

			public ShipPresetTurret Clone()
			{
				// Shallow copy, so the cached td reference carries over to the clone.
				ShipPresetTurret clone = (ShipPresetTurret)MemberwiseClone();
				return clone;
			}

			/// <summary>
			/// Equal when both the prefab name and the port match; the cached definition plays no
			/// part.
			/// </summary>
			public bool Matches(ShipPresetTurret other)
			{
				bool toReturn = true;

				if (turretPrefabName != other.turretPrefabName)
				{
					toReturn = false;
				}

				if (port != other.port)
				{
					toReturn = false;
				}

				return toReturn;
			}

			/// <summary>
			/// Resolves the definition once and caches it; if find returns null, the lookup runs
			/// again on the next call.
			/// </summary>
			public TurretData getTurretData()
			{
				if (td == null)
				{
					td = GameDataGlobal.find<TurretData>(turretPrefabName);
				}
				return td;
			}

		}

		[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
		public class ShipPresetModule : GameData
		{
			public string modulePrefabName = "";

			public int port;

			private ModuleData md;

			public ShipPresetModule Clone()
			{
				ShipPresetModule clone = (ShipPresetModule)MemberwiseClone();
				return clone;
			}

			public bool Matches(ShipPresetModule other)
			{
				bool toReturn = true;

				if (modulePrefabName != other.modulePrefabName)
				{
					toReturn = false;
				}

				if (port != other.port)
				{
					toReturn = false;
				}

				return toReturn;
			}

			public ModuleData getModuleData()
			{
				if (md == null)
				{
					md = GameDataGlobal.find<ModuleData>(modulePrefabName);
				}
				return md;
			}
		}

		[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
		public class ShipPresetFighter : GameData
		{
			public string fighterPrefabName = "";

			public int hangarSlot;

			private JALNERO.Core.Data.Ship.ShipData sd;

			public ShipPresetFighter Clone()
			{
				ShipPresetFighter clone = (ShipPresetFighter)MemberwiseClone();
				return clone;
			}

			public bool Matches(ShipPresetFighter other)
			{
				bool toReturn = true;

				if (fighterPrefabName != other.fighterPrefabName)
				{
					toReturn = false;
				}

				if (hangarSlot != other.hangarSlot)
				{
					toReturn = false;
				}

				return toReturn;
			}

			/// <summary>
			/// An empty fighterPrefabName marks an empty slot, so no lookup is made and null is
			/// returned.
			/// </summary>
			public JALNERO.Core.Data.Ship.ShipData getShipData()
			{
				if (sd == null && fighterPrefabName != "")
				{
					sd = GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>(fighterPrefabName);
				}
				return sd;
			}
		}


		/// <summary>
		/// MemberwiseClone copies shipPrefabName but would leave the three lists shared. Each list
		/// is therefore replaced with a new list of cloned entries, so changing a clone's slots
		/// leaves the source untouched.
		/// </summary>
		public ShipPresetData Clone()
		{
			ShipPresetData shipPresetClone = (ShipPresetData)MemberwiseClone();

			shipPresetClone.turrets = new List<ShipPresetTurret>();
			shipPresetClone.modules = new List<ShipPresetModule>();
			shipPresetClone.fighters = new List<ShipPresetFighter>();
			for (int i = 0; i < turrets.Count; i++)
			{

				shipPresetClone.turrets.Add(turrets[i].Clone());
			}

			for (int i = 0; i < modules.Count; i++)
			{
				shipPresetClone.modules.Add(modules[i].Clone());
			}

			for (int i = 0; i < fighters.Count; i++)
			{
				shipPresetClone.fighters.Add(fighters[i].Clone());
			}


			return shipPresetClone;
		}

		/// <summary>
		/// Sums each turret's sustained damage per second, optionally scaled by that turret's
		/// modifier against the target's weight class. The total is then multiplied by the module
		/// damage buff. Float values are converted to decimal per turret.
		/// </summary>
		public decimal GetDps(JALNERO.Core.Data.Ship.ShipData against = null)
		{
			decimal totalDps = (decimal)0.0f;
			decimal thisDps = (decimal)0.0f;
			for (int i = 0; i < turrets.Count; i++)
			{
				TurretData td = GameDataGlobal.find<TurretData>(turrets[i].turretPrefabName);
				WeaponData wd = GameDataGlobal.find<WeaponData>(td.weaponIntName);
				// One cycle lasts fireRate per shot times magazineSize shots, plus the reload.
				// Example: fireRate 0.5, magazineSize 5 and reloadTime 2.5 give dt 5, and damage
				// 10 then yields 10 * 5 / 5 = 10 per second. A zero dt makes the float division
				// infinite or NaN, and the decimal cast then throws OverflowException.
				float dt = td.fireRate * td.magazineSize + td.reloadTime;
				thisDps = (decimal)(wd.effectToOther.damage * td.magazineSize / dt);
				// Only Frigate, Cruiser, Carrier, Station and Fighter targets apply a multiplier;
				// any other weight class keeps the raw value. With a frigate modifier of 1.5, the
				// example above becomes 15.
				if (against != null)
				{
					if (against.weightClass == WeightClass.Frigate)
					{
						thisDps *= (decimal)(td.modifier.frigate);
					}
					else if (against.weightClass == WeightClass.Cruiser)
					{
						thisDps *= (decimal)(td.modifier.cruiser);
					}
					else if (against.weightClass == WeightClass.Carrier)
					{
						thisDps *= (decimal)(td.modifier.carrier);
					}
					else if (against.weightClass == WeightClass.Station)
					{
						thisDps *= (decimal)(td.modifier.station);
					}
					else if (against.weightClass == WeightClass.Fighter)
					{
						thisDps *= (decimal)(td.modifier.fighter);
					}
				}

				totalDps += thisDps;
			}
			return totalDps * (decimal)GetDamageBuff();
		}

		/// <summary>
		/// Additive buff from passive modules, meaning those whose trigger is Unset. Each adds its
		/// damageBuff minus 1 to a base taken from a fresh Effect's rateOfFireBuff. With a base of
		/// 1 and modules at 1.2 and 1.1, the result is 1.3.
		/// </summary>
		public float GetDamageBuff()
		{
			Effect defaultEffect = new Effect();
			float toReturn = defaultEffect.rateOfFireBuff;
			ModuleData md;
			for (int i = 0; i < modules.Count; i++)
			{
				md = GameDataGlobal.find<ModuleData>(modules[i].modulePrefabName);
				if (md.trigger == ModuleData.Trigger.Unset)
				{
					toReturn += (md.ability.effect.damageBuff - 1f);
				}
			}
			return toReturn;
		}

		/// <summary>
		/// Works on a clone of source; each overlay slot replaces the same port or slot, or is
		/// appended if absent. Empty fighter slots in the overlay are skipped.
		/// </summary>
		public static ShipPresetData overlay(ShipPresetData source, ShipPresetData overlay)
		{
			ShipPresetData cl = source.Clone();
			// Turrets are applied first, then modules, then fighters. Because setEquipmentById
			// replaces by key, a later overlay entry for the same port overwrites an earlier one.
			for (int i = 0; i < overlay.turrets.Count; i++)
			{
				cl.setEquipmentById(GameDataGlobal.find<TurretData>(overlay.turrets[i].turretPrefabName), overlay.turrets[i].port);
			}
			for (int i = 0; i < overlay.modules.Count; i++)
			{
				cl.setEquipmentById(GameDataGlobal.find<ModuleData>(overlay.modules[i].modulePrefabName), overlay.modules[i].port);
			}
			for (int i = 0; i < overlay.fighters.Count; i++)
			{
				if (overlay.fighters[i].fighterPrefabName == "")
				{
					continue;
				}
				cl.setEquipmentById(GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>(overlay.fighters[i].fighterPrefabName), overlay.fighters[i].hangarSlot);
			}
			return cl;
		}

		/// <summary>
		/// Returns the first matching prefab name, or null when the port is empty; getModuleById
		/// and getFighterBySlot follow the same rule.
		/// </summary>
		public string getTurretById(int portId)
		{
			for (int i = 0; i < turrets.Count; i++)
			{
				if (turrets[i].port == portId)
				{
					return turrets[i].turretPrefabName;
				}
			}

			return null;
		}

		public string getModuleById(int portId)
		{
			for (int i = 0; i < modules.Count; i++)
			{
				if (modules[i].port == portId)
				{
					return modules[i].modulePrefabName;
				}
			}

			return null;
		}

		public string getFighterBySlot(int slotId)
		{
			for (int i = 0; i < fighters.Count; i++)
			{
				if (fighters[i].hangarSlot == slotId)
				{
					return fighters[i].fighterPrefabName;
				}
			}

			return null;
		}

		/// <summary>
		/// Renames every module entry on portId, not just the first, and appends a new entry when
		/// none exists. The turret and fighter overloads follow the same pattern on their own
		/// lists.
		/// </summary>
		public void setEquipmentById(ModuleData moduleData, int portId)
		{
			bool found = false;
			for (int i = 0; i < modules.Count; i++)
			{
				if (modules[i].port == portId)
				{
					modules[i].modulePrefabName = moduleData.prefabName;
					found = true;
				}
			}
			if (!found)
			{
				ShipPresetModule spm = new ShipPresetModule();
				spm.modulePrefabName = moduleData.prefabName;
				spm.port = portId;
				modules.Add(spm);
			}
		}

		public void setEquipmentById(TurretData turretData, int portId)
		{
			bool found = false;
			for (int i = 0; i < turrets.Count; i++)
			{
				if (turrets[i].port == portId)
				{
					turrets[i].turretPrefabName = turretData.prefabName;
					found = true;
				}
			}
			if (!found)
			{
				ShipPresetTurret spm = new ShipPresetTurret();
				spm.turretPrefabName = turretData.prefabName;
				spm.port = portId;
				turrets.Add(spm);
			}
		}

		public void setEquipmentById(JALNERO.Core.Data.Ship.ShipData shipData, int hangarSlot)
		{
			bool found = false;
			for (int i = 0; i < fighters.Count; i++)
			{
				if (fighters[i].hangarSlot == hangarSlot)
				{
					fighters[i].fighterPrefabName = shipData.prefabName;
					found = true;
				}
			}
			if (!found)
			{
				ShipPresetFighter spm = new ShipPresetFighter();
				spm.fighterPrefabName = shipData.prefabName;
				spm.hangarSlot = hangarSlot;
				fighters.Add(spm);
			}
		}

		/// <summary>
		/// Removes the last turret on portId if one exists; only when no turret matches is the last
		/// matching module removed. Fighters are never touched, and an unknown port does nothing.
		/// </summary>
		public void clearFromPortId(int portId)
		{
			int removeIndex = -1;
			for (int i = 0; i < turrets.Count; i++)
			{
				if (turrets[i].port == portId)
				{
					removeIndex = i;
				}
			}
			// removeIndex stays -1 when no turret matched, which lets the module search reuse it.
			if (removeIndex != -1)
			{
				turrets.RemoveAt(removeIndex);
				return;
			}

			for (int i = 0; i < modules.Count; i++)
			{
				if (modules[i].port == portId)
				{
					removeIndex = i;
				}
			}
			if (removeIndex != -1)
			{
				modules.RemoveAt(removeIndex);
				return;
			}
		}

		/// <summary>
		/// Presets match when the ship, the turret and module counts and the number of filled
		/// fighter slots all agree, and each pair at the same list index matches. Order matters, so
		/// the same slots listed in a different order do not match. Mismatches are logged.
		/// </summary>
		public bool Matches(ShipPresetData other)
		{
			bool matches = true;

			// Empty fighter slots are dropped from both sides, so a preset with an extra blank
			// slot still matches one without it.
			List<ShipPresetFighter> fightersA = new List<ShipPresetFighter>();
			for (int i = 0; i < fighters.Count; i++)
			{
				if (fighters[i].fighterPrefabName != "")
				{
					fightersA.Add(fighters[i]);
				}
			}

			List<ShipPresetFighter> fightersB = new List<ShipPresetFighter>();
			for (int i = 0; i < other.fighters.Count; i++)
			{
				if (other.fighters[i].fighterPrefabName != "")
				{
					fightersB.Add(other.fighters[i]);
				}
			}


			// Differing counts fail at once, which also keeps the index loops below within the
			// bounds of both lists.
			if (
				shipPrefabName != other.shipPrefabName
				|| turrets.Count != other.turrets.Count
				|| modules.Count != other.modules.Count
				|| fightersA.Count != fightersB.Count
				)
			{
				matches = false;
			}
			else
			{

				for (int i = 0; i < turrets.Count; i++)
				{
					if (!turrets[i].Matches(other.turrets[i]))
					{
						matches = false;
						UnityEngine.Debug.Log("No match");
						UnityEngine.Debug.Log(turrets[i].port.ToString() + " " + other.turrets[i].port.ToString());
					}
				}
				for (int i = 0; i < modules.Count; i++)
				{
					if (!modules[i].Matches(other.modules[i]))
					{
						matches = false;
						UnityEngine.Debug.Log("No match");
					}
				}
				for (int i = 0; i < fightersA.Count; i++)
				{
					if (!fightersA[i].Matches(fightersB[i]))
					{
						matches = false;
						UnityEngine.Debug.Log("No match");
					}
				}
			}





			return matches;
		}

	}
}
