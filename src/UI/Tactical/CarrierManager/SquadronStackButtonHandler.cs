/*
 * Forwards left clicks on a launched-squadron stack to its selection handler and ignores other
 * mouse buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class SquadronStackButtonHandler : MonoBehaviour, IPointerClickHandler
    {
        public HangarItemLaunchedStack hangarItemLaunchedStack;

        public void OnPointerClick(PointerEventData data) // required interface when using the OnPointerClick method.
        {
            if (data.button == PointerEventData.InputButton.Left)
            {
                hangarItemLaunchedStack.squadronSelectButtonHandler();
            }
        }

    }

}
