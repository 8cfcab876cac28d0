/*
 * Notification button that switches to the starmap tab and selects its star system, then runs the
 * base handler, which clears the notification if the button is set to do so.
 */
using JALNERO.Core.Starmap;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    //shows the player the star system on the starmap
    public class StarmapLink : NotificationAction
    {
        public TabController tabController;
        public HubDataManager hubDataManager;
        public StarSystem starSystem;

        public override void OnPointerClick(PointerEventData data)
        {
            tabController.activateTab("Panel_Starmap");
            hubDataManager.SelectStarSystem(starSystem);
            base.OnPointerClick(data);
        }
    }
}
