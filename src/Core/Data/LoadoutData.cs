/*
 * A named ship loadout: an equipment preset plus the ship it is for, found lazily by prefab name.
 * The capability checks read either the ship's data or each turret's data from the preset.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;
	using JALNERO.Core.Data.Ship;

	[JSONOutputSkip("tradeCost")]
	public class LoadoutData : GameData
	{
		public ShipPresetData shipPresetData = new ShipPresetData();

		/// <summary>
		/// Every new instance, clones included, gets a fresh GUID string, because Clone does not
		/// copy it.
		/// </summary>
		public string refName = System.Guid.NewGuid().ToString();

		public bool deleteable = false;
		public bool deleted = false;

		private ShipData forShipData;

		/// <summary>
		/// Deep-copies the preset through ShipPresetData.Clone but shares the cached ship
		/// reference. Neither deleted nor refName is copied, so a clone starts undeleted with a new
		/// refName.
		/// </summary>
		public LoadoutData Clone()
		{
			LoadoutData clone = new LoadoutData()
			{
				deleteable = deleteable,
				shipPresetData = shipPresetData.Clone(),
				forShipData = forShipData,
				displayName = displayName

			};
			return clone;

		}

		/// <summary>
		/// The preset's shipPrefabName comes from the given ship, which is also cached, so
		/// getShipData needs no lookup.
		/// </summary>
		public static LoadoutData CreateBlank(ShipData forShipData)
		{
			LoadoutData ld = new LoadoutData();
			ld.deleteable = false;
			ld.shipPresetData = new ShipPresetData();
			ld.shipPresetData.shipPrefabName = forShipData.getPrefabName();
			ld.forShipData = forShipData;
			ld.displayName = "";
			return ld;
		}

		/// <summary>
		/// Looks the ship up by shipPresetData.shipPrefabName once and caches it; a null result is
		/// looked up again on the next call.
		/// </summary>
		public ShipData getShipData()
		{
			if(forShipData == null)
			{
				forShipData = GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName);
			}
			return forShipData;
		}

		/// <summary>
		/// A turret whose weapon deals negative damage counts as a repair tool, and one such turret
		/// is enough.
		/// </summary>
		public bool canRepair()
		{
			for(int i = 0; i< shipPresetData.turrets.Count; i++)
			{
				WeaponData wd = GameDataGlobal.find<WeaponData>(shipPresetData.turrets[i].getTurretData().weaponIntName);
				if(wd.effectToOther.damage < 0f)
				{
					return true;
				}
			}
			return false;
		}

		public bool hasHangar()
		{
			return getShipData().hangerCapacity > 0;
		}

		/// <summary>
		/// True when any turret lists Fighter among its targets; hasAM does the same check for
		/// Missile.
		/// </summary>
		public bool hasAA()
		{
			for (int i = 0; i < shipPresetData.turrets.Count; i++)
			{
				if(shipPresetData.turrets[i].getTurretData().willTarget.Contains(FlightModes.Fighter))
				{
					return true;
				}
			}
			return false;
		}

		public bool hasAM()
		{
			for (int i = 0; i < shipPresetData.turrets.Count; i++)
			{
				if (shipPresetData.turrets[i].getTurretData().willTarget.Contains(FlightModes.Missile))
				{
					return true;
				}
			}
			return false;
		}

		public bool canHarvest()
		{
			return getShipData().canMine;
		}

		public bool canCapture()
		{
			return getShipData().canCapture;
		}


		
	}
}
