/*
 * Drives the end-turn button through three states. It is busy (spinner shown, button disabled)
 * while a fleet is in transit or a turn is being processed, unavailable while blocking
 * notifications are pending, and ready otherwise. Supervisor events either force the busy state
 * directly or call busyCheck, which works out the state again from the starmap, the turn flag and
 * the notification manager.
 */
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;


namespace JALNERO.UI.CampaignManager
{
    public class TurnButtonController:MonoBehaviour
    {
        public Button turnButton;
        public Image icon;
        public Image iconDisabled;
        public Ticker ticker = new Ticker(1f);
        public GameObject busySpinner;
        public GameObject notBusySpinner;

        public StarmapUI starmapUI;
        public NotificationUIManager notificationUiManager;

        /// <summary>
        /// Set when a Turn event arrives and cleared by TurnComplete. isBusy combines it with
        /// fleets in transit.
        /// </summary>
        private bool turnProcessingInProgress;

        private void Start()
        {
            busySpinner.SetActive(false);
            notBusySpinner.SetActive(true);

            Service<SupervisorService>.GetInstance().events.StarmapLeave += starMapMoveStartHandler;
            // Start subscribes and OnDestroy unsubscribes the same six handlers, so a handler
            // added to one list must be added to the other.
            Service<SupervisorService>.GetInstance().events.Turn += turnStartHandler;
            Service<SupervisorService>.GetInstance().events.StarmapArrive += busyCheckHandler;
            Service<SupervisorService>.GetInstance().events.StarmapChange += busyCheckHandler;
            Service<SupervisorService>.GetInstance().events.TurnComplete += turnProcessingCompleteHandler;
            Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable += postMissionReportAvailableHandler;

            icon.gameObject.SetActive(true);
            iconDisabled.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.StarmapLeave -= starMapMoveStartHandler;
            Service<SupervisorService>.GetInstance().events.Turn -= turnStartHandler;
            Service<SupervisorService>.GetInstance().events.StarmapArrive -= busyCheckHandler;
            Service<SupervisorService>.GetInstance().events.StarmapChange -= busyCheckHandler;
            Service<SupervisorService>.GetInstance().events.TurnComplete -= turnProcessingCompleteHandler;
            Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable -= postMissionReportAvailableHandler;
        }

        private void postMissionReportAvailableHandler(object sender, PostMissionArgs e)
        {
            busyCheck();
        }

        /// <summary>
        /// The two busyCheckHandler overloads differ only in argument type; the compiler picks the
        /// one matching each event's delegate.
        /// </summary>
        private void busyCheckHandler(object sender, GameEventStarmapTravelArgs e)
        {
            busyCheck();
        }

        void busyCheckHandler(object sender, GameEventStarmapArgs e)
        {
            busyCheck();
        }

        void turnProcessingCompleteHandler(object sender, GameEventArgs e)
        {
            turnProcessingInProgress = false;
            busyCheck();
        }

        void starMapMoveStartHandler(object sender, GameEventStarmapTravelArgs e)
        {
            // Leaving a system marks the button busy at once, without checking. busyCheck on
            // arrival or starmap change restores the proper state.
            setStateBusy();
        }

        void turnStartHandler(object sender, GameEventArgs e)
        {
            // The button stays busy until TurnComplete clears this flag and busyCheck finds no
            // fleet in transit.
            setStateBusy();
            turnProcessingInProgress = true;
        }

        public void busyCheck()
        {
            // The order sets priority: while busy, notifications are ignored, and blocking
            // notifications only matter once nothing is busy.
            if (isBusy())
            {
                setStateBusy();
            }
            else if (!isUnavailable()){
                setStateReady();
            } else
            {
                setStateUnavailable();
            }
        }

        bool isBusy()
        {
            return starmapUI.hasFleetInTransit() || turnProcessingInProgress;
        }

        bool isUnavailable()
        {
            return notificationUiManager.hasBlockingNotifications();
        }

        void setStateBusy()
        {
            busySpinner.SetActive(true);
            notBusySpinner.SetActive(false);

            turnButton.interactable = false;

            icon.gameObject.SetActive(false);
            iconDisabled.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unavailable differs from busy only in showing the idle spinner instead of the busy one;
        /// the button and icons are disabled in the same way.
        /// </summary>
        void setStateUnavailable()
        {
            busySpinner.SetActive(false);
            notBusySpinner.SetActive(true);

            turnButton.interactable = false;

            icon.gameObject.SetActive(false);
            iconDisabled.gameObject.SetActive(true);
        }

        void setStateReady()
        {
            busySpinner.SetActive(false);
            notBusySpinner.SetActive(true);

            turnButton.interactable = true;

            icon.gameObject.SetActive(true);
            iconDisabled.gameObject.SetActive(false);
        }
    }
}
