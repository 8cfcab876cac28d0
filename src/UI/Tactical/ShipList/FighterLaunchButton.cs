/*
 * On click, launches the ship's hangar only while the button is interactable; ops is assigned by
 * FightersButton.initOps.
 */
using JALNERO.Core.Tactical.Ship;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipList
{
    public class FighterLaunchButton : MonoBehaviour, IPointerClickHandler
    {
        public OperationsControl ops;
        public Button button;
        public void OnPointerClick(PointerEventData data)
        {
            if(button.interactable)
            {
                ops.hangar.launch();
            }
        }
    }
}
