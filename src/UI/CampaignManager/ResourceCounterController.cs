/*
 * Shows the local player's funds and the net change in resources per turn. FundsChange sets
 * targetFunds, and Update steps the shown figure toward it by halving the gap at each tick,
 * snapping to the target when the half truncates to zero. TurnProcessingComplete and
 * StationPortFitting refresh the net figure. Start subscribes and fills in both values, and
 * OnDestroy removes the same handlers.
 */
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using TMPro;

namespace JALNERO.UI.CampaignManager
{
    public class ResourceCounterController : MonoBehaviour
    {
        public TextMeshProUGUI fundsValue;
        public TextMeshProUGUI fundsChangeValue;
        private int displayedFunds;
        private int targetFunds;
        private Ticker tick;

        // Use this for initialization
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.FundsChange += updateFunds;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting += turnIncrementHandler;
            tick = new Ticker(0.05f);
            fundsValue.text = "0";
            updateFunds(null, null);
            turnIncrementHandler(null, null);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.FundsChange -= updateFunds;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting -= turnIncrementHandler;
        }

        /// <summary>
        /// Net change is total incoming resources minus total upkeep. fundsChangeValue is optional;
        /// without it the value is computed but not shown. Zero and above is green with a plus
        /// sign, and below zero is red.
        /// </summary>
        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            JALNERO.Core.GameState.FactionStates fm = Service<SupervisorService>.GetInstance().match.state.factionStates;
            int value = fm.getIncomingResources(fm.localPlayerFaction).total - fm.getUpkeepResourceCost(fm.localPlayerFaction).total;
            if (fundsChangeValue != null)
            {
                if (value >= 0)
                {
                    fundsChangeValue.color = Color.green;
                    fundsChangeValue.text = "+" + value;
                }
                else
                {
                    fundsChangeValue.color = Color.red;
                    fundsChangeValue.text = value.ToString();
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The gap is halved with integer division, which truncates toward zero. Example: going
            // from 10 down to 0, the figure reads 5, 3, 2, 1, 0, because -1 / 2 is zero and that
            // triggers the snap.
            if ((targetFunds != displayedFunds) && tick.tick())
            {
                float difference = 0.0f;
                if ((targetFunds - displayedFunds) != 0)
                {
                    difference = (targetFunds - displayedFunds) / 2;
                }

                if (Mathf.Abs(difference) < 1.0f)
                {
                    displayedFunds = targetFunds;
                }
                else
                {
                    displayedFunds += (int)Mathf.Round(difference);
                }
                fundsValue.text = displayedFunds.ToString();
            }
        }

        /// <summary>
        /// Only records the target; the visible figure follows over later frames.
        /// </summary>
        private void updateFunds(object sender, GameEventArgs e)
        {
            targetFunds = Service<SupervisorService>.GetInstance().match.state.factionStates.getFunds(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId);
        }
    }
}
