/*
 * Tracks, for each faction, a level and reverse-engineering progress for every tech item in the
 * global tech list, and answers whether ships, turrets and modules are usable. init builds one
 * record per faction and item through CreateEntries, which reads the faction list from the owning
 * state, so factionStates must exist first. Unlocking sets a record's level to 1 and locking sets
 * it to 0, while isUnlocked treats anything not lootable as always available. Tree items,
 * reverse-engineerable items, the global tech list and allowed drop types are cached on first
 * request. Saving groups records by faction id; loading rebuilds default records and overlays the
 * saved levels.
 */
using System.Collections.Generic;
using System.Linq;

using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;

namespace JALNERO.Core.GameState
{
	public class Tech : IGameState<StateData.TechStateData>
	{
		/// <summary>
		/// Keyed by Faction object; each list holds one record per tech prefab name, found by
		/// linear search in GetForFaction.
		/// </summary>
		Dictionary<Faction, List<StateData.TechLevelData>> techStatus;
		private List<TechTreeItemData> allTechTreeItems = null;
		private List<IGameDataTechUnlock> allTechItems = null;
		private List<GameDataTechUnlockReference> reverseEngineerableItems = null;

		public State state;

		int maxTechLevel = 1000;

		public Tech(State state)
		{
			this.state = state;
			init();
		}

		/// <summary>
		/// Flattens every tech tree in the campaign package into one list on the first call and
		/// serves the cached list afterwards; items with no techReference are left out.
		/// </summary>
		public IList<TechTreeItemData> GetAllTechTreeItems()
		{
			if(allTechTreeItems == null)
			{
				allTechTreeItems = new List<TechTreeItemData>();
				for(int i = 0; i < state.campaignPackage.techTreeData.Count; i ++)
				{
					for(int j = 0; j < state.campaignPackage.techTreeData[i].techTreeItems.Count; j ++)
					{
						if(state.campaignPackage.techTreeData[i].techTreeItems[j].techReference != null)
						{
							allTechTreeItems.Add(state.campaignPackage.techTreeData[i].techTreeItems[j]);
						}
					}
				}
			}
			// A read-only wrapper over the cached list, so callers cannot add to or remove from
			// the cache.
			return allTechTreeItems.AsReadOnly();
		}

		public IList<IGameDataTechUnlock> GetAllTech()
		{
			// Built once from the global tech list; init does not clear this cache.
			if(allTechItems == null)
			{
				allTechItems = new List<IGameDataTechUnlock>();
				foreach(KeyValuePair<string, IGameDataTechUnlock> kvPair in JALNERO.Core.Data.GameData.globalTechList)
				{
					allTechItems.Add(kvPair.Value);
				}
			}
			return allTechItems.AsReadOnly();
		}

		public IList<GameDataTechUnlockReference> GetReverseEngineerableItems()
		{
			if(reverseEngineerableItems == null)
			{
				reverseEngineerableItems = new List<GameDataTechUnlockReference>();
				for(int i = 0; i < state.campaignPackage.techTreeData.Count; i++)
				{
					reverseEngineerableItems.AddRange(state.campaignPackage.techTreeData[i].reverseEngineerableTech);
				}
			}
			return reverseEngineerableItems.AsReadOnly();
		}

		/// <summary>
		/// Matches by prefab name against the combined reverse-engineerable lists of all trees.
		/// </summary>
		public bool CanBeReverseEngineered(IGameDataTechUnlock gd)
		{
			IList<GameDataTechUnlockReference> items = GetReverseEngineerableItems();
			for(int i = 0; i < items.Count; i++)
			{
				if(items[i].gameDataPrefabName == gd.getPrefabName())
				{
					return true;
				}
			}

			return false;
		}

