using System.Collections.Generic;
using UnityEngine;
using System;
using JALNERO.Core.Starmap;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Tactical.MissionMessages;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical;
using JALNERO.Core.GameState;
using JALNERO.Core.DFScript.Missions.Conditions;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Common;
using ItemDrops = JALNERO.Core.Common.ItemDrops;
using DropAwards = JALNERO.Core.Common.DropAwards;

namespace JALNERO.Core.DFScript.Missions
{
    /// <summary>
    /// Owns the runtime objects of one mission: objectives, triggers, timers, item groups and
    /// commands are all keyed by their refName from MissionData. Those names must be unique within
    /// each collection, because every constructor loop uses Dictionary.Add, which throws on a
    /// duplicate key.
    /// </summary>
    public class Mission
    {
        public VictoryConditionInfo.VictoryCondition victoryCondition;
        public Dictionary<string, IMissionObjective> objectives;
        public Dictionary<string, IMissionTrigger> triggers;
        public Dictionary<IMissionCondition, string> allConditions;
        public Dictionary<string, MissionTimer> missionTimers;
        public Dictionary<string, MissionItemGroup> missionItemGroups;
        public Dictionary<string, IMissionObjective> mustCompleteObjectives;
        public Dictionary<string, IMissionObjective> mustNotFailObjectives;
        public Dictionary<string, DFScriptController.CommandData> missionCommands;
        public List<StarSystem> enterableWormholes = new List<StarSystem>();
        public MissionData missionData;
        public CommandScheduler commandScheduler;
        public ConditionCompletionState missionState;
        public StarSystem location;
        public StarSystem alliedWormholeDestination;
        public StarSystem enemyWormholeDestination;
        public StarSystem neutralWormholeDestination;
        private BattleReportService battleReportService;
        public GameState.State state;

        private bool postMissionResolved = false;
        public List<ItemDrops.UnboxedDrop> postMissionRewards;
        private GameState.FactionStates factions;

        public AssetBundle missionAssetBundle;
        private Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();

        //These are convenience components used to store values in mission, primarlily used to track animation related ship data
        public Dictionary<string, List<ShipStock>> animationTracks = new Dictionary<string, List<ShipStock>>();

        //Info
        public float missionTime = 0.0f; //set in update
        public bool active = false;

        //constructor
        public Mission(MissionData missionData, StarSystem location, GameState.State state)
        {
            this.state = state;

            Debug.Log("Starting up mission: " + missionData.displayName);

            mustCompleteObjectives = new Dictionary<string, IMissionObjective>();
            mustNotFailObjectives = new Dictionary<string, IMissionObjective>();
            allConditions = new Dictionary<IMissionCondition, string>();

            this.missionData = missionData;
            ObjectiveFactory objectiveFactory = new ObjectiveFactory();
            TriggerFactory triggerFactory = new TriggerFactory();

            this.location = location;

            // Only usable links count as enterable. isEvacDestination and the save data both use
            // this list.
            for (var i = 0; i < location.links.Count; i++)
            {
                if (location.links[i].isUsable)
                { enterableWormholes.Add(location.links[i]); }
            }

            // Item groups are built before objectives and triggers, presumably so that conditions
            // created below can resolve their groups by name.
            refreshMissionItemGroups();

            //Create mission objectives
            this.objectives = new Dictionary<string, IMissionObjective>();
            // Unlike triggers, objectives have no try/catch. A bad objective, or a duplicate
            // refName, aborts the whole constructor.
            for (int i = 0; i < missionData.objectives.Count; i++)
            {
                //Make sure we have all the data we need to make the condition (troop object)
                ConditionInfo.fillUnspecifiedFields(missionData.objectives[i], missionData.getConditionsPool());
                objectives.Add(missionData.objectives[i].refName, objectiveFactory.getMissionObjective(this, missionData.objectives[i]));
                // allConditions maps each condition back to its refName. A condition object shared
                // by two entries would make Add throw here.
                allConditions.Add(objectives[missionData.objectives[i].refName].getCondition(), missionData.objectives[i].refName);
            }

            //Create triggers
            this.triggers = new Dictionary<string, IMissionTrigger>();
            for (int i = 0; i < missionData.triggers.Count; i++)
            {
                // A trigger that fails to build or to register is logged and skipped, so the
                // mission still starts without it. Any later lookup of that refName then misses in
                // triggers.
                try
                {
                    //Make sure we have all the data we need to make the condition (troop object)
                    ConditionInfo.fillUnspecifiedFields(missionData.triggers[i], missionData.getConditionsPool());
                    triggers.Add(missionData.triggers[i].refName, triggerFactory.getMissionTrigger(this, missionData.triggers[i]));
                    // If the factory returns a trigger whose condition is already in
                    // allConditions, this Add throws. The trigger was already added on the line
                    // above, so it stays in triggers with no reverse mapping.
                    allConditions.Add(triggers[missionData.triggers[i].refName].getCondition(), missionData.triggers[i].refName);
                }
                catch (Exception e)
                {

                    UnityEngine.Debug.LogError("Handled exception: " + e.Message);
                }
            }

            //Create timerss
            this.missionTimers = new Dictionary<string, MissionTimer>();
            for (int i = 0; i < missionData.missionTimers.Count; i++)
            {
                missionTimers.Add(missionData.missionTimers[i].refName, new MissionTimer(this, missionData.missionTimers[i]));
            }

            this.missionCommands = new Dictionary<string, DFScriptController.CommandData>();
            for (int i = 0; i < missionData.commands.Count; i++)
            {
                missionCommands.Add(missionData.commands[i].refName, missionData.commands[i]);
            }

            // The scheduler takes this mission in its constructor, so missionCommands is filled
            // before the scheduler is built.
            this.commandScheduler = new CommandScheduler(this);

            battleReportService = Service<BattleReportService>.GetInstance();
            factions = state.factionStates;
        }

