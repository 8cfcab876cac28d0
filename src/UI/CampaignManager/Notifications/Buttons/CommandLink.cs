/*
 * Notification button that leaves the campaign for tactical mode at its star system, passing the
 * exported campaign state as the payload's restart state.
 */
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    //toggles to tactical mode for this star system
    public class CommandLink : NotificationAction
    {
        public StarSystem starSystem;

        public override void OnPointerClick(PointerEventData data)
        {
            // The base handler runs first, so any clearing of the notification is done before the
            // state is exported.
            base.OnPointerClick(data);

            TacticalPayload payload = new TacticalPayload(starSystem);
            payload.setRestartState(SupervisorService.GetInstance().match.state.exportStateData());
            SupervisorService.GetInstance().setGameMode(SupervisorService.GameMode.Tactical, payload);
        }
    }
}
