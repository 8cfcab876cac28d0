/*
 * Holds the three strings one notification shows; any of them may be null, and NotificationManager
 * then keeps that label hidden.
 */
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.Notifications
{
    public class Notification 
    {
        public string title;
        public string subtitle;
        public string description; 

        public Notification(string title, string subtitle, string description)
        {
            this.title = title;
            this.subtitle = subtitle;
            this.description = description;
        }
    }
}
