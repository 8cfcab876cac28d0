/*
 * Shows the route lines for one fleet while the pointer is over its button, and restores the
 * selected fleets' lines when the pointer leaves. The hub is looked up on each event from the star
 * system selected in HubDataManager. If no manager is assigned, nothing happens.
 */
using JALNERO.Core.Starmap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FactionFleetButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public FactionFleet myFleet;
        public HubDataManager hubDataManager;

        public void OnPointerClick(PointerEventData data)
        {
        }

        public void OnPointerEnter(PointerEventData data)
        {
            if(this.hubDataManager != null)
            {
                this.hubDataManager.starMap.findHub(this.hubDataManager.getSelectedStarSystem()).showSpecificFleetRouteLines(myFleet.fleet);
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (this.hubDataManager != null)
            {
                // Lines are cleared first so the hovered fleet's lines do not stay beside those of
                // the selection.
                this.hubDataManager.starMap.findHub(this.hubDataManager.getSelectedStarSystem()).removeAllFleetRouteLines();
                this.hubDataManager.starMap.findHub(this.hubDataManager.getSelectedStarSystem()).showSelectedFleetRouteLines();
            }
        }
    }
}
