/*
 * Fails the condition once the player has no non-station ship left at the mission location,
 * whether active or in hyperspace. evaluate only ever sets Failed and leaves the completion state
 * unchanged while ships remain. Destroy and leave events trigger it only for ships of the
 * configured faction, while any faction change triggers it unconditionally.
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
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Returns true if the number of ships belonging to the player faction
    /// is greater than 0.
    /// </summary>
    
    public class HaveAtLeastOneShipCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public Faction faction;

        public HaveAtLeastOneShipCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base (mission, missionConditionData)
        {
            if (missionConditionData != null)
            {
                // The faction id is read with int.Parse, so a missing or non-numeric parameter
                // throws here instead of falling back to a default.
                faction = mission.state.campaignPackage.factionData.getById(int.Parse(missionConditionData.parameterData.getValue("faction")));
            }            
        }

        public override void evaluate()
        {                  
            // Counts the location's player ship lists rather than the configured faction, which
            // only filters events in factionEventHandler. Example: one station plus one fighter in
            // hyperspace give countSurvived 1 and no change of state.
            List<ShipStock> shipStock = new List<ShipStock>(ShipStock.getStock(mission.location.activePlayerShips));
            shipStock.AddRange(ShipStock.getStock(mission.location.hyperspacePlayerShips));

            int countSurvived = 0;
            for (int i = 0; i < shipStock.Count; i++)
            {
                if (!shipStock[i].getGameData<JALNERO.Core.Data.Ship.ShipData>().isStation)
                {
                    countSurvived++;
                }
            }

            if (countSurvived == 0)
            {                
                setConditionCompletionState(ConditionCompletionState.Failed);
            }
        }

        public override void factionEventHandler(object sender, GameEventArgsOps args)
        {
            bool test = false;

            // Faction ids are compared, not Faction references.
            if (args.source.databaseShip.shipStock.getFaction().factionId == faction.factionId)
            {
                test = true;
            }

            if (test)
                evaluate();
        }

        /// <summary>
        /// Any change of faction reruns evaluate, because a capture can take the player's last ship
        /// without a destroy or leave event.
        /// </summary>
        public void factionCaptureEventHandler(object sender, GameEventArgsChangeFaction args)
        {            
            evaluate();
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += factionCaptureEventHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= factionCaptureEventHandler;
        }      

        public override IList<ShipStock> getTargetShips()
        {
            // Returns only the active player ships; ships in hyperspace count in evaluate but are
            // not included here.
            return GameState.Stock.ShipStock.getStock(mission.location.activePlayerShips);
        }
    }
}
