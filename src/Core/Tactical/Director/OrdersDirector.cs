/*
 * Keeps the tactical job queue and the list of live ships, and drives ship AI from them each
 * frame. Supervisor events feed it: new orders enter the queue by their queue method, new ships
 * are registered, and ships that leave or are destroyed are pulled from action teams, targets,
 * flow boxes and formation ownership. Update then runs a fixed sequence: goal upkeep and follow-up
 * orders, dequeuing of empty or finished jobs, activation and goal assignment in queue order,
 * leader-first AI setup, formation recalculation, path building, target search for idle squadrons,
 * and per-ship path and move upkeep. Export and import save and rebuild the queue and relink jobs
 * and goals by reference name. Dispose must be called to detach the handlers attached in the
 * constructor.
 */
using System.Collections.Generic;

using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship.AI.Pathing;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.Core.GameState;

using UnityEngine;
using JALNERO.Core.Events.Args;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;

namespace JALNERO.Core.Tactical.Director
{
    /// <summary>
    /// Implements IGameState so the job queue can be saved and restored; the ship list itself is
    /// not part of the exported data.
    /// </summary>
    public class OrdersDirector : IGameState<OrdersDirectorStateData>
    {
        /// <summary>
        /// Ordered job queue; Update visits index 0 first when activating jobs and assigning goals,
        /// which is why Insert orders are placed there.
        /// </summary>
        private List<JobQueueItem> queuedJobs = new List<JobQueueItem>();
        /// <summary>
        /// Ships that Update drives; filled by NewShip (demo items excluded) and emptied by
        /// ShipLeave and ShipDestroyed.
        /// </summary>
        private List<OperationsControl> ships = new List<OperationsControl>();
        /// <summary>
        /// Work lists reused by Update. shipWithFreshGoal, aiWithFreshGoalOrdered and jobsToDequeue
        /// are cleared at the step that fills them, while newlyAssignedShips is replaced by each
        /// AssignGoalsToIdleShips result.
        /// </summary>
        private List<OperationsControl> shipWithFreshGoal = new List<OperationsControl>();
        private List<OperationsControl> newlyAssignedShips = new List<OperationsControl>();
        private List<AIControl> aiWithFreshGoalOrdered = new List<AIControl>();
        private List<JobQueueItem> jobsToDequeue = new List<JobQueueItem>();

        /// <summary>
        /// Subscribes to supervisor events for the director's lifetime; Dispose removes each of
        /// these subscriptions.
        /// </summary>
        public OrdersDirector()
        {
            Service<SupervisorService>.GetInstance().events.NewShip += new System.EventHandler<GameEventArgsOps> (ShipAddEventHandler);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += new System.EventHandler<GameEventArgsOps>(ShipDestroyedEventHandler);
            Service<SupervisorService>.GetInstance().events.ShipLeave += ShipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.NewOrder += NewOrderHandler;
        }

        public void Dispose()
        {
            // A fresh delegate still unsubscribes, because delegates compare equal by target and
            // method and so match the ones added in the constructor.
            Service<SupervisorService>.GetInstance().events.NewShip -= new System.EventHandler<GameEventArgsOps> (ShipAddEventHandler);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= new System.EventHandler<GameEventArgsOps>(ShipDestroyedEventHandler);
            Service<SupervisorService>.GetInstance().events.ShipLeave -= ShipLeaveEventHandler;
            Service<SupervisorService>.GetInstance().events.NewOrder -= NewOrderHandler;
        }

        void NewOrderHandler(object sender, GameEventArgsJobQueueItem e)
        {
            // Sanitised before the queue method or the team is read.
            e.jobQueueItem.Sanitise ();

            if (e.jobQueueItem.queueMethod == Orders.QueueMethod.New)
            {
                // New: the members are first removed from the action team of every deletable job
                // (undeletable jobs keep them), then the job goes to the back of the queue.
                RemoveShipFromAllActionTeams(e.jobQueueItem.actionTeam.members, ShipRemoveReason.NewOrder);

                queuedJobs.Add(e.jobQueueItem);
            }
            else if (e.jobQueueItem.queueMethod == Orders.QueueMethod.Insert)
            {
                // Insert: the members keep their places in other teams but lose their goals there,
                // and the job goes to the front so Update serves it before every other job.
                UnassignShipFromAllGoals (e.jobQueueItem.actionTeam.members, ShipRemoveReason.NewOrder);

				queuedJobs.Insert (0, e.jobQueueItem);
            }
            else
            {
                // default append (end of queue)
                queuedJobs.Add (e.jobQueueItem);
            }
        }

