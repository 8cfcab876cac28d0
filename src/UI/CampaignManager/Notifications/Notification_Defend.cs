/*
 * Defend notification item whose command button opens the contested system's battle. It also
 * stores that system so isBlockingTurn can report whether the system is still contested, which
 * NotificationUIManager uses to block the turn or to drop the item after a mission report.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_Defend : NotificationUIItem
    {
        public Button command;
        public BattleLink battleLink;

        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);
            battleLink.starSystem = notification.location;
            starSystem = notification.location;
        }

        //can't just process the turn while there's a battle going on
        public override bool isBlockingTurn()
        {
            return starSystem.IsContested();
        }
    }
}
