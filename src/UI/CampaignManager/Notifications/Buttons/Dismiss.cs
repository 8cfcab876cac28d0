/*
 * Notification button that only runs the base handler, so it clears the notification when
 * clearsNotification is set.
 */
using JALNERO.Core.Supervisor;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    //dismisses the notification
    public class Dismiss : NotificationAction
    {
        public override void OnPointerClick(PointerEventData data)
        {
            base.OnPointerClick(data);
        }
    }
}
