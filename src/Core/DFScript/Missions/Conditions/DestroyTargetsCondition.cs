/*
 * Checks whether every ship created for the item groups in missionConditionData has been destroyed
 * or has come under the local player faction. evaluate counts both outcomes against the total and
 * sets Complete or Incomplete, never Failed. activate hooks the inherited itemEventHandler to ship
 * destroyed and faction change events so that kills and captures trigger a recount, and deactivate
 * unhooks both.
 */
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Condition which is fulfilled when all ships in item group are destroyed.
    /// </summary>    
    public class DestroyTargetsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        public DestroyTargetsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base (mission, missionConditionData)
        {
                      
        }

        public override void evaluate()
        {
            int countDestroyed = 0;
            int totalCount = 0;
            FactionStates factionStates = mission.state.factionStates;

            // Groups are read afresh on each call, so ships created after activation join the
            // total.
            for (int j = 0; j < missionConditionData.itemGroups.Count; j++)
            {
                List<ShipStock> group = mission.missionItemGroups[missionConditionData.itemGroups[j]].createdShips;

                for (int i = 0; i < group.Count; i++)
                {                    
                    
                    totalCount++;

                    // A captured ship counts the same as a destroyed one. Example: 3 ships, one
                    // destroyed and one taken by the player, give 2 of 3 and the condition stays
                    // Incomplete.
                    if (group[i].isDestroyed() || group[i].getFaction() == factionStates.localPlayerFaction)
                    {
                        countDestroyed++;                        
                    }                    
                }
            }

            Debug.Log("Evaluating destroyed ships: " + countDestroyed.ToString() + " destroyed / " + totalCount.ToString() + "total");

            // The test uses >=, so groups with no created ships give 0 >= 0 and complete at once.
            if (countDestroyed >= totalCount)
            {                
                setConditionCompletionState(ConditionCompletionState.Complete);
            }
            else
            {
                setConditionCompletionState(ConditionCompletionState.Incomplete);
            }     
        }
        
        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);            

            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            // ShipChangeFaction is needed because a capture alone satisfies the check in evaluate
            // without any ship being destroyed.
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += itemEventHandler;
        }

        public override void deactivate()
        {            
            onDeactivate();

            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= itemEventHandler;
        }      

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }

    }

}
