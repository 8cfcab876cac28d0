/*
 * Takes pointer clicks on its object with a handler that does nothing when called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Starmap
{
    public class BackgroundClickCatcher : MonoBehaviour, IPointerClickHandler
	{
        public void OnPointerClick(PointerEventData data)
        {

        }
    }
}
