/*
 * Event payload carrying a notification and an event name, both null until set.
 */
using JALNERO.Core.Campaign.Notifications;

namespace JALNERO.Core.Events.Args
{
    public class GameEventNotificationArgs : System.EventArgs
    {
        public Notification notification { get; set; }
        public string eventName { get; set; }
    }
}
