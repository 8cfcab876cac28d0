/*
 * Shows the local player's resource income split into stations, ships and locations, and upkeep
 * split into stations and ships. The labels are refreshed at Start and whenever turn processing
 * completes or station port fitting fires, and the handlers are removed on destroy.
 */
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using TMPro;

namespace JALNERO.UI.CampaignManager
{
    public class ResourceBreakdownController : MonoBehaviour
    {
        public TextMeshProUGUI stationProduction;
        public TextMeshProUGUI shipProduction;
        public TextMeshProUGUI locationProduction;
        public TextMeshProUGUI stationCost;
        public TextMeshProUGUI shipCost;

        // Use this for initialization
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting += turnIncrementHandler;
            stationProduction.text = "0";
            stationCost.text = "0";
            shipCost.text = "0";
            turnIncrementHandler(null, null);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting -= turnIncrementHandler;
        }

        /// <summary>
        /// The event arguments are ignored, so Start can call this with nulls to fill the labels at
        /// once.
        /// </summary>
        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            JALNERO.Core.GameState.FactionStates fm = Service<SupervisorService>.GetInstance().match.state.factionStates;
            JALNERO.Core.GameState.ResourceInfo value = fm.getIncomingResources(fm.localPlayerFaction);
            JALNERO.Core.GameState.ResourceInfo cost = fm.getUpkeepResourceCost(fm.localPlayerFaction);
            
            stationProduction.text = value.stations.ToString();
            shipProduction.text = value.ships.ToString();
            locationProduction.text = value.locations.ToString();
            stationCost.text = cost.stations.ToString();
            shipCost.text = cost.ships.ToString();
        }

    }
}
