/*
 * Runs the tactical AI for one faction at the battle location held by the battle report service.
 * Supervisor events for ships arriving, leaving, being destroyed or changing faction only fill
 * pending arrival lists and raise a flag. Each call to update advances the summoner. Whenever the
 * AI ticker fires, update prunes lost ships, breaks up one aged enemy squad, and groups pending
 * ships by proximity into new squads. It then orders this faction's squads to mine or to attack
 * the nearest suitable enemy squad, and asks the summoner for reinforcements when this side is
 * outvalued. Dispose must be called to detach the event handlers.
 */
using System.Collections.Generic;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using JALNERO.Core.Supervisor;
using System;
using System.Linq;
using JALNERO.Core.Starmap;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship;
using State = JALNERO.Core.GameState.State;

namespace JALNERO.Core.Tactical.TacticalAI
{
    public class TacticalAI
    {
        public Faction faction;
        BattleReportService victoryService;
        GameOptions gameOptions;
        /// <summary>
        /// Buffer reused by getVisibleEnemyShips and returned to callers; its contents are replaced
        /// on the next call.
        /// </summary>
        List<OperationsControl> tempVisibleShips = new List<OperationsControl>();
        public List<Squad> allEnemySquads;
        public List<Squad> allMySquads;
        /// <summary>
        /// newEnemySquads and newMySquads hold only the squads formed on the current tick; they are
        /// cleared each tick and then merged into the matching all-squads list.
        /// </summary>
        public List<Squad> newEnemySquads;
        public List<Squad> newMySquads;
        /// <summary>
        /// Until set, the next tick builds squads from every ship present rather than from pending
        /// arrivals.
        /// </summary>
        bool firstUpdateComplete;
        /// <summary>
        /// Pending arrivals filled by event handlers and turned into squads on the next AI tick.
        /// </summary>
        List<OperationsControl> arrivedMyShips;
        List<OperationsControl> arrivedEnemyShips;
        /// <summary>
        /// Set by any leave, destroy or faction-change event so the next tick prunes squads and
        /// pending lists.
        /// </summary>
        bool shipsHaveGone;
        Ticker aiTicker;
        Summoner summoner;
        List<OperationsControl> tempMyShips = new List<OperationsControl>();

        public TacticalAI(Faction f, State state)
        {
            this.faction = f;
            this.victoryService = Service<BattleReportService>.GetInstance();

            if (f.isAi)
            {
                // Only AI factions get a summoner here; the first AI tick replaces it with a fresh
                // one whatever the faction.
                summoner = new Summoner(f, victoryService.location, state);
            }

            this.allMySquads = new List<Squad>();
            this.allEnemySquads = new List<Squad>();
            this.newMySquads = new List<Squad>();
            this.newEnemySquads = new List<Squad>();
            this.arrivedMyShips = new List<OperationsControl>();
            this.arrivedEnemyShips = new List<OperationsControl>();
            this.aiTicker = new Ticker(5);
            // Handlers attach to the shared supervisor's events; without Dispose the supervisor
            // keeps this AI referenced and keeps calling it.
            Service<SupervisorService>.GetInstance().events.NewShip += shipAddEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += shipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += shipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += shipChangeEventHandler;
        }

        public void Dispose()
        {
            Service<SupervisorService>.GetInstance().events.NewShip -= shipAddEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= shipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= shipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= shipChangeEventHandler;
        }

        void shipChangeEventHandler(object sender, GameEventArgsChangeFaction e)
        {
            // The ship is filed under whichever side it now belongs to, and the leave flag makes
            // the next tick drop it from lists where it no longer fits.
            ShipAdd(e.ops);
            ShipLeave(e.ops);
        }

        void shipLeaveEventHandler(object sender, GameEventArgsOps e)
        {
            ShipLeave(e.source);
        }

