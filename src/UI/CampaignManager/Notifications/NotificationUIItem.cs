/*
 * Shows one notification's title and description and dims it once it is older than the current
 * turn. init copies the text and keeps the notification from the event args. setAge stops the
 * animator and applies the stored dim alpha to aged items. The pointer handlers raise an aged item
 * to full opacity while it is hovered and restore the earlier alpha when the pointer leaves.
 */
using JALNERO.Core.Events.Args;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Starmap;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Notifications
{
    /// <summary>
    /// A single notification entry; fades once it is older than the current turn.
    /// </summary>
    public class NotificationUIItem: MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI details;

        public Notification notification;

        public CanvasGroup canvasGroup;
        public int notificationAge;
        public Animator animator;

        public bool sticky;
        public bool canBlockTurn;

        public StarSystem starSystem;       
        
        /// <summary>
        /// Alpha restored for aged items; it starts at 0.5 and is overwritten with the pre-hover
        /// alpha on each qualifying pointer enter.
        /// </summary>
        private float oldAlphaValue = 0.5f;

        public virtual void init(GameEventNewNotificationArgs e)
        {
            title.text = e.notification.outputTitle;
            details.text = e.notification.outputDesc;
            this.notification = e.notification;
        }

        public void setAge(int notificationAge)
        {
            this.notificationAge = notificationAge;
            // Age 0 leaves the animator and the current alpha untouched; any positive age stops
            // the animator and sets the dim alpha.
            if (notificationAge > 0)
            {
                animator.enabled = false;
                canvasGroup.alpha = oldAlphaValue;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The alpha < 1 check stops a repeated enter from saving 1 as the value to restore.
            if (notificationAge > 0 && canvasGroup.alpha < 1 )
            {
                oldAlphaValue = canvasGroup.alpha;
                canvasGroup.alpha = 1;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // fullyExited ignores moves onto the item's own child elements, so the item stays lit
            // until the pointer really leaves it.
            if (eventData.fullyExited && notificationAge > 0)
            {
                canvasGroup.alpha = oldAlphaValue;
            }
        }

        /// <summary>
        /// Default hooks for subclasses: nothing happens when a timer completes, and the item never
        /// blocks the turn.
        /// </summary>
        public virtual void onTimerComplete()
        {

        }

        public virtual bool isBlockingTurn()
        {
            return false;
        }
    }
}
