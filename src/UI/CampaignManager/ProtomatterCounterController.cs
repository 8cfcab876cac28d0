/*
 * Shows the local player's protomatter and its net change per turn. ProtomatterChange sets
 * targetValue, and TurnProcessingComplete and StationPortFitting refresh the net change. Update
 * then moves the shown number toward the target in steps, so it counts rather than jumps. Start
 * subscribes and fills in both values, and OnDestroy removes the same handlers.
 */
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using TMPro;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager
{
    public class ProtomatterCounterController : MonoBehaviour
    {

        public TextMeshProUGUI fundsValue;
        public TextMeshProUGUI fundsChangeValue;
        private int displayedValue;
        private int targetValue;
        private Ticker tick;

        // Use this for initialization
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.ProtomatterChange += updateValue;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting += turnIncrementHandler;
            tick = new Ticker(0.05f);
            fundsValue.text = "0";
            updateValue(null, null);
            turnIncrementHandler(null, null);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.ProtomatterChange -= updateValue;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting -= turnIncrementHandler;
        }

        /// <summary>
        /// Net change is incoming minus upkeep. Zero or more is shown in green with a leading plus,
        /// such as +0; a negative value is shown in red with the minus that ToString supplies.
        /// </summary>
        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            FactionStates fm = Service<SupervisorService>.GetInstance().match.state.factionStates;
            int value = fm.getIncomingProtomatter(fm.localPlayerFaction) - fm.getUpkeepProtomatterCost(fm.localPlayerFaction);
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

        // Update is called once per frame
        void Update()
        {
            // Each tick moves half of the remaining gap, halved with integer division before the
            // float conversion, and snaps to the target once that half is zero. Example: from 0
            // toward 100 the shown value goes 50, 75, 87, 93, 96, 98, 99, 100.
            if ((targetValue != displayedValue) && tick.tick())
            {
                float difference = (targetValue - displayedValue) / 2;

                if (Mathf.Abs(difference) < 1.0f)
                {
                    displayedValue = targetValue;
                }
                else
                {
                    displayedValue += (int)Mathf.Round(difference);
                }
                fundsValue.text = displayedValue.ToString();
            }
        }

        /// <summary>
        /// Only sets the target; the display catches up in Update.
        /// </summary>
        private void updateValue(object sender, GameEventArgs e)
        {
            targetValue = Service<SupervisorService>.GetInstance().match.state.factionStates.getProtomatter(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId);
        }
    }
}
