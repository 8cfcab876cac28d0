/*
 * Holds one ship or station in the strategic game state: its hull, ore, xp and rank, faction,
 * fleet and squadron membership, the turrets and modules fitted by port number, its hangar
 * assignment and the AI command settings it carries into battle. Construction looks up ShipData by
 * prefab name, builds the helper objects, places the ship in a fleet at its location and adds it
 * to a static cache that getStock searches read from. Fitting goes through attachItem and
 * detachItem, which recompute the cached capability flags and clear the buff cache in Systems, the
 * source of max hull and damage buff. Presets and loadouts convert to and from the fitted parts,
 * and getData and configureFromState save and restore the whole ship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Map;
using JALNERO.Core.Database;
using UnityEngine;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.GameState.Stock.Item.Ship;

namespace JALNERO.Core.GameState.Stock {

    public class ShipStock : StockItem, IStock<ShipStock>, IStockHull
    {
        

        public enum SpawnReason {Unset, Ability }

        /// <summary>
        /// Shared by every ShipStock: list holds each live ship, added in the constructor and
        /// removed in destroy or erase. getStock saves search results here under an index string.
        /// purge is called after changes to the list, status, faction or demo flag.
        /// </summary>
        public static Cache<ShipStock> cache = new Cache<ShipStock>();
        /// <summary>
        /// Identity used by findByRefName and by saved fleet and squadron links. The constructor
        /// assigns a fresh GUID string when an empty name is passed, and configureFromState
        /// overwrites it with the saved name.
        /// </summary>
        public string refName = "";
        public Starmap.StarSystem arrivedFrom;
        /// <summary>
        /// Kept between minHull and max hull by setHull. The upper clamp applies only once systems
        /// exists.
        /// </summary>
        float hull;
        /// <summary>
        /// Floor for setHull. It starts at zero and is set from a fraction of max hull or from
        /// saved data.
        /// </summary>
        float minHull;
        float ore;
        public bool jumpQueued  = false;
        public Squadron squadron;
        public OperationsControl ops;
        Database.Systems systems;
        public StarFleet fleet;
        public bool temporary = false; //flag for if it is a temporary ship for an ability dude
        public bool missionTemporary = false;
        public int reactorLevel = 1;
        public string specificName = "";
        public bool allowNewOrders = true;
        public bool showHudSprite = true;
        /// <summary>
        /// Raw experience. The rank in veterancyData is derived from it by UpdateVeterancy, so any
        /// direct write must be followed by that call.
        /// </summary>
        float xp = 0;
        public DFScript.Missions.CommandDockingModes commandDockingMode;
        public bool commandDockingAllowKeep = true;
        public ShipData commandDockingShipType;
        public string commandDockingItemGroup = "";
        public float commandDockingTime;
        public string commandDockingAddToItemGroup = "";
        public DFScript.Missions.HangarLaunchMode hangarLaunchMode = DFScript.Missions.HangarLaunchMode.Hold;
        public DFScript.Missions.PassiveTargetAcquisitionRange passiveTargetAcquisitionRange;
        public float passiveTargetAcquisitionRangeCustomValue;
        public DFScript.Missions.CommandMovementOverride movementOverride;
        public WeaponBehaviours AIWeaponBehaviour;
        public AttackRangeMode AIAttackRangeMode;
        public Stances AIStance;
        public LoadoutData loadoutData;
        public List<JobQueueItem> firstJobs;
        /// <summary>
        /// Maps a port (slot id) to its fitted item. A port is clear when it has no key.
        /// slotOccupied also treats a null value as empty.
        /// </summary>
        private Dictionary<int, IStockAttachment> attachedItems;
        public HangarAssignment hangarAssignment;
        /// <summary>
        /// Capability flags cached by updateAttackAndRepairFlags, which runs in the constructor and
        /// on every attach and detach. The getters below only return these values.
        /// </summary>
        bool _hasMixedWeaponRanges = false;
        bool _canAttack = false;
        bool _canRepair = false;
        bool _hasAA = false;
        bool _hasAM = false;
        bool _canHarvest = false;
        bool _canCapture = false;
        public bool createdFromStateData = false;
        public bool hasBeenCaptured = false;

        public SpawnController spawnController;
        public Positioner positioner;
        public IShipyard shipyard;
        /// <summary>
        /// Game state used for tech levels, the loadout manager, faction funds and star map
        /// lookups.
        /// </summary>
        private State state;
        public ShipStock.SpawnReason spawnReason = ShipStock.SpawnReason.Unset;
        public PointOfInterest spawnPointOfInterest;

        /// <summary>
        /// Rank before the latest UpdateVeterancy call. It is compared with the new rank to decide
        /// whether to fire the rank change event.
        /// </summary>
        private VeterancyData oldVeterancyData;
        public VeterancyData veterancyData;

        public JALNERO.Core.GameState.Stock.Item.Ship.DamageLog damageLog;
        /// <summary>
        /// ShipData cast once at construction. It supplies the xp award flag and the scale factors.
        /// </summary>
        private ShipData gameDataAsShipData;

        public string uiLabel  = "";

        /// <summary>
        /// Taken from the supervisor service counter, which is then incremented, so each ship built
        /// gets the next value.
        /// </summary>
        public int creationIndex = 0;
        

        /// <summary>
        /// Builds a ship from its prefab name. gameData must be set first because almost every
        /// later step reads it. The early setHull calls run while systems is null, so they only
        /// clamp to minHull. Once Systems exists and the rank is known, hull is filled to the real
        /// max. A null location or a demo item skips the location fleet. Stations with ownership
        /// priority join the main station fleet, and every other ship joins the faction's fleet
        /// with status Null.
        /// </summary>
        public ShipStock(string newPrefabName, Faction faction, StarSystem location, State state, string refName = "", bool isDemoItem = false)
        {
            this.creationIndex = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().creationIndex++;
            this._prefabName = newPrefabName;
            this.gameData = JALNERO.Core.Data.GameDataGlobal.find<ShipData>(newPrefabName);
            this.gameDataAsShipData = (ShipData)this.gameData;
            this.state = state;

            this.spawnController = new SpawnController(this);
            this.positioner = new JALNERO.Core.GameState.Stock.Item.Ship.Positioner(this);
            this.shipyard = new JALNERO.Core.GameState.Stock.Shipyards.StationShipyard(this, state);

            // The damage log receives the xp value of this ship's weight class and whether the
            // ship awards xp at all.
            this.damageLog = new JALNERO.Core.GameState.Stock.Item.Ship.DamageLog(this, JALNERO.Core.Data.WeightClassData.getFromEnum(this.getGameData<ShipData>().weightClass).xpValue, state, this.gameDataAsShipData.awardsXp);

            this.attachedItems = new Dictionary<int, IStockAttachment>();

            if (refName == "") {
                this.refName = System.Guid.NewGuid().ToString();
            } else {
                this.refName = refName;
            }

            this.setFaction(faction);
            // Upgrade level is the faction's tech level for this ship type.
            this.setUpgradeLevel(state.tech.getLevel(this.getFaction(), this.getGameData<ShipData>()));
            this.setHull(this.getGameData<ShipData>().hull);
            this.setCost(this.getGameData<ShipData>().tradeCost);
            this.setOre(this.getGameData<ShipData>().ore);
            this.setPosition(Vector3.zero, Quaternion.identity);

            // From here on setHull clamps to max hull, because systems is no longer null.
            this.systems = new Systems(this, state);
            // On this first call oldVeterancyData is null, so the hull fraction counts as 1 and no
            // rank change event fires.
            this.UpdateVeterancy();
            // Refills hull now that max hull comes from Systems and includes rank, replacing the
            // base value set before Systems existed.
            this.setHull(this.getMaxHull());
            this.hangarAssignment = new JALNERO.Core.GameState.Stock.HangarAssignment(this, new List<JALNERO.Core.Data.ShipPresetData.ShipPresetFighter>());

            this.setDemoItem(isDemoItem);
            commandDockingAllowKeep = this.getGameData<ShipData>().defaultCaptureAndKeep;

            if (location != null)
            {
                if (!isDemoItem)
                {
                    // Non-stations, and stations without ownership priority, go to the faction's
                    // ordinary fleet at the location.
                    if (!this.getGameData<ShipData>().isStation || !this.getGameData<ShipData>().hasOwnershipPriority)
                    {
                        location.GetFleet(this.getFaction(), StockItemStatus.Null).Add(this, true);
                    }
                    else
                    {
                        location.GetMainStationFleet(faction).Add(this, true);
                    }
                }
                
            }
            else
            {
                //Will not add a fleet
            }
            

            // Set after the fleet add, straight from ShipData, so any value passed in earlier is
            // replaced.
            this.temporary = this.getGameData<ShipData>().isTemporary;

            this.updateAttackAndRepairFlags();

            // Registers the ship for findByRefName and getStock searches.
            ShipStock.cache.list.Add(this);
            ShipStock.cache.purge();
        }

        /// <summary>
        /// Builds the hull from the loadout preset's prefab name, then fits that loadout through
        /// EquipForLoadout.
        /// </summary>
        public ShipStock(LoadoutData loadoutData, Faction f, StarSystem location, State state, string refName = "", bool isDemoItem = false) : this (
            loadoutData.shipPresetData.shipPrefabName, f, location, state, refName, isDemoItem)
        {
            if (loadoutData != null) {
                EquipForLoadout(loadoutData);
            }

        }

        /// <summary>
        /// Records the loadout first, then configureFromPreset erases the current turrets and
        /// modules and fits the preset's parts. This is the reverse order of configureFromLoadout,
        /// with the same end state.
        /// </summary>
        public void EquipForLoadout(LoadoutData loadoutData)
        {
            this.loadoutData = loadoutData;
            configureFromPreset(loadoutData.shipPresetData, getFaction(), getLocation());
        }

        /// <summary>
        /// Builds a preset snapshot of the current fit, takes its DPS as a decimal and multiplies
        /// it by the Systems damage buff. For example, a preset DPS of 100 with a buff of 1.2 gives
        /// 120.
        /// </summary>
        public float GetDps()
        {
            return (float)(getShipPreset().GetDps(null) * (decimal)GetSystems().getDamageBuff());
        }

        public static float GetDpsFromList(List<ShipStock> ships)
        {
            float sum = 0;
            for (int i = 0; i < ships.Count; i++)
            {
                sum += ships[i].GetDps();
            }

            return sum;
        }
        
        /// <summary>
        /// Recomputes rank from xp and clears the buff cache so rank-based stats are read again.
        /// The hull fraction is taken before the cache is cleared, against the old max. When the
        /// ship was exactly full, or has no earlier rank, and the new rank index is above 0, hull
        /// is set to the current max so a full ship stays full.
        /// </summary>
        void UpdateVeterancy()
        {
            this.oldVeterancyData = this.veterancyData;

            float healthFractionOld;
            if (this.oldVeterancyData != null)
            {
                healthFractionOld = this.getHullAsFraction();
            }
            else
            {
                healthFractionOld = 1;
            }

            

            this.veterancyData = VeterancyData.getRankFromXp(this.xp);
            this.systems.clearBuffCache();

            if (healthFractionOld == 1 && this.veterancyData.rankIndex > 0)
            {
                setHullByFraction(1);
            }

            // The event fires only on a real change of rank index, never on the first computation.
            if (this.oldVeterancyData != null && this.veterancyData.rankIndex != this.oldVeterancyData.rankIndex)
            {
                // Rank changed
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireRankChange(this);
            }
        }

        /// <summary>
        /// Adds xp and updates rank. When ops is set, each squadron leader docked in this ship's
        /// hangar has the xp of its whole squadron set to this ship's total, so docked fighters
        /// match the carrier's xp.
        /// </summary>
        public void AddXp(float newValue)
        {
            this.xp += newValue;
            this.UpdateVeterancy();

            if (this.ops != null)
            {
                var squadronLeadersInHangar = this.ops.hangar.getSquadronLeaders();

                for (var i = 0; i < squadronLeadersInHangar.Count; i++)
                {
                    squadronLeadersInHangar[i].SetXpForSquadron(GetXp());
                }
            }
        }

        /// <summary>
        /// Needs squadron to be set. Every listed member, including this ship if it is listed,
        /// gains the same amount and updates its own rank.
        /// </summary>
        public void AddXpToSquadron(float newValue)
        {
            for (int i = 0; i < squadron.members.Count; i++)
            {
                squadron.members[i].AddXp(newValue);
            }
        }

        public void SetXp(float newValue)
        {
            this.xp = newValue;
            this.UpdateVeterancy();
        }

        /// <summary>
        /// Sets the same absolute xp on every squadron member. Needs squadron to be set.
        /// </summary>
        public void SetXpForSquadron(float newValue)
        {
            for (int i = 0; i < squadron.members.Count; i++)
            {
                squadron.members[i].SetXp(newValue);
            }
        }

        public float GetXp()
        {
            return this.xp;
        }

        /// <summary>
        /// True once the rank index reaches the last entry of VeterancyData.list.
        /// </summary>
        public bool IsMaxRank()
        {
            return (this.veterancyData.rankIndex >= VeterancyData.list.Count-1);
        }

        /// <summary>
        /// Recomputes the rank from xp instead of reading veterancyData, then returns the next
        /// entry in byXpAscending. Returns null at max rank.
        /// </summary>
        public VeterancyData GetNextRank()
        {
            if (!this.IsMaxRank())
            {
                return VeterancyData.byXpAscending[VeterancyData.getRankFromXp(GetXp()).rankIndex + 1];

            }
            return null;
        }

        public ShipStock(ShipPresetData shipPresetData, Faction f, StarSystem location, State state, string refName = "", bool isDemoItem = false) : this (
            shipPresetData.shipPrefabName, f, location, state, refName, isDemoItem)

        {
            this.configureFromPreset(shipPresetData, f, location);
        }

        /// <summary>
        /// Builds from the saved prefab name, then restores the saved fields and parts over the
        /// fresh ship.
        /// </summary>
        public ShipStock(Data.GameState.ShipStateData shipStateData, Faction f, StarSystem location, State state, string refName = "", bool isDemoItem = false): this (
            shipStateData.shipData, f, location, state, refName, isDemoItem)

        {
            this.configureFromState(shipStateData);
        }

        /// <summary>
        /// Linear scan of the cache list. Returns the first ship with that ref name, or null when
        /// none matches.
        /// </summary>
        public static ShipStock findByRefName(string refName) {
            for (int i = 0; i < cache.list.Count; i++) {
                if (cache.list[i].refName == refName) {
                    return cache.list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Restores the saved state onto a ship that is already built. Turrets and modules are
        /// attached on top of whatever is already fitted. The hangar is replaced, and veterancy is
        /// recomputed near the end so that rank follows the restored xp. The saved hull is applied
        /// again after that, once max hull includes parts and rank.
        /// </summary>
        public void configureFromState(Data.GameState.ShipStateData shipStateData)
        {
            // Marks the ship as loaded from a save.
            this.createdFromStateData = true;

            // A duplicate ref name held by another ship is logged but not refused, so two ships
            // can end up sharing a name.
            if (findByRefName(shipStateData.refName) != null && findByRefName(shipStateData.refName) != this) {
                Debug.LogError("Refname " + shipStateData.refName + " already exists!");
            }

            this.refName = shipStateData.refName;
            this.setStatus(shipStateData.status);
            // arrivedFrom is resolved by system ref name on the star map.
            this.arrivedFrom = state.starMap.findByRefName(shipStateData.arrivedFrom);
            this.setOre(shipStateData.ore);
            this.setPosition(shipStateData.position, Quaternion.Euler(shipStateData.rotation));

            allowNewOrders = shipStateData.allowNewOrders;

            // This clamps to the max hull of the bare hull. The call is repeated at the end once
            // parts and rank are in place.
            this.setHull(shipStateData.hull);
            // minHull is assigned after the first setHull, so that call still used the previous
            // floor.
            this.minHull = shipStateData.minhull;
            jumpQueued = shipStateData.jumpQueued;
            
            missionTemporary = shipStateData.missionTemporary;
            showHudSprite = shipStateData.showHudSprite;
            xp = shipStateData.xp;
            commandDockingMode = shipStateData.commandDockingMode;
            commandDockingAllowKeep = shipStateData.commandDockingAllowKeep;
            commandDockingShipType = shipStateData.commandDockingShipType;
            commandDockingItemGroup = shipStateData.commandDockingItemGroup;
            commandDockingTime = shipStateData.commandDockingTime;
            commandDockingAddToItemGroup = shipStateData.commandDockingAddToItemGroup;
            hangarLaunchMode = shipStateData.hangarLaunchMode;
            passiveTargetAcquisitionRange = shipStateData.passiveTargetAcquisitionRange;
            passiveTargetAcquisitionRangeCustomValue = shipStateData.passiveTargetAcquisitionRangeCustomValue;
            movementOverride = shipStateData.movementOverride;
            AIWeaponBehaviour = shipStateData.AIWeaponBehaviour;
            AIAttackRangeMode = shipStateData.AIAttackRangeMode;
            reactorLevel = shipStateData.reactorLevel;
            specificName = shipStateData.specificName;

            // The loadout is looked up by its saved ref name through the loadout manager.
            loadoutData = state.loadoutManager.Get(shipStateData.loadoutRefName);

            this.shipyard.configureFromState(shipStateData.shipyardStateData);

            // Joins the saved squadron, creating an empty one with that ref name if no squadron
            // with that name exists yet.
            if (shipStateData.squadronGuid != "")
            {
                var sq = Squadron.findByRefName(shipStateData.squadronGuid);
                if(sq == null)
                {
                    sq = new Squadron();
                    sq.setRefName(shipStateData.squadronGuid);
                }
                sq.addShip(this);
            }

            // Searches the fleets at the location the constructor placed the ship in, so the
            // constructor must have been given a location. When no fleet matches the saved guid, a
            // new fleet is created with that guid.
            if(shipStateData.fleetGuid != "")
            {
                var f = StarFleet.FindByRefName(this.getLocation().GetFleets(null, true, true), shipStateData.fleetGuid);
                if (f == null)
                {
                    f = new StarFleet(shipStateData.fleetGuid, this.getLocation(), this.getFaction());
                }
                f.Add(this, true);
            }

            TurretStock t = null;

            // Each saved turret is rebuilt with its saved hull on its saved port. attachItem
            // returns false without fitting when the port is already taken.
            for (int i = 0; i < shipStateData.shipTurretStateData.Count; i++)
            {
                t = new TurretStock(shipStateData.shipTurretStateData[i].turretData, this.getFaction(), this.state);
                t.setHull(shipStateData.shipTurretStateData[i].hull);
                this.attachItem(t, shipStateData.shipTurretStateData[i].portNumber);
            }

            ModuleStock m = null;

            // Module activation and charge timers are copied onto each rebuilt module before it is
            // fitted.
            for (int i = 0; i < shipStateData.shipModuleStateData.Count; i++)
            {
                m = new ModuleStock(shipStateData.shipModuleStateData[i].moduleData, this.getFaction(), this.state);
                m.activateTime = shipStateData.shipModuleStateData[i].activateTime;
                m.activating = shipStateData.shipModuleStateData[i].activating;
                m.chargeStartTime = shipStateData.shipModuleStateData[i].chargeStartTime;
                this.attachItem(m, shipStateData.shipModuleStateData[i].portNumber);
            }

            // Saved fighter prefab names become hangar slots numbered by their position in the
            // list.
            var carried = new List<JALNERO.Core.Data.ShipPresetData.ShipPresetFighter>();

            for (int i = 0; i < shipStateData.hangarAssignmentStateData.shipData.Count; i++)
            {
                carried.Add(new JALNERO.Core.Data.ShipPresetData.ShipPresetFighter()
                {
                    hangarSlot = i,
                    fighterPrefabName = shipStateData.hangarAssignmentStateData.shipData[i]
                });
            }
            this.hangarAssignment = new JALNERO.Core.GameState.Stock.HangarAssignment(this, carried);

            this.uiLabel = shipStateData.uiLabel;
            this.hasBeenCaptured = shipStateData.hasBeenCaptured;
            this.UpdateVeterancy();
            // Max hull now reflects attached parts and rank, so the saved hull is not clamped to
            // the base value or refilled.
            this.setHull(shipStateData.hull);
        }

        /// <summary>
        /// Fits the preset first and records the loadout afterwards. The result matches
        /// EquipForLoadout.
        /// </summary>
        public void configureFromLoadout(LoadoutData loadoutData)
        {
            this.configureFromPreset(loadoutData.shipPresetData, getFaction(), this.getLocation());
            this.loadoutData = loadoutData;
        }

        /// <summary>
        /// Every existing turret and module is detached and erased before the preset's parts are
        /// fitted with faction f. The hangar assignment is replaced only when the preset lists
        /// fighters; otherwise the current one is kept.
        /// </summary>
        public void configureFromPreset(ShipPresetData shipPresetData, Faction f, StarSystem location)
        {
            this.removeAllAttachments(); //odd but better safe.
            TurretStock t;
            ModuleStock m;

            for (int i = 0; i < shipPresetData.turrets.Count; i++)
            {
                t = new TurretStock(shipPresetData.turrets[i].turretPrefabName, f, state);
                this.attachItem(t, shipPresetData.turrets[i].port);
            }

            for (int i = 0; i < shipPresetData.modules.Count; i++)
            {
                m = new ModuleStock(shipPresetData.modules[i].modulePrefabName, f, state);
                this.attachItem(m, shipPresetData.modules[i].port);
            }

            if (shipPresetData.fighters.Count > 0)
            {
                hangarAssignment = new HangarAssignment(this, shipPresetData.fighters);
            }

        }

        /// <summary>
        /// Snapshots the current fit as a new preset. Modules and turrets are sorted by port.
        /// Fighters get one entry per hangar slot, with an empty prefab name for an empty slot.
        /// </summary>
        public ShipPresetData getShipPreset()
        {
            var preset = new ShipPresetData();
            preset.shipPrefabName = this.getPrefabName();

            var modules = this.getAllAttached<ModuleStock>();
            var turrets = this.getAllAttached<TurretStock>();

            foreach (var m in modules)
            {
                var spm = new ShipPresetData.ShipPresetModule();
                spm.port = m.Key;
                spm.modulePrefabName = m.Value.getPrefabName();
                preset.modules.Add(spm);
            }
            preset.modules = preset.modules.OrderBy(x => x.port).ToList();

            foreach (var t in turrets)
            {
                var spt = new ShipPresetData.ShipPresetTurret();
                spt.port = t.Key;
                spt.turretPrefabName = t.Value.getPrefabName();
                preset.turrets.Add(spt);
            }
            preset.turrets = preset.turrets.OrderBy(x => x.port).ToList();

            var fighters = hangarAssignment.getSlots();

            for (int i = 0; i < fighters.Length; i++)
            {
                var spf = new ShipPresetData.ShipPresetFighter();
                spf.hangarSlot = i;
                if (fighters[i] != null)
                {
                    spf.fighterPrefabName = fighters[i].getPrefabName();
                }
                else
                {
                    spf.fighterPrefabName = "";
                }
                preset.fighters.Add(spf);
            }
            preset.fighters = preset.fighters.OrderBy(x => x.hangarSlot).ToList();

            return preset;
        }

        /// <summary>
        /// Demo items get a fleet of their own, named and hidden from fleet lists. The constructor
        /// calls this before the location step, which skips location fleets for demo items.
        /// </summary>
        public override void setDemoItem(bool isDemoItemValue)
        {
            this._isDemoItem = isDemoItemValue;
            if (this._isDemoItem)
            {
                var f = new StarFleet(this.getLocation(), this.getFaction());
                f.SetName("Demo item fleet");
                f.Add(this, true);
                f.SetShowInList(false);
            }
            ShipStock.cache.purge();
        }

        public bool HasMixedWeaponRanges() {
            return this._hasMixedWeaponRanges;
        }

        public bool canAttack() {
            return this._canAttack;
        }

        public bool canRepair() {
            return this._canRepair;
        }

        public bool hasHangar() {
            return this.getGameData<ShipData>().hangerCapacity > 0;
        }

        public bool hasAA() {
            return this._hasAA;
        }
        public bool hasAM() {
            return this._hasAM;
        }

        public bool canHarvest() {
            return this._canHarvest;
        }

        public bool canCapture() {
            return this._canCapture;
        }

        /// <summary>
        /// Fighters always count as attackers with no other turret flags and return early. For
        /// other ships, the mixed range, attack and repair flags are reset and rebuilt from the
        /// fitted turrets. _hasAA, _hasAM, _canHarvest and _canCapture are only ever raised here,
        /// not cleared.
        /// </summary>
        private void updateAttackAndRepairFlags() {
            if (this.getGameData<ShipData>().weightClass == WeightClass.Fighter)
            {
                this._hasMixedWeaponRanges = false;
                this._canAttack = true;
                this._canRepair = false;
                this._hasAA = false;
                this._hasAM = false;
                return;
            }

            var t = this.getAllAttached<TurretStock>();
            this._hasMixedWeaponRanges = false;
            this._canAttack = false;
            this._canRepair = false;
            var weapons = new List<WeaponData>();

            foreach (var turret in t)
            {    
                var d = turret.Value.getGameData<TurretData>().weaponIntName;
                var w = JALNERO.Core.Data.GameDataGlobal.find<WeaponData>(d);
                var damage = w.effectToOther.damage;

                // Positive weapon damage means the turret attacks, and negative damage means it
                // repairs.
                if (damage > 0)
                {
                    this._canAttack = true;
                }

                if (damage < 0)
                {
                    this._canRepair = true;
                }

                // A turret that targets missiles counts only as anti-missile, even if it also
                // targets fighters.
                if (turret.Value.getGameData<TurretData>().willTarget.Contains(FlightModes.Missile))
                {
                    this._hasAM = true;
                }
                else if (turret.Value.getGameData<TurretData>().willTarget.Contains(FlightModes.Fighter))
                {
                    this._hasAA = true;
                }

                // Only weapons that target capital ships are compared for range.
                if (turret.Value.getGameData<TurretData>().willTarget.Contains(FlightModes.CapitalShip))
                {
                    weapons.Add(JALNERO.Core.Data.GameDataGlobal.find<WeaponData>(turret.Value.getGameData<TurretData>().weaponIntName));
                }
            }

            // Any neighbouring pair with different ranges sets the flag. For example, ranges 800,
            // 800 and 1200 give mixed ranges, while 800 and 800 do not.
            if (this._canAttack && weapons.Count > 1)
            {
                for (int i = 1; i < weapons.Count; i++)
                {
                    if (weapons[i].range != weapons[i - 1].range)
                    {
                        this._hasMixedWeaponRanges = true;
                    }
                }
            }

            if (this.getGameData<ShipData>().canMine)
            {
                this._canHarvest = true;
            }

            if (this.getGameData<ShipData>().canCapture)
            {
                this._canCapture = true;
            }

            // A fixed weapon on the hull makes the ship an attacker even with no damaging turrets.
            if (this.getGameData<ShipData>().hasFixedWeapon)
            {
                this._canAttack = true;
            }
        }

        /// <summary>
        /// Returns the detached item, or null when nothing was fitted on that port.
        /// </summary>
        public IStockAttachment ClearPort(int port)
        {
            if (this.attachedItems.ContainsKey(port))
            {
                return this.detachItem(port);
            }

            return null;
        }

        public bool IsClearPort(int port)
        {
            return !this.attachedItems.ContainsKey(port);
        }

        public Systems GetSystems()
        {
            return this.systems;
        }

        /// <summary>
        /// Counts fitted ports whose ShipData slot is a turret slot, going by the slot's type and
        /// not the type of the item fitted there.
        /// </summary>
        public int CountAttachedTurrets()
        {
            int total = 0;
            var data = getGameData<ShipData>();
            foreach (var turret in attachedItems)
            {
                if (data.getSlot(turret.Key).subsystemType == SubsystemTypes.Turret)
                {
                    total += 1;
                }
            }
            return total;
        }

        /// <summary>
        /// Falls back to the loadout manager's default loadout for this prefab and faction when no
        /// loadout is recorded.
        /// </summary>
        public LoadoutData GetLoadout()
        {
            if (loadoutData != null)
            {
                return loadoutData;
            }

            return state.loadoutManager.GetDefaultLoadout(getPrefabName(), getFaction());
        }

        /// <summary>
        /// Returns a new dictionary holding only the items that cast to T, keyed by port. Asking
        /// for IStockAttachment returns every non-null item. Because it is a separate dictionary,
        /// callers can detach while looping over it.
        /// </summary>
        public Dictionary<int, T> getAllAttached<T>() where T : class, IStockAttachment
        {
            var result = new Dictionary<int, T>();
            foreach (var item in attachedItems)
            {
                var itemAsT = item.Value as T;
                if (itemAsT != null)
                {
                    result.Add(item.Key, itemAsT);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns slot ids in ShipData order. Items not made for stations fit slots of their own
        /// kind whose size enum value is at least the item's size. For example, an item of size
        /// value 1 accepts slots of value 1 and above. Station items fit only on stations, in
        /// module slots that list the item's module type, and their size is ignored. A non-station
        /// ship offered a station item gets an empty list.
        /// </summary>
        public List<int> getSuitablePorts(IGameDataAttachable itemData, bool emptyOnly = false)
        {
            var result = new List<int>();
            var shipData = this.getGameData<ShipData>();
            if (itemData.forStation() == false)
            {
                var fromPortSizes = new List<PortSizes>();
                int portSize = (int)itemData.getPortSize();
                foreach (PortSizes ps in Enum.GetValues(typeof(PortSizes)))
                {
                    if ((int)ps >= portSize)
                    {
                        fromPortSizes.Add(ps);
                    }
                }

                for (int i = 0; i < shipData.slots.Count; i++)
                {
                    if ( 
                        ((itemData is ModuleData) && (shipData.slots[i].subsystemType == SubsystemTypes.Module))
                        || ((itemData is TurretData) && (shipData.slots[i].subsystemType == SubsystemTypes.Turret)))
                    {
                        if (fromPortSizes.Contains(shipData.slots[i].portSize))
                        {
                            if (!emptyOnly || !this.slotOccupied(shipData.slots[i].slotId))
                            {
                                result.Add(shipData.slots[i].slotId);
                            }
                        }
                    }
                }
            }
            else if (this.getGameData<ShipData>().isStation) // only stations can accept station equipment
            { //inspect module type
                for (int i = 0; i < shipData.slots.Count; i++)
                {
                    if (shipData.slots[i].subsystemType == SubsystemTypes.Module)
                    {
                        if (shipData.slots[i].portModuleType.Contains(itemData.getModuleType())){
                            if (!emptyOnly || !this.slotOccupied(shipData.slots[i].slotId))
                            {
                                result.Add(shipData.slots[i].slotId);
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Matches by reference to the same game data object. Any item data that is not TurretData
        /// is checked against modules.
        /// </summary>
        public bool HasModule(IGameDataAttachable itemData)
        {
            if (itemData is TurretData)
            {
                var t = this.getAllAttached<TurretStock>().ToList();
                for (int i = 0; i < t.Count; i++)
                {
                    if (t[i].Value.getGameData<TurretData>() == itemData)
                    {
                        return true;
                    }
                }
            }
            else 
            {
                var t = this.getAllAttached<ModuleStock>().ToList();
                for (int i = 0; i < t.Count; i++)
                {
                    if (t[i].Value.getGameData<ModuleData>() == itemData)
                    {
                        return true;
                    }
                }
            }
            


            return false;
        }

        /// <summary>
        /// Returns null when the port is clear or when its item is not a T.
        /// </summary>
        public T getAttachment<T>(int portNumber) where T : class, IStockAttachment
        {
            T result = default;
            if (this.attachedItems.ContainsKey(portNumber))
            {
                result = attachedItems[portNumber] as T;
            }
            return result;
        }

        public bool slotOccupied(int portNumber) {
            if (this.attachedItems.ContainsKey(portNumber)) {
                if (this.attachedItems[portNumber] == null) {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any existing attachable on the port is detached first and refunded at its cost times the
        /// multiplier, rounded. For example, 250 at 0.5 adds 125 to the faction's funds. Then the
        /// new item is fitted through attachItem.
        /// </summary>
        public bool attachItemWithRefund(IStockAttachment attachment, int portNumber, float costMultiplier = 1) {
            StockItemAttachable existingAttachment = this.getAttachment<StockItemAttachable>(portNumber);
            if (existingAttachment != null)
            {
                this.ClearPort(portNumber); // Need to detach BEFORE hull reset by attaching new attached
                int refund = 0;
                refund = Mathf.RoundToInt(existingAttachment.getCost() * costMultiplier);
                state.factionStates.addToFunds(this.getFaction().factionId, refund, false);
            }

            return this.attachItem(attachment, portNumber);
        }



        /// <summary>
        /// Returns false when the port is taken. A null attachment on a clear port returns true
        /// with no change. The hull fraction is read before the part is added, and a ship that was
        /// full is set to max hull. Flags and the buff cache are then refreshed so max hull and
        /// damage are read again.
        /// </summary>
        public bool attachItem(IStockAttachment attachment, int portNumber)
        {
            if (this.IsClearPort(portNumber))
            {
                if (attachment != null)
                {
                    var fraction = this.getHullAsFraction();
                    this.attachedItems.Add(portNumber, attachment);
                    attachment.setAttachedShip(this, portNumber);

                    if (fraction == 1)
                    {
                        this.setHull(this.getMaxHull());
                    }
                    this.updateAttackAndRepairFlags();
                    this.systems.clearBuffCache();
                }
                return true; //Even attaching nothing counts as success to attach...
            }
            return false;
        }

        /// <summary>
        /// Removes the item, tells it it is no longer fitted, and refreshes flags and the buff
        /// cache. Hull is not changed here; the new max is applied on the next setHull.
        /// </summary>
        public IStockAttachment detachItem(int portNumber){
            if (!this.IsClearPort(portNumber)) {
                var item = this.attachedItems[portNumber];
                this.attachedItems.Remove(portNumber);
                item.unsetAttachedShip();
                this.updateAttackAndRepairFlags();
                this.systems.clearBuffCache();
                return item;
            }

            return null;
        }

        public float getHull() {
            return this.hull;
        }

        public float getMaxHull() {
            return this.systems.getMaxHull();
        }

        /// <summary>
        /// Divides by the current max hull, so a max hull of zero gives infinity, or NaN when hull
        /// is also zero.
        /// </summary>
        public float getHullAsFraction() {
            return this.getHull() / this.systems.getMaxHull();
        }

        /// <summary>
        /// Clamps to max first and minHull second, so minHull wins if it is ever above max.
        /// </summary>
        public void setHull(float newHull) {
            this.hull = newHull;
            if (this.systems != null) // sometimes systems is null as this function is called during init
            {
                if (this.hull > this.getMaxHull())
                {
                    this.hull = this.getMaxHull();
                }
            }
            if (this.hull < this.minHull)
            {
                this.hull = this.minHull;
            }
        }

        /// <summary>
        /// Does nothing while systems is null. Values above 1 are capped at max hull. Unlike
        /// setHull, minHull is not applied.
        /// </summary>
        public void setHullByFraction(float newHull) {
            if (this.systems != null)
            {
                this.hull = this.getMaxHull() * newHull;
                if (this.hull > this.getMaxHull())
                {
                    this.hull = this.getMaxHull();
                }
            }
        }

        /// <summary>
        /// Sets the floor from the current max hull, for example 0.25 of 2000 gives 500. Current
        /// hull is not raised until the next setHull.
        /// </summary>
        public void setMinHullByFraction(float minHullFraction)
        {
            this.minHull = this.getMaxHull() * minHullFraction;
        }

        public void setMinTurretHullByFraction(float minHullFraction)
        {
            var t = this.getAllAttached<TurretStock>();
            foreach (var turret in t)
            {
                turret.Value.setMinimumHull(turret.Value.getMaxHull() * minHullFraction);
            }
        }

        public void SetPassiveTargetAcquisitionRange(DFScript.Missions.PassiveTargetAcquisitionRange newMode, float customValue)
        {
            passiveTargetAcquisitionRange = newMode;
            passiveTargetAcquisitionRangeCustomValue = customValue;
        }

        /// <summary>
        /// Sets each fitted turret's hull to the same fraction of that turret's own max hull.
        /// </summary>
        public void setTurretsHullByFraction(float newHull)
        {
            var t = this.getAllAttached<TurretStock>();
            foreach (var turret in t)
            {
                turret.Value.setHull(turret.Value.getMaxHull() * newHull);
            }
        }

        public void SetHudSprite(bool visible)
        {
            showHudSprite = visible;
        }

        public bool isHullRepaired()
        {
            return this.getHull() >= this.getMaxHull();
        }

        /// <summary>
        /// Only turrets are checked; modules have no hull test here.
        /// </summary>
        public bool arePartsRepaired(){
            var t = this.getAllAttached<TurretStock>();
            foreach (var turret in t)
            {
                if (!turret.Value.isHullRepaired())
                {
                    return false;
                }
            }
            return true;
        }

        public float getOre()
        {
            return this.ore;
        }

        public void setOre(float newOre)
        {
            this.ore = newOre;
        }

        /// <summary>
        /// Adds the amount through setHull, which applies both clamps. For example, 900 plus 300 on
        /// a max of 1000 stores 1000.
        /// </summary>
        public void repairHull(float amount)
        {
            float hull = this.getHull();
            this.setHull(hull + amount);
            if (hull > this.getMaxHull())
            {
                hull = this.getMaxHull();
            }
        }

        /// <summary>
        /// The loadout display name wins when it is not empty. Otherwise the ShipData display name
        /// is localized, with the raw name as fallback.
        /// </summary>
        public string getName()
        {
            if (this.loadoutData != null && this.loadoutData.displayName != "")
            {
                return this.loadoutData.displayName;
            }
            return Localize.GetText(this.gameData.getTranslationKey("displayName"), this.gameData.displayName);
        }

        public void setName(string newName)
        {
            this.specificName = newName;
        }

        /// <summary>
        /// Ships with a null faction are skipped. When excludeNeutral is true, ships of the world
        /// faction are also dropped.
        /// </summary>
        public static Dictionary<Faction, List<ShipStock>> organiseByFaction(IList<ShipStock> items, bool excludeNeutral=true)
        {
            var result = new Dictionary<Faction, List<ShipStock>>();

            for (int i = 0; i < items.Count; i++)
            {
                var faction = items[i].getFaction();
                if (faction != null)
                {
                    if (!excludeNeutral || faction.uniqueType != FactionUniqueType.WorldFaction)
                    {
                        if (!result.ContainsKey(faction))
                        {
                            result[faction] = new List<ShipStock>();
                        }
                        result[faction].Add(items[i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts ships per ShipData, including only ships whose status is in the given list.
        /// </summary>
        public static Dictionary<ShipData, int> organiseByCount(List<ShipStock> items, List<StockItemStatus> status)
        {
            var result = new Dictionary<ShipData, int>();

            for (int i = 0; i < items.Count; i++)
            {
                if (status.Contains(items[i].getStatus()))
                {
                    if (!result.ContainsKey((ShipData)items[i].gameData))
                    {
                        result.Add((ShipData)items[i].gameData, 0);
                    }
                    result[(ShipData)items[i].gameData] ++;
                }
            }

            return result;
        }

        static IList<ShipStock> getStockFoundItems;
        /// <summary>
        /// On a cache miss, runs the search over every cached ship and stores a read-only result
        /// under the search's index string. The result is always returned from the cache. The
        /// static field only holds the latest run.
        /// </summary>
        public static IList<ShipStock> getStock(ShipStockSearch search)
        {
            if (!ShipStock.cache.isCached(search.getIndexString()))
            {
                ShipStock.getStockFoundItems = search.run(ShipStock.cache.list).AsReadOnly();
                ShipStock.cache.save(search.getIndexString(), ShipStock.getStockFoundItems);
            }
            return ShipStock.cache.fetch(search.getIndexString());
        }

        /// <summary>
        /// Calls the base destroy first, destroys each attachment, leaves the fleet and drops out
        /// of the cache.
        /// </summary>
        public override void destroy() {
            base.destroy();

            var attachments = this.getAllAttached<IStockAttachment>().Values.ToList();
            for (int i = 0; i < attachments.Count; i++)
            {
                attachments[i].destroy();
            }

            if (this.fleet != null)
            {
                this.fleet.Remove(this);
            }
            
            ShipStock.cache.list.Remove(this);
            ShipStock.cache.purge();
        }

        /// <summary>
        /// Like destroy, but erases the attachments and skips the base destroy.
        /// </summary>
        public void erase() {

            var attachments = this.getAllAttached<IStockAttachment>().Values.ToList();
            for (int i = 0; i < attachments.Count; i++)
            {
                attachments[i].erase();
            }

            if (this.fleet != null)
            {
                this.fleet.Remove(this);
            }

            ShipStock.cache.list.Remove(this);
            ShipStock.cache.purge();
        }

        /* Command */
        public void setHangarLaunchMode(DFScript.Missions.HangarLaunchMode newMode)
        {
            this.hangarLaunchMode = newMode;
        }

        /// <summary>
        /// Clears the add-to-item-group target and keeps the item group and ship type already set.
        /// </summary>
        public void setDockingMode(DFScript.Missions.CommandDockingModes newMode, bool allowKeep)
        {
            this.commandDockingMode = newMode;
            this.commandDockingAllowKeep = allowKeep;
            this.commandDockingAddToItemGroup = "";
        }

        /// <summary>
        /// Keeps the allow-keep flag as it was.
        /// </summary>
        public void setDockingMode(DFScript.Missions.CommandDockingModes newMode, float dockingTime, string addToItemGroup)
        {
            this.commandDockingMode = newMode;
            this.commandDockingTime = dockingTime;
            this.commandDockingAddToItemGroup = addToItemGroup;
        }

        /// <summary>
        /// Turns allow-keep off and targets an item group by ref name.
        /// </summary>
        public void setDockingMode(DFScript.Missions.CommandDockingModes newMode, string itemGroupRefName, float dockingTime)
        {
            this.setDockingMode(newMode, false);
            this.commandDockingItemGroup = itemGroupRefName;
            this.commandDockingTime = dockingTime;
            this.commandDockingAddToItemGroup = "";
        }

        /// <summary>
        /// Turns allow-keep off and targets a ship type, optionally adding docked ships to an item
        /// group.
        /// </summary>
        public void setDockingMode(DFScript.Missions.CommandDockingModes newMode, ShipData shipType, float dockingTime, string addToItemGroup)
        {
            this.setDockingMode(newMode, false);
            this.commandDockingShipType = shipType;
            this.commandDockingTime = dockingTime;
            this.commandDockingAddToItemGroup = addToItemGroup;
        }

        public void setMovementOverride(DFScript.Missions.CommandMovementOverride newMode)
        {
            this.movementOverride = newMode;
        }

        public WeaponBehaviours getWeaponBehaviour()
        {
            return this.AIWeaponBehaviour;
        }

        /// <summary>
        /// When ops is set, hold fire clears every turret controller's target. If the current AI
        /// job is Attack or AttackPart, its active goal is forced to complete.
        /// </summary>
        public void setWeaponBehaviour(WeaponBehaviours wb)
        {
            this.AIWeaponBehaviour = wb;

            if (this.ops != null) //not initted
            {
                if (wb == WeaponBehaviours.HoldFire)
                {
                    for (int i = 0; i < this.ops.turretControllers.Length; i++)
                    {
                        this.ops.turretControllers[i].clearTarget();
                    }
                }

                if (this.ops.aiControl.state.GetJob() == Job.Attack || this.ops.aiControl.state.GetJob() == Job.AttackPart)
                {
                    this.ops.aiControl.state.activeGoal.setForceCompletion();
                }
            }
        }

        public AttackRangeMode GetAttackRangeMode() {
            return this.AIAttackRangeMode;
        }

        public void SetAttackRangeMode(AttackRangeMode arm) {
            this.AIAttackRangeMode = arm;
        }

        /// <summary>
        /// Stance affects buffs, so the buff cache is cleared.
        /// </summary>
        public void SetStance(Stances newStance) {
            this.AIStance = newStance;
            this.systems.clearBuffCache();
        }

        /// <summary>
        /// A station sent to hyperspace is logged as an error, but the status is still applied.
        /// </summary>
        public override void setStatus(StockItemStatus newStatus)
        {
            if (this.getGameData<ShipData>().isStation && newStatus == StockItemStatus.Hyperspace)
            {
                Debug.LogError("Station has been sent to hyperspace");
            }
            base.setStatus(newStatus);
            ShipStock.cache.purge();
        }

        public void setFaction(Faction newFaction, bool isCapture)
        {
            this.setFaction(newFaction);
            this.hasBeenCaptured = isCapture;
        }

        /// <summary>
        /// Base faction first, then every attachment. The fleet checks its factions, and ships
        /// docked in this ship's hangar switch to the new faction and are added to this ship's
        /// fleet.
        /// </summary>
        public override void setFaction(Faction newFaction) {
            base.setFaction(newFaction);
            var attachments = this.getAllAttached<IStockAttachment>().Values.ToList();

            for (int i = 0; i < attachments.Count; i++)
            {
                attachments[i].setFaction(newFaction);
            }

            if (this.fleet != null)
            {
                this.fleet.CheckFactions();
            }

            if (this.ops != null)
            {

                //Move already-hangared ships to the new faction
                for (int i = 0; i < this.ops.hangar.hangarGroupDocked.Count; i++)
                {
                    this.ops.hangar.hangarGroupDocked[i].setFaction(newFaction);
                    this.fleet.Add(this.ops.hangar.hangarGroupDocked[i], true);
                }

            }

            ShipStock.cache.purge();
        }

        /// <summary>
        /// A ship's location is its fleet's location. It is null while the ship has no fleet.
        /// </summary>
        public StarSystem getLocation() {
            if (this.fleet != null) {
                return this.fleet.location;
            }
            return null;
        }

        /// <summary>
        /// Modules come first, then turrets.
        /// </summary>
        public List<StockItemAttachable> getLoadoutList()
        {
            var modules = this.getAllAttached<ModuleStock>().Values.ToList();
            var turrets = this.getAllAttached<TurretStock>().Values.ToList();
            var result = new List<StockItemAttachable>();
            for (int i = 0; i < modules.Count; i++)
            {
                result.Add(modules[i]);
            }
            for (int i = 0; i < turrets.Count; i++)
            {
                result.Add(turrets[i]);
            }
            return result;
        }

        public static int getCreditValue(List<ShipStock> ships) {
            var result = 0;
            for (int i = 0; i < ships.Count; i++)
            {
                result += getCreditValue(ships[i]);
            }
            return result;
        }

        /// <summary>
        /// Hull trade cost plus each fitted module and turret cost, plus each filled hangar slot's
        /// fighter cost times its squadron size. For example, 1000 + 2×100 + 50 + 20×3 = 1310.
        /// </summary>
        public static int getCreditValue(ShipStock ship) {
            var result = ship.getGameData<ShipData>().tradeCost;
            var modules = ship.getAllAttached<ModuleStock>().Values.ToList();
            var turrets = ship.getAllAttached<TurretStock>().Values.ToList();
            var fighters = ship.hangarAssignment.getSlots();
            for (int i = 0; i < modules.Count; i++)
            {
                result += modules[i].getGameData<ModuleData>().tradeCost;
            }
            for (int i = 0; i < turrets.Count; i++)
            {
                result += turrets[i].getGameData<TurretData>().tradeCost;
            }
            for (int i = 0; i < fighters.Length; i++)
            {
                if (fighters[i] != null)
                {
                    result += fighters[i].tradeCost * fighters[i].squadronSize;
                }
            }
            return result;
        }

        /// <summary>
        /// One tenth of credit value, rounded. For example, 1310 gives 131.
        /// </summary>
        public int GetScrapValue()
        {
            // For now, simple approach
            return Mathf.RoundToInt((getCreditValue(this) * 0.1f));
        }

        /// <summary>
        /// Preset cost minus current credit value. It is negative when the new fit is cheaper.
        /// </summary>
        public int GetRefitCost(LoadoutData newLoadout)
        {
            return state.loadoutManager.GetPresetCost(newLoadout.shipPresetData) - getCreditValue(this);
        }
        
        /// <summary>
        /// Base scale times the faction's tech level for this ship. For example, a hull scale of
        /// 0.1 at level 3 gives 0.3. The four getters below follow the same pattern.
        /// </summary>
        public float getScaledHullBuff()
        {
            return this.gameDataAsShipData.scaleShip.hullScale * this.state.tech.getLevel(getFaction(), this.gameData);
        }

        public float getTurnInertiaScale()
        {
            return this.gameDataAsShipData.scaleShip.turnInertiaScale * this.state.tech.getLevel(getFaction(), this.gameData);
        }

        public float getMovementInertiaScale()
        {
            return this.gameDataAsShipData.scaleShip.movementInertiaScale * this.state.tech.getLevel(getFaction(), this.gameData);
        }

        public float getMovementSpeedScale()
        {
            return this.gameDataAsShipData.scaleShip.movementSpeedScale * this.state.tech.getLevel(getFaction(), this.gameData);
        }

        public float getTurnSpeedScale()
        {
            return this.gameDataAsShipData.scaleShip.turnSpeedScale * this.state.tech.getLevel(getFaction(), this.gameData);
        }

        public static List<ShipStock> orderByStrongestHullFirst(List<ShipStock> ships)
        {
            return ships.OrderByDescending(o => o.getHull()).ToList();
        }

        public bool HasBeenCapturedAndCanBeKept()
        {
            return this.hasBeenCaptured && this.commandDockingAllowKeep;
        }

        /// <summary>
        /// Only powered modules add to the bonus. The research and protomatter getters below follow
        /// the same rule.
        /// </summary>
        public int getResourceBonus()
        {
            var result = 0;
            
            List<ModuleStock> modules = this.getAllAttached<ModuleStock>().Values.ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].isPowered)
                {
                    ModuleData md = modules[i].getGameData<ModuleData>();
                    result += md.ability.strategicEffect.resourceBonus;
                }      
            }

            return result;
        }

        /// <summary>
        /// Sums powered module extraction with the hull's own extraction. When the location has no
        /// unmined value left, the total drops to 5%, rounded. For example, 40 becomes 2.
        /// </summary>
        public int GetResourceExtraction()
        {
            var result = 0;

            List<ModuleStock> modules = this.getAllAttached<ModuleStock>().Values.ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].isPowered)
                {
                    ModuleData md = modules[i].getGameData<ModuleData>();
                    result += md.ability.strategicEffect.resourceExtract;
                }
            }

            result += this.getGameData<ShipData>().strategicEffect.resourceExtract;

            if (this.getLocation() != null && this.getLocation().GetUnminedValue() <= 0)
            {
                result = Mathf.RoundToInt(result * 0.05f); //technically revenue is 5%, but this way we get the UI display right.
            }

            return result;
        }

        public int getResearchBonus()
        {
            var result = 0;
            
            List<ModuleStock> modules = this.getAllAttached<ModuleStock>().Values.ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].isPowered)
                {
                    ModuleData md = modules[i].getGameData<ModuleData>();
                    result += md.ability.strategicEffect.researchBonus;
                }
                
            }

            return result;
        }

        public int getProtomatterBonus()
        {
            var result = 0;

            List<ModuleStock> modules = this.getAllAttached<ModuleStock>().Values.ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].isPowered)
                {
                    ModuleData md = modules[i].getGameData<ModuleData>();
                    result += md.ability.strategicEffect.protomatterBonus;
                }

            }

            return result;
        }

        /// <summary>
        /// Builds save data from every persistent field. The location read near the end needs the
        /// ship to be in a fleet. A ship without one first logs its prefab, launch source and
        /// status.
        /// </summary>
        public Data.GameState.ShipStateData getData() {

            var result = new Data.GameState.ShipStateData();
            result.refName = this.refName;
            result.shipData = this.getGameData<ShipData>().prefabName;
            result.hull = this.getHull();
            result.minhull = this.minHull;
            result.ore = this.ore;
            if (this.arrivedFrom != null) {
                result.arrivedFrom = this.arrivedFrom.refName;
            }
            result.jumpQueued = this.jumpQueued;
            if (this.squadron != null)
            {
                result.squadronGuid = this.squadron.getRefName();
            }
            result.reactorLevel = this.reactorLevel;
            result.specificName = this.specificName;
            if (this.fleet != null)
            {
                result.fleetGuid = this.fleet.GetRefName();
            }
            result.allowNewOrders = this.allowNewOrders;
            result.temporary = this.temporary;
            result.missionTemporary = this.missionTemporary;
            result.showHudSprite = this.showHudSprite;
            result.xp = this.xp;
            result.commandDockingMode = this.commandDockingMode;
            result.commandDockingAllowKeep = this.commandDockingAllowKeep;
            result.commandDockingShipType = this.commandDockingShipType;
            result.commandDockingItemGroup = this.commandDockingItemGroup;
            result.commandDockingTime = this.commandDockingTime;
            result.commandDockingAddToItemGroup = this.commandDockingAddToItemGroup;
            result.hangarLaunchMode = this.hangarLaunchMode;
            result.passiveTargetAcquisitionRange = this.passiveTargetAcquisitionRange;
            result.passiveTargetAcquisitionRangeCustomValue = this.passiveTargetAcquisitionRangeCustomValue;
            result.movementOverride = this.movementOverride;
            result.AIWeaponBehaviour = this.AIWeaponBehaviour;
            result.AIAttackRangeMode = this.AIAttackRangeMode;
            if (this.getLocation() == null)
            {
                Debug.Log("Null location for " + this.getPrefabName(), this.ops);
                if (this.ops.launchedFrom != null)
                {
                    Debug.Log("Launched from " + this.ops.launchedFrom.gameObject.name, this.ops.launchedFrom);
                }
                Debug.Log("Status " + this.getStatus().ToString());
            }
            result.location = this.getLocation().refName;
            result.factionId = this.getFaction().factionId;
            result.status = this.getStatus();
            result.upgradeLevel = this.getUpgradeLevel();
            result.position = this.position;
            result.rotation = this.rotation.eulerAngles;
            result.shipyardStateData = this.shipyard.getData();
            result.isDemoItem = this.isDemoItem();
            result.destroyed = this.isDestroyed();
            result.uiLabel = this.uiLabel;
            result.hasBeenCaptured = this.hasBeenCaptured;

            // An empty ref name means no loadout, and GetLoadout then falls back to the default.
            if (this.loadoutData != null) {
                result.loadoutRefName = this.loadoutData.refName;
            } else {
                result.loadoutRefName = "";
            }

            var turrets = this.getAllAttached<TurretStock>();
            var modules = this.getAllAttached<ModuleStock>();

            foreach (var t in turrets) {
                var td = new Data.GameState.ShipStateData.ShipTurretStateData();
                td.turretData = t.Value.getGameData<TurretData>().prefabName;
                td.hull = t.Value.getHull();
                td.portNumber = t.Key;
                result.shipTurretStateData.Add(td);
            }

            foreach (var m in modules) {
                var md = new Data.GameState.ShipStateData.ShipModuleStateData();
                md.moduleData = m.Value.getGameData<ModuleData>().prefabName;
                md.portNumber = m.Key;
                md.activating = m.Value.activating;
                md.activateTime = m.Value.activateTime;
                md.chargeStartTime = m.Value.chargeStartTime;
                result.shipModuleStateData.Add(md);
            }

            // Tactical data is added only when ops is set.
            result.hangarAssignmentStateData = this.hangarAssignment.exportStateData();

            if (this.ops != null)
            {
                result.tacticalStateData = this.ops.exportStateData();
            }

            return result;
        }

        /// <summary>
        /// Each turret and module is detached through the ship it reports and then erased. The
        /// loops run over copies from getAllAttached, so removal during the loop does not disturb
        /// them.
        /// </summary>
        public void removeAllAttachments() {
            var turrets = this.getAllAttached<TurretStock>();
            var modules = this.getAllAttached<ModuleStock>();

            foreach (var t in turrets) {
                t.Value.getAttachedShip().detachItem(t.Key);
                t.Value.erase();
            }

            foreach (var m in modules) {
                m.Value.getAttachedShip().detachItem(m.Key);
                m.Value.erase();
            }
        }

        public GameObject addToScene(SceneAddMethod method) {
            return spawnController.addToScene(method);
        }

        /// <summary>
        /// Passes the ref name to ship map on to the damage log.
        /// </summary>
        public void hydrate(Dictionary<string, ShipStock> ships) {
            this.damageLog.hydrate(ships);
        }

        public DamageLog getDamageLog() {
            return this.damageLog;
        }

        //fighters should use this
        public bool hasHullDamageOrIsMissingTurrets() {
            // True when the loadout lists more turrets than are fitted in turret slots, or when
            // hull is below full.
            return (GetLoadout().shipPresetData.turrets.Count > CountAttachedTurrets() || this.getHullAsFraction() < 1);
        }

        //carriers should use this so they prioritise battlewagons before repairing their hull
        public bool isMissingTurrets() {
            return GetLoadout().shipPresetData.turrets.Count > CountAttachedTurrets() ;
        }

        /// <summary>
        /// Combines the hull's effect with every module's effect, including unpowered modules,
        /// unlike the bonus getters.
        /// </summary>
        public StrategicEffect getStrategicEffects() {
            var result = new StrategicEffect();

            result.Add(this.getGameData<ShipData>().strategicEffect);

            var modules = this.getAllAttached<ModuleStock>().Values.ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                result.Add(modules[i].getGameData<ModuleData>().ability.strategicEffect);
            }

            return result;
        }

        /// <summary>
        /// True with no modules, or when every module is powered.
        /// </summary>
        public bool hasEnoughPower() {
            var modules = this.getAllAttached<ModuleStock>();
            if (modules.Count > 0) {
                return modules.Count(x => !x.Value.isPowered) == 0;
            }
            return true;
        }

        /// <summary>
        /// Seeds every known ShipData with 0 so every type appears in the result, then counts each
        /// ship under its type.
        /// </summary>
        public static Dictionary<ShipData, int> GetCountsByType(List<ShipStock> shipStock)
        {
            var result = new Dictionary<ShipData, int>();

            foreach (var s in ShipData.list)
            {
                result.Add(s.Value, 0);
            }

            for (int i = 0; i < shipStock.Count; i++)
            {
                result[shipStock[i].getGameData<ShipData>()]++;
            }

            return result;
        }

        /// <summary>
        /// Repairs repairRate of max hull per call. For example, 0.1 on a max of 2000 adds 200.
        /// Missing turrets are refitted from the loadout, or from the default loadout, up to max(1,
        /// round(turret slots × rate)) per call. For example, 8 × 0.1 rounds to 1 and 8 × 0.25
        /// gives 2. A fitted turret below full is set to full at once, outside that limit.
        /// </summary>
        public void doRepairs(float repairRate)
        {
            var sd = this.getGameData<ShipData>();
            var hullToRepair = repairRate * this.getMaxHull();
            this.repairHull(hullToRepair);

            var slots = sd.slots.Where(x => x.subsystemType == SubsystemTypes.Turret).ToList();

            if (slots.Count > 0)
            {
                int turretsRemaining = Mathf.Max(1, Mathf.RoundToInt(slots.Count * repairRate)); //round up a bit to reduce deadlocking...

                var usingLoadout = this.loadoutData ?? state.loadoutManager.GetDefaultLoadout(sd.getPrefabName(), this.getFaction());

                for (int i = 0; i < slots.Count; i++)
                {
                    var existingTurret = this.getAttachment<TurretStock>(slots[i].slotId);
                    TurretData allowedTurret = null;
                    if (usingLoadout.shipPresetData.getTurretById(slots[i].slotId) != null)
                    {
                        allowedTurret = GameDataGlobal.find<TurretData>(usingLoadout.shipPresetData.getTurretById(slots[i].slotId));
                    }

                    if (existingTurret == null)
                    {
                        if (allowedTurret != null && turretsRemaining > 0)
                        {
                            var newTurret = new TurretStock(usingLoadout.shipPresetData.getTurretById(slots[i].slotId), this.getFaction(), this.state);
                            this.attachItem(newTurret, slots[i].slotId);
                            turretsRemaining--;
                        }
                    }
                    else
                    {
                        if (!existingTurret.isHullRepaired()) // Weird state corruption...
                        {
                            existingTurret.setHull(existingTurret.getMaxHull());
                        }
                    }

                }
            }
        }

        /// <summary>
        /// TurretStock is matched by exact type. Anything else is cast to ModuleStock. Turrets get
        /// turret slots at least as large as the turret. Modules get any slot whose module type
        /// list contains theirs, with no size or slot type check.
        /// </summary>
        public ShipData.Slot[] GetCompatibleSlots(StockItemAttachable stockItemAttachable)
        {
            JALNERO.Core.Data.Ship.ShipData.Slot[] result;

            if (stockItemAttachable.GetType() == typeof(TurretStock))
            {
                var myStock = (TurretStock)stockItemAttachable;
                var td = myStock.getGameData<TurretData>();

                result = this.getGameData<ShipData>().slots
                    .Where(x => x.subsystemType == SubsystemTypes.Turret
                        && x.portSize >= td.portSize).ToArray();
            }
            else
            {
                var myStock = (ModuleStock)stockItemAttachable;
                var md = myStock.getGameData<ModuleData>();

                result = this.getGameData<ShipData>().slots
                    .Where(x => x.portModuleType.Contains(md.moduleType)).ToArray();
            }

            return result;
        }
    }
}
