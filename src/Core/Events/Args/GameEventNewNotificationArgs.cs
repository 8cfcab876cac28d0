/*
 * Event payload carrying a notification and an event name; it has the same members as
 * GameEventNotificationArgs.
 */
using JALNERO.Core.Campaign.Notifications;

namespace JALNERO.Core.Events.Args
{
    public class GameEventNewNotificationArgs : System.EventArgs
    {
        public string eventName { get; set; }
        public Notification notification { get; set; }
    }
}
