/*
 * Wraps a mission condition as a named objective and forwards activation, evaluation, state and
 * completion calls to the wrapped condition. It adds a reference name and display text from the
 * objective data, localized through translation keys with the data's display name as fallback.
 * Because it implements the condition interface itself, it can be used wherever a condition is
 * expected while the inner condition does the tracking.
 */
using JALNERO.Core.DFScript.Common;
namespace JALNERO.Core.DFScript.Missions.Objective
{
    using static Data.DFScript.DFScriptController;
    using static Data.GameState.StateData.TacticalStateData.MissionStateData;
    using JALNERO.Core.Database.Localization;
    using System.Collections.Generic;
    
    
    using JALNERO.Core.GameState.Stock;
    
    public class MissionObjective : IMissionObjective, IMissionCondition, IDFEventEmitter
    {
        /// <summary>
        /// The condition doing the real work; every lifecycle, evaluation and state call delegates
        /// to it.
        /// </summary>
        private IMissionCondition condition;
        private ObjectiveData missionObjectiveData;
        private Mission mission;

        public MissionObjective(IMissionCondition newCondition, Mission newMission, ObjectiveData newMissionObjectiveData)
        {
            this.condition = newCondition;
            this.mission = newMission;
            this.missionObjectiveData = newMissionObjectiveData;
        }

        public string getRefName()
        {
            return missionObjectiveData.refName;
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

        public void setConditionCompletionState(ConditionCompletionState state)
        {
            condition.setConditionCompletionState(state);
        }

        public string getText()
        {

            // Uses the mission's translation key for this objective, then appends a space and the
            // condition's progress text; when progress text is empty the result ends in a trailing
            // space.
            return Localize.GetText(mission.missionData.getObjectiveTranslationKey(this.missionObjectiveData.refName) + "/displayName", this.missionObjectiveData.displayName) + " " + getProgressText(); 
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
            return condition.isActiveAtStart();;
        }

        public void onActivate(bool withoutEvents = false)
        {
            condition.onActivate(withoutEvents);
        }

        /// <summary>
        /// The persist argument is ignored; completion is always passed on with persist false, and
        /// onFail below does the same.
        /// </summary>
        public void onComplete(bool persist = false)
        {
            condition.onComplete(false);
        }

        public void onDeactivate()
        {
            condition.onDeactivate();
        }

        public void onFail(bool persist = false)
        {
            condition.onFail(false);
        }

        public string[] getEventNames()
        {
            return new string[] { "onActivate", "onDeactivate", "onComplete", "onFail" };
        }
        public MissionConditionStateData getConditionState()
        {
            return condition.getConditionState();
        }

        public void setConditionState(MissionConditionStateData conditionState)
        {
            condition.setConditionState(conditionState);
        }
        public string getProgressText()
        {
            return condition.getProgressText();
        }

        /// <summary>
        /// Unlike getText, this uses the objective data's own translation key and leaves out the
        /// progress text.
        /// </summary>
        public string getDisplayName()
        {
            return Localize.GetText(this.missionObjectiveData.getTranslationKey("displayName"), this.missionObjectiveData.displayName);
        }
    }
}
