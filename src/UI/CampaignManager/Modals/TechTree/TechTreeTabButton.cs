/*
 * Tab for one tech tree: a click asks the controller to show the tree at tabIndex, and
 * setActiveMode swaps between the active and inactive visuals.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Modals.TechTree {
    public class TechTreeTabButton : MonoBehaviour, IPointerClickHandler {
        public TextMeshProUGUI tabText;
        public int tabIndex = 0;
        public TechTreeController techTreeController;
        public GameObject activeGO;
        public GameObject inActiveGO;

        public void OnPointerClick(PointerEventData eventData) {
            techTreeController.selectTechTree(tabIndex);
        }

        public void setActiveMode(bool active) {
            activeGO.SetActive(active);
            inActiveGO.SetActive(!active);
        }

    }
}
