/*
 * Lets the local player drag a ship icon onto another fleet row or onto the new-fleet drop zone.
 * Starting a drag moves the FleetItem into a separate drag slot, shows the drop zone and stores
 * this GameObject in the static itemBeingDragged. FactionFleet and FleetDropper read that field on
 * drop and call GetComponent<FleetItem> on it, so this handler must sit on the same GameObject as
 * its FleetItem. While dragging, the icon follows the mouse. Ending the drag puts the icon back
 * under its old parent and hides the drop zone.
 */
using JALNERO.Core.Starmap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FleetItemDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public static GameObject itemBeingDragged;

        public StarFleet fleet;
        public FleetDropper fleetDropper;
        public FleetItem fleetItem;

        private Transform originalParent;

        private GameObject dragItem;
        public GameObject dragSlot;

        private Canvas canvas;

        private void OnEnable()
        {

        }

        public void init()
        {
            this.originalParent = this.fleetItem.gameObject.transform.parent;
            this.fleetItem.gameObject.transform.SetParent(dragSlot.transform, false);
            // A centred pivot keeps the icon centred under the pointer.
            this.fleetItem.gameObject.transform.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            this.fleetItem.gameObject.transform.localPosition = Vector3.zero;
            this.gameObject.SetActive(true);

            this.fleetDropper.transform.parent.gameObject.SetActive(true);

            itemBeingDragged = this.gameObject;

            this.canvas = this.GetComponentInParent<Canvas>().rootCanvas;
        }

        // This takes place before the drag begins
        public void OnBeginDrag(PointerEventData data)
        {
            if (this.fleetItem.factionFleet.faction == SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                init();
            }
        }

        public void OnDrag(PointerEventData data)
        {
            RectTransform rectTransform = this.fleetItem.transform as RectTransform;

            // The mouse position is projected through Camera.main at the root canvas's
            // planeDistance, so the icon stays on the canvas plane.
            Vector3 screenPos = new Vector3(Input.mousePosition.x,
                                Input.mousePosition.y,
                                canvas.planeDistance);

            rectTransform.position = Camera.main.ScreenToWorldPoint(screenPos);
        }

        public void OnEndDrag(PointerEventData data)
        {
            this.fleetItem.transform.SetParent(this.originalParent, false);

            this.fleetDropper.transform.parent.gameObject.SetActive(false);
        }
    }
}
