/*
 * Handles a docked squadron's launch and retire buttons: each forwards to its HangarItem, then
 * hides the menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class DockedActionsMenu : MonoBehaviour
    {
        public HangarItem hangarItem;

        public void launchButtonClick()
        {
            this.hangarItem.launch();
            gameObject.SetActive(false);
        }

        public void retireButtonClick()
        {
            this.hangarItem.retire();
            gameObject.SetActive(false);
        }
    }
}
