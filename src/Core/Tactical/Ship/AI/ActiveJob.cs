/*
 * ActiveJob turns one queued job into Goal objects and shares them out among the ships of the
 * job's action team. The constructor first picks a team leader, then fills in part targets from
 * the first target ship, then builds goals according to the job's target type. Point goals read
 * the leader's marker and formation, so this order matters. Callers then use
 * AssignGoalsToIdleShips, CheckGoalCompletion and CheckSecondaryTargets. These hand goals to idle
 * ships, purge finished goals along with their queue targets, and retarget goals whose target has
 * vanished. Only the goal list and the round-robin index are saved and restored as state data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical.Director;
using JALNERO.Core.Tactical.Ship.Formations;
using UnityEngine;
using Utility;

namespace JALNERO.Core.Tactical.Ship.AI {
	[System.Serializable]
	public class ActiveJob : IGameState<GoalCollectionStateData> {
		/// <summary>
		/// Index of the next goal to hand out under round-robin selection. GetAvailableGoal wraps
		/// it to 0 once it reaches goals.Count, and it is saved with the state data.
		/// </summary>
		public int nextGoalRoundRobin;
		public JobQueueItem jobQueueItem;
		public List<Goal> goals = new List<Goal>();
		/// <summary>
		/// Reusable buffer for CheckGoalCompletion, cleared at the start of each check, so goals
		/// are not removed from the list while it is being walked.
		/// </summary>
		private List<Goal> tempCompletedGoal = new List<Goal>();
		public ActiveJob(JobQueueItem jobQueueItem) {
			this.jobQueueItem = jobQueueItem;

			// With preRun set, this only selects a leader. That has to happen before CreateGoals,
			// because Point goals use the leader's marker.
			ActionTeamMaintenance(true);
			
			CreatePartTargets();
			
			CreateGoals();
		}

		private void CreatePartTargets() {
			// Parts are only generated when the job info asks for them and the caller supplied
			// none. First() throws on an empty list, so targetOps needs at least one ship here.
			if (jobQueueItem.jobInfo.generatePartTargets && jobQueueItem.targettedParts.Count == 0) {
				OperationsControl targetOps = jobQueueItem.targetOps.First();

				List<ITargettablePart> parts;
				// Dock jobs take the hangar's dock points, while Capture, Mine and ResourceDropoff
				// take surface dock points of the matching type. Any other job gets an empty list
				// and adds no parts.
				switch (jobQueueItem.job) {
					case Job.Dock:
						parts = targetOps.hangar.dockPoints;
						break;
					case Job.Capture: {
						SurfaceDockPoint.PointType type = SurfaceDockPoint.PointType.Pad;
						parts = targetOps.surfaceDock.GetPoints(type);
						break;
					}
					case Job.Mine: {
						SurfaceDockPoint.PointType type = SurfaceDockPoint.PointType.DrillSite;
						parts = targetOps.surfaceDock.GetPoints(type);
						break;
					}
					case Job.ResourceDropoff: {
						SurfaceDockPoint.PointType type = SurfaceDockPoint.PointType.ResourceReceive;
						parts = targetOps.surfaceDock.GetPoints(type);
						break;
					}
					default:
						parts = new List<ITargettablePart>();
						break;
				}

				for (int i = 0; i < parts.Count; i++) {
					jobQueueItem.targettedParts.Add(parts[i]);
				}
			}
		}

		/// <summary>
		/// Outside the pre-run, a leader whose active goal is not one of this job's goals is
		/// dropped. A new leader is then chosen whenever the team needs one.
		/// </summary>
		public void ActionTeamMaintenance(bool preRun = false) {
            if (preRun) {
				this.SelectActionTeamLeader();
				return;
			}

			if(!this.jobQueueItem.actionTeam.NeedLeader()) {
				if (this.jobQueueItem.actionTeam.getLeader().aiControl.HasActiveGoal() && !this.goals.Contains(this.jobQueueItem.actionTeam.getLeader().aiControl.GetActiveGoal())) {
					this.jobQueueItem.actionTeam.SetLeader(null);
				}
			}

			if (this.jobQueueItem.actionTeam.NeedLeader()) {
				this.SelectActionTeamLeader();
			}
		}
		/// <summary>
		/// Each member without an active goal asks GetAvailableGoal for one. Each goal that
		/// receives ships is listed only once before being passed on for secondary retargeting, and
		/// the ships that got a goal are returned.
		/// </summary>
		public List<OperationsControl> AssignGoalsToIdleShips() {
			List<OperationsControl> assignedShips = new List<OperationsControl>();
			List<Goal> forGoals = new List<Goal>();
			for(int i = 0; i < this.jobQueueItem.actionTeam.members.Count; i++) {
				if(!this.jobQueueItem.actionTeam.members[i].aiControl.HasActiveGoal()) {
					Goal availableGoal = GetAvailableGoal(this.jobQueueItem.actionTeam.members[i]);
					if(availableGoal != null) {
						availableGoal.AssignShip(this.jobQueueItem.actionTeam.members[i]);
						if(!forGoals.Contains(availableGoal)) {
							forGoals.Add(availableGoal);
						}
						assignedShips.Add(this.jobQueueItem.actionTeam.members[i]);
					}
				}
			}
			CheckSecondaryTargets(forGoals);
			return assignedShips;
		}
		/// <summary>
		/// Goals are built by target type. Part makes one goal per targeted part whose owning ship
		/// exists, and Ship makes one per target ship. Point and FormationShape make a single goal,
		/// and Formation makes one only if a target ship exists. Every goal is prepared before it
		/// is added.
		/// </summary>
		public void CreateGoals() {
			JobInfo.JobInfoItem jinfo = JobInfo.Get(this.jobQueueItem.job);
			Goal goal;
			if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Part) {
				for(int i = 0; i < this.jobQueueItem.targettedParts.Count; i++) {
					OperationsControl ops = this.jobQueueItem.targettedParts[i].getOps();
					if(ops != null) {
						goal = new Goal(this);
						goal.SetTarget(ops);
						goal.SetTargetPart(this.jobQueueItem.targettedParts[i]);
						goal.SetTargetRadius(this.jobQueueItem.targetPositionRadius);
						goal.Prepare();
						this.goals.Add(goal);
					}
				}
			} else {
				if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Ship) {
					foreach(OperationsControl ops in this.jobQueueItem.targetOps) {
						goal = new Goal(this);
						goal.SetTarget(ops);
						goal.SetTargetRadius(this.jobQueueItem.targetPositionRadius);
						goal.Prepare();
						this.goals.Add(goal);
					}
				} else if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Point) {
					goal = new Goal(this);

					goal.SetTargetPosition(this.jobQueueItem.targetPosition);
					goal.SetTargetRadius(this.jobQueueItem.targetPositionRadius);
					// A leader must exist here, which the constructor guarantees by selecting one
					// first.
					OperationsControl o = this.jobQueueItem.actionTeam.getLeader();
					// The marker is placed on the target point and turned toward the world-space
					// centre of the leader's lowest formation assignment. Its forward axis
					// therefore points from the target back toward the formation.
					o.aiControl.marker.transform.position = this.jobQueueItem.targetPosition;
					Vector3 refpoint = o.aiControl.ops.formationNode.getLowestFormationAssignment().getFormationCenter();
					Vector3 worldpoint = o.aiControl.ops.transform.TransformPoint(refpoint);
					o.aiControl.marker.transform.LookAt(worldpoint);
					// With no explicit direction, only the marker's yaw is used. If the marker yaw
					// is 30, a backwards move keeps 30, while a normal move gets 210 and so faces
					// away from the formation.
					if(this.jobQueueItem.targetDirection == Vector3.zero) {
						if(jobQueueItem.aiMoveAction == MoveActions.ToPositionBackwards) {
							goal.SetTargetRotation(
								Quaternion.Euler(
									0, 
									o.aiControl.marker.transform.rotation.eulerAngles.y, 
									0)
								);
						} else {
							goal.SetTargetRotation(
								Quaternion.Euler(
									0, 
									o.aiControl.marker.transform.rotation.eulerAngles.y + 180, 
									0)
								);
						}
					} else {
						// An explicit direction overrides the marker, and the rotation is marked
						// as Force.
						goal.SetTargetRotation(Quaternion.LookRotation(this.jobQueueItem.targetDirection, Vector3.up));
						goal.SetTargetRotationType(Goal.TargetRotationType.Force);
					}
					goal.Prepare();
					goals.Add(goal);
				} else if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Formation) {
					if(this.jobQueueItem.targetOps.Count > 0) {
						goal = new Goal(this);
						goal.SetTarget(this.jobQueueItem.targetOps.First());
						goal.SetTargetFormationType(this.jobQueueItem.formationType, this.jobQueueItem.formationShape);
						goal.SetTargetRadius(this.jobQueueItem.targetPositionRadius);
						goal.Prepare();
						this.goals.Add(goal);
					}
				} else if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.FormationShape) {
					goal = new Goal(this);
					goal.SetTargetFormationType(this.jobQueueItem.formationType, this.jobQueueItem.formationShape);
					goal.Prepare();
					goals.Add(goal);
				} else {
					goal = new Goal(this);
					goal.Prepare();
					goals.Add(goal);
				}
			}
		}
		/// <summary>
		/// The excluded ship is left out of the candidates, which lets ReplaceAsLeader avoid
		/// re-choosing the leader it is replacing. With no candidates at all, the leader is
		/// cleared.
		/// </summary>
		public void SelectActionTeamLeader(OperationsControl exclude = null) {
			JobInfo.JobInfoItem jinfo = JobInfo.Get(this.jobQueueItem.job);

			List<OperationsControl> freeMembers = new List<OperationsControl>(this.jobQueueItem.actionTeam.members);

			if(exclude != null) {
				freeMembers.Remove(exclude);
			}

			if(freeMembers.Count > 0) {
				if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Part) {
					this.jobQueueItem.actionTeam.SetLeader(freeMembers.First());
				} else if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Ship) {
					this.jobQueueItem.actionTeam.SetLeader(freeMembers.First());
				} else if(jinfo.targetType == JobInfo.JobInfoItem.TargetType.Point) {
					//pick the closest formation
					List<OperationsControl> leaders = new List<OperationsControl>();
					for (int i = 0; i < freeMembers.Count; i++) {
						OperationsControl leader = freeMembers[i].formationNode.getAssignedFormation(FormationType.Formation).GetOwner();
						if (!leaders.Contains(leader) && freeMembers.Contains(leader)) {
							leaders.Add(leader);
						}
					}

					// A single formation owner becomes leader. With zero or several owners, the
					// member closest to the target point is chosen from all free members, not only
					// from the owners.
					if (leaders.Count == 1) {
						Debug.Log("Chosen: " + leaders[0].name);
						this.jobQueueItem.actionTeam.SetLeader(leaders[0]);
					} else {
						float dist = 0;
						float dist2;
						OperationsControl closest = null;
						for (int i = 0; i < freeMembers.Count; i++) {
							// The first member seeds the search. For distances 40, 25 and 30, the
							// second member wins. A later member must be strictly closer, so a tie
							// keeps the earlier one.
							if (i == 0) {
								closest = freeMembers[i];
								dist = Vector3.Distance(freeMembers[i].myTransform.position, this.jobQueueItem.targetPosition);
							} else {
								dist2 = Vector3.Distance(freeMembers[i].myTransform.position, this.jobQueueItem.targetPosition);
								if (dist2 < dist) {
									dist = dist2;
									closest = freeMembers[i];
								}
							}
						}
						Debug.Log("Chosen: " + closest.name);
						this.jobQueueItem.actionTeam.SetLeader(closest);
					}
					Debug.Log("New leader");
				} else if (jinfo.targetType == JobInfo.JobInfoItem.TargetType.Formation) {
					// Formation jobs make the first target ship the leader, falling back to the
					// first free member when there are no target ships.
					if (this.jobQueueItem.targetOps.Count > 0) {
						this.jobQueueItem.actionTeam.SetLeader(this.jobQueueItem.targetOps.First());
					} else {
						this.jobQueueItem.actionTeam.SetLeader(freeMembers.First());
					}
				} else if (jinfo.targetType == JobInfo.JobInfoItem.TargetType.FormationShape) {
					this.jobQueueItem.actionTeam.SetLeader(freeMembers.First());
				} else {
					this.jobQueueItem.actionTeam.SetLeader(freeMembers.First());
				}
			} else {
				this.jobQueueItem.actionTeam.SetLeader(null);
			}
		}
		/// <summary>
		/// Returns true if any goal reported completion during this check.
		/// </summary>
		public bool CheckGoalCompletion() {
			bool goalCompleted = false;
			tempCompletedGoal.Clear();
			for(int i = 0; i < this.goals.Count; i++) {
				if(this.goals[i].CheckGoalCompletion()) {
					tempCompletedGoal.Add(this.goals[i]);
					goalCompleted = true;
				}
			}

			// In a solo job, one completed goal ends the whole job, so every goal is purged.
			if (tempCompletedGoal.Count > 0 && this.jobQueueItem.jobInfo.soloJob) {
				tempCompletedGoal = new List<Goal>(goals);
			}

			// Purging happens after the scan because PurgeGoal removes entries from goals.
			for(int i = 0; i < tempCompletedGoal.Count; i++) {
				PurgeGoal(tempCompletedGoal[i]);
			}
			return goalCompleted;
		}
		public void GoalUpdates() {
			CheckSecondaryTargets(this.goals);
		}
		/// <summary>
		/// This only runs for jobs whose targets are secondary and that still have target ships.
		/// Each goal whose target no longer exists is pointed at the surviving target nearest the
		/// average position of the ships on that goal. Goals with no ships keep their old target.
		/// </summary>
		public void CheckSecondaryTargets(List<Goal> forGoals) {
			if(this.jobQueueItem.jobInfo.targetsAreSecondary && this.jobQueueItem.targetOps.Count > 0) {
				List<OperationsControl> targets = this.jobQueueItem.getExistingTargetOps();
				if(targets.Count > 0) {
					for(int i = 0; i < this.goals.Count; i++) {
						if(!this.goals[i].targetExists()) {
							List<OperationsControl> members = GetActionTeamMembersForGoal(this.goals[i]);
							if(members.Count > 0) {
								List<Vector3> vectorList = new List<Vector3>();
								for(int m = 0; m < members.Count; m++) {
									vectorList.Add(members[m].myTransform.position);
								}
								Vector3 avgVector = VectorAverage.get(vectorList);
								this.goals[i].SetTarget(GetClosestTargetToPosition(VectorAverage.get(vectorList), targets));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// The goal's target, target ship and part are taken out of the queue item so they are not
		/// targeted again, and then all its ships are released.
		/// </summary>
		private void PurgeGoal(Goal goalToRemove) {
			this.goals.Remove(goalToRemove);
			if(goalToRemove.singleTarget != null) {
				this.jobQueueItem.targets.Remove(goalToRemove.singleTarget);
			}
			if(goalToRemove.singleTargetOps != null) {
				this.jobQueueItem.targetOps.Remove(goalToRemove.singleTargetOps);
			}
			if(goalToRemove.targettedPart != null) {
				this.jobQueueItem.targettedParts.Remove(goalToRemove.targettedPart);
			}
			
			goalToRemove.UnassignAllShips();
		}
		private void PurgeAllGoals() {
			// Works on a copy because PurgeGoal shrinks goals.
			List<Goal> r = new List<Goal>(this.goals);
			for(int i = 0; i < r.Count; i++) {
				PurgeGoal(r[i]);
			}
		}
		public Goal GetAvailableGoal(OperationsControl forOps) {
			// Returns null when the job has no goals left.
			if(this.goals.Count == 0) {
				return null;
			}
			switch(this.jobQueueItem.jobInfo.goalSelectionType) {
				case JobInfo.JobInfoItem.GoalSelectionType.Closest:
					return getClosestGoal(forOps);

				case JobInfo.JobInfoItem.GoalSelectionType.RoundRobin:
				// The wrap is checked before indexing because purges can shrink goals. With 3
				// goals and an index of 3, goals[0] is returned and the index becomes 1.
				if(this.nextGoalRoundRobin >= this.goals.Count) {
					this.nextGoalRoundRobin = 0;
				}
				return this.goals[this.nextGoalRoundRobin++];

				// Parts with an empty queue are preferred, and the one nearest the ship is chosen.
				// Otherwise the goal with the shortest queue wins, with the first winning any tie.
				// Every goal needs a targeted part for this case.
				case JobInfo.JobInfoItem.GoalSelectionType.ShortestQueue:
				List<Goal> queueGoals = new List<Goal>();
				for(int i = 0; i < goals.Count; i++) {
					if(goals[i].targettedPart.GetQueueLength() == 0) {
						queueGoals.Add(goals[i]);
					}
				}
				if(queueGoals.Count > 0) {
					Goal closest = null;
					float dist = -1f;
					float dist2;
					for(int i = 0; i < queueGoals.Count; i++) {
						dist2 = Vector3.Distance(queueGoals[i].targettedPart.getGameObject().transform.position, forOps.myTransform.position);
						// A value of -1 means no candidate has been recorded yet.
						if(dist == -1 || dist2 < dist) {
							closest = queueGoals[i];
							dist = dist2;
						}
					}
					return closest;
				} else {
					Goal short1 = null;
					int dist = -1;
					int dist2;
					for(int i = 0; i < goals.Count; i++) {
						dist2 = goals[i].targettedPart.GetQueueLength();
						if(dist == -1 || dist2 < dist) {
							short1 = goals[i];
							dist = dist2;
						}
					}
					return short1;
				}

				default:
				// Any other selection type picks a random goal, since the int overload of
				// Random.Range excludes its upper bound.
				return this.goals[UnityEngine.Random.Range(0, goals.Count)];
			}
		}
		/// <summary>
		/// A distance is only measured for Attack and AttackPart goals whose target exists. Every
		/// other goal counts as distance 0, so with goals at 50 and 0, the 0 goal is chosen. Ties
		/// keep the earlier goal.
		/// </summary>
		public Goal getClosestGoal(OperationsControl ops) {
			Goal closestGoal = null;
			float closestDistance = 0f;
			for(int i = 0; i < this.goals.Count; i++) {
				float distance = 0f;
				if(this.jobQueueItem.job == Job.AttackPart && goals[i].targetPartExists()) {
					distance = Vector3.Distance(ops.transform.position, this.goals[i].targettedPart.getGameObject().transform.position);
				} else if(this.jobQueueItem.job == Job.Attack && goals[i].targetExists()) {
					distance = Vector3.Distance(ops.transform.position, this.goals[i].singleTarget.transform.position);
				}
				if(distance < closestDistance || closestGoal == null) {
					closestGoal = goals[i];
					closestDistance = distance;
				}
			}
			return closestGoal;
		}
		/// <summary>
		/// Returns null for an empty list. Because the comparison is strict, the first of several
		/// equally near targets is kept.
		/// </summary>
		public OperationsControl GetClosestTargetToPosition(Vector3 position, List<OperationsControl> targets) {
			OperationsControl closestOps = null;
			float closestDistance = 0f;
			float distance;
			for(int i = 0; i < targets.Count; i++) {
				distance = Vector3.Distance(position, targets[i].myTransform.position);
				if(distance < closestDistance || closestOps == null) {
					closestOps = targets[i];
					closestDistance = distance;
				}
			}
			return closestOps;
		}
		/// <summary>
		/// Returns the team members whose active goal is this exact Goal instance.
		/// </summary>
		public List<OperationsControl> GetActionTeamMembersForGoal(Goal g) {
			List<OperationsControl> oplist = new List<OperationsControl>();
			for(int i = 0; i < this.jobQueueItem.actionTeam.members.Count; i++) {
				if(this.jobQueueItem.actionTeam.members[i].aiControl.GetActiveGoal() == g) {
					oplist.Add(this.jobQueueItem.actionTeam.members[i]);
				}
			}
			return oplist;
		}

		/// <summary>
		/// Only the goals and the round-robin index are exported. The queue item is not part of
		/// this data.
		/// </summary>
		public GoalCollectionStateData exportStateData() {
			GoalCollectionStateData gcsd = new GoalCollectionStateData();
			for(int i = 0; i < this.goals.Count; i++) {
				gcsd.goals.Add(this.goals[i].exportStateData());
			}
			gcsd.nextGoalRoundRobin = this.nextGoalRoundRobin;
			return gcsd;
		}

		/// <summary>
		/// Imported goals are appended to whatever goals the list already holds.
		/// </summary>
		public void importStateData(GoalCollectionStateData gcsd) {
			Goal goal;
			for(int i = 0; i < gcsd.goals.Count; i++) {
				goal = new Goal(this);
				goal.importStateData(gcsd.goals[i]);
				goals.Add(goal);
			}
			this.nextGoalRoundRobin = gcsd.nextGoalRoundRobin;
		}

        /// <summary>
        /// Purges every goal, which also strips their targets from the queue item and releases
        /// their ships.
        /// </summary>
        internal void Dispose() {
            PurgeAllGoals();
        }

        internal void UnassignShipFromGoals(OperationsControl operationsControl) {
            for(int i = 0; i < this.goals.Count; i++) {
				if(this.goals[i].GetAssignedShips().Contains(operationsControl)) {
					this.goals[i].UnassignShip(operationsControl);
				}
			}
        }

        /// <summary>
        /// NewOrder and Gone are handled the same way. A new leader is chosen excluding the old
        /// one. If the old leader owned its formation, ownership is then handed on using the old
        /// leader's active goal. Other reasons change nothing.
        /// </summary>
        internal void ReplaceAsLeader(OperationsControl oldLeader, OrdersDirector.ShipRemoveReason reason) {
			switch (reason) {
				case OrdersDirector.ShipRemoveReason.NewOrder:
					this.SelectActionTeamLeader(oldLeader);
					if (oldLeader.formationNode.isAssignedToOwn(FormationType.Formation)) {
						oldLeader.formationNode.getMyFormation(FormationType.Formation).ReplaceOwner(oldLeader.aiControl.GetActiveGoal());
					}
					break;
				
				case OrdersDirector.ShipRemoveReason.Gone:
					this.SelectActionTeamLeader(oldLeader);
					if (oldLeader.formationNode.isAssignedToOwn(FormationType.Formation)) {
						oldLeader.formationNode.getMyFormation(FormationType.Formation).ReplaceOwner(oldLeader.aiControl.GetActiveGoal());
					}
					break;
			}
		}
    }
}
