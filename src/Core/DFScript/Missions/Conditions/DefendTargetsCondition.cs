/*
 * Tracks ships of the condition's item groups that must get away: the condition fails as soon as
 * any of them is destroyed and completes when every one has status Hyperspace. The base
 * itemEventHandler re-runs evaluate when one of those ships is destroyed or leaves.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;

using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class DefendTargetsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        public DefendTargetsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {

        }

        public override void evaluate() {
            int destroyedCount = 0;
            int safeCount = 0;
            int totalCount = 0;

            for (int i = 0; i < missionConditionData.itemGroups.Count; i++) {
                Debug.Log("EVAL: " + missionConditionData.itemGroups[i]);
                // Group keys come from missionConditionData.itemGroups, not from the editor field.
                List<ShipStock> createdShips = mission.missionItemGroups[missionConditionData.itemGroups[i]].createdShips;
                for (int c = 0; c < createdShips.Count; c++) {
                    totalCount++;

                    if (createdShips[c].isDestroyed()) {
                        destroyedCount++;
                        // The continue keeps a destroyed ship out of safeCount, since its
                        // destruction already decides the result.
                        continue;
                    }

                    if (createdShips[c].getStatus() == StockItemStatus.Hyperspace)
                    {
                        safeCount++;
                    }
                }
            }

            if (destroyedCount > 0) {
                //Destroyed.
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }

            // Three ships with two in Hyperspace give Incomplete, and all three give Complete.
            // With no created ships, 0 equals 0, so the result is Complete.
            if (safeCount == totalCount) {
                //Safe.
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }

            //Neither.
            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
        }

        public override void deactivate() {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