        void RemoveShipFromEnteredFlowBoxes(OperationsControl destroyedShip)
        {
            // Matching flow boxes are collected first and removed afterwards, so no list is
            // changed while it is being indexed; the list is cleared for each ship.
            List<FlowBox> flowboxesToRemove = new List<FlowBox>();

            for (int i=0; i<ships.Count; i++)
            {
                flowboxesToRemove.Clear();

                for (int j=0; j<ships[i].aiControl.pather.enteredFlowBoxes.Count; j++)
                {
                    if (ships[i].aiControl.pather.enteredFlowBoxes[j].ops == destroyedShip)
                    {
                        flowboxesToRemove.Add(ships[i].aiControl.pather.enteredFlowBoxes[j]);
                    }
                }

                for (int j=0; j<flowboxesToRemove.Count; j++)
                {
                    ships[i].aiControl.pather.enteredFlowBoxes.Remove(flowboxesToRemove[j]);
                }
            }
        }

        public enum ShipRemoveReason { NewOrder, Gone };
        /// <summary>
        /// Walks a copy of the queue so the loop is not disturbed if queuedJobs changes during the
        /// goal calls. A job is touched when the reason is Gone, or when the reason is NewOrder and
        /// the job is deletable. Returns the requested ships that are members of undeletable jobs,
        /// without duplicates, so it can only fill for NewOrder.
        /// </summary>
        List<OperationsControl> RemoveShipFromAllActionTeams(List<OperationsControl> shipsToRemove, ShipRemoveReason reason)
        {
            List<OperationsControl> destroyingShips = new List<OperationsControl>();

            // newOrder is shared by all jobs and reordered per job: a removed ship that leads the
            // current job is moved to the end. Example: removing [A,B,C] from a job led by A gives
            // [B,C,A], so B and C lose their goals and leave the team before A is handled through
            // ReplaceAsLeader.
            List<OperationsControl> newOrder = new List<OperationsControl>(shipsToRemove);
            List<JobQueueItem> _queuedJobs = new List<JobQueueItem>(queuedJobs);
            for (int z=0; z<_queuedJobs.Count; z++)
            {
				if ((reason == ShipRemoveReason.NewOrder && !_queuedJobs [z].undeletable)
				    || reason == ShipRemoveReason.Gone)
                {
					for (int j = 0; j < shipsToRemove.Count; j++)
					{
						if (_queuedJobs [z].actionTeam.getLeader() == shipsToRemove [j])
						{
							newOrder.Remove (shipsToRemove [j]);
							newOrder.Add (shipsToRemove [j]);

						}
					}

					for (int j=0; j<newOrder.Count; j++)
					{
						if (_queuedJobs [z].actionTeam.members.Contains (newOrder [j]))
						{
							// Only active jobs go through the activeJob calls; inactive jobs just
							// lose the member below.
							if (_queuedJobs [z].IsActive ())
							{
								// the first ship that is removed from a job that is the leader, must be made as the leader of the new action team
								// we know this shoud be the ship that's still got the goal so far.
								// It would be probably more logical to do it by whether or not the ship has a goal, but at this point in the execution.
								// the goal may have already been removed
								if (_queuedJobs[z].actionTeam.getLeader() == newOrder[j])
								{
									_queuedJobs[z].activeJob.ReplaceAsLeader(newOrder[j], reason);
								}

                                _queuedJobs[z].activeJob.UnassignShipFromGoals(newOrder [j]);
							}

                            // Membership is dropped whether or not the job is active, so a job
                            // left with no members is dequeued by the next Update.
                            _queuedJobs [z].actionTeam.members.Remove (newOrder [j]);
						}
					}
				}
				else
				{
                    // Undeletable job under NewOrder: its members stay, and any requested ship
                    // among them is recorded for the return value.
                    for (int j=0; j<_queuedJobs[z].actionTeam.members.Count; j++)
                    {
                        if (shipsToRemove.Contains(_queuedJobs[z].actionTeam.members[j]) &&
                            !destroyingShips.Contains(_queuedJobs[z].actionTeam.members[j]))
                        {
                            destroyingShips.Add(_queuedJobs[z].actionTeam.members[j]);
                        }
                    }
                }
            }

            return destroyingShips;
        }

