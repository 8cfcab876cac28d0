/*
 * Collects a battle report for one mission at one star system, recording destroyed ships from the
 * supervisor's ShipDestroyed event. init must run first: it creates the report and clears the
 * finalised flag, and events that arrive before it are ignored because the report is still null.
 * finaliseBattleReport closes the report, after which further events are ignored until the next
 * init. The service subscribes in its constructor and does not unsubscribe here.
 */
using System.Collections.Generic;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    public class BattleReportService : Service<BattleReportService>
    {
        public Mission mission;
        public OperationsControl station;
        public List<OperationsControl> controlPoints;
        public List<Faction> attackers  = new List<Faction>();
        public List<Faction> defenders = new List<Faction>();
        
        public StarSystem location;
        public float missionStart;

        /// <summary>
        /// Null until init, which replaces it with a new report for each mission.
        /// </summary>
        BattleReport battleReport;
        bool battleReportFinalised = false;
        
        public BattleReportService()
        {
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += shipDestroyed;
        }

        
        /// <summary>
        /// Adds a ship that switched faction to the battle report
        /// while the report is not finalised.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void shipChangeFaction(object sender, GameEventArgsChangeFaction e)
        {
            ShipStock switchedShip =  e.ops.databaseShip.shipStock;
            
            if (battleReport != null && switchedShip != null && !battleReportFinalised)
            {
                battleReport.addSwitchedStartingShip(switchedShip);
            }
        }

        void shipDestroyed(object sender, GameEventArgsOps e)
        {
            // Ships that have no stock record, or that arrive outside the window between init and
            // finalise, are not added.
            ShipStock destroyedShip =  e.source.databaseShip.shipStock;

            if (battleReport != null && destroyedShip != null && !battleReportFinalised)
            {
                battleReport.addDestroyedShip(destroyedShip);
            }
        }


        public void init(Mission mission, StarSystem location)
        {
            this.mission = mission;
            this.location = location;
            // Holds Time.time at init, so elapsed mission time is Time.time minus this value.
            this.missionStart = Time.time;
            this.battleReport = new BattleReport(location, this.mission);
            this.battleReportFinalised = false;
        }

        public void finaliseBattleReport()
        {
            battleReport.finalise();
            battleReportFinalised = true;
        }
        
        public BattleReport getBattleReport()
        {
            return battleReport;
        }
    }
}
