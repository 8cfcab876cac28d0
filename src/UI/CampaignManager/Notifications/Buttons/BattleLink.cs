/*
 * Notification button that selects its star system on the starmap and opens the mission details
 * view, then runs the base handler, which may clear the notification.
 */
using JALNERO.Core.Starmap;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    //takes player to battle mission right away
    public class BattleLink : NotificationAction
    {
        public HubDataManager hubDataManager;
        public StarSystem starSystem;

        public override void OnPointerClick(PointerEventData data)
        {
            hubDataManager.SelectStarSystem(starSystem);
            hubDataManager.missionMiniInfoController.viewDetails();
            base.OnPointerClick(data);
        }
    }
}
