/*
 * A mission condition that checks whether the carriers of a source item group have their fighters
 * home or docking. It completes when any source ship with ops has no launched hangar groups, or
 * has at least one launched group whose AI is docking to it; otherwise it is Incomplete.
 * Re-evaluation is driven by GoalsAssigned events whose action team includes a member launched
 * from one of the source ships.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class ItemGroupDockingFightersCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor][MapsToParameter(0)]
        public ItemGroupData sourceItemGroup;
        /// <summary>
        /// The list is refreshed from the mission's item groups on each evaluate and handler call,
        /// looked up by the refName held in the "sourceItemGroup" parameter.
        /// </summary>
        private List<ShipStock> sourceShips = new List<ShipStock>();
        private List<ShipStock> targetShips = new List<ShipStock>();

        public ItemGroupDockingFightersCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {
        }

        public override void evaluate()
        {
            int shipsFailedCount = 0;
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            bool foundSrc = false;
            for (int s = 0; s < sourceShips.Count; s++)
            {
                // Ships without ops have no hangar to inspect and are skipped.
                if (sourceShips[s].ops != null)
                {
                    // A source ship with nothing launched counts as found, so a group whose
                    // carriers never launched completes as soon as this runs.
                    if (sourceShips[s].ops.hangar.hangarGroupLaunched.Count == 0)
                    {
                        foundSrc = true;
                    }
                    else
                    {
                        // Every launched group is checked, and one group docking to its own
                        // carrier is enough.
                        for (int j = 0; j < sourceShips[s].ops.hangar.hangarGroupLaunched.Count; j++)
                        {
                            if (sourceShips[s].ops.hangar.hangarGroupLaunched[j].aiControl.isDocking(sourceShips[s].ops))
                            {
                                foundSrc = true;
                            }
                        }
                    }
                }
            }

            if (shipsFailedCount > 0 && shipsFailedCount >= sourceShips.Count)
            {
                setConditionCompletionState(ConditionCompletionState.Failed);
            }
            else if (foundSrc)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
            }
            else
            {
                setConditionCompletionState(ConditionCompletionState.Incomplete);
            }
        }

        public void itemSingleGroupEventHandler(object sender, GameEventArgsJobQueueItem args)
        {
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            bool assigned = false;
            for (int s = 0; s < args.jobQueueItem.actionTeam.members.Count; s++)
            {
                // Members that were not launched from a ship have a null launchedFrom and are
                // skipped. For the others, the carrier's ShipStock is looked up in the source
                // list.
                if (args.jobQueueItem.actionTeam.members[s].launchedFrom != null && sourceShips.Contains(args.jobQueueItem.actionTeam.members[s].launchedFrom.databaseShip.shipStock))
                {
                    assigned = true;
                }
            }

            if (assigned)
            {
                evaluate();
            }
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.GoalsAssigned += itemSingleGroupEventHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.GoalsAssigned -= itemSingleGroupEventHandler;
        }

        /// <summary>
        /// This returns the ships of the condition's own item groups, not those of the source
        /// group.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