        void shipAddEventHandler(object sender, GameEventArgsOps e)
        {
            // Missiles never enter the pending lists, so they never form squads.
            if (e.source.databaseShip.shipStock.getGameData<ShipData>().weightClass != WeightClass.Missile)
            {
                ShipAdd(e.source);
            }
        }

        /// <summary>
        /// Removal is batched: the flag makes the next AI tick do the pruning.
        /// </summary>
        void ShipLeave(OperationsControl ops)
        {
            this.shipsHaveGone = true;
        }

        void ShipAdd(OperationsControl ops)
        {
            // Undercover ships and ships already pending are skipped. A ship is only checked
            // against the enemy list when it fails the own-ship test.
            if (this.isMyShip(ops.databaseShip.shipStock) && !this.arrivedMyShips.Contains(ops) && !ops.databaseShip.shipData.isUndercover)
            {
                this.arrivedMyShips.Add(ops);
            }
            else
            {
                if (this.isEnemyShip(ops.databaseShip.shipStock) && !this.arrivedEnemyShips.Contains(ops) && !ops.databaseShip.shipData.isUndercover)
                {
                    this.arrivedEnemyShips.Add(ops);
                }
            }
        }

        public void update()
        {
            // Runs on every call, independent of the AI ticker.
            summoner.update();

            if (this.aiTicker.tick())
            {
                // Order matters: squads are tidied first, then pending lists lose destroyed ships,
                // then ships whose side no longer matches the list.
                if (shipsHaveGone)
                {
                    //remove squad members that are destroyed
                    for (int i = 0; i < allMySquads.Count; i++)
                    {
                        allMySquads[i].tidy();
                    }

                    //remove squad members that are destroyed
                    for (int i = 0; i < allEnemySquads.Count; i++)
                    {
                        allEnemySquads[i].tidy();
                    }

                    //remove ships that are destroyed
                    this.arrivedMyShips.RemoveAll(x => x == null || x.databaseShip.shipStock.isDestroyed());
                    //remove ships that are destroyed
                    this.arrivedEnemyShips.RemoveAll(x => x == null || x.databaseShip.shipStock.isDestroyed());

                    //remove ships that aren't my ships
                    this.arrivedMyShips.RemoveAll(x => !isMyShip(x.databaseShip.shipStock));
                    //remove ships that aren't enemy ships
                    this.arrivedEnemyShips.RemoveAll(x => !isEnemyShip(x.databaseShip.shipStock));

                    shipsHaveGone = false;
                }

                // At most one enemy squad is broken up per tick: the first whose age is over 30.
                int squadIndexToRemove = -1;
                for (int i = 0; i < this.allEnemySquads.Count; i++)
                {
                    if (squadIndexToRemove == -1)
                    {
                        if (allEnemySquads[i].getAge() > 30)
                        {
                            squadIndexToRemove = i;
                        }
                    }
                }

                if (squadIndexToRemove > -1)
                {
                    // The squad's members join the pending arrivals so they are regrouped below
                    // together with any ships that arrived since the last tick.
                    this.arrivedEnemyShips.AddRange(this.allEnemySquads[squadIndexToRemove].members);
                    this.allEnemySquads.RemoveAt(squadIndexToRemove);
                }

                // Cleared every tick, so only squads formed on this tick are treated as new.
                this.newMySquads.Clear();
                this.newEnemySquads.Clear();

                if (!this.firstUpdateComplete)
                {
                    // The summoner values the sides again now that the starting ships have jumped in.
                    summoner = new Summoner(this.faction, this.victoryService.location, Service<SupervisorService>.GetInstance().match.state);
                    // On the first tick all ships present are grouped, with this faction's miners
                    // kept in a separate group; pending arrivals are discarded because those ships
                    // are already included.
                    this.newMySquads = AITools.createSquads(shipsByGroup(getMyShips(), true));
                    this.newEnemySquads = AITools.createSquads(shipsByGroup(getVisibleEnemyShips()));
                    this.arrivedMyShips.Clear();
                    this.arrivedEnemyShips.Clear();
                    this.firstUpdateComplete = true;
                }
                else
                {
                    if (this.arrivedMyShips.Count > 0)
                    {
                        this.newMySquads = AITools.createSquads(shipsByGroup(this.arrivedMyShips, true));
                        this.arrivedMyShips.Clear();
                    }

                    if (this.arrivedEnemyShips.Count > 0)
                    {
                        this.newEnemySquads = AITools.createSquads(shipsByGroup(this.arrivedEnemyShips));
                        this.arrivedEnemyShips.Clear();
                    }
                }

                if (this.newEnemySquads.Count > 0)
                {
                    this.allEnemySquads.AddRange(this.newEnemySquads);
                }

                // New squads get orders without checking what they are doing. Existing squads are
                // checked so that a squad already on its nearest target is left alone. New squads
                // join allMySquads only afterwards, so they are not ordered twice on this tick.
                giveSquadOrders(this.newMySquads);
                giveSquadOrders(this.allMySquads, true);
                this.allMySquads.AddRange(this.newMySquads);
                updateMyShipValue = getCreditValueOfMyShips();
                updateEnemyShipValue = getCreditValueOfEnemyShips();
                // Enemy value gets a 20% margin. Example: 1000 against 1000 gives -200, so 200 is
                // requested; 1300 against 1000 gives 100 and nothing is requested.
                updateValueDifference = (updateMyShipValue - updateEnemyShipValue) - (updateEnemyShipValue * .2f);
                // Outvalued: reinforcements for the shortfall, once a linked system has built them up.
                if (updateValueDifference < 0)
                {
                    summoner.summon(Mathf.RoundToInt(-updateValueDifference));
                }
            }

        }

