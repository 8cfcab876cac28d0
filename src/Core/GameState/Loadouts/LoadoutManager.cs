/*
 * Keeps each faction's ship loadouts and its per-ship default loadout, seeded in the constructor
 * from every entry in ShipData.list, plus one set of unshared base defaults taken straight from
 * ship data. Most public methods find the matching FactionLoadouts entry and pass the call on to
 * it. Export writes each faction's loadouts by reference and its defaults as ship-name-to-refName
 * pairs; import rebuilds the defaults by matching those refNames, so a loadout's refName must
 * survive saving for its default link to come back. The manager also prices a ship preset from
 * game data and compares two presets by port and prefab name.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data.GameState;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Loadouts;
using UnityEngine;

namespace JALNERO.Core.GameState.Loadouts
{
    /// <summary>
    /// Handles shared loadouts and their respective defaults.
    /// </summary>
    public class LoadoutManager : IGameState<LoadoutStateData>
    {
        /// <summary>
        /// One entry per faction known at construction; factions are never added or removed later,
        /// so lookups only succeed for those factions.
        /// </summary>
        List<FactionLoadouts> factionLoadouts;
        /// <summary>
        /// Ship prefab name to the ShipData default loadout itself, not a clone, shared by all
        /// factions.
        /// </summary>
        Dictionary<string, LoadoutData> baseDefaults;
        /// <summary>
        /// Kept for import, which resolves the local player faction and factions by id.
        /// </summary>
        State state;

        public LoadoutManager(State state)
        {
            this.state = state;
            factionLoadouts = new List<FactionLoadouts>();
            for (int i = 0; i < state.factionStates.factionDataCollection.factions.Count; i++)
            {
                // Each faction gets its own clone of each ship default, so edits in one faction
                // don't replace another's entry or the base default.
                FactionLoadouts fl = new FactionLoadouts();
                fl.factionId = state.factionStates.factionDataCollection.factions[i].factionId;
                fl.loadouts = new List<LoadoutData>();
                fl.defaults = new Dictionary<string, LoadoutData>();
                foreach (var shipE in ShipData.list)
                {
                    fl.defaults.Add(shipE.Key, shipE.Value.defaultLoadout.Clone());
                    // The same object sits in both the list and the dictionary, so the name set on
                    // the next line shows through both.
                    fl.loadouts.Add(fl.defaults[shipE.Key]);
                    fl.defaults[shipE.Key].shipPresetData.shipPrefabName = shipE.Key;
                }
                factionLoadouts.Add(fl);
            }


            baseDefaults = new Dictionary<string, LoadoutData>();
            foreach (var shipE in ShipData.list)
            {
                baseDefaults.Add(shipE.Key, shipE.Value.defaultLoadout);
            }
        }

        /// <summary>
        /// Linear search by factionId, null when none matches; the public wrappers call through the
        /// result directly, so they need a faction present at construction.
        /// </summary>
        private FactionLoadouts GetFactionLoadouts(Faction faction)
        {
            for (int i = 0; i < factionLoadouts.Count; i++)
            {
                if (factionLoadouts[i].factionId == faction.factionId)
                {
                    return factionLoadouts[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first faction whose list contains the loadout, or null if it belongs to
        /// none.
        /// </summary>
        private FactionLoadouts GetFactionLoadouts(LoadoutData lod)
        {
            for (int i = 0; i < factionLoadouts.Count; i++)
            {
                if (factionLoadouts[i].loadouts.Contains(lod))
                {
                    return factionLoadouts[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Defaults are the loadouts flagged not deleteable.
        /// </summary>
        public bool IsDefault(LoadoutData loadoutData)
        {
            return !loadoutData.deleteable;
        }

        /// <summary>
        /// A missing or default loadout shows the ship's name; an empty displayName falls back to
        /// "Loadout for " plus that name.
        /// </summary>
        public string GetName(LoadoutData loadoutData, ShipData shipData)
        {
            if (loadoutData == null)
                return shipData.getDisplayName();
            if (IsDefault(loadoutData))
            {
                return shipData.getDisplayName();
            }
            if (loadoutData.displayName != "")
                return loadoutData.displayName;
            else
                return "Loadout for " + shipData.getDisplayName();
        }

        /// <summary>
        /// Searches every faction in order and returns the first refName match, so a refName used
        /// in two factions resolves to the earlier faction's loadout.
        /// </summary>
        public LoadoutData Get(string refName)
        {
            for (int i = 0; i < factionLoadouts.Count; i++)
            {
                for (int j = 0; j < factionLoadouts[i].loadouts.Count; j++)
                {
                    if (factionLoadouts[i].loadouts[j].refName == refName)
                        return factionLoadouts[i].loadouts[j];
                }
            }
            return null;
        }

        public LoadoutData AddLoadout(ShipData shipData, Faction f)
        {
            return GetFactionLoadouts(f).AddLoadout(shipData);
        }

        public void SetDefaultLoadout(ShipPresetData spd, Faction f)
        {
            GetFactionLoadouts(f).SetDefaultLoadout(spd);
        }

        /// <summary>
        /// Only builds the object; it is not placed in any faction's list, so Get and DeleteLoadout
        /// won't see it until it is added.
        /// </summary>
        public LoadoutData Create(ShipPresetData shipPresetData)
        {
            LoadoutData loadoutData = new LoadoutData();
            loadoutData.displayName = "New loadout";
            loadoutData.shipPresetData = shipPresetData;
            return loadoutData;
        }

        public LoadoutData GetDefaultLoadout(string ship, Faction f)
        {
            return GetFactionLoadouts(f).GetDefaultLoadout(ship);
        }

        /// <summary>
        /// Returns null for an unknown ship name rather than throwing.
        /// </summary>
        public LoadoutData GetBaseDefaultLoadout(string ship)
        {
            LoadoutData ret;
            if (baseDefaults.TryGetValue(ship, out ret))
            {
                return ret;
            }
            return null;
        }

        public List<LoadoutData> GetLoadouts(string shipPrefabName, Faction f)
        {
            return GetFactionLoadouts(f).GetLoadouts(shipPrefabName);
        }

        /// <summary>
        /// The faction is found from the loadout itself, so a loadout in no faction's list gives a
        /// null lookup here.
        /// </summary>
        public bool DeleteLoadout(LoadoutData loadoutData)
        {
            return GetFactionLoadouts(loadoutData).DeleteLoadout(loadoutData);
        }

        public LoadoutData GetAnyLoadout(string shipPrefabName, Faction f)
        {
            return GetFactionLoadouts(f).GetAnyLoadout(shipPrefabName);
        }

        /// <summary>
        /// Defaults are stored by refName, not as objects, so import can re-link them to loaded
        /// loadouts.
        /// </summary>
        public LoadoutStateData exportStateData()
        {
            LoadoutStateData data = new LoadoutStateData();
            data.factionLoadoutStateData = new List<FactionLoadoutStateData>();
            for (int i = 0; i < factionLoadouts.Count; i++)
            {
                FactionLoadoutStateData fl = new FactionLoadoutStateData();
                fl.factionId = factionLoadouts[i].factionId;
                for (int j = 0; j < factionLoadouts[i].loadouts.Count; j++)
                {
                    // Adds the live LoadoutData objects, not copies.
                    fl.loadoutData.Add(factionLoadouts[i].loadouts[j]);
                }
                foreach (var fe in factionLoadouts[i].defaults)
                {
                    LoadoutDefaultData lod = new LoadoutDefaultData();
                    lod.shipPrefabName = fe.Key;
                    lod.loadoutRefName = fe.Value.refName;
                    fl.loadoutDefaultData.Add(lod);
                }
                data.factionLoadoutStateData.Add(fl);
            }
            return data;
        }

        /// <summary>
        /// Any entries in the top-level loadoutDefaultData mark the older single-faction layout: it
        /// is loaded into the local player faction only, and factionLoadoutStateData is ignored.
        /// </summary>
        public void importStateData(LoadoutStateData data)
        {
            //handle old state data
            if (data.loadoutDefaultData.Count > 0)
            {
                FactionLoadouts factionLoadout = GetFactionLoadouts(state.factionStates.localPlayerFaction);
                // A new list is made, but its elements are the objects from the import data.
                factionLoadout.loadouts = new List<LoadoutData>(data.loadoutData);
                factionLoadout.defaults = new Dictionary<string, LoadoutData>();
                for (int j = 0; j < data.loadoutDefaultData.Count; j++)
                {
                    for (int k = 0; k < factionLoadout.loadouts.Count; k++)
                    {
                        if (factionLoadout.loadouts[k].refName == data.loadoutDefaultData[j].loadoutRefName)
                        {
                            // Dictionary.Add throws if two loadouts share the default's refName
                            // for one ship; a default whose refName matches no loadout leaves that
                            // ship without a default.
                            factionLoadout.defaults.Add(data.loadoutDefaultData[j].shipPrefabName, factionLoadout.loadouts[k]);
                        }
                    }
                }
                return;
            }


            // Factions missing from the data keep the loadouts and defaults built in the
            // constructor.
            for (int i = 0; i < data.factionLoadoutStateData.Count; i++)
            {
                FactionLoadouts factionLoadout = GetFactionLoadouts(state.factionStates.factionDataCollection.getById(data.factionLoadoutStateData[i].factionId));
                factionLoadout.loadouts = new List<LoadoutData>(data.factionLoadoutStateData[i].loadoutData);
                factionLoadout.defaults = new Dictionary<string, LoadoutData>();
                for (int j = 0; j < data.factionLoadoutStateData[i].loadoutDefaultData.Count; j++)
                {
                    for (int k = 0; k < factionLoadout.loadouts.Count; k++)
                    {
                        if (factionLoadout.loadouts[k].refName == data.factionLoadoutStateData[i].loadoutDefaultData[j].loadoutRefName)
                        {
                            factionLoadout.defaults.Add(data.factionLoadoutStateData[i].loadoutDefaultData[j].shipPrefabName, factionLoadout.loadouts[k]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums hull, module and turret tradeCost plus fighter tradeCost times squadronSize; e.g.
        /// hull 100, two modules of 20, one turret of 30 and one fighter slot of cost 5 with
        /// squadron 4 gives 100+40+30+20 = 190.
        /// </summary>
        public int GetPresetCost(ShipPresetData preset)
        {
            int cost = 0;
            for (int i = 0; i < preset.modules.Count; i++)
            {
                cost += GameDataGlobal.find<ModuleData>(preset.modules[i].modulePrefabName).tradeCost;
            }
            for (int i = 0; i < preset.turrets.Count; i++)
            {
                cost += GameDataGlobal.find<TurretData>(preset.turrets[i].turretPrefabName).tradeCost;
            }

            for (int i = 0; i < preset.fighters.Count; i++)
            {
                // An empty fighter prefab name marks an empty slot and adds nothing.
                if (preset.fighters[i].fighterPrefabName != "")
                {
                    ShipData sd = GameDataGlobal.find<ShipData>(preset.fighters[i].fighterPrefabName);
                    cost += sd.tradeCost * sd.squadronSize;
                }
            }
            cost += GameDataGlobal.find<ShipData>(preset.shipPrefabName).tradeCost;
            return cost;
        }

        /// <summary>
        /// Positive when the current ship costs more; e.g. current 190 against a loadout priced 150
        /// returns 40.
        /// </summary>
        public int GetCostDifference(ShipPresetData currentShip, LoadoutData loadout2)
        {
            int costDifference = GetPresetCost(loadout2.shipPresetData);
            return GetPresetCost(currentShip) - costDifference;
        }

        /// <summary> 
        /// <returns>true if they have the same module/turret loadouts</returns>
        /// for now doesn't bother checking fighter loadouts
        /// </summary>
        public bool Compare(ShipPresetData preset1, ShipPresetData preset2)
        {
            // For each turret in preset1 some turret in preset2 must share both port and prefab
            // name; matches aren't paired off, so the count check below is what rules out extra
            // entries in preset2.
            for (int i = 0; i < preset1.turrets.Count; i++)
            {
                bool foundMatch = false;
                for (int j = 0; j < preset2.turrets.Count; j++)
                {
                    if (preset1.turrets[i].port == preset2.turrets[j].port && preset1.turrets[i].turretPrefabName == preset2.turrets[j].turretPrefabName)
                    {
                        foundMatch = true;
                    }
                }
                if (!foundMatch)
                {
                    return false;
                }
            }
            // Without this, preset2 holding everything in preset1 plus more turrets would still
            // count as equal.
            if (preset1.turrets.Count != preset2.turrets.Count)
            {
                return false;
            }

            for (int i = 0; i < preset1.modules.Count; i++)
            {
                bool foundMatch = false;
                for (int j = 0; j < preset2.modules.Count; j++)
                {
                    if (preset1.modules[i].port == preset2.modules[j].port && preset1.modules[i].modulePrefabName == preset2.modules[j].modulePrefabName)
                    {
                        foundMatch = true;
                    }
                }
                if (!foundMatch)
                {
                    return false;
                }
            }
            // Same count rule as for turrets, applied to modules.
            if (preset1.modules.Count != preset2.modules.Count)
            {
                return false;
            }
            return true;
        }
    }
}
