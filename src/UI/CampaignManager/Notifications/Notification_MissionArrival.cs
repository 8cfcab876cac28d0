/*
 * Mission arrival notification item with battle and starmap buttons aimed at the notification's
 * location. Its teaser line comes from Localize.GetText, given the mission data's teaser
 * translation key and its own teaser text.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.UI.CampaignManager.Notifications.Buttons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class Notification_MissionArrival : NotificationUIItem
    {
        public BattleLink battleLink;
        public StarmapLink starmapLink;
        public TextMeshProUGUI missionTeaser;

        public override void init(GameEventNewNotificationArgs e)
        {
            base.init(e);
            starmapLink.starSystem = notification.location;
            battleLink.starSystem = notification.location;

            missionTeaser.text = Localize.GetText(e.notification.missionData.getTranslationKey("teaser"), e.notification.missionData.teaser);
        }
    }
}
