/*
 * Shared lifecycle for campaign conditions: subclasses supply evaluate, activate and deactivate,
 * and report results through setConditionCompletionState. That method stores the new state and
 * raises the state-change event. On Complete or Failed it runs onComplete or onFail, which
 * deactivate the condition unless it is a persistent trigger and then dispatch the matching
 * command nodes through campaign.nodeDispatcher. onActivate and onDeactivate, called from the
 * subclasses' activate and deactivate, set the active flags, raise the same event and dispatch
 * their own node lists.
 */
using System;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.CampaignStateData;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;


namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  public abstract class BaseCampaignCondition 
  {
    public Campaign campaign;
    public DFScriptController.ConditionData campaignConditionData;

    /// <summary>
    /// hasBeenActive is set on the first activation and never cleared here, so wasActive stays true
    /// after deactivation.
    /// </summary>
    protected bool active = false;
    protected bool hasBeenActive = false;
    protected ConditionCompletionState objectiveState;

    public abstract void evaluate();
    public abstract void activate(bool withoutEvents = false);
    public abstract void deactivate(bool withoutEvents = false);

    public BaseCampaignCondition(Campaign campaign, DFScriptController.ConditionData missionConditionData)
    {
      this.campaign = campaign;
      campaignConditionData = missionConditionData;
    }

    public ConditionCompletionState getConditionCompletionState()
    {
      return objectiveState;
    }

    public string getRefName()
    {
      return campaignConditionData.refName;
    }

    public bool isActiveAtStart()
    {
      return campaignConditionData.activeAtStart;
    }

    public bool isActive()
    {
      return active;
    }

    public bool wasActive()
    {
      return hasBeenActive;
    }

    /// <summary>
    /// Does nothing by default; the subclasses that subscribe to post-mission reports override it.
    /// </summary>
    public virtual void missionStateEventHandler(object sender, PostMissionArgs args)
    {

    }

    public void setConditionCompletionState(ConditionCompletionState newState)
    {
      // A repeated call with the stored state is ignored. For a persistent trigger the state is
      // never stored, so the same state can pass this check again and re-fire its event and
      // commands each time.
      if(objectiveState != newState)
      {
        bool persistant = false;
        if(campaignConditionData is DFScriptController.TriggerData)
        {
          persistant = ((DFScriptController.TriggerData)campaignConditionData).persistant;
        }

        // If this condition state was NOT set to persistant on creation, the objective state is set directly.
        // Otherwise isn't set (allowing it to stay "pending" while the dialog window is open)
        if(!persistant)
        {
          objectiveState = newState;
        }
        // The cast needs the subclass to implement ICampaignCondition, as every condition shown
        // here does.
        Service<SupervisorService>.GetInstance().events.FireCampaignConditionStateChange((ICampaignCondition)this);

        if(newState == ConditionCompletionState.Complete)
        {
          // For a non-persistent condition this deactivates it first, so it stops listening before
          // its completion commands run.
          onComplete(persistant);
        }

        if(newState == ConditionCompletionState.Failed)
        {
          onFail(persistant);
        }
      }
    }

    public void onActivate(bool withoutEvents = false)
    {
      active = true;
      hasBeenActive = true;
      
      // withoutEvents skips the state-change event and the onActivate commands, but the flags are
      // still set and the reset below still happens.
      if(!withoutEvents)
      {
        Service<SupervisorService>.GetInstance().events.FireCampaignConditionStateChange((ICampaignCondition)this);
        for(int i = 0; i < campaignConditionData.onActivate.Count; i++)
        {
          Debug.Log("Running command: " + campaignConditionData.onActivate[i].targetRefName);
          campaign.nodeDispatcher(campaignConditionData.onActivate[i]);
        }
      }

      // Experimental: This allows conditions to be re-evaluated after the popup window displays
      if(getConditionCompletionState() != ConditionCompletionState.Incomplete)
      {
        Debug.Log("EXPERIMENTAL: reactivated condition is being set to incomplete from " + getConditionCompletionState().ToString());
        // This goes through setConditionCompletionState, so the reset also raises the state-change
        // event; Incomplete triggers neither onComplete nor onFail.
        setConditionCompletionState(ConditionCompletionState.Incomplete);
      }
    }
    
    public void onDeactivate(bool withoutEvents = false)
    {
      active = false;
      
      Service<SupervisorService>.GetInstance().events.FireCampaignConditionStateChange((ICampaignCondition)this);
      for(int i = 0; i < campaignConditionData.onDeactivate.Count; i++)
      {
        campaign.nodeDispatcher(campaignConditionData.onDeactivate[i]);
      }
    }

    public void onComplete(bool persist = false)
    {
      if(!persist)
      {
        deactivate(false);
      }

      Debug.Log("Running completion commands");
      for(int i = 0; i < campaignConditionData.onComplete.Count; i++)
      {
        campaign.nodeDispatcher(campaignConditionData.onComplete[i]);
      }
    }

    public void onFail(bool persist = false)
    {
      if(!persist)
      {
        deactivate(false);
      }

      for(int i = 0; i < campaignConditionData.onFail.Count; i++)
      {
        campaign.nodeDispatcher(campaignConditionData.onFail[i]);
      }
    }

    public virtual void continuousEvaluate()
    {

    }

    public virtual bool isTutorialCondition()
    {
      return false;
    }

    /// <summary>
    /// Returns null for conditions with no progress to save; subclasses that keep progress override
    /// both this and setConditionState.
    /// </summary>
    public virtual CampaignConditionStateData getConditionState()
    {
      return null;
    }

    public virtual void setConditionState(CampaignConditionStateData conditionState)
    {
      throw new System.NotImplementedException();
    }
  }
}
