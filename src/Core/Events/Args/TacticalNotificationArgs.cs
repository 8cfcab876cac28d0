/*
 * Event payload carrying tactical notification data; the property names its nested type in full.
 */
using JALNERO.UI.Tactical;

namespace JALNERO.Core.Events.Args
{
    public class TacticalNotificationArgs : System.EventArgs
    {
        public JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationData notification { get; set; }
    }
}