        /// <summary>
        /// Uses the same walk and leader-last ordering as RemoveShipFromAllActionTeams, but ships
        /// stay in every member list and only lose their goals and, when leading, go through
        /// ReplaceAsLeader; nothing is returned.
        /// </summary>
        void UnassignShipFromAllGoals(List<OperationsControl> shipsToRemove, ShipRemoveReason reason)
        {
            List<OperationsControl> newOrder = new List<OperationsControl>(shipsToRemove);
            List<JobQueueItem> _queuedJobs = new List<JobQueueItem>(queuedJobs);
            for (int z=0; z<_queuedJobs.Count; z++)
            {
                if ((reason == ShipRemoveReason.NewOrder && !_queuedJobs[z].undeletable) 
                    || reason == ShipRemoveReason.Gone)
                {
                    for (int j=0; j<shipsToRemove.Count; j++)
                    {
                        if (_queuedJobs[z].actionTeam.getLeader() == shipsToRemove[j])
                        {
                            newOrder.Remove(shipsToRemove[j]);
                            newOrder.Add(shipsToRemove[j]);
                        }
                    }

                    for (int j=0; j<newOrder.Count; j++)
                    {
                        if (_queuedJobs[z].actionTeam.members.Contains(newOrder[j]))
                        {
                            if (_queuedJobs[z].IsActive())
                            {
                                // the first ship that is removed from a job that is the leader, must be made as the leader of the new action team
                                // we know this shoud be the ship that's still got the goal so far.
                                // It would be probably more logical to do it by whether or not the ship has a goal, but at this point in the execution.
                                // the goal may have already been removed
                                if (_queuedJobs[z].actionTeam.getLeader() == newOrder[j])
                                {
                                    _queuedJobs[z].activeJob.ReplaceAsLeader(newOrder[j], reason);
                                }

                                _queuedJobs[z].activeJob.UnassignShipFromGoals(newOrder[j]);
                            }
                        }
                    }
                }
            }
        }

        void RemoveShipTargetFromAllInactiveJobs(List<OperationsControl> shipsToRemove)
        {
            // Only inactive jobs are edited here. The ship is dropped from targetOps, and any
            // targetted part whose getOps() is that ship is collected and then removed.
            // removingParts is cleared for each ship.
            List<ITargettablePart> removingParts = new List<ITargettablePart>();
            for (int j=0; j<queuedJobs.Count; j++)
            {
                if (!queuedJobs[j].IsActive())
                {
                    for (int i=0; i<shipsToRemove.Count; i++)
                    {
                        if (queuedJobs[j].targetOps.Contains(shipsToRemove[i]))
                        {
                            queuedJobs[j].RemoveTarget(shipsToRemove[i]);
                        }

                        removingParts.Clear();
                        for (int k = 0; k < queuedJobs[j].targettedParts.Count; k++)
                        {
                            if (queuedJobs[j].targettedParts[k].getOps() == shipsToRemove[i])
                            {
                                removingParts.Add(queuedJobs[j].targettedParts[k]);
                            }
                        }

                        for (int k=0; k<removingParts.Count; k++)
                        {
                            queuedJobs[j].targettedParts.Remove(removingParts[k]);
                        }
                    }
                }
            }
        }

