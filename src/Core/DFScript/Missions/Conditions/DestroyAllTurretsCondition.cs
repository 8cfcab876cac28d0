/*
 * Decides whether the mission's turret objective is met by scanning the ships created for the item
 * groups listed in missionConditionData. evaluate adds up the turrets attached to each listed ship
 * not owned by the local player faction, counts destroyed listed ships, and then sets Failed,
 * Complete or Incomplete. activate subscribes the inherited itemEventHandler to ship destroyed,
 * ship leave, turret destroyed and faction change events so the check can be rerun as the fleet
 * changes. deactivate removes the same four subscriptions.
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

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Condition which is fulfilled when all turrets on all ships are destroyed.
    /// </summary>   
    public class DestroyAllTurretsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        public DestroyAllTurretsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {                       
        }        

        public override void evaluate()
        {
            int countDestroyed = 0;
            int countRemaining = 0;

            FactionStates factionStates = mission.state.factionStates;

            // Ships are read from each group's createdShips on every call, so ships created after
            // activation are included. Example: an enemy ship with 3 turrets and a player-owned
            // ship with 2 turrets give countRemaining 3.
            for (int j = 0; j < missionConditionData.itemGroups.Count; j++)
            {
                List<ShipStock> group = mission.missionItemGroups[missionConditionData.itemGroups[j]].createdShips;

                for (int i = 0; i < group.Count; i++)
                {
                    // Turrets on ships held by the local player faction are left out, so capturing
                    // a ship takes its turrets out of the count.
                    if (group[i].getFaction() != factionStates.localPlayerFaction)
                    {
                        countRemaining += group[i].getAllAttached<TurretStock>().Count;                        
                    }

                    if (group[i].isDestroyed())
                    {
                        countDestroyed++;
                    }                    
                }
                
            }

            // The destroyed check runs first, so one destroyed ship in any listed group fails the
            // condition even when countRemaining is 0.
            if (countDestroyed > 0)
            {
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }            

            // No listed groups, or groups with no created ships, also give 0 here and complete at
            // once.
            if (countRemaining == 0)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }

            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }
        
        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);            

            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.TurretDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += itemEventHandler;
        }

        public override void deactivate()
        {            
            onDeactivate();

            // These removals must mirror the subscriptions in activate; a handler left attached
            // would keep rerunning the check after deactivation.
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.TurretDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= itemEventHandler;
        }      

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }

    }
}   
