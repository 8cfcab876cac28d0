using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Notifications
{
    //turns off the notification when you read it, to be used on a toggle button that turns on the notification panel
    public class NotificationUIRead : MonoBehaviour
    {

        /// <summary>
        /// This is never assigned in the inspector path shown, so Awake looks it up from the match
        /// state.
        /// </summary>
        NotificationController notificationController;

        private void Awake()
        {
            if (notificationController == null)
            {
                notificationController = SupervisorService.GetInstance().match.state.notificationController;
            }

            // Everything is marked read on creation, and again on each enable when unread items
            // exist. Awake runs before the first OnEnable, so the controller is set by then.
            notificationController.markAllAsRead();
        }

        private void OnEnable()
        {
            if (notificationController.hasUnread)
            {
                notificationController.markAllAsRead();
            }
        }

    }
}
