/*
 * Takes tactical notification events from the supervisor's event hub. It shows instant ones at
 * once and merges the others into a single pending entry per notification type. Update releases
 * each pending entry once gatherTime has passed since its first event, and retires shown entries
 * after showTime, both on unscaled time. Entries hold copies made by newEntry, so merging edits
 * the copy and not the caller's data. show builds the text through describe, clones the optional
 * template, trims the on-screen list to maxShown and may steer the camera through focusCamera.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using TMPro;
using UnityEngine;

namespace JALNERO.UI.Tactical.TacticalNotifications
{
    /// <summary>
    /// Shows the battle notifications fired through GameEvents.TacticalNotification: new ships
    /// arriving, abilities arriving and the player's ships coming under attack. Notifications of one
    /// kind that arrive within gatherTime seconds are gathered into one ("3 ships have arrived");
    /// instant ones are shown at once. Each stays for showTime seconds (unscaled). A notification
    /// with useCamera turns the camera to its focus when it is shown; focusLatest does so on demand.
    /// </summary>
    public class TacticalNotificationManager : MonoBehaviour
    {
        public enum TacticalNotificationType
        {
            NewShip,
            AbilityArrived,
            ShipUnderAttack
        }

        /// <summary>
        /// Optional inactive entry template with a TextMeshProUGUI; each shown notification is a
        /// clone of it.
        /// </summary>
        public GameObject notificationTemplate;
        /// <summary>
        /// Unscaled seconds a non-instant notification waits for others of its type. The window
        /// starts at the first event and later events do not extend it.
        /// </summary>
        public float gatherTime = 1f;
        public float showTime = 6f;
        /// <summary>
        /// Cap on the shown list, with the oldest dropped first; zero or less means no cap, because
        /// show's trimming loop also checks maxShown &gt; 0.
        /// </summary>
        public int maxShown = 5;

        /// <summary>
        /// One notification in flight: its merged data copy, the ship count used for wording, a
        /// timestamp (gathering start, then reset to the show time) and its cloned view, if any.
        /// </summary>
        private class Entry
        {
            public TacticalNotification notification;
            public int count;
            public float since;
            public GameObject view;
        }

        /// <summary>
        /// At most one pending entry per type. The key is removed when the entry is shown, so the
        /// next event of that type opens a new window.
        /// </summary>
        private Dictionary<TacticalNotificationType, Entry> gathering = new Dictionary<TacticalNotificationType, Entry>();
        /// <summary>
        /// Kept oldest first: index 0 is trimmed when over the cap, and the last entry is the one
        /// focusLatest uses.
        /// </summary>
        private List<Entry> shown = new List<Entry>();

        private void Awake()
        {
            if (notificationTemplate != null)
            {
                notificationTemplate.SetActive(false);
            }
            // Paired with the unsubscribe in OnDestroy, so a destroyed manager no longer receives
            // events.
            Service<SupervisorService>.GetInstance().events.TacticalNotification += notificationHandler;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.TacticalNotification -= notificationHandler;
        }

        private void notificationHandler(object sender, TacticalNotificationArgs e)
        {
            TacticalNotificationData data = e.notification;
            if (data == null)
            {
                return;
            }

            // Instant notifications bypass gathering entirely and leave any pending entry of the
            // same type untouched.
            if (data.instant)
            {
                Entry entry = newEntry(data);
                entry.count = countOf(data);
                show(entry);
                return;
            }

            Entry gathered;
            if (gathering.TryGetValue(data.notificationType, out gathered))
            {
                TacticalNotificationData aggregate = gathered.notification.aggregateNotificationData;
                if (aggregate.otherFocusItems == null)
                {
                    aggregate.otherFocusItems = new List<ShipStock>();
                }
                // Only the incoming subject is merged, not its own list. It is skipped when
                // already listed or when it is the aggregate's subject, so repeats do not grow the
                // focus list.
                if (data.notificationSubject != null && !aggregate.otherFocusItems.Contains(data.notificationSubject) && aggregate.notificationSubject != data.notificationSubject)
                {
                    aggregate.otherFocusItems.Add(data.notificationSubject);
                }
                // The count grows by the incoming countOf even when ships repeat. For example, a
                // single-ship event gives 1, and a later event listing three ships adds 3, giving
                // 4.
                gathered.count += countOf(data);
                // The camera moves when the entry is shown if any merged event asked for it.
                aggregate.useCamera = aggregate.useCamera || data.useCamera;
            }
            else
            {
                gathered = newEntry(data);
                gathered.count = countOf(data);
                // Starts the gathering window that Update compares against gatherTime.
                gathered.since = Time.unscaledTime;
                gathering.Add(data.notificationType, gathered);
            }
        }

        private void Update()
        {
            if (gathering.Count > 0)
            {
                // Due keys are collected first, because removing from a Dictionary while
                // enumerating it throws.
                List<TacticalNotificationType> due = new List<TacticalNotificationType>();
                foreach (KeyValuePair<TacticalNotificationType, Entry> pair in gathering)
                {
                    if (Time.unscaledTime >= pair.Value.since + gatherTime)
                    {
                        due.Add(pair.Key);
                    }
                }
                for (int i = 0; i < due.Count; i++)
                {
                    Entry entry = gathering[due[i]];
                    gathering.Remove(due[i]);
                    show(entry);
                }
            }

            // Walks backwards so that RemoveAt does not shift unvisited entries past the index.
            for (int i = shown.Count - 1; i >= 0; i--)
            {
                if (Time.unscaledTime >= shown[i].since + showTime)
                {
                    remove(i);
                }
            }
        }

        /// <summary>
        /// Turns the camera to the newest notification on screen.
        /// </summary>
        public void focusLatest()
        {
            if (shown.Count > 0)
            {
                focusCamera(shown[shown.Count - 1].notification.aggregateNotificationData);
            }
        }

        private static Entry newEntry(TacticalNotificationData data)
        {
            Entry entry = new Entry();
            entry.notification = new TacticalNotification();
            entry.notification.aggregateNotificationData = new TacticalNotificationData
            {
                notificationType = data.notificationType,
                notificationSubject = data.notificationSubject,
                itemName = data.itemName,
                focusItem = data.focusItem,
                focusLocation = data.focusLocation,
                otherFocusItems = data.otherFocusItems != null ? new List<ShipStock>(data.otherFocusItems) : null,
                useCamera = data.useCamera,
                instant = data.instant
            };
            return entry;
        }

        /// <summary>
        /// How many ships a notification stands for: its other focus items when it lists them (they
        /// include the subject), else one.
        /// </summary>
        private static int countOf(TacticalNotificationData data)
        {
            // An empty list counts as one ship, the same as no list.
            if (data.otherFocusItems != null && data.otherFocusItems.Count > 0)
            {
                return data.otherFocusItems.Count;
            }
            return 1;
        }

        private void show(Entry entry)
        {
            entry.notification.text = describe(entry.notification.aggregateNotificationData, entry.count);
            // Overwrites the gathering timestamp, so the showTime countdown starts from now.
            entry.since = Time.unscaledTime;

            if (notificationTemplate != null)
            {
                entry.view = UIController.createFromTemplate(notificationTemplate);
                TextMeshProUGUI label = entry.view.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null)
                {
                    label.text = entry.notification.text;
                }
            }

            shown.Add(entry);
            // With maxShown 5, a sixth entry causes the oldest one to be destroyed and removed.
            while (shown.Count > maxShown && maxShown > 0)
            {
                remove(0);
            }

            Debug.Log("Tactical notification: " + entry.notification.text);

            if (entry.notification.aggregateNotificationData.useCamera)
            {
                focusCamera(entry.notification.aggregateNotificationData);
            }
        }

        private void remove(int index)
        {
            if (shown[index].view != null)
            {
                Destroy(shown[index].view);
            }
            shown.RemoveAt(index);
        }

        /// <summary>
        /// Plural wording only when count &gt; 1. For example, NewShip with count 3 gives "3 ships
        /// have arrived", and with count 1 gives the subject's name plus " has arrived". A missing
        /// subject yields an empty name.
        /// </summary>
        private static string describe(TacticalNotificationData data, int count)
        {
            string subject = data.notificationSubject != null ? data.notificationSubject.getName() : "";
            switch (data.notificationType)
            {
                case TacticalNotificationType.NewShip:
                    return count > 1 ? count + " ships have arrived" : subject + " has arrived";
                case TacticalNotificationType.AbilityArrived:
                    return count > 1 ? data.itemName + ": " + count + " ships have arrived" : data.itemName + " has arrived";
                case TacticalNotificationType.ShipUnderAttack:
                    return count > 1 ? count + " ships are under attack" : subject + " is under attack";
                default:
                    return subject;
            }
        }

        /// <summary>
        /// Points the camera at the notification's focus object and the ships it lists; with
        /// neither, at its focus location.
        /// </summary>
        private static void focusCamera(TacticalNotificationData data)
        {
            // No camera script means focusing silently does nothing.
            CameraPosition camera = ShipSelection.cameraScript;
            if (camera == null)
            {
                return;
            }

            List<GameObject> targets = new List<GameObject>();
            if (data.focusItem != null)
            {
                targets.Add(data.focusItem);
            }
            if (data.otherFocusItems != null)
            {
                for (int i = 0; i < data.otherFocusItems.Count; i++)
                {
                    // Skips null ships, ships without ops and objects already in the list, so the
                    // focus item is not added twice.
                    if (data.otherFocusItems[i] != null && data.otherFocusItems[i].ops != null && !targets.Contains(data.otherFocusItems[i].ops.gameObject))
                    {
                        targets.Add(data.otherFocusItems[i].ops.gameObject);
                    }
                }
            }

            // The focus location is used only when there is no target object at all.
            if (targets.Count > 0)
            {
                camera.setCameraFocus(targets);
            }
            else
            {
                camera.setCameraPosition(data.focusLocation);
            }
        }
    }
}
