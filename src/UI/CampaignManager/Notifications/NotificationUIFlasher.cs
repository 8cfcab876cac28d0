/*
 * Blinks an indicator object while the shared notification controller reports unread
 * notifications, and hides it once none remain. Start fetches the controller from the supervisor
 * service's match state and creates a 0.75 ticker. Each Update then flips the image on or off
 * whenever the ticker's tick call returns true.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Notifications
{
    /// <summary>
    /// Flashes when there's new notifications.
    /// </summary>
    public class NotificationUIFlasher : MonoBehaviour
    {
        public Ticker unreadTicker;

        public GameObject unreadImage;

        private NotificationController notificationController;

        // Start is called before the first frame update
        void Start()
        {
            // The controller lookup and the ticker creation happen together, so the ticker always
            // exists once Update gets past its null check.
            if (notificationController == null)
            {
                unreadTicker = new Ticker(0.75f);
                notificationController = Service<SupervisorService>.GetInstance().match.state.notificationController;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (notificationController != null)
            {
                // Because of the short-circuit &&, tick is only called while something is unread,
                // so the ticker is not advanced otherwise.
                if (notificationController.hasUnread && unreadTicker.tick(true))
                {
                    if (!unreadImage.activeSelf)
                    {
                        unreadImage.SetActive(true);
                    }
                    else
                    {
                        unreadImage.SetActive(false);
                    }
                }
                else if (!notificationController.hasUnread && unreadImage.activeSelf)
                {
                    // When nothing is unread the image is forced off, so a blink that was left lit
                    // does not stay on.
                    unreadImage.SetActive(false);
                }
            }
        }
    }
}