		List<Common.DropAwards.AwardFactory.AwardType> allowedAwardTypes;
		public List<Common.DropAwards.AwardFactory.AwardType> getAllowedDropTypes()
		{
			// Computed once, so later changes to the campaign's loot flags or loot counts are not
			// seen, and init does not reset this cache.
			if(allowedAwardTypes == null)
			{
				allowedAwardTypes = new List<Common.DropAwards.AwardFactory.AwardType>();

				System.Array vals = System.Enum.GetValues(typeof(Common.DropAwards.AwardFactory.AwardType));
				for(int i = 0; i < vals.Length; i++)
				{
					Common.DropAwards.AwardFactory.AwardType type = (Common.DropAwards.AwardFactory.AwardType)vals.GetValue(i);
					switch(type)
					{
						// These award types are never added to the allowed list, and neither is
						// any enum value missing from this switch.
						case Common.DropAwards.AwardFactory.AwardType.ShipAward:
						case Common.DropAwards.AwardFactory.AwardType.ResearchAward:
						case Common.DropAwards.AwardFactory.AwardType.ProtomatterAward:
						case Common.DropAwards.AwardFactory.AwardType.Random:
							break;
						case Common.DropAwards.AwardFactory.AwardType.HullBlueprintAward:
							// Blueprint drops need both the campaign flag and at least one
							// lootable item of that kind; resources need only the flag.
							if(state.campaignPackage.campaignData.lootDropHulls && GameDataLootable.lootCount<Data.Ship.ShipData>() > 0) { allowedAwardTypes.Add(type); }
							break;
						case Common.DropAwards.AwardFactory.AwardType.TurretBlueprintAward:
							if(state.campaignPackage.campaignData.lootDropTurrets && GameDataLootable.lootCount<TurretData>() > 0) { allowedAwardTypes.Add(type); }
							break;
						case Common.DropAwards.AwardFactory.AwardType.ModuleBlueprintAward:
							if(state.campaignPackage.campaignData.lootDropModules && GameDataLootable.lootCount<ModuleData>() > 0) { allowedAwardTypes.Add(type); }
							break;
						case Common.DropAwards.AwardFactory.AwardType.ResourceAward:
							if(state.campaignPackage.campaignData.lootDropResources) { allowedAwardTypes.Add(type); }
							break;
					}
				}
			}

			return allowedAwardTypes;
		}

		/// <summary>
		/// Resets the records and two of the caches; allTechItems and allowedAwardTypes keep their
		/// values.
		/// </summary>
		void init()
		{
			techStatus = new Dictionary<Faction, List<StateData.TechLevelData>>();
			allTechTreeItems = null;
			reverseEngineerableItems = null;
			CreateEntries();

		}

		public int getMaxTechLevel()
		{
			return maxTechLevel;
		}

		/// <summary>
		/// GetForFaction hands back a new unattached record when the faction or prefab name has no
		/// entry, so unlocking such an item changes nothing stored.
		/// </summary>
		public void Unlock(Faction f, GameDataGlobal item)
		{

			GetForFaction(f, item.prefabName).level = 1;

		}

		public void Lock(Faction f, GameDataGlobal item)
		{

			GetForFaction(f, item.prefabName).level = 0;
		}

		public int getLevel(Faction f, GameDataGlobal item)
		{
			return GetForFaction(f, item.prefabName).level;
		}

		public bool isUnlocked(Faction f, GameDataGlobal item)
		{

			// Items that are not GameDataLootable count as unlocked for every faction, whatever
			// their level; lootable items need a level above 0.
			if(!(item is GameDataLootable) || GetForFaction(f, item.prefabName).level > 0)
				return true;
			else
				return false;

		}

