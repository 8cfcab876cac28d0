/*
 * Tracks whether every ship created for the condition's item groups has been taken over by the
 * local player's faction. evaluate counts those ships, how many are destroyed and how many are
 * owned by factionStates.localPlayerFaction. The base itemEventHandler re-runs it when one of
 * those ships is destroyed, changes faction or leaves.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class CaptureTargetsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        public CaptureTargetsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {

        }

        public override void evaluate()
        {
            // Group keys come from missionConditionData.itemGroups, not from the editor field
            // above.
            FactionStates factionStates = mission.state.factionStates;
            int capturedCount = 0;
            int destroyedCount = 0;
            int totalCount = 0;

            for (int i = 0; i < missionConditionData.itemGroups.Count; i++) {
                List<ShipStock> createdShips = mission.missionItemGroups[missionConditionData.itemGroups[i]].createdShips;
                for (int c = 0; c < createdShips.Count; c++) {
                    totalCount++;

                    if (createdShips[c].isDestroyed()) {
                        destroyedCount++;
                    }

                    if (createdShips[c].getFaction() == factionStates.localPlayerFaction)
                    {
                        capturedCount++;
                    }
                }
            }

            // Any destroyed ship fails the condition, ahead of the capture check. With none
            // destroyed, four ships of which three are captured give Incomplete, and all four give
            // Complete. When the groups have no created ships, 0 equals 0 and the result is
            // Complete.
            if (destroyedCount > 0) {
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }

            if (capturedCount == totalCount) {
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }

            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);

            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            // ShipChangeFaction binds to the GameEventArgsChangeFaction overload of
            // itemEventHandler, and the other two events bind to the GameEventArgsOps one.
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
        }

        public override void deactivate() {
            onDeactivate();

            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
