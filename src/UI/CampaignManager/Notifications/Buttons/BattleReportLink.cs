/*
 * Notification button that switches to the starmap tab, selects the battle report's location and
 * asks ModalManager, through the modal change event, to open the battle report panel with this
 * report. The base handler then clears the notification if the button is set to do so.
 */
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    public class BattleReportLink : NotificationAction
    {
        public TabController tabController;
        public BattleReport battleReport;
        public HubDataManager hubDataManager;
        public override void OnPointerClick(PointerEventData data)
        {
            tabController.activateTab("Panel_Starmap");
            hubDataManager.SelectStarSystem(battleReport.location);

            SupervisorService.GetInstance().events.FireCampaignModalChange(JALNERO.UI.CampaignManager.Modals.ModalManager.ModalTypes.BattleReport, battleReport);

            base.OnPointerClick(data);
        }
    }
}
