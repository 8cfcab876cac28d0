/*
 * Fails when the local player owns no star system on the campaign star map. While active, it scans
 * the systems after every post-mission report. If any system lists the local player among its
 * owners the state is Incomplete, otherwise it is Failed; it never reports Complete.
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
  public class HaveAtLeastOneShipCondition : BaseCampaignCondition, ICampaignCondition
  {
    [ExposeInEditor]
    [MapsToParameter(0)]
    [IsMissionField]
    [EditorFieldName("")]
    public Faction faction;

    public HaveAtLeastOneShipCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {

    }

    public override void missionStateEventHandler(object sender, PostMissionArgs args)
    {
      evaluate();
    }

    public override void evaluate()
    {
      var starMap = campaign.state.starMap;
      // The flag becomes true at the first system the local player owns, and the rest are then
      // skipped.
      bool noEnemiesFound = false;
      Faction localPlayer = campaign.state.factionStates.localPlayerFaction;
      for(int i = 0; i < starMap.starSystems.Count; i++)
      {
        if(!noEnemiesFound)
        {
          List<Faction> o = starMap.starSystems[i].GetOwners();
          if(o.Contains(localPlayer))
          {
            noEnemiesFound = true;
          }
        }
      }

      // Example: if the player's last system is lost in a mission, the next report finds no match
      // and sets Failed, which runs the onFail commands.
      if(!noEnemiesFound)
      {
        setConditionCompletionState(ConditionCompletionState.Failed);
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
