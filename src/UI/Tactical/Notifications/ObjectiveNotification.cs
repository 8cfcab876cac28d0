using System.Collections.Generic;
using JALNERO.Core.DFScript.Missions;
using JALNERO.UI.Animation;
using UnityEngine;

namespace JALNERO.UI.Tactical.Notifications
{
    /// <summary>
    /// Pop-up for completed mission objectives. Completions are queued and shown one at a time,
    /// each for showTime seconds of unscaled time (so a pause does not hold one on screen).
    /// </summary>
    public class ObjectiveNotification : MonoBehaviour
    {
        /// <summary>
        /// The pop-up, shown while an objective is displayed.
        /// </summary>
        public GameObject panel;
        public TextPrinter objectiveText;
        public float showTime = 4f;

        private Queue<IMissionObjective> queued = new Queue<IMissionObjective>();
        private IMissionObjective current;
        private float shownAt;

        private void Awake()
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }

        public void addNotification(IMissionObjective objective)
        {
            queued.Enqueue(objective);
        }

        private void Update()
        {
            if (current != null && Time.unscaledTime >= shownAt + showTime)
            {
                current = null;
                if (panel != null)
                {
                    panel.SetActive(false);
                }
            }

            if (current == null && queued.Count > 0)
            {
                current = queued.Dequeue();
                shownAt = Time.unscaledTime;
                if (panel != null)
                {
                    panel.SetActive(true);
                }
                if (objectiveText != null)
                {
                    objectiveText.setText(current.getText());
                }
            }
        }
    }
}
