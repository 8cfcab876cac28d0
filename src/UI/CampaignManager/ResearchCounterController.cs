/*
 * Shows the local player's research total, counting toward each new value instead of jumping, plus
 * the projected research change coloured green or red. Start subscribes to research,
 * turn-completion and station port-fitting events, and calls both handlers once to fill the
 * display. OnDestroy unsubscribes. showTechTree toggles the tech tree modal in the same way as the
 * other modal buttons.
 */
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;
using JALNERO.UI.CampaignManager.Modals;
using TMPro;
using UnityEngine;

namespace JALNERO.UI.CampaignManager
{
    public class ResearchCounterController : MonoBehaviour
    {
        public TextMeshProUGUI fundsValue;
        public TextMeshProUGUI fundsChangeValue;
        private int displayedValue;
        private int targetValue;
        private Ticker tick;

        void Start()
        {
            Service<SupervisorService>.GetInstance().events.ResearchChange += updateValue;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting += turnIncrementHandler;
            tick = new Ticker(0.1f);
            fundsValue.text = "0";
            // Calling the handlers directly with null arguments fills the display without waiting
            // for the first event. Neither handler reads its arguments.
            updateValue(null, null);
            turnIncrementHandler(null, null);
        }

		void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.ResearchChange -= updateValue; 
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            Service<SupervisorService>.GetInstance().events.StationPortFitting -= turnIncrementHandler;
        }

        void turnIncrementHandler(object sender, GameEventArgs e)
        {
            var states = Service<SupervisorService>.GetInstance().match.state.factionStates;
            int change = states.getIncomingResearch(states.localPlayerFaction);
            if (fundsChangeValue != null)
            {
                // Zero counts as a gain and shows "+0". Negative values carry their own minus sign
                // from ToString.
                if (change >= 0)
                {
                    fundsChangeValue.color = Color.green;
                    fundsChangeValue.text = "+" + change;
                }
                else
                {
                    fundsChangeValue.color = Color.red;
                    fundsChangeValue.text = change.ToString();
                }
            }
        }

        private void Update()
        {
            if (targetValue != displayedValue && tick.tick())
            {
                // Integer division halves the remaining gap, rounding toward zero, so the display
                // eases in: from 0 to 100 it shows 50, 75, 87, 93, 96, 98, 99, then 100. A gap of
                // one or minus one gives diff 0 and snaps to the target. At most one step is taken
                // per ticker tick.
                var diff = (targetValue - displayedValue) / 2;
                if (Mathf.Abs(diff) < 1)
                {
                    displayedValue = targetValue;
                }
                else
                {
                    displayedValue += (int)Mathf.Round(diff);
                }
                fundsValue.text = displayedValue.ToString();
            }
        }

        void updateValue(object sender, GameEventArgs e)
        {
            // Only the target changes here; Update carries the displayed number toward it.
            targetValue = Service<SupervisorService>.GetInstance().match.state.factionStates.getResearch(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId);
        }

        public void showTechTree()
        {
            if(FindFirstObjectByType<ModalManager>().GetCurrentModal() != ModalManager.ModalTypes.TechTree)
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.TechTree, Service<SupervisorService>.GetInstance().match.state);
            }
            else
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
            }
        }
    }
}
