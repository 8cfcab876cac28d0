/*
 * Completes when a fleet arrives at the star system named by starSystemRefName. Activation
 * subscribes to the StarmapArrive event, and deactivation unsubscribes. On a matching arrival the
 * handler keeps the arriving fleet and evaluates at once. evaluate then marks the condition
 * Complete if that fleet's location still carries the same name.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;
using UnityEngine;



namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public class ArriveCondition : BaseCampaignCondition, ICampaignCondition
  {
    StarFleet eventFleet;
    
    [ExposeInEditor]
    [MapsToParameter(0)]
    [EditorFieldName("")]
    public string starSystemRefName = "";

    public ArriveCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
      // Without a campaign the field keeps its empty default.
      if(campaign != null)
      {
        starSystemRefName = campaignConditionData.parameterData.getValue("starSystemRefName");
      }
    }

    public override void evaluate()
    {
      // Before any matching arrival there is no fleet, so a call to evaluate from elsewhere
      // changes nothing.
      if(eventFleet != null)
      {
        if(eventFleet.location.refName == starSystemRefName)
        {
          setConditionCompletionState(ConditionCompletionState.Complete);
        }
      }
    }

    private void starmapArriveEventHandler(object sender, GameEventStarmapTravelArgs e)
    {
      if(e.arrive.refName == starSystemRefName)
      {
        eventFleet = e.fleet;
        evaluate();
      }
    }

    public override void activate(bool withoutEvents = false)
    {
      onActivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.StarmapArrive += starmapArriveEventHandler;
    }

    public override void deactivate(bool withoutEvents = false)
    {
      onDeactivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.StarmapArrive -= starmapArriveEventHandler;
    }
  }
}
