/*
 * A condition that completes once another objective, named by the "missionObjective" parameter, is
 * Complete. It evaluates right after activation, so an objective that is already complete counts.
 * After that it re-evaluates whenever a MissionConditionStateChange event comes from a condition
 * whose refName matches.
 */
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class ObjectiveCompleteCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to activate")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
        
        public ObjectiveCompleteCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {}

        public override void evaluate()
        {
            // The objective is looked up in mission.objectives by the refName stored in the
            // parameter.
            if (mission.objectives[missionConditionData.parameterData.getValue("missionObjective")].getConditionCompletionState() == ConditionCompletionState.Complete)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
            }
        }

        private void missionConditionStateChangeEventHandler(object sender, MissionConditionArgs e)
        {
            if (e.missionCondition.getRefName() == missionConditionData.parameterData.getValue("missionObjective"))
            {
                this.evaluate();
            }
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += missionConditionStateChangeEventHandler;
            
            // The objective may have completed before this subscription existed, so its state is
            // checked once right away.
            evaluate();
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= missionConditionStateChangeEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            return new List<ShipStock>();
        }
    }
}
