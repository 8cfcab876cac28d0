/*
 * Decides whether fighters launched from one item group's ships are attacking turrets on a second
 * group's ships. evaluate reloads both groups' created ships and asks each launched hangar group's
 * AI whether it is attacking turrets on each surviving target. It sets Complete on any match and
 * Failed once every target is destroyed. It is driven by GoalsAssigned events, which
 * itemMultipleEventHandler narrows to teams that contain a fighter launched from a source ship.
 */
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Returns true if a fighter is actively attacking turrets on ships in
    /// item group.
    /// </summary>
    public class FightersAttackingItemGroupTurretsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public ItemGroupData sourceItemGroup;

        [ExposeInEditor]
        [MapsToParameter(1)]
        public ItemGroupData itemGroupToBeAttacked;

        List<ShipStock> sourceShips = new List<ShipStock>();
        List<ShipStock> targetShips = new List<ShipStock>();               

        public FightersAttackingItemGroupTurretsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {}

        public override void evaluate()
        {
            int countDestroyed = 0;

            // Both groups are looked up on every call, so ships created after activation are
            // included.
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            targetShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToBeAttacked")].createdShips;
            
            bool test = false;
                                    
            for (int i = 0; i < targetShips.Count; i++)
            {                
                if (targetShips[i].isDestroyed())
                {
                    countDestroyed++;
                }
                else
                {
                    // Only surviving targets are checked and source ships with no ops are skipped.
                    // Every launched hangar group is asked, so the work grows with targets times
                    // source ships times launched groups.
                    for (int j = 0; j < sourceShips.Count; j++)
                    {
                        if (sourceShips[j].ops != null)
                        {
                            for (int k = 0; k < sourceShips[j].ops.hangar.hangarGroupLaunched.Count; k++)
                            {
                                if (sourceShips[j].ops.hangar.hangarGroupLaunched[k].aiControl.isAttackingTurrets(targetShips[i].ops))
                                {
                                    test = true;
                                }
                            }
                        }
                    }
                    
                }
            }

            // Failure needs at least one target and every target destroyed, so an empty target
            // group never fails and, with nothing to attack, stays Incomplete. Example: 2 targets,
            // one destroyed and one under attack, give Complete.
            if (countDestroyed > 0 && (countDestroyed >= targetShips.Count))
            {
                Debug.Log(countDestroyed);
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }
            else if (test)
            {
                Debug.Log("OK");
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }

            Debug.Log("DUNNO");
            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }

        public void itemMultipleEventHandler(object sender, GameEventArgsJobQueueItem args)
        {
            // Only the source group is needed here, to match team members to the ships they were
            // launched from.
            sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;

            bool test = false;
            
            for (int i = 0; i < args.jobQueueItem.actionTeam.members.Count; i++)
            {                                
                // Members with no launchedFrom are skipped; a single member launched from any
                // source ship is enough to rerun evaluate.
                if (args.jobQueueItem.actionTeam.members[i].launchedFrom != null && sourceShips.Contains(args.jobQueueItem.actionTeam.members[i].launchedFrom.databaseShip.shipStock ))
                {
                    test = true;
                }                
            }

            if (test)
                evaluate();
        }
        

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);

            //AiControl fires a goals assigned event when it starts attacking.
            Service<SupervisorService>.GetInstance().events.GoalsAssigned += itemMultipleEventHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.GoalsAssigned -= itemMultipleEventHandler;
        }      

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
              
    }
}