        void ShipLeaveEventHandler(object sender, GameEventArgsOps e)
        {
            // Removed first, so later Update passes stop driving the ship.
            ships.Remove (e.source);            

            // Read before the team removal below, which unassigns the ship from the goals of
            // active jobs, so the squadron can be handed this goal.
            Goal oldGoal = e.source.aiControl.GetActiveGoal();

            RemoveShipFromAllActionTeams(new List<OperationsControl>() { e.source }, ShipRemoveReason.Gone);
            RemoveShipTargetFromAllInactiveJobs(new List<OperationsControl>() { e.source });

            RemoveShipFromEnteredFlowBoxes(e.source);

            // A ship that owns its squadron passes ownership on along with its old goal; its own
            // Formation is passed on with no goal.
            if (e.source.formationNode.isAssignedToOwn(FormationType.Squadron))
            {
                e.source.formationNode.getMyFormation(FormationType.Squadron).ReplaceOwner(oldGoal);
            }

            if (e.source.formationNode.isAssignedToOwn(FormationType.Formation))
            {
                e.source.formationNode.getMyFormation(FormationType.Formation).ReplaceOwner(null);
            }
        }

        void ShipDestroyedEventHandler(object sender, GameEventArgsOps e)
        {
            // Same cleanup sequence as ShipLeaveEventHandler, with the goal captured before the
            // team removal.
            ships.Remove (e.source);            

            Goal oldGoal = e.source.aiControl.GetActiveGoal();

            RemoveShipFromAllActionTeams(new List<OperationsControl>() { e.source }, ShipRemoveReason.Gone);
            RemoveShipTargetFromAllInactiveJobs(new List<OperationsControl>() { e.source });

            RemoveShipFromEnteredFlowBoxes(e.source);

            // Unlike ShipLeave, a destroyed ship that does not own these formations is assigned
            // back to its own Squadron and Formation.
            if (e.source.formationNode.isAssignedToOwn(FormationType.Squadron))
            {
                e.source.formationNode.getMyFormation(FormationType.Squadron).ReplaceOwner(oldGoal);
            }
            else
            {
                e.source.formationNode.assignToOwn(FormationType.Squadron);
            }

            if (e.source.formationNode.isAssignedToOwn(FormationType.Formation))
            {
                e.source.formationNode.getMyFormation(FormationType.Formation).ReplaceOwner(null);
            }
            else
            {
                e.source.formationNode.assignToOwn(FormationType.Formation);
            }
        }

        void ShipAddEventHandler(object sender, GameEventArgsOps e)
        {
            // Duplicates and demo items are ignored, so raising NewShip again for a tracked ship
            // has no effect.
            if (!ships.Contains (e.source) && !e.source.isDemoItem ()) 
            {
                ships.Add (e.source);
            }
        }

		public void DequeueJob(JobQueueItem job)
		{
			// Disposes the job, then removes it from the queue; removing it inside an indexed walk
			// of queuedJobs would shift later items, which is why Update collects jobs first.
			job.Dispose ();
			queuedJobs.Remove (job);
		}

        /// <summary>
        /// Steps run in a fixed order within one call, and later steps read what earlier ones set.
        /// For example, formations marked dirty during AI setup are recalculated before new paths
        /// are built, and forceNextPathUpdate set in the metrics pass is used by the per-ship pass.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < queuedJobs.Count; i++)
            {
                // job crafting (to leave trackers (normal operation) to update status (but not issue commands))
                if (queuedJobs[i].IsActive())
                {
                    // Members are copied before GoalUpdates, so the follow-up loop below stays
                    // stable if the team's member list changes during these calls.
                    List<OperationsControl> actionTeam = new List<OperationsControl>(queuedJobs[i].activeJob.jobQueueItem.actionTeam.members);

                    queuedJobs[i].activeJob.GoalUpdates();
                    
                    // this is the automatic following order.
                    if (queuedJobs[i].activeJob.CheckGoalCompletion() && queuedJobs[i].activeJob.goals.Count == 0)
                    {
                        // A job whose goals are complete and whose goal list is empty sends each
                        // member its AutomaticFollowUpOrder and marks that member's Formation
                        // dirty, so positions are redone later in this call.
                        for (int j=0; j<actionTeam.Count; j++)
                        {
                            actionTeam[j].aiControl.AutomaticFollowUpOrder(queuedJobs[i].job);
							actionTeam [j].formationNode.getAssignedFormation (FormationType.Formation).SetAsDirty (true);
                        }
                    }
                }
            }

