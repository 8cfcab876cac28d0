/*
 * Arrival notification item whose starmap button targets the notification's location, set after
 * base.init, whose notification field it reads.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_Arrival : NotificationUIItem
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
