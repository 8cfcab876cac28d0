/*
 * Tracks the outcome of one or more missions and completes once all of them are complete. The
 * constructor resolves the comma-separated mission ids into MissionData entries. activate
 * subscribes to post-mission reports and seeds completedMissions with an Incomplete entry for each
 * mission refName. Each report for a tracked mission records that mission's state and
 * re-evaluates. getConditionState and setConditionState save and restore completedMissions as
 * "refName,State" strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.CampaignStateData;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public class CompleteMissionCondition : BaseCampaignCondition, ICampaignCondition
  {

    BattleReport eventBattleReport;
    /// <summary>
    /// Keyed by mission refName; reports update only keys that were added from the mission list.
    /// </summary>
    Dictionary<string, ConditionCompletionState> completedMissions = new Dictionary<string, ConditionCompletionState>();

    [ExposeInEditor]
    [MapsToParameter(0)]
    [IsMissionField()]
    [EditorFieldName("")]
    public List<MissionData> mission;

    public CompleteMissionCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
      if(campaign != null)
      {
        // A missing parameter becomes an empty string, which still yields one id to look up.
        string[] ids = (campaignConditionData.parameterData.getValue("mission") ?? "").Split(',');
        mission = new List<MissionData>();
        for(int i = 0; i < ids.Length; i++)
        {
          mission.Add(campaign.campaignPackage.findMission(ids[i]));
        }
      }
    }

    public override void missionStateEventHandler(object sender, PostMissionArgs args)
    {
      var match = false;

      eventBattleReport = args.battleReport;

      // Reports for missions this condition does not track are ignored.
      if(completedMissions.ContainsKey(eventBattleReport.mission.missionData.refName))
      {
        completedMissions[eventBattleReport.mission.missionData.refName] = eventBattleReport.mission.missionState;
        match = true;
      }

      if(match)
      {
        evaluate();
      }
    }

    public override void evaluate()
    {
      Debug.Log("Evaluating complete mission objective");
      // Nothing is decided until a report has arrived since construction, even after a restore.
      if(eventBattleReport != null)
      {
        Debug.Log("Battle report found...");
        // Example: with missions A and B, where A is Complete and B is Incomplete, the count is 1
        // of 2 with no failure, so the state goes to Incomplete. Once B reports Complete, the
        // state becomes Complete. An empty dictionary gives counts of 0 and 0, which counts as
        // Complete.
        if(completedMissions.Values.Count(x => x == ConditionCompletionState.Complete) == completedMissions.Count)
        {
          setConditionCompletionState(ConditionCompletionState.Complete);
          Debug.Log("COMPLETE: " + eventBattleReport.mission.missionData.displayName);
        }
        else if(completedMissions.Values.Count(x => x == ConditionCompletionState.Failed) > 0)
        {
          setConditionCompletionState(ConditionCompletionState.Failed);
        }
        else
        {
          setConditionCompletionState(ConditionCompletionState.Incomplete);
        }
      }
    }

    public override void activate(bool withoutEvents = false)
    {
      Debug.Log("Activate complete mission condition...");
      onActivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable += missionStateEventHandler;

      completedMissions.Clear();

      // Dictionary.Add throws if two listed missions share a refName.
      for(int i = 0; i < mission.Count; i++)
      {
        completedMissions.Add(mission[i].refName, ConditionCompletionState.Incomplete);
      }
    }

    public override void deactivate(bool withoutEvents = false)
    {
      onDeactivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable -= missionStateEventHandler;
    }

    public override CampaignConditionStateData getConditionState()
    {
      CampaignConditionStateData outputState = new CampaignConditionStateData();
      outputState.stateDataStr = new List<string>();
      foreach(var missionState in completedMissions)
      {
        // Example: a complete mission m1 is saved as "m1,Complete".
        outputState.stateDataStr.Add(missionState.Key + "," + missionState.Value.ToString());
      }
      return outputState;
    }

    public override void setConditionState(CampaignConditionStateData conditionState)
    {
      // The entries are rebuilt from the mission list first, so missions absent from the saved
      // data start out Incomplete.
      completedMissions.Clear();
      for(int i = 0; i < mission.Count; i++)
      {
        completedMissions.Add(mission[i].refName, ConditionCompletionState.Incomplete);
      }

      string[] values;
      for(int i = 0; i < conditionState.stateDataStr.Count; i++)
      {
        values = conditionState.stateDataStr[i].Split(',');
        ConditionCompletionState state;
        // Parsing ignores case; a saved key that is not in the mission list is still added by the
        // indexer below.
        if(Enum.TryParse(values[1], true, out state))
        {
          completedMissions[values[0]] = state;
        }
        else
        {
          Service<ConsoleController>.GetInstance().logError("CompleteMissionCondition: Unable to restore completion state for mission: " + conditionState.stateDataStr[i] + ". Campaign may now be soft-locked if that mission was supposed to be already completed.");
        }
      }
    }
  }
}