            // tidy up done jobs or jobs with no team members
            jobsToDequeue.Clear();
            // Jobs with no members, or jobs that are active and complete, are collected and then
            // dequeued in a second loop; removing them inside this loop would shift indices and
            // skip the next job.
            for (int i = 0; i < queuedJobs.Count; i++)
            {
                if (queuedJobs[i].actionTeam.members.Count == 0)
                {
                    jobsToDequeue.Add(queuedJobs[i]);
                }
                else if (queuedJobs[i].IsActive() && queuedJobs[i].IsComplete())
                {
                    jobsToDequeue.Add(queuedJobs[i]);
                }
            }
            for (int i = 0; i < jobsToDequeue.Count; i++)
            {
                DequeueJob(jobsToDequeue[i]);
            }

            // Jobs are visited front to back, so earlier jobs run activation and
            // AssignGoalsToIdleShips before later ones.
            shipWithFreshGoal.Clear();
            // assign ships to jobs by T.O.S job queue
            for (int i=0; i<queuedJobs.Count; i++)
            {
                // activate the job
                if (!queuedJobs[i].IsActive() && queuedJobs[i].ActionTeamReadyForOrder())
                {
                    // A job activates only once its action team is ready, and in the same pass it
                    // gets maintenance and goal assignment.
                    queuedJobs[i].Activate();
                }

                // assign any freshly activated jobs
                if (queuedJobs[i].IsActive())
                {
                    queuedJobs[i].activeJob.ActionTeamMaintenance(false);

                    // and assigns goals
                    newlyAssignedShips = queuedJobs[i].activeJob.AssignGoalsToIdleShips();

                    // Ships given goals this frame are gathered across all jobs, and GoalsAssigned
                    // fires once for each job that assigned any.
                    if (newlyAssignedShips.Count > 0)
                    {
                        shipWithFreshGoal.AddRange(newlyAssignedShips);
                        Service<SupervisorService>.GetInstance().events.FireGoalsAssigned(queuedJobs[i]);
                    }
                }
            }

            // Leaders are queued before every other fresh ship. Example: fresh ships [B, A] where
            // A leads B's team give the order [A, B], so A's setup runs first.
            aiWithFreshGoalOrdered.Clear();
            
