/*
 * Wraps a campaign condition as a named objective: every condition call goes straight to the
 * wrapped condition, while the ref name and display text come from the objective data. Its own
 * onComplete and onFail always pass false, so calling them deactivates the condition before its
 * commands run. Completion reached inside the condition goes through the condition's own
 * onComplete instead.
 */
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.CampaignStateData;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;


namespace JALNERO.Core.DFScript.Campaigns.Objective
{
  public class CampaignObjective : ICampaignObjective, ICampaignCondition, IDFEventEmitter
  {
    ICampaignCondition condition;

    DFScriptController.ObjectiveData campaignObjectiveData;
    Campaign campaign;

    public CampaignObjective(ICampaignCondition newCondition, Campaign newCampaign, DFScriptController.ObjectiveData newCampaignObjectiveData)
    {
      condition = newCondition;
      campaign = newCampaign;
      campaignObjectiveData = newCampaignObjectiveData;
    }

    public string getRefName()
    {
      return campaignObjectiveData.refName;
    }

    public void activate(bool withoutEvents =  false)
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

    public string getText()
    {
      // The key is the objective's translation key with "/displayName" appended, and the stored
      // displayName is passed as the second argument.
      return Localize.GetText(campaign.campaignData.getObjectiveTranslationKey(campaignObjectiveData.refName) + "/displayName", campaignObjectiveData.displayName);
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
      // False is passed whatever persist holds, so this call always deactivates the condition
      // before the completion commands run.
      condition.onComplete(false);
    }

    public void onDeactivate(bool withoutEvents = false)
    {
      condition.onDeactivate(withoutEvents);
    }

    public void onFail(bool persist = false)
    {
      // As with onComplete, false is passed whatever persist holds, so the condition is
      // deactivated before its fail commands run.
      condition.onFail(false);
    }

    public void setConditionCompletionState(ConditionCompletionState state)
    {
      condition.setConditionCompletionState(state);
    }

    public string[] getEventNames()
    {
      // Names the four hook points an objective emits, matching the command lists the base
      // condition dispatches.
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