        public MissionItemGroup GetItemGroupByName(string refName)
        {
            MissionItemGroup missionItemGroup;

            if (refName == null)
            {
                return null;
            }

            if (missionItemGroups.TryGetValue(refName, out missionItemGroup))
            {

                return missionItemGroup;
            }

            return null;
        }

        public void refreshMissionItemGroups()
        {
            missionItemGroups = new Dictionary<string, MissionItemGroup>();

            for (var i = 0; i < missionData.itemGroups.Count; i++)
            {
                addMissionItemGroup(missionData.itemGroups[i]);
            }
        }

        public void addMissionItemGroup(ItemGroupData missionItemGroup)
        {
            missionItemGroups.Add(missionItemGroup.refName, new MissionItemGroup(this, missionItemGroup, state));
        }

        /// <summary>
        /// Loads through the campaign package every time. The first asset loaded under a name is
        /// cached and returned for that name afterwards.
        /// </summary>
        public T loadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            T asset = missionData.getCampaignPackage().loadAsset<T>(assetName);
            if (asset != null)
            {
                if (!loadedAssets.ContainsKey(assetName) && asset != null)
                {
                    loadedAssets.Add(assetName, asset);
                }
                return (T)loadedAssets[assetName];
            }
            return null;
        }

        public BattleReportService getBattleReportService()
        {
            return battleReportService;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "DestroyTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isDestroyTarget(ShipStock ship)
        {
            if (ship.getFaction() != factions.localPlayerFaction)
            {
                foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
                {
                    if (kv.Value.isActive() && kv.Value.getCondition() is DestroyTargetsCondition)
                    {
                        if (kv.Value.getCondition().getTargetShips().Contains(ship))
                        {
                            return true;
                        }
                    }
                }

                //Need to find the non-player factions that aren't neutral to the player
                foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
                {
                    if (kv.Value.isActive() && kv.Value.getCondition() is DestroyAllFactionCondition)
                    {
                        if (kv.Value.getCondition().getTargetShips().Contains(ship))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "CollectTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isCaptureTarget(ShipStock ship)
        {
            if (ship.getFaction() != factions.localPlayerFaction)
            {
                foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
                {
                    if ((kv.Value.isActive() && kv.Value.getCondition() is CaptureTargetsCondition) || (kv.Value.isActive() && kv.Value.getCondition() is DockWithItemGroupCondition))
                    {
                        if (kv.Value.getCondition().getTargetShips().Contains(ship))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "DefendTarget" ||  condition.operation.instance == "EvacTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isProtectTarget(ShipStock ship)
        {
            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if ((kv.Value.isActive() && kv.Value.getCondition() is DefendTargetsCondition) || (kv.Value.isActive() && kv.Value.getCondition() is EvacTargetsCondition))
                {
                    if (kv.Value.getCondition().getTargetShips().Contains(ship))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "ApproachTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isApproachTarget(ShipStock ship)
        {
            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if (kv.Value.isActive() && kv.Value.getCondition() is ApproachTargetsCondition)
                {
                    if (kv.Value.getCondition().getTargetShips().Contains(ship))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "DestroyTurretTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isDestroyTurretsTarget(ShipStock ship)
        {
            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if (kv.Value.isActive() && kv.Value.getCondition() is DestroyAllTurretsCondition)
                {
                    if (kv.Value.getCondition().getTargetShips().Contains(ship))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to help identify targets for the marker manager.  The camera controller used to look for ShipStock with condition.operation.instance == "EvacTarget",
        /// but this variable does not exist anymore.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool isEvacDestination(ShipStock ship)
        {
            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if (kv.Value.isActive() && kv.Value.getCondition() is EvacTargetsCondition &&        //does the objective need an evacuation on at least one target?
                    ship.getGameData<ShipData>().isJumpGate &&        //Is the ship a Jump Gate
                    ship.ops != null && enterableWormholes.Contains(ship.ops.jumpsTo))   //Does that jump gate go somewhere that is enterant in this mission
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the location's links into allied, enemy and neutral exit routes by the first owner
        /// of each link. It needs at least one link, because every fallback ends at links[0]. For a
        /// later allied or enemy link the last one found wins; for neutral links the first one
        /// wins, because of the null check.
        /// </summary>
        public void initialiseWormholeDestinations()
        {
            // This fetches faction states from the supervisor's current match rather than from
            // this.state, so the two must refer to the same match.
            JALNERO.Core.GameState.FactionStates factions = JALNERO.Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates;


            for (int i = 0; i < this.location.links.Count; i++)
            {

                // Only owners[0] decides the category. Linked systems with several owners are
                // classified by whichever owner comes first.
                List<Faction> owners = this.location.links[i].GetOwners();
                if (owners.Count > 0)
                {
                    if (owners[0] == factions.localPlayerFaction)
                    {
                        this.alliedWormholeDestination = this.location.links[i];
                        continue;
                    }
                    // An owned link that is neither the player's nor an enemy's, for example a
                    // neutral faction's, falls through and is not used for any category.
                    if (factions.factionDataCollection.getEnemies(factions.localPlayerFaction).Contains(owners[0]))
                    {
                        this.enemyWormholeDestination = this.location.links[i];
                        continue;
                    }
                }
                else
                {
                    if (this.neutralWormholeDestination == null)
                    {
                        this.neutralWormholeDestination = this.location.links[i];
                        continue;
                    }
                }
            }


            //default value if no allied wormhole was found
            if (this.alliedWormholeDestination == null)
            {
                this.alliedWormholeDestination = this.location.links[0];

            }

            //default value if no neutral wormhole was found
            if (this.neutralWormholeDestination == null)
            {
                this.neutralWormholeDestination = this.alliedWormholeDestination;

            }


            //default value for any enemy wormholes if non exist
            if (this.enemyWormholeDestination == null)
            {
                // By this point neutral has always been set from allied, which is itself non-null,
                // so enemy always takes neutral's value here.
                if (this.neutralWormholeDestination != null)
                {
                    this.enemyWormholeDestination = this.neutralWormholeDestination;
                    return;

                }
                this.enemyWormholeDestination = this.location.links[0];
            }
        }


        /// <summary>
        /// Routine finds the destination system given which warmhole type is used
        /// </summary>
        /// <param name="wType"></param>
        /// <returns></returns>
        public StarSystem getDestination(CommandWormholeTypes wType)
        {
            switch (wType)
            {
                case CommandWormholeTypes.Allied:
                    return this.alliedWormholeDestination;
                case CommandWormholeTypes.Neutral:
                    return this.neutralWormholeDestination;
                case CommandWormholeTypes.Enemy:
                    return this.enemyWormholeDestination;

            }

            Debug.LogError("Wormhole destination not found");
            return null;
        }

        //To be called by MapClockService (which calls update every clock tick)
        public void update()
        {
            missionTime = Service<MapClockService>.GetInstance().getMapTime();

            //Update timers

            foreach (KeyValuePair<string, MissionTimer> kv in missionTimers)
            {
                kv.Value.update();
            }

            //Evaluate any ongoing objectives
            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if (kv.Value.isActive())
                { kv.Value.continuousEvaluate(); }
            }

            //Evaluate any ongoing triggers
            foreach (KeyValuePair<string, IMissionTrigger> kv in triggers)
            {
                if (kv.Value.isActive())
                { kv.Value.continuousEvaluate(); }
            }


            //Update the command scheduler
            commandScheduler.update();
        }

        /// <summary>
        /// Guarded by active, so a second call does nothing and the handlers are never subscribed
        /// twice. active is set first because objectives and triggers check it when they activate.
        /// </summary>
        public void startMission(bool fromSavedGame = false)   //At the moment, this only gets called from LocationSelection
        {
            if (!active)
            {
                active = true;    //Needs to be set so that objectives/triggers actually activate.

                initialiseWormholeDestinations();

                Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += checkMissionState;
                Service<SupervisorService>.GetInstance().events.DockingCompleted += dockingCompletedHandler;

                //If not loading from a saved game, we will activate all objectives and triggers which have activeAtStart true
                if (!fromSavedGame)
                {
                    foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
                    {
                        if (kv.Value.isActiveAtStart())
                        {
                            kv.Value.activate();
                        }
                    }
                    foreach (KeyValuePair<string, IMissionTrigger> kv in triggers)
                    {
                        if (kv.Value.isActiveAtStart())
                        {
                            kv.Value.activate();
                        }
                    }
                }
                // Analytics events are sent only in built players, so editor sessions do not reach
                // the analytics data. FlushEvents sends the event right away rather than waiting
                // for the batch.
                if (!Application.isEditor)
                {
                    string eventName = "missionStart";
                    var missionEventParams = new Dictionary<string, object>();
                    missionEventParams.Add("prefabName", missionData.refName);
                    missionEventParams.Add("displayName", missionData.displayName);
                    missionEventParams.Add("playerFunds", state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId));

                    UnityEngine.Analytics.Analytics.CustomEvent(eventName, missionEventParams);
                    UnityEngine.Analytics.Analytics.FlushEvents();
                }
            }
        }

        // Simple listener that checks if a ship is docking at an item group listening to it and if so,
        //  will update that item group with this new ship.
        private void dockingCompletedHandler(object sender, GameEventArgsOps e)
        {
            for (int i = 0; i < e.ops.Count; i++)
            {
                var addToItemGroup = e.ops[i].databaseShip.shipStock.commandDockingAddToItemGroup;
                // An empty name means no docking group was set. A name that matches no group is
                // ignored.
                if (addToItemGroup != "")
                {
                    var itemGroup = GetItemGroupByName(addToItemGroup);
                    if (itemGroup != null)
                    {
                        // The docked ship is taken from e.source, while the group name comes from
                        // each entry in e.ops.
                        itemGroup.addExistingShip(e.source);
                    }
                }
            }
        }

        //Called when the player exits the mission scene
        public void endMission()   //At the moment, this only gets called from CombatController
        {
            if (active)
            {
                active = false;

                Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= checkMissionState;
                Service<SupervisorService>.GetInstance().events.DockingCompleted -= dockingCompletedHandler;

                foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
                {
                    if (kv.Value.isActive())
                    {
                        kv.Value.deactivate();
                    }
                }
                foreach (KeyValuePair<string, IMissionTrigger> kv in triggers)
                {
                    if (kv.Value.isActive())
                    {

                        kv.Value.deactivate();
                    }
                }

                if (!Application.isEditor)
                {
                    string eventName = "missionEnd";
                    var missionEventParams = new Dictionary<string, object>();
                    missionEventParams.Add("prefabName", missionData.refName);
                    missionEventParams.Add("displayName", missionData.displayName);
                    missionEventParams.Add("playerFunds", state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId));

                    UnityEngine.Analytics.Analytics.CustomEvent(eventName, missionEventParams);
                    UnityEngine.Analytics.Analytics.FlushEvents();
                }
            }

            foreach (KeyValuePair<string, MissionItemGroup> kv in missionItemGroups)
            {
                // Each group is cleaned up against the current battle report, so the report must
                // still exist when the mission ends.
                kv.Value.cleanUp(battleReportService.getBattleReport());
            }

            location.ClearMission(this);
            // Restoring comes last, after the location has dropped the mission, and undoes the
            // statuses set by hideUnpopulatedShips.
            restoreUnpopulatedShips();
        }

        //Hide all ships not part of this mission
        public void hideUnpopulatedShips()
        {
            //Create a list of factions to keep as this will be a bit confusing in terms of behaviors (PopulateMode category can be inverted from its natural meaning)
            List<Faction> factionsToKeep = null;

            bool keepMissionItems = false;
            // A populateMode not listed here leaves factionsToKeep null, and the Contains call
            // below then throws.
            switch (missionData.populateMode)
            {
                // Keep everything
                case MissionData.PopulateMode.Everything:
                    factionsToKeep = new List<Faction>(state.factionStates.factionDataCollection.factions);
                    break;

                // Keep Asteroids and built items
                case MissionData.PopulateMode.MissionItemsAndAsteroids:
                case MissionData.PopulateMode.MissionItemsAndAsteroidsNoStation:
                    factionsToKeep = new List<Faction> { state.factionStates.worldFaction, state.factionStates.localPlayerFaction };

                    break;

                // Keep only built items
                case MissionData.PopulateMode.MissionItemsOnly:
                case MissionData.PopulateMode.MissionItemsOnlyNoStation:
                    factionsToKeep = new List<Faction> { state.factionStates.localPlayerFaction };

                    break;
            }

            // In the two NoStation modes, stations are hidden even when their faction is kept. The
            // name keepMissionItems does not match that effect: it actually marks stations for
            // hiding.
            keepMissionItems = (missionData.populateMode == MissionData.PopulateMode.MissionItemsAndAsteroidsNoStation || missionData.populateMode == MissionData.PopulateMode.MissionItemsOnlyNoStation);

            // The true argument appears to widen the search, so hidden and hyperspace ships are
            // included as well; the restore pass relies on the same call.
            var allShips = location.GetAllShips(null, true);
            for (int i = 0; i < allShips.Count; i++)
            {
                // If ship is meant to be hidden AND not (it is a station and station exclusion mode is on) -> hide it
                if (!(factionsToKeep.Contains(allShips[i].getFaction())) || (keepMissionItems && (allShips[i].getGameData<ShipData>().isStation) ))
                {

                    switch (allShips[i].getStatus())
                    {
                        case StockItemStatus.Active:
                            allShips[i].setStatus(StockItemStatus.Active_HiddenDuringMission);
                            break;
                        case StockItemStatus.Hyperspace:
                            allShips[i].setStatus(StockItemStatus.Hyperspace_HiddenDuringMission);
                            break;
                    }
                }
            }
        }

        //Restore all hidden ships to normal
        public void restoreUnpopulatedShips()
        {
            var allShips = this.location.GetAllShips(null, true);
            for (int i = 0; i < allShips.Count; i++)
            {
                switch (allShips[i].getStatus())
                {
                    case StockItemStatus.Active_HiddenDuringMission:
                        allShips[i].setStatus(StockItemStatus.Active);
                        break;
                    case StockItemStatus.Hyperspace_HiddenDuringMission:
                        allShips[i].setStatus(StockItemStatus.Hyperspace);
                        break;
                }
            }
        }

        //Called on the transition from combat to post-combat.
        public List<ItemDrops.UnboxedDrop> postMissionResolve()
        {
            if (!postMissionResolved)
            {
                postMissionRewards = new List<ItemDrops.UnboxedDrop>();
                for (int i = 0; i < missionData.rewards.Count; i++)
                {
                    //First need to check if there's any objectives that must be completed for the rewards to be awarded
                    if (missionData.rewards[i].objectiveLink == "" || (objectives.ContainsKey(missionData.rewards[i].objectiveLink) && objectives[missionData.rewards[i].objectiveLink].getConditionCompletionState() == ConditionCompletionState.Complete))
                    {
                        postMissionRewards.Add(new ItemDrops.UnboxedDrop(Service<DropAwards.AwardFactory>.GetInstance().create(missionData.rewards[i], location)));
                    }
                }
                postMissionResolved = true;
            }
            return postMissionRewards;
        }

        /// <summary>
        /// Checks the current mission completion state.  Called when any objctive's state changes (through evaluation or by force).
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="missionObjectiveArgs">The mission objective args. Not used for this.</param>
        public void checkMissionState(object sender, JALNERO.Core.Events.Args.MissionConditionArgs missionObjectiveArgs)
        {
            //We will only check if the mission isn't already complete/failed
            if (missionState == ConditionCompletionState.Incomplete)
            {
                var determinedState = ConditionCompletionState.Incomplete;

                //First look at any objectives that we have flagged as "must not fail"
                int mustNotFails = 0;
                foreach (KeyValuePair<string, IMissionObjective> kv in mustNotFailObjectives)
                {
                    //if objective isInactive - don't worry about the state
                    //objective is active and is failed - increase fail count
                    if (kv.Value.isActive() && kv.Value.getConditionCompletionState() == ConditionCompletionState.Failed)
                    {
                        mustNotFails++;
                    }
                }

                //Any failures here means mission failure - don't check anything else
                if (mustNotFails > 0)
                {
                    determinedState = ConditionCompletionState.Failed;
                }
                else
                {

                    int incompletes = 0;
                    int completes = 0;
                    int fails = 0;

                    foreach (KeyValuePair<string, IMissionObjective> kv in mustCompleteObjectives)
                    {
                        //If objective is inactive - ignore... unless the objective is already complete
                        if (kv.Value.isActive() || kv.Value.getConditionCompletionState() == ConditionCompletionState.Complete)
                        {

                            if (kv.Value.getConditionCompletionState() == ConditionCompletionState.Failed)
                            {
                                fails++;
                                continue;
                            }
                            if (kv.Value.getConditionCompletionState() == ConditionCompletionState.Complete)
                            {
                                completes++;
                                continue;
                            }
                            if (kv.Value.getConditionCompletionState() == ConditionCompletionState.Incomplete)
                            {
                                incompletes++;
                                continue;
                            }

                        }
                    }

                    if (fails > 0)
                    {
                        determinedState = ConditionCompletionState.Failed;
                    }
                    else
                    if (incompletes > 0)
                    {
                        determinedState = ConditionCompletionState.Incomplete;
                    }
                    else
                    if (completes > 0 && incompletes == 0 && fails == 0)
                    {
                        determinedState = ConditionCompletionState.Complete;
                    }

                }

                //Set state and fire events
                setMissionState(determinedState);
            }

        }

        /// <summary>
        /// Fires a state-change event only on an actual change. Any terminal state finalises the
        /// battle report once, because the state check above blocks further transitions.
        /// </summary>
        public void setMissionState(ConditionCompletionState newState)
        {
            if (newState != missionState)
            {
                missionState = newState;
                Debug.Log("Mission STATE: " + missionState.ToString());

                Service<SupervisorService>.GetInstance().events.FireMissionStateChange(this);

                if (missionState != ConditionCompletionState.Incomplete)
                {
                    // The report is finalised even if it belongs to a different mission. The
                    // mismatch is only logged.
                    if(this != battleReportService.getBattleReport().mission)
                    {
                        Debug.LogError("Missions are different: " + missionData.displayName + " v " + battleReportService.getBattleReport().mission.missionData.displayName);

                    }
                    battleReportService.finaliseBattleReport();
                }
            }
        }

        /// <summary>
        /// Adds an objective to mustCompleteObjectives and evaluates mission completion.
        /// </summary>
        /// <param name="objectiveRefName">Name of the objective reference.</param>
        public void addToMustCompleteObjectives(string objectiveRefName)
        {
            if (!mustCompleteObjectives.ContainsKey(objectiveRefName))
            {
                // The objective refName must exist in objectives; an unknown name throws
                // KeyNotFoundException.
                mustCompleteObjectives.Add(objectiveRefName, objectives[objectiveRefName]);

                // Re-evaluating right away means adding a goal that is already complete can finish
                // the mission on the spot.
                checkMissionState(null, new MissionConditionArgs { missionCondition = objectives[objectiveRefName] });
            }
        }

        /// <summary>
        /// Removes an objective from mustCompleteObjectives and evaluates mission completion.
        /// </summary>
        /// <param name="objectiveRefName">Name of the objective reference.</param>
        public void removeFromMustCompleteObjectives(string objectiveRefName)
        {
            if (mustCompleteObjectives.ContainsKey(objectiveRefName))
            {
                mustCompleteObjectives.Remove(objectiveRefName);

                checkMissionState(null, new MissionConditionArgs { missionCondition = objectives[objectiveRefName] });
            }
        }

        /// <summary>
        /// Adds an objective to m_MustNotFailObjectives and evaluates mission completion.
        /// </summary>
        /// <param name="objectiveRefName">Name of the objective reference.</param>
        public void addToMustNotFailObjectives(string objectiveRefName)
        {
            if (!mustNotFailObjectives.ContainsKey(objectiveRefName))
            {
                mustNotFailObjectives.Add(objectiveRefName, objectives[objectiveRefName]);

                checkMissionState(null, new MissionConditionArgs { missionCondition = objectives[objectiveRefName] });
            }
        }

        /// <summary>
        /// Removes an objective from m_MustNotFailObjectives and evaluates mission completion.
        /// </summary>
        /// <param name="objectiveRefName">Name of the objective reference.</param>
        public void removeFromMustNotFailObjectives(string objectiveRefName)
        {
            if (mustNotFailObjectives.ContainsKey(objectiveRefName))
            {
                mustNotFailObjectives.Remove(objectiveRefName);
            }
        }

        /// <summary>
        /// Get all ShipStocks of a given MissionItemGroup specified by refName.
        /// </summary>
        /// <param name="itemGroupRefName">Name of the item group reference.</param>
        /// <returns></returns>
        public List<ShipStock> getShipsFromItemGroups(List<string> itemGroupRefNames)
        {
            List<ShipStock> returnShipStockList = new List<ShipStock>();
            for (int i = 0; i < itemGroupRefNames.Count; i++)
            {
                if (missionItemGroups.ContainsKey(itemGroupRefNames[i]))
                {
                    returnShipStockList.AddRange(missionItemGroups[itemGroupRefNames[i]].createdShips);
                }
            }

            return returnShipStockList;
        }

        /// <summary>
        /// Get all ShipStocks of a given MissionItemGroup specified by refName.
        /// </summary>
        /// <param name="itemGroupRefName">Name of the item group reference.</param>
        /// <returns></returns>
        public List<ShipStock> getShipsFromItemGroups(List<MissionItemGroup> itemGroups)
        {
            List<ShipStock> returnShipStockList = new List<ShipStock>();
            for (int i = 0; i < itemGroups.Count; i++)
            {
                returnShipStockList.AddRange(itemGroups[i].createdShips);
            }

            return returnShipStockList;
        }

        /// <summary>
        /// Checks if a ship is in a given item group.
        /// </summary>
        /// <param name="ship">The ship.</param>
        /// <param name="itemGroupRefName">Name of the item group reference.</param>
        /// <returns></returns>
        public bool isInItemGroup(ShipStock ship, string itemGroupRefName)
        {
            // Throws KeyNotFoundException for an unknown group name, unlike GetItemGroupByName,
            // which returns null.
            if (missionItemGroups[itemGroupRefName].createdShips.Contains(ship))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the item groups for a given ship.  Note, it only returns the first such item group found.
        /// </summary>
        /// <param name="ship">The ship.</param>
        /// <returns></returns>
        public MissionItemGroup getItemGroupForShip(ShipStock ship)
        {
            foreach (KeyValuePair<string, MissionItemGroup> kv in missionItemGroups)
            {
                if (kv.Value.createdShips.Contains(ship))
                {
                    return kv.Value;
                }
            }
            return null;
        }

        #region StateData 
        /// <summary>
        /// Event handler that updates state data when cutscenes end.
        /// </summary>
        /// <param name="args">The args.</param>
        public void cutsceneEnded(CutsceneArgs args)
        {
            if (args.skipTime)
            {
                // Skipping a cutscene advances the scheduler by the skipped seconds, so scheduled
                // commands stay in step with the story.
                commandScheduler.jumpSeconds(args.secondsRemaining);
            }
        }

        /// <summary>
        /// Package current state data into a StateData ready to be written to the savegame file
        /// </summary>
        /// <returns></returns>
        public MissionStateData exportStateData()
        {
            var missionStateData = new MissionStateData();

            missionStateData.missionTime = missionTime;
            missionStateData.missionState = missionState;

            foreach (KeyValuePair<string, IMissionObjective> kv in objectives)
            {
                if (kv.Value.isActive())
                {
                    missionStateData.activeObjectives.Add(kv.Key);
                }

                var conditionData = kv.Value.getCondition().getConditionState();
                if (conditionData != null)
                {
                    conditionData.conditionRefName = kv.Key;
                    missionStateData.missionConditionStateData.Add(conditionData);
                }
            }

            foreach (KeyValuePair<string, IMissionTrigger> kv in triggers)
            {
                if (kv.Value.isActive())
                {
                    missionStateData.activeTriggers.Add(kv.Key);
                }
                var conditionData = kv.Value.getCondition().getConditionState();
                if (conditionData != null)
                {
                    conditionData.conditionRefName = kv.Key;
                    missionStateData.missionConditionStateData.Add(conditionData);
                }
            }

            foreach (KeyValuePair<string, MissionTimer> kv in missionTimers)
            {
                missionStateData.timers.Add(kv.Value.exportStateData());
            }

            foreach (KeyValuePair<string, IMissionObjective> kv in mustCompleteObjectives)
            {
                missionStateData.mustCompleteObjectives.Add(kv.Key);
            }
            foreach (KeyValuePair<string, IMissionObjective> kv in mustNotFailObjectives)
            {
                missionStateData.mustNotFailObjectives.Add(kv.Key);
            }

            foreach (KeyValuePair<string, MissionItemGroup> kv in missionItemGroups)
            {
                missionStateData.missionItemGroups.Add(kv.Value.exportStateData());
            }

            //Set state data for each of the items in the scheduled command buffer
            missionStateData.scheduledCommands = commandScheduler.exportStateData();

            for(int i = 0; i < enterableWormholes.Count; i++)
            {
                missionStateData.enterableWormholes.Add(enterableWormholes[i].refName);
            }

            // Requires a MissionMessageManager in the loaded scene; if none is found, exporting
            // fails.
            var missionMessageManager = UnityEngine.Object.FindObjectOfType<MissionMessageManager>();
            missionStateData.activeMissionMessages = missionMessageManager.exportStateData();

            return missionStateData;
        }

        /// <summary>
        /// Sets up the mission with the state stored in the MissionStateData
        /// </summary>
        /// <param name="state"></param>
        public void importStateData(MissionStateData data)
        {
            missionState = data.missionState;

            for (int i = 0; i < data.missionConditionStateData.Count; i++)
            {
                if (objectives.ContainsKey(data.missionConditionStateData[i].conditionRefName))
                { objectives[data.missionConditionStateData[i].conditionRefName].getCondition().setConditionState(data.missionConditionStateData[i]); }

                if (triggers.ContainsKey(data.missionConditionStateData[i].conditionRefName))
                { triggers[data.missionConditionStateData[i].conditionRefName].getCondition().setConditionState(data.missionConditionStateData[i]); }
            }

            for (int i = 0; i < data.activeObjectives.Count; i++)
            {
                // This activates the condition directly rather than the objective, unlike
                // nodeDispatcher. Names that are missing from this mission throw.
                objectives[data.activeObjectives[i]].getCondition().activate(true);
            }

            for (int i = 0; i < data.activeTriggers.Count; i++)
            {
                triggers[data.activeTriggers[i]].getCondition().activate(true);
            }

            for (int i = 0; i < data.timers.Count; i++)
            {
                missionTimers[data.timers[i].refName].importStateData(data.timers[i]);
            }

            for (int i = 0; i < data.mustCompleteObjectives.Count; i++)
            {
                // The dictionaries must be empty before import, otherwise Add throws on names that
                // are already present.
                mustCompleteObjectives.Add(data.mustCompleteObjectives[i], objectives[data.mustCompleteObjectives[i]]);
            }

            for (int i = 0; i < data.mustNotFailObjectives.Count; i++)
            {
                mustNotFailObjectives.Add(data.mustNotFailObjectives[i], objectives[data.mustNotFailObjectives[i]]);
            }

            for (int i = 0; i < data.missionItemGroups.Count; i++)
            {
                missionItemGroups[data.missionItemGroups[i].refName].importStateData(data.missionItemGroups[i]);
            }


            //Initialise the command scheduler
            commandScheduler.importStateData(data.scheduledCommands);


            //enterable wormholes
            enterableWormholes.Clear();
            for(int i=0;i< data.enterableWormholes.Count; i++)
            {
                enterableWormholes.Add(state.starMap.findByRefName(data.enterableWormholes[i]));
            }
        }
        #endregion

        /// <summary>
        /// Directs the outputs of the node network G.O. to the correct mission operation
        /// </summary>
        /// <param name="output"></param>
        public void nodeDispatcher(DFScriptController.Output output)
        {
            if (missionCommands.ContainsKey(output.targetRefName))
            {
                if (output.targetInputName == "execute")
                {
                    Debug.Log("Node dispatcher running command: " + missionCommands[output.targetRefName].command);
                    commandScheduler.run(missionCommands[output.targetRefName]);
                }
            }
            else if (objectives.ContainsKey(output.targetRefName))
            {
                if (output.targetInputName == "activate")
                {
                    objectives[output.targetRefName].activate();
                }
                else if (output.targetInputName == "deactivate")
                {
                    objectives[output.targetRefName].deactivate();
                }
            }
            else if (triggers.ContainsKey(output.targetRefName))
            {
                if (output.targetInputName == "activate")
                {
                    triggers[output.targetRefName].activate();
                }
                else if (output.targetInputName == "deactivate")
                {
                    triggers[output.targetRefName].deactivate();
                }
            }
            else if (missionTimers.ContainsKey(output.targetRefName))
            {
                if (output.targetInputName == "activate")
                {
                    missionTimers[output.targetRefName].activate();
                }
                else if (output.targetInputName == "deactivate")
                {
                    missionTimers[output.targetRefName].deactivate();
                }
            }
        }
    }
}
