/*
 * Completes once other mission objectives and triggers, named by refName in comma-separated
 * parameters, have been resolved, which means they reported a state other than Incomplete. It
 * listens to MissionConditionStateChange, records each listed refName the first time it resolves,
 * and re-evaluates. With the any parameter set one resolved name is enough; otherwise all are
 * needed. The recorded names are its saved state, written by getConditionState and restored by
 * setConditionState.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Supervisor;
using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using System.Linq;
using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData;
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class ConditionResolvedCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objectives that must be resolved.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objectives")]
        public List<DFScriptController.ObjectiveData> missionObjectives;

        [ExposeInEditor]
        [DustFleetEditorDoc("The triggers that must be resolved.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objectives")]
        public List<DFScriptController.TriggerData> missionTriggers;

        [ExposeInEditor]
        [DustFleetEditorDoc("Tick to pass if any one condition is resolved.")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objectives")]
        public bool any;

        string objectivesParam;
        string triggersParam;
        string[] objectivesParamSplit;
        string[] triggersParamSplit;

        bool requiresAny;

        /// <summary>
        /// The handler never removes a name once added, so a condition that later returns to
        /// Incomplete still counts as resolved.
        /// </summary>
        public List<string> resolvedConditions = new List<string>();

        public ConditionResolvedCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {
            if (missionConditionData != null)
            {
                objectivesParam = missionConditionData.parameterData.getValue("missionObjectives");
                if (objectivesParam != null)
                {
                    // Empty entries from stray commas are dropped, and a missing parameter yields
                    // an empty array, so that list adds no requirement.
                    objectivesParamSplit = objectivesParam.Split(',', StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    objectivesParamSplit = new string[] { };
                }

                triggersParam = missionConditionData.parameterData.getValue("missionTriggers");
                if (triggersParam != null)
                {
                    triggersParamSplit = triggersParam.Split(',', StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    triggersParamSplit = new string[] { };
                }

                // A missing or unparsable any parameter means all listed conditions are required.
                if (!bool.TryParse(missionConditionData.parameterData.getValue("any"), out requiresAny)) { requiresAny = false; }
            }
        }

        public override void evaluate()
        {
            Debug.Log("EVALUATING CONDITIONSRESOLVED");
            bool anyUnresolved = false;
            bool anyResolved = false;

            for (int i = 0; i < objectivesParamSplit.Length; i++)
            {
                if (!resolvedConditions.Contains(objectivesParamSplit[i]))
                {
                    anyUnresolved = true;
                    Debug.Log("Unresolved: " + mission.objectives[objectivesParamSplit[i]].getRefName());
                }
                else
                {
                    anyResolved = true;
                }
            }

            for (int i = 0; i < triggersParamSplit.Length; i++)
            {
                if (!resolvedConditions.Contains(triggersParamSplit[i]))
                {
                    anyUnresolved = true;
                    Debug.Log("Unresolved: " + mission.triggers[triggersParamSplit[i]].getRefName());
                }
                else
                {
                    anyResolved = true;
                }
            }

            //Get the correct pass logic.
            if (requiresAny)
            {
                // With any set, one resolved name is enough; if no names are listed at all, the
                // condition never completes in this mode.
                if (anyResolved)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                    return;
                }
            }
            else
            {
                // In all-required mode, empty lists complete at once. For example, objectives
                // "A,B" with only A resolved leave anyUnresolved true and change nothing; once B
                // resolves, the condition completes. Neither mode sets Incomplete or Failed, so
                // unmet requirements leave the previous state in place.
                if (!anyUnresolved)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                    return;
                }
            }
        }


        private void missionConditionStateChangeEventHandler(object sender, MissionConditionArgs e)
        {
            Debug.Log("Resolved condition check...");
            if (objectivesParamSplit.Contains(e.missionCondition.getRefName()) || triggersParamSplit.Contains(e.missionCondition.getRefName()))
            {
                if (!resolvedConditions.Contains(e.missionCondition.getRefName()))
                {
                    // Complete and Failed both count as resolved.
                    if (e.missionCondition.getConditionCompletionState() != ConditionCompletionState.Incomplete) 
                    {
                        resolvedConditions.Add(e.missionCondition.getRefName());
                        Debug.Log("Resolved: " + e.missionCondition.getRefName());
                    }
                    else
                    {
                        Debug.Log("Unresolved: " + e.missionCondition.getRefName());
                    }
                }

                // Evaluation runs for every event about a listed name, including Incomplete ones
                // and names already recorded.
                evaluate();
            }
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);
            // Subscribing before the first evaluate means that a completion there, which
            // deactivates the condition, removes this handler again. The immediate evaluate also
            // lets names restored by setConditionState complete the condition without waiting for
            // an event.
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += missionConditionStateChangeEventHandler;
            Debug.Log("LISTENING...");


            evaluate();
        }

        public override void deactivate() {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= missionConditionStateChangeEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            // No ships are tied to this condition.
            return new List<ShipStock>();
        }

        public override MissionConditionStateData getConditionState()
        {
            MissionConditionStateData stateData = new MissionConditionStateData();
            stateData.stateDataStr = new List<string>();

            for (int i = 0; i < resolvedConditions.Count; i++)
            {
                stateData.stateDataStr.Add(resolvedConditions[i]);
            }

            return stateData;
        }

        public override void setConditionState(MissionConditionStateData conditionState)
        {
            // Replaces the recorded names with the saved list rather than merging the two.
            resolvedConditions.Clear();

            for (int i = 0; i < conditionState.stateDataStr.Count; i++)
            {
                resolvedConditions.Add(conditionState.stateDataStr[i]);
            }
        }
    }
}
