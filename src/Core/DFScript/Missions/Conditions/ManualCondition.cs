/*
 * A condition whose state is never changed from within: evaluate does nothing and activation
 * subscribes to no events, so completion or failure must be set on it from outside.
 */
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    [DustFleetEditorDoc("An objective that can only be completed by script command. Useful for showing a general objective you may want to set as complete or fail as part of the mission story.")]
    public class ManualCondition : BaseMissionCondition, IMissionCondition
    {
        /// <summary>
        /// No parameters are read, so the condition data is only passed to the base class.
        /// </summary>
        public ManualCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) 
        {
            
        }

        public override void evaluate() { }

        private void missionConditionStateChangeEventHandler(object sender, MissionConditionArgs e)
        {
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
        }

        public override void deactivate()
        {
            onDeactivate();
        }

        /// <summary>
        /// It targets no ships, so an empty list is returned.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return new List<ShipStock>();
        }
    }
}
