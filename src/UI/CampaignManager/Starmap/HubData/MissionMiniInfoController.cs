/*
 * Shows a compact mission summary for a star system. init hides the whole object when the system
 * has no playable mission; otherwise it enables the mission button and the spawn warning. It then
 * shows the battle button for contested systems and the mission button for the rest. viewDetails
 * asks the supervisor for the full MissionInfo modal.
 */
using TMPro;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.DFScript.Missions;
	using Core.Starmap;
	using Core.Supervisor;
	using UI.CampaignManager.Modals;
	using UnityEngine;
	using UnityEngine.UI;
	using static JALNERO.Core.Supervisor.SupervisorService;
	
	public class MissionMiniInfoController : MonoBehaviour
	{
		public GameObject missionButton;
		public GameObject battleButton;
		public MissionSpawnInfo missionSpawnInfo;
		public TextMeshProUGUI missionInfoMessage;

		private Core.Starmap.StarSystem location;

		public void init(Core.Starmap.StarSystem location)
		{
			this.location = location;

			Mission mission = location.GetPlayableMission();
			if (mission != null)
			{
				missionButton.GetComponent<Button>().interactable = true;
				missionInfoMessage.gameObject.SetActive(false);
				missionSpawnInfo.init(location);
				gameObject.SetActive(true);
			}
			else
			{
				missionInfoMessage.gameObject.SetActive(false);
				missionSpawnInfo.gameObject.SetActive(false);
				gameObject.SetActive(false);
			}

			if (location.IsContested())
			{
				missionButton.SetActive(false);
				battleButton.SetActive(true);
			}
			else
			{
				battleButton.SetActive(false);
				missionButton.SetActive(true);
			}
		}

		public void viewDetails()
		{
			// Uses the system stored by the last init call.
			Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.MissionInfo, location);
		}
	}
}
