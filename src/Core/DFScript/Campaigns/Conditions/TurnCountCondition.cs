/*
 * Completes once the campaign turn reaches a configured number, checking after each turn has been
 * processed while active.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public class TurnCountCondition : BaseCampaignCondition, ICampaignCondition
  {
    [ExposeInEditor]
    [MapsToParameter(0)]
    [EditorFieldName("")]
    public int turn;

    int turnCountToCheck;

    public TurnCountCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
      if(campaign != null)
      {
        // A missing or non-numeric value becomes 0, which is met at the first check once the turn
        // is 0 or more.
        if(!int.TryParse(campaignConditionData.parameterData.getValue("turn"), out turnCountToCheck))
        {
          turnCountToCheck = 0;
        }
      }
    }

    public override void evaluate()
    {
      // Example: with turn set to 5, a check at turn 4 leaves the state alone and the check at
      // turn 5 sets Complete. Activation itself does not check, so a target already passed
      // completes only after the next turn.
      if(turnCountToCheck <= campaign.state.turn)
      {
        setConditionCompletionState(ConditionCompletionState.Complete);
      }
    }

    public override void activate(bool withoutEvents = false)
    {
      Debug.Log("Activate turn count condition...");
      onActivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnEventHandler;
    }

    public override void deactivate(bool withoutEvents = false)
    {
      onDeactivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnEventHandler;
    }

    private void turnEventHandler(object sender, GameEventArgs e)
    {
      evaluate();
    }
  }
}
