/*
 * Routes clicks on a hangar slot's squadron button. Left click selects the squadron or opens its
 * docked menu, right click cancels a build, and other buttons do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class SquadronButtonHandler : MonoBehaviour, IPointerClickHandler // required interface when using the OnPointerClick method.
    {
        public HangarItem hangarItem;

        public void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left)
            {
                hangarItem.squadronSelectButtonHandler();
            }
            else if (data.button == PointerEventData.InputButton.Right)
            {
                hangarItem.squadronCancelButtonHandler();
            }
        }
    }
}
