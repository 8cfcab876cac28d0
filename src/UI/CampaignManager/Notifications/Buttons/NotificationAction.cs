/*
 * Base click handler shared by the notification buttons. When clearsNotification is set, a click
 * fires the NotificationAction event, which NotificationUIManager handles by removing the
 * notification and turning the list toggle off.
 */
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    public class NotificationAction : MonoBehaviour, IPointerClickHandler
    {
        public NotificationUIItem notification;
        public bool clearsNotification = false;
        public virtual void OnPointerClick(PointerEventData data)
        {
            if (clearsNotification)
            {
                SupervisorService.GetInstance().events.FireNotificationAction(notification.notification);
            }
        }
    }
}
