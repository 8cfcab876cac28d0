/*
 * Toggles the reverse engineering modal. A click requests it, with no state argument, unless it is
 * already the current modal, in which case it requests no modal. The ModalManager is found by a
 * scene search on every click.
 */
using JALNERO.UI.CampaignManager.Modals;
using UnityEngine;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager
{
    public class ReverseEngineeringStatusButtonController : MonoBehaviour
    {
        public void handleClick()
        {
            if (FindFirstObjectByType<ModalManager>().GetCurrentModal() != ModalManager.ModalTypes.ReverseEngineering)
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.ReverseEngineering, null);
            }
            else
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
            }
        }
    }
}
