/*
 * Notification item with attack and starmap buttons aimed at the notification's location, plus a
 * countdown that is redrawn each frame from the notification's timer.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_ContestedReady : NotificationUIItem
    {
        public Button attack;
        public CommandLink commandLink;

        public Button starmap;
        public StarmapLink starmapLink;

        public Image timeBar;
        public Text timeCount;

        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);

            starmapLink.starSystem = notification.location;
            commandLink.starSystem = notification.location;
        }

        /// <summary>
        /// A fraction of 0.25 fills a quarter of the bar, and a time left of 12 shows "12s".
        /// </summary>
        private void Update()
        {
            timeBar.fillAmount = notification.timer.getFractionLeft();
            timeCount.text = notification.timer.getTimeLeft().ToString()+"s";
        }
    }
}
