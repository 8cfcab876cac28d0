/*
 * Shows the current match turn number. It reads the turn at Start and again each time turn
 * processing completes, and removes its handler when the object is destroyed.
 */
using UnityEngine;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common;
using JALNERO.Core.Events.Args;
using TMPro;


namespace JALNERO.UI.CampaignManager
{
    public class TurnCounter : MonoBehaviour
    {
        public TextMeshProUGUI turnCount;
		
        // Use this for initialization
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            turnCount.text = Service<SupervisorService>.GetInstance().match.state.turn.ToString();
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
        }

        /// <summary>
        /// Ignores the event arguments and reads the turn again from the match state.
        /// </summary>
        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            turnCount.text = Service<SupervisorService>.GetInstance().match.state.turn.ToString();
        }
    }
}
