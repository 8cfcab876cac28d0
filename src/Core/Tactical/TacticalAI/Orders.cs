/*
 * Turns player, AI or mission commands into JobQueueItem orders and publishes them through the
 * SupervisorService events. Most methods filter the ships, usually by allowNewOrders unless
 * forceOrder is set, and gather them into an ActionTeam on one item. They then set targets,
 * position or jump data plus the queue method, and hand the item to applyOrder, which fires it
 * after splitting off miners that must stop. The dropoff and mine helpers instead fire one order
 * per ship, then a summary event. When the local player has ship abilities selected whose order
 * types include the job, giveOrders and givePartOrders give the item to those abilities instead.
 */
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.UI;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.TacticalAI
{
    public class Orders
    {
        public enum OrderSource { Player, AIPlayer, Mission }
        /// <summary>
        /// Stored on each item's queueMethod; dropoff orders that applyOrder splits off always use
        /// New.
        /// </summary>
        public enum QueueMethod { New, Add, Insert }

        /// <summary>
        /// Each loaded miner gets its own dropoff order, and the item's team is that ship alone.
        /// </summary>
        public static void giveResourceDropoffNearestOrder(List<OperationsControl> shipsToOrder, QueueMethod queueMethod = QueueMethod.New, bool givenByLocalPlayer = true, bool silent = false)
        {
            // Distinct dropoff objects for the summary event; ships sharing a dropoff add it once.
            List<GameObject> par = new List<GameObject>();
            GameObject resourceObj = null;
            OperationsControl op = null;

            for (int s = 0; s < shipsToOrder.Count; s++)
            {
                // Ships that take no new orders, cannot mine or carry no ore are skipped, yet they
                // still appear in the list passed to the summary event below.
                if (shipsToOrder[s].databaseShip.shipStock.allowNewOrders && shipsToOrder[s].databaseShip.shipData.canMine && shipsToOrder[s].databaseShip.shipStock.getOre() > 0)
                {
                    JobQueueItem queueItem = new JobQueueItem(JALNERO.Core.Tactical.Ship.AI.Job.ResourceDropoff, null, "");
                    // When no dropoff is found the ship gets no order.
                    op = shipsToOrder[s].mining.getNearestResourceDropoff();

                    if (op != null)
                    {
                       resourceObj = op.gameObject;

                        if (!par.Contains(resourceObj))
                        {
                            par.Add(resourceObj);
                        }

                        queueItem.setTargets(new List<GameObject> { resourceObj });
                        queueItem.actionTeam = new ActionTeam(new List<OperationsControl> { shipsToOrder[s] }, null);
                        queueItem.queueMethod = queueMethod;
                        // Each ship's order is fired here directly, one event per ship, not
                        // through applyOrder.
                        Service<SupervisorService>.GetInstance().events.FireNewOrder(queueItem);
                    }
                }
            }
            // Fired once after the loop, even when no ship got an order, in which case the target
            // list is empty.
            Service<SupervisorService>.GetInstance().events.FireGeneralOrderGiven(shipsToOrder, par, JALNERO.Core.Tactical.Ship.AI.Job.ResourceDropoff, silent);
        }
        
        /// <summary>
        /// Sends each mining-capable ship that takes new orders to its own nearest mineable object,
        /// firing one order per ship, then one summary event with the distinct targets and the same
        /// job.
        /// </summary>
        public static void giveMineNearestOrder(List<OperationsControl> shipsToOrder, QueueMethod queueMethod = QueueMethod.New, bool givenByLocalPlayer = true, bool silent = false)
        {
            List<GameObject> par = new List<GameObject>();
            GameObject mineObj = null;
            OperationsControl op = null;

            for (int s = 0; s < shipsToOrder.Count; s++)
            {
                if (shipsToOrder[s].databaseShip.shipStock.allowNewOrders && shipsToOrder[s].databaseShip.shipData.canMine)
                {
                    // Tries getNearestMineable(true) first and falls back to
                    // getNearestMineable(false) only when that finds nothing; a ship with neither
                    // result gets no order.
                    op = shipsToOrder[s].mining.getNearestMineable(true);

                    if (op == null)
                    {
                        op = shipsToOrder[s].mining.getNearestMineable(false);
                    }

                    if (op != null)
                    {
                        mineObj = op.gameObject;

                        if (!par.Contains(mineObj))
                        {
                            par.Add(mineObj);
                        }

                        JobQueueItem queueItem = new JobQueueItem(JALNERO.Core.Tactical.Ship.AI.Job.Mine, null, "");
                        queueItem.setTargets(new List<GameObject> { mineObj });
                        queueItem.actionTeam = new ActionTeam(new List<OperationsControl> { shipsToOrder[s] }, null);
                        queueItem.queueMethod = queueMethod;
                        // Fired directly, so the must-end-mining split in applyOrder does not run
                        // for these items.
                        Service<SupervisorService>.GetInstance().events.FireNewOrder(queueItem);
                    }
                }
            }

            Service<SupervisorService>.GetInstance().events.FireGeneralOrderGiven(shipsToOrder, par, JALNERO.Core.Tactical.Ship.AI.Job.Mine, silent);
        }

        /// <summary>
        /// Wraps a prepared order for the given ships. The team and queue method are set on the
        /// copy from clone(false), not on newOrder, and every listed ship joins without the
        /// allowNewOrders check the other methods use.
        /// </summary>
        public static void giveMissionScriptOrder(List<OperationsControl> shipsToOrder, JobQueueItem newOrder, QueueMethod queueMethod = QueueMethod.New)
        {
            JobQueueItem queueItem = newOrder.clone(false);
            queueItem.actionTeam = new ActionTeam(shipsToOrder, null);
            queueItem.queueMethod = queueMethod;
            applyOrder(queueItem);
        }

        /// <summary>
        /// Orders ships against a list of game objects, doing nothing when target is empty. When
        /// ships are listed, Attack orders are split by which flight modes each ship can target,
        /// while any other job goes out as one item to the ships that accept it.
        /// </summary>
        public static void giveOrders(List<OperationsControl> shipsToOrder, List<GameObject> target, Job jobType, QueueMethod queueMethod = QueueMethod.New, bool givenByLocalPlayer = true, bool forceOrder = false, bool isMissionOrder = false)
        {
            if (target.Count > 0)
            {
                //Do special action if player is ordering an action that is an action of the selected ship ability
                if (ShipSelection.selectedAbilityTracker.Count > 0 && givenByLocalPlayer && ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(jobType))
                {
                    // No team: the selected abilities receive the item themselves and no order
                    // event is fired.
                    ActionTeam actionTeam = null;
                    JobQueueItem queueItem = new JobQueueItem(jobType, actionTeam, "");
                    queueItem.setTargets(target);
                    for (int i = 0; i < ShipSelection.selectedAbilityTracker.Count; i++)
                    {
                        ShipSelection.selectedAbilityTracker[i].activate(queueItem);
                    }

                    // Cleared so the next order given takes the normal path.
                    ShipSelection.selectedAbilityTracker.Clear();

                    return;
                }

                if (shipsToOrder.Count > 0)
                {
                    if (jobType == JALNERO.Core.Tactical.Ship.AI.Job.Attack)
                    {
                        ActionTeam actionTeam = new ActionTeam(shipsToOrder, null);

                        OperationsControl opsHit = null;

                        // Targets bucketed by their flight mode, so each ship group can pick only
                        // the modes it can hit.
                        Dictionary<FlightModes, List<OperationsControl>> se = new Dictionary<FlightModes, List<OperationsControl>>();
                        for (int t = 0; t < target.Count; t++)
                        {
                            opsHit = target[t].GetComponent<OperationsControl>();
                            if (!se.ContainsKey(opsHit.databaseShip.shipData.flightMode))
                            {
                                se.Add(opsHit.databaseShip.shipData.flightMode, new List<OperationsControl>());
                            }

                            se[opsHit.databaseShip.shipData.flightMode].Add(opsHit);
                        }

                        Dictionary<string, JobQueueItem> queueItems = new Dictionary<string, JobQueueItem>();

                        for (int s = 0; s < shipsToOrder.Count; s++)
                        {
                            if ((shipsToOrder[s].databaseShip.shipStock.allowNewOrders) || forceOrder)
                            {
                                List<string> fmCorrectTargetsStrNames = new List<string>();
                                for (var i = 0; i < shipsToOrder[s].databaseShip.shipData.canTarget.Count; i++)
                                {
                                    fmCorrectTargetsStrNames.Add(shipsToOrder[s].databaseShip.shipData.canTarget[i].ToString());
                                }

                                // Sorting makes the key independent of the order of canTarget:
                                // modes listed as B, A and as A, B both give the key "AB", so
                                // ships with the same target modes share one item.
                                fmCorrectTargetsStrNames.Sort();
                                string fmCorrectTargetsStr = String.Concat(fmCorrectTargetsStrNames);

                                if (!queueItems.ContainsKey(fmCorrectTargetsStr))
                                {
                                    // Created on the first ship with a new key; its targets come
                                    // from that ship's modes, which every later ship with the key
                                    // shares.
                                    queueItems.Add(fmCorrectTargetsStr, new JobQueueItem(jobType, new ActionTeam(null, null), ""));

                                    List<OperationsControl> targets = new List<OperationsControl>();
                                    for (var i = 0; i < shipsToOrder[s].databaseShip.shipData.canTarget.Count; i++)
                                    {
                                        if (se.ContainsKey(shipsToOrder[s].databaseShip.shipData.canTarget[i]))
                                        {
                                            targets.AddRange(se[shipsToOrder[s].databaseShip.shipData.canTarget[i]]);
                                        }
                                    }
                                    // A group whose modes match none of the targets gets an empty
                                    // target list and is still applied.
                                    queueItems[fmCorrectTargetsStr].setTargets(targets);
                                }

                                queueItems[fmCorrectTargetsStr].actionTeam.add(shipsToOrder[s], false);
                            }
                        }

                        // One applyOrder per distinct targeting profile, each with the same queue
                        // method.
                        foreach (KeyValuePair<string, JobQueueItem> kvp in queueItems)
                        {
                            kvp.Value.queueMethod = queueMethod;
                            applyOrder(kvp.Value);
                        }
                    }
                    else
                    {
                        // Single item shared by every accepting ship; it is applied even if no
                        // ship joined.
                        ActionTeam actionTeam = new ActionTeam(null, null);
                        JobQueueItem queueItem = new JobQueueItem(jobType, actionTeam, "");
                        queueItem.setTargets(target);

                        for (int s = 0; s < shipsToOrder.Count; s++)
                        {
                            if ((shipsToOrder[s].databaseShip.shipStock.allowNewOrders) || forceOrder)
                            {
                                // Beyond allowNewOrders or forceOrder, each ship's own AI must
                                // accept the item.
                                if (shipsToOrder[s].aiControl.canAcceptOrder(queueItem))
                                {
                                    actionTeam.add(shipsToOrder[s], false);
                                }
                            }
                        }

                        queueItem.queueMethod = queueMethod;
                        applyOrder(queueItem);
                    }
                }
            }
        }

        /// <summary>
        /// Final step of every order path except the per-ship dropoff and mine helpers. For Mine
        /// jobs, members whose MustEndMining(null) returns true are taken out of the team and sent
        /// to their nearest dropoff with a New, non-silent order. The rest keep the mine order,
        /// which is fired even if that leaves its team empty.
        /// </summary>
        public static void applyOrder(JobQueueItem newOrder)
        {
            if(newOrder.job == JALNERO.Core.Tactical.Ship.AI.Job.Mine)
            {
                // Collected first and removed afterward, so the members list is not changed while
                // the loop walks it.
                List<OperationsControl> shipsForDropoff = new List<OperationsControl>();
                for (var i = 0; i < newOrder.actionTeam.members.Count; i++)
                {
                    if (newOrder.actionTeam.members[i].mining.MustEndMining(null))
                    {
                        shipsForDropoff.Add(newOrder.actionTeam.members[i]);
                    }
                }

                if(shipsForDropoff.Count > 0)
                {
                    //the ship can't mine anymore
                    for (var i = 0; i < shipsForDropoff.Count; i++)
                    {
                        newOrder.actionTeam.members.Remove(shipsForDropoff[i]);
                    }
                    giveResourceDropoffNearestOrder(shipsForDropoff, QueueMethod.New, true, false);
                }
            }

            Service<SupervisorService>.GetInstance().events.FireNewOrder(newOrder);
        }

        /// <summary>
        /// Same flow as the non-attack branch of giveOrders, but the targets are ship parts set
        /// through setTargettedParts. Ships are filtered only by allowNewOrders or forceOrder, with
        /// no canAcceptOrder check.
        /// </summary>
        public static void givePartOrders(List<OperationsControl> shipsToOrder, List<ITargettablePart> target, Job jobType, QueueMethod queueMethod = QueueMethod.New, bool givenByLocalPlayer = true, bool forceOrder = false)
        {
            if (target.Count > 0)
            {
                //Do special action if player is ordering an action that is an action of the selected ship ability
                if (ShipSelection.selectedAbilityTracker.Count > 0 && givenByLocalPlayer && ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(jobType))
                {
                    ActionTeam actionTeam = null;
                    JobQueueItem queueItem = new JobQueueItem(jobType, actionTeam, "");
                    queueItem.setTargettedParts(target);
                    for (int i = 0; i < ShipSelection.selectedAbilityTracker.Count; i++)
                    {
                        ShipSelection.selectedAbilityTracker[i].activate(queueItem);
                    }

                    ShipSelection.selectedAbilityTracker.Clear();

                    return;
                }

                if (shipsToOrder.Count > 0)
                {
                    ActionTeam actionTeam = new ActionTeam(null, null);
                    JobQueueItem queueItem = new JobQueueItem(jobType, actionTeam, "");
                    queueItem.setTargettedParts(target);

                    for (int s = 0; s < shipsToOrder.Count; s++)
                    {
                        if ((shipsToOrder[s].databaseShip.shipStock.allowNewOrders) || forceOrder)
                        {
                            actionTeam.add(shipsToOrder[s], false);
                        }
                    }

                    queueItem.queueMethod = queueMethod;
                    applyOrder(queueItem);
                }

            }
        }

        /// <summary>
        /// Moves ships to a point, or backward when backwards is set. Ships with zero movement
        /// speed are dropped before anything else, and only ships taking new orders join; there is
        /// no force option here.
        /// </summary>
        public static void givePositionOrders(List<OperationsControl> shipsToOrder, Vector3 position, Vector3 direction, QueueMethod queueMethod = QueueMethod.New, bool backwards = false)
        {
            if (shipsToOrder.Count > 0)
            {
                shipsToOrder = (from item in shipsToOrder
                                where (item.databaseShip.shipData.flightCharacteristics.movementSpeed > 0)
                                orderby item.databaseShip.shipStock.refName
                                select item).ToList(); //Order to make it deterministic

            }

            //Send Out Message:
            if (shipsToOrder.Count > 0)
            {
                JobQueueItem queueItem;

                Job tempJob;
                if (backwards == true)
                {
                    tempJob = JALNERO.Core.Tactical.Ship.AI.Job.MoveToPositionBackwards;
                }
                else
                {
                    tempJob = JALNERO.Core.Tactical.Ship.AI.Job.MoveToPosition;
                }

                ActionTeam actionTeam = new ActionTeam(null, null);
                queueItem = new JobQueueItem(tempJob, actionTeam, "");

                queueItem.setTargetFixed(position, 2);
                List<OperationsControl> ops = new List<OperationsControl>(); //Collects Target player ships from selected targetable objects e.g. Attack

                for (var s = 0; s < shipsToOrder.Count; s++)
                {
                    if (shipsToOrder[s].databaseShip.shipStock.allowNewOrders)
                    {
                        // A fighter whose active goal is running an Attack job keeps its attack
                        // targets: they are gathered, without duplicates, into ops and become this
                        // order's targets.
                        if ((shipsToOrder[s].databaseShip.shipData.flightMode == FlightModes.Fighter)&&(shipsToOrder[s].aiControl.GetActiveGoal() != null))
                        {
                            if (shipsToOrder[s].aiControl.GetActiveGoal().activeJob.jobQueueItem.job == JALNERO.Core.Tactical.Ship.AI.Job.Attack) {
                                foreach (OperationsControl op in shipsToOrder[s].aiControl.GetActiveGoal().activeJob.jobQueueItem.targetOps)
                                {
                                    if (!ops.Contains(op))
                                    {
                                        ops.Add(op);
                                    }
                                }
                            }
                        }
                        actionTeam.add(shipsToOrder[s], false);
                    }
                }

                List<Vector3> allPositions = new List<Vector3>();

                // An explicit non-zero direction always wins, and a zero direction with no
                // gathered targets is also stored as is. Otherwise the heading points from the
                // destination to the average target position: targets at (10,0,0) and (30,0,0)
                // with position (0,0,0) give (20,0,0).
                if ((direction != Vector3.zero) || (ops.Count() <= 0))
                {
                    queueItem.setTargetDirection(direction, 2); //So the ship heading can be computed when it's position is reached
                } else if (ops.Count > 0)
                {
                    allPositions.Clear();

                    for (var i = 0; i < ops.Count; i++)
                    {
                        allPositions.Add(ops[i].myTransform.position);
                    }

                    queueItem.setTargetDirection(global::Utility.VectorAverage.get(allPositions) - position, 2); //So the ship heading can be computed when it's position is reached
                }

                // Set even when ops is empty, leaving the move with no targets.
                queueItem.setTargets(ops);

                
                queueItem.queueMethod = queueMethod;
                applyOrder(queueItem);
            }
        }

        /// <summary>
        /// Sends ships through the target objects to jumpDestination as one item. Nothing is
        /// applied unless both lists are non-empty, and only ships that move and take new orders,
        /// or are forced, join.
        /// </summary>
        public static void giveJumpOrders(List<OperationsControl> shipsToOrder, List<GameObject> target, StarSystem jumpDestination, QueueMethod queueMethod = QueueMethod.New, bool forceOrder = false)
        {
            if (target.Count > 0 && shipsToOrder.Count > 0)
            {
                ActionTeam actionTeam = new ActionTeam(null, null);
                JobQueueItem queueItem = new JobQueueItem(JALNERO.Core.Tactical.Ship.AI.Job.Jump, actionTeam, "");
                queueItem.setTargets(target);
                queueItem.setJumpDestination(jumpDestination);
                // Arrival radius for the targets, fixed at 40.
                queueItem.targetPositionRadius = 40;

                for (var i = 0; i < shipsToOrder.Count; i++)
                {
                    if ((shipsToOrder[i].databaseShip.shipStock.allowNewOrders || forceOrder) && (shipsToOrder[i].databaseShip.shipData.flightCharacteristics.movementSpeed > 0))
                    {
                        actionTeam.add(shipsToOrder[i], false);
                    }
                }

                queueItem.queueMethod = queueMethod;
                applyOrder(queueItem);
            }
        }

        /// <summary>
        /// Sends each ship home by jump. A ship returns to the system it arrived from when that
        /// system's owners include its faction; otherwise it takes the linked system
        /// GetLinkWithOwner finds from its current location, and a ship with neither gets no order.
        /// Ships heading to the same system share one Jump item keyed by that system and targeting
        /// its localWormhole, and each item is applied once after the loop.
        /// </summary>
        public static void giveRetreatOrders(List<OperationsControl> shipsToOrder, QueueMethod queueMethod = QueueMethod.New, bool forceOrder = false)
        {
            Dictionary<StarSystem, JobQueueItem> queueItems = new Dictionary<StarSystem,JobQueueItem>();

            for (var i = 0; i < shipsToOrder.Count; i++)
            {
                if ((shipsToOrder[i].databaseShip.shipStock.allowNewOrders || forceOrder))
                {
                    //First see if they can go home, if so send them there.

                    StarSystem dest = null;
                    if ((shipsToOrder[i].arrivedFrom != null) && (shipsToOrder[i].arrivedFrom.GetOwners().Contains(shipsToOrder[i].databaseShip.shipStock.getFaction())))
                    {
                        dest = shipsToOrder[i].arrivedFrom;
                    } else
                    {
                        StarSystem closestWormhole = shipsToOrder[i].databaseShip.shipStock.getLocation().GetLinkWithOwner(shipsToOrder[i].databaseShip.shipStock.getFaction());
                        if (closestWormhole != null) {
                            dest = closestWormhole;
                        }
                    }
                    
                    if (dest != null)
                    {
                        if (!queueItems.ContainsKey(dest))
                        {
                            JobQueueItem queueItem = new JobQueueItem(JALNERO.Core.Tactical.Ship.AI.Job.Jump, new ActionTeam(null, null), "");
                            queueItem.setJumpDestination(dest);
                            queueItem.setTargets(new List<GameObject> { dest.localWormhole });
                            queueItem.queueMethod = queueMethod;
                            queueItems.Add(dest, queueItem);
                        }

                        queueItems[dest].actionTeam.add(shipsToOrder[i], false);
                    }
                }
            }

            foreach (KeyValuePair<StarSystem, JobQueueItem> kvp in queueItems)
            {
                applyOrder(kvp.Value);
            }
        }

        /// <summary>
        /// Issues a Job.None item with no targets to the accepting ships; it is applied whenever
        /// the list is non-empty, even if no ship passed the filter.
        /// </summary>
        public static void giveStopOrders(List<OperationsControl> shipsToOrder, QueueMethod queueMethod = QueueMethod.New, bool forceOrder = false)
        {
            if (shipsToOrder.Count > 0)
            {
                JobQueueItem queueItem = new JobQueueItem(JALNERO.Core.Tactical.Ship.AI.Job.None, new ActionTeam(null, null), "");

                for (var i = 0; i < shipsToOrder.Count; i++)
                {
                    if ((shipsToOrder[i].databaseShip.shipStock.allowNewOrders == true) || forceOrder)
                    {
                        queueItem.actionTeam.add(shipsToOrder[i], false);
                    }
                }
                queueItem.queueMethod = queueMethod;
                applyOrder(queueItem);
            }
        }
    }
}
