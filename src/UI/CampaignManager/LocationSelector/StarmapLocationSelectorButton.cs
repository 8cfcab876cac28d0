/*
 * Shows a starmap in location-selector mode when its button handler is invoked, and hides it again
 * whenever the fitting system selection changes, so choosing a system closes the map. Awake hides
 * the map container at startup.
 */
using UnityEngine;
using JALNERO.Core.GameState;
using UnityEngine.UI;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.CampaignManager.LocationSelector
{
    public class StarmapLocationSelectorButton : MonoBehaviour
    {
        public GameObject starmapContainer;
        public StarmapUI starmapUi;
        private void Awake()
        {
            starmapContainer.SetActive(false);
        }
        // Start is called before the first frame update
        void Start()
        {
            SupervisorService.GetInstance().events.ManagerFittingSystemSelectionChange += closeStarmap;
        }
        private void closeStarmap(object sender, GameEventArgs e)
        {
            starmapContainer.SetActive(false);
        }
        private void OnDestroy()
        {
            SupervisorService.GetInstance().events.ManagerFittingSystemSelectionChange-= closeStarmap;
        }
        public void changeButtonHandler()
        {
            starmapContainer.gameObject.SetActive(true);
            // The starmap is re-initialised with the current match state each time it is opened.
            starmapUi.init(SupervisorService.GetInstance().match.state, StarmapUI.Mode.LocationSelector);
        }

    }
}