        /// <summary>
        /// For each squad, only members that are free take part: members with no goal, or whose
        /// goal is not a mission order.
        /// </summary>
        void giveSquadOrders(List<Squad> mySquads, bool checkExistingOrders = false)
        {
            List<OperationsControl> squadMines = new List<OperationsControl>();
            for (int i = 0; i < mySquads.Count; i++)
            {
                squadMines.Clear();
                for (int i2 = 0; i2 < mySquads[i].members.Count; i2++)
                {
                    if (mySquads[i].members[i2].aiControl.HasActiveGoal())
                    {
                        var test = mySquads[i].members[i2].aiControl.GetActiveGoal().activeJob.jobQueueItem.isMissionOrder;
                    }

                    if ((mySquads[i].members[i2].aiControl.GetActiveGoal() != null && !mySquads[i].members[i2].aiControl.GetActiveGoal().activeJob.jobQueueItem.isMissionOrder) || !mySquads[i].members[i2].aiControl.HasActiveGoal())
                    {
                        squadMines.Add(mySquads[i].members[i2]);
                    }
                }

                // Reset for each squad so the nearest-enemy search starts fresh.
                this.closestEnemySquad = null;
                this.updateClosestDistance = 0;

                // The first free member decides: if it can mine, all free members are sent to mine
                // unless the squad is already busy with mining work. Otherwise the squad looks for
                // a fight.
                if (squadMines.Count > 0 && squadMines[0].databaseShip.shipData.canMine)
                {
                    if (!isSquadAlreadyMining(mySquads[i]))
                    {                        
                        Orders.giveMineNearestOrder(squadMines);
                    }                   
                }
                else
                {
                    if (this.allEnemySquads.Count > 0)
                    {
                        for (int i2 = 0; i2 < this.allEnemySquads.Count; i2++)
                        {
                            this.updateDistance = Vector3.Distance(this.allEnemySquads[i2].getPosition(), mySquads[i].getPosition());

                            // Keeps the enemy squad whose position is closest to this squad's
                            // position.
                            if (this.closestEnemySquad == null || this.updateClosestDistance > this.updateDistance)
                            {
                                this.closestEnemySquad = this.allEnemySquads[i2];
                                this.updateClosestDistance = this.updateDistance;
                            }
                        }


                        if (this.closestEnemySquad != null)
                        {
                            // With checkExistingOrders false the engagement check is skipped and
                            // the order is always given.
                            if (!checkExistingOrders || !isSquadAlreadyEngaging(mySquads[i], this.closestEnemySquad))
                            {
                                if (targetSquadIsSuitable(mySquads[i], this.closestEnemySquad))
                                {
                                    // An infinite acquisition range accepts any distance;
                                    // otherwise the nearest enemy squad must be within range.
                                    if (float.IsInfinity(mySquads[i].getAcquisitionRange()) || updateClosestDistance <= mySquads[i].getAcquisitionRange())
                                    {
                                        // Free members attack the enemy ships; hull-suited
                                        // launched fighters do the same; turret-suited fighters
                                        // are given every turret of every enemy member as targets.
                                        Orders.giveOrders(squadMines, this.closestEnemySquad.memberGameObjects, JALNERO.Core.Tactical.Ship.AI.Job.Attack);
                                        Debug.Log("Squad size: " + squadMines.Count);
                                        Orders.giveOrders(mySquads[i].getSquadLaunchedFighters(AIControl.FighterSuitability.Hull), this.closestEnemySquad.memberGameObjects, JALNERO.Core.Tactical.Ship.AI.Job.Attack);
                                        List<ITargettablePart> partTargetList = new List<ITargettablePart>();

                                        for (int i4 = 0; i4 < this.closestEnemySquad.members.Count; i4++)
                                        {
                                            partTargetList.AddRange(this.closestEnemySquad.members[i4].assembler.getTurrets());
                                        }

                                        Orders.givePartOrders(mySquads[i].getSquadLaunchedFighters(AIControl.FighterSuitability.Turret), partTargetList, JALNERO.Core.Tactical.Ship.AI.Job.AttackPart);
                                    }
                                }                                
                            }
                        }
                    }
                }             
            }
        }

