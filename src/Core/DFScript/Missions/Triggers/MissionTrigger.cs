/*
 * Wraps a mission condition as a trigger and delegates lifecycle, evaluation and completion state
 * to the inner condition. On completion and failure it passes the trigger data's persistant flag
 * to the condition in place of the caller's argument. Unlike the objective wrapper, it exposes no
 * saved condition state or progress text: the getter returns null, the setter does nothing and the
 * progress text is empty. Those state members are virtual so subclasses can supply them.
 */
using JALNERO.Core.DFScript.Common;
namespace JALNERO.Core.DFScript.Missions.Triggers
{
    using static Data.DFScript.DFScriptController;
    using static Data.GameState.StateData.TacticalStateData.MissionStateData;
    using System.Collections.Generic;
    
    
    using JALNERO.Core.GameState.Stock;
    
    public class MissionTrigger : IMissionTrigger, IMissionCondition, IDFEventEmitter
    {
        private IMissionCondition condition;
        private TriggerData missionObjectiveData;
        private Mission mission;
        private bool persistant = true;

        public MissionTrigger(IMissionCondition newCondition, Mission newMission, ConditionData newMissionObjectiveData)
        {
            this.condition = newCondition;
            this.mission = newMission;
            // The cast throws InvalidCastException if the data passed in is not TriggerData.
            this.missionObjectiveData = (TriggerData)newMissionObjectiveData;
           
        }

        public IList<ShipStock> getTargetShips()
        {
            return condition.getTargetShips();
        }

        public void activate(bool withoutEvents = false)
        {
            condition.activate(withoutEvents);
        }

        public void continuousEvaluate()
        {
            condition.continuousEvaluate();
        }

        public void deactivate()
        {
            condition.deactivate();
        }

        public void evaluate()
        {
            condition.evaluate();
        }

        public IMissionCondition getCondition()
        {
            return condition;
        }

        public ConditionCompletionState getConditionCompletionState()
        {
            return condition.getConditionCompletionState();
        }

        public bool isActive()
        {
            return condition.isActive();
        }

        public bool wasActive()
        {
            return condition.wasActive();
        }

        public bool isActiveAtStart()
        {
            return condition.isActiveAtStart();
        }

        public void onActivate(bool withoutEvents = false)
        {
            condition.onActivate(withoutEvents);
        }

        public void onComplete(bool persist = false)
        {
            // The persist argument is ignored; the trigger data's persistant setting decides, and
            // onFail below does the same.
            condition.onComplete(this.missionObjectiveData.persistant);
        }

        public void onDeactivate()
        {
            condition.onDeactivate();
        }

        public void onFail(bool persist = false)
        {
            condition.onFail(this.missionObjectiveData.persistant);
        }

        public void setConditionCompletionState(ConditionCompletionState state)
        {
            condition.setConditionCompletionState(state);
        }
        /// <summary>
        /// Returns null rather than the inner condition's state; the setter below discards its
        /// argument, so neither reaches the wrapped condition.
        /// </summary>
        public virtual MissionConditionStateData getConditionState()
        {
            return null;
        }

        public virtual void setConditionState(MissionConditionStateData conditionState)
        {
        }
        public string[] getEventNames()
        {
            return new string[] { "onActivate", "onDeactivate", "onComplete", "onFail" };
        }

        public string getProgressText()
        {
            return "";
        }

        public string getRefName()
        {
            return this.missionObjectiveData.refName;
        }
    }
}
