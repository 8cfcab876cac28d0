/*
 * Low power notification item whose starmap button targets the notification's location.
 * NotificationUIManager treats any two low power notifications of one faction and turn as
 * duplicates, whatever their location.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_LowPower : NotificationUIItem
    {
        public Button starmap;
        public StarmapLink starmapLink;

        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);
            starmapLink.starSystem = notification.location;
        }
    }
}
