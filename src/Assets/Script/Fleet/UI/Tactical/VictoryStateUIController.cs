/*
 * Shows the end-of-mission screen when the current mission becomes Complete or Failed, and handles
 * that screen's buttons. A mission state change event, subscribed in Awake and removed in
 * OnDestroy, calls setState. setState hides gameplay UI, turns off guided tutorial mode, and shows
 * victory or defeat text with a set of buttons that depends on the campaign and on whether play
 * was launched from the editor. The continue and restart actions first fade the screen out through
 * the Fader and then run in its completion callback.
 */
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Menu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Assets.Script.Fleet.UI.Tactical
{
	class VictoryStateUIController : MonoBehaviour
	{
		public GameObject victoryText;
		public GameObject defeatText;
		public GameObject background;
		public GameObject buttonsContainer;
		public GameObject continueButton;
		public GameObject loadButton;
		public GameObject restartButton;

		public Fader fader;
		public bool gameOverTriggered = false;

		private void Awake()
		{
			Service<SupervisorService>.GetInstance().events.MissionStateChange += missionStateChangeHandler;
		}

		private void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.MissionStateChange -= missionStateChangeHandler;
		}

		/// <summary>
		/// Only Complete and Failed bring up the end screen; every other state is ignored.
		/// </summary>
		private void missionStateChangeHandler(object sender, MissionArgs args)
		{
			switch (args.mission.missionState)
			{
				case global::JALNERO.Core.DFScript.ConditionCompletionState.Complete:
					setState(ConditionCompletionState.Complete, args.mission);
					break;
				case global::JALNERO.Core.DFScript.ConditionCompletionState.Failed:
					setState(ConditionCompletionState.Failed, args.mission);
					break;
				default:
					break;
			}
		}

		private void setState(ConditionCompletionState state, Mission mission)
		{
			// Set to true here and never cleared in this class.
			gameOverTriggered = true;

			MapController.hideGameplayUI();

			background.SetActive(true);
			buttonsContainer.SetActive(true);
			Service<SupervisorService>.GetInstance().events.FireTutorialSetGuidedMode(false);

			switch (state)
			{
				case global::JALNERO.Core.DFScript.ConditionCompletionState.Complete:
					victoryText.SetActive(true);
					continueButton.SetActive(true);
					loadButton.SetActive(false);
					restartButton.SetActive(false);
					break;
				case global::JALNERO.Core.DFScript.ConditionCompletionState.Failed:
					defeatText.SetActive(true);
					// On failure, continue is hidden only for a campaign objective mission played
					// outside the editor. From the editor, continue is always offered.
					if (SupervisorService.GetInstance().match.state.campaign.isCampaignObjectiveMission(mission) &&
					    !SupervisorService.GetInstance().match.state.campaign.campaignData.getRunningFromEditor())
					{
						continueButton.SetActive(false);
					}
					else
					{
						continueButton.SetActive(true);
					}
					// Load and restart are shown only outside the editor. In the editor they keep
					// whatever active state they already had.
					if (!SupervisorService.GetInstance().match.state.campaign.campaignData.getRunningFromEditor())
					{
						loadButton.SetActive(true);
						restartButton.SetActive(true);
					}
					break;
				default:
					break;
			}
		}

		public void returnToManager()
		{
			fader.fadeOut(returnToManagerAfterFade);
		}

		public void returnToManagerAfterFade()
		{
			if (Service<SupervisorService>.GetInstance().match.state.campaign.campaignData.getRunningFromEditor())
			{
				// Stores where the editor should resume. For example, a package path "pkg" and a
				// mission refName "m1" give "pkg" and "pkg/m1".
				SupervisorService.recoverToCampaign =
					Service<SupervisorService>.GetInstance().match.state.campaignPackage.path;
				// The mission path is the package path plus a slash plus the mission refName.
				SupervisorService.recoverToMission =
					Service<SupervisorService>.GetInstance().match.state.campaignPackage.path + "/" +
					Object.FindObjectOfType<MapController>().currentMission.missionData.refName;

				// The game mode is switched to OutOfGame before the editor scene is loaded.
				Service<SupervisorService>.GetInstance().setGameMode(SupervisorService.GameMode.OutOfGame);
				SceneManager.LoadScene("scenes/editor");
			}
			else
			{
				// Outside the editor, changing the game mode to Manager is the whole return step.
				Service<SupervisorService>.GetInstance().setGameMode(SupervisorService.GameMode.Manager);
			}
		}

		public void restartMission()
		{
			// The restart is deferred until the fade-out and its short trailing timer have
			// finished.
			fader.fadeOut(restartMissionAfterFade);
		}

		public void restartMissionAfterFade()
		{
			Service<SupervisorService>.GetInstance().restartMission();
		}
	}
}