        /// <summary>
        /// True when any enemy member's flight mode is among the modes that at least one of this
        /// squad's members can target; an empty squad on either side gives false.
        /// </summary>
        bool targetSquadIsSuitable(Squad squad, Squad closestEnemySquad)
        {
            List<FlightModes> myFlightModes = new List<FlightModes>();

            for (int i = 0; i < squad.members.Count; i++)
            {
                myFlightModes.AddRange(squad.members[i].databaseShip.shipData.canTarget);
            }

            myFlightModes = myFlightModes.Distinct().ToList();

            for (int i = 0; i < closestEnemySquad.members.Count; i++)
            {
                if (myFlightModes.Contains(closestEnemySquad.members[i].shipData.flightMode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first member found targeting any enemy squad member decides the result. If that
        /// member's action team is just itself while the squad has more members, it returns false
        /// so the whole squad is ordered again together.
        /// </summary>
        bool isSquadAlreadyEngaging(Squad mySquad, Squad enemySquad)
        {
            for (int i = 0; i < mySquad.members.Count; i++)
            {
                for (int i2 = 0; i2 < enemySquad.memberGameObjects.Count; i2++)
                {
                    if (mySquad.members[i].aiControl.HasActiveGoal() && mySquad.members[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.targets.Contains(enemySquad.memberGameObjects[i2]))
                    {
                        if (mySquad.members[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.members.Count == 1 && mySquad.members.Count > 1)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True unless some member has an active goal whose job is not Mine, ResourceDropoff or
        /// MoveToPosition. Members without a goal, or an empty squad, still give true.
        /// </summary>
        bool isSquadAlreadyMining(Squad mySquad)
        {
            for (int i = 0; i < mySquad.members.Count; i++)
            {
                if (mySquad.members[i].aiControl.GetActiveGoal() != null && mySquad.members[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.job != JALNERO.Core.Tactical.Ship.AI.Job.Mine && mySquad.members[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.job != JALNERO.Core.Tactical.Ship.AI.Job.ResourceDropoff && mySquad.members[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.job != JALNERO.Core.Tactical.Ship.AI.Job.MoveToPosition)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects ships of factions this faction counts as enemies, leaving out those that cannot
        /// be passively targeted or are undercover. The list returned is the shared buffer.
        /// </summary>
        public List<OperationsControl> getVisibleEnemyShips()
        {
            Dictionary<Faction, List<ShipStock>> visibleShipsByFaction = ShipStock.organiseByFaction(ShipStock.getStock(this.victoryService.location.activeShips), true);
            visibleFactions = new List<Faction>(visibleShipsByFaction.Keys);

            tempVisibleShips.Clear();
            for (int i = 0; i < visibleFactions.Count; i++)
            {
                if (this.faction.hasEnemy(visibleFactions[i].factionId))
                {
                    tempVisibleShipsOfFaction = visibleShipsByFaction[visibleFactions[i]];

                    for (int i2 = 0; i2 < tempVisibleShipsOfFaction.Count; i2++)
                    {
                        if (tempVisibleShipsOfFaction[i2].getGameData<ShipData>().canBePassivelyTargetted && !tempVisibleShipsOfFaction[i2].getGameData<ShipData>().isUndercover)
                        {

                            tempVisibleShips.Add(tempVisibleShipsOfFaction[i2].ops);
                        }
                    }
                }
            }

            return tempVisibleShips;
        }

        /// <summary>
        /// Sums the value of every ship of enemy factions at the battle location, regardless of
        /// visibility flags such as undercover.
        /// </summary>
        public int getCreditValueOfEnemyShips()
        {
            Dictionary<Faction, List<ShipStock>> visibleShipsByFaction = ShipStock.organiseByFaction(ShipStock.getStock(this.victoryService.location.activeShips), true);
            List<Faction> visibleFactions = new List<Faction>(visibleShipsByFaction.Keys);
            int val = 0;
            for (int i = 0; i < visibleFactions.Count; i++)
            {
                if (this.faction.hasEnemy(visibleFactions[i].factionId))
                {
                    for (int i2 = 0; i2 < visibleShipsByFaction[visibleFactions[i]].Count; i2++)
                    {
                        // Only non-missile craft count toward the enemy value.
                        if (visibleShipsByFaction[visibleFactions[i]][i2].getGameData<ShipData>().flightMode != FlightModes.Missile)
                        {
                            val += ShipStock.getCreditValue(visibleShipsByFaction[visibleFactions[i]][i2]);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Sums this faction's ships at the battle location, leaving out missiles and stations.
        /// </summary>
        public int getCreditValueOfMyShips()
        {
            Dictionary<Faction, List<ShipStock>> visibleShipsByFaction = ShipStock.organiseByFaction(ShipStock.getStock(this.victoryService.location.activeShips), true);
            List<Faction> visibleFactions = new List<Faction>(visibleShipsByFaction.Keys);
            int val = 0;
            for (int i = 0; i < visibleFactions.Count; i++)
            {
                if (this.faction == visibleFactions[i])
                {
                    for (int i2 = 0; i2 < visibleShipsByFaction[visibleFactions[i]].Count; i2++)
                    {
                        if (visibleShipsByFaction[visibleFactions[i]][i2].getGameData<ShipData>().flightMode != FlightModes.Missile && !visibleShipsByFaction[visibleFactions[i]][i2].getGameData<ShipData>().isStation)
                        {
                            val += ShipStock.getCreditValue(visibleShipsByFaction[visibleFactions[i]][i2]);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Returns the shared tempMyShips buffer. Own ships without an OperationsControl are logged
        /// and left out.
        /// </summary>
        public List<OperationsControl> getMyShips()
        {
            this.shipsAtLocation = ShipStock.getStock(this.victoryService.location.activeShips);
            tempMyShips.Clear();
            for (int i = 0; i < this.shipsAtLocation.Count; i++)
            {
                if (isMyShip(this.shipsAtLocation[i]))
                {
                    if (this.shipsAtLocation[i].ops == null)
                    {
                        Debug.LogWarning(this.shipsAtLocation[i].getGameData<ShipData>().prefabName + " is null ops");
                    }
                    else
                    {
                        tempMyShips.Add(this.shipsAtLocation[i].ops);
                    }
                }
            }

            return tempMyShips;
        }

        /// <summary>
        /// Fighters, stations and non-selectable ships never count as own ships for squad purposes.
        /// </summary>
        bool isMyShip(ShipStock ship)
        {
            return ship.getGameData<ShipData>().weightClass != WeightClass.Fighter && ship.getFaction() == this.faction && !ship.getGameData<ShipData>().isStation && ship.getGameData<ShipData>().isSelectable;
        }

        bool isEnemyShip(ShipStock ship)
        {
            // The check runs from the other ship's faction: it asks whether that faction lists
            // this one as an enemy.
            return ship.getFaction().hasEnemy(this.faction.factionId);
        }

        /// <summary>
        /// Groups ships by chained proximity: a ship joins a group if it is within 1000 units of
        /// any ship already in it. Example: ships at 0, 900 and 1800 form one group although the
        /// ends are 1800 apart. The list passed in is emptied. With seperateMiningShips, all miners
        /// form one group first, even when there are none. The result is the shared shipGroups
        /// list, cleared on the next call.
        /// </summary>
        public List<List<OperationsControl>> shipsByGroup(List<OperationsControl> ships, bool seperateMiningShips = false)
        {
            float proximity = 1000;
            shipGroups.Clear();

            if (seperateMiningShips)
            {
                List<OperationsControl> miningShips = ships.Where(item => item.databaseShip.shipData.canMine).ToList();
                ships.RemoveAll(item => item.databaseShip.shipData.canMine);
                shipGroups.Add(miningShips);
            }

            while (ships.Count > 0)
            {
                this.startShip = ships[0];
                ships.Remove(this.startShip);
                this.newShips.Clear();
                this.newShips.Add(this.startShip);
                this.newGroup = new List<OperationsControl>();

                while (this.newShips.Count > 0)
                {
                    for (int i = 0; i < ships.Count; i++)
                    {
                        // Each ship taken from the queue collects every remaining ship close to
                        // it; these are removed from ships below so they are not picked again.
                        if (Vector3.Distance(this.newShips[0].myTransform.position, ships[i].myTransform.position) < proximity)
                        {
                            this.newShips.Add(ships[i]);
                        }
                    }

                    this.newGroup.Add(this.newShips[0]);
                    this.newShips.RemoveAt(0);
                    for (int i = 0; i < this.newShips.Count; i++)
                    {
                        ships.Remove(this.newShips[i]);
                    }
                }

                shipGroups.Add(this.newGroup);
            }

            return shipGroups;
        }

        /// <summary>
        /// Scratch fields reused by update, giveSquadOrders, getMyShips and shipsByGroup; they only
        /// hold values during a single call.
        /// </summary>
        List<OperationsControl> myShips;
        float updateDistance;
        float updateClosestDistance;
        Squad closestEnemySquad;
        int updateMyShipValue;
        int updateEnemyShipValue;
        float updateValueDifference;
        List<Faction> visibleFactions;
        Dictionary<Faction, List<ShipStock>> tempVisibleShipsByFaction;
        List<ShipStock> tempVisibleShipsOfFaction;
        IList<ShipStock> shipsAtLocation;
        private OperationsControl startShip;
        List<OperationsControl> newShips = new List<OperationsControl>();
        List<OperationsControl> newGroup = new List<OperationsControl>();
        List<List<OperationsControl>> shipGroups = new List<List<OperationsControl>>();
    }
}
