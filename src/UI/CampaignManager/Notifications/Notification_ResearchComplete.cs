/*
 * Research complete notification item with no buttons of its own; its init only runs the base
 * setup.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_ResearchComplete : NotificationUIItem
    {
        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);
        }
    }
}
