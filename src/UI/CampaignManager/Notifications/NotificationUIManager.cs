/*
 * Keeps the campaign notification list in step with the game state's notifications.
 * NewNotification events pass through notify: for the local player's faction it clones the
 * template for the notification's type, records the item in a static map from notification to
 * item, adds the notification to state.activeNotifications and orders it among its siblings, and
 * anything else is marked read and binned. unNotify is the single removal path: it destroys the
 * item, drops the map entry, cancels the timer, bins the notification and removes it from the
 * state list. Removal is triggered by notification buttons, by each Turn event for aged items, and
 * by post-mission reports for items that no longer block a turn. Start rebuilds items whose
 * entries are missing or whose objects were destroyed.
 */
using JALNERO.Core;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Notifications
{
    public class NotificationUIManager : MonoBehaviour
    {
        /// <summary>
        /// The map is static, so its entries outlive this component. A value compares equal to null
        /// once its GameObject is destroyed, which is why Start and notify check the values for
        /// null.
        /// </summary>
        public static Dictionary<Notification, NotificationUIItem> activeUiNotifications = new Dictionary<Notification, NotificationUIItem>();
        public GameObject noNotifications;

        /// <summary>
        /// Inactive prototypes cloned for each notification type. Start deactivates them after it
        /// has rebuilt the list.
        /// </summary>
        public NotificationUIItem defend_template;
        public NotificationUIItem attack_template;
        public NotificationUIItem arrival_template;
        public NotificationUIItem missionArrival_template;
        public NotificationUIItem timedEvent_template;
        public NotificationUIItem battleReport_template;
        public NotificationUIItem shipBuilt_template;
        public NotificationUIItem stationJoin_template;
        public NotificationUIItem lowPower_template;
        public NotificationUIItem researchComplete_template;
        public TurnButtonController turnButtonController;
        public GameObject notificationList;
        public Toggle notificationToggle;

        /// <summary>
        /// Campaign state captured in Awake; Start and the handlers read and change its
        /// notification list and turn.
        /// </summary>
        State state;

        private void Awake()
        {
            state = SupervisorService.GetInstance().match.state;

            // These are subscribed in Awake, before Start, so the notifications Start fires while
            // restoring the list reach notify.
            SupervisorService.GetInstance().events.NotificationAction += notificationAction;
            SupervisorService.GetInstance().events.NewNotification += notify;
            SupervisorService.GetInstance().events.Turn += turnProcessingStart;
            SupervisorService.GetInstance().events.PostMissionReportAvailable += postMissionReportAvailableHandler;
        }

        private void OnDestroy()
        {
            SupervisorService.GetInstance().events.NotificationAction -= notificationAction;
            SupervisorService.GetInstance().events.NewNotification -= notify;
            SupervisorService.GetInstance().events.Turn -= turnProcessingStart;
            SupervisorService.GetInstance().events.PostMissionReportAvailable -= postMissionReportAvailableHandler;
        }

        void Start ()
		{
            // The initial fleet's arrival is announced once, and clearing the field stops a later
            // Start from firing it again.
            if (state.initialPlayerFleet != null)
            {
                SupervisorService.GetInstance().events.FireStarmapArrive(
                    state.initialPlayerFleet, null, state.initialPlayerFleet.location);

                state.initialPlayerFleet = null;
            }

            // Items are recreated for state notifications that have no entry or whose item was
            // destroyed. notify is called directly and replaces a dead entry's value when it
            // creates an item.
            for (int i = 0; i < state.activeNotifications.Count; i++)
            {
                if (!activeUiNotifications.ContainsKey(state.activeNotifications[i])
                    || activeUiNotifications[state.activeNotifications[i]] == null)
                {
                    GameEventNewNotificationArgs n = new GameEventNewNotificationArgs();
                    n.notification = state.activeNotifications[i];

                    notify(null, n);
                }
            }


            //check for dead ui notifications
            List<Notification> deadNotifications = new List<Notification>();
            // Entries that are still dead after the rebuild, such as ones notify refused as
            // duplicates, are removed. The keys are gathered first because removing from a
            // Dictionary while enumerating it throws.
            foreach (KeyValuePair<Notification, NotificationUIItem> kvp in activeUiNotifications)
            {
                if (kvp.Value == null)
                {
                    deadNotifications.Add(kvp.Key);
                }
            }
            for (int i = 0; i < deadNotifications.Count; i++)
            {
                activeUiNotifications.Remove(deadNotifications[i]);
            }

            //restore notifications
            List<Notification> currentNotifications = state.notificationController.getNotifications();
            // Fires NewNotification for controller notifications that have no entry and are not
            // binned, so they go through notify and reach any other subscriber.
            for(int i=0; i<currentNotifications.Count; i++)
            {
                Notification n = currentNotifications[i];

                if(!activeUiNotifications.ContainsKey(n) && !n.binned)
                {
                    Debug.Log("Restoring notification at:"+n.location+" "+n.notificationType);
                    SupervisorService.GetInstance().events.FireNewNotification(n);
                }
            }

            // The templates are hidden only after the rebuild above, which cloned from them.
            defend_template.gameObject.SetActive(false);
            attack_template.gameObject.SetActive(false);
            arrival_template.gameObject.SetActive(false);
            missionArrival_template.gameObject.SetActive(false);
            timedEvent_template.gameObject.SetActive(false);
            battleReport_template.gameObject.SetActive(false);
            shipBuilt_template.gameObject.SetActive(false);
            stationJoin_template.gameObject.SetActive(false);
            lowPower_template.gameObject.SetActive(false);
            researchComplete_template.gameObject.SetActive(false);

            // Runs once the list has been rebuilt, so it sees the restored items.
            turnButtonController.busyCheck();
        }

        /// <summary>
        /// Drops items that can block a turn but no longer do, such as a Defend item whose system
        /// is no longer contested; items that are still blocking stay. The keys are collected first
        /// because unNotify removes entries from the map being enumerated.
        /// </summary>
        void postMissionReportAvailableHandler(object sender, PostMissionArgs e)
        {
            Debug.Log("Post mission report notification handling");

            //clear out notifications that can block a turn but no longer do
            List<Notification> bustedNotifications = new List<Notification>();
            foreach (var kvp in activeUiNotifications)
            {
                if (kvp.Value.canBlockTurn && kvp.Value.isBlockingTurn() == false)
                {
                    bustedNotifications.Add(kvp.Key);
                    Debug.Log("Clearing blocking notification for: " + kvp.Key.location);
                }
                else if (kvp.Value.canBlockTurn && kvp.Value.isBlockingTurn() == true)
                {
                    Debug.Log("Notification is still blocking turn");
                }
            }

            for (int i = 0; i < bustedNotifications.Count; i++)
            {
                unNotify(bustedNotifications[i]);
            }
        }

        /// <summary>
        /// True when any listed item can block a turn and currently does; an empty map gives false.
        /// </summary>
        public bool hasBlockingNotifications()
        {
            foreach (var kvp in activeUiNotifications)
            {
                if (kvp.Value.canBlockTurn && kvp.Value.isBlockingTurn())
                {
                    return true;
                }
            }

            return false;
        }

        void turnProcessingStart(object sender, GameEventArgs e)
        {
            clearOldNotifications();
        }

        /// <summary>
        /// Each Turn event ages every item by one and removes those whose age is then above zero.
        /// An item at age 0 becomes 1 and is removed on that turn, while one at -1 becomes 0 and
        /// survives until the next.
        /// </summary>
        void clearOldNotifications()
        {
            List<Notification> killList = new List<Notification>();

            foreach(var kvp in activeUiNotifications)
            {
                kvp.Value.notificationAge++;

                if(kvp.Value.notificationAge > 0)
                {
                    killList.Add(kvp.Key);
                }
            }

            for (int i = 0; i < killList.Count; i++)
            {
                unNotify(killList[i]);
            }
        }

        /// <summary>
        /// A null notification is ignored. Otherwise the notification is binned and its timer
        /// cancelled even if it has no entry in the map, and the item's GameObject is destroyed
        /// only if it still exists.
        /// </summary>
        void unNotify(Notification n)
        {
            if (n != null)
            {
                if (activeUiNotifications.ContainsKey(n))
                {
                    if (activeUiNotifications[n] != null)
                    {
                        Destroy(activeUiNotifications[n].gameObject);
                    }
                    activeUiNotifications.Remove(n);
                }

                n.cancelTimer();
                n.setBinned();

                Debug.Log("Binned notification:" + n.location + " " + n.notificationType);

                //remove from state notifications
                if (state.activeNotifications.Contains(n))
                {
                    state.activeNotifications.Remove(n);
                }
            }
        }


        /// <summary>
        /// Only the local player's faction gets an item. BattleReport, ShipBuilt and StationJoin
        /// keep makeSticky true and skip the duplicate check; the other types with templates are
        /// dropped when isDuplicateOf finds a match. Types with no template fall through to being
        /// marked read and binned.
        /// </summary>
        void notify(object sender, GameEventNewNotificationArgs e)
        {
            if (e.notification.faction == state.factionStates.localPlayerFaction)
            {
                bool makeSticky = true;
                NotificationUIItem template = null;

                if (e.notification.notificationType == NotificationController.NotificationType.UncontestedArrival)
                {
                    template = arrival_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.TimedEventArrival)
                {
                    template = timedEvent_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.MissionArrival)
                {
                    template = missionArrival_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.Defend)
                {
                    template = defend_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.Attack)
                {
                    template = attack_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.BattleReport)
                {
                    template = battleReport_template;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.ShipBuilt)
                {
                    template = shipBuilt_template;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.StationJoin)
                {
                    template = stationJoin_template;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.LowPower)
                {
                    template = lowPower_template;
                    makeSticky = false;
                }
                else if (e.notification.notificationType == NotificationController.NotificationType.ResearchComplete)
                {
                    template = researchComplete_template;
                    makeSticky = false;
                }

                if(template != null)
                {
                    //see if we already have an exact-match notification...
                    if (makeSticky || !isDuplicateOf(e.notification))
                    {
                        // The age passed is the number of turns since creation, so on turn 7 a
                        // notification created on turn 5 passes 2.
                        NotificationUIItem item = UIController.createFromTemplate<NotificationUIItem>(template.gameObject, true, true);
                        item.init(e);
                        item.setAge(state.turn - e.notification.turnCreated);

                        // When the key already exists, as when Start rebuilds a dead entry, the
                        // new item takes the place of the old value.
                        if (!activeUiNotifications.ContainsKey(e.notification))
                        {
                            activeUiNotifications.Add(e.notification, item);
                        }
                        else
                        {
                            activeUiNotifications[e.notification] = item;
                        }

                        //add to state
                        if (!state.activeNotifications.Contains(e.notification))
                        {
                            state.activeNotifications.Add(e.notification);
                        }

                        // Placement uses the item's own sticky flag, not makeSticky. Sticky items
                        // go last, and the others go just before the earliest sticky sibling in
                        // the map, starting from the last index.
                        if (item.sticky)
                        {
                            item.transform.SetAsLastSibling();
                        }
                        else
                        {
                            // With five children, limit starts at 4. Sticky items at indices 2 and
                            // 3 lower it to 2, so the new item is placed at 2, ahead of both.
                            int limit = item.transform.parent.childCount - 1;
                            foreach (KeyValuePair<Notification, NotificationUIItem> pair in activeUiNotifications)
                            {
                                if (pair.Value != null)
                                    if (pair.Value.sticky)
                                    {
                                        if (pair.Value.transform.GetSiblingIndex() < limit)
                                        {
                                            limit = pair.Value.transform.GetSiblingIndex();
                                        }
                                    }
                            }

                            item.transform.SetSiblingIndex(limit);
                        }

                        noNotifications.SetActive(false);

                        // Setting hasUnread makes NotificationUIRead mark all notifications as
                        // read when it is next enabled. The return skips the binning below.
                        state.notificationController.hasUnread = true;
                        return;
                    }
                }

                e.notification.markAsRead(true); //it doesn't need to exist if it has no template or is a duplicate
                e.notification.setBinned();
            }
            else
            {
                e.notification.markAsRead(true); //not for the local player
                e.notification.setBinned();
            }
        }

        /// <summary>
        /// Matches another notification with the same turn created and faction, the same type or an
        /// Attack/Defend pair, and the same location, except that LowPower matches at any location.
        /// An Attack at a system on turn 5 is a duplicate of a listed Defend there on turn 5. The
        /// notification itself never counts as its own duplicate.
        /// </summary>
        public bool isDuplicateOf(Notification n)
        {
            foreach (KeyValuePair<Notification, NotificationUIItem> pair in activeUiNotifications)
            {
                //only want to match type and location and faction... really we should never have more than one of each type
                //per location per faction per turn created, so using this to just check repeats

                if(n.turnCreated == pair.Key.turnCreated)
                {
                    if (n.notificationType == pair.Key.notificationType //exact match OR attack/defend pairing
                        || (n.notificationType == NotificationController.NotificationType.Attack && pair.Key.notificationType == NotificationController.NotificationType.Defend)
                        || (n.notificationType == NotificationController.NotificationType.Defend && pair.Key.notificationType == NotificationController.NotificationType.Attack))
                    {
                        if(n.faction == pair.Key.faction)
                        {
                            if(n.location == pair.Key.location || n.notificationType == NotificationController.NotificationType.LowPower)
                            {
                                if (pair.Key != n)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The parameter named state hides the State field within this method.
        /// </summary>
        public void toggleList(bool state)
        {
            notificationList.SetActive(state);
        }

        /// <summary>
        /// Handles NotificationAction events from buttons whose clearsNotification is set. It turns
        /// the list toggle off, which raises the toggle's onValueChanged listeners, and removes the
        /// notification.
        /// </summary>
        public void notificationAction(object sender, GameEventNotificationArgs e)
        {
            notificationToggle.isOn = false;
            unNotify(e.notification);
        }
    }
}
