/*
 * Keeps one faction's ship loadouts in a flat list and a map of default loadouts. Both are matched
 * by the ship prefab name stored in each loadout's preset. Deletion is soft: a set deleted flag
 * hides a loadout from the lookups below. DeleteLoadout refuses to remove the last live loadout
 * for a ship, so GetAnyLoadout can always supply a replacement default.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using System.Collections.Generic;

namespace JALNERO.Core.GameState.Loadouts
{
	public class FactionLoadouts
	{
		public int factionId;
		public List<LoadoutData> loadouts;
		public Dictionary<string, LoadoutData> defaults;

		/// <summary>
		/// The prefab name is copied only when shipData is given; with null, the new entry keeps
		/// the preset's existing prefab name.
		/// </summary>
		public LoadoutData AddLoadout(ShipData shipData)
		{
			var newLoadout = new LoadoutData();
			newLoadout.displayName = "New loadout";
			if (shipData != null)
			{
				newLoadout.shipPresetData.shipPrefabName = shipData.prefabName;
			}
			loadouts.Add(newLoadout);
			return newLoadout;
		}

		public void SetDefaultLoadout(ShipPresetData shipPresetData)
		{
			// Replaces the preset inside the existing default entry instead of swapping the map
			// entry, so any code holding that LoadoutData sees the change.
			var defaultLoadout = GetDefaultLoadout(shipPresetData.shipPrefabName);

			defaultLoadout.shipPresetData = shipPresetData;
		}

		public LoadoutData GetDefaultLoadout(string ship)
		{
			if (defaults.TryGetValue(ship, out var loadout))
			{
				return loadout;
			}

			return null;
		}

		public bool IsLastLoadoutForShip(LoadoutData loadoutData)
		{
			// Counts live loadouts that share the argument's prefab, the argument itself included
			// when it is in the list and not deleted; two or more means it is not the last.
			int count = 0;
			for (int i = 0; i < loadouts.Count; ++i)
			{
				if (!loadouts[i].deleted && loadouts[i].shipPresetData.shipPrefabName == loadoutData.shipPresetData.shipPrefabName)
				{
					count++;
				}
			}
			if(count > 1)
			{
				return false;
			}
			return true;
		}


		public List<LoadoutData> GetLoadouts(string shipPrefabName)
		{
			var result = new List<LoadoutData>();
			for (int i = 0; i < loadouts.Count; ++i)
			{
				if (!loadouts[i].deleted && loadouts[i].shipPresetData.shipPrefabName == shipPrefabName)
				{
					result.Add(loadouts[i]);
				}
			}

			return result;
		}

		public LoadoutData GetAnyLoadout(string shipPrefabName)
		{
			for (int i = 0; i < loadouts.Count; ++i)
			{
				if (!loadouts[i].deleted && loadouts[i].shipPresetData.shipPrefabName == shipPrefabName)
				{
					return loadouts[i];
				}
			}

			return null;
		}

		public bool DeleteLoadout(LoadoutData loadoutData)
		{
			if (!IsLastLoadoutForShip(loadoutData))
			{
				loadoutData.deleted = true;
			
				// Runs after the flag is set, so GetAnyLoadout skips this loadout and returns
				// another live one for the same ship, which the earlier count ensures exists.
				if (defaults[loadoutData.shipPresetData.shipPrefabName] == loadoutData)
				{
					defaults[loadoutData.shipPresetData.shipPrefabName] = GetAnyLoadout(loadoutData.shipPresetData.shipPrefabName);
				}

				return true;
			}

			return false;
		}
	}
}
