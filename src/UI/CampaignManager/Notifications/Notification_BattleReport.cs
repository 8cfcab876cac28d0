/*
 * Battle report notification item. After base.init it points the starmap button at the
 * notification's location and hands the notification's battle report to the report button, which
 * opens the report in the modal panel.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_BattleReport : NotificationUIItem
    {
        public Button starmap;
        public StarmapLink starmapLink;

        public Button viewReport;
        public BattleReportLink battleReportLink;

        public BattleReport battleReport;

        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);
            starmapLink.starSystem = notification.location;

            battleReport = notification.battleReport;
            battleReportLink.battleReport = notification.battleReport;
        }
    }
}
