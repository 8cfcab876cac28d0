/*
 * Shows the detail panel for a star system's playable mission and lets the player launch it, fight
 * a contested battle or auto-resolve one. init must run first: it stores the system, fills the
 * child panels and picks which action buttons show. launchMission fades out, then hands the
 * supervisor a tactical payload carrying the exported match state. autoResolveBattle swaps the
 * buttons for a busy indicator and runs an AutoBattle coroutine; the completion event, subscribed
 * only while this component is enabled, restores the buttons and raises the starmap, battle report
 * and post-mission events.
 */
using Localize = JALNERO.Core.Database.Localization.Localize;
using System.Collections.Generic;
using System.Linq;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.Data.GameState;
	using Core.DFScript.Missions;
	using Core.Starmap;
	using UI.CampaignManager.Modals;
	using UnityEngine;
	using UnityEngine.UI;
	using Core.Campaign;
	using Core.Data;
	using Core.Events.Args;
	using Core.Events;
	using Core.Supervisor;
	using Core.Tactical;
	using JALNERO.UI.Animation;
	using static JALNERO.Core.Supervisor.SupervisorService;
		
	public class MissionInfoController : MonoBehaviour
	{
		public GameObject missionInfoContainer;
		public TextPrinter victoryName;
		public TextPrinter victoryDescription;
		public GameObject startMissionButton;
		public GameObject startBattleButton;
		public GameObject autoResolveButton;
		public GameObject shipsNeededMessage;
		public GameObject buttonsContainer;
		public GameObject busyContainer;
		
		public GameObject missionInfoScroller;
		public GameObject missionDescriptionContainer;
		public GameObject missionDescriptionUnavailableContainer;
		public MissionRewardInfo missionRewardInfo;
		public MissionRecommendationInfo missionRecommendationInfo;
		public MissionSpawnInfo missionSpawnInfo;
		
		public JALNERO.Menu.Fader fader;

		/// <summary>
		/// Set by init and read by every action method, so none of them may be called before init.
		/// </summary>
		private Core.Starmap.StarSystem location;
		
		private void OnEnable()
		{
			Service<SupervisorService>.GetInstance().events.AutoBattleProcessingComplete += AutoBattleProcessingCompleteHandler;
		}
		
		private void OnDisable()
		{
			Service<SupervisorService>.GetInstance().events.AutoBattleProcessingComplete -= AutoBattleProcessingCompleteHandler;
		}

		public void init(Core.Starmap.StarSystem location)
		{
			this.location = location;
			// Restores the normal button state in case an earlier auto-resolve left the busy
			// indicator showing.
			buttonsContainer.SetActive(true);
			busyContainer.SetActive(false);
			Mission mission = location.GetPlayableMission();
			if (mission != null)
			{
				missionInfoContainer.SetActive(true);
				// Localized text is looked up by the mission's translation key, with the raw
				// mission field passed as the fallback.
				victoryName.text = Localize.GetText(mission.missionData.getTranslationKey("displayName"), mission.missionData.displayName);
				victoryDescription.text = Localize.GetText(mission.missionData.getTranslationKey("description"), mission.missionData.description);

				missionInfoScroller.SetActive(true);
				// Each child panel is switched on before its init, which may switch it off again
				// when the mission has nothing for it to list.
				missionRewardInfo.gameObject.SetActive(true);
				missionRewardInfo.init(mission.missionData);
				missionRecommendationInfo.gameObject.SetActive(true);
				missionRecommendationInfo.init(mission.missionData);
				missionDescriptionContainer.SetActive(true);
				missionDescriptionUnavailableContainer.SetActive(false);

				// Read after both inits, so the scroller hides only when both child panels ended
				// up empty.
				if (!missionRewardInfo.gameObject.activeSelf && !missionRecommendationInfo.gameObject.activeSelf)
				{
					missionInfoScroller.SetActive(false);
				}
				missionSpawnInfo.init(location);

			}
			else
			{
				// With no playable mission, the description area is swapped for the unavailable
				// message, while the container itself stays visible.
				missionSpawnInfo.gameObject.SetActive(false);
				missionRewardInfo.gameObject.SetActive(false);
				missionRecommendationInfo.gameObject.SetActive(false);
				missionDescriptionContainer.SetActive(false);
				missionDescriptionUnavailableContainer.SetActive(true);
				missionInfoContainer.SetActive(true);
				
			}

			// The local player's fleets at this system that would join the mission; left empty
			// when there is no mission.
			List<StarFleet> sortiedFleets;
			if (mission != null)
			{
				if (mission.missionData.populateMode == MissionData.PopulateMode.MissionItemsAndAsteroidsNoStation || mission.missionData.populateMode == MissionData.PopulateMode.MissionItemsOnlyNoStation)
				{
					// special case for hitting BO Last Stand, since the player fleet probably has a main station in there which should remain where it is
					sortiedFleets = location.GetFleets(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, true).Where(x => !x.IsMainStationFleet()).ToList();
				}
				else
				{
					sortiedFleets = location.GetFleets(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, true);
				}
			}
			else
			{
				sortiedFleets = new List<StarFleet>();
			}

			// A contested system offers battle or auto-resolve instead of the mission button,
			// whatever the fleet count.
			if (location.IsContested())
			{
				startBattleButton.SetActive(true);
				autoResolveButton.SetActive(true);
				startMissionButton.SetActive(false);
				shipsNeededMessage.SetActive(false);

			}
			else
			{
				startBattleButton.SetActive(false);
				autoResolveButton.SetActive(false);

				// The mission can start only with a playable mission and at least one sortied
				// fleet.
				if (sortiedFleets.Count > 0 && mission != null)
				{
					shipsNeededMessage.SetActive(false);
					startMissionButton.SetActive(true);
				}
				else
				{
					// The message appears only when no fleet was found, which also covers the
					// no-mission case because the list is then empty.
					shipsNeededMessage.SetActive(sortiedFleets.Count == 0);
					startMissionButton.SetActive(false);
				}
			}
		}

		public void launchMission()
		{
			fader.fadeOut(this.launchMissionAfterFade);
		}

		public void launchMissionAfterFade()
		{
			TacticalPayload payload = new TacticalPayload(location);

			// save supervisor service game state
			StateData data = Service<SupervisorService>.GetInstance().match.state.exportStateData();
			// The exported match state travels in the payload as its restart state, taken before
			// the mode changes.
			payload.setRestartState(data);

			Service<SupervisorService>.GetInstance().setGameMode(GameMode.Tactical, payload);
		}

		public void autoResolveBattle()
		{
			// The buttons stay hidden while the coroutine runs so that no second action can be
			// started; the completion handler shows them again.
			buttonsContainer.SetActive(false);
			busyContainer.SetActive(true);
			AutoBattle ab = new AutoBattle(location);
			// The coroutine runs on this MonoBehaviour, so it stops if this GameObject is
			// deactivated or destroyed; its result arrives through AutoBattleProcessingComplete,
			// not as a return value.
			StartCoroutine(ab.doIt());
		}

		/// <summary>
		/// Auto battle processing has completed.
		/// </summary>
		private void AutoBattleProcessingCompleteHandler(object sender, GameEventArgs e)
		{
			buttonsContainer.SetActive(true);
			busyContainer.SetActive(false);
			// Reads the report the auto battle left in BattleReportService and runs the
			// post-battle clean-up on it before any listener is told.
			BattleReport battleReport = Service<BattleReportService>.GetInstance().getBattleReport();
			PostBattleController rc = new PostBattleController();
			rc.cleanUp(battleReport);
			// The starmap refresh for the report's system comes first, then the report modal, then
			// the post-mission report event.
			Service<SupervisorService>.GetInstance().events.FireStarmapChange(battleReport.location);
			Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.BattleReport, battleReport);
			Service<SupervisorService>.GetInstance().events.FirePostMissionReportAvailable(battleReport);
		}

		public void close()
		{
			Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
		}
	}
}
