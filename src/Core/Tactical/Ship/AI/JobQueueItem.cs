/*
 * Describes one queued order: the job, its ship, part, point and formation targets, default AI
 * move and attack actions, and the action team that carries it out. The constructor derives the
 * defaults from the job, and the setters then adjust targets and options. Activate attaches an
 * ActiveJob, whose goal count decides IsComplete, while Dispose marks the item dequeued; another
 * item can wait on this one through formationAwaitJob. exportStateData and importStateData turn
 * the item into name-based save data and back. Ships are resolved by stock refName, and the wait
 * link is kept as a refName to be resolved later.
 */
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.OrdersDirectorStateData;
using JALNERO.Core.GameState.Stock;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI
{
    [Serializable]
    public class JobQueueItem : GameState.IGameState<JobQueueItemStateData>
    {
        public Job job;
        /// <summary>
        /// Key for this order. When the constructor receives an empty name, it stores a new GUID
        /// string here instead.
        /// </summary>
        public string refName;
        /// <summary>
        /// Kept in step with targetOps by the setTargets overloads, RemoveTarget and Sanitise. It
        /// can still hold destroyed objects until Sanitise runs.
        /// </summary>
        public List<GameObject> targets;
        public HashSet<OperationsControl> targetOps;
        public List<ITargettablePart> targettedParts;
        public Vector3 targetPosition;
        public Vector3 targetDirection;
        public Quaternion targetRotation;
        /// <summary>
        /// Arrival radius. The constructor sets 10 for JoinFormation and 2 for UnDockSurface, and
        /// leaves the float default of 0 for every other job.
        /// </summary>
        public float targetPositionRadius;
        public Formations.FormationType formationType;
        public FormationShapes formationShape = FormationShapes.Unset;
        public JALNERO.Core.Starmap.StarSystem jumpDestination;
        public bool avoidance = true;
        public bool undeletable = false;
        public MoveActions aiMoveAction = MoveActions.None;
        public AttackActions aiAttackAction = AttackActions.None;
        public ManeouverBehaviours maneouverBehaviourOverride = ManeouverBehaviours.Unset;
        public ActionTeam actionTeam;
        public bool isMissionOrder = false;
        public TacticalAI.Orders.QueueMethod queueMethod = TacticalAI.Orders.QueueMethod.New;
        public bool preemptExistingOrderForTheseShips = false;
        /// <summary>
        /// Null until Activate runs or an active item is imported; IsActive and IsComplete both
        /// depend on it.
        /// </summary>
        public ActiveJob activeJob;
        /// <summary>
        /// The order this one waits on; see FormationAwaitActive. After a load it stays null, and
        /// only formationAwaitJobRef holds the other item's refName.
        /// </summary>
        public JobQueueItem formationAwaitJob = null;
        public string formationAwaitJobRef = "";
        public bool dequeued = false;
        /// <summary>
        /// Shared JobInfo entry, read once by the constructor. Neither importStateData nor a direct
        /// write to job refreshes it.
        /// </summary>
        public JobInfo.JobInfoItem jobInfo;

        /// <summary>
        /// Disposes the active job but keeps the reference, so IsActive still returns true
        /// afterwards. The dequeued flag is what ends waits in FormationAwaitActive.
        /// </summary>
        public void Dispose() {
            if (activeJob != null) {
                activeJob.Dispose();
            }
            dequeued = true;
        }

        /// <summary>
        /// Returns a new list without null entries; Unity's overloaded null test also drops
        /// GameObjects that were destroyed. targets itself is left unchanged.
        /// </summary>
        public List<GameObject> getExistingTargets()
        {
            List<GameObject> existingTargets = new List<GameObject>();
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null)
                {
                    existingTargets.Add(targets[i]);
                }
            }

            return existingTargets;
        }

        /// <summary>
        /// Same filter over the target set. The result is a list in whatever order the set
        /// enumerates.
        /// </summary>
        public List<OperationsControl> getExistingTargetOps()
        {
            List<OperationsControl> existingTargets = new List<OperationsControl>();
            foreach (OperationsControl targetOp in targetOps)
            {
                if (targetOp != null)
                {
                    existingTargets.Add(targetOp);
                }
            }

            return existingTargets;
        }


        /// <summary>
        /// Precondition: the job must have a JobInfo entry, otherwise JobInfo.Get throws before the
        /// target collections are created.
        /// </summary>
        public JobQueueItem(Job newJob, ActionTeam newActionTeam = null, string newRefName = "")
        {
            // Only the exact empty string triggers a GUID; a null name is stored as null.
            if (newRefName == "")
            {
                refName = System.Guid.NewGuid().ToString();
            }
            else
            {
                refName = newRefName;
            }

            job = newJob;
            jobInfo = JobInfo.Get(job);
            // Without a team, a new empty ActionTeam is made, so actionTeam is never null after
            // construction.
            if (newActionTeam != null)
            {
                actionTeam = newActionTeam;
            } else
            {
                actionTeam = new ActionTeam();
            }
            targets = new List<GameObject>();
            targetOps = new HashSet<OperationsControl>();
            targettedParts = new List<ITargettablePart>();
            targetPosition = Vector3.zero;
            formationType = Formations.FormationType.Formation;
            formationShape = FormationShapes.Unset;
            maneouverBehaviourOverride = ManeouverBehaviours.Unset;
            avoidance = true;
            // Sets per-job defaults. aiAttackAction is set to Attack only for Attack and
            // AttackPart, and Launch keeps every field initialiser value.
            switch (job)
            {
                case Job.Attack:
                    aiAttackAction = AttackActions.Attack;
                    formationShape = FormationShapes.Wall;
                    break;
                case Job.AttackPart:
                    aiAttackAction = AttackActions.Attack;
                    formationShape = FormationShapes.Wall;
                    break;
                // Both repair jobs share the ranged attack move action.
                case Job.RepairHull:
                case Job.RepairPart:
                    aiMoveAction = MoveActions.AttackRanged;
                    break;
                case Job.Capture:
                    aiMoveAction = MoveActions.DockSurfaceQueue;
                    break;
                case Job.Dock:
                    aiMoveAction = MoveActions.DockHangarQueue;
                    break;
                case Job.JoinFormation:
                    aiMoveAction = MoveActions.None;
                    targetPositionRadius = 10f;
                    break;
                case Job.FormationShapeSet:
                    aiMoveAction = MoveActions.FormationShapeSet;
                    break;
                case Job.Intercept:
                    aiMoveAction = MoveActions.Intercept;
                    break;
                case Job.Jump:
                    aiMoveAction = MoveActions.JumpOutQueue;
                    break;
                case Job.Mine:
                    aiMoveAction = MoveActions.DockSurfaceQueue;
                    break;
                case Job.ResourceDropoff:
                    aiMoveAction = MoveActions.DockSurfaceQueue;
                    break;
                case Job.MoveToPosition:
                    aiMoveAction = MoveActions.ToPosition;
                    formationType = Formations.FormationType.Formation;
                    formationShape = FormationShapes.Wall;
                    break;
                case Job.MoveToPositionBackwards:
                    aiMoveAction = MoveActions.ToPositionBackwards;
                    formationType = Formations.FormationType.Formation;
                    formationShape = FormationShapes.Wall;
                    break;
                case Job.Guard:
                    aiMoveAction = MoveActions.Guard;
                    break;
                case Job.None:
                    aiMoveAction = MoveActions.None;
                    aiAttackAction = AttackActions.None;
                    break;
                case Job.UnDockSurface:
                    aiMoveAction = MoveActions.UnDockSurface;
                    targetPositionRadius = 2f;
                    break;

                case Job.Launch:
                    break;

            }

        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, then rebuilds targetOps from each object's
        /// OperationsControl. Duplicate objects stay in targets but collapse to one entry in
        /// targetOps. An object with no OperationsControl adds null to the set.
        /// </summary>
        public void setTargets(List<GameObject> newTargets)
        {
            targets = newTargets;
            targetOps.Clear();
            for (int i = 0; i < targets.Count; i++)
            {
                // A null or destroyed entry throws here; Sanitise removes those entries before it
                // calls this overload.
                targetOps.Add(targets[i].GetComponent<OperationsControl>());
            }

        }

        /// <summary>
        /// Copies the caller's list into a new set, which drops duplicates, then refills targets in
        /// place. If targets is a list earlier handed to the GameObject overload, that caller's
        /// list is emptied and refilled too.
        /// </summary>
        public void setTargets(List<OperationsControl> newTargets)
        {
            this.targetOps = new HashSet<OperationsControl>(newTargets);
            targets.Clear();
            foreach (OperationsControl targetOp in targetOps)
            {
                targets.Add(targetOp.gameObject);
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching object, so a GameObject listed twice stays
        /// once in targets.
        /// </summary>
        public void RemoveTarget(OperationsControl ops)
        {
            targetOps.Remove(ops);
            targets.Remove(ops.gameObject);
        }

        public void RemoveTargetPart(ITargettablePart part)
        {
            targettedParts.Remove(part);
        }

        /// <summary>
        /// The radius defaults to 2 when omitted, the same value the constructor uses for
        /// UnDockSurface.
        /// </summary>
        public void setTargetFixed(Vector3 newTargetFixed, float newTargetFixedRadius = 2f)
        {
            targetPosition = newTargetFixed;
            targetPositionRadius = newTargetFixedRadius;
        }

        public void setTargetDirection(Vector3 newTargetDirection, float newTargetFixedRadius = 2f)
        {
            targetDirection = newTargetDirection;
        }

        public void setTargettedParts(List<ITargettablePart> newTargettedParts)
        {
            targettedParts = newTargettedParts;
        }

        public void setFormationShapeData(Formations.FormationType newFormationType, FormationShapes newFormationShape)
        {
            formationType = newFormationType;
            formationShape = newFormationShape;

        }

        public void setFormationType(Formations.FormationType newFormation)
        {
            formationType = newFormation;
        }

        public void setJumpDestination(Starmap.StarSystem newJumpDestination)
        {
            jumpDestination = newJumpDestination;
        }

        public void setAvoidance(bool newAvoidance)
        {
            avoidance = newAvoidance;
        }

        public void setUndeletable(bool newUndeletable)
        {
            undeletable = newUndeletable;
        }

        /// <summary>
        /// Only stores the link and logs the awaited job's type; FormationAwaitActive checks the
        /// wait itself.
        /// </summary>
        public void SetFormationAwaitJob(JobQueueItem otherJob) {
            formationAwaitJob = otherJob;
            Debug.Log("Await: " + otherJob.job.ToString());
        }

        public void setManeouverBehaviourOverride(ManeouverBehaviours overrideSetting)
        {
            maneouverBehaviourOverride = overrideSetting;
        }

        /// <summary>
        /// Builds the copy through the constructor, so it gets a fresh refName and a re-read
        /// jobInfo. Fields not copied below keep constructor values: maneouverBehaviourOverride,
        /// queueMethod, preemptExistingOrderForTheseShips, activeJob, the await link and dequeued.
        /// </summary>
        public JobQueueItem clone(bool cloneActionTeam=false)
        {
            JobQueueItem jobClone = new JobQueueItem(job, actionTeam);
            // The collections are new containers holding the same ships and parts, so later edits
            // to one item's lists do not touch the other's.
            jobClone.targets = new List<GameObject>(this.targets);
            jobClone.targetOps = new HashSet<OperationsControl>(this.targetOps);
            jobClone.targettedParts = new List<ITargettablePart>(this.targettedParts);
            jobClone.targetPosition = this.targetPosition;
            jobClone.targetDirection = this.targetDirection;
            jobClone.targetRotation = this.targetRotation;
            jobClone.targetPositionRadius = this.targetPositionRadius;
            jobClone.formationType = this.formationType;
            jobClone.formationShape = this.formationShape;
            jobClone.jumpDestination = this.jumpDestination;
            jobClone.avoidance = this.avoidance;
            jobClone.undeletable = this.undeletable;
            jobClone.isMissionOrder = this.isMissionOrder;
            jobClone.aiMoveAction = this.aiMoveAction;
            jobClone.aiAttackAction = this.aiAttackAction;
            // The team passed to the constructor is always replaced. It becomes a copy when
            // cloneActionTeam is true and a team exists, otherwise a new empty team, so the two
            // items never share one ActionTeam.
            if (this.actionTeam != null && cloneActionTeam)
            {
                jobClone.actionTeam = this.actionTeam.Clone();
            } else
            {
                jobClone.actionTeam = new ActionTeam();
            }
            return jobClone;
        }

        /// <summary>
        /// Writes references by name: ships by their stock refName, parts by getId, and the jump
        /// destination and the awaited job by refName. targets is not written; importStateData
        /// rebuilds it from targetOps.
        /// </summary>
        public JobQueueItemStateData exportStateData()
        {
            JobQueueItemStateData jisd = new JobQueueItemStateData();
            jisd.job = job;
            foreach (OperationsControl targetOp in targetOps)
            {
                jisd.targetOps.Add(targetOp.databaseShip.shipStock.refName);
            }
            for (int i = 0; i < targettedParts.Count; i++)
            {
                jisd.targettedParts.Add(targettedParts[i].getId());
            }
            jisd.targetPosition = targetPosition;
            jisd.targetDirection = targetDirection;
            jisd.targetRotation = targetRotation;
            jisd.targetPositionRadius = targetPositionRadius;
            jisd.formationType = formationType;
            jisd.formationShape = formationShape;
            if (jumpDestination != null)
            {
                jisd.jumpDestination = jumpDestination.refName;
            }
            jisd.avoidance = avoidance;
            jisd.undeletable = undeletable;
            jisd.isMissionOrder = isMissionOrder;
            jisd.aiMoveAction = aiMoveAction;
            jisd.aiAttackAction = aiAttackAction;
            jisd.maneouverBehaviourOverride = maneouverBehaviourOverride;
            if (actionTeam != null)
            {
                jisd.actionTeamStateData = actionTeam.exportStateData();
            }
            jisd.queueMethod = queueMethod;
            jisd.preemptExistingOrderForTheseShips = preemptExistingOrderForTheseShips;
            // isActive records whether an ActiveJob existed, so the loader knows whether to
            // rebuild one.
            if (activeJob != null) {
                jisd.activeJob = activeJob.exportStateData();
                jisd.isActive = true;
            } else {
                jisd.isActive = false;
            }

            if (formationAwaitJob != null) { // vital to set jobs dependencies during save/load
                jisd.formationAwaitJob = formationAwaitJob.refName;
            }
            jisd.dequeued = dequeued;
            return jisd;
        }
        /// <summary>
        /// Expects a constructed item. It adds to the existing targets, targetOps and
        /// targettedParts rather than replacing them, so any entries already present are kept.
        /// Ships whose refName no longer resolves are skipped without error.
        /// </summary>
        public void importStateData(JobQueueItemStateData jqisd)
        {
            job = jqisd.job;
            ShipStock stock = null;
            for (int i = 0; i < jqisd.targetOps.Count; i++)
            {
                stock = ShipStock.findByRefName(jqisd.targetOps[i]);
                if (stock != null)
                {
                    targetOps.Add(stock.ops);
                    targets.Add(stock.ops.gameObject);
                }
            }
            for (int i = 0; i < jqisd.targettedParts.Count; i++)
            {
                // The text of a part id before the first '|' names its ship, and the full id is
                // then passed to that ship's assembler to find the part. An id with no '|' is
                // looked up whole as a ship name.
                string[] idData = jqisd.targettedParts[i].Split('|');

                stock = ShipStock.findByRefName(idData[0]);
                if (stock != null)
                {
                    targettedParts.Add(stock.ops.assembler.getTargettablePart(jqisd.targettedParts[i]));
                }
                
            }
            targetPosition = jqisd.targetPosition;
            targetDirection = jqisd.targetDirection;
            targetRotation = jqisd.targetRotation;
            targetPositionRadius = jqisd.targetPositionRadius;
            formationType = jqisd.formationType;
            formationShape = jqisd.formationShape;
            jumpDestination = Supervisor.SupervisorService.GetInstance().match.state.starMap.findByRefName(jqisd.jumpDestination);
            avoidance = jqisd.avoidance;
            undeletable = jqisd.undeletable;
            isMissionOrder = jqisd.isMissionOrder;
            aiMoveAction = jqisd.aiMoveAction;
            aiAttackAction = jqisd.aiAttackAction;
            maneouverBehaviourOverride = jqisd.maneouverBehaviourOverride;
            // If no team was saved, the team made by the constructor stays in place.
            if (jqisd.actionTeamStateData != null)
            {
                actionTeam = new ActionTeam(null, null);
                actionTeam.importStateData(jqisd.actionTeamStateData);
            }
            if (jqisd.isActive) {
                activeJob = new ActiveJob(this); // importStateData below expects activeJob initialised
                activeJob.importStateData(jqisd.activeJob);
            }

            // formationAwaitJob may rely on another active job which doesn't exist until after all ActiveJobs were import into officers and marines
            formationAwaitJobRef = jqisd.formationAwaitJob;
            dequeued = jqisd.dequeued;
        }

        /// <summary>
        /// True when no member of the team has an active goal, so an empty team counts as ready.
        /// </summary>
        public bool ActionTeamReadyForOrder()
        {
            for (int i = 0; i < actionTeam.members.Count; i++)
            {
                if (actionTeam.members[i].aiControl.HasActiveGoal())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces any earlier activeJob without disposing it; Dispose is the only method here
        /// that disposes one.
        /// </summary>
        public void Activate() {
            activeJob = new ActiveJob(this);
        }

        /// <summary>
        /// A job that was never activated is never complete. Once active, it completes when its
        /// goal list is empty.
        /// </summary>
        public bool IsComplete() {
            if (IsActive()) {
                return activeJob.goals.Count == 0;
            }
            return false;
        }

        public bool IsActive() {
            return activeJob != null;
        }

        /// <summary>
        /// Keeps waiting while the awaited item is neither complete nor dequeued. For example, an
        /// awaited item that is queued but not yet activated is not complete. The wait therefore
        /// lasts until that item is activated and runs out of goals, or until it is dequeued.
        /// </summary>
        public bool FormationAwaitActive() {
            if (formationAwaitJob == null) {
                return false;
            }

            return !formationAwaitJob.IsComplete() && !formationAwaitJob.dequeued;
        }

        internal void Sanitise()
        {
            // Unity's null test matches destroyed GameObjects as well as null references.
            int removeCount = targets.RemoveAll(x => x == null);
            if (removeCount != 0) {
                setTargets(new List<GameObject>(targets)); // force refresh of targetOps
            }
        }
    }
}
