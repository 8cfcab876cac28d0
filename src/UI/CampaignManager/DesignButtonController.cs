/*
 * Toggles the campaign design modal. A click opens it with the current match state, unless it is
 * already the current modal, in which case the click requests no modal. The ModalManager is looked
 * up in the scene on every click.
 */
using UnityEngine;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager
{
    public class DesignButtonController : MonoBehaviour
    {
        public void handleClick()
        {
            if (FindFirstObjectByType<ModalManager>().GetCurrentModal() != ModalManager.ModalTypes.Design)
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.Design, Service<SupervisorService>.GetInstance().match.state);
            }
            else
            {
                Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
            }
        }
    }
}