		/// <summary>
		/// True only when every turret, module and fighter in the preset passes isUnlocked; the
		/// first locked part ends the check.
		/// </summary>
		public bool PresetIsUnlocked(Faction f, ShipPresetData presetData)
		{

			for(int i = 0; i < presetData.turrets.Count; i++)
			{
				if(!isUnlocked(f, presetData.turrets[i].getTurretData()))
				{
					return false;
				}
			}

			for(int i = 0; i < presetData.modules.Count; i++)
			{
				if(!isUnlocked(f, presetData.modules[i].getModuleData()))
				{
					return false;
				}
			}

			for(int i = 0; i < presetData.fighters.Count; i++)
			{
				if(!isUnlocked(f, presetData.fighters[i].getShipData()))
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Unlocks every unlockable turret, ship and module, for the local player's faction only.
		/// </summary>
		public void unlockall()
		{
			List<TurretData> turretList = TurretData.list.Values.ToList();
			List<Data.Ship.ShipData> shipList = Data.Ship.ShipData.list.Values.ToList();
			List<ModuleData> moduleList = ModuleData.list.Values.ToList();

			for(int i = 0; i < turretList.Count; i++)
			{
				if(turretList[i] != null && turretList[i].canBeUnlocked)
				{
					Unlock(state.factionStates.localPlayerFaction, turretList[i]);
				}
			}

			for(int i = 0; i < shipList.Count; i++)
			{
				if(shipList[i] != null && shipList[i].canBeUnlocked)
				{
					Unlock(state.factionStates.localPlayerFaction, shipList[i]);
				}
			}

			for(int i = 0; i < moduleList.Count; i++)
			{
				if(moduleList[i] != null && moduleList[i].canBeUnlocked)
				{
					Unlock(state.factionStates.localPlayerFaction, moduleList[i]);
				}
			}
		}

		public void unlockAllFactionTech(Faction f)
		{
			List<TurretData> turretList = TurretData.list.Values.ToList();
			List<Data.Ship.ShipData> shipList = Data.Ship.ShipData.list.Values.ToList();

			for(int i = 0; i < turretList.Count; i++)
			{
				if(turretList[i] != null && turretList[i].canBeUnlocked)
				{
					Unlock(f, turretList[i]);
				}
			}

			// Turrets are all unlocked, but ships only when they appear in the faction's preferred
			// ships or stations; modules are left as they were.
			List<Data.Ship.ShipData> preferredShips = new List<Data.Ship.ShipData>(f.getPreferredShips(true));
			preferredShips.AddRange(f.getPreferredStations());

			for(int i = 0; i < shipList.Count; i++)
			{
				if(shipList[i] != null && shipList[i].canBeUnlocked && preferredShips.Contains(shipList[i]))
				{
					Unlock(f, shipList[i]);
				}
			}
		}

		/// <summary>
		/// Builds a new list on each call from the three data tables, keeping only items marked
		/// canBeUnlocked. Unlike GetAllTech, it does not read the global tech list and keeps no
		/// cache.
		/// </summary>
		public List<GameDataGlobal> getAllTech()
		{
			List<TurretData> turretList = TurretData.list.Values.ToList();
			List<Data.Ship.ShipData> shipList = Data.Ship.ShipData.list.Values.ToList();
			List<ModuleData> moduleList = ModuleData.list.Values.ToList();

			List<GameDataGlobal> list = new List<GameDataGlobal>();

			for(int i = 0; i < turretList.Count; i++)
			{
				if(turretList[i] != null && turretList[i].canBeUnlocked)
				{
					list.Add((GameDataGlobal)turretList[i]);
				}
			}

			for(int i = 0; i < shipList.Count; i++)
			{
				if(shipList[i] != null && shipList[i].canBeUnlocked)
				{
					list.Add((GameDataGlobal)shipList[i]);
				}
			}

			for(int i = 0; i < moduleList.Count; i++)
			{
				if(moduleList[i] != null && moduleList[i].canBeUnlocked)
				{
					list.Add((GameDataGlobal)moduleList[i]);
				}
			}

			return list;
		}

		/// <summary>
		/// Counts ships passing isUnlocked, which includes every ship that is not lootable.
		/// </summary>
		public int getAllUnlockedShipsCount(Faction f)
		{
			List<Data.Ship.ShipData> shipList = Data.Ship.ShipData.list.Values.ToList();
			return shipList.Where(x => isUnlocked(f, x)).ToList().Count;
		}

		public List<Data.Ship.ShipData> getAllUnlockedShips(Faction f)
		{
			List<Data.Ship.ShipData> unlockedList = new List<Data.Ship.ShipData>();
			List<Data.Ship.ShipData> shipList = Data.Ship.ShipData.list.Values.ToList();
			for(int i = 0; i < shipList.Count; i++)
			{
				if(isUnlocked(f, shipList[i]))
				{
					unlockedList.Add(shipList[i]);
				}
			}
			return unlockedList;
		}

		public List<ModuleData> getAllUnlockedModules(Faction f)
		{
			List<ModuleData> unlockedList = new List<ModuleData>();
			List<ModuleData> moduleList = ModuleData.list.Values.ToList();
			for(int i = 0; i < moduleList.Count; i++)
			{
				if(isUnlocked(f, moduleList[i]))
				{
					unlockedList.Add(moduleList[i]);
				}
			}
			return unlockedList;
		}

		public StateData.TechStateData exportStateData()
		{
			// Records are grouped by factionId, so two Faction keys with the same id end up in one
			// saved entry.
			var techFactionEntries = new Dictionary<int, StateData.TechFactionData>();

			foreach(var pair in techStatus)
			{
				if(!techFactionEntries.ContainsKey(pair.Key.factionId))
				{
					techFactionEntries.Add(pair.Key.factionId, new StateData.TechFactionData());
					techFactionEntries[pair.Key.factionId].factionId = pair.Key.factionId;
				}

				for(int i = 0; i < pair.Value.Count; i++)
				{
					// Each record is copied into a new object, so the export shares no records
					// with techStatus.
					var levelData = new StateData.TechLevelData();
					levelData.techPrefabName = pair.Value[i].techPrefabName;
					levelData.level = pair.Value[i].level;
					levelData.reverseEngineeringProgress = pair.Value[i].reverseEngineeringProgress;
					techFactionEntries[pair.Key.factionId].levelData.Add(levelData);
				}
			}

			StateData.TechStateData data = new StateData.TechStateData();
			foreach(var pair in techFactionEntries)
			{
				data.techFactionData.Add(pair.Value);
			}

			return data;
		}

		public void importStateData(StateData.TechStateData data)
		{
			// init first replaces all records with fresh defaults, so items absent from the save
			// keep those defaults rather than earlier values.
			init();

			unlockFromList(data.techFactionData);
		}

		public void unlockFromList(List<StateData.TechFactionData> ltfd)
		{

			for(int i = 0; i < ltfd.Count; i++)
			{
				StateData.TechFactionData d = ltfd[i];
				// Saved values land only when this Faction matches a key in techStatus and the
				// prefab name still has a record. Otherwise GetForFaction returns an unattached
				// record and the saved values are dropped.
				Faction f = state.campaignPackage.factionData.getById(d.factionId);
				for(int j = 0; j < d.levelData.Count; j++)
				{
					StateData.TechLevelData tld = GetForFaction(f, d.levelData[j].techPrefabName);
					tld.level = d.levelData[j].level;
					tld.reverseEngineeringProgress = d.levelData[j].reverseEngineeringProgress;
				}
			}
		}

		public StateData.TechLevelData GetForFaction(Faction f, string techPrefabName)
		{
			if(techStatus.ContainsKey(f))
			{
				List<StateData.TechLevelData> l = techStatus[f];
				for(int j = 0; j < l.Count; j++)
				{
					if(l[j].techPrefabName == techPrefabName)
						return l[j];
				}
			}
			// An unattached record, not added to techStatus, is returned on any miss.
			return new StateData.TechLevelData();
		}

		public void CreateEntries()
		{
			IList<JALNERO.Core.Data.IGameDataTechUnlock> items = GetAllTech();
			techStatus = new Dictionary<Faction, List<StateData.TechLevelData>>();
			// Replaces techStatus with a full grid of records, each named from GetAllTech. For 3
			// factions and 40 global tech items, this makes 3 lists of 40 records each.
			for(int i = 0; i < state.factionStates.factionDataCollection.factions.Count; i++)
			{
				techStatus.Add(state.factionStates.factionDataCollection.factions[i], new List<StateData.TechLevelData>());
				for(int j = 0; j < items.Count; j++)
				{
					techStatus[state.factionStates.factionDataCollection.factions[i]].Add(new StateData.TechLevelData() { techPrefabName = items[j].getPrefabName() });
				}
			}
		}

		/// <summary>
		/// Compares prefab names against every cached tree item; only items with a techReference
		/// are in that cache.
		/// </summary>
		public bool IsOnTechTree(IGameDataTechUnlock gd)
		{
			IList<TechTreeItemData> techItems = GetAllTechTreeItems();

			for(int i = 0; i < techItems.Count; i++)
			{
				if(techItems[i].techReference.gameDataPrefabName == gd.getPrefabName())
				{
					return true;
				}
			}

			return false;
		}
	}
}
