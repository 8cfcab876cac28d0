/*
 * Shows the assigned tooltip after its delay when the pointer enters this element, and calls
 * cancelShow when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.Buttons
{
    public class TooltipShowHide : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public ConfigurableTooltip tooltip;

        public void OnPointerEnter(PointerEventData eventData)
        {
            tooltip.showWithDelay();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            tooltip.cancelShow();
        }
    }
}
