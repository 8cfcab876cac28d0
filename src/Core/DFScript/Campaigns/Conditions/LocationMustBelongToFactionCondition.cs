/*
 * Fails when a named star system is not owned by any of a set of factions. The constructor turns
 * the comma-separated faction parameter into Faction objects by id. evaluate runs on each
 * post-mission report while active: it looks the location up by name and checks its owners against
 * that set. A match or an empty set gives Incomplete, so the condition never completes on its own.
 * No match gives Failed and logs the owners that were found.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public class LocationMustBelongToFactionCondition : BaseCampaignCondition, ICampaignCondition
  {
    [ExposeInEditor]
    [MapsToParameter(0)]
    [EditorFieldName("")]
    public List<FactionReference> faction = new List<FactionReference>();

    [ExposeInEditor]
    [MapsToParameter(1)]
    [EditorFieldName("")]
    [ValidationIsRequiredField]
    public StarSystemAny location;

    StarSystem locationToCheck;
    List<Faction> factionsToCheck;

    public LocationMustBelongToFactionCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
      if(campaign != null)
      {
        // Entries that do not parse as integers are skipped, so an empty parameter leaves the list
        // empty.
        string[] idsAsStrings = (campaignConditionData.parameterData.getValue("faction") ?? "").Split(',');

        factionsToCheck = new List<Faction>();

        for(int i = 0; i < idsAsStrings.Length; i++)
        {
          int id = 0;
          // Example: the value "3,x,5" yields the factions with ids 3 and 5.
          if(int.TryParse(idsAsStrings[i], out id))
          {
            factionsToCheck.Add(campaign.state.factionStates.factionDataCollection.getById(id));
          }
        }
      }
    }

    public override void missionStateEventHandler(object sender, PostMissionArgs args)
    {
      evaluate();
    }

    public override void evaluate()
    {
      // Looked up here, as the star map is generated after the campaign is built. A location
      // given by an unknown or empty name stays null.
      locationToCheck = campaign.state.starMap.findByRefName(campaignConditionData.parameterData.getValue("location") ?? "");
      bool isMatch = false;
      if(locationToCheck != null && factionsToCheck.Count > 0)
      {
        List<Faction> owningFactions = locationToCheck.GetOwners();
        for(int i = 0; i < factionsToCheck.Count; i++)
        {
          // Any one listed faction among the owners is enough for a match.
          if(owningFactions.Contains(factionsToCheck[i]))
          {
            isMatch = true;
          }
        }
      }

      // An empty faction list skips the check and always lands on Incomplete, even when the
      // location is unknown.
      if(!isMatch && factionsToCheck.Count > 0)
      {
        setConditionCompletionState(ConditionCompletionState.Failed);
        if(locationToCheck != null)
        {
          List<string> errorFactions = locationToCheck.GetOwners().Select(x => x.displayName).ToList();
          // Debug.LogException only logs the exception, and evaluation carries on after it.
          Debug.LogException(new System.Exception("Ownership failed check. Owners found: " + errorFactions.TextList()));
        }
        else
        {
          Debug.LogException(new System.Exception("Ownership failed check. Location was null."));
        }
      }
      else
      {
        setConditionCompletionState(ConditionCompletionState.Incomplete);
      }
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
