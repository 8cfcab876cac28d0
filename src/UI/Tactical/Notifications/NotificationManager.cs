/*
 * Shows queued notifications one at a time. Each one reveals its text like typing over
 * notificationDrawTime seconds, and it is hidden once notificationShowTime seconds have passed
 * since it started. All timing uses unscaled time, so it keeps running when the time scale is
 * changed. The queue is created in Awake, so add must not be called before Awake has run.
 */
using System.Collections;
using System.Collections.Generic;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JALNERO.UI.Tactical.Notifications
{
    public class NotificationManager : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI subtitle;
        public TextMeshProUGUI description;
        public Image background;
        private Queue<Notification> notifications;
        private float notificationStartTime = 0;
        private Notification currentNotification;
        /// <summary>
        /// The reveal lasts 1 s, and the show time of 6 s counts from the start of the reveal, not
        /// from its end.
        /// </summary>
        private float notificationDrawTime = 1;
        private float notificationShowTime = 6;

        public void Awake()
        {
            notifications = new Queue<Notification>();
            clearNotification();
        }

        public void add(Notification n)
        {
            notifications.Enqueue(n);
        }


        private void Update()
        {
            // A new notification is taken only after the current one is cleared, so no two ever
            // overlap.
            if (notifications.Count > 0 && currentNotification == null)
            {
                showNextNotification();
            }

            if (currentNotification != null)
            {
                updateCurrent();
            }

            // This runs every frame, even with nothing showing. In that case clearNotification
            // only hides labels that are already hidden.
            if (notificationStartTime + notificationShowTime < Time.unscaledTime)
            {
                clearNotification();
            }
        }

        private void showNextNotification()
        {
            currentNotification = notifications.Dequeue();
            if (currentNotification.title != null)
            {
                title.gameObject.SetActive(true);
            }

            if (currentNotification.subtitle != null)
            {
                subtitle.gameObject.SetActive(true);
            }

            if (currentNotification.description != null)
            {
                description.gameObject.SetActive(true);
            }

            background.gameObject.SetActive(true);
            notificationStartTime = Time.unscaledTime;
        }

        private void updateCurrent()
        {
            // pct is the fraction of the reveal elapsed. For a 20-character title at 0.5 s, pct is
            // 0.5, so the first 10 characters are visible and the other 10 are wrapped in a fully
            // transparent color tag, keeping their space in the layout.
            float pct = (Time.unscaledTime - notificationStartTime) / notificationDrawTime;
            if (pct < 1)
            {
                if (currentNotification.title != null)
                {
                    title.text = currentNotification.title.Substring(0, Mathf.CeilToInt(currentNotification.title.Length * pct)) + "<color=#ffffff00>" + currentNotification.title.Substring(Mathf.CeilToInt(currentNotification.title.Length * pct)) + "</color>";
                }
                if (currentNotification.subtitle != null)
                {
                    subtitle.text = currentNotification.subtitle.Substring(0, Mathf.CeilToInt(currentNotification.subtitle.Length * pct)) + "<color=#ffffff00>" + currentNotification.subtitle.Substring(Mathf.CeilToInt(currentNotification.subtitle.Length * pct)) + "</color>";
                }
                if (currentNotification.description != null)
                {
                    description.text = currentNotification.description.Substring(0, Mathf.CeilToInt(currentNotification.description.Length * pct)) + "<color=#ffffff00>" + currentNotification.description.Substring(Mathf.CeilToInt(currentNotification.description.Length * pct)) + "</color>";
                }
            }
            else
            {
                // Once the reveal is complete, the plain strings are set without color tags.
                title.text = currentNotification.title;
                subtitle.text = currentNotification.subtitle;
                description.text = currentNotification.description;

            }
        }

        private void clearNotification()
        {
            title.gameObject.SetActive(false);
            subtitle.gameObject.SetActive(false);
            description.gameObject.SetActive(false);

            background.gameObject.SetActive(false);
            currentNotification = null;
        }
    }
}
