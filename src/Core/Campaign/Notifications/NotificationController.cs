using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.Starmap;
using static JALNERO.Core.Starmap.NetworkManager;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Campaign.Notifications {
    /// <summary>
    /// The class that handles the creation and checks for removing of notifications
    /// Notifications are stored at the state level and created based on the events here
    /// </summary>
    public class NotificationController : GameState.IGameState<NotificationStateData> {
        /// <summary>
        /// None marks the absence of a type; keep it last so existing values keep their positions.
        /// </summary>
        public enum NotificationType {
            UncontestedArrival, TimedEventArrival, MissionArrival, Defend, Attack, BattleReport, ShipBuilt, StationJoin, LowPower,ResearchComplete, None
        }


        /// <summary>
        /// Timers are checked each turn by update(); a timer leaves this list only through
        /// removeTimer.
        /// </summary>
        private List<NotificationTimer> timers;
        private List<Notification> notifications;

        public bool hasUnread;
        public GameState.State state;

        public NotificationController(GameState.State state) {
            notifications = new List<Notification>();
            timers = new List<NotificationTimer>();
            this.state = state;
        }

        public void registerNotification(Notification n) {
            notifications.Add(n);
        }

        public void unregisterNotification(Notification n) {
            notifications.Remove(n);
        }

        /// <summary>
        /// Returns a copy, so callers can add or remove notifications while iterating the result.
        /// </summary>
        public List<Notification> getNotifications() {
            return new List<Notification>(notifications);
        }

        /// <summary>
        /// Called on each turn to update the state of NotificationTimers and checking if they should be removed
        /// </summary>
        public void update() {
            // Completions are gathered first and run afterwards, because doCompletion may remove
            // its timer from this list mid-loop.
            List<NotificationTimer> toRemove = new List<NotificationTimer>();
            for (int i = 0; i < timers.Count; i++) {
                if (timers[i].checkCompletion()) {
                    toRemove.Add(timers[i]);
                }
            }
            for (int i = 0; i < toRemove.Count; i++) {
                toRemove[i].doCompletion();
            }
        }

        public void addTimer(NotificationTimer timer) {
            timers.Add(timer);
        }

        public void removeTimer(NotificationTimer timer) {
            timers.Remove(timer);
        }

        /// <summary>
        /// Mark all notifications as read - for when the panel is first opened
        /// </summary>
        public void markAllAsRead() {
            // Clears hasUnread unconditionally; a notification registered afterwards must set it
            // again itself.
            for (int i = 0; i < notifications.Count; i++) {
                notifications[i].read = true;
            }
            hasUnread = false;
        }

        /// <summary>
        /// Binned notifications are dropped from the saved data, so they do not survive a reload.
        /// </summary>
        public NotificationStateData exportStateData() {
            NotificationStateData stateData = new NotificationStateData();
            for (int i = 0; i < notifications.Count; i++) {
                if (!notifications[i].binned) {
                    stateData.notificationData.Add(notifications[i].getData());
                }
            }
            return stateData;
        }

        public void importStateData(NotificationStateData data) {
            for (int i = 0; i < data.notificationData.Count; i++) {
                // The result is not stored here, so import relies on the Notification constructor
                // to register itself with this controller.
                Notification newNotification = new Notification(data.notificationData[i], state);
            }
            // Rebuilt after all notifications are created so the active list reflects the whole
            // imported set.
            state.activeNotifications = notifications.Where(x => !x.binned).ToList();
        }
    }
}
