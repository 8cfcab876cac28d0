/*
 * Shows the mission's title, description and a row per objective, kept current from mission
 * condition events. init fills in the localized title and description and adds rows for the
 * objectives active at that point; Start subscribes to condition state and progress events, and
 * OnDestroy unsubscribes. Each event finds the objectives whose condition matches: an existing row
 * is refreshed, a missing one is created, and a state change that leaves an active condition
 * Complete raises an objective notification.
 */
using System.Collections.Generic;
using JALNERO;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.UI;
using JALNERO.UI.Animation;
using JALNERO.UI.Tactical.Notifications;
using UnityEngine;

namespace JALNERO.UI.Tactical {
  public class MissionDetailsUI : MonoBehaviour {
    private BattleReportService _victoryService;

    private Mission mission;
    public TextPrinter missionTitle;
    public TextPrinter missionDescription;
    public MissionDetailsItemUI mdTemplate;
    
    public NotificationManager notificationManager;

    /// <summary>
    /// Looks up the battle report service on first read and reuses it afterwards.
    /// </summary>
    public BattleReportService victoryService {
      get {
        if (_victoryService == null) {
          _victoryService = Service<BattleReportService>.GetInstance();
        }
        return _victoryService;
      }
    }
    
    /// <summary>
    /// One row per objective; Dictionary.Add throws on a second row for the same objective, so
    /// updateForChange checks ContainsKey before adding.
    /// </summary>
    private Dictionary<IMissionObjective, MissionDetailsItemUI> objectiveIndicators = new Dictionary<IMissionObjective, MissionDetailsItemUI>();

    public ObjectiveNotification objectiveNotification;
    
    void Awake() {
      mdTemplate.gameObject.SetActive(false);
    }

    void Start() {
      Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += stateChangeHandler;
      Service<SupervisorService>.GetInstance().events.MissionConditionProgressChange += progressChangeHandler;
    }

    void OnDestroy() {
      Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= stateChangeHandler;
      Service<SupervisorService>.GetInstance().events.MissionConditionProgressChange -= progressChangeHandler;
    }

    public void stateChangeHandler(object sender, MissionConditionArgs args) {
      Debug.Log("State change: " + args.missionCondition.getProgressText());
      updateForChange(args, false);
    }

    public void progressChangeHandler(object sender, MissionConditionArgs args) {
      Debug.Log("Progress change: " + args.missionCondition.getProgressText());
      updateForChange(args, true);
    }

    public void updateForChange(MissionConditionArgs args, bool isProgressStep) {
      // Relies on init having set a non-null mission before any condition event arrives.
      foreach(KeyValuePair<string, IMissionObjective> entry in mission.objectives) {
        if (entry.Value.getCondition() == args.missionCondition) {
          if (objectiveIndicators.ContainsKey(entry.Value)) {
            objectiveIndicators[entry.Value].updateDetails(isProgressStep);
          } else {
            // An objective that was not active at init gets its row the first time its condition
            // changes.
            addMissionObjective(entry.Value);
          }
          // Progress steps never notify; only a state change of an active condition that has
          // reached Complete does.
          if (isProgressStep == false && args.missionCondition.isActive() && args.missionCondition.getConditionCompletionState() == JALNERO.Core.DFScript.ConditionCompletionState.Complete) {
            objectiveNotification.addNotification(entry.Value);
          }
        }
      }
    }
    
    public void addMissionObjective(IMissionObjective objective) {
      MissionDetailsItemUI nm = UIController.createFromTemplate(mdTemplate.gameObject).GetComponent<MissionDetailsItemUI>();
      objectiveIndicators.Add(objective, nm);
      nm.init(objective);
      // Called without the progress flag, so a new row gets its text without the size pulse.
      nm.updateDetails();
    }
    
    public void init(Mission mission) {
      this.mission = mission;
      if (this.mission != null) {
        missionTitle.text = Localize.GetText(mission.missionData.getTranslationKey("displayName"),
          mission.missionData.displayName);
        missionDescription.text = Localize.GetText(mission.missionData.getTranslationKey("description"),
          mission.missionData.description);

        foreach (KeyValuePair<string, IMissionObjective> entry in this.mission.objectives) {
          if (entry.Value.isActive()) {
            addMissionObjective(entry.Value);
          }
        }
      } else {
        // Without a mission, fixed text is shown and no rows are added.
        missionTitle.text = "No mission";
        missionDescription.text = "No mission is defined for this location";
      }
    }
  }
}
