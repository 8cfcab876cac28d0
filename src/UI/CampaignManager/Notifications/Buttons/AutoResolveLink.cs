/*
 * Notification button holding a star system; its click override does not call the base handler.
 */
using JALNERO.Core.Starmap;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications.Buttons
{
    public class AutoResolveLink : NotificationAction
    {
        public StarSystem starSystem;

        public override void OnPointerClick(PointerEventData data)
        {
        }
    }
}
