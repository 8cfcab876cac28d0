using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Notifications
{
    /// <summary>
    /// Enables/disables the unread message 'light'.
    /// </summary>
    public class NotificationUILight : MonoBehaviour
    {
        public GameObject unreadImage;

        private Core.Campaign.Notifications.NotificationController notificationController;

        // Start is called before the first frame update
        void Start()
        {
            // Fetched once. Update assumes this is non-null from then on.
            notificationController = Service<SupervisorService>.GetInstance().match.state.notificationController;
        }

        // Update is called once per frame
        void Update()
        {
            // SetActive is only called when the image disagrees with the unread flag, not every
            // frame.
            if (notificationController.hasUnread != unreadImage.activeSelf)
            {
                unreadImage.SetActive(notificationController.hasUnread);
            }
        }
    }
}
