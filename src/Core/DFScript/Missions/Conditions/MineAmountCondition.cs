/*
 * Tracks ore dropped for one faction and completes when the running total reaches the required
 * amount. The constructor parses the amount and the faction id from the parameters. Each ore drop
 * event for that faction adds to the total, raises a progress change and re-evaluates, and
 * getProgressText shows the total as gathered over required.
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
    public class MineAmountCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor][MapsToParameter(0)]
        public float amountRequired;
        [ExposeInEditor][MapsToParameter(1)][ValidationIsRequiredField]
        public Faction forFaction;
        /// <summary>
        /// These parsed copies are what the condition uses, and the total is only ever added to,
        /// never reset, here.
        /// </summary>
        float test_amountRequired;
        int test_amountGathered;
        Faction test_factionRequired;

        public MineAmountCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) 
        {
            if (missionConditionData != null)
            {
                // If the amount cannot be parsed it becomes 0, so the first matching ore drop
                // completes the condition.
                if (float.TryParse(missionConditionData.parameterData.getValue("amountRequired"),
                        out test_amountRequired) ==
                    false)
                {
                    test_amountRequired = 0;
                }

                int test_factionRequiredID;
                if (int.TryParse(missionConditionData.parameterData.getValue("forFaction"),
                        out test_factionRequiredID) ==
                    false)
                {
                    // If the faction id is missing or not numeric, the local player's faction is
                    // used.
                    test_factionRequiredID = mission.state.factionStates.localPlayerFaction.factionId;
                }

                test_factionRequired = mission.state.campaignPackage.factionData.getById(test_factionRequiredID);
            }
        }

        public override void evaluate()
        {
             // The int total is compared with a float. For example, with 10.5 required, a total of
             // 10 does not complete but 11 does.
             if (test_amountGathered >= test_amountRequired) { setConditionCompletionState(ConditionCompletionState.Complete); }
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.OreDrop += oreDropHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.OreDrop -= oreDropHandler;
        }

        void oreDropHandler(object sender, GameEventArgsOreDrop e)
        {
            // The event's faction is compared with the faction resolved in the constructor using
            // ==.
            if (e.faction == test_factionRequired)
            {
                test_amountGathered += e.amount;
                Service<SupervisorService>.GetInstance().events.FireMissionConditionProgressChange(this);
                evaluate();
            }
        }

        public override string getProgressText()
        {
            return "(" + test_amountGathered + " / " + test_amountRequired + ")";
        }

        public override IList<ShipStock> getTargetShips()
        {
            return new List<ShipStock>();
        }
    }
}
