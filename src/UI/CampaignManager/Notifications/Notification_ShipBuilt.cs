/*
 * Ship built notification item whose starmap button targets the notification's location.
 * NotificationUIManager adds these without a duplicate check.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_ShipBuilt : NotificationUIItem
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
