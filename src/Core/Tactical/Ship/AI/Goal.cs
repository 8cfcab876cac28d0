/*
 * Holds the target of one active job (a target ship, a part on it, a position with a radius, a
 * rotation, and a formation type and shape) together with the ships working toward it. Ships join
 * and leave through AssignShip and UnassignShip, which set or clear each ship's active goal, take
 * or cancel surface docking clearance, and on leaving queue whatever cleanup the job type needs.
 * Prepare marks the goal invalid when its job or move action needs a target that is gone.
 * CheckGoalPreempt lets a guard job insert attack orders against whoever is hurting the guarded
 * ships, and CheckGoalCompletion decides per job type when the goal is finished. exportStateData
 * and importStateData save and restore the goal through ship reference names, so import needs
 * those ships to be findable already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI
{
    /// <summary>
    /// The goal reads its job type, move action, action team and guarded targets from
    /// activeJob.jobQueueItem, so most methods expect activeJob to be set; CheckGoalCompletion is
    /// the only one that tests it for null.
    /// </summary>
    public class Goal : GameState.IGameState<Data.GameState.StateData.TacticalStateData.GoalStateData>
    {
        /// <summary>
        /// Only set by SetTargetRotationType and carried through export and import here; no logic
        /// in this class reads it.
        /// </summary>
        public enum TargetRotationType
        {
            Unset,
            Force
        }
        /// <summary>
        /// Once set, CheckGoalCompletion returns true before any other test, including the
        /// formation-await test that otherwise blocks completion. It is saved and restored with the
        /// goal, and nothing here clears it.
        /// </summary>
        private bool forceCompletion = false;

        /// <summary>
        /// Makes every later CheckGoalCompletion call report the goal as done, whatever the job
        /// type.
        /// </summary>
        public void setForceCompletion()
        {
            this.forceCompletion = true;
        }

        /// <summary>
        /// Identifies the goal in saved state; the constructor fills it with a fresh GUID string
        /// when no name is given.
        /// </summary>
        public string refName;


        public Vector3 targetPosition = Vector3.zero;
        public Quaternion targetRotation = Quaternion.identity;
        public Formations.FormationType targetFormationType = Formations.FormationType.Formation;
        public FormationShapes targetFormationShape = FormationShapes.Unset;


        /// <summary>
        /// Ships currently working toward this goal. AssignShip adds without a duplicate check, so
        /// assigning the same ship twice lists it twice, and Remove in UnassignShip drops only one
        /// entry.
        /// </summary>
        private List<OperationsControl> assignedShips = new List<OperationsControl>();

        /// <summary>
        /// Starts true and only Prepare sets it false; nothing but importStateData can set it back
        /// to true.
        /// </summary>
        private bool valid = true;
        public OperationsControl singleTargetOps;
        public ITargettablePart targettedPart;
        /// <summary>
        /// Distance a ship must be within, measured by its aiControl.metrics.distanceToTarget, for
        /// UnDockSurface and MoveToPosition goals to count as reached.
        /// </summary>
        public float targetPositionRadius;

        public ActiveJob activeJob;


        /// <summary>
        /// Faction id of the target at the moment SetTarget was called. The Attack, AttackPart and
        /// MoveToPosition completion tests compare it with the target's current faction, so a
        /// target that changes sides (for example by being captured) ends those goals.
        /// </summary>
        private int singleTargetStartingFaction;

        public GameObject singleTarget;

        /// <summary>
        /// Scratch list reused by CheckGoalPreempt for the fighters it hands orders to; it keeps
        /// only the last list built.
        /// </summary>
        private List<OperationsControl> tempSuitableFighters;


        public Goal.TargetRotationType targetRotationType;

        /// <summary>
        /// Example: new Goal(job) gets a random GUID as refName, while new Goal(job, "escort")
        /// keeps "escort". Passing an empty string is treated the same as passing nothing.
        /// </summary>
        public Goal(ActiveJob activeJob, string newRefName="")
        {
            this.activeJob = activeJob;
            if (newRefName == "")
            {
                this.refName = Guid.NewGuid().ToString();
            }
            else
            {
                this.refName = newRefName;
            }

        }

        public bool isValid()
        {
            return this.valid;
        }

        /// <summary>
        /// Set this before assigning ships when the part is a SurfaceDockPoint, because AssignShip
        /// only requests docking clearance if the part is already known.
        /// </summary>
        public void SetTargetPart(ITargettablePart newTargettedPart)
        {
            this.targettedPart = newTargettedPart;
        }

        /// <summary>
        /// Stores the target as both GameObject and OperationsControl and records its faction now,
        /// for the faction-change tests in CheckGoalCompletion.
        /// </summary>
        public void SetTarget(OperationsControl target)
        {
            this.singleTarget = target.gameObject;
            this.singleTargetOps = target;
            this.singleTargetStartingFaction = target.databaseShip.shipStock.getFaction().factionId;
        }

        public void SetTargetPosition(Vector3 position)
        {
            this.targetPosition = position;
        }

        public void SetTargetRadius(float radius)
        {
            this.targetPositionRadius = radius;
        }

        public void SetTargetRotation(Quaternion rotation)
        {
            this.targetRotation = rotation;
        }

        public void SetTargetRotationType(TargetRotationType trt)
        {
            this.targetRotationType = trt;
        }

        public void SetTargetFormationType(Formations.FormationType formationType, FormationShapes formationShape)
        {
            this.targetFormationType = formationType;
            this.targetFormationShape = formationShape;
        }

        /// <summary>
        /// Adds the ship and points its AI at this goal. When the targeted part is a surface dock
        /// point, the owning ship's surfaceDock is asked for clearance for it; UnassignShip cancels
        /// that same clearance.
        /// </summary>
        public void AssignShip(OperationsControl ops)
        {
            this.assignedShips.Add(ops);
            ops.aiControl.SetActiveGoal(this);
            if(this.targettedPart != null && this.targettedPart is SurfaceDockPoint)
            {
                this.targettedPart.getOps().surfaceDock.GetDockingClearance(ops, this.targettedPart);
            }
        }
        /// <summary>
        /// Reverses AssignShip (removes the ship, clears its active goal, cancels surface docking
        /// clearance), then performs the cleanup that the job type needs for a ship leaving partway
        /// through.
        /// </summary>
        public void UnassignShip(OperationsControl ops)
        {
            this.assignedShips.Remove(ops);
            ops.aiControl.ClearActiveGoal();
            if (this.targettedPart != null && this.targettedPart is SurfaceDockPoint)
            {
                this.targettedPart.getOps().surfaceDock.CancelDockingClearance(ops, this.targettedPart);
            }
            JobQueueItem newQueueItem;
            switch (activeJob.jobQueueItem.job)
            {
                // For surface jobs, a ship that is closer than 100 units and no longer waiting in
                // the dock queue is assumed to be at or on the dock, so it gets its own
                // UnDockSurface order for the same part. Example: at 60 units while in DockSurface
                // it is sent to undock; at 60 units but in DockSurfaceQueue it is not, since it
                // never docked.
                case Job.Capture:
                case Job.Mine:
                case Job.ResourceDropoff:
                    if (ops.aiControl.metrics.distanceToTarget < 100 && ops.aiControl.state.GetMoveAction()!=MoveActions.DockSurfaceQueue)
                    {
                        newQueueItem = new JobQueueItem(Job.UnDockSurface, null);
                        newQueueItem.setTargettedParts(new List<ITargettablePart>() { this.targettedPart });
                        newQueueItem.setUndeletable(false);
                        newQueueItem.setAvoidance(false);
                        
                        // The order goes to a team holding only this ship and is added to its
                        // queue rather than replacing it, with a 20-unit arrival radius and
                        // avoidance off.
                        newQueueItem.actionTeam = new ActionTeam(new List<OperationsControl>() { ops }, null);
                        newQueueItem.queueMethod = TacticalAI.Orders.QueueMethod.Add;
                        newQueueItem.targetPositionRadius = 20f;
                        TacticalAI.Orders.applyOrder(newQueueItem);
                    }
                    // Mining ships also switch off their drill airlock effects, which would
                    // otherwise stay on after leaving.
                    if (activeJob.jobQueueItem.job == Job.Mine)
                    {
                        
                        ops.surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).deactivateFX();
                    }
                    break;
                case Job.Dock:
                    // A leaving ship that leads its own squadron has that squadron's shape reset
                    // to Delta.
                    if (ops.formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                    {
                        ops.formationNode.getMyFormation(Formations.FormationType.Squadron).setShape(FormationShapes.Delta);
                    }
                    
                    if (this.singleTargetOps != null)
                    {
                        // Turns collision checks with the dock target back on.
                        ops.ignoreCollisionsWith(this.singleTargetOps, false);
                    }

                    break;
                case Job.Jump:
                    // Leaves the target's wormhole exit queue so the ship does not block ships
                    // behind it.
                    if (this.singleTargetOps != null)
                    {
                        this.singleTargetOps.wormholeTraffic.exitTraffic.removeFromQueue(ops);
                    }
                    break;
                case Job.Launch:
                case Job.JoinFormation:
                case Job.FormationShapeSet:
                case Job.UnDockSurface:
                    break;
            }
            
        }
        /// <summary>
        /// Iterates over a copy because UnassignShip removes each ship from assignedShips, which
        /// would skip entries if the live list were walked.
        /// </summary>
        public void UnassignAllShips()
        {
            List<OperationsControl> tempList = new List<OperationsControl>(this.assignedShips);
            for (int i=0;i<tempList.Count;i++)
            {
                this.UnassignShip(tempList[i]);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; a caller that changes it changes the goal's
        /// assignments without the side effects of AssignShip or UnassignShip.
        /// </summary>
        public List<OperationsControl> GetAssignedShips()
        {
            return this.assignedShips;
        }

        /// <summary>
        /// Two independent checks run: one on the job type and one on the move action, and either
        /// can mark the goal invalid. Prepare never marks it valid again, so a goal found invalid
        /// stays that way.
        /// </summary>
        public void Prepare()
        {

            // Attack and RepairHull need a live target ship; AttackPart and RepairPart need the
            // targeted part.
            switch (activeJob.jobQueueItem.job)
            {
                case Job.Attack:
                case Job.RepairHull:
                    if(!targetExists())
                    {
                        this.valid = false;
                    }
                    break;
                case Job.AttackPart:
                case Job.RepairPart:
                    if (!targetPartExists())
                    {
                        this.valid = false;
                    }
                    break;
            }
            // Every attack move action, Intercept and Guard need a live target ship; the remaining
            // move actions have no precondition here.
            switch (activeJob.jobQueueItem.aiMoveAction)
            {
                case MoveActions.AttackRun:
                case MoveActions.AttackHoming:
                case MoveActions.AttackRanged:
                case MoveActions.AttackOrbit:
                    if (!targetExists())
                    {
                        this.valid = false;
                    }
                    break;
                case MoveActions.Intercept:
                    if (!targetExists())
                    {
                        this.valid = false;
                    }
                    break;
                case MoveActions.Guard:
                    if (!targetExists())
                    {
                        this.valid = false;
                    }
                    break;
                case MoveActions.ToPosition:
                    break;
                case MoveActions.ToPositionBackwards:
                    break;
                case MoveActions.DockHangar:
                    break;
                case MoveActions.DockHangarQueue:
                    break;
                case MoveActions.JumpOut:
                    break;
                case MoveActions.JumpOutQueue:
                    break;
                case MoveActions.DockSurfaceQueue:
                    break;
                case MoveActions.DockSurface:
                    break;
                case MoveActions.DockedSurface:
                    break;
                case MoveActions.UnDockSurface:
                    break;
                case MoveActions.Formation:
                    break;
                case MoveActions.FormationShapeSet:
                    break;
                case MoveActions.Launch:
                    break;
                case MoveActions.Jump:
                    break;
                case MoveActions.AttackRunDecay:
                    break;
            }
        }

        /// <summary>
        /// A target marked for death counts as gone even if its object still exists, so goals end
        /// as soon as the hull is doomed.
        /// </summary>
        public bool targetExists()
        {
            return this.singleTargetOps != null && !this.singleTargetOps.hull.markedForDeath;
        }

        public bool targetPartExists()
        {
            // The second test also catches a reference whose Equals reports it equal to null, as a
            // destroyed UnityEngine object does, so a part destroyed in the scene counts as
            // missing.
            return this.targettedPart!=null && !this.targettedPart.Equals(null);
        }

        /// <summary>
        /// Only guard jobs react here. The guard team turns on the enemies that damaged the guarded
        /// ships, or, when none did, on whatever each guarding ship finds itself; each chosen
        /// target becomes an Attack order inserted ahead of the team's current orders.
        /// </summary>
        public void CheckGoalPreempt()
        {

            //Pre-empt the guard order if the friendly ship we are defending is attacked
            if(this.activeJob.jobQueueItem.job == Job.Guard)
            {
                OperationsControl newTarget = null;
                // Copied so the loop works over a fixed snapshot of the guarded ships.
                List<OperationsControl> targetOps = new List<OperationsControl>(this.activeJob.jobQueueItem.targetOps);

                // Keyed by the attacker's ShipStock; each value is the summed damage that attacker
                // dealt to the guarded ships where it was the top attacker.
                Dictionary<GameState.Stock.ShipStock, float> newTargetCandidates = new Dictionary<GameState.Stock.ShipStock, float>();
                List<Data.Faction> enemies = this.activeJob.jobQueueItem.actionTeam.GetEnemies();
                
                for(int i =0;i< targetOps.Count;i++)
                {
                    if(targetOps[i] != null)
                    {
                        if (targetOps[i].databaseShip.shipStock.damageLog.damageDealtBy.Count > 0)
                        {
                            // For one guarded ship, keeps only the single top attacker that is not
                            // destroyed, still has live ops, is not marked for death, and belongs
                            // to a faction the team treats as an enemy. Example: guarded A hit by
                            // X for 50 and Y for 80 gives Y with 80; guarded B hit by Y for 30
                            // then raises Y to 110, and X is never counted.
                            var tempHighestDamage = targetOps[i].databaseShip.shipStock.damageLog.damageDealtBy.Where(x => !x.Key.isDestroyed() && x.Key.ops != null && !x.Key.ops.hull.markedForDeath && enemies.Contains(x.Key.getFaction())).OrderByDescending(x => x.Value).FirstOrDefault();
                            // FirstOrDefault on an empty sequence yields a pair with a null Key,
                            // which this test skips.
                            if(tempHighestDamage.Key != null)
                            {
                                if (newTargetCandidates.ContainsKey(tempHighestDamage.Key))
                                {
                                    newTargetCandidates[tempHighestDamage.Key] += tempHighestDamage.Value;
                                }
                                else
                                {
                                    newTargetCandidates.Add(tempHighestDamage.Key, tempHighestDamage.Value);
                                }
                                
                            }
                        }
                    }
                }



                // Maps each target to the guarding ships that will attack it.
                Dictionary<OperationsControl, List<OperationsControl>> retaliation = new Dictionary<OperationsControl, List<OperationsControl>>();
                if (newTargetCandidates.Count > 0)
                {

                    // With one attacker, every assigned ship whose canTarget list includes that
                    // attacker's flight mode is sent after it; ships that cannot target it keep
                    // their current orders.
                    if (newTargetCandidates.Count == 1)
                    {
                        newTarget = newTargetCandidates.First().Key.ops;
                        for (int j = 0; j < this.assignedShips.Count; j++)
                        {
                            if (assignedShips[j].databaseShip.shipData.canTarget.Contains(newTarget.databaseShip.shipData.flightMode))
                            {
                                retaliation.TryAdd(newTarget, new List<OperationsControl>());
                                retaliation[newTarget].Add(this.assignedShips[j]);

                            }
                        }
                    }
                    else
                    {
                        // Candidates are sorted by summed damage, highest first, and each ship is
                        // added to every candidate it can target, so one ship can appear in
                        // several retaliation lists and receive several attack orders.
                        var sortedTargetCandidatesList = newTargetCandidates.OrderByDescending(x => x.Value).ToList().Select(x => x.Key).ToList();
                        for (int j = 0; j < sortedTargetCandidatesList.Count; j++)
                        {
                            for (int k = 0; k < this.assignedShips.Count; k++)
                            {
                                if (assignedShips[k].databaseShip.shipData.canTarget.Contains(sortedTargetCandidatesList[j].ops.databaseShip.shipData.flightMode))
                                {
                                    retaliation.TryAdd(sortedTargetCandidatesList[j].ops, new List<OperationsControl>());
                                    retaliation[sortedTargetCandidatesList[j].ops].Add(this.assignedShips[k]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no damaging enemy, each ship searches within its maximum weapons range
                    // using findTarget, with the guarded singleTarget passed in, and attacks what
                    // it finds.
                    for (int i = 0; i < this.assignedShips.Count; i++)
                    {
                        newTarget = this.assignedShips[i].aiControl.findTarget(this.assignedShips[i].databaseShip.shipData.canTarget, null, true, this.assignedShips[i].getMaxWeaponsRange(), this.singleTarget);

                        if (newTarget != null)
                        {

                            retaliation.TryAdd(newTarget, new List<OperationsControl>());
                            retaliation[newTarget].Add(this.assignedShips[i]);




                            // Ships that do not accept new orders also send their launched
                            // fighters. Hull-suitable fighters attack the target ship;
                            // turret-suitable fighters attack its turrets, or the ship itself when
                            // it has none. The ship still stays in the retaliation map.
                            if (!this.assignedShips[i].databaseShip.shipStock.allowNewOrders)
                            {
                                this.tempSuitableFighters = this.assignedShips[i].hangar.getAllFightersFromSquadronLeaders(this.assignedShips[i].hangar.getSuitableLaunchedFighters(AIControl.FighterSuitability.Hull));

                                TacticalAI.Orders.giveOrders(this.tempSuitableFighters, new List<GameObject>() { newTarget.gameObject }, Job.Attack, TacticalAI.Orders.QueueMethod.New, false, true);
                                this.tempSuitableFighters = this.assignedShips[i].hangar.getAllFightersFromSquadronLeaders(this.assignedShips[i].hangar.getSuitableLaunchedFighters(AIControl.FighterSuitability.Turret));
                                if (this.tempSuitableFighters.Count > 0)
                                {
                                    if (newTarget.assembler.getTurrets().Count > 0)
                                    {
                                        TacticalAI.Orders.givePartOrders(this.tempSuitableFighters, newTarget.assembler.getTurrets(), Job.AttackPart, TacticalAI.Orders.QueueMethod.New, false, true);
                                    }
                                    else
                                    {
                                        TacticalAI.Orders.giveOrders(this.tempSuitableFighters, new List<GameObject>() { newTarget.gameObject }, Job.Attack, TacticalAI.Orders.QueueMethod.New, false, true);
                                    }
                                }

                            }

                        }
                    }
                }

                if (retaliation.Count>0)
                {
                    foreach( var kvp in retaliation)
                    {
                        
                        // Each target yields one Attack order for its team, inserted rather than
                        // appended so it runs before the guard order, and flagged as a mission
                        // order.
                        JobQueueItem retaliationOrder = new JobQueueItem(Job.Attack, new ActionTeam(kvp.Value, null));
                        retaliationOrder.queueMethod = TacticalAI.Orders.QueueMethod.Insert;
                        retaliationOrder.setTargets(new List<GameObject>() { kvp.Key.gameObject });
                        retaliationOrder.isMissionOrder = true;
                        TacticalAI.Orders.applyOrder(retaliationOrder);
                    }
                }

            }
            
        }

        /// <summary>
        /// Returns true when the goal is finished. Most job types only raise end; in the per-ship
        /// loops any single ship meeting a condition ends the goal for all ships. Unlisted job
        /// types never finish here unless forced.
        /// </summary>
        public bool CheckGoalCompletion()
        {
            bool end = false;
            if (forceCompletion)
            {
                return true;
            }
            // A goal without a job counts as finished, so a caller can discard it.
            if(activeJob == null)
            {
                Debug.Log("Was null");
                end = true;
            }
            else
            {
                switch (activeJob.jobQueueItem.job)
                {
                    // Attack ends when the target is gone, the team is out of ammo, or the
                    // target's faction differs from the one recorded by SetTarget.
                    case Job.Attack:
                        if (!targetExists() || activeJob.jobQueueItem.actionTeam.AmmoExhausted() || this.singleTargetStartingFaction != this.singleTargetOps.databaseShip.shipStock.getFaction().factionId)
                        {
                            end = true;
                        }
                        break;
                    case Job.Dock:
                    case Job.Intercept:
                        if (!targetExists())
                        {
                            end = true;
                        }
                        break;
                    // The same as Attack, with the loss of the targeted part added.
                    case Job.AttackPart:
                        if (!targetExists() || !targetPartExists() || activeJob.jobQueueItem.actionTeam.AmmoExhausted() || this.singleTargetStartingFaction != this.singleTargetOps.databaseShip.shipStock.getFaction().factionId)
                        {
                            end = true;
                        }

                        break;
                    // Once target and part exist, this case returns directly, so the
                    // formation-await test at the end does not apply. Example with radius 20:
                    // ships at 15 and 25 give false; at 15 and 18 give true. With no assigned
                    // ships it returns true.
                    case Job.UnDockSurface:
                        if (!targetExists() || !targetPartExists())
                        {
                            end = true;
                        }
                        else
                        {
                            //Check that all ships are within the target radius of the last UnDock order before moving on, this will ensure the unqueued order actually gets carried out
                            for(int i=0;i< this.assignedShips.Count;i++)
                            {
                                if (this.assignedShips[i].aiControl.metrics.distanceToTarget > this.targetPositionRadius)
                                {
                                    return false;
                                }
                            }
                            return true;
                            
                        }
                        break;
                    // Both conditions must hold: every ship is within targetPositionRadius, and
                    // the target is gone, out of ammo, or changed faction. Example: all ships
                    // arrived while the target is alive, same faction and ammo remains gives
                    // false; arrival after the target dies gives true. The end = true above is
                    // always overwritten.
                    case Job.MoveToPosition:
                    case Job.MoveToPositionBackwards:
                        end = true;
                        bool movesComplete = true;
                        bool preempt = false;
                        for (int i = 0; i < this.assignedShips.Count; i++)
                        {
                            if (this.assignedShips[i].aiControl.metrics.distanceToTarget > this.targetPositionRadius)
                            {
                                movesComplete = false;
                                
                            }
                        }

                        if(!targetExists() || activeJob.jobQueueItem.actionTeam.AmmoExhausted() || this.singleTargetStartingFaction != this.singleTargetOps.databaseShip.shipStock.getFaction().factionId)
                        {
                            preempt = true;
                        }

                        

                        end = movesComplete && preempt;
                        break;
                    // Done when every ship's assigned formation of targetFormationType is owned by
                    // the target ship; with no assigned ships it stays true.
                    case Job.JoinFormation:
                        end = true;
                        for(int i = 0; i < this.assignedShips.Count; i++)
                        {
                            if (this.assignedShips[i].formationNode.getAssignedFormation(this.targetFormationType).GetOwner() != this.singleTargetOps)
                            {
                                end = false;
                            }
                        }
                        break;
                    // Done when every ship's formation of targetFormationType already has
                    // targetFormationShape.
                    case Job.FormationShapeSet:
                        end = true;
                        for (int i = 0; i < this.assignedShips.Count; i++)
                        {
                            if (this.assignedShips[i].formationNode.getAssignedFormation(this.targetFormationType).getShape()!=this.targetFormationShape)
                            {
                                end = false;
                            }
                        }
                        break;
                    // Ends when the target is gone or its hull is fully repaired.
                    case Job.RepairHull:
                        if(!targetExists())
                        {
                            end = true;
                        }
                        else
                        {
                            if (this.singleTargetOps.databaseShip.shipStock.isHullRepaired())
                            {
                                end = true;
                            }
                            
                        }
                        break;
                    case Job.RepairPart:
                        if (!targetExists() || !targetPartExists())
                        {
                            end = true;
                        }
                        else
                        {
                            // The targeted part is cast to IHasHull, so a RepairPart goal expects
                            // a part that has a hull.
                            if (((IHasHull)this.targettedPart).getHullObject().stockHull.isHullRepaired())
                            {
                                end = true;
                            }

                        }
                        break;
                    // Per ship: the goal ends when the target vanishes, when the target's faction
                    // already matches the ship's (captured), when the target has zero marine
                    // tickets, or when the target has no pad airlock. The last three also fire
                    // DockingCompleted for that ship and the target.
                    case Job.Capture:
                        for (int i = 0; i < this.assignedShips.Count; i++)
                        {
                            // A lost target ends the goal even for a ship still waiting in the
                            // dock queue.
                            if (!targetExists() && this.assignedShips[i].aiControl.state.GetMoveAction()==MoveActions.DockSurfaceQueue)
                            {
                                Debug.Log("Capture target lost while queuing");
                                end = true;
                            }
                            else
                            {
                                if (!targetExists() || !targetPartExists())
                                {
                                    if (this.assignedShips[i].aiControl.state.GetMoveAction() != MoveActions.DockSurfaceQueue)
                                    {
                                        Debug.Log("Capture target lost");
                                        end = true;
                                        // Skips the faction and marine checks for this ship, which
                                        // read the target ship.
                                        continue;
                                    }
                                }
                                if (this.singleTargetOps.databaseShip.shipStock.getFaction() == this.assignedShips[i].iff.faction)
                                {
                                    Debug.Log("Capture completed");
                                    this.assignedShips[i].aiControl.events.FireDockingCompleted(this.assignedShips[i], new List<OperationsControl>() { this.singleTargetOps });

                                    end = true;
                                }
                                else 
                                {
                                    // With no marine tickets left, the capture cannot proceed, so
                                    // docking is reported complete without a capture.
                                    if (this.singleTargetOps.marines.tickets == 0)
                                    {
                                        Debug.Log("Non-capture docking completed");
                                        this.assignedShips[i].aiControl.events.FireDockingCompleted(this.assignedShips[i], new List<OperationsControl>() { this.singleTargetOps });
                                        end = true;
                                    }
                                    else if(this.singleTargetOps.surfaceDock.getAirlock(SurfaceDockPoint.PointType.Pad) == null)
                                    {
                                        Debug.Log("No landing pads");
                                        this.assignedShips[i].aiControl.events.FireDockingCompleted(this.assignedShips[i], new List<OperationsControl>() { this.singleTargetOps });
                                        end = true;
                                    }
                                }
                            }
                                
                            


                        }
                        break;
                    // Mirrors Capture, but losing the target also switches off the ship's drill
                    // effects, and success is decided by mining.MustEndMining for the target.
                    case Job.Mine:
                        for (int i = 0; i < this.assignedShips.Count; i++)
                        {
                            if (!targetExists() && this.assignedShips[i].aiControl.state.GetMoveAction() == MoveActions.DockSurfaceQueue)
                            {
                                // These messages are logged only for ships whose AI has
                                // outputStateInfo on.
                                if (this.assignedShips[i].aiControl.outputStateInfo)
                                {
                                    Debug.Log("Mine target lost while queuing");
                                }
                                this.assignedShips[i].surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).deactivateFX();
                                end = true;
                            }
                            else
                            {
                                if (!targetExists() || !targetPartExists())
                                {
                                    if (this.assignedShips[i].aiControl.state.GetMoveAction() != MoveActions.DockSurfaceQueue)
                                    {
                                        if (this.assignedShips[i].aiControl.outputStateInfo)
                                        {
                                            Debug.Log("Mine target lost");
                                        }
                                        this.assignedShips[i].surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).deactivateFX();
                                        end = true;
                                        continue;
                                    }
                                }
                                if (this.assignedShips[i].mining.MustEndMining(this.singleTargetOps))
                                {
                                    Debug.Log("Mining completed");
                                    end = true;
                                    
                                }
                            }
                        }
                        break;
                    // Mirrors Mine without the drill effects; success is decided by
                    // mining.endDropoff.
                    case Job.ResourceDropoff:
                        for (int i = 0; i < this.assignedShips.Count; i++)
                        {
                            if (!targetExists() && this.assignedShips[i].aiControl.state.GetMoveAction() == MoveActions.DockSurfaceQueue)
                            {
                                if (this.assignedShips[i].aiControl.outputStateInfo)
                                {
                                    Debug.Log("Dropoff target lost while queuing");
                                }
                                end = true;
                            }
                            else
                            {
                                if (!targetExists() || !targetPartExists())
                                {
                                    if (this.assignedShips[i].aiControl.state.GetMoveAction() != MoveActions.DockSurfaceQueue)
                                    {
                                        if (this.assignedShips[i].aiControl.outputStateInfo)
                                        {
                                            Debug.Log("Dropoff target lost");
                                        }

                                        end = true;
                                        continue;
                                    }
                                }
                                if (this.assignedShips[i].mining.endDropoff())
                                {
                                    if (this.assignedShips[i].aiControl.outputStateInfo)
                                    {
                                        Debug.Log("Dropoff completed");
                                    }
                                    end = true;

                                }
                            }
                        }
                        break;
                    // A guard goal ends only when the guarded target is gone; attacks on it are
                    // handled by CheckGoalPreempt instead.
                    case Job.Guard:
                        if (!targetExists())
                        {
                            end = true;
                        }
                        break;
                }
            }
            
            // While the job is waiting on its formation, completion is held back even if end was
            // set; the forced and UnDockSurface returns above skip this test.
            if (activeJob != null && activeJob.jobQueueItem.FormationAwaitActive())
            {
                return false;
            }
            return end;

            
        }

        /// <summary>
        /// Ships and the targeted part are stored by refName and part id rather than by reference,
        /// and the target and part are written only when set. activeJob is not part of the saved
        /// data.
        /// </summary>
        public Data.GameState.StateData.TacticalStateData.GoalStateData exportStateData()
        {
            Data.GameState.StateData.TacticalStateData.GoalStateData gsd = new Data.GameState.StateData.TacticalStateData.GoalStateData();
            if(this.singleTargetOps != null)
            {
                gsd.singleTargetOps = this.singleTargetOps.databaseShip.shipStock.refName;
            }

            if(this.targettedPart != null)
            {
                gsd.targettedPart = this.targettedPart.getId();
            }
            gsd.refName = this.refName;

            gsd.targetPosition = this.targetPosition;
            gsd.targetRotation = this.targetRotation;
            gsd.targetPositionRadius = this.targetPositionRadius;

            gsd.targetFormationType = this.targetFormationType;
            gsd.targetFormationShape = this.targetFormationShape;
            gsd.targetRotationType = this.targetRotationType;

            gsd.assignedShips = new List<string>();
            for(int i=0;i< this.assignedShips.Count;i++)
            {
                gsd.assignedShips.Add(this.assignedShips[i].databaseShip.shipStock.refName);
            }

            gsd.valid = this.valid;

            gsd.forceCompletion = this.forceCompletion;
            gsd.singleTargetStartingFaction = this.singleTargetStartingFaction;

            return gsd;
        }

        /// <summary>
        /// Restores fields from saved data. The targeted part is only looked up on the restored
        /// target ship, so it stays unset when the target cannot be found; ships whose refName no
        /// longer resolves are dropped without notice.
        /// </summary>
        public void importStateData(Data.GameState.StateData.TacticalStateData.GoalStateData gsd)
        {
            GameState.Stock.ShipStock ss;
            if(gsd.singleTargetOps !="")
            {
                ss = GameState.Stock.ShipStock.findByRefName(gsd.singleTargetOps);
                if (ss != null)
                {
                    this.singleTargetOps = ss.ops;
                    this.singleTarget = ss.ops.gameObject;
                    if (gsd.targettedPart != "")
                    {
                        ITargettablePart tp = this.singleTargetOps.assembler.getTargettablePart(gsd.targettedPart);
                        if (tp != null)
                        {
                            this.targettedPart = tp;
                        }

                    }
                }
            }
            

            this.refName = gsd.refName;

            this.targetPosition = gsd.targetPosition ;
            this.targetRotation = gsd.targetRotation;
            this.targetPositionRadius = gsd.targetPositionRadius;

            this.targetFormationType = gsd.targetFormationType;
            this.targetFormationShape = gsd.targetFormationShape;
            this.targetRotationType = gsd.targetRotationType;

            // Fills the list directly rather than through AssignShip, so ships' active goals and
            // any docking clearance are not re-requested here.
            this.assignedShips = new List<OperationsControl>();
            for (int i = 0; i < gsd.assignedShips.Count; i++)
            {
                ss = GameState.Stock.ShipStock.findByRefName(gsd.assignedShips[i]);
                if (ss != null)
                {
                    this.assignedShips.Add(ss.ops);
                }
            }

            this.valid = gsd.valid;

            this.forceCompletion = gsd.forceCompletion;
            this.singleTargetStartingFaction = gsd.singleTargetStartingFaction;
        }
    }

}
