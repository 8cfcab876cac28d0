/*
 * Holds one ship's AI state: its job, attack and move actions, a maneouver override, the active
 * goal and the avoidance flag. exportStateData and importStateData copy these to and from the
 * saved AIStateStateData. SetJob, SetAttackAction and SetAvoidance also write the new value
 * straight into the fields of every other ship in the squadron this ship owns, so the change goes
 * one level and does not cascade. SetActiveGoal reaches those teammates through a non-recursing
 * call. targetOps and actionTeam are refreshed only by SetActiveGoal, for display in the
 * inspector.
 */
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical.Ship.Formations;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI
{
    [System.Serializable]
    public class State : IGameState<AIStateStateData>
    {
        // state

        /// <summary>
        /// The current computer job
        /// </summary>
        [SerializeField] Job job;
        /// <summary>
        /// Lets you know what mode the computer is currently in in reference to being in combat
        /// </summary>
        [SerializeField] AttackActions attackAction;
        [SerializeField] MoveActions moveAction;
        public ManeouverBehaviours maneouverBehaviourOverride;
        public Goal activeGoal;

        // the below are for helping with inpsector feedback only. this saves us getting those values repeatedly when the inspector is on. 
        [Header("Inpsector info")]
        [SerializeField] OperationsControl targetOps;
        [SerializeField] ActionTeam actionTeam;

        private AIControl aiControl;
        /// <summary>
        /// Import restores only the goal's refName here, not the Goal object; activeGoal keeps
        /// whatever it held before.
        /// </summary>
        [HideInInspector] public string activeGoalRefName;
        public bool avoidance = true;

        public State(AIControl aiControl)
        {
            this.aiControl = aiControl;
        }

        /// <summary>
        /// With no active goal, the exported activeGoal stays at the data type's default.
        /// </summary>
        public JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData.AIStateStateData exportStateData()
        {
            var retVal = new AIStateStateData();
            retVal.job = job;
            retVal.attackAction = attackAction;
            retVal.moveAction = moveAction;
            retVal.maneouverBehaviourOverride = maneouverBehaviourOverride;
            if (activeGoal != null)
            {
                retVal.activeGoal = activeGoal.refName;
            }
            retVal.avoidance = avoidance;
            return retVal;
        }

        /// <summary>
        /// Fields are assigned directly, so imported values are not pushed to squadron teammates,
        /// and targetOps and actionTeam are not refreshed.
        /// </summary>
        public void importStateData(JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData.AIStateStateData sd)
        {
            job = sd.job;
            attackAction = sd.attackAction;
            moveAction = sd.moveAction;
            maneouverBehaviourOverride = sd.maneouverBehaviourOverride;
            activeGoalRefName = sd.activeGoal;
            avoidance = sd.avoidance;
        }

        /// <summary>
        /// A ship only takes a new task when its job is None (idle) or JoinFormation. Any other
        /// job counts as busy.
        /// </summary>
        public bool readyForTask()
        {
            if (job == Job.None || job == Job.JoinFormation)
            {
                return true;
            }
            return false;
        }

        // syncronizes goal data in ai control

        public void SetActiveGoal(Goal newGoal, bool recur = true)
        {
            // Setting job directly rather than through SetJob clears it only on this ship.
            // Teammates have theirs cleared by their own call further down.
            activeGoal = newGoal;
            job = Job.None; // unassign the job before getting a new goal - this is also done in the ai function for the same reason
            // The move action is reset only when this ship owns both its Formation and its
            // GroupFormation; otherwise the current move action is kept.
            if (aiControl.ops.formationNode.isAssignedToOwn(FormationType.Formation) && aiControl.ops.formationNode.isAssignedToOwn(FormationType.GroupFormation))
            {
                moveAction = MoveActions.None;
            }
            attackAction = AttackActions.None;
            aiControl.targetPoint = null; // when assigning a new goal, remove stored target point to be safe...
            // Teammates are called with recur set to false, so they do not call back into the
            // squadron and the recursion stops after one level. Their moveAction is set to
            // Formation after that call returns, which overrides any reset to None inside it.
            if (recur && aiControl.ops.formationNode.isAssignedToOwn(FormationType.Squadron) && aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships.Count > 0)
            {
                var teammates = aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships;
                for (int i = 0; i < teammates.Count; i++)
                {
                    if (teammates[i] != aiControl.ops)
                    {
                        teammates[i].aiControl.state.SetActiveGoal(newGoal, false);
                        teammates[i].aiControl.state.moveAction = MoveActions.Formation;
                    }
                }
            }
            if (newGoal != null)
            {
                targetOps = newGoal.singleTargetOps;
                // Reads newGoal.activeJob.jobQueueItem.actionTeam, so a non-null goal needs an
                // active job with a queue item.
                actionTeam = newGoal.activeJob.jobQueueItem.actionTeam;
            }
            else
            {
                targetOps = null;
                actionTeam = null;
            }
            aiControl.targetPoint = null;
            aiControl.ops.clearTurretTargets();
        }

        /// <summary>
        /// Goes through the setters, so job, attack action and avoidance also reach this ship's own
        /// squadron. SetMoveAction does not propagate, so teammates keep their move action.
        /// </summary>
        internal void CopyFrom(State oldLeader)
        {
            SetJob(oldLeader.job);
            SetMoveAction(oldLeader.moveAction);
            SetAttackAction(oldLeader.attackAction);
            SetAvoidance(oldLeader.avoidance);
        }

        /// <summary>
        /// The clone has no AIControl, so SetJob, SetAttackAction, SetAvoidance or SetActiveGoal
        /// called on it throw a NullReferenceException; Matches and the getters still work. The
        /// goal and the override are not copied.
        /// </summary>
        public State LightClone()
        {
            var retVal = new State(null);
            retVal.job = job;
            retVal.moveAction = moveAction;
            retVal.attackAction = attackAction;
            retVal.avoidance = avoidance;
            return retVal;
        }

        /// <summary>
        /// Logs every field that differs before answering, so a mismatch on several fields yields
        /// several log lines. maneouverBehaviourOverride and activeGoal are not compared.
        /// </summary>
        public bool Matches(State otherState)
        {
            if (otherState.job != job)
            {
                Debug.Log($"Job doesn't match: {otherState.job.ToString()} vs {job.ToString()}");
            }
            if (otherState.moveAction != moveAction)
            {
                Debug.Log($"moveAction doesn't match: {otherState.moveAction.ToString()} vs {moveAction.ToString()}");
            }
            if (otherState.attackAction != attackAction)
            {
                Debug.Log($"attackAction doesn't match: {otherState.attackAction.ToString()} vs {attackAction.ToString()}");
            }
            if (otherState.avoidance != avoidance)
            {
                Debug.Log($"avoidance doesn't match: {otherState.avoidance.ToString()} vs {avoidance.ToString()}");
            }
            return otherState.job == job &&
            otherState.moveAction == moveAction &&
            otherState.attackAction == attackAction &&
            otherState.avoidance == avoidance;
        }


        /// <summary>
        /// Each teammate gets the flag written straight into its field, so it is not forwarded to
        /// any squadron that teammate owns.
        /// </summary>
        public void SetAvoidance(bool newValue)
        {
            avoidance = newValue;
            if (aiControl.ops.formationNode.isAssignedToOwn(FormationType.Squadron) && aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships.Count > 0)
            {
                var teammates = aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships;
                for (int i = 0; i < teammates.Count; i++)
                {
                    if (teammates[i] != aiControl.ops)
                    {
                        teammates[i].aiControl.state.avoidance = newValue;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this changes only this ship's move action.
        /// </summary>
        public void SetMoveAction(MoveActions newMoveAction)
        {
            moveAction = newMoveAction;
        }

        public MoveActions GetMoveAction()
        {
            return moveAction;
        }

        public void SetAttackAction(AttackActions newAttackAction)
        {
            attackAction = newAttackAction;
            if (aiControl.ops.formationNode.isAssignedToOwn(FormationType.Squadron) && aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships.Count > 0)
            {
                var teammates = aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships;
                for (int i = 0; i < teammates.Count; i++)
                {
                    if (teammates[i] != aiControl.ops)
                    {
                        teammates[i].aiControl.state.attackAction = newAttackAction;
                    }
                }
            }
        }

        public AttackActions GetAttackAction()
        {
            return attackAction;
        }

        public void SetJob(Job newJob)
        {
            job = newJob;
            // Propagation happens only when this ship owns a squadron with at least one ship; a
            // member that does not own the squadron changes only its own job.
            if (aiControl.ops.formationNode.isAssignedToOwn(FormationType.Squadron) && aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships.Count > 0)
            {
                var teammates = aiControl.ops.formationNode.getMyFormation(FormationType.Squadron).ships;
                for (int i = 0; i < teammates.Count; i++)
                {
                    if (teammates[i] != aiControl.ops)
                    {
                        teammates[i].aiControl.state.job = newJob;
                    }
                }
            }
        }

        public Job GetJob()
        {
            return job;
        }
    }
}