            // put the leader first in the AI order
            for (int i = 0; i < shipWithFreshGoal.Count; i++)
            {
                if (shipWithFreshGoal[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.getLeader() == shipWithFreshGoal[i])
                {
                    aiWithFreshGoalOrdered.Add(shipWithFreshGoal[i].aiControl);
                }
            }

            for (int i = 0; i < shipWithFreshGoal.Count; i++)
            {
                if (shipWithFreshGoal[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.getLeader() != shipWithFreshGoal[i])
                {
                    aiWithFreshGoalOrdered.Add(shipWithFreshGoal[i].aiControl);
                }
            }

            // Only ships still holding a goal are set up; setup marks their Formation dirty for
            // the recalculation step that follows.
            for (int i = 0; i < aiWithFreshGoalOrdered.Count; i++)
            {
                AIControl e = aiWithFreshGoalOrdered[i];

                if (e.HasActiveGoal())
                {
                    e.SetupFromGoal(e.GetActiveGoal());    
                    e.ops.formationNode.getAssignedFormation(FormationType.Formation).SetAsDirty(true);
                }
            }

            // formations ownership maintenance
            for (int i=0; i<ships.Count;i++)
            {
                // A formation shared by several ships is recomputed once per call, because its
                // dirty flag is cleared by the first ship that reaches it. Squadrons recalculate
                // local positions, while Formation and GroupFormation pick best positions.
                if (ships[i].formationNode.getAssignedFormation(FormationType.Squadron).IsDirty())
                {
					ships [i].formationNode.getAssignedFormation (FormationType.Squadron).RecalculateFormationLocalPositions ();
					ships [i].formationNode.getAssignedFormation (FormationType.Squadron).SetAsDirty (false);
                }

                if (ships[i].formationNode.getAssignedFormation(FormationType.Formation).IsDirty())
                {
					ships [i].formationNode.getAssignedFormation (FormationType.Formation).FigureOutBestPositions ();
					ships [i].formationNode.getAssignedFormation (FormationType.Formation).SetAsDirty (false);
				}

				if (ships [i].formationNode.getAssignedFormation (FormationType.GroupFormation).IsDirty ())
				{
					ships [i].formationNode.getAssignedFormation (FormationType.GroupFormation).FigureOutBestPositions ();
					ships [i].formationNode.getAssignedFormation (FormationType.GroupFormation).SetAsDirty (false);
				}
            }

            // setup AI movement action
            for (int i=0; i<aiWithFreshGoalOrdered.Count; i++)
            {
                AIControl e = aiWithFreshGoalOrdered[i];

                if (e.HasActiveGoal())
                {
                    // Paths for fresh goals are built only after the formation step above.
                    e.pather.createAIPath();
                    e.metrics.update();
                }
            }

            // OrderProcessed fires once per call with every ship that got a fresh goal.
            if (shipWithFreshGoal.Count > 0)
            {
                Service<SupervisorService>.GetInstance().events.FireOrderProcessed(shipWithFreshGoal);
            }

            // if a ship doesn't have a goal, and is part of a squadron, it should find something to do.
            for (int i = 0; i < ships.Count; i++)
            {
                // Search runs for idle ships that own their squadron. Because && stops early, the
                // scan ticker advances only for those ships.
                AIControl ai = ships[i].aiControl;
                if (!ai.HasActiveGoal()
                    && ai.ops.formationNode.isAssignedToOwn(FormationType.Squadron)
                    && ai.enemyScanTicker.tick() 
                    )
                {
                    OperationsControl alreadyTargettedShip = null;
                    // it tries attack first
                    if (ai.ops.databaseShip.shipStock.getWeaponBehaviour() != WeaponBehaviours.HoldFire)
                    {
                        // This test reduces to: no animation overrides are active, or the turret
                        // override is not Hold.
                        if (!ai.ops.animationOverridesActive ||
                            (ai.ops.animationOverridesActive &&
                                ai.ops.animationOverrides.turretAnimation != AnimationOverrides.TurretAnimationMode.Hold))
                        {
                            if (ai.ops.databaseShip.shipStock.canAttack())
                            {
                                // The ship's abilities pick the search, in this priority: attack
                                // ships search with true, repair ships with false, hangar ships
                                // with true. A ship with none of these finds nothing.
                                alreadyTargettedShip = ai.findTarget(ai.ops.databaseShip.shipData.canTarget, null, true, ai.ops.getTargetAcquisitionRange());
                            }
                            else if (ai.ops.databaseShip.shipStock.canRepair())
                            {
                                alreadyTargettedShip = ai.findTarget(ai.ops.databaseShip.shipData.canTarget, null, false, ai.ops.getTargetAcquisitionRange());
                            }
                            else if (ai.ops.databaseShip.shipStock.hasHangar())
                            {
                                alreadyTargettedShip = ai.findTarget(ai.ops.databaseShip.shipData.canTarget, null, true, ai.ops.getTargetAcquisitionRange());
                            }
                        }
                    }

                    if (alreadyTargettedShip != null)
                    {
                        // A found ship whose faction is hostile to ours is attacked by the whole
                        // squadron; any other found ship is given RepairHull instead. Both orders
                        // are queued as New.
                        if (alreadyTargettedShip.databaseShip.shipStock.getFaction().hasEnemy(ai.ops.iff.faction.factionId))
                        {
                            Orders.giveOrders(ai.ops.formationNode.getMyFormation(FormationType.Squadron).getOpsMembers(),
                                new List<GameObject>() { alreadyTargettedShip.gameObject },
                                Job.Attack,
                                Orders.QueueMethod.New,
                                false,
								false, // don't try and match the leader if you are in a group formation (you don't want environment intruders matching goals)
                                false);
                        }
                        else
                        {
                            Orders.giveOrders(ai.ops.formationNode.getMyFormation(FormationType.Squadron).getOpsMembers(),
                                new List<GameObject>() { alreadyTargettedShip.gameObject },
                                Job.RepairHull,
                                Orders.QueueMethod.New,
                                false,
                                false, // don't try and match the leader if you are in a group formation (you don't want environment intruders matching goals)
                                false);
                        }
                    }
                }
            }

            // update ship metrics
            for (int i = 0; i < ships.Count; i++)
            {
                AIControl ai = ships[i].aiControl;
                // Metrics update for every ship. A ship within approachDistance of its next
                // waypoint gets a forced path update, so the per-ship pass below rebuilds its path
                // this call instead of waiting for its ticker.
                ai.metrics.update();

                // updates the waypont to be the next next one. Saves having to wait until we are already round the corner before dealing with the next waypoint.
                Waypoint nw = ai.pather.getNextWaypoint(false);
                if (nw != null)
                {
                    if (Vector3.Distance(ai.ops.myTransform.position, nw.getPosition()) < nw.approachDistance)
                    {
                        ai.forceNextPathUpdate = true;
                    }
                }
            }


            // verify goals have targets etc
            List<Goal> goals = new List<Goal>();
            for (int i = 0; i < queuedJobs.Count; i++)
            {
                if (queuedJobs[i].IsActive())
                {
                    goals.Clear();
                    // Goals are copied before CheckGoalPreempt runs, so the loop stays stable if
                    // the job's goal list changes.
                    goals.AddRange(queuedJobs[i].activeJob.goals);

                    for (int j = 0; j < goals.Count; j++)
                    {                        
                        goals[j].CheckGoalPreempt();
                    }
                }
            }


            // all the ships should works through and do/check everything they need to
            for (int i = 0; i < ships.Count; i++)
            {
                AIControl ai = ships[i].aiControl;

                if (ai.HasActiveGoal())
                {
                    // The path is rebuilt when the ticker fires or a rebuild was forced; metrics
                    // are refreshed only on a forced rebuild.
                    if (ai.pathUpdateTicker.tick() || ai.forceNextPathUpdate)
                    {
                        ai.pather.createAIPath(); // finds a new path
                    }

                    if (ai.forceNextPathUpdate)
                    {
                        ai.metrics.update();
                    }
                    ai.pather.checkAIPath();

                    // get the place that they should be in the formation
                    ai.updateMoveAction();

                    // debug code in case some entity has an issue.
                    if (ai.outputStateInfo)
                    {
                        Debug.Log(ai.GetActiveGoal().activeJob.jobQueueItem.job);
                    }

                    // The force flag is cleared here, after its use in this call.
                    ai.forceNextPathUpdate = false;
                }
                else if (ai.state.GetMoveAction() == MoveActions.Formation)
                {
                    // Ships without a goal that move in formation still get path rebuilds on their
                    // ticker or when forced.
                    if (ai.pathUpdateTicker.tick() || ai.forceNextPathUpdate)
                    {
                        ai.pather.createAIPath();
                        if (ai.forceNextPathUpdate)
                        {
                            ai.metrics.update();
                        }
                    }

                }
            }

            for (int i=0; i<ships.Count; i++)
            {
                AIControl ai = ships[i].aiControl;

                ai.UpdateHangars();
            }
            for (int i=0; i<ships.Count; i++)
            {
                // Only followers, ships not owning their Formation, are checked. Because && binds
                // tighter than ||, a follower returns if it is idle while its owner has a goal and
                // owns a group formation, or if both have goals, the owner owns a group formation,
                // the follower's job is not awaiting a formation and the two jobs differ. Example:
                // an idle follower whose owner is attacking in a group formation returns.
                if (!ships[i].formationNode.isAssignedToOwn(FormationType.Formation))
                {
                    if (!ships[i].aiControl.HasActiveGoal() 
                        && ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl.HasActiveGoal()
                        && ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().formationNode.isAssignedToOwn(FormationType.GroupFormation)
                        ||
                        ships[i].aiControl.HasActiveGoal()
                        && ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl.HasActiveGoal()
                        && ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().formationNode.isAssignedToOwn(FormationType.GroupFormation)
                        && !ships[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.FormationAwaitActive()
                        && ships[i].aiControl.GetActiveGoal().activeJob.jobQueueItem !=
                            ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl.GetActiveGoal().activeJob.jobQueueItem)
                    {
                        if (ships[i].aiControl.HasActiveGoal() &&
                            ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl.HasActiveGoal())
                        {
                            Debug.Log(
                                "Leader had different goal: " +
                                ships[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl.GetActiveGoal().activeJob.jobQueueItem.job.ToString());
                        }
                        Debug.Log("Returning to own formation", ships[i]);
                        ships[i].aiControl.ReturnToOwnFormation();
                    }
                }
            }
            for (int i=0; i<ships.Count;i++)
            {
                // A ship without a goal but with a leftover job is reset to Job.None; its move
                // action becomes None unless it is Formation, which is kept.
                if (!ships[i].aiControl.HasActiveGoal())
                {
                    if (ships[i].aiControl.state.GetJob() != Job.None)
                    {
                        if (ships[i].aiControl.state.GetMoveAction() != MoveActions.Formation)
                        {
                            ships[i].aiControl.state.SetMoveAction(MoveActions.None);
                        }

                        Debug.Log("Reset");
                        ships[i].aiControl.state.SetJob(Job.None);
                    }
                }
            }
        }

        public OrdersDirectorStateData exportStateData()
        {
            // Only the job queue is exported, in queue order.
            OrdersDirectorStateData ret = new OrdersDirectorStateData();

            for (int i=0; i<queuedJobs.Count; i++)
            {
                ret.jobQueueItemStateData.Add(queuedJobs[i].exportStateData());
            }

            return ret;
        }

        public void importStateData(OrdersDirectorStateData jqsd)
        {
            for (int i=0; i<jqsd.jobQueueItemStateData.Count; i++)
            {
                // Each saved job is built from its job type with null and empty arguments, filled
                // by importStateData, then appended after any jobs already queued.
                JobQueueItem jqi = new JobQueueItem(jqsd.jobQueueItemStateData[i].job, null, "");
                jqi.importStateData(jqsd.jobQueueItemStateData[i]);
                queuedJobs.Add(jqi);
            }

            // Await links are resolved by refName only once all jobs exist, so a job may await one
            // saved later in the list; if refNames repeat, the last match wins.
            for (int i=0; i<queuedJobs.Count;i++)
            {
                if (queuedJobs[i].formationAwaitJobRef != "")
                {
                    for (int j=0; j<queuedJobs.Count; j++)
                    {
                        if (queuedJobs[j].refName == queuedJobs[i].formationAwaitJobRef)
                        {
                            queuedJobs[i].formationAwaitJob = queuedJobs[j];
                        }
                    }
                }
            }
            
            // Each tracked ship's activeGoalRefName is matched against the goals of active jobs,
            // and the last match wins. Ships must already be in ships through NewShip for their
            // goals to be relinked.
            for (int i=0; i<ships.Count;i++)
            {
                if (ships[i].aiControl.state.activeGoalRefName != "")
                {
                    for (int j=0; j<queuedJobs.Count; j++)
                    {
                        if (queuedJobs[j].IsActive())
                        {
                            for (int k=0; k<queuedJobs[j].activeJob.goals.Count; k++)
                            {
                                if (queuedJobs[j].activeJob.goals[k].refName == 
                                    ships[i].aiControl.state.activeGoalRefName)
                                {
                                    ships[i].aiControl.state.activeGoal = queuedJobs[j].activeJob.goals[k];
                                }
                            }
                        }
                    }
                }
            }

            // Once goals are relinked, every ship that has one gets a new path and updated
            // metrics.
            for (int i=0; i<ships.Count; i++)
            {
                AIControl ai = ships[i].aiControl;
                if (ai.HasActiveGoal())
                {
                    ai.pather.createAIPath(); // finds a new path
                    ai.metrics.update();
                }
            }
        }
    }
}
