/*
 * Completes when the mission location holds no active enemy ships other than Fighters. The
 * configured faction, looked up by numeric id in the constructor, only filters destroyed and leave
 * events before evaluate runs; capture events always run it. getTargetShips returns the same
 * non-Fighter list that evaluate checks.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using System.Collections.Generic;
using System.Linq;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class DestroyAllFactionCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public Faction faction;

        public DestroyAllFactionCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {
            if (missionConditionData != null)
            {
                // int.Parse throws when the faction parameter is missing or not a number.
                faction = mission.state.campaignPackage.factionData.getById(int.Parse(missionConditionData.parameterData.getValue("faction")));
            }
        }

        public override void evaluate()
        {
            // Fighter-class ships are left out, so Fighters that remain do not block completion.
            IList<ShipStock> stocks = JALNERO.Core.GameState.Stock.ShipStock.getStock(mission.location.activeEnemyShips).Where(x => x.getGameData<ShipData>().weightClass != WeightClass.Fighter).ToList();

            // While ships remain the state is not changed, so this condition never reports
            // Incomplete or Failed by itself.
            if (stocks.Count == 0)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }
        }

        public override void factionEventHandler(object sender, GameEventArgsOps args) {
            bool doEval = false;
            // Compares faction ids, so events about ships of other factions do not trigger
            // evaluation.
            if (args.source.databaseShip.shipStock.getFaction().factionId == faction.factionId) {
                doEval = true;
            }

            if (doEval) {
                evaluate();
            }
        }

        /// <summary>
        /// Runs evaluate on every faction change, whatever ship or faction is involved.
        /// </summary>
        public void factionCaptureEventHandler(object sender, GameEventArgsChangeFaction args) {
            evaluate();
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += factionCaptureEventHandler;
        }

        public override void deactivate() {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= factionEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= factionCaptureEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            return JALNERO.Core.GameState.Stock.ShipStock.getStock(mission.location.activeEnemyShips).Where(x => x.getGameData<ShipData>().weightClass != WeightClass.Fighter).ToList();
        }
    }
}
