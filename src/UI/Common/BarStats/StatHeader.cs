/*
 * Collapsible header row in a stat list. A click flips its expanded state, updates the arrows and
 * passes its toggle tag to the supervisor's events object, whose Toggle event StatListController
 * subscribes to; that controller then flips the rows sharing the tag.
 */
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Common.BarStats {
    public class StatHeader :AbstractStatItem,IPointerClickHandler
    {
        public bool isToggle;
        public bool toggleState;

        public Image arrowSide;
        public Image arrowDown;

        /// <summary>
        /// Brings the arrows in line with the inspector-set toggleState before the first frame.
        /// </summary>
        void Start()
        {           
            updateSelf();
        }   
        public override void init(StatData stat)
        {
            icon.sprite = stat.icon;
            icon.color = stat.iconColor;
            nameText.text = stat.name;
            nameText.color = stat.nameColor;
            toggleTag = stat.toggleTag;
        }

        public void toggle()
        {
            
            if (toggleState == false)
            {
                toggleState = true;
            }
            else
            {
                toggleState = false;
            }
            updateSelf();
        }
        /// <summary>
        /// The down arrow means expanded and the side arrow collapsed. When isToggle is false, both
        /// arrows are hidden whatever the state, so the row acts as a plain header.
        /// </summary>
        void updateSelf()
        {
            if (toggleState)
            {
                arrowSide.gameObject.SetActive(false);
                arrowDown.gameObject.SetActive(true);
            }
            else
            {
                arrowSide.gameObject.SetActive(true);
                arrowDown.gameObject.SetActive(false);
            }
            if (isToggle == false)
            {
                arrowSide.gameObject.SetActive(false);
                arrowDown.gameObject.SetActive(false);
            }
        }
        public void OnPointerClick(PointerEventData data)
        {
            toggle();        
            Service<SupervisorService>.GetInstance().events.FireToggle(toggleTag);         
        }
    }
}
