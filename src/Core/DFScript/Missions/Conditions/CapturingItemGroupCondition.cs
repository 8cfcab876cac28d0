/*
 * Completes when any ship of a source item group is, according to its aiControl, capturing any
 * ship of a target item group, and fails when the target ships are all destroyed. Both groups are
 * named by parameters. evaluate reloads the groups' created ships on each run. It is triggered by
 * CaptureOrderGiven events whose selected ships include a source ship.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState.Stock;
using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;

using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class CapturingItemGroupCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public ItemGroupData sourceItemGroup;

        [ExposeInEditor]
        [MapsToParameter(1)]
        public ItemGroupData itemGroupToBeCaptured;

        /// <summary>
        /// These hold references to the mission's createdShips lists, replaced on each evaluate,
        /// rather than separate lists.
        /// </summary>
        List<ShipStock> sourceShips = new List<ShipStock>();
        List<ShipStock> targetShips = new List<ShipStock>();

        public CapturingItemGroupCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {
        }

        public override void evaluate()
        {
            int destroyedShipCount = 0;

            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            targetShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToBeCaptured")].createdShips;

            bool anyCapturing = false;

            for (int i = 0; i < sourceShips.Count; i++) {
                // Source ships with no ops are skipped, so if none has ops, destroyedShipCount
                // stays zero and the condition cannot fail.
                if (sourceShips[i].ops != null)
                {
                    destroyedShipCount = 0;
                    for (int c = 0; c < targetShips.Count; c++) {
                        // Destroyed targets are counted again for each source ship that has ops,
                        // after the count is reset, so each one counts once.
                        if (targetShips[c].isDestroyed()) {
                            destroyedShipCount++;
                            continue;
                        }

                        if (sourceShips[i].ops.aiControl.isCapturing(targetShips[c].ops))
                        {
                            anyCapturing = true;
                        }
                    }
                }
            }

            // Failure outranks capturing: with two target ships both destroyed the count is 2,
            // which meets 2, so the state is Failed. Requiring a count above zero keeps an empty
            // target group from failing.
            if (destroyedShipCount > 0 && destroyedShipCount >= targetShips.Count)
            {
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }

            // Destroyed targets are skipped before the isCapturing call, so only live targets can
            // set this.
            if (anyCapturing)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }

            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }

        public void itemMultipleEventHandler(object sender, GameEventArgsOrderInfo args)
        {
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;

            bool doEval = false;
            // Only orders that include a ship of the source group lead to evaluation; all other
            // orders are ignored.
            for (int i = 0; i < args.selectedOps.Count; i++) {
                if (sourceShips.Contains(args.selectedOps[i].databaseShip.shipStock)) {
                    doEval = true;
                }
            }

            if (doEval) {
                evaluate();
            }
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.CaptureOrderGiven += itemMultipleEventHandler;
        }

        public override void deactivate() {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.CaptureOrderGiven -= itemMultipleEventHandler;
        }

        /// <summary>
        /// Returns ships from the condition data's itemGroups rather than from the two parameter
        /// groups.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
