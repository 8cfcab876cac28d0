/*
 * A mission condition that completes when any ship in the source item group is launching fighters
 * or already has at least one launched hangar group, and is otherwise Incomplete. Activation
 * subscribes to LaunchStart, and the handler re-evaluates only when the launching ship belongs to
 * the source group.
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
    public class ItemGroupLaunchingFightersCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor][MapsToParameter(0)]
        public ItemGroupData sourceItemGroup;
        private List<ShipStock> sourceShips = new List<ShipStock>();
        private List<ShipStock> targetShips = new List<ShipStock>();
        public ItemGroupLaunchingFightersCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {
        }

        public override void evaluate()
        {
            int shipsFailedCount = 0;
            // The list is re-read each time from the group's created ships, keyed by the refName
            // in the "sourceItemGroup" parameter.
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips; 
            bool foundSrc = false;
            for (int s = 0; s < sourceShips.Count; s++)
            {
                // Ships without ops have no hangar and cannot count as launching.
                if (sourceShips[s].ops != null)
                {
                    // A launch in progress and fighters already out both count, so the condition
                    // stays Complete after the launch finishes while groups are still out.
                    if (sourceShips[s].ops.hangar.isLaunching() || sourceShips[s].ops.hangar.hangarGroupLaunched.Count > 0)
                    {
                        foundSrc = true;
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
        public void itemSingleGroupEventHandler(object sender, GameEventArgsOps args)
        {
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            bool assigned = false;
            // The source ship of the event is matched against the source group's ShipStock list.
            if (sourceShips.Contains(args.source.databaseShip.shipStock))
            {
                assigned = true;
            }

            if (assigned)
            {
                evaluate();
            }
        }
        
        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.LaunchStart += itemSingleGroupEventHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.LaunchStart -= itemSingleGroupEventHandler;

        }
        
        /// <summary>
        /// This returns the ships of the condition's item groups rather than the source group.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
