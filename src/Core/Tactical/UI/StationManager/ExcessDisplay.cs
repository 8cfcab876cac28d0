/*
 * Shows, per ship type, how many more ships the local player has now than at the start of the
 * battle, and flags an excess when the mission does not allow extra ships. The starting counts are
 * taken once in Awake from the battle report. The current counts are rebuilt by updateItems on
 * enable and after every build queue change, ship destruction and faction change received while
 * enabled. Each type gets one ExcessItem that is created the first time its count is above the
 * start and reused after that. The full difference table, including zero and negative entries, is
 * also passed to buildQueuesUI.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Tactical.StationManager;
using UnityEngine;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;
using TMPro;
using JALNERO.UI;

namespace JALNERO.Core.Tactical.UI.StationManager
{
    public class ExcessDisplay : MonoBehaviour
    {
        public ExcessItem excessItemTemplate;
        public BuildQueuesUI buildQueuesUI;

        private BattleReport battleReport;
        private JALNERO.Core.GameState.State state;
        private Dictionary<ShipData, int> currentCountsByType;
        private Dictionary<ShipData, int> startingCountsByType;
        private Dictionary<ShipData, int> differencesByType;
        
        public GameObject warningSymbol;
        public TextMeshProUGUI shipCount;

        /// <summary>
        /// One row per ship type, created lazily from the hidden template and never removed; rows
        /// with no excess are hidden by ExcessItem.manualUpdate.
        /// </summary>
        private Dictionary<ShipData, ExcessItem> itemList = new Dictionary<ShipData, ExcessItem>();
        private ExcessItem newItem;

        public void Awake()
        {
            battleReport = Service<BattleReportService>.GetInstance().getBattleReport();
            state = Service<SupervisorService>.GetInstance().match.state;
            
            // Starting counts of the local player's faction, taken from the battle report once;
            // later changes are measured against them.
            startingCountsByType = ShipStock.GetCountsByType(battleReport.startingShips[state.factionStates.localPlayerFaction]);

            differencesByType = new Dictionary<ShipData, int>();

            // The template only serves as a source for cloning and stays hidden.
            excessItemTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Refreshes before subscribing so the display is current even if events fired while it was
        /// disabled.
        /// </summary>
        public void OnEnable()
        {   
            updateItems();
            
            Service<SupervisorService>.GetInstance().events.BuildQueueChange += buildQueueChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += shipDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += shipCapturedHandler;
        }

        public void OnDisable()
        {
            Service<SupervisorService>.GetInstance().events.BuildQueueChange -= buildQueueChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= shipDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= shipCapturedHandler;
        }

        private void buildQueueChangeHandler(object sender, GameEventArgs e)
        {
            updateItems();
        }

        private void shipDestroyedHandler(object sender, GameEventArgsOps e)
        {
            updateItems();
        }

        private void shipCapturedHandler(object sender, GameEventArgsChangeFaction e)
        {
            updateItems();
        }

        public void updateItems()
        {
            // Current ships exclude mission-temporary, captured and temporary ships, so only ships
            // the player keeps are compared with the start.
            currentCountsByType = ShipStock.GetCountsByType(state.getTacticalSystem().GetAllShips(state.factionStates.localPlayerFaction).Where(x => !x.missionTemporary && !x.hasBeenCaptured && !x.temporary).ToList());
            
            int diff;
            int excessCount = 0;
            int totalShipCount = 0;
            
            differencesByType.Clear();
            foreach (var entry in currentCountsByType)
            {
                if ((int) entry.Key.weightClass < 5) //ignore stations, they can't be controlled by the trade
                {
                    // GetCountsByType lists every registered type (zero when absent), so the
                    // start counts hold this key. Example: 7 now minus 4 at start gives 3.
                    diff = entry.Value - startingCountsByType[entry.Key];
                    differencesByType.Add(entry.Key, diff);
                    // An existing row is always updated, even when diff drops to zero or below, so
                    // it hides; a new row is made only for a positive diff.
                    if (itemList.ContainsKey(entry.Key))
                    {
                        itemList[entry.Key].manualUpdate(diff);
                    }
                    else if (diff > 0)
                    {
                        newItem = UIController.createFromTemplate<ExcessItem>(excessItemTemplate.gameObject);
                        newItem.init(entry.Key);
                        newItem.manualUpdate(diff);
                        itemList.Add(entry.Key, newItem);
                    }

                    // Counts the number of types in excess, not the number of extra ships; with
                    // allowExcessShips set the warning never appears.
                    if (diff > 0 && !battleReport.mission.missionData.allowExcessShips)
                    {
                        excessCount++;
                    }

                    // The warning is updated inside the loop and only when its state differs, so
                    // the last eligible type leaves it matching the final count.
                    if (warningSymbol.activeSelf != excessCount > 0)
                    {
                        warningSymbol.SetActive(excessCount > 0);
                    }

                    // The total covers only non-station types and uses current counts, not
                    // differences.
                    totalShipCount += entry.Value;
                }
            }

            shipCount.text = totalShipCount.ToString();
            
            buildQueuesUI.UpdateExcessItems(differencesByType);
        }
    }
}
