/*
 * Wraps a campaign condition as a trigger and passes every condition call to it. Unlike an
 * objective, its onComplete and onFail pass the trigger data's persistant flag. A persistent
 * trigger therefore stays active and can fire again, while a non-persistent one deactivates first.
 * The base condition reads the same flag from its own data when it reaches a state by itself.
 */
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.CampaignStateData;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager;

namespace JALNERO.Core.DFScript.Campaigns.Triggers
{
  public class CampaignTrigger : ICampaignTrigger, ICampaignCondition, IDFEventEmitter
  {
    ICampaignCondition condition;

    DFScriptController.TriggerData campaignObjectiveData;
    Campaign campaign;
    bool persistant = true;

    public CampaignTrigger(ICampaignCondition newCondition, Campaign newCampaign, DFScriptController.ConditionData newCampaignObjectiveData)
    {
      condition = newCondition;

      campaign = newCampaign;

      // The cast throws InvalidCastException unless the data passed in is TriggerData.
      campaignObjectiveData = (DFScriptController.TriggerData) newCampaignObjectiveData;
    }

    public string getRefName()
    {
      return campaignObjectiveData.refName;
    }

    public void activate(bool withoutEvents = false)
    {
      condition.activate(withoutEvents);
    }

    public void continuousEvaluate()
    {
      condition.continuousEvaluate();
    }

    public void deactivate(bool withoutEvents = false)
    {
      condition.deactivate(withoutEvents);
    }

    public void evaluate()
    {
      condition.evaluate();
    }

    public ICampaignCondition getCondition()
    {
      return condition;
    }

    public ConditionCompletionState getConditionCompletionState()
    {
      return condition.getConditionCompletionState();
    }

    public bool isActive()
    {
      return condition.isActive();
    }
    
    public bool wasActive()
    {
      return condition.wasActive();
    }

    public bool isActiveAtStart()
    {
      return condition.isActiveAtStart();
    }

    public void onActivate(bool withoutEvents = false)
    {
      condition.onActivate(withoutEvents);
    }

    public void onComplete(bool persist = false)
    {
      // Whatever persist holds, the flag from the trigger data is passed, so a persistent trigger
      // skips deactivation and only runs its completion commands.
      condition.onComplete(campaignObjectiveData.persistant);
    }

    public void onDeactivate(bool withoutEvents = false)
    {
      condition.onDeactivate(withoutEvents);
    }

    public void onFail(bool persist = false)
    {
      // The same flag governs failure: a persistent trigger stays active and runs its fail
      // commands.
      condition.onFail(campaignObjectiveData.persistant);
    }

    public void setConditionCompletionState(ConditionCompletionState state)
    {
      condition.setConditionCompletionState(state);
    }

    public string[] getEventNames()
    {
      // Same four hook names as an objective.
      return new[] { "onActivate", "onDeactivate", "onComplete", "onFail" };
    }

    public bool isTutorialCondition()
    {
      return condition.isTutorialCondition();
    }

    public CampaignConditionStateData getConditionState()
    {
      return condition.getConditionState();
    }

    public void setConditionState(CampaignConditionStateData conditionState)
    {
      condition.setConditionState(conditionState);
    }
  }
}
