/*
 * Manages the craft carried by a ship. It tracks ShipStock records in an all-ships list, a docked
 * list and a launch queue, and it tracks the OperationsControl of each launched ship. launch and
 * launchSingle queue whole docked squadrons. update drains that queue through the launch points
 * once hangarLaunchRate of map time has passed. On each repair tick, update also either builds one
 * missing squadron member or repairs one damaged docked hull. launchNext spawns a squadron with
 * its leader first, then has the leader's own Hangar issue its departure orders through
 * launchOrders, while dock and dockSquadron move returning ships back into the docked lists.
 * Construct with a ship that has HangarPoint children, then call init.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState;
using static JALNERO.Core.Tactical.TacticalAI.Orders;
using JALNERO.Core.Data.GameState;
using static JALNERO.Core.Data.GameState.ShipStateData;
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.TacticalAI;

namespace JALNERO.Core.Tactical.Ship
{    
    /// <summary>
    /// Kept in sync by hand: a ship is removed from one list and added to another at each launch,
    /// dock, retire or rebuild, and exportStateData/importStateData save and restore these same
    /// lists.
    /// </summary>
    public class Hangar: IGameState<HangarStateData>
    {
        public OperationsControl ops;

        public List<ITargettablePart> dockPoints = new List<ITargettablePart>();

        public List<ITargettablePart> launchPoints = new List<ITargettablePart>();

        /// <summary>
        /// Minimum map time between launch waves; update launches only once hangarLastLaunch +
        /// hangarLaunchRate is earlier than the current map time.
        /// </summary>
        public float hangarLaunchRate = 4f;
        /// <summary>
        /// Round-robin cursor into dockPoints, advanced by getDockPoint.
        /// </summary>
        int useHangarDockPoint = 0;
        /// <summary>
        /// Map time of the most recent launchNext call; it is saved and restored with the state
        /// data.
        /// </summary>
        public float hangarLastLaunch = 0f;

        /// <summary>
        /// Drives the repair/rebuild pass in update, and its tick rate also scales the hull
        /// repaired per tick.
        /// </summary>
        public Ticker hangarRepairTick = new Ticker(0.1f);
        public Ticker hangarRebuildTick = new Ticker(4f);

        // all ships in this hanger, this contains 'shipStock' references
        public List<ShipStock> hangarGroupAll = new List<ShipStock>();

        // hangarGroupDocked contains 'shipStock' references
        public List<ShipStock> hangarGroupDocked = new List<ShipStock>();

        // List of OperationsControl containing all launched ships
        public List<OperationsControl> hangarGroupLaunched = new List<OperationsControl>();

        // List of shipStock items marked for launch
        public List<ShipStock> hangerLaunchQueue = new List<ShipStock>();

        /// <summary>
        /// Cached in the constructor so update and init need no service lookup.
        /// </summary>
        Match match;
        MapClockService mapClockService;

        /// <summary>
        /// Scratch list that getSuitableLaunchedFighters overwrites on every call.
        /// </summary>
        List<ShipStock> shipLaunchedSquadrons;

        /// <summary>
        /// The JoinFormation job given to the first squadron leader that had no same-weight-class
        /// ship to join in the carrier's group formation. Later leaders' launch jobs wait on it
        /// until it is dequeued.
        /// </summary>
        public JobQueueItem lastSquadronLeaderLaunchOrder;

        /// <summary>
        /// Sorts every HangarPoint under the ship into dockPoints or launchPoints; any point whose
        /// type is not Dock is treated as a launch point.
        /// </summary>
        public Hangar(OperationsControl ops) 
        {
            this.ops = ops;
            hangarGroupLaunched = new List<OperationsControl>();

            match = Service<SupervisorService>.GetInstance().match;

            mapClockService = Service<MapClockService>.GetInstance();

            foreach (HangarPoint hangar in ops.gameObject.GetComponentsInChildren<HangarPoint>())
            {
                if (hangar.pointType==HangarPoint.PointType.Dock)
                {
                    dockPoints.Add(hangar);
                }
                else
                {
                    launchPoints.Add(hangar);
                }
            }            
        }

        /// <summary>
        /// Hands out dock points in rotation, so with three points the calls return 0, 1, 2, 0, and
        /// so on. The cursor wraps before indexing, so dockPoints must not be empty.
        /// </summary>
        public ITargettablePart getDockPoint()
        {
            if (useHangarDockPoint==dockPoints.Count)
            {
                useHangarDockPoint = 0;
            }

            return dockPoints[useHangarDockPoint++];
        }

        public void ClearLaunchQueue()
        {
            hangerLaunchQueue.Clear();
        }

        public int getLaunchQueueLength()
        {
            return hangerLaunchQueue.Count;
        }

        /// <summary>
        /// Leaders across every ship this hangar owns, whatever their state.
        /// </summary>
        public List<ShipStock> getSquadronLeaders()
        {
            return Squadron.getLeaders(hangarGroupAll, Squadron.State.Any);
        }

        /// <summary>
        /// Unlike the other two leader queries, this reads only the docked list.
        /// </summary>
        public List<ShipStock> getDockedSquadronLeaders()
        {
            return Squadron.getLeaders(hangarGroupDocked, Squadron.State.Docked);
        }

        public List<ShipStock> getLaunchedSquadronLeaders()
        {
            return Squadron.getLeaders(hangarGroupAll, Squadron.State.Launched);
        }

        /// <summary>
        /// For each leader that has its own squadron formation, adds all of that formation's
        /// members. A leader with no such formation contributes nothing.
        /// </summary>
        public List<OperationsControl> getAllFightersFromSquadronLeaders(List<OperationsControl> squadronLeaders)
        {
            List<OperationsControl> allFighters = new List<OperationsControl>();

            for (int i=0;i< squadronLeaders.Count;i++)
            {
                if (squadronLeaders[i].formationNode.isAssignedToOwn(FormationType.Squadron))
                {
                    allFighters.AddRange(squadronLeaders[i].formationNode.getMyFormation(FormationType.Squadron).getOpsMembers());
                }                
            }

            return allFighters;
        }

        /// <summary>
        /// Only launched squadron leaders are considered, so wingmen are never returned. A leader
        /// is skipped if it is destroyed, is currently docking, or has no turret. Its first
        /// turret's modifiers decide the class: a turret modifier of 1.5 counts as Turret and not
        /// Hull, 1.0 counts as Hull, and Fighter needs a fighter modifier above 1.
        /// </summary>
        public List<OperationsControl> getSuitableLaunchedFighters(AIControl.FighterSuitability suitability = AIControl.FighterSuitability.Any)
        {
            List<OperationsControl> allSuitableFighters = new List<OperationsControl>();

            shipLaunchedSquadrons = getLaunchedSquadronLeaders();
            for (int i = 0; i < shipLaunchedSquadrons.Count; i++)
            {
                if (!shipLaunchedSquadrons[i].isDestroyed() && shipLaunchedSquadrons[i].ops.aiControl.state.GetJob() != Job.Dock
                    && shipLaunchedSquadrons[i].ops.turretControllers.Length > 0)
                {
                    switch (suitability)
                    {
                        case AIControl.FighterSuitability.Turret:
                            if (shipLaunchedSquadrons[i].ops.turretControllers[0].getTurretData().modifier.turret > 1f)
                            {
                                allSuitableFighters.Add(shipLaunchedSquadrons[i].ops);
                            }
                            break;
                        case AIControl.FighterSuitability.Hull:
                            if (shipLaunchedSquadrons[i].ops.turretControllers[0].getTurretData().modifier.turret <= 1f)
                            {
                                allSuitableFighters.Add(shipLaunchedSquadrons[i].ops);
                            }
                            break;
                        case AIControl.FighterSuitability.Fighter:
                            if (shipLaunchedSquadrons[i].ops.turretControllers[0].getTurretData().modifier.fighter > 1f)
                            {
                                allSuitableFighters.Add(shipLaunchedSquadrons[i].ops);
                            }

                            break;
                        case AIControl.FighterSuitability.Any:
                            allSuitableFighters.Add(shipLaunchedSquadrons[i].ops);
                            break;
                    }
                    
                }
            }

            return allSuitableFighters;
        }

        /// <summary>
        /// Used for launched ships; the docked list is not touched.
        /// </summary>
        public void removeFromHangarGroups(OperationsControl ops)
        {
            hangarGroupLaunched.Remove(ops);
            hangarGroupAll.Remove(ops.databaseShip.shipStock);
        }

        /// <summary>
        /// Leaves the launch queue and the launched list unchanged.
        /// </summary>
        public void removeShipFromHangar(ShipStock shipStock)
        {
            hangarGroupDocked.Remove(shipStock);
            hangarGroupAll.Remove(shipStock);
        }

        /// <summary>
        /// The Contains checks keep a stock that docks more than once from being listed twice.
        /// Every hangar ship is flagged temporary.
        /// </summary>
        public void addShipToHangar(ShipStock ship)
        {
            ship.temporary = true;

            if (!hangarGroupDocked.Contains(ship))
            {
                hangarGroupDocked.Add(ship);
            }

            if (!hangarGroupAll.Contains(ship))
            {
                hangarGroupAll.Add(ship);
            }
        }

        /// <summary>
        /// Queues every member of one squadron. It skips squadrons that are away, already queued
        /// (checked by leader) or still being built. Unlike launch, it raises no LaunchStart event.
        /// </summary>
        public void launchSingle(Squadron squadron)
        {
            if (squadron.isDocked() && !hangerLaunchQueue.Contains(squadron.leader) && !squadron.leader.squadron.underConstruction)
            {
                for (int i = 0; i < squadron.members.Count; i++)
                {
                    hangerLaunchQueue.Add(squadron.members[i]);
                }
            }
        }

        /// <summary>
        /// Destroys a docked, unqueued squadron. The loop walks a copy because squadron.removeShip
        /// changes squadron.members while it runs.
        /// </summary>
        public void retire(Squadron squadron)
        {
            if (squadron.isDocked() && !hangerLaunchQueue.Contains(squadron.leader))
            {
                List<ShipStock> members = new List<ShipStock>(squadron.members);
                for (int i = 0; i < members.Count; i++)
                {
                    removeShipFromHangar(members[i]);
                    members[i].destroy();
                    squadron.removeShip(members[i]);
                }
            }
        }

        /// <summary>
        /// Queues every eligible docked squadron, using the same checks as launchSingle. The
        /// LaunchStart event fires whenever the queue is non-empty afterwards, including when it
        /// only holds entries queued earlier.
        /// </summary>
        public void launch()
        {
            List<ShipStock> squadronLeaders = Squadron.getLeaders(hangarGroupDocked, Squadron.State.Any);

            for (int i = 0; i < squadronLeaders.Count; i++)
            {
                if (squadronLeaders[i].squadron.isDocked() && !hangerLaunchQueue.Contains(squadronLeaders[i]) && !squadronLeaders[i].squadron.underConstruction)
                {
                    for (int j=0;j< squadronLeaders[i].squadron.members.Count;j++)
                    {
                        hangerLaunchQueue.Add(squadronLeaders[i].squadron.members[j]);
                    }
                }
            }

            if (hangerLaunchQueue.Count > 0)
            {
                Service<SupervisorService>.GetInstance().events.FireLaunchStart(ops);
            }
        }

        /// <summary>
        /// True only if the number of docked squadrons reaches hangerCapacity and every one is
        /// docked and not being built or repaired. For example, with a capacity of 4 and 3
        /// squadrons it returns false at once.
        /// </summary>
        public bool hangarsFullAndReady()
        {
            List<ShipStock> squadronLeaders = Squadron.getLeaders(hangarGroupDocked, Squadron.State.Any);            
            if (squadronLeaders.Count < ops.databaseShip.shipData.hangerCapacity)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < squadronLeaders.Count; i++)
                {
                    if (!squadronLeaders[i].squadron.isDocked() || squadronLeaders[i].squadron.underConstruction || squadronLeaders[i].squadron.underRepair)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True as soon as one docked squadron could launch now: it is not queued, not being built
        /// and not being repaired.
        /// </summary>
        public bool hangarsAnyReady()
        {            
            List<ShipStock> squadronLeaders = Squadron.getLeaders(hangarGroupDocked, Squadron.State.Any);
            for (int i = 0; i < squadronLeaders.Count; i++)
            {
                if (squadronLeaders[i].squadron.isDocked() && !hangerLaunchQueue.Contains(squadronLeaders[i]) && !squadronLeaders[i].squadron.underConstruction && !squadronLeaders[i].squadron.underRepair)
                {                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts launched ships that are in their final DockHangar approach to one of this ship's
        /// own dock points.
        /// </summary>
        public int getHangersRecall()
        {
            int hangersRecall = 0;

            foreach (OperationsControl ops in hangarGroupLaunched)
            {
                if (ops.aiControl.state.GetMoveAction() == MoveActions.DockHangar
                    && dockPoints.Contains(ops.aiControl.getTargettedPart()))
                {
                    hangersRecall++;
                }
            }

            return hangersRecall;
        }

        /// <summary>
        /// Returns how many ships ahead of dockingShip wait in DockHangarQueue for the same dock
        /// point, in hangarGroupLaunched order. A ship that is not found also gets 0, the same as
        /// the front of the queue.
        /// </summary>
        public int getDockingQueuePosition(GameObject forDockPoint, OperationsControl dockingShip)
        {
            int queuePosition = 0;
            for (int i = 0; i < hangarGroupLaunched.Count; i++)
            {
                if (hangarGroupLaunched[i].aiControl.state.GetMoveAction() == MoveActions.DockHangarQueue)
                {
                    if (forDockPoint == hangarGroupLaunched[i].aiControl.getTargettedPart().getGameObject())
                    {
                        if (dockingShip == hangarGroupLaunched[i])
                        {
                            return queuePosition;
                        }

                        queuePosition++;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Unlike getDockingQueuePosition, this also requires isAssignedToOwn(Squadron), so the two
        /// counts can differ for the same point.
        /// </summary>
        public int getDockingQueueLength(Transform forDockPoint)
        {
            int queueLength = 0;
            for (int i = 0; i < hangarGroupLaunched.Count; i++)
            {
                if (hangarGroupLaunched[i].aiControl.state.GetMoveAction() == MoveActions.DockHangarQueue
                    && forDockPoint == hangarGroupLaunched[i].aiControl.getTargettedPart().getGameObject().transform
                    && hangarGroupLaunched[i].formationNode.isAssignedToOwn(FormationType.Squadron))
                {                    
                    queueLength++;                    
                }
            }

            return queueLength;
        }

        /// <summary>
        /// A dock point is free while no launched ship is in the DockHangar move action aimed at
        /// it. Ships still waiting in DockHangarQueue do not block it.
        /// </summary>
        public bool getDockingPointReady(Transform forDockPoint)
        {
            for (int i = 0; i < hangarGroupLaunched.Count; i++)
            {
                if (hangarGroupLaunched[i].aiControl.state.GetMoveAction() == MoveActions.DockHangar)
                {
                    if (forDockPoint == hangarGroupLaunched[i].aiControl.getTargettedPart().getGameObject().transform)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Restoring from a save skips the filling step, because importStateData rebuilds the
        /// lists. The parade shape is still set in both cases.
        /// </summary>
        public void init()
        {
            if (!ops.createdFromSavedGame)
            {
                // filling hanger with hangarAssignments

                HangarAssignment assignment = ops.databaseShip.shipStock.hangarAssignment;

                for (int i = 0; i < ops.shipData.hangerCapacity; i++)
                {
                    if (assignment.getSlot(i) != null)
                    {
                        // Each filled assignment slot becomes a new docked stock in the carrier's
                        // faction and tactical system. It inherits the carrier's allowNewOrders,
                        // demo flag and XP.
                        ShipStock newShipStock = new ShipStock(assignment.getSlot(i).prefabName, ops.iff.faction, match.state.getTacticalSystem(), match.state, "");
                        newShipStock.setStatus(StockItemStatus.Docked);
                        newShipStock.arrivedFrom = null;
                        newShipStock.allowNewOrders = ops.databaseShip.shipStock.allowNewOrders;
                        newShipStock.setDemoItem(ops.databaseShip.shipStock.isDemoItem());
                        newShipStock.AddXp(ops.databaseShip.shipStock.GetXp());

                        addShipToHangar(newShipStock);
                    }
                }

                // Groups the ships just added into squadrons.
                Squadron.createAndPopulateSquadrons(ops);
            }

            // squadron formation as parade
            if (ops.shipData.hangerCapacity > 0)
            {
                ops.formationNode.getMyFormation(FormationType.GroupFormation).setShape(FormationShapes.Parade);
            }
        }

        public void setDemoItems(bool status)
        {
            for (int i=0;i<hangarGroupAll.Count;i++)
            {
                hangarGroupAll[i].setDemoItem(status);
            }
        }

        public void organise()
        {
            for (int i = 0; i < hangarGroupDocked.Count; i++)
            {

            }
        }

        /// <summary>
        /// All launch points fire in the same frame, because the timer is checked once before the
        /// loop. With 2 launch points and 3 queued squadrons, two launch now and the third waits
        /// another hangarLaunchRate.
        /// </summary>
        public void update()
        {
            // launchqueue
            if (hangerLaunchQueue.Count > 0 && hangarLastLaunch + hangarLaunchRate < mapClockService.getMapTime())
            {                
                for (int i=0;i<launchPoints.Count;i++)
                {
                    if (hangerLaunchQueue.Count > 0)
                    {
                        launchNext(launchPoints[i]);
                    }
                }
            }

            // repair and rebuild           
            if (hangarGroupDocked.Count > 0 && hangarRepairTick.tick(true))
            {
                // hull repair where:
                // - craft is not at 100% health
                // - squadron is not undergoing any repairs

                List<ShipStock> leadersDocked = getDockedSquadronLeaders();
                // Squadrons with a damaged docked ship; the flags below set these to underRepair.
                List<Squadron> squadronRepairCandidates = new List<Squadron>();


                // new squadron
                bool repairedHullAlready = false;
                // repairedHullAlready limits each tick to one action: either adding one ship to
                // the first understrength docked squadron, or repairing one hull.
                if (!repairedHullAlready)
                {
                    for (int i=0;i<leadersDocked.Count;i++)
                    {
                        // The target size comes from the leader's ShipData.squadronSize.
                        if (!repairedHullAlready && leadersDocked[i].squadron.members.Count < leadersDocked[i].getGameData<ShipData>().squadronSize)
                        {
                            // add new ship
                            ShipStock newShip = leadersDocked[i].squadron.buildShip();
                            newShip.setHull(1f);

                            addShipToHangar(newShip);

                            repairedHullAlready = true;
                        }
                    }
                }

                // get squadrons where ship hull is less than 100%
                for (int i=0;i<hangarGroupAll.Count;i++)
                {                    
                    if (hangarGroupAll[i].getStatus()==StockItemStatus.Docked && hangarGroupAll[i].getHull() < hangarGroupAll[i].getMaxHull())
                    {
                        // repair our ship
                        if (!repairedHullAlready){
                            // Scales the repair so that a full hull takes buildTime of ticking.
                            // For example, with a tick of 0.1, a buildTime of 20 and a maxHull of
                            // 500, each tick repairs 2.5, so 200 ticks are needed.
                            float repairAmount = hangarRepairTick.getTickRate() / hangarGroupAll[i].getGameData<ShipData>().buildTime * hangarGroupAll[i].getMaxHull();
                            hangarGroupAll[i].repairHull(repairAmount);
                            repairedHullAlready = true;
                        }

                        // The scan keeps going after the single repair so that every damaged
                        // squadron is flagged. Squadrons still being built are left out.
                        if (!hangarGroupAll[i].squadron.underConstruction && !squadronRepairCandidates.Contains(hangarGroupAll[i].squadron))
                        {
                            squadronRepairCandidates.Add(hangarGroupAll[i].squadron);
                        }                        
                    }                    
                }

                // reset all existing squadron leaders
                for (int i = 0; i < leadersDocked.Count; i++)
                {
                    // underRepair is rebuilt from scratch on each tick, so a squadron that is
                    // fully repaired loses the flag on the next tick.
                    leadersDocked[i].squadron.underRepair = false;
                }

                // update underRepair state on all candidates
                for (int i = 0; i < squadronRepairCandidates.Count; i++)
                {
                    squadronRepairCandidates[i].underRepair = true;
                }

                // update underConstruction state on all existing
                for (int i = 0; i < leadersDocked.Count; i++)
                {
                    // This is how a squadron from buildNewSquadron becomes launchable: once the
                    // rebuild has filled and repaired it to full squadron hull.
                    if (leadersDocked[i].squadron.getHull() >= leadersDocked[i].squadron.getMaxHull())
                    {
                        leadersDocked[i].squadron.underConstruction = false;
                    }
                }
            }
        }

        /// <summary>
        /// Launches the whole squadron of the first queued entry through one launch point. Only
        /// members whose status is Docked are spawned.
        /// </summary>
        public void launchNext(ITargettablePart launchPart)
        {
            ShipStock toLaunchFirst = hangerLaunchQueue[0];
            Transform launchPoint = launchPart.getGameObject().transform;

            GameObject createdGO;
            // The leader is moved to the front because wingmen take their spawn position from the
            // leader's formation and from its created GameObject, so both must exist first.
            List<ShipStock> squadronMembers = new List<ShipStock>(toLaunchFirst.squadron.members);
            squadronMembers.Remove(toLaunchFirst.squadron.leader);
            squadronMembers.Insert(0, toLaunchFirst.squadron.leader);

            for (int i = 0; i < squadronMembers.Count; i++)
            {
                if (squadronMembers[i].getStatus() == StockItemStatus.Docked)
                {
                    squadronMembers[i].setPosition(launchPoint.position, launchPoint.rotation);

                    createdGO = squadronMembers[i].addToScene(SceneAddMethod.AtPosition);
                    if (i == 0)
                    {
                        squadronMembers[i].ops.formationNode.getMyFormation(FormationType.Squadron).setShape(FormationShapes.Crocodile);
                    }
                    else
                    {
                        // we need the crocodile formation set before we launch and before we assign the formation                        
                        createdGO.name += " " + i;
                        squadronMembers[i].ops.formationNode.assignTo(squadronMembers[i].squadron.leader.ops.formationNode.getMyFormation(FormationType.Squadron));
                        Vector3 assignedPosition = squadronMembers[i].squadron.leader.ops.formationNode.getMyFormation(FormationType.Squadron).GetFormationLocalPosition(squadronMembers[i].ops);
                        // Places the wingman at its formation slot, turning the slot's
                        // leader-local offset into world space with the leader's transform.
                        createdGO.transform.position = squadronMembers[i].squadron.leader.createdGameObject.transform.TransformPoint(assignedPosition);
                    }
                    // Marks each spawned ship active and moves it out of the docked list and the
                    // queue and into the launched list, so update does not launch it twice.
                    squadronMembers[i].setStatus(StockItemStatus.Active);
                    hangarGroupLaunched.Add(squadronMembers[i].ops);
                    hangerLaunchQueue.Remove(squadronMembers[i]);
                    hangarGroupDocked.Remove(squadronMembers[i]);

                    // help them along a little                
                    squadronMembers[i].ops.shipControl.setMovementRateVector(squadronMembers[i].ops.transform.TransformVector(new Vector3(0, 0, squadronMembers[i].ops.flightCharacteristicsCache.getMovementSpeed() * 0.5f)));
                    squadronMembers[i].ops.shipControl.setHelmSpeedNormalised(0.5f);
                    squadronMembers[i].ops.aiControl.forceNextPathUpdate = true;

                    // where has this been launched from
                    squadronMembers[i].ops.launchedFrom = ops;
                }
            }

            // Runs on the leader's own Hangar, so inside launchOrders ops is the leader and
            // carrierOps is this carrier.
            toLaunchFirst.squadron.leader.ops.hangar.launchOrders(ops);

            // Restarts the launch interval checked in update.
            hangarLastLaunch = mapClockService.getMapTime();

            if (hangerLaunchQueue.Count == 0)
            {
                Service<SupervisorService>.GetInstance().events.FireLaunchComplete(ops);
            }

            Service<SupervisorService>.GetInstance().events.FireSelectionChange();
        }

        /// <summary>
        /// Issues the orders for a freshly launched ship. Only a ship with no squadron, or the
        /// leader of its squadron, gets orders. The orders are: move to a point clear of the
        /// carrier, switch the squadron to Delta, then either copy the carrier's combat job or join
        /// a formation.
        /// </summary>
        private void launchOrders(OperationsControl carrierOps)
        {
            if (ops.databaseShip.shipStock.squadron == null || (ops.databaseShip.shipStock.squadron != null && ops.databaseShip.shipStock.squadron.leader == ops.databaseShip.shipStock))
            {
                // squadron leader commands
                JobQueueItem jobLaunch = new JobQueueItem(Job.MoveToPosition, null, "");
                // Target point from getLaunchSafeDistance with a radius of 20. Avoidance is off
                // and the job is undeletable, so the departure cannot be dropped.
                jobLaunch.setTargetFixed(carrierOps.hangar.getLaunchSafeDistance(ops), 20f);
                jobLaunch.setAvoidance(false);
                jobLaunch.setUndeletable(true);
                jobLaunch.actionTeam = new ActionTeam(new List<OperationsControl> { ops }, null);
                jobLaunch.queueMethod = QueueMethod.New;
                Orders.applyOrder(jobLaunch);

                // set squadron to dive
                JobQueueItem jobFormationSet = new JobQueueItem(Job.FormationShapeSet, null, "");
                jobFormationSet.setFormationShapeData(FormationType.Squadron, FormationShapes.Delta);
                jobFormationSet.setUndeletable(true);
                jobFormationSet.actionTeam = new ActionTeam(new List<OperationsControl> { ops }, null);
                jobFormationSet.queueMethod = QueueMethod.Add;
                Orders.applyOrder(jobFormationSet);

                // what to do
                if (ops.databaseShip.shipStock.allowNewOrders == false && carrierOps.aiControl.HasActiveGoal()
                        && (carrierOps.aiControl.GetActiveGoal().activeJob.jobQueueItem.job == Job.Guard
                        || carrierOps.aiControl.GetActiveGoal().activeJob.jobQueueItem.job == Job.Attack
                        || carrierOps.aiControl.GetActiveGoal().activeJob.jobQueueItem.job == Job.AttackPart)
                    )
                {
                    // this carrier is not a flagship, go attack the flagships target
                    JobQueueItem jobAttack = carrierOps.aiControl.GetActiveGoal().activeJob.jobQueueItem.clone(false);
                    jobAttack.queueMethod = QueueMethod.Add;
                    jobAttack.actionTeam = new ActionTeam(new List<OperationsControl> { ops }, null);
                    Orders.applyOrder(jobAttack);

                }
                else
                {
                    // let's form up                
                    OperationsControl groupLeader = carrierOps.formationNode.getMyFormation(FormationType.GroupFormation).getMemberOfWeightClass(ops.databaseShip.shipData.weightClass);

                    JobQueueItem jobFormation = new JobQueueItem(Job.JoinFormation, null, "");

                    // With no match, this leader founds its own Line formation inside the
                    // carrier's group formation. Its JoinFormation job is stored on the carrier so
                    // that later leaders can wait on it.
                    if (groupLeader == null)
                    {
                        // no one here to join, so setup a formation with this guy
                        
                        JobQueueItem jobFormationSetNeutral = new JobQueueItem(Job.FormationShapeSet, new ActionTeam(new List<OperationsControl> { ops }, null), "");
                        jobFormationSetNeutral.setFormationShapeData(FormationType.Formation, FormationShapes.Line);
                        jobFormationSetNeutral.queueMethod = QueueMethod.Add;
                        Orders.applyOrder(jobFormationSetNeutral);

                        ops.formationNode.assignTo(carrierOps.formationNode.getMyFormation(FormationType.GroupFormation));

                        jobFormation.setTargets(new List<OperationsControl> { carrierOps });
                        jobFormation.setFormationType(FormationType.GroupFormation);

                        carrierOps.hangar.lastSquadronLeaderLaunchOrder = jobFormation;
                    }
                    else
                    {
                        jobFormation.setTargets(new List<OperationsControl> { groupLeader });
                        jobFormation.setFormationType(FormationType.Formation);

                        // lock these items ( just formations )
                        if (carrierOps.hangar.lastSquadronLeaderLaunchOrder != null && carrierOps.hangar.lastSquadronLeaderLaunchOrder.dequeued==false)
                        {
                            jobFormation.SetFormationAwaitJob(carrierOps.hangar.lastSquadronLeaderLaunchOrder);
                        }

                        if (carrierOps.hangar.lastSquadronLeaderLaunchOrder != null && carrierOps.hangar.lastSquadronLeaderLaunchOrder.dequeued == false)
                        {
                            jobLaunch.SetFormationAwaitJob(carrierOps.hangar.lastSquadronLeaderLaunchOrder);
                        }

                        if (carrierOps.hangar.lastSquadronLeaderLaunchOrder != null && carrierOps.hangar.lastSquadronLeaderLaunchOrder.dequeued == false)
                        {
                            jobFormationSet.SetFormationAwaitJob(carrierOps.hangar.lastSquadronLeaderLaunchOrder);
                        }
                    }

                    jobFormation.queueMethod = QueueMethod.Add;
                    jobFormation.actionTeam = new ActionTeam(new List<OperationsControl> { ops }, null);
                    Orders.applyOrder(jobFormation);
                }
            }
            else if (ops.databaseShip.shipStock.squadron!=null)
            {
                ShipStock squadMate = ops.databaseShip.shipStock.squadron.leader;

                ShipStock leader = ops.databaseShip.shipStock;
            }

            if (lastSquadronLeaderLaunchOrder != null)
            {
                Debug.Log("lastSquadronLeaderLaunchOrder is not null");
            }
        }

        /// <summary>
        /// Returns a point along the fighter's forward axis. The distance starts at 1.25 × the
        /// carrier radius and is adjusted by the fighter's local z in carrier space: added if the
        /// carrier lies ahead of the fighter, subtracted if not. For example, with a radius of 100,
        /// a local z of -30 and the carrier ahead, the distance is 95.
        /// </summary>
        public Vector3 getLaunchSafeDistance(OperationsControl fighterOps)
        {
            float rearDistance = ops.radius *1.25f;

            Vector3 relative = (ops.transform.position - fighterOps.transform.position).normalized;
            bool inFront = false;
            if (Vector3.Dot(relative, fighterOps.transform.forward) > 0)
            {
                inFront = true;
            }

            Vector3 local = ops.transform.InverseTransformPoint(fighterOps.transform.position);
            if (inFront)
            {
                rearDistance += local.z;
            }
            else
            {
                rearDistance -= local.z;
            }
                        
            return fighterOps.transform.forward * rearDistance + fighterOps.transform.position;
        }

        /// <summary>
        /// Ships without a stock are only removed from the launched list. Every other ship also
        /// becomes docked here, gives up its lead if relinquishLeadIfRequired calls for it, and has
        /// its squadron deselected.
        /// </summary>
        public void dock(OperationsControl dockedShipOps, Squadron squadron = null)
        {
            // remove this guy from the launched list, for quicker hanger checking
            // add them to our hangarGroups

            if (dockedShipOps.databaseShip.shipStock!=null) //we require that there is a shipstock. hull only guys don't have this, but don't come back for squadrons. ignore it.
            {
                addShipToHangar(dockedShipOps.databaseShip.shipStock);
                dockedShipOps.databaseShip.shipStock.setStatus(StockItemStatus.Docked);

                if (dockedShipOps.databaseShip.shipStock.squadron != null)
                {
                    dockedShipOps.databaseShip.shipStock.squadron.relinquishLeadIfRequired(dockedShipOps.databaseShip.shipStock);

                    ShipSelection.deselectSquadron(dockedShipOps.databaseShip.shipStock.squadron);
                }

                // When a target squadron is given, the ship is moved into it from its current
                // squadron.
                if (squadron != null && squadron != dockedShipOps.databaseShip.shipStock.squadron)
                {
                    if (dockedShipOps.databaseShip.shipStock.squadron != null)
                    {
                        dockedShipOps.databaseShip.shipStock.squadron.removeShip(dockedShipOps.databaseShip.shipStock);
                    }

                    squadron.addShip(dockedShipOps.databaseShip.shipStock);
                }
            }            
            // Runs in every case so that the docking queries stop counting this ship.
            hangarGroupLaunched.Remove(dockedShipOps);
        }

        /// <summary>
        /// Docks the leader and then each other ship in its squadron formation, skipping
        /// duplicates. The leader's squadron is read before the loop, so every ship joins that one
        /// squadron even if dock hands the lead on.
        /// </summary>
        public void dockSquadron(OperationsControl squadronLeaderOps)
        {            
            List<OperationsControl> squadronOps = new List<OperationsControl>();
            squadronOps.Add(squadronLeaderOps);
            List<OperationsControl> squadMembers = squadronLeaderOps.formationNode.getMyFormation(FormationType.Squadron).ships;
            for (int i=0;i<squadMembers.Count;i++)
            {
                if (!squadronOps.Contains(squadMembers[i]))
                {
                    squadronOps.Add(squadMembers[i]);
                }
            }

            Squadron squadron = squadronLeaderOps.databaseShip.shipStock.squadron;
            for (int i = 0; i < squadronOps.Count; i++)
            {
                dock(squadronOps[i], squadron);
            }
        }

        public bool isLaunching()
        {
            if (getLaunchQueueLength() > 0)
            {
                return true;
            }

            return false;
        }
                
        public bool isDocking()
        { 
            // Writes the recall count to the Unity log on every call.
            UnityEngine.Debug.Log(getHangersRecall());
            if (getHangersRecall() > 0)
            {
                return true;
            }

            return false;
        }

        /// state management

                
        public HangarStateData exportStateData()
        {
            // hangarGroupAll is saved as full stock data. The other lists are saved as refNames
            // that importStateData resolves again.
            HangarStateData hsd = new HangarStateData();

            for (int i=0; i < hangarGroupAll.Count; i++)
            {
                hsd.hangarGroupAll.Add(hangarGroupAll[i].getData());                
            }

            for (int i = 0; i < hangarGroupDocked.Count; i++)
            {
                hsd.hangarGroupDocked.Add(hangarGroupDocked[i].refName);
            }

            for (int i = 0; i < hangarGroupLaunched.Count; i++)
            {
                hsd.hangarGroupLaunched.Add(hangarGroupLaunched[i].databaseShip.shipStock.refName);
            }

            for (int i = 0; i < hangerLaunchQueue.Count; i++)
            {
                hsd.hangerLaunchQueue.Add(hangerLaunchQueue[i].refName);
            }
            
            hsd.hangarLastLaunch = hangarLastLaunch;

            return hsd;
        }

        /// <summary>
        /// Every refName must resolve through ShipStock.findByRefName. Entries in the launched list
        /// must already have an ops, which is dereferenced here and linked back to this carrier
        /// through launchedFrom.
        /// </summary>
        public void importStateData(HangarStateData hsd)
        {            
            for (int i=0;i<hsd.hangarGroupAll.Count;i++)
            {
                hangarGroupAll.Add(ShipStock.findByRefName(hsd.hangarGroupAll[i].refName));
            }
            
            for (int i=0; i < hsd.hangarGroupDocked.Count; i++)
            {
                hangarGroupDocked.Add(ShipStock.findByRefName(hsd.hangarGroupDocked[i]));
            }

            for (int i=0; i < hsd.hangerLaunchQueue.Count; i++)
            {
                hangerLaunchQueue.Add(ShipStock.findByRefName(hsd.hangerLaunchQueue[i]));
            }

            for (int i=0; i < hsd.hangarGroupLaunched.Count; i++)
            {
                OperationsControl opsLaunched = ShipStock.findByRefName(hsd.hangarGroupLaunched[i]).ops;

                hangarGroupLaunched.Add(opsLaunched);
                opsLaunched.launchedFrom = ops;
            }
            
            hangarLastLaunch = hsd.hangarLastLaunch;
        }

        /// <summary>
        /// Creates a one-ship squadron with a docked leader in the carrier's faction and location.
        /// The squadron is marked underConstruction, so launch skips it until update has filled it
        /// up to squadronSize and repaired it to full hull.
        /// </summary>
        public Squadron buildNewSquadron(string prefabName)
        {
            Squadron newSquadron = new Squadron();

            ShipStock newLeader = new ShipStock(prefabName, ops.databaseShip.shipStock.getFaction(), ops.databaseShip.shipStock.getLocation(), Service<SupervisorService>.GetInstance().match.state, "");
            newLeader.setStatus(StockItemStatus.Docked);
            newLeader.setHull(1f);

            addShipToHangar(newLeader);

            newSquadron.addShip(newLeader);
            newSquadron.underConstruction = true;            

            return newSquadron;
        }
    }
}
