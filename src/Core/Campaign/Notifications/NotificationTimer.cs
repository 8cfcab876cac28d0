/*
 * Counts down a length of unscaled seconds for a notification, adding itself to the notification
 * controller as soon as it is built. getTimeLeft rounds to two decimals and getFractionLeft falls
 * from 1 to 0, and both are clamped at 0. For example, a timer created at 5 with length 10 returns
 * 3 and 0.3 at time 12. checkCompletion latches once the timer has expired, and only after that
 * does doCompletion call the parent's onTimerComplete.
 */
using System;
using System.Linq;
using UnityEngine;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Campaign.Notifications
{
    public class NotificationTimer
    {
		private float createdAt;
		private float expiresAt;
		private Notification parentNotification;
        private bool triggered;

		public NotificationTimer(Notification notification, float length)
        {
            createdAt = UnityEngine.Time.unscaledTime;
            expiresAt = createdAt + length;
            parentNotification = notification;
            Service<SupervisorService>.GetInstance().match.state.notificationController.addTimer(this);
        }

		public float getTimeLeft()
        {
			return Mathf.Max((float)Math.Round(expiresAt - Time.unscaledTime,2),0);
        }

        public float getFractionLeft()
        {
            return Mathf.Max(1-((Time.unscaledTime - createdAt) / (expiresAt-createdAt)),0);
        }

        public bool checkCompletion()
        {
            if(expiresAt < Time.unscaledTime && !triggered)
            {
                triggered = true;
            }
            return triggered;
        }

		public void doCompletion()
		{
            
			if (triggered)
			{
                parentNotification.onTimerComplete();
			}
		}
	}
}
