/*
 * On click, and only while the button is interactable, selects the hangar's launched group through
 * ShipSelection with false as the second argument.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using JALNERO.Core.Tactical.Ship;
using UnityEngine.UI;
using JALNERO.Core;

namespace JALNERO.UI.Tactical.ShipList
{
    public class FighterSelectButton : MonoBehaviour, IPointerClickHandler
    {
        public OperationsControl ops;
        public Button button;
        public void OnPointerClick(PointerEventData data)
        {
            if(button.interactable)
            {
                ShipSelection.selected(ops.hangar.hangarGroupLaunched, false);
            }
        }
    }
}
