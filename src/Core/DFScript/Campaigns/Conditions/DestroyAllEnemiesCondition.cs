/*
 * Completes when no star system on the campaign star map has an owner among the local player's
 * enemies. While active, it re-evaluates after every post-mission report. It sets Complete when
 * the scan finds no enemy owner and Incomplete otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;



namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public class DestroyAllEnemiesCondition : BaseCampaignCondition, ICampaignCondition
  {
    public DestroyAllEnemiesCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {

    }

    public override void missionStateEventHandler(object sender, PostMissionArgs args)
    {
      evaluate();
    }

    public override void evaluate()
    {
      var starMap = campaign.state.starMap;
      // The flag becomes true once a system with an enemy owner is found; the remaining systems
      // are then skipped.
      bool noEnemiesFound = false;
      for(int i = 0; i < starMap.starSystems.Count; i++)
      {
        if(!noEnemiesFound)
        {
          List<Faction> o = starMap.starSystems[i].GetOwners();
          Faction localPlayer = campaign.state.factionStates.localPlayerFaction;
          // The enemy list is fetched again for the loop bound and for each lookup.
          for(int j = 0; j < campaign.campaignPackage.factionData.getEnemies(localPlayer).Count; j++)
          {
            if(o.Contains(campaign.campaignPackage.factionData.getEnemies(localPlayer)[j]))
            {
              noEnemiesFound = true;
            }
          }
        }
      }

      // Example: with three systems where the second has an enemy owner, the flag is set there,
      // the third is skipped and the result is Incomplete. An empty star map gives Complete.
      if(!noEnemiesFound)
      {
        setConditionCompletionState(ConditionCompletionState.Complete);
        return;
      }

      setConditionCompletionState(ConditionCompletionState.Incomplete);
    }

    public override void activate(bool withoutEvents = false)
    {
      onActivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable += missionStateEventHandler;
    }

    public override void deactivate(bool withoutEvents = false)
    {
      onDeactivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable -= missionStateEventHandler;
    }
  }
}
