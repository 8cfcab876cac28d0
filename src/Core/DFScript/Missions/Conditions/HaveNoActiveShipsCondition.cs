/*
 * A mission condition that completes once the mission location holds no player ships other than
 * stations, counting both active ships and ships in hyperspace. Activation subscribes to the ship
 * destroyed, ship leave and faction change events. Destroy and leave events re-check only when the
 * ship involved belongs to the configured faction, while any faction change triggers a re-check.
 * Deactivation removes the same three subscriptions.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;
using Random = UnityEngine.Random;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.Ship;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class HaveNoActiveShipsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor][MapsToParameter(0)]
        public Faction faction;

        /// <summary>
        /// The faction comes from the "faction" parameter as an integer id, and int.Parse throws if
        /// the value is not numeric. With null condition data the field is left unset.
        /// </summary>
        public HaveNoActiveShipsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {
            if (missionConditionData != null)
            {
                this.faction = mission.state.campaignPackage.factionData.getById(int.Parse(missionConditionData.parameterData.getValue("faction")));
            }
        }

        public override void evaluate()
        {
            // The active list is copied and the hyperspace ships are appended, so both are counted
            // together. For example, a location with one station and no other ships gives a count
            // of zero and completes.
            List<ShipStock> combinedList = new List<ShipStock>(ShipStock.getStock(mission.location.activePlayerShips));
            combinedList.AddRange(ShipStock.getStock(mission.location.hyperspacePlayerShips));

            int shipCount = 0;
            for (int i = 0; i < combinedList.Count; i++)
            {
                if (combinedList[i].getGameData<ShipData>().isStation == false)
                {
                    shipCount++; 
                }
            }
            
            // This is the only state evaluate ever sets; when ships remain, the current state is
            // left as it is.
            if (shipCount == 0)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
            }
        }
        
        /// <summary>
        /// A ship event re-checks only if the faction id of that ship's current faction equals the
        /// configured faction's id.
        /// </summary>
        public override void factionEventHandler(object sender, GameEventArgsOps args)
        {
            bool doEvaluate = false;
            if (args.source.databaseShip.shipStock.getFaction().factionId == faction.factionId)
            {
                doEvaluate = true;
            }
            
            if (doEvaluate)
            {
                evaluate();
            }
        }
        
        /// <summary>
        /// A faction change re-evaluates whichever ship or faction changed, because a capture can
        /// add or remove a counted player ship.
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

        /// <summary>
        /// Only active player ships are returned, so the hyperspace ships that evaluate counts are
        /// not included.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return ShipStock.getStock(mission.location.activePlayerShips);
        }
    }
}
